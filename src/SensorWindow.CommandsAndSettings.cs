/*
 * Sends text commands to a connected sensor and applies the form's command, measurement and
 * setting controls through those commands. Every command goes through the private SendCommand
 * overload. It picks the serial/USB or Telnet link from TypeOfConnection, checks the reply against
 * an expected substring, logs both directions to SensorBufferFile, and on failure either pops up
 * or logs a message and may start a reconnect by setting ConnectState. Range, wavelength, filter
 * and threshold changes then re-read the device state, most with the same sequence:
 * ResetEnergySM_Thermo, WaitChangesEnd, ResetStatistictValue and ReadSettingAndUpdateGUI. The
 * methods share the form's fields, mainly currentSensor, deviceSt, ConnectState and the log file.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Data;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Resources;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Security.Policy;
using System.Security.Permissions;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using System.Text;
using System.Net.Sockets;
using ZedGraph;

namespace SelsaRa
{
    public partial class SensorWindow : System.Windows.Forms.Form
    {
        // --->> SendCommand <<-----
        // Description: Function allows to send a command to device through a given connection
        // Parameters: string comm - command to send
        //             string ReplyExpected -reply with the expected string
        //             out string ANS  -  reply message
        // Returns: true if the command was sent and the expected reply was received

        public bool SendCommand(string comm, string ReplyExpected, out string ANS)
        {
            // The elapsed time is discarded. Failures are never shown as a pop-up, and through the
            // overload below a failure may start the reconnect sequence.
            int useless;
            return SendCommand(comm, ReplyExpected, out ANS, out useless, false);
        }

        /// <summary>
        /// Like the overload above, but the caller decides whether a failed command shows a pop-up
        /// or is only logged.
        /// </summary>
        public bool SendCommand(string comm, string ReplyExpected, out string ANS, bool MessageEn)
        {
            int useless;
            return SendCommand(comm, ReplyExpected, out ANS, out useless, MessageEn);
        }
        // Parameters: string comm - command to send
        //             string ReplyExpected -reply with the expected string
        //             out string ANS  -  reply message
        public bool SendCommand(string comm, string ReplyExpected, out string ANS, out int TimeOutUs, bool MessageEn)
        {
            // All the public overloads reach here with reconnect enabled except
            // SendCommandLongWait. TimeOutUs returns the measured round trip in microseconds.
            return SendCommand(comm, ReplyExpected, out ANS, out TimeOutUs, MessageEn, true);
        }

        /// <summary>
        /// Runs with pop-ups off and reconnect off, so a failure is only logged and returned as
        /// false; ConnectState is left alone.
        /// </summary>
        public bool SendCommandLongWait(string comm, string ReplyExpected, out string ANS)
        {
            int useless;
            return SendCommand(comm, ReplyExpected, out ANS, out useless, false, false);
        }

        /// <summary>
        /// Returns true only when commandERR is still AllOk at the end. Each stage (connect check,
        /// write, receive, reply match) runs only if the stages before it succeeded.
        /// </summary>
        private bool SendCommand(string comm, string ReplyExpected, out string ANS, out int TimeOutUs, bool MessageEn, bool ReconectEnable)
        {

            // The Send button and the double-click on the command box are unhooked while a command
            // is in flight, so a click cannot start a second command on the same link. Every
            // return path must hook them back, as the early return in the continuous-mode block
            // and the final return both do; each unhooks first, so a nested call or the Send
            // click hooking them back too leaves each hooked once.
            SendCommButton.Click -= new System.EventHandler(this.SendCommandButton_Click);
            this.CommandStringTextBox.DoubleClick -= new System.EventHandler(this.SendCommandButton_Click);


            // Raw reply, written to the buffer file
            string reply_Out = "ERROR";
            // ANS is cleared first so that every path, including a failed connect check, hands the
            // caller a defined string.
            ANS = "";
            // CommandProcedureAct stays true while the command runs and is cleared just before the
            // final return.
            CommandProcedureAct = true;
            TimeOutUs = 0;
            // commMessage keeps the "$"-prefixed text for the Telnet status label, because comm
            // itself is rewritten with "$" and "\r" on that branch.
            string commMessage = "$" + comm;
            bool result = true;
            // commandERR holds the first stage that failed and selects the message text in the
            // switch below.
            CommandError commandERR = CommandError.AllOk;
            // temporary variable
            string write_time = "";
            string read_time = "";
            string OutPrintCommand;
            string p;
            int useless;

            #region cs_mode
            // discard events on change in continuous mode
            if (currentSensor.CS_Mode != ContinuousSendMode.NO_Continuous)
            {
                // Any command other than the CS1 exit command itself first turns continuous mode
                // off. The old mode goes to tmpCS_Mode. CS_Mode is set to NO_Continuous before the
                // nested call, so that call skips this block instead of recursing. Both spellings
                // are tested so the exit command does not trigger itself. This method never puts
                // the saved mode back.
                if (!comm.Contains("CS1") && !comm.Contains("CS 1"))
                {
                    currentSensor.CommandInCSmodePeriodFlag = true;
                    currentSensor.tmpCS_Mode = currentSensor.CS_Mode;
                    currentSensor.CS_Mode = ContinuousSendMode.NO_Continuous;
                    p = "*";
                    // The exit command runs with pop-ups and reconnect off. The caller's command
                    // is given up only when the call fails and its reply has no "*". A failed call
                    // whose reply still contains "*" falls through and sends the command anyway.
                    if (SendCommand("CS 1", p, out OutPrintCommand, out useless, false, false) == false && !OutPrintCommand.Contains(p))
                    {
                        if (SensorBufferFile != null)
                        {
                            try
                            {
                                // On give-up, the caller's framed command and the exit reply are
                                // logged, both stamped with the current time. The exit reply
                                // becomes ANS. If a write throws, the log file reference is
                                // dropped so later writes skip it.
                                SensorBufferFile.Write(GlobalFunctions.DateTimeString() + GlobalFunctions.CangeBinaryCodesToString(("$" + comm + "\r")));
                                SensorBufferFile.Write(GlobalFunctions.DateTimeString() + GlobalFunctions.CangeBinaryCodesToString(OutPrintCommand));
                            }
                            catch
                            {
                                SensorBufferFile = null;
                            }

                        }
                        ANS = OutPrintCommand;
                        // This early return rehooks the Send handlers exactly as the final return
                        // does.
                        SendCommButton.Click -= new System.EventHandler(this.SendCommandButton_Click);
                        this.CommandStringTextBox.DoubleClick -= new System.EventHandler(this.SendCommandButton_Click);
                        SendCommButton.Click += new System.EventHandler(this.SendCommandButton_Click);
                        this.CommandStringTextBox.DoubleClick += new System.EventHandler(this.SendCommandButton_Click);
                        return false;
                    }
                }
            }
            #endregion

            // Serial/USB path: ComPortConn sends the command, matches ReplyExpected itself and
            // returns the CommandError. comm is passed by ref, so the text logged and shown below
            // is whatever that call leaves in it.
            if (TypeOfConnection == ConnectionType.RS232_USB)
            {
                // hardcoded
                TimeOutUs = 60000;
                string buffer = "";
                // The start time is taken just before the send, so the measured time covers write,
                // wait and read.
                DateTime start = DateTime.Now;
                write_time = GlobalFunctions.DateTimeString();
                commandERR = ComPortConn.SendCommandComPort(ref comm, ReplyExpected, out ANS, out buffer);
                read_time = GlobalFunctions.DateTimeString();
                reply_Out = ANS;

                // Elapsed milliseconds become microseconds, and the label shows milliseconds. For
                // example, 12.5 ms elapsed gives TimeOutUs 12500 and the label "13".
                TimeOutUs = Convert.ToInt32(1000.0 * DateTime.Now.Subtract(start).TotalMilliseconds);
                TimeoutTextLabel.Text = (TimeOutUs / 1000.0).ToString("0");

                // The carriage return is stripped so the label shows the command and reply on one
                // line.
                CommandTexLabel.Text = comm.Replace("\r", "") + "->" + ANS;
            }
            else
            {
                // Telnet path: the command is framed here as "$" + command + "\r", and this framed
                // text is also what gets logged.
                comm = "$" + comm + "\r";

                // When the link is down, the write and receive are skipped and the error branch
                // reports "No connection".
                if (!CheckLinkConnectionStatus())
                {
                    commandERR = CommandError.Connect;
                }
                // write to buffer file & LOG  & display
                write_time = GlobalFunctions.DateTimeString();
                if (commandERR == CommandError.AllOk)
                {
                    try
                    {
                        // Any exception from the write is reported as a Sending error rather than
                        // thrown to the caller.
                        TelnetConn.WriteLine(comm);
                    }
                    catch
                    {
                        commandERR = CommandError.Sending;
                    }
                }
                // The && chain calls ReceiveCommandReply only after a clean write. That call fills
                // ANS with the reply, reply_Out with the raw text for the log, and TimeOutUs with
                // the round trip. A failed receive while deviceSt is FirmwareUpgrade is not
                // counted as an error.
                if ((commandERR == CommandError.AllOk) && (TelnetConn.ReceiveCommandReply(comm, out ANS, out reply_Out, out TimeOutUs) == false) && (deviceSt != DeviceState.FirmwareUpgrade))
                {
                    commandERR = CommandError.Receiving;
                }
                read_time = GlobalFunctions.DateTimeString();

                // TimeOutUs is in microseconds and the label shows whole milliseconds; for
                // example, 2400 shows as "2".
                TimeoutTextLabel.Text = (TimeOutUs / 1000.0).ToString("0");

                CommandTexLabel.Text = commMessage + "->" + ANS;
                // An empty ReplyExpected accepts any reply. Otherwise the match is a plain
                // substring test, so "*" passes for any reply with an asterisk anywhere in it.
                if ((commandERR == CommandError.AllOk) && ReplyExpected != "" && ANS.Contains(ReplyExpected) == false)
                {
                    commandERR = CommandError.Reply;
                }
            }
            //file write
            if (SensorBufferFile != null)
            {
                try
                {
                    SensorBufferFile.Write(write_time + GlobalFunctions.CangeBinaryCodesToString(comm));
                    SensorBufferFile.Write(read_time + GlobalFunctions.CangeBinaryCodesToString(reply_Out));
                }
                catch
                {
                    SensorBufferFile = null;
                }
            }

            //print one time message
            if (commandERR != CommandError.AllOk)
            {
                // Only the Connect case overwrites ANS, with "not connect". In the other cases the
                // caller gets whatever reply text was received.
                string message = "";
                switch (commandERR)
                {
                    case CommandError.Connect:
                        {
                            message = " No connection (" + comm + ")";
                            ANS = "not connect";
                            break;
                        }
                    case CommandError.Sending:
                        {
                            message = " Command Sending Error :" + comm;
                            break;
                        }
                    case CommandError.Receiving:
                        {

                            message = " BAD Receive " + GlobalFunctions.CangeBinaryCodesToString(reply_Out);
                            break;
                        }
                    case CommandError.Reply:
                        {

                            message = " BAD Reply " + GlobalFunctions.CangeBinaryCodesToString(reply_Out);
                            break;
                        }
                }

                // MessageEn chooses between a pop-up, which is also handed the log file, and a
                // plain timestamped line in the log file.
                if (MessageEn)
                {
                    GlobalFunctions.MessagePopUp(message, ref SensorBufferFile, this.Text);
                }
                else
                {
                    if (SensorBufferFile != null)
                    {
                        SensorBufferFile.Write(GlobalFunctions.DateTimeString() + message);
                    }
                }

                // With reconnect enabled, a failure sets ConnectState to StartReconnect and calls
                // MeasurementTimerAct(true, 1), leaving the reconnect to whatever acts on that
                // state.
                if (ReconectEnable)
                {
                    ConnectState = RenewConnectiontSate.StartReconnect;
                    MeasurementTimerAct(true, 1);
                }
                result = false;
            }

            // A log file that is null, whether it was never opened or was dropped after a failed
            // write, shows one error box. BufferFileActFailed then keeps later commands from
            // showing it again. The non-short-circuit & has no side effects here.
            if (((BufferFileActFailed == false) & (SensorBufferFile == null)))
            {
                MessageBox.Show("Log file Error! (" + comm + ")", DeviceInterfaceAddress, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                BufferFileActFailed = true;
            }

            // The in-progress flag is cleared before the handlers are rehooked. Unhooking first
            // keeps each handler attached exactly once, even if a nested call or the click handler
            // already rehooked them.
            CommandProcedureAct = false;
            SendCommButton.Click -= new System.EventHandler(this.SendCommandButton_Click);
            this.CommandStringTextBox.DoubleClick -= new System.EventHandler(this.SendCommandButton_Click);
            SendCommButton.Click += new System.EventHandler(this.SendCommandButton_Click);
            this.CommandStringTextBox.DoubleClick += new System.EventHandler(this.SendCommandButton_Click);
            return result;
        }

        // ---> END OF SendCommand <---

        // ---->>  SensorDisconnect() << -----
        // Description: Procedure disables comports and outside ports , implements user visible changes for a new connection.
        // Parameters: bool CommandEnable  - send Quit define
        // Returns: nothing

        public void SensorDisconnect(bool CommandEnable)
        {
            // Stop Timers
            TimerFileFlush.Stop();

            // When the link is already down, only the flush timer is stopped: measurement state,
            // ports and panels are left as they are.
            if (!CheckLinkConnectionStatus())
            {
                return;

            }

            // Measurement is stopped first, which also switches continuous mode off and sets
            // ConnectState and deviceSt to IDLE.
            StopMeasurementFunc();

            if (TypeOfConnection == ConnectionType.RS232_USB)
            {
                // The serial/USB path only disables the port; CommandEnable has no effect there,
                // so no quit command is sent.
                ComPortConn.ComPortEnable(DeviceInterfaceAddress, false, false);
            }
            else
            {
                if (currentSensor.CS_Mode != ContinuousSendMode.NO_Continuous)
                {
                    // Continuous mode is switched off before the quit command, so the reply to
                    // that command is not mixed into streamed data.
                    PyroC_CS_modeSet(ContinuousSendMode.NO_Continuous);
                }

                // QUIT interface

                if (CommandEnable)
                {
                    // The quit command runs with reconnect enabled. If it fails, ConnectState
                    // becomes StartReconnect, which is why the form-closing handler resets that
                    // state afterwards.
                    SendCommand(@"QU", "*OK");
                }

                TelnetConn.TelnetDisconnection();
                try
                {
                    // Closing the UDP socket may throw, for example if it was never opened; that
                    // exception is ignored so the GUI still changes.
                    UDP_Socket.Close();
                }
                catch { }
            }

            // The setup, statistics and save-startup controls are hidden, and an open graph window
            // is retitled to show the disconnect.
            SetupGroupBox.Visible = false;
            StatisticGroupBox.Visible = false;
            SaveStartUpButton.Visible = false;

            if (GraphsChartOpenned)
            {
                GraphsChart.myGraphControl.GraphPane.Title.IsVisible = true;
                GraphsChart.myGraphControl.GraphPane.Title.Text = "Sensor Disconnect";
                GraphsChart.Refresh();
            }
        }

        // ---> END OF SensorDisconnect <---



        // ---->>  SendCommandButton_Click <<  ----
        // Description: Click reaction on "Send" .
        // Parameters: object sender  -  not used
        //             EventArgs e  -
        // Returns: nothing
        private void SendCommandButton_Click(object sender, System.EventArgs e)
        {

            // The button is disabled and both Send handlers are unhooked for the whole handler, so
            // the same command cannot be started twice. Both are restored at the end on every
            // path.
            this.SendCommButton.Enabled = false;
            this.SendCommButton.Click -= new System.EventHandler(this.SendCommandButton_Click);
            this.CommandStringTextBox.DoubleClick -= new System.EventHandler(this.SendCommandButton_Click);

            // With no link, one connect attempt is made; the sensor properties are read only if it
            // succeeds. If the link is still down after that, nothing is sent.
            if (!CheckLinkConnectionStatus())
            {
                //connecting failed?
                if (StartConnection())
                {
                    ReadSensorProperty();
                }
            }

            if (CheckLinkConnectionStatus())
            {
                string ANS;
                // Send command  when UDP EN
                int useless;
                // With the UDP option checked, the typed command goes out as a datagram rather
                // than through SendCommand, so it is neither logged nor reply-checked here.
                if (UDP_CommandEnCheckBox.Checked)
                {


                    string com = CommandStringTextBox.Text;

                    // The counter is incremented before the frame is built, even if the send then
                    // fails.
                    CommandIndicatorCounter++;

                    try
                    {
                        // Frame layout: RequestCommandStartString, the counter as four uppercase
                        // hex digits, "$", the command, then CR LF. For example, counter 26 is
                        // written as "001A".
                        com = RequestCommandStartString + CommandIndicatorCounter.ToString("X4") + "$" + com + "\r\n";
                        byte[] buf = Encoding.ASCII.GetBytes(com);
                        UDP_Socket.BeginSendTo(buf, 0, buf.Length, SocketFlags.None, UDP_EndPoint, UDP_Send, null);

                        // The send is asynchronous, so this shows whatever UDP_ReplyText holds
                        // now, which may be the reply to an earlier command, until UDP_Receive
                        // shows this command's reply.
                        CommandReply.Text = UDP_ReplyText;
                    }
                    catch (Exception ex)
                    {
                        // A send that fails, on a missing or closed socket, shows why instead.
                        CommandReply.Text = ex.Message;
                    }
                }
                // Send command with output
                else
                {
                    // The normal path accepts any reply (empty ReplyExpected), shows failures as
                    // pop-ups with reconnect allowed, and puts the reply text or "not connect" in
                    // the reply box.
                    SendCommand(CommandStringTextBox.Text, "", out ANS, out useless, true);
                    CommandReply.Text = ANS;
                }
            }

            // Re-enabled and rehooked after both paths. Unhooking first means the rehook leaves
            // exactly one subscription per event.
            this.SendCommButton.Enabled = true;
            this.SendCommButton.Click -= new System.EventHandler(this.SendCommandButton_Click);
            this.CommandStringTextBox.DoubleClick -= new System.EventHandler(this.SendCommandButton_Click);
            this.SendCommButton.Click += new System.EventHandler(this.SendCommandButton_Click);
            this.CommandStringTextBox.DoubleClick += new System.EventHandler(this.SendCommandButton_Click);
        }

        // ---> END OF SendCommandButton_Click <---

        // ---->>  CheckConnectionHP << -----
        // Description: CheckConnectionHP checks the link and sends the HP command.
        // Parameters: nothing
        // Returns: true if the device answered
        public bool CheckConnection_HP()
        {
            // The && skips the "HP" command when the link is down. The check has no pop-up, allows
            // reconnect, and passes on any reply containing "*".
            return CheckLinkConnectionStatus() && SendCommand("HP", "*", false);
        }

        // ---> END OF CheckConnectionHP <---

        // ---->>  ReconnectProcedure << -----
        // Description: ReconnectProcedure implements  Test and reconnect procedures.
        // Parameters:
        // Returns: SensorWindow.RenewConnectiontSate

        private RenewConnectiontSate ReconnectProcedure()
        {
            // Runs one probe and returns the next reconnect state. The probe checks the interface
            // is listed, waits 100 ms and sends "HP". If that fails, it makes one
            // StartConnection(false) attempt and sends "HP" again.
            bool result = false;
            bool PresentInDevList = false;
            PresentInDevList = CheckIfInterfacePresent();
            // The 100 ms pause blocks the calling thread before the link is probed.
            Thread.Sleep(100);

            if (PresentInDevList)
            {
                if (!CheckConnection_HP())
                {
                    if (StartConnection(false))
                    {
                        result = CheckConnection_HP();
                    }
                }
                else
                {
                    result = true;
                }
            }

            // ShotCounter counts failed probes and is checked before it is incremented. From 0,
            // three failures return TryAutoReconnect with the counter at 1, 2 and 3. The next call
            // sees 3 and returns UserAskReconnect, whatever its probe found, and resets the
            // counter to 0.
            if (ShotCounter < 3)
            {
                if ((!result) | (!PresentInDevList))
                {
                    ShotCounter++;
                    CommandTexLabel.Text = "Lost connection ,try Auto Reconnect " + ShotCounter.ToString();
                    try
                    {
                        // A null or failing log file throws here, and that exception is ignored so
                        // the state is still returned.
                        SensorBufferFile.Write((GlobalFunctions.DateTimeString() + CommandTexLabel.Text));
                    }
                    catch { }

                    return RenewConnectiontSate.TryAutoReconnect;
                }
                else
                {
                    ShotCounter = 0;
                    // A successful probe below the limit clears the failure count and hands over
                    // to CheckDevice.
                    return RenewConnectiontSate.CheckDevice;
                }
            }
            else
            {
                ShotCounter = 0;
                return RenewConnectiontSate.UserAskReconnect;
            }
        }
        // ---> END OF ReconnectProcedure <---

        // ---->> StopMeasurementFunc <<  ----
        // Description: StopMeasurementFunc .
        // Parameters: nothing
        // Returns: nothing
        public void StopMeasurementFunc()
        {
            // The timer is stopped before continuous mode is switched off. Setting ConnectState to
            // IDLE also drops any pending reconnect, and the button text returns to "Start".
            MeasurementTimerAct(false, 0);
            PyroC_CS_modeSet(ContinuousSendMode.NO_Continuous);
            ConnectState = RenewConnectiontSate.IDLE;
            StartStopButton.Text = "Start";
            deviceSt = DeviceState.IDLE;
        }

        // ---> END OF StopMeasurementFunc <---

        // ---->> StartMeasurementFunc <<  ----
        // Description: StartMeasurementFunc starts the measurement timer and the continuous binary mode.
        // Parameters: nothing
        // Returns: nothing

        public void StartMeasurementFunc()
        {
            //check if not in MENU mode
            if (ApplicationModeAndSensorPresentQuery())
            {
                // Measurement starts only when the application-mode query passes and the link is
                // up; otherwise nothing changes.
                if (CheckLinkConnectionStatus())
                {
                    // Set time to [ms]
                    int MeasureTimer_ms = 2;
                    // The measurement timer is armed with 2, which the local name marks as
                    // milliseconds. The statistics period is reset to its first choice.
                    MeasurementTimerAct(true, MeasureTimer_ms);
                    StatisticTimeChoiceComboBox.SelectedIndex = 0;
                    StartStopButton.Text = "Stop";
                    ConnectState = RenewConnectiontSate.ConnectionEnable;
                    deviceSt = DeviceState.Measurement;
                    // turn on pyro binary mode
                    PyroC_CS_modeSet(ContinuousSendMode.PYRO_BINARY_CALC);
                    ResetEnergySM_Thermo();
                    FirstTimeMeasFlag = true;
                }
            }
        }
        // ---> END OF StartMeasurementFunc <---

        private void MeasurementChoice_Changed(object sender, System.EventArgs e)
        {
            // The handler runs for both the button being unchecked and the one being checked; only
            // the checked one acts. Any unknown button text maps to POWER.
            if (((RadioButton)sender).Checked)
            {
                RadioButton but = (RadioButton)sender;
                GlobalFunctions.MeasurementUnit unit;
                switch (but.Text)
                {
                    case "POWER":
                        unit = GlobalFunctions.MeasurementUnit.POWER;
                        break;
                    case "ENERGY":
                        unit = GlobalFunctions.MeasurementUnit.ENERGY;
                        break;
                    case "RAW":
                        unit = GlobalFunctions.MeasurementUnit.RAW;
                        break;
                    case "AMPS":
                        unit = GlobalFunctions.MeasurementUnit.AMPS;
                        break;
                    default:
                        unit = GlobalFunctions.MeasurementUnit.POWER;
                        break;
                }

                // Statistics are cleared only when the unit really changes, so re-checking the
                // same unit keeps them.
                if (unit != currentSensor.CurrentUnit)
                {
                    currentSensor.CurrentUnit = unit;
                    ResetStatistictValue();
                }

            }
        }

        // ---->>  TestNoise_Click <<  ----
        // Description: Starts the noise test over all ranges and opens the test file.
        // Parameters: object sender
        //             EventArgs e
        // Returns: nothing


        private void TestNoise_Click(object sender, System.EventArgs e)
        {
            // Sets TestMode, clears statistics, sends "WR 0" expecting "*", and disables the test
            // button, which this handler never re-enables.
            TestMode = true;
            ResetStatistictValue();
            TestNoiseButton.Enabled = false;
            SendCommand("WR 0", "*");

            try
            {
                // The CSV file is created in the working directory and overwritten each time
                // (append false), starting with a header row. If creating it throws, TestFile is
                // left null.
                TestFile = new StreamWriter("AllRangeNoiseTest" + ".csv", false, Encoding.Default);
                TestFile.Write("Range,Aver,STDev,Max,Min\n");
            }
            catch
            {
                TestFile = null;
            }
        }
        // ---> END OF TestNoise_Click <---

        // ---->>  ResetStatistictValue  <<  ----
        // Description: ResetStatistictValue resets statistics.
        // Parameters: nothing
        // Returns: nothing
        public void ResetStatistictValue()
        {
            // The write position goes back to 0 and both sample arrays are zeroed. The display
            // shows 0.000 in the current unit, and the statistic labels are blanked.
            StatisticArrayPointer = 0;
            Array.Clear(StatisticTime_us_StepsArray, 0, StatisticTime_us_StepsArray.Length);
            Array.Clear(StatisticCurrentValueArray, 0, StatisticCurrentValueArray.Length);
            MeasurementValueLabel.Text = "0.000" + GlobalFunctions.CurrentUnitsSuffix(currentSensor.CurrentUnit);
            STDevPrintLabel.Text = "";
            AveragePrintLabel.Text = "";
            MaximumPrintLabel.Text = "";
            MinimumPrintLabel.Text = "";

            // If TimerStartMeasuremen is running, MeasurementTimerAct is called again with 1500,
            // so the reset also restarts that timer's wait.
            if (TimerStartMeasuremen.Enabled)
            {
                MeasurementTimerAct(true, 1500);
            }
        }
        // ---> END OF ResetStatistictValue <---

        // ---->>  ChangeRange  <<  ----
        // Description: ChangeRange implements change Range method.
        // Parameters: int newIndex
        // Returns: boolean
        private bool ChangeRange(int newIndex)
        {
            // with auto ranging the first list entry is AUTO, so every index is shifted.
            newIndex += (currentSensor.AUTO_RangeEn) ? (-1) : (0);
            // For example, with auto ranging on, list position 3 is sent as "WN 2" and the AUTO
            // entry at position 0 as "WN -1". If the command fails, nothing is reset or re-read.
            if (!SendCommand("WN " + newIndex.ToString(), "*"))
            {
                return false;
            }
            // After the range is accepted, the energy state is reset, the device is waited on, and
            // statistics and the GUI are refreshed from the device.
            ResetEnergySM_Thermo();
            WaitChangesEnd();
            ResetStatistictValue();
            ReadSettingAndUpdateGUI();

            return true;
        }
        private void ChangeRangeEvent(object sender, EventArgs e)
        {
            ChangeRange(RangeChoice.SelectedIndex);
        }
        // ---> END OF ChangeRange <---

        // ---->>  ChangeWavelength <<  ----
        // Description: ChangeWavelength implements "new wavelength" method.
        // Parameters: int newIndex
        // Returns: boolean

        private bool ChangeWavelength(int newIndex)
        {
            // Check if wavelength is not number - add-modify-remove functions.

            string Sadd = "Add...";
            string Smod = "Modify...";
            string Srem = "Remove...";
            int IndexAdd = 0;
            int IndexMod = 0;
            int IndexRem = 0;

            // For a continuous wavelength curve, the list also holds the Add, Modify and Remove
            // entries. IndexOf gives -1 for any that are absent.
            if (currentSensor.CurveTypeWL == WL_CurveType.CONTINUOUS)
            {
                IndexAdd = WavelengthsChoiceComboBox.Items.IndexOf(Sadd);
                IndexMod = WavelengthsChoiceComboBox.Items.IndexOf(Smod);
                IndexRem = WavelengthsChoiceComboBox.Items.IndexOf(Srem);

                WL_ChangeType Action;

                if (WavelengthsChoiceComboBox.SelectedIndex == IndexAdd)
                {
                    Action = WL_ChangeType.ADD;
                }
                else
                    if (WavelengthsChoiceComboBox.SelectedIndex == IndexMod)
                {
                    Action = WL_ChangeType.MODIFY;
                }
                else
                        if (WavelengthsChoiceComboBox.SelectedIndex == IndexRem)
                {
                    Action = WL_ChangeType.REMOVE;
                }
                else
                {
                    Action = WL_ChangeType.NOTHING;
                }



                // Choosing one of those entries stops measurement and opens the ModifyWL window
                // without waiting for it. It returns true without sending anything to the device.
                if (Action != WL_ChangeType.NOTHING)
                {
                    StopMeasurementFunc();
                    ModifyWL MWForm = new ModifyWL(this, Action);
                    MWForm.Show();
                    return true;
                }
            }

            // Check if wavelength in the available ranges.
            if (currentSensor.CurveTypeWL == WL_CurveType.CONTINUOUS)
            {
                // Underscores in the typed text become spaces before conversion. Text that is not
                // a number is rejected as out of range.
                int NewWavelength;
                if (!int.TryParse(WavelengthsChoiceComboBox.Text.Replace('_', ' '), out NewWavelength) || NewWavelength > currentSensor.WL_MAX || NewWavelength < currentSensor.WL_MIN)
                {
                    // On rejection, the user sees the allowed range and the wavelength list is
                    // read back from the device. The method returns true even though nothing was
                    // sent.
                    string minWL_string = currentSensor.WL_MIN.ToString() + "nm";
                    string maxWL_string = currentSensor.WL_MAX.ToString() + "nm";
                    GlobalFunctions.MessagePopUp("WAVELENGTH OUT OF RANGE (From " + minWL_string + " to" + maxWL_string + ")", ref SensorBufferFile, this.Text);
                    ReadWavelengths();

                    return true;
                }

            }


            // The position in the list is mapped through LUT_for_WL_index to the device's
            // wavelength index, which is what "WI" sends and what WL_CurrentIndex stores.
            newIndex = currentSensor.LUT_for_WL_index[newIndex];

            // send wavelength to sensor
            if (!SendCommand("WI " + newIndex.ToString(), "*"))
            {
                return false;
            }

            ResetEnergySM_Thermo();
            WaitChangesEnd();
            // The new index is stored only after the device accepted it and the change has
            // settled.
            currentSensor.WL_CurrentIndex = newIndex;
            ResetStatistictValue();
            ReadSettingAndUpdateGUI();


            return true;
        }

        /// <summary>
        /// Only non-PY sensors measuring energy are affected. Their energy state machine returns to
        /// IDLE and "WAIT" is shown until a new reading arrives.
        /// </summary>
        private void ResetEnergySM_Thermo()
        {
            if (currentSensor.Type != SensorType.PY && currentSensor.CurrentUnit == GlobalFunctions.MeasurementUnit.ENERGY)
            {
                EnergySt = EnergyReadState.IDLE;
                AdditionalData1.Text = "WAIT";
            }
        }

        private void ChangeWavelengthEvent(object sender, EventArgs e)
        {
            ChangeWavelength(WavelengthsChoiceComboBox.SelectedIndex);
        }

        // ---- >> ChangeFilterSt <<  ----
        // Description: ChangeFilterSt.
        // Parameters: nothing
        // Returns: boolean
        private bool ChangeFilterSt()
        {
            // Only list positions 0 and 1 are accepted; the position sent is the index plus 1.
            // Index 2 or above fails with a pop-up, and the -1 of an empty selection is sent as 0.
            bool res = true;
            // EnableFilter
            if (ChoiceFilterComboBox.SelectedIndex < 2)
            {
                string ExpectedReply, Position, Command;
                // With FilterEN set, "FQ n" must be answered with "* n" followed by both list item
                // texts. For example, index 1 sends "FQ 2". Otherwise "DQ n" needs only "*".
                if (currentSensor.FilterEN)
                {
                    Position = (ChoiceFilterComboBox.SelectedIndex + 1).ToString();
                    ExpectedReply = "* " + Position + " " + ChoiceFilterComboBox.Items[0] + " " + ChoiceFilterComboBox.Items[1];
                    Command = "FQ " + Position;
                }
                else
                {
                    Position = (ChoiceFilterComboBox.SelectedIndex + 1).ToString();
                    ExpectedReply = "*";
                    Command = "DQ " + Position;
                }
                if (!SendCommand(Command, ExpectedReply))
                {
                    res = false;
                }
            }
            else
                res = false;

            // Any failure shows one pop-up and returns false without resetting or re-reading the
            // device. Unlike range and wavelength changes, success here does not clear statistics.
            if (!res)
            {
                GlobalFunctions.MessagePopUp("Filter state change problem!!", ref SensorBufferFile, this.Text);
                return false;
            }

            ResetEnergySM_Thermo();
            WaitChangesEnd();
            // Read&Refresh
            ReadSettingAndUpdateGUI();

            return true;
        }

        private void ChoiseFilterSt_SelectedIndexChanged(object sender, EventArgs e)
        {
            ChangeFilterSt();
        }

        private void SaveStartUpButton_Click(object sender, EventArgs e)
        {
            // Saves the current device state, passing true to SaveCurrentState.
            SaveCurrentState(true);
        }

        // Description: GUI  - event handler "Ping Click".
        // Parameters: object sender
        //             EventArgs e
        // Returns: nothing
        private void PingButton_Click(object sender, EventArgs e)
        {
            // Pings DeviceInterfaceAddress and reports the result in a message box titled with
            // that address.
            if (GlobalFunctions.CheckConnectionsPing(this.DeviceInterfaceAddress))
            {
                MessageBox.Show("Ping successful " + this.DeviceInterfaceAddress, this.DeviceInterfaceAddress);
            }
            else
            {
                MessageBox.Show("Ping NOT successful " + this.DeviceInterfaceAddress, this.DeviceInterfaceAddress);
            }
        }
        // ---> END OF PingButton_Click <---

        // Description: GUI  - event handler "Stop Start pushed".
        // Parameters: object sender
        //             EventArgs e
        // Returns: nothing
        private void StopStartButton_Click(object sender, EventArgs e)
        {
            // The button text is logged before the toggle, so the log records the action requested
            // ("Start" or "Stop"). A logging failure goes to the global log file instead.
            try
            {
                if (SensorBufferFile != null)
                {
                    SensorBufferFile.Write(GlobalFunctions.DateTimeString() + "Measurment: " + StartStopButton.Text);
                }
            }
            catch (Exception ex)
            {
                if (MainWindow.GlobalLogFile != null)
                {
                    MainWindow.GlobalLogFile.Write(GlobalFunctions.DateTimeString() + " !!! Exception: " + ex.ToString());
                }
            }

            if (deviceSt != DeviceState.Measurement)
            {
                // init_ok stays true when the link was already up or the connect attempt failed.
                // It is false only when the properties read fails after a reconnect.
                // StartMeasurementFunc repeats the link check anyway.
                bool init_ok = true;
                // Reconnect if connection failed before.
                if (!CheckLinkConnectionStatus())
                {
                    //connecting failed?
                    if (StartConnection())
                    {
                        init_ok = ReadSensorProperty();
                    }
                }

                if (init_ok)
                {
                    StartMeasurementFunc();
                }
            }
            else
            {
                StopMeasurementFunc();
            }
        }
        // ---> END OF StopStartButton_Click <---

        // ---->>  setupDevice <<  ----
        // Description: read all the values.
        // Parameters: object sender
        //             EventArgs e
        // Returns: nothing
        private void SetupDeviceToolStripMenuItem_Click(object sender, EventArgs e)
        {

            // Measurement is paused for the modal setup dialog and restarted only if it was
            // running. The dialog is shown only when its constructor reports through Status that
            // the setup was read.
            bool WasInMeasurmentMode = (deviceSt == DeviceState.Measurement);
            if (WasInMeasurmentMode) StopMeasurementFunc();

            SensorSetupDisplayView SSDW;

            bool Status;
            SSDW = new SensorSetupDisplayView(this.Text, this, out Status);

            if (Status) SSDW.ShowDialog();
            else
            {
                GlobalFunctions.MessagePopUp("Read Setup Information Error!", ref SensorBufferFile, this.Text);
            }

            if (WasInMeasurmentMode) StartMeasurementFunc();
        }
        // ---> END OF setupDevice <---


        // Description: GUI - event handler "zeroing".
        // Parameters: object sender
        //             EventArgs e
        // Returns: nothing
        private void zeroingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Stops measurement and disables the zeroing menu item before opening the non-modal
            // zeroing form; this handler does not re-enable the item.
            StopMeasurementFunc();
            Zeroing_ToolStripMenuItem.Enabled = false;
            ZeroingForm ZF = new ZeroingForm(this);
            ZF.Show();
        }
        // ---> END OF zeroingToolStripMenuItem_Click <---

        // ---->>  SetPower <<  ----
        // Description: SetPower type to measure.
        // Parameters: nothing
        // Returns: nothing
        private void SetPower()
        {
            // Statistics are cleared and the low-frequency mode is checked before any command.
            // "FP" is sent only when the sensor is not in low-frequency power mode.
            ResetStatistictValue();
            CheckLowFreqPowerModeEnable();
            if (currentSensor.ExtraMode != GlobalFunctions.SpecialMode.LOW_FREQ_POWER && !SendCommand("FP", "*", false))
            {
                // If "FP" fails, ConnectState is set to CloseSensorWindow and the GUI is left
                // unchanged.
                ConnectState = RenewConnectiontSate.CloseSensorWindow;
                GlobalFunctions.MessagePopUp("Error changing to Power setting!", ref SensorBufferFile, this.Text);
                return;
            }

            WaitChangesEnd();
            AdditionalData3.Visible = false;
            AdditionalData1.Visible = false;
            AdditionalData1.Text = "";
            AdditionalData2.Visible = false;
            AdditionalData2.Text = "";
            SetMeasurementValueButton.Text = "Energy";
            // The unit and graph label switch to power, and the statistics controls are
            // re-enabled. The energy-threshold group is hidden; ReadThreshold may show it again
            // for PY sensors.
            currentSensor.CurrentUnit = GlobalFunctions.MeasurementUnit.POWER;
            PowerLine.Label.Text = "Power(W)";
            StatisticTimeChoiceComboBox.SelectedIndex = 0;
            StatisticTimeChoiceComboBox.Enabled = true;
            ThresholdEnergyGroupBox.Visible = false;
            StatisticGroupBox.Enabled = true;

            if (currentSensor.Type == SensorType.PY)
            {
                ReadThreshold();
            }

            if (currentSensor.Type == SensorType.PD)
            {
                SetMeasurementValueButton.Visible = true;
                SetMeasurementValueButton.Enabled = true;

                // On PD sensors the Set button toggles between modes. In low-frequency mode it
                // reads "Power" and the frequency is fetched. Otherwise it offers "Low Freq.
                // Power", and the pulse-width group is emptied with its two handlers unhooked.
                if (currentSensor.ExtraMode == GlobalFunctions.SpecialMode.LOW_FREQ_POWER)
                {
                    SetMeasurementValueButton.Text = "Power";
                    AdditionalData1.Visible = true;
                    AdditionalData1.Text = "LOW FREQUENCY POWER";
                    GetFreqOfLowFreqPowerMode();
                }
                else
                {
                    SetMeasurementValueButton.Text = "Low Freq. Power";
                    AdditionalData1.Visible = false;
                    AdditionalData1.Text = "";
                    AdditionalData2.Visible = false;
                    AdditionalData2.Text = "";
                    PulseWidthGroupBox.Visible = false;
                    PulseWidthGroupBox.Text = "Pulse Width";
                    PulseWidthComboBox.Text = "";
                    PulseWidthComboBox.Items.Clear();
                    PulseWidthComboBox.SelectedIndexChanged -= new System.EventHandler(this.PulseWidthIndexChanged);
                    PulseWidthComboBox.Leave -= new System.EventHandler(this.PulseWidthIndexChanged);
                }
            }
            else if (currentSensor.Type.Equals(SensorType.WM))
            {
                // WM sensors enter WFM_Mode, lose the zeroing menu item, and show three readouts
                // and the calculator item.
                currentSensor.ExtraMode = GlobalFunctions.SpecialMode.WFM_Mode;
                Zeroing_ToolStripMenuItem.Enabled = false;

                SetMeasurementValueButton.Text = "Offset";
                SetMeasurementValueButton.Visible = true;
                SetMeasurementValueButton.Enabled = true;
                // For the WM type the Set button is rewired to the temperature-offset handler,
                // once however often SetPower runs. SetEnergy does not rewire it back.
                this.SetMeasurementValueButton.Click -= new System.EventHandler(this.SetMeasurementValueButton_Click);
                this.SetMeasurementValueButton.Click -= new System.EventHandler(this.WMA_TemperatureOffsetChangeEvent);
                this.SetMeasurementValueButton.Click += new System.EventHandler(this.WMA_TemperatureOffsetChangeEvent);
                WM_GetTemperatureOffset();

                AdditionalData1.Visible = true;
                AdditionalData1.Text = "0.0";
                AdditionalData2.Visible = true;
                AdditionalData2.Text = "0.0";
                AdditionalData3.Visible = true;
                AdditionalData3.Text = "0.0";
                calculatorToolStripMenuItem.Visible = true;
            }
        }
        // ---> END OF SetPower <---

        // ---->>  SetEnergy <<  ----
        // Description: SetEnergy option for thermo.power sensor to measure.
        // Parameters: nothing
        // Returns: nothing
        private void SetEnergy()
        {
            // Statistics are cleared before "FE" is sent. If that fails, only a pop-up is shown
            // and the GUI stays in power mode.
            ResetStatistictValue();

            if (!SendCommand("FE", "*", false))
            {
                GlobalFunctions.MessagePopUp("Error changing to Energy setting!", ref SensorBufferFile, this.Text);
                return;
            }
            WaitChangesEnd();
            // The statistics period can be changed only for PY sensors in energy mode. "EF" is
            // sent without checking its result, and the threshold controls are then rebuilt.
            StatisticTimeChoiceComboBox.Enabled = (currentSensor.Type == SensorType.PY);
            AdditionalData1.Visible = true;
            AdditionalData1.Text = "";
            SetMeasurementValueButton.Text = "Power";
            currentSensor.CurrentUnit = GlobalFunctions.MeasurementUnit.ENERGY;
            PowerLine.Label.Text = "Energy(J)";
            EnergySt = EnergyReadState.IDLE;
            SendCommand("EF", "*");
            ReadThreshold();
        }
        // ---> END OF SetEnergy <---

        private void ReadThreshold()
        {
            // The change handler is unhooked while the list is rebuilt and the selection set from
            // the device, so filling the list does not send a threshold command. It is rehooked at
            // the end on every path.
            ThresholdComboBox.SelectedIndexChanged -= new System.EventHandler(this.ThresholdComboBox_SelectedIndexChanged);

            string ans;
            if (!(currentSensor.Type == SensorType.PY))
            {
                ThresholdEnergyGroupBox.Visible = true;
                ThresholdComboBox.Items.Clear();
                ThresholdComboBox.Items.Add("LOW");
                ThresholdComboBox.Items.Add("MEDIUM");
                ThresholdComboBox.Items.Add("HIGH");
                SendCommand("ET", "*", out ans);
                // The "ET" reply is tested for "1", "2" and "3" in that order, and the first one
                // found selects LOW, MEDIUM or HIGH. A reply with none of them selects LOW.
                if (ans.Contains("1"))
                {
                    ThresholdComboBox.SelectedIndex = 0;
                }
                else if (ans.Contains("2"))
                {
                    ThresholdComboBox.SelectedIndex = 1;
                }
                else if (ans.Contains("3"))
                {
                    ThresholdComboBox.SelectedIndex = 2;
                }
                else
                    ThresholdComboBox.SelectedIndex = 0;

                StatisticGroupBox.Enabled = false;
            }
            else if (SendCommand("UT", "*", out ans))
            {
                try
                {
                    // The "UT" reply after the "*" holds value, minimum and maximum in hundredths
                    // of a percent. For example, "* 1500 500 3000" gives 15, 5 and 30. Math.Round
                    // rounds halves to even, so 250 gives 2.
                    int index = ans.IndexOf('*');
                    ans = (ans.Substring(index + 1)).Trim();
                    ans = GlobalFunctions.RemoveDoubleSpaces(ans);
                    string[] strArray = ans.Split(' ');

                    if (strArray.Length == 3)
                    {
                        int min, val, max;
                        val = (int)Math.Round(0.01 * Convert.ToInt32(strArray[0]));
                        min = (int)Math.Round(0.01 * Convert.ToInt32(strArray[1]));
                        max = (int)Math.Round(0.01 * Convert.ToInt32(strArray[2]));
                        ThresholdEnergyGroupBox.Visible = true;
                        ThresholdComboBox.Items.Clear();
                        ThresholdComboBox.Text = val + "%";
                        // The list gets one entry per whole percent from min to max. For example,
                        // with 5..30 and value 15, it gets 26 entries with index 10 selected.
                        for (int i = min; i <= max; i++)
                        {
                            ThresholdComboBox.Items.Add(i + "%");
                            if (i == val)
                            {
                                ThresholdComboBox.SelectedIndex = i - min;
                            }
                        }
                    }

                    // A reply that does not split into exactly three fields leaves the list
                    // untouched, yet statistics are still enabled. A parse exception skips both.
                    StatisticGroupBox.Enabled = true;

                }
                catch { }
            }

            ThresholdComboBox.SelectedIndexChanged += new System.EventHandler(this.ThresholdComboBox_SelectedIndexChanged);
        }

        private void SetMeasurementValueButton_Click(object sender, EventArgs e)
        {
            // The button toggles modes. In power mode, a PD sensor toggles low-frequency power
            // (res asks to enable it when it is off) and refreshes via SetPower only if that
            // succeeds; other sensors switch to energy. Energy or any other unit returns to power.
            switch (currentSensor.CurrentUnit)
            {
                case GlobalFunctions.MeasurementUnit.POWER:
                    if (currentSensor.Type == SensorType.PD)
                    {
                        bool res = !(currentSensor.ExtraMode == GlobalFunctions.SpecialMode.LOW_FREQ_POWER);
                        if (LowFreqPowerMode(res)) SetPower();
                    }
                    else
                        SetEnergy();
                    break;
                case GlobalFunctions.MeasurementUnit.ENERGY:

                    SetPower();
                    break;
                default:
                    SetPower();
                    break;
            }

            // The single & runs both checks even if the first fails, so the sensor properties and
            // the energy/power state are always re-read.
            if (!(GetSensorProperties() & CheckEnergyPowerState()))
            {
                GlobalFunctions.MessagePopUp("Error changing Energy/Power setting!", ref SensorBufferFile, this.Text);
            }
        }


        private void CommandStringEntered_KeyDown(object sender, KeyEventArgs e)
        {
            // The Return key runs the same handler as the Send button.
            if (e.KeyCode.Equals(Keys.Return))
            {
                SendCommandButton_Click(this, new EventArgs());
            }
        }

        // Disconnects the sensor and closes all files
        public void CloseFilesAndDisconnect(bool CommEn)
        {

            // The disconnect runs first, so a quit command and its errors are still written to the
            // buffer file before it is closed. Each file is closed and its field set to null.
            SensorDisconnect(CommEn);
            // close file
            try
            {
                if (SensorBufferFile != null)
                {
                    SensorBufferFile.Close();
                    SensorBufferFile = null;
                }
                if (SensorDataFileCSV != null)
                {
                    SensorDataFileCSV.Close();
                    SensorDataFileCSV = null;
                }
                if (DebugDataFileCSV != null)
                {
                    DebugDataFileCSV.Close();
                    DebugDataFileCSV = null;
                }
            }
            catch { }
        }

        private void SensorWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            // ConnectState is set to IDLE before the disconnect so a pending reconnect does not
            // run during it. The quit command is sent because CommandEnable is true.
            ConnectState = RenewConnectiontSate.IDLE;
            CloseFilesAndDisconnect(true);
            // A command of the disconnect that fails on a lost link re-arms the reconnect; the
            // closed window leaves it again at the next tick.
            ConnectState = RenewConnectiontSate.IDLE;
            // The graph window is closed with the sensor window when it is open.
            if (GraphsChartOpenned)
                GraphsChart.Close();
        }

        private void ThresholdComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Non-PY sensors send the list position plus 1 with "ET", giving 1 to 3. PY sensors
            // turn the percent text back into hundredths: "15%" is sent as "UT 1500", the inverse
            // of ReadThreshold's scaling.
            if (currentSensor.Type != SensorType.PY)
            {
                SendCommand("ET " + (ThresholdComboBox.SelectedIndex + 1).ToString(), "*");
            }
            else
            {
                int val = 100 * Convert.ToInt32(ThresholdComboBox.Text.Replace("%", ""));
                SendCommand("UT " + val.ToString(), "*");
            }
            // The command result is not checked. The energy state is reset and the GUI re-read
            // either way, so the list shows what the device actually holds.
            ResetEnergySM_Thermo();
            WaitChangesEnd();
            ReadSettingAndUpdateGUI();
        }

        private void TestResetButton_Click(object sender, EventArgs e)
        {
            // Sends "RS 8" and accepts any reply containing "*".
            SendCommand(@"RS 8", "*");
        }


        // ---->> StartUpgrade <<  ----
        // Description: StartUpgrade.
        // Parameters: nothing
        // Returns: nothing
        private void StartUpgrade()
        {
            FirmwarUpgradeClass.UpgradeMethod method;
            // Serial/USB links use Binary128 except for WFM-class devices; Telnet and every other
            // connection type use ASCII.
            switch (TypeOfConnection)
            {
                case ConnectionType.RS232_USB:
                    method = FirmwarUpgradeClass.UpgradeMethod.Binary128;
                    if (DeviceClass == MainWindow.DeviceClass.WFM)
                    {
                        method = FirmwarUpgradeClass.UpgradeMethod.ASCII;
                    }
                    break;
                case ConnectionType.EthernetTelnet:
                    method = FirmwarUpgradeClass.UpgradeMethod.ASCII;
                    break;
                default:
                    method = FirmwarUpgradeClass.UpgradeMethod.ASCII;
                    break;
            }
            // Each call creates a new upgrade object, replacing FUC. Its state is set to
            // CHECK_IF_NEED_UPGRADE before the first state-machine step runs.
            FUC = new FirmwarUpgradeClass(this, method);

            FUC.UpgradeState = FirmwarUpgradeClass.FirmwarUpgradeState.CHECK_IF_NEED_UPGRADE;
            if (SensorBufferFile != null)
            {
                // The chosen method is logged when a buffer file is open.
                SensorBufferFile.Write(GlobalFunctions.DateTimeString() + "Start Upgrate!" + "Method:" + method.ToString());
            }

            FUC.FirmwarUpgradeStateMachine();
        }

        private void newFirmwareToolStripMenuItem_Click(object sender, EventArgs e)
        {

            // Starts the upgrade directly, without stopping measurement first.
            StartUpgrade();

        }


    }// END OF CLASS
}//End of namespace
