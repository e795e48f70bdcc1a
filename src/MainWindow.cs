/*
 * Finds meters and opens a window for each one the user connects to. At start it makes sure the
 * data folder exists and opens the shared log. It reads the startup ini file, builds the
 * serial-port helper with the stored baud rate, and lists each interface's IPv4 address. Search
 * fills the device list from the serial ports, then from replies to a UDP broadcast on the chosen
 * interface. Connect or a double-click opens a SensorWindow on the first word of the selected
 * entry. Closing a sensor window that asks for a restart reopens it, and closing this window ends
 * the shared log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace SelsaRa
{
    /// <summary>
    /// The program's start: finds meters on the serial ports and on the chosen network interface
    /// and opens a sensor window for each meter the user connects to.
    /// </summary>
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Shared by every window. It is opened only while null, and AutoFlush sends each write
        /// straight to the file. MainWindow_FormClosed closes it and sets it back to null.
        /// </summary>
        public static StreamWriter GlobalLogFile;

        public enum DeviceMode { APPLICATION, BOOT, NOT_SUPPORTED };
        public enum DeviceClass { EA1, UAE, JUNO, WFA, WFM };

        /// <summary>
        /// NIC_INDEX is 1-based into NetInterfacesComboBox; 0 means no interface.
        /// </summary>
        public struct MainStartupParmsFromIniFile
        {
            public int NIC_INDEX;
            public int BAUDRATE;
        }

        public MainStartupParmsFromIniFile MainStartup;
        public ComPortClassFunctions ComPortClass;

        private const int TelnetPort = 23;
        /// <summary>
        /// Internal, so other classes can use the same port. The search broadcasts its request to
        /// this port on the interface's broadcast address.
        /// </summary>
        internal const int UdpPort = 11000;
        /// <summary>
        /// The whole time the search listens for replies after its single broadcast. It is not a
        /// per-reply timeout.
        /// </summary>
        private const int SearchReplyWaitMs = 1000;

        private List<GlobalFunctions.NetInterfacesPresents> NetInterfaces = new List<GlobalFunctions.NetInterfacesPresents>();
        /// <summary>
        /// Pre-incremented for each window, so the first window gets 1. Numbers are never reused,
        /// and a failed connection still uses one up.
        /// </summary>
        private int SensorWindowCounter;

        /// <summary>
        /// The same folder SensorWindow keeps its log and CSV files in.
        /// </summary>
        public static string DataFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "DalviTor"); }
        }

        private static string IniFileName
        {
            get { return Path.Combine(DataFolder, "MainStartup.ini"); }
        }

        public MainWindow()
        {
            InitializeComponent();
            GlobalFunctions.DebugModeEn = GlobalFunctions.DebugGroupBoxEn();
            // Creating a folder that already exists does nothing. The folder must exist before the
            // log and ini files are opened in it.
            Directory.CreateDirectory(DataFolder);
            if (GlobalLogFile == null)
            {
                // Opened with append set to true, so each run adds to the same log.
                GlobalLogFile = new StreamWriter(Path.Combine(DataFolder, "DalviTor.log"), true, Encoding.Default);
                GlobalLogFile.AutoFlush = true;
            }
            GlobalLogFile.Write(GlobalFunctions.DateTimeString() + "Start");

            // Must run before the next two lines: the serial helper takes BAUDRATE, and
            // FillNetInterfaces selects the combo entry from NIC_INDEX.
            ReadMainStartupParmsIniFile(out MainStartup);
            ComPortClass = new ComPortClassFunctions(MainStartup.BAUDRATE);
            FillNetInterfaces();
            AddFakeEntry();
        }

        /// <summary>
        /// The mode a VE reply names: "*EA1.20" is an application, "*ED1.20" a boot loader.
        /// </summary>
        public static DeviceMode CheckIfSupportDevice(string ANS)
        {
            int i = ANS.IndexOf('*');
            // Takes the two characters after the first '*' and ignores any text before it. A reply
            // with no '*', or with fewer than two characters after it, gives "" and so
            // NOT_SUPPORTED.
            string dvClass = (i >= 0 && ANS.Length >= i + 3) ? ANS.Substring(i + 1, 2) : "";
            switch (dvClass)
            {
                case "EA":
                case "UE":
                case "JN":
                case "FM":
                case "WM":
                    return DeviceMode.APPLICATION;
                case "ED":
                case "DE":
                case "DJ":
                case "FD":
                case "WD":
                    return DeviceMode.BOOT;
                default:
                    return DeviceMode.NOT_SUPPORTED;
            }
        }

        public void ReadMainStartupParmsIniFile(out MainStartupParmsFromIniFile param)
        {
            // Defaults are set first. A missing file, a missing key or an unparsable value then
            // keeps them, and the out parameter is assigned on every path.
            param.NIC_INDEX = 1;
            param.BAUDRATE = GlobalFunctions.DefaultBaudRate;
            if (!File.Exists(IniFileName))
                return;
            foreach (string line in File.ReadAllLines(IniFileName))
            {
                // A line with no '=' or with more than one '=' does not split into two parts and
                // is skipped. Keys are matched after trimming, and the match is case-sensitive.
                // Unknown keys are ignored. When a key appears twice, the later line wins.
                string[] pair = line.Split('=');
                int value;
                if (pair.Length != 2 || !int.TryParse(pair[1].Trim(), out value))
                    continue;
                switch (pair[0].Trim())
                {
                    case "NIC_INDEX":
                        param.NIC_INDEX = value;
                        break;
                    case "BAUDRATE":
                        param.BAUDRATE = value;
                        break;
                }
            }
        }

        public void WriteMainStartupParmsIniFile(MainStartupParmsFromIniFile param)
        {
            // Rewrites the whole file with exactly the two lines that ReadMainStartupParmsIniFile
            // reads back.
            File.WriteAllLines(IniFileName, new string[] { "NIC_INDEX=" + param.NIC_INDEX, "BAUDRATE=" + param.BAUDRATE });
        }

        /// <summary>
        /// Lists every interface with an IPv4 address; its broadcast address is kept in End.
        /// </summary>
        private void FillNetInterfaces()
        {
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation ua in ni.GetIPProperties().UnicastAddresses)
                {
                    // Only IPv4 addresses count. The break below keeps just the first one per
                    // interface.
                    if (ua.Address.AddressFamily != AddressFamily.InterNetwork)
                        continue;
                    GlobalFunctions.NetInterfacesPresents nic = new GlobalFunctions.NetInterfacesPresents();
                    nic.IP = ua.Address;
                    nic.MaskIP = ua.IPv4Mask;
                    // With no mask, or an all-zero mask, End stays null, and the search returns
                    // nothing for that interface.
                    if (nic.MaskIP != null && !nic.MaskIP.Equals(IPAddress.Any))
                    {
                        byte[] ip = nic.IP.GetAddressBytes();
                        byte[] mask = nic.MaskIP.GetAddressBytes();
                        for (int b = 0; b < ip.Length; b++)
                            ip[b] |= (byte)~mask[b];
                        nic.End = new IPAddress(ip);
                    }
                    // The list and the combo box grow together, so a combo index is also an index
                    // into NetInterfaces. SearchDevicesOnNetwork relies on this.
                    NetInterfaces.Add(nic);
                    NetInterfacesComboBox.Items.Add(ni.Name + " (" + ua.Address + ")");
                    break;
                }
            }
            // A NIC_INDEX of 0 or beyond the list leaves nothing selected.
            if (MainStartup.NIC_INDEX > 0 && MainStartup.NIC_INDEX <= NetInterfacesComboBox.Items.Count)
                NetInterfacesComboBox.SelectedIndex = MainStartup.NIC_INDEX - 1;
        }

        private void AddFakeEntry()
        {
            // In debug mode the list gets a "fake" entry, and connecting to it passes "fake" as
            // the address.
            if (GlobalFunctions.DebugModeEn)
                DevicesListBox.Items.Add("fake");
        }

        /// <summary>
        /// Sends one VE request to the selected interface's broadcast address and lists, by
        /// address, every meter whose reply names a supported device.
        /// </summary>
        private List<string> SearchDevicesOnNetwork()
        {
            List<string> found = new List<string>();
            int index = NetInterfacesComboBox.SelectedIndex;
            // With no interface selected, or no broadcast address, the search returns an empty
            // list and sends nothing.
            if (index < 0 || NetInterfaces[index].End == null)
                return found;
            try
            {
                // Binding to the interface's own address sends the broadcast out through that
                // interface. Port 0 lets the system pick any free local port.
                using (UdpClient udp = new UdpClient(new IPEndPoint(NetInterfaces[index].IP, 0)))
                {
                    udp.EnableBroadcast = true;
                    byte[] request = Encoding.ASCII.GetBytes(SensorWindow.RequestCommandStartString + "0000$VE\r\n");
                    udp.Send(request, request.Length, new IPEndPoint(NetInterfaces[index].End, UdpPort));
                    DateTime end = DateTime.Now.AddMilliseconds(SearchReplyWaitMs);
                    while (DateTime.Now < end)
                    {
                        // Poll takes microseconds, so the time left is converted. For example, 400
                        // ms left waits 400000 µs. At least 1 µs is used, so the wait is never
                        // zero.
                        int waitUs = (int)Math.Max(1, (end - DateTime.Now).TotalMilliseconds * 1000);
                        if (!udp.Client.Poll(waitUs, SelectMode.SelectRead))
                            break;
                        IPEndPoint from = null;
                        string reply = Encoding.ASCII.GetString(udp.Receive(ref from)).Trim();
                        string entry = from.Address + " " + reply;
                        // Keeps only replies that CheckIfSupportDevice accepts. A repeat of the
                        // same address and reply is listed once.
                        if (CheckIfSupportDevice(reply) != DeviceMode.NOT_SUPPORTED && !found.Contains(entry))
                            found.Add(entry);
                    }
                }
            }
            catch (SocketException ex)
            {
                // Only socket errors are caught here, and they are logged. Entries found before
                // the error are still returned.
                GlobalLogFile.Write(GlobalFunctions.DateTimeString() + "Search error: " + ex.Message);
            }
            return found;
        }

        private void SearchButton_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            // Clearing also removes the fake entry, so AddFakeEntry below adds it again. Serial
            // devices are listed before network devices.
            DevicesListBox.Items.Clear();
            foreach (string device in ComPortClass.SearchDevicesInComPortsProcedure())
                DevicesListBox.Items.Add(device);
            foreach (string device in SearchDevicesOnNetwork())
                DevicesListBox.Items.Add(device);
            AddFakeEntry();
            Cursor.Current = Cursors.Default;
        }

        private void AddIPButton_Click(object sender, EventArgs e)
        {
            AddNewIPaddress dialog = new AddNewIPaddress();
            dialog.ShowDialog(this);
            // The text from the dialog becomes an entry. On connect, its first word is taken as
            // the address.
            if (dialog.AddIP)
                DevicesListBox.Items.Add(dialog.NewIP);
        }

        private void ConnectButton_Click(object sender, EventArgs e)
        {
            if (DevicesListBox.SelectedItem != null)
                OpenSensorWindow(DevicesListBox.SelectedItem.ToString().Split(' ')[0]);
        }

        /// <summary>
        /// Opens and shows a sensor window; returns null when it could not connect.
        /// </summary>
        public SensorWindow OpenSensorWindow(string address)
        {
            bool res;
            // res is false when the window could not connect. That window is disposed and never
            // shown.
            SensorWindow sensor = new SensorWindow(address, TelnetPort, ++SensorWindowCounter, MainStartup.BAUDRATE, out res);
            if (!res)
            {
                sensor.Dispose();
                return null;
            }
            // Only windows that connected are watched, so only they can ask for a restart.
            sensor.FormClosed += new FormClosedEventHandler(SensorWindow_FormClosed);
            sensor.Show();
            return sensor;
        }

        /// <summary>
        /// A firmware upgrade ends by closing its sensor window with NeedRestartSensorWindows set;
        /// a new window then opens on the same address.
        /// </summary>
        private void SensorWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            SensorWindow sensor = (SensorWindow)sender;
            if (sensor.NeedRestartSensorWindows)
                OpenSensorWindow(sensor.DeviceInterfaceAddress);
        }

        private void StartupConfigMenuItem_Click(object sender, EventArgs e)
        {
            // Copies the combo's interface names into the array passed to the configuration
            // dialog.
            string[] names = new string[NetInterfacesComboBox.Items.Count];
            NetInterfacesComboBox.Items.CopyTo(names, 0);
            new MainStartupConfig(names, this).ShowDialog(this);
        }

        private void AboutMenuItem_Click(object sender, EventArgs e)
        {
            new AboutMainWindow(this).ShowDialog(this);
        }

        private void UserManualMenuItem_Click(object sender, EventArgs e)
        {
            OpenHelpFile();
        }

        /// <summary>
        /// Opens the user manual that ships beside the program with the system's viewer.
        /// </summary>
        public static void OpenHelpFile()
        {
            string manual = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "README.md");
            try
            {
                // Opens the file with whatever program the system associates with it. Any failure
                // is shown with the full path.
                Process.Start(manual);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Cannot open the user manual " + manual + "\n" + ex.Message, "User manual", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void MainWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (GlobalLogFile != null)
            {
                // The log is set to null after closing, so the next MainWindow opens it again.
                GlobalLogFile.Write(GlobalFunctions.DateTimeString() + "Exit");
                GlobalLogFile.Close();
                GlobalLogFile = null;
            }
        }
    }
}
