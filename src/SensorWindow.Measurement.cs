/*
 * Manages one sensor window's log files and the timer-driven cycle that connects to a meter, polls
 * it and shows its readings. TimerStartMeasuremen drives StartMeasurement_SM, which branches on
 * ConnectState to reconnect, re-check the device, close the window, or, in ConnectionEnable, call
 * one of three read procedures picked by unit and sensor type. Each read procedure sends short
 * text commands, passes the reply to PrepareAndPrintData and re-arms the timer itself.
 * PrepareAndPrintData logs each reading to the CSV writers, stores it in the circular statistic
 * arrays and hands off to PrintCurrentValueAndStaticsticData for display. The three writers opened
 * by PrepareBufferFilesAndBeckupOld are flushed every 2 s by TimerFileFlush; every other use
 * checks them for null first.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.IO;
using System.Linq;
using System.Security.AccessControl;


namespace SelsaRa
{
    public partial class SensorWindow : Form
    {
        /// <summary>
        /// Opens the .log, .csv and Debug.csv writers for this device address and starts the flush
        /// timer. Returns false after a popup if any step fails. Each later group is skipped once
        /// IssueFound is set, so a failure leaves the later writers unopened.
        /// </summary>
        private bool PrepareBufferFilesAndBeckupOld()
        {
            bool IssueFound = false;
            string BufferFileName = "";
            string BufferFileNameTemp = "";

            try
            {
                // The folder sits under the user's Personal folder. If it is missing, it is
                // created first with a DirectorySecurity read for that path, then plainly if that
                // throws.
                string MyPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "DalviTor");
                if (!Directory.Exists(MyPath))
                {
                    try
                    {
                        DirectorySecurity sec = new DirectorySecurity(MyPath, AccessControlSections.All);
                        Directory.CreateDirectory(MyPath, sec);
                    }
                    catch { Directory.CreateDirectory(MyPath); }
                }

                // Dots in the address become underscores, so an address "a.b" yields the base name
                // "ADR_a_b", with suffixes added below.
                BufferFileName = "ADR_" + DeviceInterfaceAddress.Replace('.', '_');
                BufferFileNameTemp = Path.Combine(MyPath, BufferFileName);
            }
            catch { IssueFound = true; }

            // GF.DoBackupFile is called with each numbered name and the next number, from the
            // _9/_10 pair down to the unnumbered name and _1. The && chain stops at the first call
            // that returns false, and the writer is then not opened.
            if ((!IssueFound) &&
                (GF.DoBackupFile(BufferFileNameTemp + "_9.log", BufferFileNameTemp + "_10.log")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "_8.log", BufferFileNameTemp + "_9.log")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "_7.log", BufferFileNameTemp + "_8.log")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "_6.log", BufferFileNameTemp + "_7.log")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "_5.log", BufferFileNameTemp + "_6.log")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "_4.log", BufferFileNameTemp + "_5.log")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "_3.log", BufferFileNameTemp + "_4.log")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "_2.log", BufferFileNameTemp + "_3.log")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "_1.log", BufferFileNameTemp + "_2.log")) &&
                (GF.DoBackupFile(BufferFileNameTemp + ".log", BufferFileNameTemp + "_1.log")))
            {
                // The second argument false opens the file for overwrite, not append, so each
                // session starts the unnumbered file empty.
                SensorBufferFile = new StreamWriter(BufferFileNameTemp + ".log", false, System.Text.Encoding.Default);
            }
            else
            {
                IssueFound = true;
            }

            // The same ten-call chain and overwrite as for the .log file, applied to the .csv
            // names.
            if ((!IssueFound) &&
                (GF.DoBackupFile(BufferFileNameTemp + "_9.csv", BufferFileNameTemp + "_10.csv")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "_8.csv", BufferFileNameTemp + "_9.csv")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "_7.csv", BufferFileNameTemp + "_8.csv")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "_6.csv", BufferFileNameTemp + "_7.csv")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "_5.csv", BufferFileNameTemp + "_6.csv")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "_4.csv", BufferFileNameTemp + "_5.csv")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "_3.csv", BufferFileNameTemp + "_4.csv")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "_2.csv", BufferFileNameTemp + "_3.csv")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "_1.csv", BufferFileNameTemp + "_2.csv")) &&
                (GF.DoBackupFile(BufferFileNameTemp + ".csv", BufferFileNameTemp + "_1.csv")))
            {
                SensorDataFileCSV = new StreamWriter(BufferFileNameTemp + ".csv", false, System.Text.Encoding.Default);
            }
            else
            {
                IssueFound = true;
            }

            // The same chain for the Debug.csv names, where the number follows "Debug" rather than
            // an underscore.
            if ((!IssueFound) &&
                (GF.DoBackupFile(BufferFileNameTemp + "Debug_9.csv", BufferFileNameTemp + "Debug_10.csv")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "Debug_8.csv", BufferFileNameTemp + "Debug_9.csv")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "Debug_7.csv", BufferFileNameTemp + "Debug_8.csv")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "Debug_6.csv", BufferFileNameTemp + "Debug_7.csv")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "Debug_5.csv", BufferFileNameTemp + "Debug_6.csv")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "Debug_4.csv", BufferFileNameTemp + "Debug_5.csv")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "Debug_3.csv", BufferFileNameTemp + "Debug_4.csv")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "Debug_2.csv", BufferFileNameTemp + "Debug_3.csv")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "Debug_1.csv", BufferFileNameTemp + "Debug_2.csv")) &&
                (GF.DoBackupFile(BufferFileNameTemp + "Debug.csv", BufferFileNameTemp + "Debug_1.csv")))
            {
                DebugDataFileCSV = new StreamWriter(BufferFileNameTemp + "Debug.csv", false, System.Text.Encoding.Default);
            }
            else
            {
                IssueFound = true;
            }

            // One message covers a failure at any of the three files or at the path step. Writers
            // opened before the failure stay open.
            if (IssueFound)
            {
                GlobalFunctions.MessagePopUp("Failed to open log file! (file read only or busy)", ref SensorBufferFile, this.Text);
                return false;
            }
            // Starts the 2 s flush only after all three writers exist. Each successful call adds
            // one more Tick handler to the timer.
            TimerFileFlush.Interval = 2000;
            TimerFileFlush.Tick += new EventHandler(TimerFileFlushEvent);
            TimerFileFlush.Start();
            return true;
        }

        /// <summary>
        /// Flushes whichever writers are open so buffered lines reach disk at least every 2 s. For
        /// a Telnet link, the Telnet log is flushed too.
        /// </summary>
        private void TimerFileFlushEvent(object sender, EventArgs e)
        {
            if (null != SensorDataFileCSV)
            {
                SensorDataFileCSV.Flush();
            }
            if (null != DebugDataFileCSV)
            {
                DebugDataFileCSV.Flush();
            }
            if (null != SensorBufferFile)
            {
                SensorBufferFile.Flush();
            }
            if (TypeOfConnection == ConnectionType.EthernetTelnet)
            {
                TelnetConn.TelnetLogFileFlush();
            }
        }

        public bool StartConnection()
        {
            return StartConnection(true);
        }

        /// <summary>
        /// Opens the link named by TypeOfConnection, with ErrMesEn passed to the COM port call. For
        /// any other connection type, result stays false and the flush timer is not restarted.
        /// </summary>
        public bool StartConnection(bool ErrMesEn)
        {
            bool result = false;
            if (TypeOfConnection == ConnectionType.EthernetTelnet)
            {
                TelnetConn = new TelnetConnection(DeviceInterfaceAddress, DevicePortNumberIP_Telnet, out result, this);
                // A new session: a meter that restarted meanwhile no longer echoes, and replies
                // are found with or without an echo only while none is expected.
                TelnetEchoEnFlag = false;
            }
            else if (TypeOfConnection == ConnectionType.RS232_USB)
            {
                result = ComPortConn.ComPortEnable(DeviceInterfaceAddress, true, ErrMesEn);
            }
            // The link is back: SensorDisconnect stopped the file flush.
            if (result) TimerFileFlush.Start();
            return result;
        }

        /// <summary>
        /// Reads the device class and then, by mode, either loads the head and sensor properties
        /// and shows the measurement controls, or sets up the window for a boot-mode device.
        /// Returns false only when the head information or sensor properties cannot be read.
        /// </summary>
        private bool ReadSensorProperty()
        {
            CheckClassDevice();

            if (DeviceMode == MainWindow.DeviceMode.APPLICATION)
            {
                if (!ReadHeadInformation())
                {
                    GlobalFunctions.MessagePopUp("Read Head Information Error!", ref SensorBufferFile, this.Text);
                    return false;
                }
                // With no head attached, this returns true before GetSensorProperties. The setup
                // and statistic boxes are left in whatever state they had.
                if (currentSensor.Type == SensorType.NO_HEAD) return true;

                if (!GetSensorProperties())
                {
                    return false;
                }
                MeasurementValueLabel.Text = "0.000" + GlobalFunctions.CurrentUnitsSuffix(currentSensor.CurrentUnit);
                SetupGroupBox.Visible = true;
                SaveStartUpButton.Visible = true;
                StatisticGroupBox.Visible = true;
            }
            else
            {
                // In boot mode, measuring is blocked by disabling Start/Stop and hiding both
                // boxes. The caption shows the serial number and firmware version, the version
                // with two decimals.
                Setup_ToolStripMenuItem.Enabled = true;
                deviceToolStripMenuItem.Enabled = true;
                Zeroing_ToolStripMenuItem.Enabled = false;
                AboutText = "Boot Mode Device (S/N:" + ReadUserDeviceSerialN() + ")";
                AboutText += " (F/W:" + DeviceVersion.ToString("0.00") + ") " + "\n" + "\r";
                AboutText += "Address: " + DeviceInterfaceAddress;
                SetCaptionString();
                StartStopButton.Enabled = false;
                MeasurementValueLabel.Text = "--";
                StatisticGroupBox.Visible = false;
                SetupGroupBox.Visible = false;
            }
            return true;
        }

        /// <summary>
        /// Leaves at most one StartMeasurement_Event subscription. The handler is always removed
        /// first and re-added only when the timer ends up enabled. Removal with a new delegate
        /// works because delegates compare by target and method. With ENABLE false, Interval is
        /// never touched, so callers may pass 0.
        /// </summary>
        private void MeasurementTimerAct(bool ENABLE, int Interval)
        {
            TimerStartMeasuremen.Tick -= new EventHandler(StartMeasurement_Event);
            TimerStartMeasuremen.Enabled = ENABLE;
            if (TimerStartMeasuremen.Enabled)
            {
                TimerStartMeasuremen.Interval = Interval;
                TimerStartMeasuremen.Tick += new EventHandler(StartMeasurement_Event);
            }
        }

        /// <summary>
        /// Shows the newest reading from the circular array, and with StatisticEn set, refreshes
        /// the statistic labels and advances StatisticArrayPointer. PrepareAndPrintData writes the
        /// slot at the pointer just before calling, so the pointer marks the reading shown here.
        /// </summary>
        private void PrintCurrentValueAndStaticsticData(double ExponentFactor, bool StatisticEn)
        {
            double CurrentValue = StatisticCurrentValueArray[StatisticArrayPointer];

            // StringL is a field, so its previous value carries into the WFM branch and gives that
            // branch hysteresis.
            switch (currentSensor.ExtraMode)
            {
                case GlobalFunctions.SpecialMode.LOW_FREQ_POWER:
                    StringL = 6;
                    break;
                case GlobalFunctions.SpecialMode.WFM_Mode:
                    // Fewer digits are chosen as the value grows, but the value must fall 5% below
                    // a step to go back. From 5, a reading of 100000 gives 3. A later 96000 keeps
                    // 3, since it is at least 95000. A reading of 94000 drops to 4, through the
                    // 10000 test.
                    if ((CurrentValue >= 100000) ||
                        ((StringL == 3) && (CurrentValue >= 95000)))
                    {
                        StringL = 3;
                    }
                    else if ((CurrentValue >= 10000) ||
                       ((StringL == 4) && (CurrentValue >= 9500)))
                    {
                        StringL = 4;
                    }
                    else
                    {
                        StringL = 5;
                    }
                    break;
                case GlobalFunctions.SpecialMode.REGULAR:
                    StringL = 3;
                    break;
                default:
                    StringL = 3;
                    break;
            }
            DateTime TimeNow = DateTime.Now;

            double TimeDiff = TimeNow.Subtract(MeasuringOldTime).TotalMilliseconds;
            // The value label is rewritten at most once per MeasuringUdateTimeMs. Readings between
            // updates still reach the arrays and the logs.
            if (TimeDiff >= MeasuringUdateTimeMs)
            {
                MeasuringOldTime = TimeNow;
                MeasurementValueLabel.Text = GlobalFunctions.EngineeringFormat(CurrentValue, ExponentFactor, StringL) + GlobalFunctions.CurrentUnitsSuffix(currentSensor.CurrentUnit);
            }

            // With statistics off, the method returns before the pointer advances, so the next
            // reading overwrites the same slot.
            if (!StatisticEn) return;

            GlobalFunctions.StatisticStruct Stat;
            Stat.STDev = 0;
            Stat.Average = 0;
            Stat.Maximum = 0;
            Stat.Minimum = 0;

            // Tau is the mean step time in microseconds over the nonzero entries. For example,
            // steps of 1000, 1000 and 4000 with the rest zero give 6000 / 3 = 2000.
            double ActualAverageTime_us = StatisticTime_us_StepsArray.Sum();
            double ActualStepsTime = StatisticTime_us_StepsArray.Count(i => i != 0);

            double Tau = ActualAverageTime_us / ActualStepsTime;
            int TimeWnd = 1000; // 1 sec
            // A choice with a space in its text gives a window of 0. Otherwise the text is whole
            // seconds, turned into milliseconds: "60" becomes 60000.
            if (StatisticTimeChoiceComboBox.Text.Contains(" ")) TimeWnd = 0;
            else
            {
                bool Failure = false;
                try
                {
                    TimeWnd = System.Convert.ToInt32(StatisticTimeChoiceComboBox.Text) * 1000;
                }
                catch { Failure = true; }
                // Only 1 to 3600 s is accepted. A bad entry such as "0" or "abc" brings up a popup
                // and resets the box to "1", a 1000 ms window.
                if ((TimeWnd < 1000) || (TimeWnd > 3600 * 1000)) Failure = true;
                if (Failure)
                {
                    GlobalFunctions.MessagePopUp("Invalid value for average over time (allowed values: whole numbers from 1 to 3600)", ref SensorBufferFile, this.Text);
                    StatisticTimeChoiceComboBox.Text = "1";
                    TimeWnd = 1000;
                }
            }

            TimeDiff = TimeNow.Subtract(StatisticOldTime).TotalMilliseconds;
            // Statistics are recomputed at most once per StatisticUdateTimeMs, over TimeWnd ms of
            // the circular array ending at the pointer.
            if (TimeDiff >= StatisticUdateTimeMs)
            {
                StatisticOldTime = TimeNow;
                Stat = GlobalFunctions.StatisticCalculation(StatisticCurrentValueArray, Tau, StatisticArrayPointer, TimeWnd);

                // Standard deviation is formatted with exponent factor 0. Average, maximum and
                // minimum use the current reading's factor.
                string PStr = GlobalFunctions.EngineeringFormat(Stat.STDev, 0);
                STDevPrintLabel.Text = PStr + GlobalFunctions.CurrentUnitsSuffix(currentSensor.CurrentUnit);
                PStr = GlobalFunctions.EngineeringFormat(Stat.Average, ExponentFactor);
                AveragePrintLabel.Text = PStr + GlobalFunctions.CurrentUnitsSuffix(currentSensor.CurrentUnit);
                PStr = GlobalFunctions.EngineeringFormat(Stat.Maximum, ExponentFactor);
                MaximumPrintLabel.Text = PStr + GlobalFunctions.CurrentUnitsSuffix(currentSensor.CurrentUnit);
                PStr = GlobalFunctions.EngineeringFormat(Stat.Minimum, ExponentFactor);
                MinimumPrintLabel.Text = PStr + GlobalFunctions.CurrentUnitsSuffix(currentSensor.CurrentUnit);
            }
            // Wraps to 0 after the last index, so the arrays act as a ring of
            // MAXIMUM_LENGTH_FOR_STATISTIC_ARRAY readings.
            StatisticArrayPointer = StatisticArrayPointer < MAXIMUM_LENGTH_FOR_STATISTIC_ARRAY - 1 ? StatisticArrayPointer + 1 : 0;
        }

        /// <summary>
        /// Shows or closes a small borderless-looking form holding one red bold label.
        /// InformationPopMessageAct guards both directions, so repeated shows create one form and a
        /// close with none open does nothing.
        /// </summary>
        public void InformationPopMessageStart(string mess, bool ON_OFF)
        {
            if (ON_OFF)
            {
                // While a popup is open, a new message is ignored. Its text is not updated.
                if (InformationPopMessageAct) return;

                InformationPopMessageAct = true;
                Label lb1 = new Label();
                lb1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, FontStyle.Bold);
                lb1.ForeColor = Color.Red;
                lb1.TextAlign = ContentAlignment.MiddleCenter;
                lb1.Visible = true;
                lb1.Text = mess;
                lb1.AutoSize = true;
                lb1.Show();

                InformationPopMessage = new Form();
                InformationPopMessage.StartPosition = FormStartPosition.Manual;
                // The popup's top-left corner is placed at the center of this window, not centered
                // on it.
                InformationPopMessage.Location = new Point(Location.X + Size.Width / 2, Location.Y + Size.Height / 2);
                InformationPopMessage.ControlBox = false;
                InformationPopMessage.Controls.Add(lb1);
                // Starting at 1×1 with AutoSize lets the form grow to fit the auto-sized label.
                InformationPopMessage.Size = new Size(1, 1);
                InformationPopMessage.AutoSize = true;
                InformationPopMessage.Show();
            }
            else
            {
                if (InformationPopMessageAct)
                {
                    InformationPopMessage.Close();
                    InformationPopMessageAct = false;
                }
            }
        }

        private void StartMeasurement_Event(object sender, EventArgs e)
        {
            StartMeasurement_SM();
        }

        /// <summary>
        /// Runs one step of the connection state machine per timer tick. Each branch first disables
        /// the timer so a long step cannot be re-entered by further ticks, including while a
        /// MessageBox pumps messages. The branch then re-arms the timer if another step should
        /// follow; an interval of 1 makes the next state run almost at once.
        /// </summary>
        private void StartMeasurement_SM()
        {
            // Reconnect attempts are spaced 500 ms apart on Telnet and 1000 ms on a serial link.
            int TimeInterval = ((TypeOfConnection == ConnectionType.EthernetTelnet) ? 500 : 1000);

            switch (ConnectState)
            {
                // IDLE leaves the timer off and closes any popup, so nothing runs until
                // ConnectState changes and the timer is armed elsewhere.
                case RenewConnectiontSate.IDLE:
                    MeasurementTimerAct(false, 0);
                    InformationPopMessageStart("", false);
                    break;
                case RenewConnectiontSate.StartReconnect:
                    if (SensorBufferFile != null)
                    {
                        SensorBufferFile.Write(GlobalFunctions.DateTimeString() + "Try Reconnect");
                    }
                    // The popup is shown before the first attempt and stays up through the
                    // TryAutoReconnect steps.
                    MeasurementTimerAct(false, 0);
                    // The device state is saved once, when the link is lost, since the first
                    // attempt's disconnect stops measuring; CheckDevice resumes measurement after
                    // any attempt or a Retry only if it was running.
                    StateBeforeReconnect = deviceSt;
                    ConnectState = RenewConnectiontSate.TryAutoReconnect;
                    InformationPopMessageStart("Connection problem," + "\n" + "try reconnect", true);
                    MeasurementTimerAct(true, TimeInterval);
                    break; ;
                // Each attempt disconnects fully, then lets ReconnectProcedure choose the next
                // state. The timer is re-armed whatever it returns, so the next state runs after
                // TimeInterval.
                case RenewConnectiontSate.TryAutoReconnect:
                    MeasurementTimerAct(false, 0);
                    SensorDisconnect(true);
                    ConnectState = ReconnectProcedure();
                    MeasurementTimerAct(true, TimeInterval);
                    break;
                case RenewConnectiontSate.UserAskReconnect:
                    MeasurementTimerAct(false, 0);
                    // The dialog blocks this step; the timer was turned off above so no tick runs
                    // meanwhile.
                    DialogResult dr = MessageBox.Show("Lost connection : " + DeviceInterfaceAddress,
                                        "Lost connection " + DeviceInterfaceAddress,
                                        MessageBoxButtons.AbortRetryIgnore,
                                        MessageBoxIcon.Exclamation,
                                        MessageBoxDefaultButton.Button1);

                    // Retry goes back to automatic attempts, Abort closes the window, and Ignore
                    // or any other result goes to IDLE, which stops the cycle. Each is reached on
                    // the next 1 ms tick.
                    if (dr == System.Windows.Forms.DialogResult.Retry)
                    { MeasurementTimerAct(true, 1); ConnectState = RenewConnectiontSate.TryAutoReconnect; }
                    else if (dr == System.Windows.Forms.DialogResult.Abort)
                    { MeasurementTimerAct(true, 1); ConnectState = RenewConnectiontSate.CloseSensorWindow; }
                    else
                    { MeasurementTimerAct(true, 1); ConnectState = RenewConnectiontSate.IDLE; }
                    break;
                // Decides whether the reconnected meter is the same device. For EA1 class devices
                // the serial comes from DeviceSN, otherwise from the sensor record.
                case RenewConnectiontSate.CheckDevice:
                    MeasurementTimerAct(false, 0);
                    long old_DeviceSn = currentSensor.SerialNumber;
                    if (DeviceClass == MainWindow.DeviceClass.EA1) old_DeviceSn = DeviceSN;
                    // Clearing the sensor serial first means a head read that fails leaves 0, not
                    // the old number, for non-EA1 devices.
                    currentSensor.SerialNumber = 0;

                    ReadHeadInformation();
                    long new_DeviceSn = currentSensor.SerialNumber;
                    if (DeviceClass == MainWindow.DeviceClass.EA1) new_DeviceSn = DeviceSN;
                    // A mismatch closes the window only when a serial was known before. An old
                    // serial of 0 always passes, and an old 1234 with a new 5678 closes it.
                    if ((old_DeviceSn != new_DeviceSn) && (old_DeviceSn != 0))
                    {
                        if (SensorBufferFile != null)
                        {
                            SensorBufferFile.Write(GlobalFunctions.DateTimeString() + "Wrong device ,close sensor window");
                        }
                        ConnectState = RenewConnectiontSate.CloseSensorWindow;
                    }
                    else
                    {
                        if (SensorBufferFile != null)
                        {
                            SensorBufferFile.Write(GlobalFunctions.DateTimeString() + "Reconnect ended ");
                        }
                        // Same device: properties are reloaded, and measuring resumes only when it
                        // was running at the moment the link was lost.
                        if (ReadSensorProperty())
                        {
                            ConnectState = RenewConnectiontSate.ConnectionEnable;
                            if (StateBeforeReconnect == DeviceState.Measurement)
                            {
                                StartMeasurementFunc();
                            }
                        }
                        else
                        {
                            ConnectState = RenewConnectiontSate.CloseSensorWindow;
                        }
                    }
                    // Re-armed for every outcome, so ConnectionEnable or CloseSensorWindow runs on
                    // the next tick.
                    MeasurementTimerAct(true, 1);
                    break;
                // Ends the window after a failed or refused reconnect, disconnecting without the
                // flag used during attempts.
                case RenewConnectiontSate.CloseSensorWindow:
                    MeasurementTimerAct(false, 0);
                    if (SensorBufferFile != null)
                    {
                        SensorBufferFile.Write(GlobalFunctions.DateTimeString() + "Reconnect failed, close sensor window");
                    }
                    InformationPopMessageStart("", false);
                    SensorDisconnect(false);
                    // Cleared before Close so the closing path sees that no restart of this window
                    // is wanted.
                    NeedRestartSensorWindows = false;
                    this.Close();
                    break;
                // The normal running state. Each tick performs one action for the current device
                // state, and the called procedure decides whether to re-arm the timer.
                case RenewConnectiontSate.ConnectionEnable:
                    MeasurementTimerAct(false, 0);
                    InformationPopMessageStart("", false);

                    // For any other device state nothing here re-arms the timer, so the cycle
                    // stops.
                    switch (deviceSt)
                    {
                        case DeviceState.FirmwareUpgrade:
                            FUC.UpgradeState = FirmwarUpgradeClass.FirmwarUpgradeState.CHECK_IF_NEED_UPGRADE;
                            FUC.FirmwarUpgradeStateMachine();
                            break;
                        case DeviceState.Measurement:
                            // Power, raw and current readings share one polling routine.
                            if (currentSensor.CurrentUnit == GlobalFunctions.MeasurementUnit.POWER || currentSensor.CurrentUnit == GlobalFunctions.MeasurementUnit.RAW || currentSensor.CurrentUnit == GlobalFunctions.MeasurementUnit.AMPS)
                            {
                                // Interval 0 is passed because that routine's first call disables
                                // the timer, and the interval is ignored when disabling.
                                TimeInterval = 0;
                                ReadMeasurementPowerProcedure(TimeInterval);
                            }
                            else if (currentSensor.CurrentUnit == GlobalFunctions.MeasurementUnit.ENERGY)
                            {
                                if (currentSensor.Type != SensorType.PY)
                                {
                                    ReadMeasurementEnergyThermoProcedure();
                                }
                                else
                                {
                                    // A continuous-send mode change that is pending for a
                                    // pyroelectric head is sent before reading. The flag is
                                    // cleared only once the device accepts it.
                                    if ((currentSensor.CommandInCSmodePeriodFlag) &&
                                        (currentSensor.CS_Mode == ContinuousSendMode.NO_Continuous))
                                    {
                                        if (PyroC_CS_modeSet(currentSensor.tmpCS_Mode))
                                        {
                                            currentSensor.CommandInCSmodePeriodFlag = false;
                                        }
                                        else
                                        {
                                            // If the mode command fails, the tick ends here and
                                            // the next tick tries it again; this break leaves the
                                            // device-state switch.
                                            MeasurementTimerAct(true, TimeInterval);
                                            break;
                                        }
                                    }
                                    // A continuous-send mode uses its own read routine. Otherwise,
                                    // single readings are polled.
                                    if (currentSensor.CS_Mode != ContinuousSendMode.NO_Continuous)
                                    {
                                        ReadMeasurementEnergyPyro_CS_Mode_Procedure();
                                    }
                                    else
                                    {
                                        currentSensor.CS_Mode = ContinuousSendMode.NO_Continuous;
                                        ReadMeasurementEnergyPyroProcedure();
                                    }
                                }
                            }
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Polls a pyroelectric head for energy pulses with a 1 ms tick, one command per tick. An
        /// "EF" poll checks for a new value, "SE" reads it, and "SF" reads the frequency now and
        /// then. EnergySt carries the step between ticks.
        /// </summary>
        private void ReadMeasurementEnergyPyroProcedure()
        {
            string PacketToSend = "";
            string ans = "";
            MeasurementTimerAct(false, 0);
            // With a 1 ms period, both limits below are 1000 / 16 = 62 by integer division.
            int TimerPeriodNormSetting = 1;
            switch (EnergySt)
            {
                // Entered at start and after a long quiet spell. Resets both counters and the
                // timestamp, then goes straight to polling.
                case EnergyReadState.IDLE:
                    EnergySt = EnergyReadState.CHECK_NEW_VALUE_READY;
                    timer_EnergyReset = 0;
                    timer_FreqUpdate = 0;
                    oldTimeStamp = DateTime.Now; //must be before first measurement                
                    break;

                // After the "SF" reply, the first character is skipped and the rest parsed as Hz.
                // A failed send or parse shows "0.00".
                case EnergyReadState.FREQUENCY_UPDATE:
                    EnergySt = EnergyReadState.CHECK_NEW_VALUE_READY;
                    timer_FreqUpdate = 0;
                    if (SendCommand("SF", "", out ans))
                    {
                        double F;
                        try
                        {
                            // Parses from the second character onward, so a reply shorter than one
                            // character throws and falls to the catch.
                            F = Convert.ToDouble(ans.Substring(1));
                            string Fs = GlobalFunctions.EngineeringFormat(F, 0);
                            AdditionalData3.Visible = this.Enabled;
                            AdditionalData3.Text = Fs + "Hz";
                        }
                        catch
                        {
                            AdditionalData3.Text = "0.00";
                        }
                    }
                    else AdditionalData3.Text = "0.00";
                    break;

                // Both counters rise in the CHECK and WAIT steps, so each poll without a new value
                // adds 2 to timer_EnergyReset. It passes 62 at 64, on the 32nd such poll after a
                // print, and then the state resets and the labels clear.
                case EnergyReadState.WAIT_TRIGGER:
                    timer_EnergyReset++;
                    timer_FreqUpdate++;
                    if (timer_EnergyReset > 1000 / (16 * TimerPeriodNormSetting))
                    {
                        EnergySt = EnergyReadState.IDLE;
                        AdditionalData1.Text = "";
                        AdditionalData3.Text = "0Hz";
                    }
                    else EnergySt = EnergyReadState.CHECK_NEW_VALUE_READY;
                    break;

                // A reply containing "*1" means a value is waiting and leads to PRINT; anything
                // else goes to WAIT_TRIGGER.
                case EnergyReadState.CHECK_NEW_VALUE_READY:
                    timer_EnergyReset++;
                    timer_FreqUpdate++;
                    PacketToSend = "EF";
                    SendCommand(PacketToSend, "*", out ans);

                    EnergySt = (ans.Contains("*1")) ? EnergyReadState.PRINT : EnergyReadState.WAIT_TRIGGER;
                    break;

                // Reads the new energy and stamps the interval since the previous print or IDLE.
                case EnergyReadState.PRINT:
                    {
                        timer_FreqUpdate++;
                        AdditionalData1.Text = "Trig";
                        PacketToSend = "SE";
                        SendCommand(PacketToSend, "*", out ans);
                        DateTime NewTimeStamp = DateTime.Now;
                        // Milliseconds times 1000 gives microseconds, the unit PrepareAndPrintData
                        // stores in the step array.
                        double TimeElapsed = 1000.0 * NewTimeStamp.Subtract(oldTimeStamp).TotalMilliseconds;
                        oldTimeStamp = NewTimeStamp; //must be before new measurement
                        PrepareAndPrintData(ans, (int)TimeElapsed, true);
                        timer_EnergyReset = 0;
                        // A frequency read is slotted in only after a print, once more than 62
                        // ticks have counted since the last one.
                        EnergySt = (timer_FreqUpdate <= 1000 / (16 * TimerPeriodNormSetting)) ? EnergyReadState.CHECK_NEW_VALUE_READY : EnergyReadState.FREQUENCY_UPDATE;
                        break;
                    }
            }

            // The timer is re-armed only while the link check passes. Otherwise it stays off, as
            // turned off at the start of this method.
            if (CheckLinkConnectionStatus())
            {
                MeasurementTimerAct(true, TimerPeriodNormSetting);
            }
        }

        // for thermopile:
        private void ReadMeasurementEnergyThermoProcedure()
        {
            // Steps a thermopile energy reading through waiting, trigger, integration and
            // read-out, one command per tick. Ticks are 100 ms except right after a read, when 20
            // ms is used.
            string PacketToSend = "";
            string ans = "";
            MeasurementTimerAct(false, 0);
            int TimerPeriodNormSetting = 20;
            switch (EnergySt)
            {
                // If "EF" reports a value already waiting, it is read and discarded with "SE" so
                // the next cycle starts clean. Otherwise an "ER" reply with "*1" moves on to wait
                // for the trigger.
                case EnergyReadState.IDLE:
                    AdditionalData1.Text = "WAIT";
                    TimerPeriodNormSetting = 100;
                    PacketToSend = "EF";
                    SendCommand(PacketToSend, "*", out ans);
                    // is_pyro is set only from the "*1" in the EF reply.
                    bool is_pyro = ans.Contains("*1");
                    if (is_pyro)
                    {
                        SendCommand("SE", "");
                        EnergySt = EnergyReadState.IDLE;
                    }
                    else
                    {
                        PacketToSend = "ER";
                        SendCommand(PacketToSend, "*", out ans);
                        bool trig = ans.Contains("*1");
                        EnergySt = trig ? EnergyReadState.WAIT_TRIGGER : EnergyReadState.IDLE;
                    }
                    break;

                // Stays here while "ER" still answers "*1". Any other reply starts INTEGRATION.
                case EnergyReadState.WAIT_TRIGGER:
                    AdditionalData1.Text = "READY";
                    PacketToSend = "ER";
                    SendCommand(PacketToSend, "*", out ans);

                    EnergySt = ans.Contains("*1") ? EnergyReadState.WAIT_TRIGGER : EnergyReadState.INTEGRATION;
                    TimerPeriodNormSetting = 100;
                    break;

                // The value label shows zero while integrating. "EF" answering "*0" keeps
                // integrating, and anything else moves to PRINT.
                case EnergyReadState.INTEGRATION:
                    AdditionalData1.Text = "INTEGRATION";
                    MeasurementValueLabel.Text = "0.000" + GlobalFunctions.CurrentUnitsSuffix(currentSensor.CurrentUnit);
                    PacketToSend = "EF";
                    SendCommand(PacketToSend, "*", out ans);

                    EnergySt = (ans.Contains("*0")) ? EnergyReadState.INTEGRATION : EnergyReadState.PRINT;
                    TimerPeriodNormSetting = 100;
                    break;

                // The elapsed time comes from the SendCommand overload. Statistics are off, so the
                // reading is shown and logged but the statistic pointer does not advance.
                case EnergyReadState.PRINT:
                    {
                        AdditionalData1.Text = "READY";
                        PacketToSend = "SE";
                        int TimeElapsed;
                        SendCommand(PacketToSend, "*", out ans, out TimeElapsed, false);
                        PrepareAndPrintData(ans, TimeElapsed, false);
                        EnergySt = EnergyReadState.IDLE;
                        TimerPeriodNormSetting = 20;
                        break;
                    }
            }

            // Without a passing link check the timer is left off and this cycle stops.
            if (CheckLinkConnectionStatus())
            {
                MeasurementTimerAct(true, TimerPeriodNormSetting);
            }
        }

        /// <summary>
        /// Takes one power, current or raw reading per call and schedules the next. The tick is 1
        /// ms by default, 1000 ms for a pyroelectric head and 110 ms for WM.
        /// </summary>
        private void ReadMeasurementPowerProcedure(int interval)
        {
            // Only turns the timer off; the interval argument is not used when disabling.
            MeasurementTimerAct(false, interval);
            
            string ans = " ";
            int TimeElapsed;

            int TimerPeriodNormSetting = 1;
            // For a pyroelectric head, the frequency check runs at most once per
            // StatisticUdateTimeMs. An "EF" reply with "*1" leads to an "SF" read.
            if (currentSensor.Type == SensorType.PY)
            {
                TimerPeriodNormSetting = 1000;
                if (DateTime.Now.Subtract(TimeStampForFreq).TotalMilliseconds > StatisticUdateTimeMs)
                {
                    TimeStampForFreq = DateTime.Now;
                    ans = "";
                    SendCommand("EF", "*", out ans);
                    bool HighFreq = ans.Contains("*1");
                    if (HighFreq)
                    {
                        ans = "";
                        if (SendCommand("SF", "", out ans))
                        {
                            double F;
                            try
                            {
                                F = Convert.ToDouble(ans.Substring(1));
                                string Fs = GlobalFunctions.EngineeringFormat(F, 0);
                                AdditionalData3.Visible = this.Enabled;
                                AdditionalData3.Text = Fs + "Hz";
                            }
                            catch
                            {
                                AdditionalData3.Text = "";
                            }
                        }
                        else AdditionalData3.Text = "";
                        // Two misses in a row are needed to blank the frequency. After a hit, the
                        // count is 2; the first miss takes it to 1, and the second to 0, which
                        // clears the label and resets it to 2.
                        TicksWithoutPulses = 2;
                    }
                    else
                    {
                        TicksWithoutPulses--;
                        if (TicksWithoutPulses <= 0)
                        {
                            AdditionalData3.Text = "";
                            TicksWithoutPulses = 2;
                        }
                    }
                }
            }
            else if (currentSensor.Type == SensorType.WM)
            {
                // WM heads are polled every 110 ms.
                TimerPeriodNormSetting = 110;
            }
            ans = "";
            string PacketToSend;
            // The command follows the unit. Power uses "SC 5" on WM and "SP" elsewhere, and any
            // unit not listed falls back to "SP".
            switch (currentSensor.CurrentUnit)
            {
                case GlobalFunctions.MeasurementUnit.POWER:
                    PacketToSend = (currentSensor.Type == SensorType.WM) ? "SC 5" : "SP";
                    break;
                case GlobalFunctions.MeasurementUnit.AMPS:
                    PacketToSend = "SA";
                    break;
                case GlobalFunctions.MeasurementUnit.RAW:
                    PacketToSend = "SR";
                    break;
                case GlobalFunctions.MeasurementUnit.ENERGY:
                    PacketToSend = "SE";
                    break;
                default:
                    PacketToSend = "SP";
                    break;
            }

            // Only a successful send is displayed; a failed one still reaches the link check
            // below.
            if (SendCommand(PacketToSend, "*", out ans, out TimeElapsed, false))
            {
                PrepareAndPrintData(ans, TimeElapsed, true);
            }
            if (CheckLinkConnectionStatus())
            {
                // In turbo mode the state machine is called directly rather than through the
                // timer. Because the old count is compared, values 0 to 100 pass, giving 101
                // back-to-back nested readings before the counter resets and the normal tick
                // resumes.
                if (TurboUpgradeCheckBox.Checked)
                {
                    if ((TurboModeCounter++) <= 100)
                    {
                        StartMeasurement_SM();
                        return;
                    }
                }
                TurboModeCounter = 0;
                MeasurementTimerAct(true, TimerPeriodNormSetting);
            }
        }

        /// <summary>
        /// Parses one reply, updates the chart and limit colors, writes the CSV lines, stores the
        /// reading and its step time in the statistic ring, and refreshes the display. Any
        /// exception in these steps ends in the outer catch, which shows the raw reading text.
        /// </summary>
        private void PrepareAndPrintData(string ANS, int TimeOutUs, bool StatisticEn)
        {
            double Reading = 0.0;
            string ReadingText = "";

            try
            {
                bool BulkData = false;
                double BulkValue = 0;
                double BulkIn = 0;
                double BulkOut = 0;
                double BulkFlow = 0;
                double BulkInSteadyError = 0;
                double BulkSensitivityFactor = 0;
                double BulkRespSteadyError = 0;

                // A WM reply carries space-separated fields after its first character: inlet and
                // outlet temperature, flow, the reading or an OVER marker, then additional values,
                // with a final flag.
                if (currentSensor.Type == SensorType.WM)
                {
                    bool OverRange = false;
                    try
                    {
                        string[] words = ANS.Substring(1).Split(' ');
                        int lastWordIndex = words.Length - 1;
                        // At least five fields are needed before any is parsed. With fewer, the
                        // colors below use the previous temperatures and flow, and the reading
                        // stays 0.
                        if (lastWordIndex >= 4)
                        {
                            try
                            {
                                T_IN_Current = Convert.ToDouble(words[0]);
                                T_OUT_Current = Convert.ToDouble(words[1]);
                                FLOW_Current = Convert.ToDouble(words[2]);
                                ReadingText = words[3];
                                OverRange = ReadingText.Contains("OVER");
                                // An OVER marker is stored as a reading of 0, and it turns the
                                // value label red below.
                                Reading = (OverRange) ? 0 : Convert.ToDouble(ReadingText);
                                BulkValue = Convert.ToDouble(words[4]);
                                BulkIn = Convert.ToDouble(words[5]);
                                BulkInSteadyError = Convert.ToDouble(words[6]);
                                BulkOut = Convert.ToDouble(words[7]);
                                BulkRespSteadyError = Convert.ToDouble(words[8]);
                                BulkSensitivityFactor = Convert.ToDouble(words[9]);
                                // For firmware above 1.03, the field before the flag is also
                                // parsed.
                                if (DeviceVersion > 1.03)
                                    BulkFlow = Convert.ToDouble(words[lastWordIndex - 1]);
                            }
                            catch
                            {

                            }
                            // A last field without "1" ends the method here, so that reply is not
                            // charted, logged or added to statistics.
                            BulkData = words[lastWordIndex].Contains("1");
                            if (!BulkData) return;
                            AdditionalData1.Text = BulkValue.ToString("0.00°C");
                            AdditionalData2.Text = T_OUT_Current.ToString("0.00°C");
                            AdditionalData3.Text = FLOW_Current.ToString("0.00 l/m");
                            AddNewDataOnChart(Reading, FLOW_Current, T_IN_Current, T_OUT_Current, T_OUT_Current - T_IN_Current);
                        }

                        // Each limit takes part only when it is above 0. With UserPowerMax at 0,
                        // the reading is never shown red however large.
                        MeasurementValueLabel.ForeColor = ((OverRange) || ((Reading > WFAlimits.UserPowerMax) && (WFAlimits.UserPowerMax > 0))) ? Color.Red : Color.Black;
                        AdditionalData3.ForeColor = ((FLOW_Current < WFAlimits.FlowRateMin) && (WFAlimits.FlowRateMin > 0)) || ((FLOW_Current > WFAlimits.FlowRateMax) && (WFAlimits.FlowRateMax > 0)) ? Color.Red : Color.Black;
                        AdditionalData2.ForeColor = ((T_OUT_Current - T_IN_Current > WFAlimits.DeltaTemperatureMax) && (WFAlimits.DeltaTemperatureMax > 0)) ? Color.Red : Color.Black;
                        AdditionalData1.ForeColor = (((T_OUT_Current - T_IN_Current > WFAlimits.DeltaTemperatureMax) && (WFAlimits.DeltaTemperatureMax > 0)) || ((T_IN_Current > WFAlimits.InputTemperatureMax) && (WFAlimits.InputTemperatureMax > 0))) ? Color.Red : Color.Black;
                    }
                    catch
                    {
                        Reading = 0;
                    }
                }
                else
                {
                    // Other heads send a single number after the first character. A reply that
                    // fails to parse goes to the outer catch and is shown as text.
                    ReadingText = ANS.Substring(1);
                    Reading = System.Convert.ToDouble(ReadingText);
                    AddNewDataOnChart(Reading);
                }

                // The chart has already received this first reading; only logging and statistics
                // skip it.
                if (FirstTimeMeasFlag)
                {
                    FirstTimeMeasFlag = false;
                    return; // fake reading
                }

                // Headers are written once, just before the first logged reading.
                if (FirstTimePrintFlag)
                {
                    FirstTimePrintFlag = false;
                    WriteHeaderToLogFiles();
                }
                // The time column is seconds since StartTime. WM rows round it to whole seconds,
                // while others keep three decimals.
                double TimeStampMeas = DateTime.Now.Subtract(StartTime).TotalSeconds;

                if (null != SensorDataFileCSV)
                {
                    if (currentSensor.Type == SensorType.WM)
                    {
                        SensorDataFileCSV.WriteLine((TimeStampMeas).ToString("0") + "," + T_IN_Current.ToString("0.000") + "," + T_OUT_Current.ToString("0.000") + "," + FLOW_Current.ToString("0.000") + "," + Reading.ToString("0.00000E0"));
                    }
                    else
                    {
                        SensorDataFileCSV.WriteLine((TimeStampMeas).ToString("0.000") + "," + Reading.ToString("0.000E0") + "," + GlobalFunctions.CurrentUnitsSuffix(currentSensor.CurrentUnit));
                    }
                }
                if (null != DebugDataFileCSV)
                {
                    if (currentSensor.Type == SensorType.WM)
                    {
                        DebugDataFileCSV.WriteLine((TimeStampMeas).ToString("0.000") + "," + Reading.ToString("0.00000E0") + "," + BulkValue.ToString("0.000") + "," + T_IN_Current.ToString("0.000") + "," + T_OUT_Current.ToString("0.000") +
                                                   "," + BulkIn.ToString("0.000") + "," + FLOW_Current.ToString("0.000") + "," + BulkOut.ToString("0.000") + "," +
                                                   BulkSensitivityFactor.ToString("0") + "," + BulkInSteadyError.ToString("0") + "," + BulkRespSteadyError.ToString("0.000") + "," + BulkFlow.ToString("0.0000"));
                    }
                    else
                    {
                        DebugDataFileCSV.WriteLine((TimeStampMeas).ToString("0.000") + "," + Reading.ToString("0.000E0") + "," + GlobalFunctions.CurrentUnitsSuffix(currentSensor.CurrentUnit));
                    }
                }

                // The slot is filled before the display call, which may advance the pointer.
                StatisticCurrentValueArray[StatisticArrayPointer] = Reading;
                StatisticTime_us_StepsArray[StatisticArrayPointer] = TimeOutUs;
                // The exponent of the reading text picks the display factor. For example,
                // "1.234E-3" gives "1E-3", which is 0.001. Text without an E throws here, after
                // the row was logged and stored, and the catch then shows the raw text.
                string pow10 = "1" + ReadingText.Substring(ReadingText.IndexOf('E'));
                double ExponentFactor = Convert.ToDouble(pow10);

                PrintCurrentValueAndStaticsticData(ExponentFactor, StatisticEn);
                if (TestMode)
                    TestModeFunc();

            }
            catch
            {
                // An OVER reply shows zero temperatures, and the reading label gets whatever text
                // was parsed.
                if (ReadingText.Contains("OVER"))
                {
                    AdditionalData1.Text = (0).ToString("0.00°C");
                    AdditionalData2.Text = (0).ToString("0.00°C");
                }
                try { MeasurementValueLabel.Text = ReadingText; }
                catch { MeasurementValueLabel.Text = ""; }
            }
        }

        /// <summary>
        /// Steps through ranges during a noise test. Each time TestAllRAngeNoise reports a finished
        /// measurement, the range and its statistics are logged, and the next range is set with
        /// "WR" until range 15 is reached.
        /// </summary>
        private void TestModeFunc()
        {
            string ans = " ";
            GlobalFunctions.StatisticStruct Stat;
            // 66666.67 us between samples makes the 10 s window of TestAllRAngeNoise span its
            // 150 samples.
            if (GlobalFunctions.TestAllRAngeNoise(StatisticCurrentValueArray, 66666.66666666667, StatisticArrayPointer, out Stat))
            {
                // The current range is read back as an integer after the reply's first character.
                SendCommand("RR", "*", out ans);
                int rn_int = Convert.ToInt32(ans.Substring(1));
                // Example: range 14 moves to 15 and the statistics restart. When range 15
                // completes, the else branch logs it, closes the file and ends test mode.
                if (rn_int < 15)
                {
                    SendCommand("WR " + (rn_int + 1).ToString(), "*");
                    if (TestFile != null)
                    {
                        TestFile.Write(rn_int.ToString() + "," + Stat.Average.ToString() + "," + Stat.STDev.ToString() + "," + Stat.Maximum.ToString() + "," + Stat.Minimum.ToString() + "\n");
                    }
                    ResetStatistictValue();
                }
                else
                {
                    // The final range is logged the same way before the file is closed and the
                    // test button is enabled again.
                    if (TestFile != null)
                    {
                        TestFile.Write(rn_int.ToString() + "," + Stat.Average.ToString() + "," + Stat.STDev.ToString() + "," + Stat.Maximum.ToString() + "," + Stat.Minimum.ToString() + "\n");
                        TestFile.Close();
                        TestFile = null;
                    }
                    TestMode = false;
                    TestNoiseButton.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Sends a command and discards the reply and timing, passing ReconectEnable through to the
        /// full overload.
        /// </summary>
        public bool SendCommand(string comm, string ReplyExpected, bool ReconectEnable)
        {
            int TimeElapsed;
            string ans = "";
            return SendCommand(comm, ReplyExpected, out ans, out TimeElapsed, false, ReconectEnable);
        }

        /// <summary>
        /// Same as above, using the overload without the ReconectEnable argument.
        /// </summary>
        public bool SendCommand(string comm, string ReplyExpected)
        {
            int TimeElapsed;
            string ans = "";
            return SendCommand(comm, ReplyExpected, out ans, out TimeElapsed, false);
        }
    }
}
