/*
 * Programs new firmware into a device reached through a SensorWindow, using a timer-driven state
 * machine. Each call of FirmwarUpgradeStateMachine stops the timer, runs one state step, picks the
 * next state and the delay before it, and then restarts the timer, whose Tick calls the method
 * again. IDLE closes the window and returns without restarting the timer, which ends the cycle.
 * The normal path puts the device into boot mode, turns the firmware file into a list of
 * flash-write command strings, erases and checks flash, sends the commands, starts the application
 * and reconnects to confirm it runs. The steps share their progress through the class fields: the
 * command list, its index and a retry counter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace SelsaRa
{
    class FirmwarUpgradeClass
    {
        /// <summary>
        /// Sensor window that drives the device; every command, connection check and message owner
        /// goes through it.
        /// </summary>
        private SensorWindow SW;

        /// <summary>
        /// Borderless progress banner, created in OPEN_FIRMWARE_FILE and closed in DO_RECONNECT or
        /// IDLE.
        /// </summary>
        private Form MessagesBanner;
        private Label OnLneMessages;
        /// <summary>
        /// Index of the next entry in CommandsStringsListForUpgrade; it keeps its value between
        /// ticks, so writing resumes where the last tick stopped.
        /// </summary>
        private int CommandCounter;
        /// <summary>
        /// Counts loop passes in WRITE_FLASH for the percentage; it is not an index into the
        /// command list.
        /// </summary>
        private int CommandCounterForProgressBar;
        /// <summary>
        /// Set when empty lines were skipped, so the next written line needs its address sent
        /// first.
        /// </summary>
        private bool NeedMemorySkip;
        /// <summary>
        /// Retry counter shared by several states; each state that uses it resets it when it moves
        /// on.
        /// </summary>
        private int counter_tries;
        /// <summary>
        /// Number of lines that are all 0xFFFF; they are left out of the progress total.
        /// </summary>
        private int counter_empty_commands;

        /// <summary>
        /// Binary128 selects 64-word lines sent as raw characters under "WX". ASCII, Binary64 and
        /// None all use 8-word lines written as hex text under "WF".
        /// </summary>
        public enum UpgradeMethod
        {
            None,
            Binary128,
            Binary64,
            ASCII
        };

        private UpgradeMethod UpMethod = UpgradeMethod.ASCII;

        private string FileName = "";

        /// <summary>
        /// One tick runs one state step; each step sets Interval as the delay before the next step.
        /// </summary>
        private System.Windows.Forms.Timer TimerForFirmwarUpgradeSM = new Timer();

        public enum FirmwarUpgradeState
        {
            IDLE,
            CHECK_IF_NEED_UPGRADE,
            START,
            START_BOOT,
            OPEN_FIRMWARE_FILE,
            ERASE_FLASH,
            CHECK_ERASE,
            WRITE_FLASH,
            JUMP_TO_APPLICATION,
            DO_RECONNECT,
            CHECK_NEW_VERSION
        };


        /// <summary>
        /// Public, so a caller can set CHECK_IF_NEED_UPGRADE before the first call to look for a
        /// firmware file first; the default begins directly at START.
        /// </summary>
        public FirmwarUpgradeState UpgradeState = FirmwarUpgradeState.START;

        /// <summary>
        /// One command string per flash line, built in OPEN_FIRMWARE_FILE; entries whose first two
        /// characters are NUL mark lines that are skipped.
        /// </summary>
        private List<string> CommandsStringsListForUpgrade = new List<string>();

        /// <summary>
        /// Default only; START_BOOT replaces it by device class and then, except for WFM, by the
        /// device's reply to "AA".
        /// </summary>
        private int FlashStartAddress = 0xA000;

        /// <summary>
        /// Stops measurement before the upgrade uses the device. The constructor does not start the
        /// timer; the first explicit call of FirmwarUpgradeStateMachine does.
        /// </summary>
        public FirmwarUpgradeClass(SensorWindow SWT, UpgradeMethod up)
        {
            SW = SWT;
            SW.StopMeasurementFunc();
            UpMethod = up;
        }

        /// <summary>
        /// Tick handler; each tick runs exactly one state step.
        /// </summary>
        private void TimerForFirmwarUpgradeSMEvent(object sender, System.EventArgs e)
        {
            FirmwarUpgradeStateMachine();
        }

        private void CreateFormForFirmwarUpgradeMessagesBanner()
        {

            MessagesBanner = new Form();

            MessagesBanner.StartPosition = FormStartPosition.Manual;

            // Places the banner a third of the way into the sensor window in both directions.
            MessagesBanner.Location = new Point(SW.Location.X + SW.Size.Width /3, SW.Location.Y + SW.Size.Height/3);

            // Starts at 1x1 and, with AutoSize, grows to fit the label added below.
            MessagesBanner.Size = new Size(1, 1);

            MessagesBanner.AutoSize = true;

            // Without a control box the banner has no title-bar buttons to close it.
            MessagesBanner.ControlBox = false;

            MessagesBanner.Show();

            OnLneMessages = new Label();

            OnLneMessages.TextAlign = ContentAlignment.MiddleCenter;

            MessagesBanner.Controls.Add(OnLneMessages);

            OnLneMessages.Text = "";

            OnLneMessages.Font = new Font("Microsoft Sans Serif", 14f);

            OnLneMessages.Location = new Point(1, 1);

            OnLneMessages.AutoSize = true;

            OnLneMessages.Show();

        }

        public void FirmwarUpgradeStateMachine()
        {
            int bytesInStr;

            string BinCommandString;

            bool IsLittleEndian = false;

            // Sets the line format for this tick: data words per line, command prefix, and whether
            // words go out as raw characters or as hex text.
            switch (UpMethod)
            {
                case UpgradeMethod.ASCII:
                    bytesInStr = 4 * 2;
                    BinCommandString = "WF";
                    IsLittleEndian = false;
                    break;
                case UpgradeMethod.Binary128:
                    bytesInStr = 64;
                    BinCommandString = "WX";
                    IsLittleEndian = true;
                    break;
                case UpgradeMethod.Binary64:
                    bytesInStr = 4 * 2;
                    BinCommandString = "WF";
                    IsLittleEndian = false;
                    break;
                default:
                    bytesInStr = 4 * 2;
                    BinCommandString = "WF";
                    IsLittleEndian = false;
                    break;
            }

            string warningMessage = "Don't try to close application or turn off device \n until end of firmware upgrade!!!\n ";

            // The handler is removed and the timer stopped so that no Tick can start this method
            // again while a step is running. This covers blocking sends and modal MessageBox
            // calls, which keep dispatching timer messages.
            TimerForFirmwarUpgradeSM.Tick -= new EventHandler(TimerForFirmwarUpgradeSMEvent);

            TimerForFirmwarUpgradeSM.Stop();



            string str;

            switch (UpgradeState)
            {

                case FirmwarUpgradeState.IDLE:

                    // The banner is null when the upgrade ends before OPEN_FIRMWARE_FILE created
                    // it.
                    if (MessagesBanner != null)
                    {
                        MessagesBanner.Close();
                    }


                    // Resets the per-upgrade counters and flags.
                    NeedMemorySkip = false;

                    CommandCounter = 0;

                    CommandCounterForProgressBar = 0;

                    counter_tries = 0;

                    counter_empty_commands = 0;

                    SW.NeedRestartSensorWindows = true;

                    SW.deviceSt = SensorWindow.DeviceState.IDLE;

                    // START disabled the window, and Mono does not close a disabled form.
                    SW.Enabled = true;

                    SW.Close();

                    // Returning here skips the timer restart at the end of the method, so no
                    // further ticks occur.
                    return;

                case FirmwarUpgradeState.CHECK_IF_NEED_UPGRADE:

                    // CheckNewFirmwareFile supplies the file name that OPEN_FIRMWARE_FILE opens
                    // under the Firmware folder.
                    if (SW.CheckNewFirmwareFile(out FileName))
                    {
                        TimerForFirmwarUpgradeSM.Interval = 100;

                        UpgradeState = FirmwarUpgradeState.START;

                        SW.deviceSt = SensorWindow.DeviceState.FirmwareUpgrade;
                    }
                    else
                    {
                        UpgradeState = FirmwarUpgradeState.IDLE;
                    }

                    break;

                case FirmwarUpgradeState.START:

                    // The window stays disabled for the whole upgrade and is enabled again only in
                    // IDLE.
                    SW.Enabled = false;

                    if (SW.CheckLinkConnectionStatus() == true)
                    {

                        if (SW.StartDownloadMode() == true)
                        {
                            // The 200 ms interval is kept by every retry in START_BOOT, so 200
                            // tries last at least about 40 seconds.
                            TimerForFirmwarUpgradeSM.Interval = 200;

                            UpgradeState = FirmwarUpgradeState.START_BOOT;

                            counter_tries = 0;
                        }
                        else
                        {
                            UpgradeState = FirmwarUpgradeState.IDLE;
                        }
                    }

                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Lost connection!",SW.DeviceInterfaceAddress);

                        UpgradeState = FirmwarUpgradeState.IDLE;
                    }


                    break;

                case FirmwarUpgradeState.START_BOOT:

                    counter_tries++;

                    // The 201st tick gives up.
                    if (counter_tries> 200) 
                    {
                        System.Windows.Forms.MessageBox.Show("Boot mode failed", SW.DeviceInterfaceAddress, MessageBoxButtons.OK, MessageBoxIcon.Error);

                        TimerForFirmwarUpgradeSM.Interval = 1;

                        UpgradeState = FirmwarUpgradeState.IDLE;

                        counter_tries = 0;

                        break;
                    }

                    // Each failed check below retries on the next tick without changing the
                    // interval.
                    if (SW.CheckIfInterfacePresent() == false)
                    {

                        UpgradeState = FirmwarUpgradeState.START_BOOT;

                        break;
                    }

                    bool link = SW.CheckLinkConnectionStatus();

                    // The short-circuit calls StartConnection only when no link exists yet.
                    bool connected = link || SW.StartConnection(false);

                    // The link is checked again after a connection attempt; without a link the
                    // device cannot be queried.
                    if (SW.CheckLinkConnectionStatus() == false)
                    {
                        UpgradeState = FirmwarUpgradeState.START_BOOT;

                        break;
                    }

                    // The checks are chained: the class is read only when connected, and boot mode
                    // counts only when the class was read.
                    bool ClassRead = (connected) ? SW.CheckClassDevice() : false;

                    bool InBootMode = (ClassRead) ? (SW.DeviceMode == MainWindow.DeviceMode.BOOT) : false;

                    if (InBootMode == true)
                    {
                        TimerForFirmwarUpgradeSM.Interval = 1;

                        UpgradeState = FirmwarUpgradeState.OPEN_FIRMWARE_FILE;
                        try
                        {
                            // Device classes not listed keep the current address, which starts at
                            // 0xA000.
                            switch(SW.DeviceClass)
                            {
                                case MainWindow.DeviceClass.UAE:
                                    FlashStartAddress = 0x6000;
                                    break;
                                case MainWindow.DeviceClass.WFA:
                                    FlashStartAddress = 0xA000;
                                    break;
                                case MainWindow.DeviceClass.WFM:
                                    FlashStartAddress = 0x5000;
                                    break;
                                case MainWindow.DeviceClass.EA1:
                                    FlashStartAddress = 0xA000;
                                    break;
                            }

                            if(SW.DeviceClass != MainWindow.DeviceClass.WFM)
                            {
                                if (SW.SendCommand("AA", "*", out str) == true)
                                {
                                    // Strips spaces, CR and LF, drops the first character and
                                    // parses the rest as hex; a reply "* 6000\r\n" becomes
                                    // "*6000", then "6000", which gives 0x6000. Any failure goes
                                    // to the empty catch and keeps the per-class address.
                                    FlashStartAddress = Convert.ToInt32(str.Replace(" ", "").Replace("\r", "").Replace("\n", "").Substring(1), 16);
                                }
                            }

                        }
                        catch
                        {
                        }

                        // Echo stays off while in boot mode and is turned back on in
                        // JUMP_TO_APPLICATION.
                        SW.TelnetEchoEnable(false);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Start Boot Mode failed", SW.DeviceInterfaceAddress, MessageBoxButtons.OK, MessageBoxIcon.Error);

                        TimerForFirmwarUpgradeSM.Interval = 1;

                        UpgradeState = FirmwarUpgradeState.IDLE;
                    }

                    break;

                case FirmwarUpgradeState.OPEN_FIRMWARE_FILE:
                    {
                        CreateFormForFirmwarUpgradeMessagesBanner();

                        OnLneMessages.Text = warningMessage + "\nOpening Bin File ...";

                        BinaryReader br;

                        try
                        {
                            // The path is relative to the process working directory.
                            br = new BinaryReader(File.Open("Firmware/" + FileName, FileMode.Open, FileAccess.Read));
                        }
                        catch
                        {
                            System.Windows.Forms.MessageBox.Show("Problem reading/opening bin file for firmware upgrade.\n Check Firmware directory", SW.DeviceInterfaceAddress);
                            UpgradeState = FirmwarUpgradeState.IDLE;

                            // Leaves the switch; with the state at IDLE, the next tick ends the
                            // upgrade.
                            break;

                        }


                        long BytesInFileCounter = br.BaseStream.Length;

                        // One spare 0xFF byte completes the last word of an odd-sized file.
                        byte[] FileBytes = new byte[BytesInFileCounter + 1];
                        FileBytes[BytesInFileCounter] = 0xFF;
                        // Each word takes 2 raw characters, or 4 hex digits in text mode, and so
                        // does the checksum. In ASCII, 8 words give 32 data characters, a
                        // 38-character command and 16 file bytes per line. In Binary128, 64 words
                        // give 128 characters, a 132-character command and 128 file bytes per
                        // line.
                        int minPacketForCurrentUpgradeMethod = IsLittleEndian ? 2 : 4;  
                        int bytesInStrRaw = bytesInStr * minPacketForCurrentUpgradeMethod;
                        int minPacketForCurrentMetodChecksum = IsLittleEndian ? 2 : 4;
                        int commandLen = BinCommandString.Length + bytesInStrRaw + minPacketForCurrentMetodChecksum;
                        int BytesInStrCnt = bytesInStrRaw / (IsLittleEndian ? 1 : 2);
                        int dd;
                        for (dd = 0; dd < BytesInFileCounter; dd++)
                            FileBytes[dd] = br.ReadByte();
                        br.Close();

                        long TheEndOddBytesCounter = 0;

                        // LinesCount is the number of command lines. A partial final line counts as
                        // one more line. Its data words (two bytes each) are kept and the words past
                        // them are filled with 0xFF, which matches erased flash.
                        long LinesCount = BytesInFileCounter / BytesInStrCnt;
                        // For example, a 101-byte file in ASCII: 101/16 gives 6 full lines (96
                        // bytes) with 5 bytes left. (5+1)/2 = 3 words come from the file, and the
                        // third word takes its high byte from the spare 0xFF at index 101. That
                        // makes 7 lines.
                        if (BytesInFileCounter > LinesCount * BytesInStrCnt)
                        {
                            TheEndOddBytesCounter = (BytesInFileCounter - (LinesCount * BytesInStrCnt) + 1) / 2;
                            LinesCount += 1;
                        }

                        dd = 0;

                        char[] BinCommandStringArray = new char[commandLen];

                        while (dd < LinesCount)
                        {
                            int temp_index = 0;
                            long CalculateChecksum = 0;
                            // Byte offset of this line in the file.
                            int MultipleByteForArray = dd * BytesInStrCnt;
                            BinCommandStringArray[temp_index++] = BinCommandString[0];
                            BinCommandStringArray[temp_index++] = BinCommandString[1];

                            byte LowByte, HighByte;
                            for (int k = 0; k < bytesInStr; k++)
                            {
                                LowByte = 0;
                                HighByte = 0;

                                // Only the last line, and only when it is partial, pads its words
                                // from TheEndOddBytesCounter onward with 0xFF.
                                if (dd == LinesCount - 1)
                                    if ((TheEndOddBytesCounter != 0) && (k >= TheEndOddBytesCounter))
                                    {
                                        LowByte = 255;
                                        HighByte = 255;
                                    }
                                    else
                                    {
                                        LowByte = FileBytes[MultipleByteForArray + k * 2];
                                        HighByte = FileBytes[MultipleByteForArray + (k * 2 + 1)];
                                    }
                                else
                                {
                                    LowByte = FileBytes[MultipleByteForArray + k * 2];
                                    HighByte = FileBytes[MultipleByteForArray + (k * 2 + 1)];
                                }

                                // The earlier file byte is the low byte: bytes 0x34, 0x12 give
                                // 0x1234.
                                int value = HighByte << 8;
                                value += LowByte;

                               // Binary mode puts the high byte first as two raw characters. Text
                               // mode writes four upper-case hex digits, so 0x1234 becomes "1234".
                               if (IsLittleEndian)
                                {
                                    BinCommandStringArray[temp_index++] = (char)HighByte;
                                    BinCommandStringArray[temp_index++] = (char)LowByte;
                                }
                                else
                                {
                                    string value_string = value.ToString("X4");
                                    BinCommandStringArray[temp_index++] = value_string[0];
                                    BinCommandStringArray[temp_index++] = value_string[1];
                                    BinCommandStringArray[temp_index++] = value_string[2];
                                    BinCommandStringArray[temp_index++] = value_string[3];
                                }

                                // The checksum is the plain sum of the line's 16-bit words.
                                CalculateChecksum += value;
                            }


                            // all data words are empty: mark the command so it is skipped
                            if (CalculateChecksum == ((0xFFFF) * bytesInStr))
                            {
                                // The checksum is still appended to an empty line, but only the
                                // two NUL characters matter, since WRITE_FLASH skips the line.
                                counter_empty_commands++;
                                BinCommandStringArray[0] = (char)0;
                                BinCommandStringArray[1] = (char)0;
                            }
                          



                            // Keeps the low 16 bits: the words 0x1234 and 0xF000 sum to 0x10234,
                            // which gives 0x0234. Binary mode sends it high byte first, and text
                            // mode sends "0234".
                            long CalculateChecksumCorrectLength = CalculateChecksum & 0xFFFF;
                            if (IsLittleEndian)
                            {
                                BinCommandStringArray[temp_index++] = (char)((CalculateChecksumCorrectLength >> 8) & 0xFF);
                                BinCommandStringArray[temp_index++] = (char)((CalculateChecksumCorrectLength) & 0xFF);
                            }
                            else
                            {
                                string CalculateChecksumCorrectLengthstring = CalculateChecksumCorrectLength.ToString("X4");
                                BinCommandStringArray[temp_index++] = CalculateChecksumCorrectLengthstring[0];
                                BinCommandStringArray[temp_index++] = CalculateChecksumCorrectLengthstring[1];
                                BinCommandStringArray[temp_index++] = CalculateChecksumCorrectLengthstring[2];
                                BinCommandStringArray[temp_index++] = CalculateChecksumCorrectLengthstring[3];
                            }

                            dd++;

                            // The character array is reused for every line; each new string takes
                            // its own copy.
                            CommandsStringsListForUpgrade.Add(new string(BinCommandStringArray));


                        }

                        TimerForFirmwarUpgradeSM.Interval = 1;

                        UpgradeState = FirmwarUpgradeState.ERASE_FLASH;
                    }
                    break;

                case FirmwarUpgradeState.ERASE_FLASH:

                    Cursor.Current = Cursors.WaitCursor;

                    OnLneMessages.Text = warningMessage + "\nErasing old application ...";

                    // WFM is sent "ES 777"; every other class is sent "ES".
                    string EraseCommand = (SW.DeviceClass == MainWindow.DeviceClass.WFM) ? "ES 777" : "ES";

                    SW.SendCommandLongWait(EraseCommand, "*", out str);

                    // Waits five seconds for the erase before the first read-back.
                    TimerForFirmwarUpgradeSM.Interval = 5000;

                    UpgradeState = FirmwarUpgradeState.CHECK_ERASE;

                    counter_tries = 0;

                    break;

                case FirmwarUpgradeState.CHECK_ERASE:

                    // Expected reply to reading 8 units at the start address. Its layout depends
                    // on the class; classes not listed use the 32-bit layout.
                    string exspect_erase_estring = "* FFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFF";
                    switch (SW.DeviceClass)
                    {
                        case MainWindow.DeviceClass.UAE:
                            exspect_erase_estring = "* FFFF FFFF FFFF FFFF FFFF FFFF FFFF FFFF"; break;
                        case MainWindow.DeviceClass.WFA:
                            exspect_erase_estring = "* FFFF FFFF FFFF FFFF FFFF FFFF FFFF FFFF"; break;
                        case MainWindow.DeviceClass.WFM:
                            exspect_erase_estring = "*5000 ffff ffff ffff ffff ffff ffff ffff ffff"; break;
                        case MainWindow.DeviceClass.EA1:
                            exspect_erase_estring = "* FFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFF"; break;
                    }

                    // Hex without padding: 0xA000 gives "RF A000 8".
                    string FlashStartAddresstr = FlashStartAddress.ToString("X");

                    if (SW.SendCommandLongWait("RF " + FlashStartAddresstr + " 8", exspect_erase_estring, out str) == false)
                    {
                        counter_tries++;

                        // Five reads in all, 1 s apart, before the erase is reported as failed.
                        if (counter_tries < 5)
                        {
                            TimerForFirmwarUpgradeSM.Interval = 1000;

                            UpgradeState = FirmwarUpgradeState.CHECK_ERASE;
                            break;
                        }

                        System.Windows.Forms.MessageBox.Show("Failed to erase flash", SW.DeviceInterfaceAddress, MessageBoxButtons.OK, MessageBoxIcon.Error);

                        UpgradeState = FirmwarUpgradeState.IDLE;

                        counter_tries = 0;

                        break;
                    }
                    else
                    {
                        counter_tries = 0;

                        // Sends the start address twice with "FA"; the reply must begin with "*"
                        // before writing starts.
                        SW.SendCommand("FA " + FlashStartAddresstr + " " + FlashStartAddresstr, "*", out str);

                        if (!str.StartsWith("*"))
                        {
                            System.Windows.Forms.MessageBox.Show("Failed to erase flash", SW.DeviceInterfaceAddress, MessageBoxButtons.OK, MessageBoxIcon.Error);

                            UpgradeState = FirmwarUpgradeState.IDLE;
                            break;
                        }
                    }

                    TimerForFirmwarUpgradeSM.Interval = 100;

                    UpgradeState = FirmwarUpgradeState.WRITE_FLASH;

                    break;

                case FirmwarUpgradeState.WRITE_FLASH:

                    // Without TurboUpgradeCheckBox checked, the loop sends one line and exits, so
                    // each 1 ms tick sends one line and the UI gets control between lines. With it
                    // checked, this single call writes every remaining line.
                    while (UpgradeState == FirmwarUpgradeState.WRITE_FLASH)
                    {
                        CommandCounterForProgressBar++;
                        int MemoryAdressForDisplay = FlashStartAddress;

                        double  LinesToWrite, Progress;
                        
                        // For example, 100 lines with 20 empty ones give 80; after 40 passes the
                        // banner shows 50%.
                        LinesToWrite  = (double)CommandsStringsListForUpgrade.Count - counter_empty_commands;
                        Progress = (CommandCounterForProgressBar / LinesToWrite);

                        OnLneMessages.Text = warningMessage + "\nProgramming ...\n" + (100 * Progress).ToString("0") + "%";

                        // Moves past consecutive empty lines, which are never sent, and stops at
                        // the list end.
                        while ((CommandsStringsListForUpgrade[CommandCounter][0] == 0) && (CommandsStringsListForUpgrade[CommandCounter][1] == 0))
                        {
                            NeedMemorySkip = true;

                            CommandCounter++;

                            if (CommandCounter == CommandsStringsListForUpgrade.Count)
                                break;
                        }

                        if (CommandCounter < CommandsStringsListForUpgrade.Count)
                        {
                            MemoryAdressForDisplay = FlashStartAddress + (bytesInStr) * CommandCounter * 2;
                            // After a skip, the device gets the address of the next line to be
                            // written with the same "FA" command used after the erase, since
                            // skipped lines sent nothing.
                            if (NeedMemorySkip == true)
                            {
                                NeedMemorySkip = false;

                                string MemoryAdressForDisplaystr = MemoryAdressForDisplay.ToString("X");
                                SW.SendCommand("FA " + MemoryAdressForDisplaystr + " " + MemoryAdressForDisplaystr, "*", out str);
                                if (!str.StartsWith("*"))
                                {
                                    System.Windows.Forms.MessageBox.Show("Failed jump to programming address", SW.DeviceInterfaceAddress, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    UpgradeState = FirmwarUpgradeState.IDLE;
                                    // This break, like the one after a failed write, leaves the
                                    // outer while loop and skips the state update below, so the
                                    // state stays IDLE.
                                    break;
                                }
                            }

                            if (SW.SendCommand(CommandsStringsListForUpgrade[CommandCounter], "*", out str) == false)
                            {
                                UpgradeState = FirmwarUpgradeState.IDLE;
                                System.Windows.Forms.MessageBox.Show("Failed flash write -> Adr: 0x" + (MemoryAdressForDisplay.ToString("X")) + "(Reply : " +str, SW.DeviceInterfaceAddress, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                break;
                            }

                            CommandCounter++;
                        }

                        // Moves on once every line has been written or skipped.
                        UpgradeState = (CommandCounter < CommandsStringsListForUpgrade.Count) ? FirmwarUpgradeState.WRITE_FLASH : FirmwarUpgradeState.JUMP_TO_APPLICATION;

                        TimerForFirmwarUpgradeSM.Interval = 1;

                        if (!SW.TurboUpgradeCheckBox.Checked)
                            break;
                    }

                    break;

                case FirmwarUpgradeState.JUMP_TO_APPLICATION:


                    OnLneMessages.Text = warningMessage + "\nStart application ...";

                    SW.TelnetEchoEnable(true);

                    // EA1 and any class not listed use "JA"; UAE, WFA and WFM are sent "RS 8".
                    string start_application_command = "JA";

                    switch(SW.DeviceClass)
                    {
                        case MainWindow.DeviceClass.EA1:
                            start_application_command = "JA" ; break;
                        case MainWindow.DeviceClass.UAE:
                            start_application_command = "RS 8"; break;
                        case MainWindow.DeviceClass.WFA:
                            start_application_command = "RS 8"; break;
                        case MainWindow.DeviceClass.WFM:
                            start_application_command = "RS 8"; break;

                    }


                    if (SW.SendCommand(start_application_command, "*") == false)
                    {
                        UpgradeState = FirmwarUpgradeState.IDLE;

                        System.Windows.Forms.MessageBox.Show("Start application problem", SW.DeviceInterfaceAddress, MessageBoxButtons.OK, MessageBoxIcon.Error);

                        break;
                    }


                    // The session is dropped, and reconnecting starts 3 s later.
                    SW.SensorDisconnect(false);

                    TimerForFirmwarUpgradeSM.Interval = 3000;

                    UpgradeState = FirmwarUpgradeState.DO_RECONNECT;

                    counter_tries = 0;

                    break;

                case FirmwarUpgradeState.DO_RECONNECT:

                    // The banner is not needed once reconnecting begins.
                    MessagesBanner.Close();

                    // Reconnection is tried again up to 10 times, 500 ms apart. If the last try
                    // fails too, the upgrade ends with an error.
                    if ((SW.StartConnection(false) == false) && (counter_tries < 10))
                    {
                        counter_tries++;

                        TimerForFirmwarUpgradeSM.Interval = 500;

                        UpgradeState = FirmwarUpgradeState.DO_RECONNECT;
                    }
                    else
                    {
                        // This branch is reached on a successful connection or when the tries are
                        // used up. Even then it fails only when no link is present.
                        if (counter_tries >= 10 && !SW.CheckLinkConnectionStatus())
                        {
                            TimerForFirmwarUpgradeSM.Interval = 1;

                            UpgradeState = FirmwarUpgradeState.IDLE;

                            System.Windows.Forms.MessageBox.Show("Reconnection problem", SW.DeviceInterfaceAddress, MessageBoxButtons.OK, MessageBoxIcon.Error);

                            break;
                        }

                        TimerForFirmwarUpgradeSM.Interval = 100;

                        UpgradeState = FirmwarUpgradeState.CHECK_NEW_VERSION;

                        counter_tries = 0;

                    }

                    break;

                case FirmwarUpgradeState.CHECK_NEW_VERSION:

                    // Polls up to 10 more times, 1 s apart.
                    if ((SW.CheckConnection_HP() == false) && (counter_tries < 10))
                    {
                        counter_tries++;

                        TimerForFirmwarUpgradeSM.Interval = 1000;

                        UpgradeState = FirmwarUpgradeState.CHECK_NEW_VERSION;
                    }
                    else
                    {
                        string szMsg = "Application failed to start! Please power down and restart device.";

                        // The result depends only on the mode the device reports now, reached
                        // after a successful poll or after the polls ran out.
                        if (SW.CheckClassDevice() == true)
                        {
                            if (SW.DeviceMode == MainWindow.DeviceMode.APPLICATION)
                                szMsg = "Upgrade Done!";
                        }

                        System.Windows.Forms.MessageBox.Show(szMsg, SW.DeviceInterfaceAddress, MessageBoxButtons.OK, MessageBoxIcon.Information);

                        TimerForFirmwarUpgradeSM.Interval = 1;

                        UpgradeState = FirmwarUpgradeState.IDLE;
                    }

                    break;

                default:
                    break;
            }

            // Removing before adding keeps exactly one handler attached, whatever path the step
            // took. The timer then restarts with the Interval the step chose.
            TimerForFirmwarUpgradeSM.Tick -= new EventHandler(TimerForFirmwarUpgradeSMEvent);

            TimerForFirmwarUpgradeSM.Tick += new EventHandler(TimerForFirmwarUpgradeSMEvent);

            TimerForFirmwarUpgradeSM.Start();
        }
    }
}
