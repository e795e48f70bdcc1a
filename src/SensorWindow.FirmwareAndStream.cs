/*
 * Identifies the connected device from its version reply, decides whether to offer a firmware
 * upgrade from the files in a Firmware folder, and switches the device into its boot mode for a
 * download. Other methods handle the GUI: Telnet echo, pulse-width selection, a raw-throughput
 * test, choosing a continuous-send mode and parsing the continuous-send stream that the
 * measurement timer delivers. CheckClassDevice sets DeviceClass, DeviceMode and DeviceVersion, and
 * CheckNewFirmwareFile and StartDownloadMode then read them, so the class check has to run first.
 * The stream parser keeps its state between timer ticks in fields: ReceivedRawData holds bytes not
 * yet used, and oldTS, oldIndex, ccnt, dTimeFreqCalc, dPulsesFreqCalc and dTime_uS carry the
 * running frequency figures.
 */
namespace SelsaRa
{
    using System;
    using System.IO;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using System.Text;
    using System.Resources;
    using System.Collections.Generic;

    using ZedGraph;

    public partial class SensorWindow : Form
    {

        #region INTERNAL FUNCTIONS

        /// <summary>
        /// Sends VE and decodes the reply. Characters 1 and 2 are a two-letter class code and the
        /// rest, from character 3, is the version number. Returns false when the command fails or
        /// the code is unknown. In either case DeviceClass and DeviceMode keep their earlier
        /// values, but after a reply DeviceVersion is always rewritten.
        /// </summary>
        public bool CheckClassDevice()
        {
            string recBuf;
            bool ret = false;
            if (SendCommand("VE", "*", out recBuf))
            {
                string dvClass = "";
                try
                {
                    // If the reply is too short, Substring throws here, dvClass stays empty and
                    // the switch falls to default. If only the version part fails to parse, the
                    // class code is kept and the version becomes 0.
                    dvClass = recBuf.Substring(1, 2);
                    DeviceVersion = Convert.ToDouble(recBuf.Substring(3));
                }
                catch
                {
                    DeviceVersion = 0;
                }

			    // Ten codes map onto the same five classes, one code each for application mode and
			    // one for boot mode. For example, "EA" gives EA1 in APPLICATION and "ED" gives EA1
			    // in BOOT.
			    switch (dvClass)
                {

				case "EA":
                    DeviceClass = MainWindow.DeviceClass.EA1;
                    DeviceMode = MainWindow.DeviceMode.APPLICATION;
                    ret = true;
                    break;

                case "UE":
                    DeviceClass = MainWindow.DeviceClass.UAE;
                    DeviceMode = MainWindow.DeviceMode.APPLICATION;
                    ret = true;
                    break;

                case "JN":
                    DeviceClass = MainWindow.DeviceClass.JUNO;
                    DeviceMode = MainWindow.DeviceMode.APPLICATION;
                    ret = true;
                    break;

                case "FM":
                    DeviceClass = MainWindow.DeviceClass.WFA;
                    DeviceMode = MainWindow.DeviceMode.APPLICATION;
                    ret = true;
                    break;

                case "WM":
                    DeviceClass = MainWindow.DeviceClass.WFM;
                    DeviceMode = MainWindow.DeviceMode.APPLICATION;
                    ret = true;
                    break;

				case "ED":
                    DeviceClass = MainWindow.DeviceClass.EA1;
                    DeviceMode = MainWindow.DeviceMode.BOOT;
                    ret = true;
                    break;                

                case "DE":
                    DeviceClass = MainWindow.DeviceClass.UAE;
                    DeviceMode = MainWindow.DeviceMode.BOOT;
                    ret = true;
                    break;

                case "DJ":
                    DeviceClass = MainWindow.DeviceClass.JUNO;
                    DeviceMode = MainWindow.DeviceMode.BOOT;
                    ret = true;
                    break;

                case "FD":
                    DeviceClass = MainWindow.DeviceClass.WFA;
                    DeviceMode = MainWindow.DeviceMode.BOOT;
                    ret = true;
                    break;

                case "WD":
                    DeviceClass = MainWindow.DeviceClass.WFM;
                    DeviceMode = MainWindow.DeviceMode.BOOT;
                    ret = true;
                    break;

                default:
                        ret = false;
                        break;
                }

                return ret;
            }

            return ret;
        }
        

        /// <summary>
        /// Returns true only when the user agrees to an upgrade, with file_name set to the newest
        /// matching file found by the scan. It relies on DeviceClass, DeviceMode and DeviceVersion
        /// from an earlier CheckClassDevice call. In boot mode the version comparison is skipped.
        /// In application mode the folder's highest version is compared with the device's version,
        /// which picks one of three dialogs.
        /// </summary>
        public bool CheckNewFirmwareFile(out string file_name)
        {
            // JUNO has no pattern, so no file is found for it, as with an empty folder.
            string PatternNameBinFile = "";
            switch (DeviceClass)
            {
                case MainWindow.DeviceClass.UAE:
                    PatternNameBinFile = "UAEA";
                    break;

                case MainWindow.DeviceClass.EA1:
                    PatternNameBinFile = "EA1A";
                    break;

                case MainWindow.DeviceClass.WFA:
                    PatternNameBinFile = "WFA_A";
                    break;

                case MainWindow.DeviceClass.WFM:
                    PatternNameBinFile = "WFMA";
                    break;
            }
            double MaxVerInFolder = 0.0;
            // ErrEn is true, so a missing folder or an empty match shows a popup before the
            // dialogs below.
            CheckMaxEnableFirmwareVersionFile(PatternNameBinFile, out MaxVerInFolder, out file_name, true);

            // In boot mode a Yes returns true even if the scan found nothing, and file_name is
            // then empty.
            if (DeviceMode != MainWindow.DeviceMode.APPLICATION)
            {
                DialogResult dr = MessageBox.Show("Warning: Device is in Boot Mode. \nUpgrade anyway?",

                    "Upgrade device " + DeviceInterfaceAddress, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

                if (dr == DialogResult.Yes)
                {
                    return true;
                }
            }
            else
            {

                // A highest version of 0 means no file name parsed to a positive version, so
                // nothing is offered and no dialog is shown.
                if (MaxVerInFolder == 0)
                {
                    file_name = "";
                    return false;
                }

                // For example, a folder version of 1.25 against a device at 1.20 offers the
                // upgrade with OK preselected. An equal version asks with No preselected, and a
                // lower one only informs.
                if (MaxVerInFolder > DeviceVersion)
                {
                    DialogResult dr = MessageBox.Show("Found new firmware version: " + MaxVerInFolder.ToString("0.00") + "\nUpgrade?",

                        "Upgrade device " + DeviceInterfaceAddress, MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

                    if (dr == DialogResult.OK)
                    {
                        return true;
                    }
                }
                else if (MaxVerInFolder == DeviceVersion)
                {
                    DialogResult dr = MessageBox.Show("Current version: " + DeviceVersion.ToString("0.00") + "\nFirmware does not need upgrading. \nUpgrade anyway?",

                        "Upgrade device " + DeviceInterfaceAddress, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

                    if (dr == DialogResult.Yes)
                    {
                        return true;
                    }
                }
                else
                {
                    MessageBox.Show("Current version: " + DeviceVersion.ToString("0.00") + "\nFirmware does not need upgrading.",
                        "Upgrade device " + DeviceInterfaceAddress, MessageBoxButtons.OK);
                }
            }
            return false;
        }


        /// <summary>
        /// Finds the highest-versioned .bin file whose name starts with the pattern, in the
        /// Firmware folder relative to the current working directory. The version is the text after
        /// the pattern up to and including the first dot, parsed and divided by 100. For example,
        /// with pattern "EA1A", the name "EA1A125.bin" yields the number 125, or version 1.25, when
        /// it parses. On any error MaxVer stays 0 and FileName stays empty.
        /// </summary>
        public void CheckMaxEnableFirmwareVersionFile(string PatternNameBinFile, out double MaxVer, out string FileName, bool ErrEn)
        {
            MaxVer = 0;
            FileName = "";
            try
            {
                // A missing directory makes GetFiles throw, which lands in the catch below with
                // the defaults unchanged.
                DirectoryInfo di = new DirectoryInfo("Firmware");
                // An empty pattern matches no file: "*.bin" alone would take another class's firmware.
                FileInfo[] FilesInDir = (PatternNameBinFile == "") ? new FileInfo[0] : di.GetFiles(PatternNameBinFile + "*.bin");
                // FileVersion has one slot per file. A slot whose name fails to parse keeps 0,
                // because counter is advanced before the parse runs.
                int numOfFiles = FilesInDir.Length;
                double[] FileVersion = new double[numOfFiles];
                int counter = 0;

                foreach (FileInfo fi in FilesInDir)
                {
                    int NameLength = PatternNameBinFile.Length, Id = fi.Name.IndexOf('.') + 1;
                    try
                    {
                        FileVersion[counter++] = Convert.ToDouble(fi.Name.Substring(NameLength, Id - NameLength)) / 100.0;
                    }
                    catch
                    {
                        // A name that does not parse keeps version 0 and cannot be chosen; the scan
                        // goes on with the later files.
                        continue;    // if file have Unknown format
                    }
                }
                // The strict greater-than keeps the first file of a tied version. If no version is
                // positive, maxId stays 0, so FileName becomes the first listed file while MaxVer
                // stays 0, and callers test MaxVer.
                int maxId = 0;
                for (int i = 0; i < numOfFiles; i++)
                {
                    if (FileVersion[i] > MaxVer)
                    {
                        MaxVer = FileVersion[i];
                        maxId = i;
                    }
                }
                // With no files at all, index 0 is out of range, so the catch runs. The result is
                // MaxVer 0, an empty name and, with ErrEn, the popup.
                FileName = FilesInDir[maxId].Name;
            }
            catch
            {
                if (ErrEn)
                {
                    GlobalFunctions.MessagePopUp("Problem reading/opening bin file for firmware upgrade.\n Check Firmware directory", ref SensorBufferFile, Text);
                }
                return;
            }
        }



        /// <summary>
        /// Returns false on every call and has no other effect.
        /// </summary>
        public bool WaitForWantedConnection()
        {
            return false;
        }



        /// <summary>
        /// Leaves the device in boot mode, ready for a download. Returns true when the device
        /// already reports BOOT, or when it was in APPLICATION and acknowledged the download
        /// command, after which the connection is closed with SensorDisconnect(false). Any
        /// exception during the sequence returns false.
        /// </summary>
        public bool StartDownloadMode()
        {
            try
            {
                // The device class and mode are read again, so the decision uses the live state
                // rather than an old one; a failed read counts as an unknown device.
                if (!CheckClassDevice())
                {
                    GlobalFunctions.MessagePopUp("Device not known", ref SensorBufferFile, Text);
                    return false;
                }

                if (DeviceMode == MainWindow.DeviceMode.APPLICATION)
                {
                    // CheckClassDevice returns true only after setting one of these five classes,
                    // so this test holds whenever it is reached.
                    if (DeviceClass == MainWindow.DeviceClass.JUNO || DeviceClass == MainWindow.DeviceClass.EA1 || DeviceClass == MainWindow.DeviceClass.WFA || DeviceClass == MainWindow.DeviceClass.WFM || DeviceClass == MainWindow.DeviceClass.UAE)
                    {
                        // The command must be answered with "*". The disconnect that follows
                        // leaves reconnecting to the device, now in boot mode, to the caller.
                        if (SendCommand("DL 777", "*"))
                        {
                            SensorDisconnect(false);
                            return true;
                        }
                        else
                        {
                            GlobalFunctions.MessagePopUp("Can't start boot mode", ref SensorBufferFile, Text);
                            return false;
                        }
                    }
                }

                // Reached only when the mode is neither APPLICATION after the branch above nor
                // BOOT.
                if (DeviceMode != MainWindow.DeviceMode.BOOT)  // not recognized Device
                {
                    GlobalFunctions.MessagePopUp("Device not known", ref SensorBufferFile, Text);
                    return false;

                }

                // The device is already in boot mode, so no command is sent.
                return true;
            }
            catch
            {
                return false;
            }
        }



        /// <summary>
        /// Checks that the interface the window uses is still reachable. For serial,
        /// DeviceInterfaceAddress must exactly match a port name in the present list, case
        /// included. For Telnet, the address must answer a ping. Any other connection type counts
        /// as present.
        /// </summary>
        public bool CheckIfInterfacePresent()
        {
            if (TypeOfConnection == ConnectionType.RS232_USB)
            {
                string[] PresentComPortNames = ComPortClassFunctions.PresentComPortNames();
                return PresentComPortNames.Contains(DeviceInterfaceAddress);
            }

            else if (TypeOfConnection == ConnectionType.EthernetTelnet)
            {
                return GlobalFunctions.CheckConnectionsPing(DeviceInterfaceAddress);
            }

            return true;
        }

        #endregion


        #region GUI FUNCTIONS

        /// <summary>
        /// Opens the About window modelessly, passing this window to its constructor.
        /// </summary>
        void MyAboutMenu_Click(object sender, EventArgs e)
        {
	        AboutMainWindow SAbout = new AboutMainWindow(this);
	        SAbout.Show();
        }



        /// <summary>
        /// Opens the help file through MainWindow.
        /// </summary>
        void MyHelpFile_Click(object sender, EventArgs e)
        {
	        MainWindow.OpenHelpFile();
        }




        /// <summary>
        /// Turns device echo on or off over Telnet with "EE 1" or "EE 0"; on serial links it does
        /// nothing. The button label and TelnetEchoEnFlag change only after the device accepts the
        /// command, so they stay in step with the last confirmed state.
        /// </summary>
        public void TelnetEchoEnable(bool act)
        {
            if (TypeOfConnection == ConnectionType.RS232_USB) return;
            string s = act ? "EE 1" : "EE 0";
            if (SendCommand(s, ""))
            {
                this.EchoButton.Text = act ? "Echo Off" : "Echo On";
                TelnetEchoEnFlag = act;
            }
        }



        /// <summary>
        /// Requests the opposite of the last confirmed echo state.
        /// </summary>
        void EchoButton_Click(object sender, EventArgs e)
        {
	        TelnetEchoEnable(!TelnetEchoEnFlag);
        }



        /// <summary>
        /// Sends VE twice in a row; neither result is used.
        /// </summary>
        void TestCommandButton_Click(object sender, EventArgs e)
        {
	        SendCommand("VE", "*");
            SendCommand("VE", "*");       
        }




        /// <summary>
        /// Sends the text box content as typed after "XZ$TT ", expecting an empty reply marker.
        /// </summary>
        void SimulFreqButton_Click(object sender, EventArgs e)
        {
            this.SendCommand("XZ$TT " + SimulFreqTextBox.Text, "");
        }


        /// <summary>
        /// Blocks the caller on the UI thread until HP succeeds or the retry limit is reached. Used
        /// after a setting change so that the values read back afterwards reflect the new setting.
        /// </summary>
        void WaitChangesEnd()
        {
            int count = 0;
            // Polls HP until the device answers, so settings are read only after a change has
            // taken effect. The poll gives up after 10 failures and sends one last HP
            // with true as its third argument.
            while (!SendCommand("HP", "*", false))
            { 
                // count is compared before it is incremented, so failed polls compare 0 through 11
                // in turn. The twelfth failure is the first to exceed 10, and it triggers the
                // final HP.
                if (count++ > 10)
                {
                    SendCommand("HP", "*", true);
                    break;
                }
                    
            }
        }

        /// <summary>
        /// Attached to both SelectedIndexChanged and Leave, so leaving the box also resends the
        /// current choice. In LOW_FREQ_POWER mode the frequency routine runs instead. Otherwise the
        /// zero-based list index becomes the device's one-based setting, so index 0 sends "PL 1".
        /// </summary>
        void PulseWidthIndexChanged(object sender, EventArgs e)
        {
            if (currentSensor.ExtraMode == GlobalFunctions.SpecialMode.LOW_FREQ_POWER)
            {
                ChangeFreqForLowFreqPowerMode();
            }
            else
            {
                ChangePulseWidth(PulseWidthComboBox.SelectedIndex + 1);
            }
        }

        /// <summary>
        /// On acknowledgement it waits for the device to settle, resets statistics and rereads
        /// settings, in that order, so the GUI shows values under the new width. If the command is
        /// not acknowledged, none of these steps run and false is returned.
        /// </summary>
        bool ChangePulseWidth(int newIndex)
        {
            if (SendCommand("PL " + newIndex.ToString(), "*"))
            {
                WaitChangesEnd();
                ResetStatistictValue();
                ReadSettingAndUpdateGUI();
                return true;
            }
            return false;
        }




        /// <summary>
        /// Fills the pulse-width list from the PL reply. The first token after '*' is the current
        /// one-based index, and the remaining space-separated tokens are the choices. For example,
        /// the reply "*2 A B C" lists A, B and C and selects index 1.
        /// </summary>
        bool ReadPulseWidth()
        {
            string PulseWidthResponse;
            string[] CollectionOfPulseWidth = new string[10];
            int CurrentPulseWidth = 1;

            // Auto range is switched off before the query, and stays off even when the read fails.
            currentSensor.AUTO_RangeEn = false;
            // The handlers are removed so that filling and selecting items in code does not send
            // PL back to the device. They are re-added only on success, so after a failed read the
            // box stays unwired until a later successful call.
            PulseWidthComboBox.SelectedIndexChanged -= new EventHandler(PulseWidthIndexChanged);
            PulseWidthComboBox.Leave -= new EventHandler(PulseWidthIndexChanged);

            if (!SendCommand("PL", "*", out PulseWidthResponse))
            {
                return false;
            }
            try
            {
                int asterixPosition = PulseWidthResponse.IndexOf('*');
                PulseWidthResponse = PulseWidthResponse.Substring(asterixPosition + 1);
                PulseWidthResponse = PulseWidthResponse.Trim();
                // With a single token and no space, this gives -1, the Substring below throws and
                // the method returns false.
                int firstspacePosition = PulseWidthResponse.IndexOf(' ');
                CurrentPulseWidth = Convert.ToInt32(PulseWidthResponse.Substring(0, firstspacePosition).Trim());
                PulseWidthResponse = PulseWidthResponse.Substring(firstspacePosition + 1);
                PulseWidthResponse = GlobalFunctions.RemoveDoubleSpaces(PulseWidthResponse);
                CollectionOfPulseWidth = PulseWidthResponse.Split(' ');
                PulseWidthComboBox.Items.Clear();
                PulseWidthComboBox.Items.AddRange(CollectionOfPulseWidth);
                // A current index of 0 or one larger than the list count throws here and is
                // handled as a failed read.
                PulseWidthComboBox.SelectedIndex = CurrentPulseWidth-1;
                PulseWidthGroupBox.Visible = true;
            }
            catch
            {
                return false;
            }
            PulseWidthComboBox.SelectedIndexChanged += new EventHandler(PulseWidthIndexChanged);
            PulseWidthComboBox.Leave += new EventHandler(PulseWidthIndexChanged);
            return true;
        }


        /// <summary>
        /// Refreshes sensor properties. The threshold is read only when the current unit is ENERGY.
        /// </summary>
        void ReadSettingAndUpdateGUI()
        {
            GetSensorProperties();

            if (currentSensor.CurrentUnit == GlobalFunctions.MeasurementUnit.ENERGY)
                ReadThreshold();
        }

        /// <summary>
        /// While a test runs, TestSpeedProc does not return. A second click arrives through its
        /// DoEvents, sets the flag false and calls TestSpeedProc again, which does nothing. The
        /// outer loop then sees the flag and exits.
        /// </summary>
        void TestSpeedButton_Click(object sender, EventArgs e)
        {
            // The label names the next action, so it reads "Stop" while a test runs.
            TestSpeedFlag = !TestSpeedFlag;
            TestSpeedButton.Text = TestSpeedFlag ? "Test Speed Stop" : "Test Speed Start";
            TestSpeedProc();
        }
        
        /// <summary>
        /// Measures incoming Telnet text throughput in characters per second. Measurement is
        /// stopped first so the stream is not consumed elsewhere. A small window is opened with a
        /// label that shows the latest rate. Each measuring window begins at the first received
        /// chunk and reports about 3 s later.
        /// </summary>
        void TestSpeedProc()
        {
            StringBuilder ReceivedText = new StringBuilder();

            if (TestSpeedFlag)
            {
                StopMeasurementFunc();         
                SpeedTestWindow = new Form();
                SpeedTestWindow.StartPosition = FormStartPosition.Manual;
                SpeedTestWindow.Location = new Point(Location.X + Size.Width/3, Location.Y + Size.Height / 3);
                Size s = new Size(100, 100);
                SpeedTestWindow.Size = s;
                SpeedTestWindow.AutoSize = true;
                SpeedTestWindow.ControlBox = false;
                SpeedTestWindow.Show();

                // The label starts with a placeholder until the first window completes.
                OnLneTestSpeedMessage = new System.Windows.Forms.Label();
                OnLneTestSpeedMessage.TextAlign = ContentAlignment.MiddleCenter;
                SpeedTestWindow.Controls.Add(OnLneTestSpeedMessage);
                OnLneTestSpeedMessage.Text = "XXXXXX";
                OnLneTestSpeedMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 14);
                OnLneTestSpeedMessage.Location = new Point(1, 1);
                OnLneTestSpeedMessage.AutoSize = true;
                OnLneTestSpeedMessage.Show();

                bool startflag = false;
                DateTime FirstReceiveTime = DateTime.Now;
                DateTime LastReceiveTime = DateTime.Now;

                // The loop runs on the UI thread and handles events at each pass, so the rate is
                // drawn and a second click on the button clears TestSpeedFlag and ends it.
                while (TestSpeedFlag)
                {
                    Application.DoEvents();
                    // Whatever text this call leaves in ReceivedText is counted as newly received
                    // characters and then cleared.
                    TelnetConn.ParseTelnet(ReceivedText);
                    int LengthOfStr = ReceivedText.Length;
                    if (startflag == false)
                    {
                        if (LengthOfStr > 0)
                        {
                            // Both times are set to the first arrival, and that chunk's characters
                            // count toward the window.
                            FirstReceiveTime = LastReceiveTime = DateTime.Now;
                            numOfChar = LengthOfStr;
                            LengthOfStr = 0;
                            ReceivedText.Clear();
                            startflag = true;
                        }
                    }
                    else
                    {
                        if (LengthOfStr > 0)
                        {
                            LastReceiveTime = DateTime.Now;
                            numOfChar += LengthOfStr;
                            LengthOfStr = 0;
                            ReceivedText.Clear();
                        }
                        DateTime currentTime = DateTime.Now;
                        TimeSpan TotalTime = currentTime.Subtract(FirstReceiveTime);
                        double TotalTimeInSec = TotalTime.TotalSeconds;
                        if (TotalTimeInSec > 3)
                        {
                            // If only the first chunk arrived in the window, both times are equal
                            // and no rate is shown, avoiding a division by zero.
                            if ((FirstReceiveTime != LastReceiveTime) && (numOfChar > 0))
                            {
                                double DeltaTimeInMs = LastReceiveTime.Subtract(FirstReceiveTime).TotalMilliseconds;
                                // Characters per second. For example, 6000 characters over
                                // 3000 ms give 2000.
                                double rateInMSPS = 1000.0 * numOfChar / DeltaTimeInMs;
                                OnLneTestSpeedMessage.Text = rateInMSPS.ToString("0.00000");
                            }
                            // Resets the counters so the next chunk starts a new 3-second window.
                            numOfChar = 0;
                            startflag = false;
                            LengthOfStr = 0;
                            ReceivedText.Clear();
                        }
                    }
                }
                // The speed window has no control box, so it is closed when the test ends.
                SpeedTestWindow.Close();
            }
        }
        
        /// <summary>
        /// Each of these four handlers passes one mode to PyroC_CS_modeSet, which sends the mode's
        /// numeric value after "CS".
        /// </summary>
        void StartCS_mode3_Button_Click(object sender, EventArgs e)
        {
            PyroC_CS_modeSet(ContinuousSendMode.PYRO_FULL_ASCII);
        }

        void StartCS_mode2_Button_Click(object sender, EventArgs e)
        {
            PyroC_CS_modeSet(ContinuousSendMode.REGULAR_ASCII);
        }

        void StartCS_mode4_Button_Click(object sender, EventArgs e)
        {
            PyroC_CS_modeSet(ContinuousSendMode.PYRO_BINARY_CALC);
        }

        void StartCS_mode6_Button_Click(object sender, EventArgs e)
        {
            PyroC_CS_modeSet(ContinuousSendMode.PYRO_BINARY_ADC_RAW);
        }

        /// <summary>
        /// Switches a pyro sensor on a Telnet link in application mode into the given
        /// continuous-send mode. It sends "HS 2" and then "CS n", and on success records the mode
        /// and clears the extra labels. For any other sensor, link or mode nothing is sent and true
        /// is returned. False means one of the two commands failed; if only CS failed, the HS 2
        /// command has already been sent.
        /// </summary>
        bool PyroC_CS_modeSet(ContinuousSendMode mode)
        {
            if ((currentSensor.Type == SensorType.PY) && (TypeOfConnection == ConnectionType.EthernetTelnet) && (DeviceMode == MainWindow.DeviceMode.APPLICATION))
            {
                string Reply;
                if (SendCommand("HS 2", "*"))
                {
                    if (SendCommand("CS " + ((int)mode).ToString(), "*", out Reply))
                    {
                        currentSensor.CS_Mode = mode;
                        AdditionalData1.Text = "";
                        AdditionalData1.Visible = true;
                        AdditionalData3.Visible = Enabled;
                        AdditionalData3.Text = "";
                        if (SensorDataFileCSV != null)
                        {
                            // The log line uses a day/month/year stamp and the mode name with
                            // spaces, for example "PYRO BINARY CALC". The two binary modes then
                            // get a column header matching the rows written by the stream parser,
                            // while ASCII modes get none.
                            SensorDataFileCSV.WriteLine(DateTime.Now.ToString("dd/MM/yy HH:mm:ss") + ",Change Continuous Mode: " + mode.ToString().Replace('_', ' '));

                            switch (mode)
                            {
                                case ContinuousSendMode.PYRO_BINARY_CALC:
                                    SensorDataFileCSV.WriteLine("Time(uS),Value,Unit");
                                    break;

                                case ContinuousSendMode.PYRO_BINARY_ADC_RAW:
                                    SensorDataFileCSV.WriteLine("Index,Time(uS),Value,Unit");
                                    break;
                            }
                        }

                        return true;
                    }
                }
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Runs once per measurement-timer tick. It stops the timer, appends newly received socket
        /// bytes to ReceivedRawData, watches how long no data has come, and extracts up to
        /// MAX_COUNT_OF_SENDING_PACKET + 1 packets. Then it restarts the timer. In ASCII modes the
        /// whole buffer is one packet of "*...\n" records. In binary modes each packet is a header
        /// of INDICATOR_SIZE_BINARY bytes followed by a payload of fixed-size records.
        /// </summary>
        void ReadMeasurementEnergyPyro_CS_Mode_Procedure()
        {
            bool ascii_en = (currentSensor.CS_Mode == ContinuousSendMode.PYRO_FULL_ASCII || currentSensor.CS_Mode == ContinuousSendMode.REGULAR_ASCII);
            // With a threshold of 0 in ASCII mode any byte is enough to parse. Binary mode needs
            // more bytes than one header.
            int BufferLengthForPacketAnalise = ascii_en ? 0 : INDICATOR_SIZE_BINARY;
            // Stopping the timer keeps ticks from overlapping this work. The early return for a
            // failed read skips the restart at the end.
            MeasurementTimerAct(false, 0);
            List<byte> ReceivedPacket = new List<byte>();
            List<byte> RecBufferFromTCPsocket = new List<byte>();
            if (TelnetConn.ParseRAW_tcp(RecBufferFromTCPsocket) == false)
            {
                GlobalFunctions.MessagePopUp("Telnet not Connect", ref SensorBufferFile, Text);
                ConnectState = RenewConnectiontSate.StartReconnect;
                return;
            }

            // Bytes not yet used stay in ReceivedRawData between ticks, so a binary packet split
            // across reads is completed on a later tick.
            ReceivedRawData.AddRange(RecBufferFromTCPsocket);
            RecBufferFromTCPsocket.Clear();

            int count = 0;

            try
            {
                // When the buffer holds more than half the socket's receive size, it shows the
                // fill as an integer percent. For example, 6000 bytes of 8192 gives 100*6000/8192
                // = 73, shown as "73.0". The red color is not reset here. The empty catch covers a
                // missing socket.
                if (ReceivedRawData.Count > (TelnetConn.tcpSocket.ReceiveBufferSize / 2))
                {
                    ReceiveLabel.Text = (100*ReceivedRawData.Count / TelnetConn.tcpSocket.ReceiveBufferSize).ToString("0.0");
                    ReceiveLabel.ForeColor = Color.Red;
                }
            }
            catch
            {

            }
            // tmpStamp moves only on empty ticks, so the first empty tick after data adds the
            // whole time since the previous empty tick. Once the sum passes TimeoutWithoutData_ms
            // it is zeroed and the link, interface and HP checks run. Any failure requests a
            // reconnect, and the next check waits for another full timeout.
            if (ReceivedRawData.Count == 0)
            {
                // The whole gap is added, so a gap over one second counts in full.
                TimeWithoutData += (int)DateTime.Now.Subtract(tmpStamp).TotalMilliseconds;
                tmpStamp = DateTime.Now;
                if (TimeWithoutData > TimeoutWithoutData_ms)
                {
                    TimeWithoutData = 0;
                    bool statuslink = CheckLinkConnectionStatus();
                    bool statuspresent = CheckIfInterfacePresent();
                    bool statusconnection = CheckConnection_HP();
                    if ((statuslink == false) || (statuspresent == false) || (statusconnection == false))
                        ConnectState = RenewConnectiontSate.StartReconnect;
                }
            }
            else
            {
                TimeWithoutData = 0;
            }

            bool LabelWrite = false;
            // Because count is compared with <=, at most MAX_COUNT_OF_SENDING_PACKET + 1 passes
            // run per tick, and anything left waits for the next tick.
            while ((ReceivedRawData.Count > BufferLengthForPacketAnalise) && (count <= MAX_COUNT_OF_SENDING_PACKET))
            {
                count++;
                bool PacketFoundDetectFlag = false;
                bool parse_proc_flag = false;
                try
                {
                    if (!ascii_en)
                    {
                        // Resyncs binary data by dropping bytes before the first header byte, or
                        // everything if none is present. A header byte already at position 0
                        // removes nothing.
                        int firstPackPosition = ReceivedRawData.IndexOf((byte)START_HEADER_CODE);
                        if (firstPackPosition > 0)
                        {
                            ReceivedRawData.RemoveRange(0, firstPackPosition);
                        }
                        else if (firstPackPosition < 0)
                        {
                            ReceivedRawData.Clear();
                        }
                    }

                    // Trimming may leave too few bytes for a header, in which case this pass does
                    // nothing more.
                    if (ReceivedRawData.Count > BufferLengthForPacketAnalise)
                    {
                        int buf_index = 0;
                        if (!ascii_en)
                        {
                            // The header is eight START_HEADER_CODE bytes, then the four
                            // PacketStartIndeficator bytes, then the mode byte and a two-byte length.
                            // These 15 bytes all fit in the 16-byte header checked by the loop
                            // condition.
                            PacketFoundDetectFlag = ((ReceivedRawData[buf_index++] == START_HEADER_CODE) & (ReceivedRawData[buf_index++] == START_HEADER_CODE) &
                                (ReceivedRawData[buf_index++] == START_HEADER_CODE) & (ReceivedRawData[buf_index++] == START_HEADER_CODE) &
                                (ReceivedRawData[buf_index++] == START_HEADER_CODE) & (ReceivedRawData[buf_index++] == START_HEADER_CODE) &
                                (ReceivedRawData[buf_index++] == START_HEADER_CODE) & (ReceivedRawData[buf_index++] == START_HEADER_CODE) &
                                (ReceivedRawData[buf_index++] == PacketStartIndeficator_0) & (ReceivedRawData[buf_index++] == PacketStartIndeficator_1) & (ReceivedRawData[buf_index++] == PacketStartIndeficator_2) & (ReceivedRawData[buf_index++] == PacketStartIndeficator_3));
                        }
                        else
                        {
                            PacketFoundDetectFlag = true;
                        }

                        if (PacketFoundDetectFlag)
                        {
                            int LengthOfData = 0;
                            if (ascii_en)
                            {
                                // RecBuffer is completed string
                                ReceivedPacket = ReceivedRawData.GetRange(0, ReceivedRawData.Count);
                                ReceivedRawData.RemoveRange(0, ReceivedRawData.Count);
                                parse_proc_flag = true;
                            }
                            else
                            {
                                // packet is complete, or not
                                currentSensor.CS_Mode = (ContinuousSendMode)ReceivedRawData[buf_index++];
                                // The length is little-endian, low byte first. For example, the
                                // bytes 0x40 and 0x01 give 0x0140 = 320 payload bytes.
                                LengthOfData = (ReceivedRawData[buf_index++] | (ReceivedRawData[buf_index++] << 8));
                                // An incomplete packet stays in the buffer unchanged. Later passes
                                // find the same header and stop here again until the count limit
                                // ends the loop, and the next tick may complete it.
                                if (ReceivedRawData.Count >= (LengthOfData + BufferLengthForPacketAnalise))
                                {
                                    // received complete packet
                                    ReceivedPacket = ReceivedRawData.GetRange(BufferLengthForPacketAnalise, LengthOfData);
                                    ReceivedRawData.RemoveRange(0, LengthOfData + BufferLengthForPacketAnalise);
                                    parse_proc_flag = true;
                                }
                            }
                        }
                        else
                        {   // remove first byte for reall packet searching
                            // A false header start loses one byte, and the next pass searches from
                            // the following byte.
                            ReceivedRawData.RemoveRange(0, 1);
                        }
                    }
                }
                catch
                {
                }

                if (parse_proc_flag)
                {
                    switch (currentSensor.CS_Mode)
                    {
                        case ContinuousSendMode.REGULAR_ASCII:
                        case ContinuousSendMode.PYRO_FULL_ASCII:
                            {
                                // The decoded text is split into records, each running from a '*'
                                // to the next '\n'. A final record with no newline ends the loop,
                                // and because the raw buffer was already emptied, that tail is
                                // dropped rather than kept for the next tick.
                                if (ReceivedPacket.Count == 0) break;
                                // ReceivedPacket include all received string, parsing procedure:
                                if (ReceivedPacket.Count > max_buff)
                                {
                                    max_buff = ReceivedPacket.Count;
                                }
                                string TempReceivedString = Encoding.UTF8.GetString(ReceivedPacket.ToArray());
                                ReceivedPacket.Clear();
                                int NumOfPackets = TempReceivedString.Count(f => f == '*');
                                
                                for (int ind = 0; ind < NumOfPackets; ind++)
                                {
                                    int PositionOfAsterixChar = TempReceivedString.IndexOf('*');
                                    int PositionOfEndOfStringChar = TempReceivedString.IndexOf('\n');
                                    // A newline before the first '*' marks a leftover line without
                                    // a star, which is removed before the record is taken. When no
                                    // newline exists, the index is -1, nothing is removed, and the
                                    // check below stops the loop.
                                    if (PositionOfEndOfStringChar < PositionOfAsterixChar) 
                                    {
                                        TempReceivedString = TempReceivedString.Remove(0, PositionOfEndOfStringChar + 1);
                                        PositionOfAsterixChar = TempReceivedString.IndexOf('*');
                                        PositionOfEndOfStringChar = TempReceivedString.IndexOf('\n');
                                    }
                                    if ((PositionOfEndOfStringChar < 1) || (PositionOfAsterixChar < 0))
                                        break;

                                    if (PositionOfEndOfStringChar - PositionOfAsterixChar > 0)
                                    {
                                        // Takes the characters after '*' up to and including the
                                        // '\n'. For example, "*A B\n" gives "A B\n", so the last
                                        // field keeps the line end.
                                        string OnePackString = TempReceivedString.Substring(PositionOfAsterixChar + 1, PositionOfEndOfStringChar - PositionOfAsterixChar);
                                        TempReceivedString = TempReceivedString.Remove(0, PositionOfEndOfStringChar + 1);
                                        try
                                        {
                                            string[] Fields = OnePackString.Split(' ');

                                            switch (currentSensor.CS_Mode)
                                            {
                                                case ContinuousSendMode.REGULAR_ASCII:
                                                    if (Fields.Length > 0)
                                                    {
                                                        // A three-field record whose middle field is "FREQ"
                                                        // updates the frequency, and its first field is
                                                        // still printed as the value.
                                                        if ((Fields.Length == 3) && (Fields[1] == "FREQ"))
                                                        {
                                                            freq = Convert.ToDouble(Fields[2]);
                                                            string s = GlobalFunctions.EngineeringFormat(freq, 0);
                                                            AdditionalData3.Text = s + "Hz";
                                                        }

                                                        // Decimates the display. Below MaxPoinInSecond every
                                                        // record is shown; otherwise only records whose
                                                        // position in this batch is a multiple of freq /
                                                        // MaxPoinInSecond are shown. For example, 5000 Hz
                                                        // against 1000 shows every fifth record.
                                                        if ((freq < MaxPoinInSecond) || (ind % (int)(freq / MaxPoinInSecond) == 0))
                                                        {
                                                            int time_uS = 0;
                                                            if (freq > 0)
                                                            {
                                                                // The period comes from the frequency: 1000 Hz gives
                                                                // 1000 µs. A frequency of 0 leaves it 0.
                                                                time_uS = (int)(1.0e6 / freq);
                                                            }
                                                            CS_mode_label.Text = currentSensor.CS_Mode.ToString();
                                                            PrepareAndPrintData(Fields[0], time_uS, true);
                                                        }

                                                        LabelWrite = true;
                                                    }
                                                    break;


                                                case ContinuousSendMode.PYRO_FULL_ASCII:
                                                    if (Fields.Length == 3)
                                                    {
                                                        // A full-ASCII record is index, timestamp and value.
                                                        // The deltas handle counter wrap. For example, with
                                                        // old timestamp MAX_TIME_STAMP - 2 and new timestamp
                                                        // 3, the delta is 2 + 3 + 1 = 6. The index uses
                                                        // MAX_INDEX_ASCII the same way.
                                                        uint NewCurrentPyroFullAsciiTimeStampValue = Convert.ToUInt32(Fields[1]);
                                                        uint NewCurrentPyroFullAsciiIndexValue = Convert.ToUInt32(Fields[0]);
                                                        dTime_uS = (NewCurrentPyroFullAsciiTimeStampValue >= oldTS) ? (NewCurrentPyroFullAsciiTimeStampValue - oldTS) : (MAX_TIME_STAMP - oldTS + NewCurrentPyroFullAsciiTimeStampValue + 1);
                                                        uint ind_offset = (NewCurrentPyroFullAsciiIndexValue >= oldIndex) ? (NewCurrentPyroFullAsciiIndexValue - oldIndex) : (MAX_INDEX_ASCII - oldIndex + NewCurrentPyroFullAsciiIndexValue + 1);
                                                        
                                                        dTimeFreqCalc += dTime_uS;
                                                        dPulsesFreqCalc += ind_offset;

                                                        ccnt++;
                                                        oldTS = NewCurrentPyroFullAsciiTimeStampValue;
                                                        oldIndex = NewCurrentPyroFullAsciiIndexValue;

                                                        DateTime CurrentTimeForFreqCalc = DateTime.Now;

                                                        TimeSpan DeltaTime = CurrentTimeForFreqCalc.Subtract(TimeOld);
                                                        // At most once per MeasuringUdateTimeMs the sums
                                                        // become rates. freq is pulses per second and fA is
                                                        // records per second, so the label shows pulses per
                                                        // record. For example, 100 pulses in 50 records over
                                                        // 100000 µs gives 1000 Hz, 500 records per second
                                                        // and a ratio of 2.0. The sums then restart.
                                                        if (DeltaTime.TotalMilliseconds >= MeasuringUdateTimeMs)
                                                        {
                                                            TimeOld = CurrentTimeForFreqCalc;
                                                            freq = 1.0e6 * dPulsesFreqCalc / dTimeFreqCalc;

                                                            double fA = 1.0e6 * ccnt / dTimeFreqCalc;

                                                            string s = GlobalFunctions.EngineeringFormat(freq, 0);
                                                            AdditionalData3.Text = s + "Hz";

                                                            CountMissPulseLabel.Text = (freq / fA).ToString("0.0000000");
                                                            dTimeFreqCalc = 0;
                                                            dPulsesFreqCalc = 0;
                                                            ccnt = 0;
                                                        }
                                                        // The per-pulse period is the time delta divided by
                                                        // the pulses it covers. A repeated index (offset 0)
                                                        // divides by zero into infinity or NaN, which the
                                                        // checked conversion refuses, so the catch below
                                                        // skips the line.
                                                        dTime_uS = checked((uint)Math.Round((float)(dTime_uS) / (float)ind_offset));

                                                        if ((freq < MaxPoinInSecond) || (ind % (int)(freq / MaxPoinInSecond) == 0))
                                                        {
                                                            CS_mode_label.Text = currentSensor.CS_Mode.ToString();
                                                            PrepareAndPrintData(Fields[2], (int)dTime_uS, true);
                                                        }
                                                        LabelWrite = true;
                                                    }
                                                    break;
                                            }//switch (CS_Mode)
                                        }catch
                                        {
                                        }
                                    }
                                }//for (int ind = 0; ind < NumOfPackets; ind++)
                                break;
                            }//case ContinuousSendMode.REGULAR_ASCII:
                        case ContinuousSendMode.PYRO_BINARY_CALC:
                        case ContinuousSendMode.PYRO_BINARY_ADC_RAW:
                            // The payload is cut into ONE_MEASURE_PACKAGE_SIZE records, and
                            // leftover bytes shorter than one record are ignored. Each record has
                            // a type byte, a 24-bit little-endian timestamp in bytes 1 to 3, and
                            // type-specific data from byte 4. For example, the timestamp bytes
                            // 0x10, 0x27, 0x00 give 10000.
                            byte[] PacketBytes = ReceivedPacket.ToArray();
                            ReceivedPacket.Clear();
                            max_buff = PacketBytes.Length > max_buff ? PacketBytes.Length : max_buff;
                            if (PacketBytes.Length > 0)
                            {
                                int numOfPacket = PacketBytes.Length / ONE_MEASURE_PACKAGE_SIZE;
                                for (int i = 0; i < numOfPacket; i++)
                                {
                                    int RecordStart = ONE_MEASURE_PACKAGE_SIZE * i;
                                    byte RecordType = PacketBytes[RecordStart];

                                    double currentValueMeasurement_in_fl = 0;
                                    // In modes other than raw ADC, bytes 4 to 7 are read as a
                                    // float in the machine's byte order.
                                    if (currentSensor.CS_Mode != ContinuousSendMode.PYRO_BINARY_ADC_RAW)
                                    {
                                        currentValueMeasurement_in_fl = BitConverter.ToSingle(PacketBytes, RecordStart + 4);
                                    }
                                    uint newTimeStampFromDevice = (uint)(PacketBytes[RecordStart + 1] | (PacketBytes[RecordStart + 1 + 1] << 8) | (PacketBytes[RecordStart + 1 + 2] << 16));
                                    switch (RecordType)
                                    {
                                        case 11:      // last pulse
                                            break;

                                        // Shows the device-reported frequency at most once per
                                        // MeasuringUdateTimeMs. The label compares it with the
                                        // record rate built from ccnt and dTime_uS, which
                                        // START_MEAS_CODE records accumulate. Those sums are reset
                                        // only when the frequency exceeds 0.1.
                                        case START_FREQ_CODE:   //RPF
                                            freq = currentValueMeasurement_in_fl;
                                            DateTime CurrentTimeForFreqCalc = DateTime.Now;
                                            TimeSpan DeltaTime = CurrentTimeForFreqCalc.Subtract(TimeOld);
                                            if (DeltaTime.TotalMilliseconds >= MeasuringUdateTimeMs)
                                            {
                                                TimeOld = CurrentTimeForFreqCalc;
                                                string s = GlobalFunctions.EngineeringFormat(freq, 0);
                                                AdditionalData3.Text = s + "Hz";
                                                if (freq > 0.1)
                                                {
                                                    double fA = 1.0e6 * ccnt / dTime_uS;
                                                    CountMissPulseLabel.Text = (freq / fA).ToString("0.0000000");
                                                    dTime_uS = 0;
                                                    ccnt = 0;
                                                }
                                            }
                                            break;

                                        case START_RAW_ADC_CODE:       // Pyro class status
                                            // A raw ADC record carries a 16-bit index in bytes 4
                                            // and 5 and a 16-bit ADC count in bytes 6 and 7, both
                                            // little-endian. The count is scaled linearly as count
                                            // * K_PYRO - C_PYRO.
                                            uint PyroADCValue = (uint)(PacketBytes[RecordStart + 6] | (PacketBytes[RecordStart + 6 + 1] << 8));
                                            uint CurrentIndexValue = (uint)(PacketBytes[RecordStart + 4] | (PacketBytes[RecordStart + 4 + 1] << 8));
                                            currentValueMeasurement_in_fl = PyroADCValue * currentSensor.K_PYRO - currentSensor.C_PYRO;

                                            // Index and timestamp deltas handle wrap as in the
                                            // ASCII case, with MAX_INDEX_BINARY as the index
                                            // limit.
                                            uint ind_offset = (CurrentIndexValue >= oldIndex) ? (CurrentIndexValue - oldIndex) : (MAX_INDEX_BINARY - oldIndex + CurrentIndexValue + 1);
                                            uint TS = (newTimeStampFromDevice >= oldTS) ? (newTimeStampFromDevice - oldTS) : (MAX_TIME_STAMP - oldTS + newTimeStampFromDevice + 1);
                                            oldTS = newTimeStampFromDevice;
                                            oldIndex = CurrentIndexValue;

                                            ccnt++;
                                            dTimeFreqCalc += TS;
                                            dPulsesFreqCalc += ind_offset;
                                            oldTS = newTimeStampFromDevice;
                                            oldIndex = CurrentIndexValue;

                                            DateTime dTime = DateTime.Now;
                                            CurrentTimeForFreqCalc = dTime;
                                            DeltaTime = CurrentTimeForFreqCalc.Subtract(TimeOld);
                                            if (DeltaTime.TotalMilliseconds >= MeasuringUdateTimeMs)
                                            {
                                                TimeOld = CurrentTimeForFreqCalc;
                                                freq = 1.0e6 * dPulsesFreqCalc / dTimeFreqCalc;

                                                if (freq < 200000)
                                                {
                                                    freq = freq + 0.001;
                                                }

                                                string s = GlobalFunctions.EngineeringFormat(freq, 0);
                                                AdditionalData3.Text = s + "Hz";
                                                // In this mode the label shows the average index
                                                // step per record. For example, 300 index steps over
                                                // 100 records shows 3.0.
                                                CountMissPulseLabel.Text = ((double)dPulsesFreqCalc / ccnt).ToString("0.0000000");
                                                dTimeFreqCalc = 0;
                                                dPulsesFreqCalc = 0;
                                                ccnt = 0;
                                            }

                                            // The value is written to the current
                                            // StatisticArrayPointer slot; this method does not
                                            // advance the pointer.
                                            StatisticCurrentValueArray[StatisticArrayPointer] = currentValueMeasurement_in_fl;

                                            if (freq > 0.1)
                                            {
                                                // The step is the rounded period in µs, for example
                                                // 400 at 2500 Hz. At 0.1 Hz or less the previous
                                                // step is kept.
                                                StatisticTime_us_StepsArray[StatisticArrayPointer] = (int)(Math.Round(1.0e6 / freq));
                                            }

                                            // Decimation here counts records within this packet,
                                            // not within the tick.
                                            if ((freq < MaxPoinInSecond) || (i % (int)(freq / MaxPoinInSecond) == 0))
                                            {
                                                CS_mode_label.Text = currentSensor.CS_Mode.ToString();
                                                double val = 0;
                                                if (SensorDataFileCSV != null)
                                                {
                                                    // The row is index, device timestamp, value in
                                                    // three-decimal scientific form and unit suffix,
                                                    // matching the header written for raw ADC mode.
                                                    SensorDataFileCSV.WriteLine(CurrentIndexValue.ToString() + "," + newTimeStampFromDevice.ToString("0") + "," + currentValueMeasurement_in_fl.ToString("0.000E0") + "," + GlobalFunctions.CurrentUnitsSuffix(currentSensor.CurrentUnit));
                                                }
                                                PrintCurrentValueAndStaticsticData(val, true);
                                            }
                                            LabelWrite = true;

                                            break;  // PACKET_PYRO_STATUS = 12

                                        case START_MEAS_CODE:
                                            // Accumulates elapsed device time and the record count
                                            // used by the next START_FREQ_CODE record's ratio.
                                            dTime_uS += (newTimeStampFromDevice >= oldTS) ? (newTimeStampFromDevice - oldTS) : (MAX_TIME_STAMP - oldTS + newTimeStampFromDevice + 1);
                                            ccnt++;
                                            oldTS = newTimeStampFromDevice;

                                            StatisticCurrentValueArray[StatisticArrayPointer] = currentValueMeasurement_in_fl;
                                            if (freq > 0.1)
                                            {
                                                StatisticTime_us_StepsArray[StatisticArrayPointer] = (int)(Math.Round(1.0e6 / freq));
                                            }
                                            if ((freq < MaxPoinInSecond) || (i % (int)(freq / MaxPoinInSecond) == 0))
                                            {
                                                CS_mode_label.Text = currentSensor.CS_Mode.ToString();
                                                double val = 0;
                                                if (SensorDataFileCSV != null)
                                                {
                                                    // The row is timestamp, value and unit, matching the
                                                    // header written for calculated-binary mode.
                                                    SensorDataFileCSV.WriteLine(newTimeStampFromDevice.ToString("0") + "," + currentValueMeasurement_in_fl.ToString("0.000E0") + "," + GlobalFunctions.CurrentUnitsSuffix(currentSensor.CurrentUnit));
                                                }
                                                PrintCurrentValueAndStaticsticData(val, true);
                                            }
                                            LabelWrite = true;

                                            break;  // PACKET_PYRO_CALCULATED = 0

                                        case START_OVER_CODE:
                                            MeasurementValueLabel.Text = "OVER";  // OVER
                                            break;

                                        default:
                                            break; // Unknown type

                                    }
                                }//for (int i = 0; i < numOfPacket; i++)
                            }//if (PacketBytes.Length > 0)                   
                            break;
                        default:    // unknown received packet
                            break;
                    }//switch (CS_Mode)
                }

                // LabelWrite is set once a record is shown or parsed and stays set for the rest of
                // this call, refreshing the "Trig" time each pass.
                if (LabelWrite)
                {
                    AdditionalData1.Text = "Trig";
                    UpdateLabel = DateTime.Now;
                }
            }

            // "Trig" is cleared only after at least 1 s with no record in this tick.
            TimeSpan dT = DateTime.Now.Subtract(UpdateLabel);
            if ((dT.TotalSeconds >= 1) && (LabelWrite == false))
            {
                AdditionalData1.Text = "";
            }

            // The timer is restarted with a 10 ms interval.
            MeasurementTimerAct(true, 10);
        }


        /// <summary>
        /// Checked raises the decimation threshold to MAX_DATA_SIZE, so more records per second are
        /// shown. Unchecked uses MAX_COUNT_OF_SENDING_PACKET.
        /// </summary>
        void AllPointsCheckBox_Click(object sender, EventArgs e)
        {
            MaxPoinInSecond = AllPointsCheckBox.Checked ? MAX_DATA_SIZE : MAX_COUNT_OF_SENDING_PACKET;
        }

        #endregion


        /// <summary>
        /// Toggles BH_ON. The first click enters the draining loop and stays in this handler until
        /// a later click clears the flag.
        /// </summary>
        void BLACK_HOLE_button_Click(object sender, EventArgs e)
        {
            BH_ON = !BH_ON;
            // Reads the socket and throws the data away while BH_ON is set. This loop also runs on
            // the UI thread and handles events, so a second click clears BH_ON.
            while (BH_ON)
            {
                Application.DoEvents();
                List<byte> RecBufferFromTCPsocket = new List<byte>();
                // The read result is ignored, and each pass uses a fresh list, so everything read
                // is discarded.
                TelnetConn.ParseRAW_tcp(RecBufferFromTCPsocket);
                if (RecBufferFromTCPsocket.Count > 0)
                    RecBufferFromTCPsocket.Clear();
            }
        }
    }
}
