/*
 * Runs a text command protocol over one SerialPort object. A command goes out as "$" + text + CR,
 * and reply lines are read until one holds '*' or '?'. ComPortEnable opens or closes the port for
 * ongoing use. SearchDevicesInComPortsProcedure probes every listed port through
 * OpenComPortAndConnections, which queries HP, VE, II, HI and DN, builds a description and closes
 * the port again. All calls share the one port, so each instance talks to a single port at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SelsaRa
{
    public class ComPortClassFunctions
    {
        /// <summary>
        /// Applied each time the port is configured, so a change takes effect at the next open. The
        /// constructor overwrites the DefaultBaudRate start value.
        /// </summary>
        public int baud_rate = GlobalFunctions.DefaultBaudRate;

        /// <summary>
        /// The COM1 and 115200 given here are replaced by the name and baud_rate set before every
        /// Open.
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
        /// Always closes first, so opening an already open port reopens it with the new name and
        /// the current baud_rate. Any exception from configuring or opening is reported as the port
        /// being busy. It is logged if the global log exists and returns false; the message box
        /// appears only when EnableErrorMessage is true.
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
                    // Each ReadLine waits 3000 ms here, against 1000 ms in the probe. The CR
                    // NewLine matches the terminator that SendCommandComPort uses and that
                    // ReadLine splits on.
                    this.ComPortForConfig.ReadTimeout = 3000;
                    this.ComPortForConfig.NewLine = "\r";
                    Cursor.Current = Cursors.WaitCursor;
                    this.ComPortForConfig.Open();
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
        /// Probes ports in the order GetPortNames gives them. A port that yields an empty string is
        /// left out, so the list holds one description per responding device. That covers no reply,
        /// an unsupported mode or any failure.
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
        /// Returns an empty string unless HP and VE both answer with '*'. ReturnedName is set only
        /// at the end, so an exception anywhere in the queries leaves it empty. The
        /// unsupported-mode path closes the port itself; every other path reaches the final Close.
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
                this.ComPortForConfig.ReadTimeout = 1000;
                this.ComPortForConfig.WriteTimeout = 1000;
                this.ComPortForConfig.NewLine = "\r";
                Cursor.Current = Cursors.WaitCursor;
                this.ComPortForConfig.Open();
                this.ComPortForConfig.DiscardInBuffer();
                this.ComPortForConfig.DiscardOutBuffer();
                // The second call overwrites ANS, so the mode check sees the VE reply.
                if (this.SendCommandComPort("HP", "*", out ANS) && this.SendCommandComPort("VE", "*", out ANS))
                {
                    var mode = MainWindow.CheckIfSupportDevice(ANS);
                    var SensorSN = "";
                    var SensorName = "";
                    var DeviceSN = "";
                    List<string> tokens;
                    if (this.SendCommandComPort("II", "*", out ANS))
                    {
                        try
                        {
                            // Drops the first two characters, splits on spaces and removes the
                            // empty pieces from runs of spaces, so tokens[1] is the second word. A
                            // reply with fewer words throws, and DeviceSN stays empty.
                            tokens = ANS.Substring(2).Split(' ').ToList();
                            while (tokens.Remove(""));
                            DeviceSN = tokens[1];
                        }
                        catch
                        {
                        }
                    }
                    if (mode == MainWindow.DeviceMode.APPLICATION)
                    {
                        if (this.SendCommandComPort("HI", "*", out ANS))
                        {
                            try
                            {
                                // Same word split as for II: the second word is the sensor serial
                                // and the third the sensor name. A short reply leaves both empty.
                                tokens = ANS.Substring(2).Split(' ').ToList();
                                while (tokens.Remove(""));
                                SensorName = tokens[2];
                                SensorSN = tokens[1];
                            }
                            catch
                            {
                            }
                        }
                    }
                    else if (mode == MainWindow.DeviceMode.BOOT)
                    {
                        SensorSN = "";
                        SensorName = "";
                    }
                    else
                    {
                        this.ComPortForConfig.Close();
                        return "";
                    }
                    var NetName = "-";
                    if (mode == MainWindow.DeviceMode.APPLICATION)
                    {
                        try
                        {
                            if (this.SendCommandComPort("DN", "*", out ANS) && !ANS.Contains("NOT DEFINED"))
                            {
                                // Takes the text after the first '*', appends the device serial
                                // and turns spaces into dashes. For example, reply "*Lab 1" with
                                // DeviceSN "123" gives "Lab-1-(S/N:123)". A reply containing NOT
                                // DEFINED keeps "-".
                                NetName = (ANS.Substring(ANS.IndexOf('*') + 1) + "-(S/N:" + DeviceSN + ")").Replace(' ', '-');
                            }
                        }
                        catch
                        {
                            NetName = "-";
                        }
                        ReturnedName = ComPortName + " Device:" + NetName + " Sensor:" + SensorName.Trim() + " S/N:" + SensorSN.Trim();
                    }
                    else
                    {
                        // BOOT mode gives only the port and device serial, for example "COM3
                        // (DEVICE S/N:123)".
                        ReturnedName = ComPortName + " (DEVICE S/N:" + DeviceSN + ")";
                    }
                }
            }
            catch
            {
            }
            try
            {
                this.ComPortForConfig.Close();
            }
            catch
            {
            }
            return ReturnedName;
        }

        /// <summary>
        /// True only when the full overload returns AllOk. The framed command and the log text are
        /// dropped.
        /// </summary>
        public bool SendCommandComPort(string comm, string ReplyExpected, out string ANS)
        {
            var messageOut = "";
            return (this.SendCommandComPort(ref comm, ReplyExpected, out ANS, out messageOut) == SensorWindow.CommandError.AllOk);
        }

        public bool SendCommandComPort(string comm, string ReplyExpected)
        {
            var ANS = "";
            var messageOut = "";
            return (this.SendCommandComPort(ref comm, ReplyExpected, out ANS, out messageOut) == SensorWindow.CommandError.AllOk);
        }

        /// <summary>
        /// comm is passed by ref and comes back framed as "$" + comm + CR. MessageOut collects a
        /// log trail, each entry starting with DateTimeString. The result is Sending when the write
        /// fails, and Receiving when no marked line arrives or none can be sliced. It is Reply when
        /// the answer lacks ReplyExpected or slicing throws. Otherwise it is AllOk, with ANS
        /// holding the reply from its marker on.
        /// </summary>
        public SensorWindow.CommandError SendCommandComPort(ref string comm, string ReplyExpected, out string ANS, out string MessageOut)
        {
            var error = SensorWindow.CommandError.AllOk;
            try
            {
                comm = "$" + comm + "\r";
                var charArray = comm.ToCharArray();
                // Each character is cut to its low byte into a 200-byte buffer. A framed command
                // over 200 characters throws here and is returned as Sending.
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
            var linesRead = 0;
            if (error == SensorWindow.CommandError.AllOk)
            {
                // Lines without '*' or '?' are skipped; after 11 such reads the call gives up as
                // Receiving. A read timeout ends it the same way.
                while (!reply.Contains('*') && !reply.Contains('?'))
                {
                    try
                    {
                        reply = this.ComPortForConfig.ReadLine();
                        linesRead++;
                        if (linesRead > 10)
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
            // Reached when the loop stopped at its line limit rather than by finding a marker.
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
                    var starIndex = reply.IndexOf('*');
                    var questionIndex = reply.IndexOf('?');
                    // ReadLine strips the CR, so endIndex is normally -1 and the line's end is
                    // used. A CR is added back for the log text.
                    var endIndex = reply.IndexOf('\r', startIndex);
                    if (endIndex == -1)
                    {
                        endIndex = reply.Length;
                        reply = reply + '\r';
                    }
                    // '*' wins over '?' when both appear. For example, reply "xx*OK" gives
                    // startIndex 2 and ANS "*OK".
                    if ((starIndex != -1) && (endIndex > starIndex))
                    {
                        startIndex = starIndex;
                    }
                    else if ((questionIndex != -1) && (endIndex > starIndex))
                    {
                        startIndex = questionIndex;
                    }
                    else
                    {
                        MessageOut = MessageOut + GlobalFunctions.DateTimeString() + "No or bad Reply ->" + reply + "\r";
                        ANS = "";
                        return SensorWindow.CommandError.Receiving;
                    }
                    ANS = reply.Substring(startIndex, endIndex - startIndex);
                    // With ReplyExpected "*", a '?' reply fails here as Reply. ANS then carries
                    // the whole line with its CR instead of the slice.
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
            // The raw reply is logged through CangeBinaryCodesToString, which shows CR as [CR].
            MessageOut = MessageOut + GlobalFunctions.DateTimeString() + GlobalFunctions.CangeBinaryCodesToString(reply);
            return error;
        }
    }
}
