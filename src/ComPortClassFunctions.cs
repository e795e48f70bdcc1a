using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SelsaRa
{
    /// <summary>
    /// Wraps one SerialPort shared by all operations. Settings are overwritten before each open, so
    /// only one port is in use at a time.
    /// </summary>
    public class ComPortClassFunctions
    {
        public int baud_rate = GlobalFunctions.DefaultBaudRate;

        /// <summary>
        /// Created on COM1 but never opened here; PortName and baud are replaced before every Open.
        /// </summary>
        private System.IO.Ports.SerialPort ComPortForConfig = new System.IO.Ports.SerialPort("COM1", 115200, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);

        public ComPortClassFunctions(int BD)
        {
            this.baud_rate = BD;
        }

        public static string[] PresentComPortNames()
        {
            return System.IO.Ports.SerialPort.GetPortNames();
        }

        public bool IsOpen()
        {
            return this.ComPortForConfig.IsOpen;
        }

        public bool ComPortEnable(string name, bool EnableOpen)
        {
            return this.ComPortEnable(name, EnableOpen, true);
        }

        /// <summary>
        /// Any open port is closed first, so calling with a new name switches ports. Every
        /// exception, not only a busy port, reports "port busy" and returns false. The box appears
        /// only when EnableErrorMessage is set.
        /// </summary>
        public bool ComPortEnable(string name, bool EnableOpen, bool EnableErrorMessage)
        {
            try
            {
                if (this.IsOpen())
                {
                    this.ComPortForConfig.Close();
                }
                if (EnableOpen == true)
                {
                    this.ComPortForConfig.PortName = name;
                    this.ComPortForConfig.BaudRate = this.baud_rate;
                    this.ComPortForConfig.DataBits = 8;
                    this.ComPortForConfig.Parity = System.IO.Ports.Parity.None;
                    this.ComPortForConfig.StopBits = System.IO.Ports.StopBits.One;
                    this.ComPortForConfig.ReadTimeout = 3000;
                    this.ComPortForConfig.NewLine = "\r";
                    Cursor.Current = Cursors.WaitCursor;
                    this.ComPortForConfig.Open();
                    // Drops bytes left from before the open, so the first reply read belongs to
                    // the first command.
                    this.ComPortForConfig.DiscardInBuffer();
                    this.ComPortForConfig.DiscardOutBuffer();
                }
                else
                {
                    this.ComPortForConfig.Close();
                }
            }
            catch
            {
                var message = name + " port busy!";
                if (EnableErrorMessage == true)
                {
                    MessageBox.Show(message, name, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                if (MainWindow.GlobalLogFile != null)
                {
                    MainWindow.GlobalLogFile.WriteLine(GlobalFunctions.DateTimeString() + " " + message);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Probes every listed port in turn. Ports that fail or don't answer add nothing, so the
        /// list may be empty.
        /// </summary>
        public List<string> SearchDevicesInComPortsProcedure()
        {
            var resultString = "";
            var ComPortStrAll = PresentComPortNames();
            var FoundedDevices = new List<string>();
            for (var i = 0; i < ComPortStrAll.Length; i++)
            {
                resultString = OpenComPortAndConnections(ComPortStrAll[i]);
                if (resultString != "")
                {
                    FoundedDevices.Add(resultString);
                }
            }
            return FoundedDevices;
        }

        /// <summary>
        /// Returns one descriptive line, or empty when the port can't be opened or the device
        /// doesn't answer. Expects the shared port closed: setting PortName on an open port throws,
        /// which yields empty, and the final Close shuts it.
        /// </summary>
        public string OpenComPortAndConnections(string ComPortName)
        {
            var ReturnedName = "";
            var ANS = "";
            try
            {
                this.ComPortForConfig.PortName = ComPortName;
                this.ComPortForConfig.BaudRate = this.baud_rate;
                this.ComPortForConfig.DataBits = 8;
                this.ComPortForConfig.Parity = System.IO.Ports.Parity.None;
                this.ComPortForConfig.StopBits = System.IO.Ports.StopBits.One;
                // These timeouts are shorter than ComPortEnable's 3000 ms, so a scan over many
                // silent ports stays quick.
                this.ComPortForConfig.ReadTimeout = 1000;
                this.ComPortForConfig.WriteTimeout = 1000;
                this.ComPortForConfig.NewLine = "\r";
                Cursor.Current = Cursors.WaitCursor;
                this.ComPortForConfig.Open();
                this.ComPortForConfig.DiscardInBuffer();
                this.ComPortForConfig.DiscardOutBuffer();
                // Both HP and VE must answer with '*'; the VE reply alone decides the device mode.
                if (this.SendCommandComPort("HP", "*", out ANS) && this.SendCommandComPort("VE", "*", out ANS))
                {
                    var DS = MainWindow.CheckIfSupportDevice(ANS);
                    var DevSN = "";
                    var SenName = "";
                    var DeviceSN = "";
                    List<string> strs;
                    if (this.SendCommandComPort("II", "*", out ANS))
                    {
                        try
                        {
                            // Skips the first two reply characters and splits on spaces. The
                            // empty-body loop removes every blank token left by repeated spaces.
                            // Token 1 is the serial number; a short reply throws and leaves it
                            // empty.
                            strs = (from s in ANS.Substring(2).Split(' ') select s).ToList();
                            do
                            {
                            }
                            while (strs.Remove(""));
                            DeviceSN = strs[1];
                        }
                        catch
                        {
                        }
                    }
                    if (DS == MainWindow.DeviceMode.APPLICATION)
                    {
                        if (this.SendCommandComPort("HI", "*", out ANS))
                        {
                            try
                            {
                                strs = (from s in ANS.Substring(2).Split(' ') select s).ToList();
                                do
                                {
                                }
                                while (strs.Remove(""));
                                // Token 2 is the sensor name and token 1 its serial number; parse
                                // errors leave both empty.
                                SenName = strs[2];
                                DevSN = strs[1];
                            }
                            catch
                            {
                            }
                        }
                    }
                    else if (DS == MainWindow.DeviceMode.BOOT)
                    {
                        DevSN = "";
                        SenName = "";
                    }
                    else
                    {
                        // This return skips the shared Close below, so an unsupported mode closes
                        // the port here.
                        this.ComPortForConfig.Close();
                        return "";
                    }
                    var NetName = "-";
                    if (DS == MainWindow.DeviceMode.APPLICATION)
                    {
                        try
                        {
                            if (this.SendCommandComPort("DN", "*", out ANS) && !ANS.Contains("NOT DEFINED"))
                            {
                                // Keeps the text after '*', adds the device S/N and turns spaces
                                // into dashes, e.g. "*MY METER" with S/N 123 gives
                                // "MY-METER-(S/N:123)".
                                NetName = (ANS.Substring(ANS.IndexOf('*') + 1) + "-(S/N:" + DeviceSN + ")").Replace(' ', '-');
                            }
                        }
                        catch
                        {
                            NetName = "-";
                        }
                        ReturnedName = ComPortName + " Device:" + NetName + " Sensor:" + SenName.Trim() + " S/N:" + DevSN.Trim();
                    }
                    else
                    {
                        ReturnedName = ComPortName + " (DEVICE S/N:" + DeviceSN + ")";
                    }
                }
            }
            catch
            {
            }
            // Every path that reaches here, including swallowed errors, leaves the port closed.
            try
            {
                this.ComPortForConfig.Close();
            }
            catch
            {
            }
            return ReturnedName;
        }

        public bool SendCommandComPort(string comm, string ReplyExpected, out string ANS)
        {
            var messageOut = "";
            return (this.SendCommandComPort(ref comm, ReplyExpected, out ANS, out messageOut) == SensorWindow.CommandError.AllOk);
        }

        public bool SendCommandComPort(string comm, string ReplyExpected)
        {
            var str = "";
            var str2 = "";
            return (this.SendCommandComPort(ref comm, ReplyExpected, out str, out str2) == SensorWindow.CommandError.AllOk);
        }

        /// <summary>
        /// comm comes back framed as "$" + comm + CR. Characters are narrowed to their low byte. A
        /// command over 198 characters overflows the 200-byte buffer and is reported as Sending.
        /// </summary>
        public SensorWindow.CommandError SendCommandComPort(ref string comm, string ReplyExpected, out string ANS, out string MessageOut)
        {
            var error = SensorWindow.CommandError.AllOk;
            try
            {
                comm = "$" + comm + "\r";
                var charArray = comm.ToCharArray();
                var buffer = new byte[200];
                for (var j = 0; j < charArray.Length; j++)
                {
                    buffer[j] = (byte)charArray[j];
                }
                MessageOut = GlobalFunctions.DateTimeString() + GlobalFunctions.CangeBinaryCodesToString(comm);
                this.ComPortForConfig.Write(buffer, 0, charArray.Length);
            }
            catch
            {
                MessageOut = GlobalFunctions.DateTimeString() + "Send Command Error!\r";
                ANS = "";
                return SensorWindow.CommandError.Sending;
            }
            var reply = "";
            var Ccounter = 0;
            if (error == SensorWindow.CommandError.AllOk)
            {
                // Lines without '*' or '?' are skipped; after 11 such reads the call gives up as
                // Receiving. A read timeout ends it the same way.
                while (!reply.Contains('*') && !reply.Contains('?'))
                {
                    try
                    {
                        reply = this.ComPortForConfig.ReadLine();
                        Ccounter++;
                        if (Ccounter > 10)
                        {
                            break;
                        }
                    }
                    catch
                    {
                        MessageOut = MessageOut + GlobalFunctions.DateTimeString() + "No Reply\r";
                        ANS = reply;
                        return SensorWindow.CommandError.Receiving;
                    }
                }
            }
            if ((error == SensorWindow.CommandError.AllOk) && !reply.Contains('*') && !reply.Contains('?'))
            {
                MessageOut = MessageOut + GlobalFunctions.DateTimeString() + "Timed Out\r";
                ANS = reply;
                return SensorWindow.CommandError.Receiving;
            }
            ANS = reply;
            if (error == SensorWindow.CommandError.AllOk)
            {
                try
                {
                    var startIndex = 0;
                    var index = reply.IndexOf('*');
                    var num5 = reply.IndexOf('?');
                    // ReadLine strips the CR NewLine, so usually no CR is found and the end is the
                    // line length.
                    var num4 = reply.IndexOf('\r', startIndex);
                    if (num4 == -1)
                    {
                        num4 = reply.Length;
                        reply = reply + '\r';
                    }
                    if ((index != -1) && (num4 > index))
                    {
                        startIndex = index;
                    }
                    else if ((num5 != -1) && (num4 > index))
                    {
                        startIndex = num5;
                    }
                    else
                    {
                        MessageOut = MessageOut + GlobalFunctions.DateTimeString() + "No or bad Reply ->" + reply + "\r";
                        ANS = "";
                        return SensorWindow.CommandError.Receiving;
                    }
                    // ANS starts at the marker, e.g. the line "AB*12.5" gives "*12.5".
                    ANS = reply.Substring(startIndex, num4 - startIndex);
                    // An empty ReplyExpected skips the check. On a mismatch, such as a '?' reply
                    // when '*' is expected, ANS is the whole raw line.
                    if ((ReplyExpected != "") && (ANS.Contains(ReplyExpected) == false))
                    {
                        MessageOut = MessageOut + GlobalFunctions.DateTimeString() + "Bad Reply: " + GlobalFunctions.CangeBinaryCodesToString(reply) + "\r";
                        ANS = reply;
                        return SensorWindow.CommandError.Reply;
                    }
                }
                catch
                {
                    MessageOut = MessageOut + GlobalFunctions.DateTimeString() + "No Reply\r";
                    ANS = reply;
                    return SensorWindow.CommandError.Reply;
                }
            }
            MessageOut = MessageOut + GlobalFunctions.DateTimeString() + GlobalFunctions.CangeBinaryCodesToString(reply);
            return error;
        }
    }
}
