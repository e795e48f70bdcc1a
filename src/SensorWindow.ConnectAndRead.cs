/*
 * Builds one device window by opening a serial or Telnet link to a measuring device, checking that
 * it answers, and reading the attached head's identity, ranges, wavelengths and type-specific
 * settings into currentSensor and the form's controls. The constructor drives the whole sequence:
 * it picks the link type from the address, pings Ethernet devices, opens the buffer files,
 * connects, checks the device with a first command and reads its properties; only then does it
 * start measurement and compare the firmware version. A failure while reading properties closes
 * the files and starts one more pass, while earlier failures close the window at once. Several
 * Read methods send one text command through SendCommand, keep the part of the reply after '*',
 * split it on single spaces and refill a combo box, detaching its change handler while the items
 * are rebuilt. A separate UDP socket receives debug replies asynchronously and hands the latest
 * text to the UI thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;
using ZedGraph;
using System.Text;
using System.Threading;
using System.Drawing;
using System.Media;
using AsyncResult = System.IAsyncResult;
using Timer = System.Windows.Forms.Timer;


namespace SelsaRa
{
    #region Sensor Window
    public partial class SensorWindow : Form
    {
        
        // graph line definition
        public int Id { get; set; }

        /// <summary>
        /// Chart series for the five plotted quantities; the constructor later relabels PowerLine
        /// as energy or power to match the head and its current unit.
        /// </summary>
        public LineItem PowerLine = new LineItem("Power(W)");
        public LineItem FlowRateLine = new LineItem("Flow(Liter/min)");
        public LineItem TempInLine = new LineItem("T:In(°C)");
        public LineItem TempOutLine = new LineItem("T:Out(°C)");
        public LineItem TempDeltaLine = new LineItem("T:Out-In(°C)");
        /// <summary>
        /// Starts true so the first plotted point can be treated differently from the points after
        /// it.
        /// </summary>
        public bool FirstPointFlag = true;
        /// <summary>
        /// Reference time for the graph's time axis; default(DateTime) means no start time has been
        /// set yet.
        /// </summary>
        DateTime StartGraph = default(System.DateTime);

        // Current sensor state
        public Sensor currentSensor = new Sensor();

        // TCP variables
        private byte[] byteData = new byte[1024];

        /// <summary>
        /// Flow limit values, filled by WarningsFlowLimitsReading in GetSensorProperties when the
        /// head type is WM.
        /// </summary>
        public WFA_Limits WFAlimits = new WFA_Limits();
        /// <summary>
        /// The constructor's firmware check branches on this mode: APPLICATION compares versions,
        /// any other mode shows the boot-mode prompt.
        /// </summary>
        public MainWindow.DeviceMode DeviceMode = MainWindow.DeviceMode.APPLICATION;
        public MainWindow.DeviceClass DeviceClass = MainWindow.DeviceClass.EA1;
        
        /// <summary>
        /// Parallel buffers of equal fixed length: each statistics value sits at the same index as
        /// its time step in microseconds.
        /// </summary>
        private double[] StatisticCurrentValueArray = new double[MAXIMUM_LENGTH_FOR_STATISTIC_ARRAY];
        private long[] StatisticTime_us_StepsArray = new long[MAXIMUM_LENGTH_FOR_STATISTIC_ARRAY];


        private Timer TimerStartMeasuremen = new Timer();


        /// <summary>
        /// Counts the constructor's connection passes that are still allowed; the loop ends when it
        /// reaches zero.
        /// </summary>
        private uint TryConnectAgain = 2;


        public GlobalFunctions GF = new GlobalFunctions();
        public String AboutText = "";
        Timer TimerFileFlush = new Timer();

        private DateTime StatisticOldTime = DateTime.Now;
        private DateTime MeasuringOldTime = DateTime.Now;
        private int StringL = 3;
        private DateTime TimeStampForFreq = new DateTime(0);
        private int TicksWithoutPulses = 2;
        private bool FirstTimePrintFlag = true;
        private bool FirstTimeMeasFlag = true;
        private DateTime TimeOld = DateTime.Now;
        private DateTime UpdateLabel = DateTime.Now;
        /// <summary>
        /// Starts at the most packets the device may send, which caps the points handled per
        /// second.
        /// </summary>
        private int MaxPoinInSecond = MAX_COUNT_OF_SENDING_PACKET;
        /// <summary>
        /// Collects bytes from the link until a complete reply can be parsed.
        /// </summary>
        private List<byte> ReceivedRawData = new List<byte>();



        /// <summary>
        /// res tells the caller whether the window is usable; it is false whenever the constructor
        /// has closed the window or given up after its last pass.
        /// </summary>
        public SensorWindow(String InterfaceAddress, int IP_PortNumberTelnet, int ID, Int32 baud_rate, out bool res)
        {
            res = true;

            // Set once before the loop, so the device starts out not sending continuously.
            currentSensor.CS_Mode = ContinuousSendMode.NO_Continuous; // no continuous mode

            // The first pass builds the form with InitializeComponent, and each pass reopens the
            // link; a pass that falls through to the end closes files and decrements this counter,
            // so the constructor makes at most two attempts (TryConnectAgain starts at 2).
            while (TryConnectAgain != 0)
            {
                // Reset at the start of each pass so that a failure from the previous pass does
                // not carry over.
                res = true;

                Id = ID;
                DeviceInterfaceAddress = InterfaceAddress;
                DevicePortNumberIP_Telnet = IP_PortNumberTelnet;

                // A second pass keeps the first pass's controls and size; building them again would
                // put a second set behind the first and shrink the window twice.
                bool FirstPass = (MeasurementValueLabel == null);
                if (FirstPass) InitializeComponent();
                calculatorToolStripMenuItem.Visible = false;

                // In normal mode the debug group is hidden and, on the first pass only, the window
                // is shortened by its height plus a 5 pixel margin.
                if (GlobalFunctions.DebugModeEn == false)
                {
                    DebugTestGroupBox.Visible = false;
                    if (FirstPass) this.Size = new Size(this.Size.Width, this.Size.Height - DebugTestGroupBox.Size.Height - 5);
                }
                else
                {
                    // In debug mode the address "fake" returns right after the controls are built,
                    // with res true and no link, files or device queries.
                    if (InterfaceAddress == "fake")
                    {
                        res = true;
                        return;
                    }

                    DebugTestGroupBox.Visible = true;
                    UDP_SensorOptionsGroupBox.Visible = true;
                }

                //check connection type
                if (InterfaceAddress.Contains("COM"))
                {
                    // Any address containing "COM" is treated as a serial port; the Telnet port
                    // number is set to 0 because only the port name and baud rate matter on that
                    // path.
                    DeviceInterfaceAddress = InterfaceAddress;
                    DevicePortNumberIP_Telnet = 0;
                    TypeOfConnection = ConnectionType.RS232_USB;

                    // A new serial link object is created on each pass, using the baud rate passed
                    // to the constructor.
                    this.ComPortConn = new ComPortClassFunctions(baud_rate);
                    this.ComPortConn.ComPortEnable(DeviceInterfaceAddress, true);
                }
                else
                {
                    TypeOfConnection = ConnectionType.EthernetTelnet;
                }

            

                //check ping
                if (TypeOfConnection == ConnectionType.EthernetTelnet)
                {
                    // Only Ethernet devices are pinged first; a silent address is logged, shown to
                    // the user and closes the window without a second pass.
                    if (!GlobalFunctions.CheckConnectionsPing(InterfaceAddress))
                    {
                        String Msg = "IP not responding!\n(Incorrect IP for this network, or IP already used)";
                        if (MainWindow.GlobalLogFile != null) MainWindow.GlobalLogFile.WriteLine(Msg);
                        MessageBox.Show(Msg, DeviceInterfaceAddress, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        this.Close();
                        res = false;

                        return;
                    }
                }

                //open files....
                if (PrepareBufferFilesAndBeckupOld() == false)
                {
                    // If the buffer files cannot be prepared, no link has been opened yet; the
                    // window closes without a second pass.
                    CloseFilesAndDisconnect(false);
                    this.Close();
                    res = false;

                    return;
                }

                //try to connect
                if (TypeOfConnection == ConnectionType.EthernetTelnet)
                {
                    // A failed Telnet connect also ends construction at once, with no second pass.
                    if (StartConnection() == false)
                    {
                        String Msg = "Telnet Connection Failed! (May be busy)";
                        if (MainWindow.GlobalLogFile != null) MainWindow.GlobalLogFile.WriteLine(Msg);
                        MessageBox.Show(Msg, DeviceInterfaceAddress, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        CloseFilesAndDisconnect(false);
                        this.Close();

                        res = false;
                        return;
                    }
                }

                //run the first command
                bool ConnState1=false;
                // First command on the new link: if the device does not answer, the link is
                // dropped and reopened once, and the check is repeated.
                if (CheckConnection_HP() == false)
                {
                    bool ConnState2=false;
                    // Cleared again so that the decision below depends only on the repeated check.
                    ConnState1 = false;

                    SensorDisconnect(false);// to clear the input buffer.
                    // A serial link also goes through StartConnection here, because the reconnect
                    // does not branch on the connection type.
                    ConnState2 = StartConnection();
                    if (ConnState2)
                        ConnState1 = CheckConnection_HP();

                    // The window is given up when the second check fails, whether or not the
                    // reconnect succeeded.
                    if (ConnState1 == false)
                    {
                        String Msg = "Mivelin device not responding";
                        if (MainWindow.GlobalLogFile != null) MainWindow.GlobalLogFile.WriteLine(Msg);
                        MessageBox.Show(Msg, DeviceInterfaceAddress, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        CloseFilesAndDisconnect(false);
                        this.Close();
                        res = false;

                        return;
                    }
                }

                // The read runs on every pass that reaches here, because each earlier failure has
                // already returned.
                if (res)
                {
                    // ConnectState is set to ConnectionEnable only for an APPLICATION-mode device
                    // with a head attached; this does not depend on whether the property read
                    // succeeded.
                    res = ReadSensorProperty();
                    // Entering APPLICATION mode and reading head's properties
                    if (ApplicationModeAndSensorPresentQuery())
                        ConnectState = RenewConnectiontSate.ConnectionEnable;
                }


                // Only a successful property read goes on to measurement; otherwise control falls
                // to the failure block at the end of the loop, which may start a second pass.
                if (res == true)
                {
                    // Echo is turned on only after the device has been identified and its
                    // properties read.
                    TelnetEchoEnable(true);
                    // append start time to csv files
                    if (SensorDataFileCSV != null)
                    {
                        // The window title is written as the first line of each open CSV file, so
                        // every log begins with the device caption.
                        SensorDataFileCSV.WriteLine(this.Text);
                    }

                    if (DebugDataFileCSV != null)
                    {
                        DebugDataFileCSV.WriteLine(this.Text);
                    }

                    // Measurement starts before the firmware check, so it is already running when
                    // the upgrade or boot-mode prompt appears.
                    StartMeasurementFunc();
                    // auto update
                    double NewVersion = 0;
                    // Set by the version lookup below; it is not read in this method.
                    String FirmwareVersionURL;
                    String DeviceName = "";
                    // Maps the device class to the name used for the firmware version lookup; a
                    // class not listed leaves the name empty.
                    switch (DeviceClass)
                    {
                        case MainWindow.DeviceClass.UAE:
                            DeviceName = "UAEA";
                            break;

                        case MainWindow.DeviceClass.EA1:
                            DeviceName = "EA1A";
                            break;

                        case MainWindow.DeviceClass.WFA:
                            DeviceName = "WFA_A";
                            break;

                        case MainWindow.DeviceClass.WFM:
                            DeviceName = "WFMA";
                            break;
                    }

                    if (DeviceMode == MainWindow.DeviceMode.APPLICATION)
                    {
                        CheckMaxEnableFirmwareVersionFile(DeviceName, out NewVersion, out FirmwareVersionURL, false);
                        // The user is asked only when a newer version exists and the device
                        // reported a positive version, so a DeviceVersion of 0 never triggers the
                        // prompt.
                        if (NewVersion > DeviceVersion && DeviceVersion > 0)
                        {
                            // new version found!
                            DialogResult Answer = MessageBox.Show("Found new firmware version!\nPlease update device firmware to support this feature!", InterfaceAddress,
                                       MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

                            if (Answer == DialogResult.OK)
                            {
                                StartUpgrade();
                            }
                            else
                            {
                                // Declining the upgrade ends construction: files are closed, the
                                // window closes and res is false.
                                res = false;
                                CloseFilesAndDisconnect(false);
                                Close();
                                return;
                            }
                        }
                    }
                    else
                    {

                        // Boot mode: Yes starts an upgrade, No continues in boot mode, and any
                        // other answer closes the window with res false.
                        DialogResult Answer = MessageBox.Show("Warning: Device is in Boot Mode. " + "\n\nPlease try the following:" + "\n\n1. Press \"Cancel\", disconnect power from the device and then restore power." + "Then try to reconnect to device – if you see the same warning message again, proceed to step 2." + "\n\n2. To upgrade device firmware, press \"Yes\"" + "\n\n3. To continue in Boot Mode, press \"No\"", InterfaceAddress, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

                        if (Answer == DialogResult.Yes)
                        {
                            this.StartUpgrade();
                        }
                        else if (Answer != DialogResult.No)
                        {
                            // On this branch the UI setup below still runs and the constructor
                            // then returns, with res left false.
                            res = false;
                            this.CloseFilesAndDisconnect(false);
                            this.Close();
                        }
                    }

                    this.OpenUserManual.Visible = false;

                    // When a chart window is already open the open-chart button is disabled, and
                    // the existing chart is cleared and its title hidden for the new session.
                    this.OpenChartButton.Enabled = !this.GraphsChartOpenned;

                    if (this.GraphsChartOpenned)
                    {
                        this.GraphsChart.myGraphControl.GraphPane.Title.IsVisible = false;
                        this.GraphsChart.ResetChart();
                        this.GraphsChart.myGraphControl.Refresh();
                    }

                    // WM heads always plot power; other heads plot energy only when the current
                    // unit is ENERGY.
                    switch (currentSensor.Type)
                    {
                        case SensorWindow.SensorType.WM:
                            PowerLine.Label.Text = "Power(W)";
                            break;
                        default:
                            switch (currentSensor.CurrentUnit)
                            {
                                case GlobalFunctions.MeasurementUnit.ENERGY:
                                    PowerLine.Label.Text = "Energy(J)";
                                    break;
                                default:
                                    PowerLine.Label.Text = "Power(W)";

                                    break;
                            }
                            break;
                    }

                    // Leaves the constructor, and with it the retry loop, after a successful pass.
                    return;
                }

                // Failure path of one pass: the user is told, the title and value label show the
                // lost connection, and the files and link are closed before the counter is
                // reduced.
                GlobalFunctions.MessagePopUp("Connection Unsuccessful!", ref SensorBufferFile, this.Text);
                this.Text = "NOT CONNECTION (" + InterfaceAddress.ToString() + ")";
                MeasurementValueLabel.Text = "NOT CONN.";

                CloseFilesAndDisconnect(false);

                TryConnectAgain--;
            }

        }


        //==========BEGIN UDP=================== // 
        public bool UDP_CreateSocket()
        {
            // The socket is used only by the debug options; both the local bind and the remote end
            // point use MainWindow.UdpPort.
            try
            {
                // UDP replies are used only for the debug options; both the local bind and the
                // remote end point use MainWindow.UdpPort.
                UDP_Socket = new Socket(AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
                // IPAddress.Parse throws on a COM port name or any other string that is not an IP
                // address, and the catch then returns false.
                IPAddress Sys_Ip = IPAddress.Parse(DeviceInterfaceAddress);
                UDP_EndPoint = new IPEndPoint(Sys_Ip, MainWindow.UdpPort);
                // Binding to IPAddress.Any on a fixed port fails if another window or process
                // already holds that port; the catch turns that into a false return.
                UDP_Socket.Bind(new IPEndPoint(IPAddress.Any, MainWindow.UdpPort));

                // Starts the receive loop: UDP_Receive handles each datagram and calls
                // BeginReceiveFrom again for the next one.
                UDP_Socket.BeginReceiveFrom(byteData, 0, byteData.Length, SocketFlags.None, ref UDP_EndPoint, new AsyncCallback(UDP_Receive), null);
                return true;
            }
            catch (Exception ex)
            {
                // The error box is shown only when a global log file exists; in both cases the
                // method returns false.
                if (MainWindow.GlobalLogFile != null)
                    MessageBox.Show(ex.Message, "Create UDP ", MessageBoxButtons.OK, MessageBoxIcon.Hand);

                return false;
            }

        }

        /// <summary>
        /// Completion callback for an asynchronous send; it only ends the send and reports errors.
        /// </summary>
        private void UDP_Send(IAsyncResult ar)
        {
            try
            {
                UDP_Socket.EndSend(ar);
            }
            catch (Exception ex)
            {
                if (MainWindow.GlobalLogFile != null)
                    MessageBox.Show(ex.Message, "UDP Send", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Must run on the UI thread; UDP_Receive reaches it through BeginInvoke.
        /// </summary>
        private void UDP_CommnadReplyPrint()
        {
            CommandReply.Text = UDP_ReplyText;
        }


        /// <summary>
        /// Runs on a thread pool thread. Each datagram overwrites UDP_ReplyText, so only the latest
        /// reply is kept, and UDP_CommnadReplyPrint shows it on the UI thread.
        /// </summary>
        private void UDP_Receive(IAsyncResult ar)
        {
            try
            {
                // The byte count limits decoding to the bytes actually received, because the
                // buffer is 1024 bytes long.
                int numberOfBytesReceived = UDP_Socket.EndReceive(ar);

                //the amount of data actually received is passed into the method 
                // so you know how much info is in there. 
                UDP_ReplyText = Encoding.Default.GetString(byteData, 0, numberOfBytesReceived);
                // BeginInvoke queues the label update on the UI thread and returns at once, so the
                // next receive does not wait for the UI.
                BeginInvoke(new MethodInvoker(UDP_CommnadReplyPrint));

                // A new buffer is allocated for each receive, so the next datagram is written into
                // fresh memory.
                byteData = new byte[1024];

                UDP_Socket.BeginReceiveFrom(byteData, 0, byteData.Length, SocketFlags.None, ref UDP_EndPoint,
                                            new AsyncCallback(UDP_Receive), null);

            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                // ObjectDisposedException is caught on its own above and ignored, so closing the
                // socket ends the receive loop quietly.
                if (MainWindow.GlobalLogFile != null)
                    MessageBox.Show(ex.Message, "UDO : Receive" + byteData.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }



        //=========== END UDP =================//

        // Entering APPLICATION mode and reading head properties
        public bool ApplicationModeAndSensorPresentQuery()
        {
            // True only for a device in APPLICATION mode with a head attached; a NO_HEAD head or
            // any other mode gives false.
            return (DeviceMode == MainWindow.DeviceMode.APPLICATION && currentSensor.Type != SensorType.NO_HEAD);
          
        }


        /// <summary>
        /// Reports whether the active link is open: the serial port's own state, or the Telnet
        /// status when the link is Ethernet.
        /// </summary>
        public bool CheckLinkConnectionStatus()
        {
            if (TypeOfConnection == ConnectionType.RS232_USB)
            {
                return ComPortConn.IsOpen();
            }
            else
            {
                // Any exception while reading the Telnet status, for example when no Telnet link
                // was ever created, is reported as false.
                try
                {
                    return TelnetConn.ConnectionStatus();
                }
                catch
                {
                    return false;
                }
            }
        }



        /// <summary>
        /// Parses the "AW" reply into the wavelength list, the current wavelength index and
        /// currentSensor.LUT_for_WL_index, which maps each combo box position to the device's
        /// 1-based wavelength index. For example, "*DISCRETE 2 532 1064 NONE" gives index 2, items
        /// 532 and 1064, a table of 1 and 2, and 1064 shown as current. It returns false on any
        /// parse error.
        /// </summary>
        public bool ReadWavelengths()
        {
            // The table has 15 slots; a reply with more usable wavelengths than that throws, and
            // the catch returns false.
            currentSensor.LUT_for_WL_index = new int[15];
            String DISCRETE = "DISCRETE";
            String CONTINUOUS = "CONTINUOUS";

            int string_offset = 0;
            String ReplyString;
            String[] Tokens = new String[15];
            int WLSel_Index = 0;
            int FirstIndex = 1;

          

            // The handler stays detached while the items and text are rebuilt; it is attached
            // again only at the end of a successful read, so a false return leaves it detached.
            WavelengthsChoiceComboBox.SelectedIndexChanged -= ChangeWavelengthEvent;

            // read the current status
            if (!SendCommand("AW", "*", out ReplyString))
                return false;

            try
            {
                // A head without wavelength support answers N/A; the combo box is disabled and the
                // method reports success with no curve type.
                if (ReplyString.Contains("N/A"))
                {
                    currentSensor.CurveTypeWL = WL_CurveType.NONE;
                    WavelengthsChoiceComboBox.Text = "N/A";
                    WavelengthsChoiceComboBox.Enabled = false;
                    WavelengthsChoiceComboBox.SelectedIndexChanged -= ChangeWavelengthEvent;
                    return true;
                }

                // Everything up to and including '*' is dropped, and double spaces are removed so
                // that the single-space split gives one token per field.
                int i = ReplyString.IndexOf('*');
                ReplyString = ReplyString.Substring(i + 1).Trim();
                ReplyString = GlobalFunctions.RemoveDoubleSpaces(ReplyString);
                Tokens = ReplyString.Split(' ');

                // indexOffset for Continuous without wl indicator
                string_offset = 0;

                // Continuous and DISCRETE modes
                if (Tokens[string_offset].Contains(CONTINUOUS)) // Continuous calibraion points
                {
                    // CONTINUOUS replies carry the minimum and maximum wavelength in tokens 1 and
                    // 2, so the current index is token 3 and up to 6 wavelengths are allowed.
                    string_offset = 3;

                    currentSensor.WL_MIN = Convert.ToInt32(Tokens[1]);
                    currentSensor.WL_MAX = Convert.ToInt32(Tokens[2]);
                    currentSensor.CurveTypeWL = WL_CurveType.CONTINUOUS;
                    currentSensor.WL_MaxNumber = 6;
                }
                else if (Tokens[string_offset].Contains(DISCRETE)) // Discrete calibration wavelength
                {
                    // DISCRETE replies have no limits, so the current index is token 1 and up to 5
                    // wavelengths are allowed.
                    string_offset = 1;

                    currentSensor.WL_MIN = 0;
                    currentSensor.WL_MAX = 0;
                    currentSensor.CurveTypeWL = WL_CurveType.DISCRETE;
                    currentSensor.WL_MaxNumber = 5;
                }
                else // test for wavelength not exist
                    return false;


                currentSensor.WL_CurrentIndex = Convert.ToInt32(Tokens[string_offset]);

                // len is the count of wavelength tokens after the index. For example, a DISCRETE
                // reply of 8 tokens gives len 6, so a current index of 6 or more is clamped to 6
                // and written back with WI.
                int len = Tokens.Length - string_offset - 1;

                // An index past the reported list is clamped to the last position, and the device
                // is told with WI so that both sides agree.
                if ((currentSensor.WL_CurrentIndex - FirstIndex) >= (len - 1))
                {
                    int val = len - 1 + FirstIndex;
                    SendCommand("WI " + val.ToString(), "*", true);
                    currentSensor.WL_CurrentIndex = val;
                }

                
                // Zero-based position of the current wavelength among the wavelength tokens.
                WLSel_Index = currentSensor.WL_CurrentIndex - FirstIndex;
                // From here string_offset points at the first wavelength token.
                string_offset++;// Set string offset


                ///// update lut for wl indexes for discrete mode
                WavelengthsChoiceComboBox.Items.Clear();
                int LastIndex = 0;

                currentSensor.ListWLs = new List<string>();

                // Each wavelength token is added to ListWLs, but only tokens without NONE become
                // combo box items and table entries.
                for (int i2 = string_offset; i2 < Tokens.Length; i2++)
                {
                    String CurrentStr = Tokens[i2];

                    //if not convertable, is wrong, fix
                    try
                    {
                        if (currentSensor.CurveTypeWL == WL_CurveType.CONTINUOUS)
                        {
                            // In CONTINUOUS mode a number outside WL_MIN..WL_MAX is kept but
                            // marked with a leading "_"; a token that is not a number throws and
                            // is kept as it is.
                            int CurrWL = Convert.ToInt32(CurrentStr);

                            // fixing incorect wavelength readings
                            if (CurrWL > currentSensor.WL_MAX || CurrWL < currentSensor.WL_MIN)
                                CurrentStr = "_" + Tokens[i2];
                        }
                        else
                        {
                            CurrentStr = Tokens[i2];
                        }
                    }
                    catch
                    {
                        CurrentStr = Tokens[i2];
                    }
                    //add this new WLs to the list
                    currentSensor.ListWLs.Add(CurrentStr);

                    if (!CurrentStr.Contains("NONE"))
                    {
                        // Stores the 1-based device index of this token: for tokens 532 and 1064
                        // after a NONE, the entries are 2 and 3.
                        currentSensor.LUT_for_WL_index[LastIndex++] = (i2 - string_offset + FirstIndex);
                        WavelengthsChoiceComboBox.Items.Add(CurrentStr);
                    }
                }
                currentSensor.WL_LastIndex = LastIndex;


                //+=========
                if (currentSensor.CurveTypeWL == WL_CurveType.CONTINUOUS)
                {
                    // CONTINUOUS heads get edit entries after the wavelengths: Add while fewer
                    // than WL_MaxNumber are defined, Modify when at least one is, Remove when more
                    // than one is.
                    string Menu1 = "Add...";
                    string Menu2 = "Modify...";
                    string Menu3 = "Remove...";

                    if (currentSensor.WL_LastIndex < currentSensor.WL_MaxNumber)
                    {
                        WavelengthsChoiceComboBox.Items.Add(Menu1);
                        LastIndex++;
                    }
                    if (currentSensor.WL_LastIndex > 0)
                    {
                        WavelengthsChoiceComboBox.Items.Add(Menu2);
                        LastIndex++;
                    }

                    if (currentSensor.WL_LastIndex > 1)
                    {
                        WavelengthsChoiceComboBox.Items.Add(Menu3);
                        LastIndex++;
                    }
                }

                WavelengthBox.Visible = !(WavelengthsChoiceComboBox.Items.Count == 0);
                // LastIndex counts every item this method added, so a count that differs from the
                // combo box's item count is reported as a failed read.
                if (WavelengthsChoiceComboBox.Items.Count != LastIndex)
                    return false;

                // The shown text is taken from the raw token at the current index, so a wavelength
                // marked with "_" appears without the mark.
                WavelengthsChoiceComboBox.Text = (WavelengthsChoiceComboBox.Items.Count == 0 ? " " : Tokens[string_offset + WLSel_Index]);
            }
            catch
            {
                return false;
            }

            WavelengthsChoiceComboBox.SelectedIndexChanged += ChangeWavelengthEvent;
            return true;
        }



        /// <summary>
        /// Sends "HC S" to save the current state; a failure is always reported, while success is
        /// reported only when SavedMessageEn is true.
        /// </summary>
        public bool SaveCurrentState(bool SavedMessageEn)
        {
            if (!SendCommand("HC S", "*"))
            {
                GlobalFunctions.MessagePopUp("Not Saved", ref SensorBufferFile, this.Text);
                return false;
            }


            if (SavedMessageEn)
                GlobalFunctions.MessagePopUp("Saved", ref SensorBufferFile, this.Text);


            return true;
        }





        /// <summary>
        /// Parses the "AR" reply: the first number is the selected range, the remaining tokens fill
        /// RangeChoice, and WFM heads also get MaxValueCurrentScale from the selected range.
        /// </summary>
        private bool ReadRanges()
        {
            String ReplyString;
            String[] Tokens = new String[10];
            int NumberOfIndexes = 0;
            int SkipFirsttWords = 0;

            // Cleared first, so that a failed command leaves auto range off.
            currentSensor.AUTO_RangeEn = false;

            // read lut table
            RangeChoice.SelectedIndexChanged -= ChangeRangeEvent;

            // The change handler stays detached when this method returns false.
            if (!SendCommand("AR", "*", out ReplyString))
                return false;

            try
            {
                currentSensor.AUTO_RangeEn = ReplyString.Contains("AUTO");

                int i = ReplyString.IndexOf('*');
                ReplyString = ReplyString.Substring(i + 1);
                ReplyString = ReplyString.Trim();
                // Despite its name this is the first space; with no space after '*' the combo box
                // is left as it was and the selected index stays 0.
                int index_of_last_space = ReplyString.IndexOf(' ');
                if (index_of_last_space > 0)
                {
                    // When the reply contains AUTO the selected index is raised by one, because
                    // the token list then has one more entry before the range values.
                    SkipFirsttWords = (currentSensor.AUTO_RangeEn ? -1 : 0); //auto range mode, skip 'auto' word
                    NumberOfIndexes = -SkipFirsttWords + Convert.ToInt32(ReplyString.Substring(0, index_of_last_space).Trim());
                    ReplyString = ReplyString.Substring(index_of_last_space + 1);
                    ReplyString = GlobalFunctions.RemoveDoubleSpaces(ReplyString);
                    Tokens = ReplyString.Split(' ');

                    RangeChoice.Items.Clear();
                    // update the ranges combo box
                    RangeChoice.Items.AddRange(Tokens);
                    RangeChoice.SelectedIndex = NumberOfIndexes;

                }

                // 200000 is the scale for every head except in WFM mode, where the selected range
                // replaces it.
                currentSensor.MaxValueCurrentScale = 200000; // default max value

                // update current max range
                switch (currentSensor.ExtraMode)
                {
                    case GlobalFunctions.SpecialMode.WFM_Mode:
                        try
                        {
                            string CurrentRange = Tokens[NumberOfIndexes];
                            double Mant;
                            double Exp;
                            GlobalFunctions.FromEngineeringFormatToVal(CurrentRange, out Mant, out Exp);
                            // The range token is read as mantissa and exponent; for example a
                            // mantissa of 2 with an exponent of 3 gives a scale of 2000. A token
                            // that cannot be read leaves the default.
                            currentSensor.MaxValueCurrentScale = Mant * Math.Pow(10, Exp);

                        }
                        catch
                        {
                        }

                        break;
                }
            }
            catch
            {
                // Any parse error, such as a first word that is not a number, returns false before
                // the handler is attached again.
                return false;
            }
            RangeChoice.SelectedIndexChanged += ChangeRangeEvent;
            return true;
        }

        /// <summary>
        /// Sends "II" and returns the second space-separated field after the first two characters,
        /// or an empty string when the command fails or the reply is too short.
        /// </summary>
        public String ReadUserDeviceSerialN()
        {
            String ResponseString;

            String SerialNumberString = "";
            //if serial number is given use it! 

            if (SendCommand("II", "*", out ResponseString))
            {
                try
                {
                    // Splitting on single spaces leaves empty entries where spaces repeat; the
                    // loop below removes them one at a time until none are left.
                    List<string> TmpTokens = (ResponseString.Substring(2).Split(' ')).ToList();
                    while (TmpTokens.Remove(""));
                    SerialNumberString = TmpTokens[1];
                }
                catch
                {
                }
            }
            return SerialNumberString;
        }

        /// <summary>
        /// Returns the device name from "DN" without its first character and carriage returns, or
        /// an empty string for a failed command, an undefined name or an error reply.
        /// </summary>
        public String ReadUserDeviceName()
        {
            String ResponseString;

            if (SendCommand("DN", "", out ResponseString) == false)
                return "";

            if (ResponseString.Contains("NOT DEFINED") || ResponseString.Contains("?UC"))
                return "";
            ResponseString = ResponseString.Replace("\r", "");
            if (ResponseString.Substring(1) == "")
                return "";

            return ResponseString.Substring(1);
        }

        /// <summary>
        /// The title bar shows AboutText with its line breaks removed; AboutText itself keeps them.
        /// </summary>
        void SetCaptionString()
        {
            string TmpStr = AboutText;
            TmpStr = TmpStr.Replace("\n", "");
            TmpStr = TmpStr.Replace("\r", "");

            this.Text = TmpStr;
        }

        /// <summary>
        /// Reads the serial number, name and "HI" head reply, sets the window caption and
        /// currentSensor's type, name, serial number and energy capability, and then checks the
        /// power or energy mode. It returns true early for a NO_HEAD head or a BOOT-mode device,
        /// and false on any exception.
        /// </summary>
        public bool ReadHeadInformation()
        {
            String ResponseString, SerialNumberString;
            String IdString = "";
            String NameString = "";
            String SerialNumber = "0";
            String Capabilities = "0";


            /* HI
                HI
                *HI TH 297327 13TH(CF) 145
                *HI SI 372952 OP1S 13
                *HI PY 356892 STP3A 0
                *HI XX 777777 NONE-XX AA12345   /
            */
            try
            {
                //if serial number is given use it! 
                SerialNumberString = ReadUserDeviceSerialN();
                try
                {
                    // A serial number that is not numeric, including an empty one, is stored as 0.
                    DeviceSN = Convert.ToInt64(SerialNumberString);
                }
                catch
                {
                    DeviceSN = 0;
                }

                // DeviceVersion must already be set at this point, because it is printed with two
                // decimals in the caption.
                AboutText = ReadUserDeviceName() + " (S/N:" + SerialNumberString +
                                    ") (F/W:" + DeviceVersion.ToString("0.00") + ") " +
                                    "\n\rAddress: " + DeviceInterfaceAddress;


                SetCaptionString();

                // The reply's result is not checked; a missing or short reply is caught by the
                // inner catch, which keeps the defaults (empty type code, serial "0", capabilities
                // "0").
                SendCommand("HI", "*", out ResponseString);
                try
                {
                    // After the first two characters, the fields are the type code, serial number,
                    // name and capabilities in hexadecimal.
                    List<string> TmpTokens = (ResponseString.Substring(2).Split(' ')).ToList();
                    while (TmpTokens.Remove(""));
                    IdString = TmpTokens[0];
                    SerialNumber = TmpTokens[1];
                    NameString = TmpTokens[2];
                    Capabilities = TmpTokens[3];
                }
                catch
                {
                }

                // prepare names
                currentSensor.Name = NameString;
                // A serial field that is not numeric throws here, and the outer catch returns
                // false.
                currentSensor.SerialNumber = Convert.ToInt64(SerialNumber);
                String TmpHeadSN = " \n\rSensor: " + currentSensor.Name + " (S/N: " + currentSensor.SerialNumber.ToString() + ")";

                // An unknown or empty type code is treated as TH.
                switch (IdString)
                {
                    case "TH":
                        currentSensor.Type = SensorType.TH;
                        break;
                    case "SI":
                        currentSensor.Type = SensorType.PD;
                        break;
                    case "PY":
                        currentSensor.Type = SensorType.PY;
                        break;
                    case "XX":
                        currentSensor.Type = SensorType.NO_HEAD;
                        break;

                    default:
                        currentSensor.Type = SensorType.TH;
                        break;
                }

                if (currentSensor.Type == SensorType.TH)
                {
                    // On WFA and WFM devices a TH head is recorded as WM, which the rest of the
                    // window treats as a flow head.
                    if (DeviceClass == MainWindow.DeviceClass.WFA ||
                        DeviceClass == MainWindow.DeviceClass.WFM)
                        currentSensor.Type = SensorType.WM;
                }

                // display sensor information
                if (currentSensor.Type == SensorType.NO_HEAD)
                {
                    // With no head attached, the range, wavelength, save, statistics and setup
                    // controls are hidden and the method returns before the capability and mode
                    // checks.
                    RangeBox.Visible = false;
                    WavelengthBox.Visible = false;
                    SaveStartUpButton.Visible = false;

                    MeasurementValueLabel.Text = "NO HEAD";
                    AboutText += " \n\rNO HEAD";

                    SetCaptionString();

                    StatisticGroupBox.Visible = false;
                    SetupGroupBox.Visible = false;
                    return true;
                }
                else
                {
                    AboutText += TmpHeadSN;
                    SetCaptionString();
                }

                // test energy capability
                byte[] CapabilitiesBytes = BitConverter.GetBytes(Convert.ToUInt64(Capabilities, 16));
                // The capabilities field is read as hexadecimal, and only its low three bytes are
                // combined; on a little-endian machine this keeps the lowest 24 bits.
                int CapabilitiesVal = CapabilitiesBytes[0] + (CapabilitiesBytes[1] << 8) + (CapabilitiesBytes[2] << 16);
                // Mask with the single bit whose position is given by EE_HAS_ENERGY.
                int EnergyBit = 1 << (int)EE_CAPABILITIES_FILEDS.EE_HAS_ENERGY;
                if ((CapabilitiesVal & EnergyBit) == EnergyBit)
                {
                    SetMeasurementValueButton.Visible = true;
                    SetMeasurementValueButton.Enabled = true;
                    currentSensor.EnergyEnable = true;
                }
                else
                {
                    currentSensor.EnergyEnable = false;
                    SetMeasurementValueButton.Visible = false;
                }

                // A BOOT-mode device is not asked for its measurement mode.
                if (DeviceMode == MainWindow.DeviceMode.BOOT)
                    return true;


                return CheckEnergyPowerState();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sets power or energy display from the head's reported mode; heads without energy support
        /// are always set to power.
        /// </summary>
        public bool CheckEnergyPowerState()
        {
            String temp;
            int response;

            if (currentSensor.EnergyEnable == true)
            {
                // A failed "MM" returns false, except on WM heads, which go on to parse whatever
                // reply was received.
                if (SendCommand("MM", "*",out temp, out response, false, false) == false && currentSensor.Type != SensorType.WM)
                    return false;

                // The first character of the reply is skipped; a reply that is not a number throws
                // out of this method, and ReadHeadInformation's catch turns that into false.
                UInt32 mode = Convert.ToUInt32(temp.Substring(1));

                // Mode 2 means power and 3 means energy.
                switch (mode)
                {
                    case 2:
                        SetPower();
                        break;
                    case 3:
                        SetEnergy();
                        break;
                    default:
                        // Any other mode is forced to power with "MM 2", and energy is switched
                        // off for this session.
                        SendCommand("MM 2", "*", out temp, out response, false, false);
                        SetPower();
                        currentSensor.EnergyEnable = false;
                        SetMeasurementValueButton.Visible = false;
                        break;
                }
            }
            else
            {
                // A NO_HEAD head keeps its controls as they are; any other head without energy
                // support is set to power.
                if (currentSensor.Type != SensorType.NO_HEAD)
                {
                    currentSensor.EnergyEnable = false;
                    SetMeasurementValueButton.Visible = false;

                    SetPower();
                }
            }

            return true;
        }


        /// <summary>
        /// Reads the "DQ" reply; a head whose reply lacks "OUT IN" has no diffuser and the method
        /// returns true with the group hidden.
        /// </summary>
        private bool ReadDiffuser()
        {
            String ReplyString;

            SendCommand("DQ", "", out ReplyString);
            // The handler is attached again only when a diffuser is found and parsed.
            ChoiceFilterComboBox.SelectedIndexChanged -= ChoiseFilterSt_SelectedIndexChanged;
            currentSensor.DiffuserEN = false;
            FilterGroupBox.Visible = false;

            // make sure that diffuser is supported
            if (ReplyString.Contains("OUT IN") == true)
            {
                try
                {
                    int i = ReplyString.IndexOf('*');
                    ReplyString = ReplyString.Substring(i + 1);
                    ReplyString = ReplyString.Trim();
                    int index_of_last_space = ReplyString.IndexOf(' ');
                    // The first number is the selected position, 1-based: "*2 OUT IN" gives the
                    // items OUT and IN with IN selected.
                    int NumberOfIndexes = Convert.ToInt32(ReplyString.Substring(0, index_of_last_space).Trim());
                    ReplyString = ReplyString.Substring(index_of_last_space + 1);
                    ReplyString = GlobalFunctions.RemoveDoubleSpaces(ReplyString);
                    String[] Tokens = ReplyString.Split(' ');

                    ChoiceFilterComboBox.Items.Clear();
                    // Only the first two tokens become items, so the combo box always has exactly
                    // two entries.
                    ChoiceFilterComboBox.Items.Add(Tokens[0]);
                    ChoiceFilterComboBox.Items.Add(Tokens[1]);

                    ChoiceFilterComboBox.SelectedIndex = NumberOfIndexes - 1;
                    FilterGroupBox.Text = "Diffuser";
                    FilterGroupBox.Visible = true;
                    currentSensor.DiffuserEN = true;
                    ChoiceFilterComboBox.SelectedIndexChanged += ChoiseFilterSt_SelectedIndexChanged;
                    return true;
                }
                catch
                {
                    // A reply with "OUT IN" that cannot be parsed returns false, leaving the group
                    // hidden and the handler detached.
                    return false;
                }
            }
            else
                return true;
        }

        /// <summary>
        /// Reads the two pyro coefficients from "KK", K first and C second; both are parsed with
        /// the current culture's number format.
        /// </summary>
        private bool ReadPyro_Coef()
        {
            String ReplyString;
            String[] Tokens = new String[2];

            if (SendCommand("KK", "", out ReplyString))
            {
                int i = ReplyString.IndexOf('*');
                ReplyString = ReplyString.Substring(i + 1).Trim();
                ReplyString = GlobalFunctions.RemoveDoubleSpaces(ReplyString);
                Tokens = ReplyString.Split(' ');
                try
                {
                    currentSensor.K_PYRO = Convert.ToDouble(Tokens[0]);
                    currentSensor.C_PYRO = Convert.ToDouble(Tokens[1]);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            else
                return false;

        }


        /// <summary>
        /// Reads the "FQ" reply at fixed character positions: position 2 holds the selected filter,
        /// 1 or 2, and two three-character names start at positions 4 and 8. A reply that does not
        /// start with "* " means no filter and returns true.
        /// </summary>
        private bool ReadFilter()
        {
            // The handler is attached again only after a complete filter reply has been shown.
            ChoiceFilterComboBox.SelectedIndexChanged -= ChoiseFilterSt_SelectedIndexChanged;
            FilterGroupBox.Visible = false;
            currentSensor.FilterEN = false;
 	        String ReplyString;
            SendCommand("FQ", "", out ReplyString);

            /* fq
            * 2 2 Abs200 Abs400
            */

            if (ReplyString.StartsWith("* "))
            {

                int SelectFilter = 1;
                string SelctedFilterString = "";
                string UnSelctedFilterString = "";  
                // Any character other than 1 or 2 at position 2 returns false.
                if(ReplyString.Length > 2 && ReplyString.Substring(2,1)=="1")
                    SelectFilter = 1;
                else if (ReplyString.Length > 2 && ReplyString.Substring(2, 1)=="2")
                    SelectFilter = 2;
                else
                    return false;
                try
                {
                     // With a reply such as "* 1 ABC DEF", this gives ABC and the next read gives
                     // DEF.
                     SelctedFilterString = ReplyString.Substring(4, 3);
                }
                catch
                {
                    return false;
                }
                try
                {
                    UnSelctedFilterString= ReplyString.Substring(8, 3);
                }
                catch
                {
                    // A reply too short for the second name is accepted as true, but the filter
                    // group stays hidden and FilterEN stays false.
                    return true;
                }
                ChoiceFilterComboBox.Items.Clear();
                ChoiceFilterComboBox.Items.Add(SelctedFilterString);
                ChoiceFilterComboBox.Items.Add(UnSelctedFilterString);
                // The first name is item 0 and the second is item 1; SelectFilter picks between
                // them.
                ChoiceFilterComboBox.SelectedIndex = SelectFilter-1;
                FilterGroupBox.Visible = true;
                currentSensor.FilterEN = true;
                ChoiceFilterComboBox.SelectedIndexChanged += ChoiseFilterSt_SelectedIndexChanged;
                return true;
            }

            return true;


        }


        /// <summary>
        /// Reads the head's settings in a fixed order and stops at the first failure with a
        /// message: ranges, then wavelengths, then for PY heads pulse widths, diffuser and pyro
        /// coefficients, and for other heads the filter.
        /// </summary>
        private bool GetSensorProperties()
        {
            bool RetVal;

            // A range failure stops the reads here, so wavelengths and the rest are not read.
            if (!ReadRanges())
            {
                GlobalFunctions.MessagePopUp("Read Ranges Error!", ref SensorBufferFile, this.Text);
                RangeChoice.Text = "NONE";
                return false;
            }

            RetVal = ReadWavelengths();

            if (!RetVal)
            {
                WavelengthsChoiceComboBox.Text = "NONE";
                GlobalFunctions.MessagePopUp("Read Wavelength Error!", ref SensorBufferFile, this.Text);
                return false;
            }

            if (currentSensor.Type == SensorType.PY)
            {
                if (!ReadPulseWidth())
                {
                    GlobalFunctions.MessagePopUp("Read Pulse Widths Error!", ref SensorBufferFile, this.Text);
                    return false;
                }

                if (!ReadDiffuser())
                {
                    GlobalFunctions.MessagePopUp("Read Diffuser Error!", ref SensorBufferFile, this.Text);
                    return false;
                }

                // The coefficient read's result is ignored, so a PY head without coefficients
                // still passes.
                ReadPyro_Coef();
            }
            else
            {
                if (!ReadFilter())
                {
                    GlobalFunctions.MessagePopUp("Read Filter Status Error!", ref SensorBufferFile, this.Text);
                    return false;
                }
            }


            // WM heads also read their flow warning limits into WFAlimits.
            if (currentSensor.Type == SensorType.WM)
            {
                WarningsFlowLimitsReading(out WFAlimits);
            }

            return true;
        }
    }
    #endregion
}
