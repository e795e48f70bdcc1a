// Stand-in meter for DalviTor. No real meter exists, so this plays one on loopback (127.0.0.2 by
// default) for the program (stubs/run) and its tests (Meter in-process): a plain device stand-in,
// not a rebuild of real firmware. It answers the commands DalviTor sends (../shared/meter-protocol.md
// and the callers in src/) over telnet TCP, UDP 11000 and a pty serial port, keeps the meter's state
// and simulates readings, energy pulses, continuous-send streams, zeroing and the firmware upgrade.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Mono.Unix;
using Mono.Unix.Native;

namespace MeterStub
{
    public class Meter : IDisposable
    {
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        const int FlashSize = 0x40000;

        readonly string ip = "127.0.0.2", serialName = "COM9", serialDev = "/dev/ttyUSB9", flashFile;
        readonly int port = 23;
        const int UdpPort = 11000;
        TcpListener listener;
        Socket udp, udpBroadcast;
        Pty pty;
        volatile bool stopping;
        readonly List<Link> links = new List<Link>();
        readonly List<Thread> threads = new List<Thread>();

        /// <summary>Options as on the command line: --ip --port --serial --serial-dev
        /// --class --version --new-version --head --value --flash.</summary>
        public Meter(string[] args)
        {
            cls = "EA";
            headId = "TH";
            version = 1.20;
            value = 1.5E-3;
            double nv = double.NaN;
            for (int i = 0; i < args.Length; i++)
            {
                if (i + 1 >= args.Length) throw new ArgumentException("missing value for " + args[i]);
                string v = args[++i];
                switch (args[i - 1])
                {
                    case "--ip": ip = v; break;
                    case "--port": port = int.Parse(v, Inv); break;
                    case "--serial": serialName = v; break;
                    case "--serial-dev": serialDev = v; break;
                    case "--class": cls = v.ToUpperInvariant(); break;
                    case "--version": version = double.Parse(v, Inv); break;
                    case "--new-version": nv = double.Parse(v, Inv); break;
                    case "--head": headId = v.ToUpperInvariant(); break;
                    case "--value": value = double.Parse(v, NumberStyles.Float, Inv); break;
                    case "--flash": flashFile = Path.GetFullPath(v); break;
                    default: throw new ArgumentException("unknown option " + args[i - 1]);
                }
            }
            if (!new[] { "EA", "UE", "JN", "FM", "WM" }.Contains(cls)) throw new ArgumentException("--class must be EA, UE, JN, FM or WM");
            if (!IPAddress.Parse(ip).ToString().StartsWith("127.")) throw new ArgumentException("--ip must be a loopback address");
            newVersion = double.IsNaN(nv) ? Math.Round(version + 0.01, 2) : nv;
            int octet = IPAddress.Parse(ip).GetAddressBytes()[3];
            serial = 700000 + octet;
            headSerial = 300000 + octet;
            name = "LabMeter" + octet;
            InitState();
        }

        /// <summary>Where the meter listens, for the log line.</summary>
        public string Where { get; private set; }

        /// <summary>Opens all listeners and returns; the work runs on background threads.</summary>
        public void Start()
        {
            var where = new List<string>();
            var addr = IPAddress.Parse(ip);
            listener = new TcpListener(addr, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            where.Add("telnet " + ip + ":" + port);
            Run(AcceptLoop);
            udp = UdpSocket(new IPEndPoint(addr, UdpPort));
            udpBroadcast = UdpSocket(new IPEndPoint(IPAddress.Parse("127.255.255.255"), UdpPort));
            where.Add("udp " + ip + ":" + UdpPort + " and 127.255.255.255:" + UdpPort);
            Run(() => UdpLoop(udp));
            Run(() => UdpLoop(udpBroadcast));
            var names = new[] { serialName, serialDev }.Where(n => n != "none").ToList();
            if (names.Count > 0)
            {
                pty = new Pty();
                foreach (var n in names) pty.AddLink(n);
                where.Add("serial " + string.Join(", ", names) + " -> " + pty.SlavePath);
                Run(SerialLoop);
            }
            Where = string.Join("; ", where) + "; class " + cls + " " + version.ToString("0.00", Inv) + ", head " + headId;
        }

        /// <summary>Stops everything, closes sockets and the pty and removes the links it made.</summary>
        public void Dispose()
        {
            if (stopping) return;
            stopping = true;
            try { if (listener != null) listener.Stop(); } catch { }
            foreach (var s in new[] { udp, udpBroadcast }) try { if (s != null) s.Close(); } catch { }
            Link[] open;
            lock (links) open = links.ToArray();
            foreach (var l in open) l.Close();
            foreach (var t in threads) if (t != Thread.CurrentThread) t.Join(1000);
            if (pty != null) pty.Dispose();
        }

        void Run(ThreadStart body)
        {
            var t = new Thread(body) { IsBackground = true };
            threads.Add(t);
            t.Start();
        }

        static Socket UdpSocket(IPEndPoint at)
        {
            var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            s.Bind(at);
            return s;
        }

        void AcceptLoop()
        {
            while (!stopping)
            {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); }
                catch { if (stopping) return; Thread.Sleep(50); continue; }
                var t = new Thread(() => ServeTelnet(c)) { IsBackground = true };
                t.Start();
            }
        }

        void ServeTelnet(TcpClient c)
        {
            c.NoDelay = true;
            var ns = c.GetStream();
            var link = new Link(true, b => ns.Write(b, 0, b.Length), () =>
            {
                try { c.Client.Shutdown(SocketShutdown.Both); } catch { }
                c.Close();
            });
            lock (links) links.Add(link);
            var framer = new Framer();
            var buf = new byte[4096];
            int iac = 0; // telnet IAC sequences from the program are dropped: 1 after IAC, 2 after IAC verb
            try
            {
                int n;
                while (!stopping && (n = ns.Read(buf, 0, buf.Length)) > 0)
                {
                    for (int i = 0; i < n; i++)
                    {
                        byte b = buf[i];
                        if (iac == 1)
                        {
                            iac = b >= 251 && b <= 254 ? 2 : 0;
                            if (b == 255) framer.Add(b);
                        }
                        else if (iac == 2) iac = 0;
                        else if (b == 255) iac = 1;
                        else framer.Add(b);
                    }
                    foreach (var line in framer.Lines()) Answer(link, line);
                }
            }
            catch { }
            finally
            {
                link.Close();
                lock (links) links.Remove(link);
            }
        }

        void SerialLoop()
        {
            var link = new Link(false, b => pty.Write(b), () => { });
            var framer = new Framer();
            var buf = new byte[4096];
            while (!stopping)
            {
                int n = pty.Read(buf, 200);
                for (int i = 0; i < n; i++) framer.Add(buf[i]);
                foreach (var line in framer.Lines()) Answer(link, line);
            }
        }

        void UdpLoop(Socket s)
        {
            var buf = new byte[2048];
            while (!stopping)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int n;
                try { n = s.ReceiveFrom(buf, ref from); }
                catch { if (stopping) return; Thread.Sleep(50); continue; }
                string text = Latin1.GetString(buf, 0, n);
                int x;
                if (text.Length < 12 || !text.StartsWith("OPHCMD") || text[10] != '$' ||
                    !int.TryParse(text.Substring(6, 4), NumberStyles.HexNumber, Inv, out x)) continue;
                string reply = Execute(text.Substring(11).TrimEnd('\r', '\n'), null);
                try { udp.SendTo(Latin1.GetBytes(reply + "\r\n"), from); } catch { }
            }
        }

        // One command from a link: echo (telnet, when on before this command) and reply in one write.
        void Answer(Link link, string line)
        {
            bool echoNow;
            lock (sync) echoNow = echo && link.Telnet;
            string reply = Execute(line, link);
            string text = (echoNow ? "$" + line + "\r\n" : "") + reply + (link.Telnet ? "\r\n" : "\r");
            try { link.Send(Latin1.GetBytes(text)); } catch { link.Close(); return; }
            var after = link.After;
            link.After = null;
            if (after != null) after();
        }

        void StopStreams()
        {
            Link[] open;
            lock (links) open = links.ToArray();
            foreach (var l in open) l.StopStream();
        }

        void DropLinksSoon()
        {
            Link[] open;
            lock (links) open = links.ToArray();
            new Thread(() =>
            {
                Thread.Sleep(300);
                foreach (var l in open) l.Close();
            }) { IsBackground = true }.Start();
        }

        string ContinuousSend(int mode, Link link)
        {
            if (mode < 1 || mode > 5) return "?BAD PARAMETER";
            if (!Pyro) return "?NOT SUPPORTED";
            if (link != null) link.StopStream();
            if (mode == 1) return "*";
            if (link == null || !link.Telnet) return "?NOT SUPPORTED";
            link.After = () => link.StartStream(mode, StreamLoop);
            return "*";
        }

        // Sends the pulses since the last pass every 50 ms: ASCII lines (modes 2, 3) or one binary
        // packet (modes 4, 5). It reads the meter's state without the lock, so "CS 1" can wait for it.
        void StreamLoop(Link link, int mode)
        {
            var r = new Random();
            long sent = PulseCount();
            DateTime lastFreq = DateTime.MinValue;
            while (link.StreamMode == mode && !stopping)
            {
                Thread.Sleep(50);
                long now = PulseCount();
                sent = Math.Max(sent, now - 1000);
                double f = pulseFreq, k = AdcK();
                bool freqDue = (DateTime.Now - lastFreq).TotalSeconds >= 1;
                if (freqDue) lastFreq = DateTime.Now;
                var text = new StringBuilder();
                var rec = new List<byte>();
                for (long p = sent + 1; p <= now; p++)
                {
                    double v = value * (1 + 0.02 * (2 * r.NextDouble() - 1));
                    string sv = v.ToString("+0.000E0;-0.000E0", Inv);
                    uint stamp = PulseStamp(p, f);
                    if (mode == 2) text.Append("*" + sv + "\n");
                    else if (mode == 3) text.Append("*" + (uint)p + " " + stamp + " " + sv + "\n");
                    else if (mode == 4) Record(rec, 0, stamp, BitConverter.GetBytes((float)v));
                    else
                    {
                        int adc = (int)Math.Max(0, Math.Min(65535, Math.Round(v / k + 100)));
                        Record(rec, 12, stamp, new[] { (byte)p, (byte)(p >> 8), (byte)adc, (byte)(adc >> 8) });
                    }
                }
                sent = now;
                // The frequency line carries a reading too: the program prints its first field.
                if (freqDue && mode == 2) text.Append("*" + (value * (1 + 0.02 * (2 * r.NextDouble() - 1))).ToString("+0.000E0;-0.000E0", Inv) + " FREQ " + f.ToString("0.0", Inv) + "\n");
                if (freqDue && mode == 4) Record(rec, 10, Stamp(DateTime.Now), BitConverter.GetBytes((float)f));
                byte[] data = Latin1.GetBytes(text.ToString());
                if (rec.Count > 0)
                {
                    var head = new List<byte>(Enumerable.Repeat((byte)0xFE, 8)) { 0x55, 0xAA, 0x55, 0xAA, (byte)mode, (byte)rec.Count, (byte)(rec.Count >> 8), 0 };
                    data = head.Concat(rec).ToArray();
                }
                if (data.Length == 0) continue;
                try { link.Send(data); } catch { return; }
            }
        }

        static void Record(List<byte> rec, byte type, uint stamp, byte[] value)
        {
            rec.Add(type);
            rec.Add((byte)stamp);
            rec.Add((byte)(stamp >> 8));
            rec.Add((byte)(stamp >> 16));
            rec.AddRange(value);
        }

        uint Stamp(DateTime t)
        {
            return (uint)((long)((t - started).TotalMilliseconds * 1000) & 0xFFFFFF);
        }

        uint PulseStamp(long p, double f)
        {
            return Stamp(f > 0 ? pulseEpoch.AddSeconds((p - pulseBase) / f) : DateTime.Now);
        }

        // What one kind of head is: identity, range list, wavelength curve and default mode.
        sealed class HeadKind
        {
            public string Id, Name;
            public int Caps;
            public bool Auto, Continuous;
            public string[] Ranges = new string[0], Wl = new string[0];
            public int WlMin, WlMax, Range, Mode = 2;
        }

        // The head settings that "HC S" saves as start-up and a reset brings back.
        sealed class Settings
        {
            public int Range, WlIndex = 1, Filter = 1, Diffuser = 1, Pulse = 1, Mode = 2;
            public int EnergyThreshold = 2, PyroThreshold = 1000, LowFreqPeriod = 100000;
            public string[] Wl = new string[0];
            public Settings Copy()
            {
                var s = (Settings)MemberwiseClone();
                s.Wl = (string[])Wl.Clone();
                return s;
            }
        }

        static HeadKind MakeHead(string id)
        {
            switch (id)
            {
                case "TH":
                    return new HeadKind { Id = "TH", Name = "T30-TH", Caps = 0x3, Auto = true, Range = -1,
                        Ranges = new[] { "30mW", "300mW", "3W", "30W" }, Continuous = true, WlMin = 190, WlMax = 20000,
                        Wl = new[] { "1064", "10600", "532", "NONE", "NONE", "NONE" } };
                case "PY":
                    return new HeadKind { Id = "PY", Name = "E25-PY", Caps = 0x3, Range = 2, Mode = 3,
                        Ranges = new[] { "20uJ", "200uJ", "2mJ", "20mJ", "200mJ" }, Continuous = true, WlMin = 190, WlMax = 3000,
                        Wl = new[] { "1064", "532", "355", "NONE", "NONE", "NONE" } };
                case "SI":
                    return new HeadKind { Id = "SI", Name = "P1-SI", Caps = 0x1, Range = 4,
                        Ranges = new[] { "300nW", "3uW", "30uW", "300uW", "3mW", "30mW" },
                        Wl = new[] { "355", "532", "633", "905", "1064" } };
                case "WM":
                    // The water-flow head reports itself as a thermal head; DalviTor treats a thermal
                    // head on a WFA/WFM meter as the water-flow head.
                    return new HeadKind { Id = "TH", Name = "WF5-WM", Caps = 0x1, Range = 1,
                        Ranges = new[] { "500W", "1kW", "5kW" } };
                case "XX":
                    return new HeadKind { Id = "XX", Name = "NONE-XX", Caps = 0 };
            }
            throw new ArgumentException("--head must be TH, PY, SI, WM or XX");
        }

        readonly object sync = new object();
        readonly Random rnd = new Random();
        readonly DateTime started = DateTime.Now;
        string cls, headId, name;
        HeadKind kind;
        Settings cur, saved;
        long serial, headSerial;
        double version, newVersion, value;
        bool boot, echo;
        int hs, rawRange, tempOffset;
        int zeroState, zeroPolls; // 0 none, 1 running, 2 completed, 3 aborted
        DateTime thermalStart = DateTime.Now;
        double pulseFreq = 10.0;
        DateTime pulseEpoch = DateTime.Now;
        long pulseBase, pulsesSeen;
        readonly byte[] flash = new byte[FlashSize];
        int flashEnd, writeAddr;

        void InitState()
        {
            kind = MakeHead(headId);
            cur = new Settings { Range = kind.Range, Mode = kind.Mode, Wl = (string[])kind.Wl.Clone() };
            saved = cur.Copy();
            for (int i = 0; i < flash.Length; i++) flash[i] = (byte)(i * 7 + 1); // the old application
        }

        string ClassName { get { return cls == "EA" ? "EA1" : cls == "UE" ? "UAE" : cls == "JN" ? "JUNO" : cls == "FM" ? "WFA" : "WFM"; } }
        string BootCode { get { return cls == "EA" ? "ED" : cls == "UE" ? "DE" : cls == "JN" ? "DJ" : cls == "FM" ? "FD" : "WD"; } }
        int FlashStart { get { return cls == "UE" ? 0x6000 : cls == "WM" ? 0x5000 : 0xA000; } }
        bool Pyro { get { return headId == "PY"; } }

        /// <summary>The flashed image: from the start address to the end of the highest written line.</summary>
        public byte[] Flash { get { lock (sync) return flash.Take(flashEnd).ToArray(); } }

        /// <summary>True while the meter runs its boot loader.</summary>
        public bool BootMode { get { lock (sync) return boot; } }

        /// <summary>Runs one command line (without "$" and line end) and returns the reply text.</summary>
        public string Handle(string command)
        {
            return Execute(command, null);
        }

        string Execute(string line, Link link)
        {
            lock (sync)
            {
                try
                {
                    return boot ? BootCommand(line, link) : AppCommand(line, link);
                }
                catch (Exception)
                {
                    return "?BAD PARAMETER";
                }
            }
        }

        static string[] Split(string line)
        {
            return line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static int Int(string[] t, int i)
        {
            int v;
            if (i >= t.Length || !int.TryParse(t[i], NumberStyles.Integer, Inv, out v)) throw new FormatException();
            return v;
        }

        static string E(double v)
        {
            return v.ToString("0.000E0", Inv);
        }

        double Noisy(double v, double part)
        {
            return v * (1 + part * (2 * rnd.NextDouble() - 1));
        }

        // Pulses since start at the simulated frequency (XZ$TT).
        long PulseCount()
        {
            return pulseBase + (long)Math.Floor((DateTime.Now - pulseEpoch).TotalSeconds * pulseFreq);
        }

        // 0 waiting for a pulse, 1 integrating, 2 value ready (until SE).
        int ThermalPhase()
        {
            double s = (DateTime.Now - thermalStart).TotalSeconds;
            return s < 1 ? 0 : s < 2 ? 1 : 2;
        }

        string Common(string[] t, Link link)
        {
            switch (t[0])
            {
                case "HP": return "*";
                case "VE": return "*" + (boot ? BootCode : cls) + version.ToString("0.00", Inv);
                case "II": return "* " + ClassName + " " + serial;
                case "DN": return "*" + name;
                case "QU": return "*OK";
                case "EE":
                    if (t.Length == 1) return "*" + (echo ? 1 : 0);
                    int e = Int(t, 1);
                    if (e != 0 && e != 1) return "?BAD PARAMETER";
                    echo = e == 1;
                    return "*";
                case "RS":
                    if (t.Length > 1 && Int(t, 1) != 8) return "?BAD PARAMETER";
                    Restart(link, false);
                    return "*";
            }
            return null;
        }

        // A restart (reset, boot loader, back to the application) drops the network links that were
        // open at the time, shortly after the reply.
        void Restart(Link link, bool toBoot)
        {
            StopStreams();
            if (boot && !toBoot)
            {
                version = newVersion;
                if (flashFile != null) File.WriteAllBytes(flashFile, flash.Take(flashEnd).ToArray());
            }
            boot = toBoot;
            cur = saved.Copy();
            hs = 0;
            zeroState = 0;
            thermalStart = DateTime.Now;
            DropLinksSoon();
        }

        string BootCommand(string line, Link link)
        {
            string up = line.ToUpperInvariant();
            if (up.StartsWith("WF") || up.StartsWith("WX")) return FlashWrite(line);
            string[] t = Split(up);
            if (t.Length == 0) return "?UC";
            string r = Common(t, link);
            if (r != null) return r;
            switch (t[0])
            {
                case "AA": return "*" + FlashStart.ToString("X");
                case "ES":
                    if (cls == "WM" && (t.Length < 2 || t[1] != "777")) return "?BAD PARAMETER";
                    for (int i = 0; i < flash.Length; i++) flash[i] = 0xFF;
                    flashEnd = 0;
                    writeAddr = 0;
                    return "*";
                case "RF":
                    {
                        int a = Hex(t, 1) - FlashStart, n = t.Length > 2 ? Int(t, 2) : 8;
                        int size = (cls == "EA" || cls == "JN") ? 4 : 2;
                        if (a < 0 || n < 1 || a + n * size > FlashSize) return "?BAD ADDRESS";
                        var words = Enumerable.Range(0, n).Select(k =>
                        {
                            uint w = 0;
                            for (int b = size - 1; b >= 0; b--) w = (w << 8) | flash[a + k * size + b];
                            return cls == "WM" ? w.ToString("x4") : w.ToString(size == 4 ? "X8" : "X4");
                        });
                        return (cls == "WM" ? "*" + (a + FlashStart).ToString("x") + " " : "* ") + string.Join(" ", words);
                    }
                case "FA":
                    {
                        int a = Hex(t, 1) - FlashStart;
                        if (a < 0 || a >= FlashSize) return "?BAD ADDRESS";
                        writeAddr = a;
                        return "*";
                    }
                case "JA":
                    if (cls != "EA" && cls != "JN") return "?UC";
                    Restart(link, false);
                    return "*";
            }
            return "?UC";
        }

        static int Hex(string[] t, int i)
        {
            int v;
            if (i >= t.Length || !int.TryParse(t[i], NumberStyles.HexNumber, Inv, out v)) throw new FormatException();
            return v;
        }

        // WF: 8 words as 4 hex digits and a 4-hex-digit checksum. WX: 64 words as 2 raw bytes each
        // (high byte first) and a 2-byte checksum. A word 0x1234 is stored as the bytes 0x34 0x12.
        string FlashWrite(string line)
        {
            bool bin = char.ToUpperInvariant(line[1]) == 'X';
            int words = bin ? 64 : 8;
            string d = line.Substring(2);
            if (d.Length != (bin ? 130 : 36)) return "?BAD LENGTH";
            var w = new int[words + 1];
            for (int k = 0; k <= words; k++)
            {
                if (bin) w[k] = (d[2 * k] & 0xFF) << 8 | (d[2 * k + 1] & 0xFF);
                else if (!int.TryParse(d.Substring(4 * k, 4), NumberStyles.HexNumber, Inv, out w[k])) return "?BAD DATA";
            }
            if ((w.Take(words).Sum() & 0xFFFF) != w[words]) return "?CHECKSUM";
            if (writeAddr + 2 * words > FlashSize) return "?BAD ADDRESS";
            for (int k = 0; k < words; k++)
            {
                flash[writeAddr++] = (byte)w[k];
                flash[writeAddr++] = (byte)(w[k] >> 8);
            }
            flashEnd = Math.Max(flashEnd, writeAddr);
            return "*";
        }

        string AppCommand(string line, Link link)
        {
            string[] t = Split(line.ToUpperInvariant());
            if (t.Length == 0) return "?UC";
            string r = Common(t, link);
            if (r != null) return r;
            switch (t[0])
            {
                case "DL":
                    if (t.Length < 2 || t[1] != "777") return "?BAD PARAMETER";
                    Restart(link, true);
                    return "*";
                case "HI":
                    // The trailing space keeps the telnet reply's "\r" out of the hex capabilities word.
                    return "* " + kind.Id + " " + headSerial + " " + kind.Name + " " + kind.Caps.ToString("X") + " ";
                case "HS":
                    if (t.Length == 1) return "*" + hs;
                    hs = Int(t, 1);
                    return "*";
            }
            if (headId == "XX") return "?NO HEAD";
            return HeadCommand(t, link) ?? "?UC";
        }

        string HeadCommand(string[] t, Link link)
        {
            var s = cur;
            switch (t[0])
            {
                case "AR":
                    if (kind.Ranges.Length == 0) return "*N/A";
                    return "* " + s.Range + (kind.Auto ? " AUTO " : " ") + string.Join(" ", kind.Ranges);
                case "WN":
                    {
                        int n = Int(t, 1);
                        if (n < (kind.Auto ? -1 : 0) || n >= kind.Ranges.Length) return "?BAD PARAMETER";
                        s.Range = n;
                        return "*";
                    }
                case "AW":
                    if (s.Wl.Length == 0) return "*N/A";
                    return kind.Continuous
                        ? "* CONTINUOUS " + kind.WlMin + " " + kind.WlMax + " " + s.WlIndex + " " + string.Join(" ", s.Wl)
                        : "* DISCRETE " + s.WlIndex + " " + string.Join(" ", s.Wl);
                case "WI":
                    {
                        int n = Int(t, 1);
                        if (n < 1 || n > s.Wl.Length || s.Wl[n - 1] == "NONE") return "?BAD PARAMETER";
                        s.WlIndex = n;
                        return "*";
                    }
                case "WD":
                case "WL":
                case "WE":
                    return EditWavelength(t, s);
                case "HC":
                    if (t.Length < 2 || t[1] != "S") return "?BAD PARAMETER";
                    saved = s.Copy();
                    return "*";
                case "FQ":
                    if (headId != "SI") return "*N/A";
                    if (t.Length > 1)
                    {
                        int n = Int(t, 1);
                        if (n != 1 && n != 2) return "?BAD PARAMETER";
                        s.Filter = n;
                    }
                    return "* " + s.Filter + " OUT FLT";
                case "DQ":
                    if (!Pyro) return "*N/A";
                    if (t.Length == 1) return "* " + s.Diffuser + " OUT IN";
                    {
                        int n = Int(t, 1);
                        if (n != 1 && n != 2) return "?BAD PARAMETER";
                        s.Diffuser = n;
                        return "*";
                    }
                case "PL":
                    if (!Pyro) return "?NOT SUPPORTED";
                    if (t.Length == 1) return "* " + s.Pulse + " 30us 1ms 5ms";
                    {
                        int n = Int(t, 1);
                        if (n < 1 || n > 3) return "?BAD PARAMETER";
                        s.Pulse = n;
                        return "*";
                    }
                case "KK":
                    {
                        if (!Pyro) return "?NOT SUPPORTED";
                        double k = AdcK();
                        return "* " + E(k) + " " + E(100 * k);
                    }
                case "MM":
                    if (t.Length == 1) return "*" + s.Mode;
                    return SetMode(Int(t, 1));
                case "FP": return SetMode(2);
                case "FE": return SetMode(3);
                case "ET":
                    if (Pyro) return "?NOT SUPPORTED";
                    if (t.Length == 1) return "*" + s.EnergyThreshold;
                    {
                        int n = Int(t, 1);
                        if (n < 1 || n > 3) return "?BAD PARAMETER";
                        s.EnergyThreshold = n;
                        return "*";
                    }
                case "UT":
                    if (!Pyro) return "?NOT SUPPORTED";
                    if (t.Length == 1) return "* " + s.PyroThreshold + " 100 3000";
                    {
                        int n = Int(t, 1);
                        if (n < 100 || n > 3000) return "?BAD PARAMETER";
                        s.PyroThreshold = n;
                        return "*";
                    }
                case "AAPC":
                    if (t.Length > 1)
                    {
                        int n = Int(t, 1);
                        if (n < 10000 || n > 200000) return "?BAD PARAMETER";
                        s.LowFreqPeriod = n;
                    }
                    return "*" + s.LowFreqPeriod;
                case "FL":
                    return t.Length == 1 ? "*1.0 10.0" : "*1.0 10.0 40 20 5000";
                case "OT":
                    if (headId != "WM") return "?NOT SUPPORTED";
                    if (t.Length > 1)
                    {
                        int how = Int(t, 1);
                        if (how == 2) tempOffset = (int)Math.Round(1000 * SensorMismatch());
                        else if (how == 1) tempOffset = Int(t, 2);
                        else return "?BAD PARAMETER";
                    }
                    return "*" + tempOffset;
                case "RR": return "*" + rawRange;
                case "WR":
                    {
                        int n = Int(t, 1);
                        if (n < 0 || n > 15) return "?BAD PARAMETER";
                        rawRange = n;
                        return "*";
                    }
                case "XZ$TT":
                    {
                        double f;
                        if (t.Length < 2 || !double.TryParse(t[1], NumberStyles.Float, Inv, out f) || f < 0 || f > 100000) return "?BAD PARAMETER";
                        pulseBase = PulseCount();
                        pulsesSeen = Math.Min(pulsesSeen, pulseBase);
                        pulseEpoch = DateTime.Now;
                        pulseFreq = f;
                        return "*";
                    }
                case "SP": return "*" + E(Noisy(value, 0.01));
                case "SA": return "*" + E(Noisy(value * 0.4, 0.01));
                case "SR": return "*" + E(Noisy(value / RangeScale() * 50000, 0.01));
                case "SE":
                    thermalStart = DateTime.Now;
                    pulsesSeen = PulseCount();
                    return "*" + E(Noisy(value, 0.02));
                case "SF": return "*" + pulseFreq.ToString("0.0", Inv);
                case "EF":
                    if (Pyro) return PulseCount() > pulsesSeen ? "*1" : "*0";
                    return s.Mode == 3 && ThermalPhase() == 2 ? "*1" : "*0";
                case "ER":
                    return !Pyro && s.Mode == 3 && ThermalPhase() == 0 ? "*1" : "*0";
                case "SC":
                    if (headId != "WM") return "?NOT SUPPORTED";
                    if (t.Length < 2 || t[1] != "5") return "?BAD PARAMETER";
                    return WaterReading();
                case "CS":
                    return ContinuousSend(Int(t, 1), link);
                case "ZE":
                    zeroState = 1;
                    zeroPolls = 0;
                    return "*";
                case "ZQ":
                    if (zeroState == 1 && ++zeroPolls > 3) zeroState = 2;
                    return zeroState == 1 ? "*ZEROING IN PROGRESS" : zeroState == 2 ? "*ZEROING COMPLETED" : "*ZEROING FAILED";
                case "ZA":
                    if (zeroState == 1) zeroState = 3;
                    return "*";
                case "ZS":
                    if (zeroState != 2) return "?NOT ZEROED";
                    zeroState = 0;
                    return "*SAVED";
            }
            return null;
        }

        string SetMode(int m)
        {
            bool ok = m == 2 || (m == 3 && (kind.Caps & 2) != 0) || (m == 16 && headId == "SI");
            if (!ok) return "?BAD PARAMETER";
            if (m == 3 && cur.Mode != 3) thermalStart = DateTime.Now;
            cur.Mode = m;
            return "*";
        }

        string EditWavelength(string[] t, Settings s)
        {
            if (!kind.Continuous) return "?NOT SUPPORTED";
            int slot = t[0] == "WL" ? s.WlIndex : Int(t, 1);
            if (slot < 1 || slot > s.Wl.Length) return "?BAD PARAMETER";
            if (t[0] == "WE")
            {
                if (slot == s.WlIndex || s.Wl.Count(w => w != "NONE") < 2) return "?BAD PARAMETER";
                s.Wl[slot - 1] = "NONE";
                return "*";
            }
            int wl = Int(t, t[0] == "WL" ? 1 : 2);
            if (wl < kind.WlMin || wl > kind.WlMax) return "?OUT OF RANGE";
            s.Wl[slot - 1] = wl.ToString(Inv);
            return "*";
        }

        // Full scale of the current range (engineering text such as "2mJ"); AUTO uses the top range.
        double RangeScale()
        {
            if (kind.Ranges.Length == 0) return 1;
            string r = kind.Ranges[cur.Range < 0 ? kind.Ranges.Length - 1 : cur.Range];
            int i = 0;
            while (i < r.Length && (char.IsDigit(r[i]) || r[i] == '.')) i++;
            double v = double.Parse(r.Substring(0, i), Inv);
            string p = r.Substring(i);
            if (p.Length > 1)
                v *= p[0] == 'n' ? 1e-9 : p[0] == 'u' ? 1e-6 : p[0] == 'm' ? 1e-3 : p[0] == 'k' ? 1e3 : 1;
            return v;
        }

        // Pyro ADC scale: value = ADC * K - C, full scale at 50000 counts, C = 100 counts.
        double AdcK()
        {
            return RangeScale() / 50000;
        }

        double TempIn()
        {
            return 22 + 0.2 * Math.Sin((DateTime.Now - started).TotalSeconds / 20) + 0.01 * (2 * rnd.NextDouble() - 1);
        }

        double Flow()
        {
            return Noisy(2.0, 0.01);
        }

        // The outlet sensor reads about 1.5 C above the inlet one; "OT 2" measures that as the offset.
        double SensorMismatch()
        {
            return 1.5 + 0.002 * (2 * rnd.NextDouble() - 1);
        }

        string WaterReading()
        {
            double tin = TempIn(), flow = Flow();
            double tout = tin + value / (flow / 60 * 4186) + SensorMismatch() - tempOffset / 1000.0;
            string F(double v) => v.ToString("0.000", Inv);
            var w = new[] { F(tin), F(tout), F(flow), E(Noisy(value, 0.01)), F(tin), F(tin),
                rnd.Next(0, 5).ToString(Inv), F(tout), F(Noisy(0.012, 0.2)), "1000" }.ToList();
            if (version > 1.03) w.Add(F(flow));
            w.Add("1");
            return "*" + string.Join(" ", w);
        }
    

        // One link to the meter: writes are serialised, and a continuous-send stream runs on its own thread.
        sealed class Link
        {
            public readonly bool Telnet;
            public Action After;
            readonly object sendLock = new object();
            readonly Action<byte[]> write;
            readonly Action close;
            Thread stream;
            volatile int streamMode;
            bool closed;

            public Link(bool telnet, Action<byte[]> write, Action close)
            {
                Telnet = telnet;
                this.write = write;
                this.close = close;
            }

            public int StreamMode { get { return streamMode; } }

            public void Send(byte[] data)
            {
                lock (sendLock) write(data);
            }

            public void StartStream(int mode, Action<Link, int> loop)
            {
                StopStream();
                streamMode = mode;
                stream = new Thread(() => loop(this, mode)) { IsBackground = true };
                stream.Start();
            }

            public void StopStream()
            {
                streamMode = 0;
                var t = stream;
                stream = null;
                if (t != null && t != Thread.CurrentThread) t.Join(2000);
            }

            public void Close()
            {
                StopStream();
                lock (sendLock)
                {
                    if (closed) return;
                    closed = true;
                }
                try { close(); } catch { }
            }
        }

        // Splits link bytes into command lines (without "$" and line end). "$WX" lines are 128 data
        // and 2 checksum bytes long whatever they hold, then "\r".
        sealed class Framer
        {
            readonly List<byte> buf = new List<byte>();

            public void Add(byte b)
            {
                buf.Add(b);
            }

            public List<string> Lines()
            {
                var lines = new List<string>();
                while (true)
                {
                    int skip = 0;
                    while (skip < buf.Count && (buf[skip] == '\r' || buf[skip] == '\n')) skip++;
                    buf.RemoveRange(0, skip);
                    int len, used;
                    if (buf.Count >= 3 && buf[0] == '$' && buf[1] == 'W' && buf[2] == 'X')
                    {
                        if (buf.Count < 133) break;
                        len = used = 133;
                    }
                    else
                    {
                        len = buf.FindIndex(b => b == '\r' || b == '\n');
                        if (len < 0) break;
                        used = len + 1;
                    }
                    int from = buf[0] == '$' ? 1 : 0;
                    string line = Latin1.GetString(buf.GetRange(from, len - from).ToArray());
                    buf.RemoveRange(0, used);
                    if (line.Trim().Length > 0) lines.Add(line);
                }
                return lines;
            }
        }
    
    }

    // The meter's serial port as a pseudo-terminal (libc through P/Invoke), linked under the names
    // the program opens (COM9 in the working folder, /dev/ttyUSB9).
    sealed class Pty : IDisposable
    {
        const int O_RDWR = 2, O_NOCTTY = 0x100, O_NONBLOCK = 0x800, F_SETFL = 4, POLLIN = 1, POLLOUT = 4, EAGAIN = 11, EINTR = 4;

        [StructLayout(LayoutKind.Sequential)]
        struct PollFd
        {
            public int Fd;
            public short Events, Revents;
        }

        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] static extern int fcntl(int fd, int cmd, int arg);
        [DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern int poll([In, Out] PollFd[] fds, uint n, int timeout);
        [DllImport("libc", SetLastError = true)] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern int tcsetattr(int fd, int when, byte[] termios);
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern int symlink(string target, string path);
        [DllImport("libc", SetLastError = true)] static extern int unlink(string path);
        [DllImport("libc", SetLastError = true)] static extern IntPtr readlink(string path, byte[] buf, IntPtr size);

        int master = -1, slave = -1;
        readonly List<string> links = new List<string>();

        public string SlavePath { get; private set; }

        public Pty()
        {
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0) throw Fail("posix_openpt");
            SlavePath = Marshal.PtrToStringAnsi(ptsname(master));
            // The slave stays open here too, so the program can close and reopen the port without a hang-up.
            slave = open(SlavePath, O_RDWR | O_NOCTTY);
            if (slave < 0) throw Fail("open " + SlavePath);
            var tio = new byte[256];
            if (tcgetattr(slave, tio) != 0) throw Fail("tcgetattr");
            cfmakeraw(tio);
            if (tcsetattr(slave, 0, tio) != 0) throw Fail("tcsetattr");
            fcntl(master, F_SETFL, O_RDWR | O_NONBLOCK);
        }

        static IOException Fail(string what)
        {
            return new IOException(what + " failed, errno " + Marshal.GetLastWin32Error());
        }

        static string LinkTarget(string path)
        {
            var b = new byte[4096];
            long n = (long)readlink(path, b, (IntPtr)b.Length);
            return n < 0 ? null : Encoding.UTF8.GetString(b, 0, (int)n);
        }

        /// <summary>Makes path a symlink to the slave; an old symlink there is replaced.</summary>
        public void AddLink(string path)
        {
            path = Path.GetFullPath(path);
            if (LinkTarget(path) != null) unlink(path);
            else if (File.Exists(path) || Directory.Exists(path)) throw new IOException(path + " exists and is not a link");
            if (symlink(SlavePath, path) != 0) throw Fail("symlink " + path);
            links.Add(path);
        }

        /// <summary>Reads what the program wrote, waiting at most timeoutMs; 0 when nothing came.</summary>
        public int Read(byte[] buf, int timeoutMs)
        {
            var p = new[] { new PollFd { Fd = master, Events = POLLIN } };
            if (poll(p, 1, timeoutMs) <= 0 || (p[0].Revents & POLLIN) == 0)
            {
                if (p[0].Revents != 0) System.Threading.Thread.Sleep(timeoutMs);
                return 0;
            }
            long n = (long)read(master, buf, (IntPtr)buf.Length);
            return n > 0 ? (int)n : 0;
        }

        /// <summary>Writes to the program; gives up on data nobody reads for a second.</summary>
        public void Write(byte[] data)
        {
            int done = 0, waits = 0;
            while (done < data.Length && waits < 10)
            {
                var chunk = new byte[data.Length - done];
                Array.Copy(data, done, chunk, 0, chunk.Length);
                long n = (long)write(master, chunk, (IntPtr)chunk.Length);
                if (n > 0) { done += (int)n; continue; }
                int err = Marshal.GetLastWin32Error();
                if (err != EAGAIN && err != EINTR) return;
                poll(new[] { new PollFd { Fd = master, Events = POLLOUT } }, 1, 100);
                waits++;
            }
        }

        public void Dispose()
        {
            foreach (var l in links)
                if (LinkTarget(l) == SlavePath) unlink(l);
            links.Clear();
            if (slave >= 0) close(slave);
            if (master >= 0) close(master);
            slave = master = -1;
        }
    }

    // Command line: starts one Meter, prints where it listens and runs until SIGTERM or SIGINT.
    static class Program
    {
        static int Main(string[] args)
        {
            Meter meter;
            try
            {
                meter = new Meter(args);
                meter.Start();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("MeterStub: " + e.Message);
                return 2;
            }
            Console.WriteLine("MeterStub listening: " + meter.Where);
            UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGTERM), new UnixSignal(Signum.SIGINT) });
            meter.Dispose();
            Console.WriteLine("MeterStub stopped");
            return 0;
        }
    }
}
