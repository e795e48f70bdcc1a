using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace SelsaRa
{
    public class GlobalFunctions
    {
        public static bool DebugModeEn = false;

        public static string[] BaudRates = new string[] { "4800", "9600", "19200", "38400", "57600", "115200" };

        public static int DefaultBaudRate = 9600;

        /// <summary>
        /// UNKNOWN and any unlisted value fall back to "W"; RAW has no suffix.
        /// </summary>
        public static string CurrentUnitsSuffix(MeasurementUnit Unit)
        {
            switch (Unit)
            {
                case MeasurementUnit.POWER:
                    return "W";

                case MeasurementUnit.ENERGY:
                    return "J";

                case MeasurementUnit.AMPS:
                    return "A";

                case MeasurementUnit.RAW:
                    return "";
            }
            return "W";
        }

        /// <summary>
        /// Parses text such as "12.5mW": the last character (the unit) is dropped, then a trailing
        /// prefix letter becomes suffix_exp. fValue is the unscaled mantissa, here 12.5 with -3,
        /// and the caller applies 10^suffix_exp. Input under two characters throws; an unparsable
        /// number leaves fValue 0.
        /// </summary>
        public static void FromEngineeringFormatToVal(string val_txt, out double fValue, out double suffix_exp)
        {
            fValue = 0.0;
            suffix_exp = 0.0;
            val_txt = val_txt.Substring(0, val_txt.Length - 1);
            var c = val_txt[val_txt.Length - 1];
            var flag = false;
            switch (c)
            {
                case 'B':
                    suffix_exp = 15.0;
                    break;

                case 'T':
                    suffix_exp = 12.0;
                    break;

                case 'G':
                    suffix_exp = 9.0;
                    break;

                case 'M':
                    suffix_exp = 6.0;
                    break;

                case 'K':
                    suffix_exp = 3.0;
                    break;

                case 'k':
                    suffix_exp = 3.0;
                    break;

                case 'm':
                    suffix_exp = -3.0;
                    break;

                case 'u':
                    suffix_exp = -6.0;
                    break;

                case 'n':
                    suffix_exp = -9.0;
                    break;

                case 'p':
                    suffix_exp = -12.0;
                    break;

                case 'f':
                    suffix_exp = -15.0;
                    break;

                case 'a':
                    suffix_exp = -18.0;
                    break;

                default:
                    flag = true;
                    suffix_exp = 0.0;
                    break;
            }
            // Without a known prefix the number keeps its last character.
            val_txt = val_txt.Substring(0, val_txt.Length - (flag ? 0 : 1));
            try
            {
                fValue = Convert.ToDouble(val_txt);
            }
            catch
            {
            }
        }

        public static string EngineeringFormat(double val, double ExponetFactor)
        {
            return EngineeringFormat(val, ExponetFactor, 3);
        }

        /// <summary>
        /// ExponetFactor 0 picks the prefix from the value's own magnitude. Any other factor fixes
        /// the prefix, so every value in that range gets the same one. num2 keeps the sign while
        /// val holds the magnitude.
        /// </summary>
        public static string EngineeringFormat(double val, double ExponetFactor, int MaxNumbersSymbolsAfterDot)
        {
            var str = "";
            var num = 1.0;
            double num2 = val;
            val = (val >= 0.0) ? val : -val;
            if (ExponetFactor == 0.0)
            {
                if (val > 9.99999999E+17)
                {
                    str = "";
                    num = 1.0;
                }
                else if (val >= 1E+15)
                {
                    str = "B";
                    num = 1E+15;
                }
                else if (val >= 1E+12)
                {
                    str = "T";
                    num = 1E+12;
                }
                else if (val >= 1E+09)
                {
                    str = "G";
                    num = 1E+09;
                }
                else if (val >= 1000000.0)
                {
                    str = "M";
                    num = 1000000.0;
                }
                else if (val >= 1000.0)
                {
                    str = "k";
                    num = 1000.0;
                }
                else if (val >= 1.0)
                {
                    str = "";
                    num = 1.0;
                }
                else if (val >= 0.001)
                {
                    str = "m";
                    num = 0.001;
                }
                else if (val >= 9.9999999999999995E-07)
                {
                    str = "u";
                    num = 9.9999999999999995E-07;
                }
                else if (val >= 9.9999999999999995E-10)
                {
                    str = "n";
                    num = 9.9999999999999995E-10;
                }
                else if (val >= 9.9999999999999998E-13)
                {
                    str = "p";
                    num = 9.9999999999999998E-13;
                }
                else if (val >= 1E-15)
                {
                    str = "f";
                    num = 1E-15;
                }
                else if (val >= 9.9999999999999995E-19)
                {
                    str = "a";
                    num = 9.9999999999999995E-19;
                }
            }
            else if (ExponetFactor >= 1E+15)
            {
                str = "B";
                num = 1E+15;
            }
            else if ((ExponetFactor >= 1E+12) && (ExponetFactor < 1E+15))
            {
                str = "T";
                num = 1E+12;
            }
            else if ((ExponetFactor >= 1E+09) && (ExponetFactor < 1E+12))
            {
                str = "G";
                num = 1E+09;
            }
            else if ((ExponetFactor >= 1000000.0) && (ExponetFactor < 1E+09))
            {
                str = "M";
                num = 1000000.0;
            }
            else if ((ExponetFactor >= 1000.0) && (ExponetFactor < 1000000.0))
            {
                str = "k";
                num = 1000.0;
            }
            else if ((ExponetFactor >= 1.0) && (ExponetFactor < 1000.0))
            {
                str = "";
                num = 1.0;
            }
            else if ((ExponetFactor >= 0.001) && (ExponetFactor < 1.0))
            {
                str = "m";
                num = 0.001;
            }
            else if ((ExponetFactor >= 9.9999999999999995E-07) && (ExponetFactor < 0.001))
            {
                str = "u";
                num = 9.9999999999999995E-07;
            }
            else if ((ExponetFactor >= 9.9999999999999995E-10) && (ExponetFactor < 9.9999999999999995E-07))
            {
                str = "n";
                num = 9.9999999999999995E-10;
            }
            else if ((ExponetFactor >= 9.9999999999999998E-13) && (ExponetFactor < 9.9999999999999995E-10))
            {
                str = "p";
                num = 9.9999999999999998E-13;
            }
            else if ((ExponetFactor >= 1E-15) && (ExponetFactor < 9.9999999999999998E-13))
            {
                str = "f";
                num = 1E-15;
            }
            else if ((ExponetFactor >= 9.9999999999999995E-19) && (ExponetFactor < 1E-15))
            {
                str = "a";
                num = 9.9999999999999995E-19;
            }
            else
            {
                str = "";
                num = 1.0;
            }
            num2 /= num;
            val /= num;
            var num3 = 0;
            if (ExponetFactor == 0.0)
            {
                // Decimals shrink as the scaled integer part grows. 0.01234 scales to 12.34 with
                // "m", log10 gives 1, so 3-1=2 decimals: "12.34m".
                num3 = MaxNumbersSymbolsAfterDot - ((int)Math.Log10(val));
            }
            else
            {
                var num5 = (int)Math.Log10(ExponetFactor);
                var num4 = (int)Math.Log10(num);
                // With a fixed factor, decimals depend on the range, not the reading. Factor 10
                // scales by 1 and 3-(1-0)=2, so every value gets 2 decimals.
                num3 = MaxNumbersSymbolsAfterDot - (num5 - num4);
            }
            var format = "0";
            switch (num3)
            {
                case 0:
                    format = "0";
                    break;

                case 1:
                    format = "0.0";
                    break;

                case 2:
                    format = "0.00";
                    break;

                case 3:
                    format = "0.000";
                    break;

                case 4:
                    format = "0.0000";
                    break;

                case 5:
                    format = "0.00000";
                    break;

                case 6:
                    format = "0.000000";
                    break;

                case 7:
                    format = "0.0000000";
                    break;

                case 8:
                    format = "0.00000000";
                    break;

                case 9:
                    format = "0.000000000";
                    break;

                case 10:
                    format = "0.0000000000";
                    break;

                case 11:
                    format = "0.00000000000";
                    break;

                // Counts outside 0 to 11 fall back to three decimals.
                default:
                    format = "0.000";
                    break;
            }
            var str3 = num2.ToString(format);
            return (str3 + str);
        }

        /// <summary>
        /// Relative path, so it looks in the current working directory, not necessarily the
        /// executable's folder.
        /// </summary>
        public static bool DebugGroupBoxEn()
        {
            return File.Exists("test.test");
        }

        /// <summary>
        /// $WX and $WJ carry raw bytes, so logs show them in hex.
        /// </summary>
        public static bool BinaryCommand(string comm)
        {
            return (comm.Contains("$WX") || comm.Contains("$WJ"));
        }

        /// <summary>
        /// For binary commands the first three characters stay as text and each later character
        /// becomes [0xNN]. This assumes the marker starts the string. Other text shows CR and LF as
        /// [CR] and [LF].
        /// </summary>
        public static string CangeBinaryCodesToString(string st)
        {
            var str = st;
            if (BinaryCommand(st))
            {
                str = st.Substring(0, 3);
                var str2 = st.Substring(3);
                for (var i = 0; i < str2.Length; i++)
                {
                    var num2 = (byte)str2[i];
                    str = str + "[0x" + num2.ToString("X2") + "]";
                }
                return str;
            }
            str = str.Replace("\r", "[CR]");
            return str.Replace("\n", "[LF]");
        }

        /// <summary>
        /// Swaps the two bytes, e.g. 0x1234 becomes 0x3412.
        /// </summary>
        public static ushort ReverseBytes(ushort value)
        {
            return (ushort)(((value & 0xff) << 8) | ((value & 0xff00) >> 8));
        }

        /// <summary>
        /// Failures from showing or logging are caught and written to the global log instead.
        /// </summary>
        public static void MessagePopUp(string mess, ref StreamWriter logfile, string source)
        {
            try
            {
                MessageBox.Show(mess, source);
                if (logfile != null)
                {
                    logfile.Write(DateTimeString() + "PopUp message: " + mess);
                }
            }
            catch (Exception exception)
            {
                if (MainWindow.GlobalLogFile != null)
                {
                    MainWindow.GlobalLogFile.Write(DateTimeString() + "Error:" + mess + " !!! Exception: " + exception.ToString());
                }
            }
        }

        /// <summary>
        /// Needs at least 300 samples; otherwise it returns false with all fields zero. It copies
        /// samples 150 to 299 into a ring as long as the sample store and passes 149 as the newest
        /// index, so the statistics walk back through that window and skip the empty slots.
        /// </summary>
        public static bool TestAllRAngeNoise(double[] val, double AvrTimeOutsUs, int last_count, out StatisticStruct stVal)
        {
            var val2 = new double[40000];
            stVal.Average = 0.0;
            stVal.Maximum = 0.0;
            stVal.Minimum = 0.0;
            stVal.STDev = 0.0;
            if (last_count < 300)
            {
                return false;
            }
            Array.Copy(val, 150, val2, 0, 150);
            stVal = StatisticCalculation(val2, AvrTimeOutsUs, 149, 10000);
            return true;
        }

        /// <summary>
        /// Starts with CR LF so each log entry begins on its own line; callers append text right
        /// after the trailing comma.
        /// </summary>
        public static string DateTimeString()
        {
            var now = DateTime.Now;
            return now.ToString("\r\ndd/MM/yy,HH:mm:ss.fff,");
        }

        public static string TimeString()
        {
            var now = DateTime.Now;
            return now.ToString("HH:mm,ss.fff,");
        }

        /// <summary>
        /// Sample count is the time window over the sample period: 10000 ms at 1000 us gives 10000.
        /// The count is capped at 40000, and a zero count also becomes 40000; a zero period counts
        /// as 1 us. Indexes walk back from last_count and wrap by 40000 like a ring buffer. Zero
        /// entries aren't counted, and fewer than two nonzero samples return all zeros.
        /// </summary>
        public static StatisticStruct StatisticCalculation(double[] val, double AvrTimeOutsUs, int last_count, int TimeForCalcMs)
        {
            var stVal = new StatisticStruct();
            stVal.Average = 0.0;
            stVal.Maximum = 0.0;
            stVal.Minimum = 0.0;
            stVal.STDev = 0.0;
            if (AvrTimeOutsUs == 0.0)
            {
                AvrTimeOutsUs = 1.0;
            }
            var num = (long)(TimeForCalcMs * 1000.0) / AvrTimeOutsUs;
            if ((num > 40000.0) || (num == 0.0))
            {
                num = 40000.0;
            }
            var num2 = 0.0;
            var num3 = 0.0;
            var num4 = 0;
            var num5 = (int)num;
            var val2 = new double[40000];
            for (var i = 0; i < num5; i++)
            {
                if (last_count < i)
                {
                    last_count += 40000;
                }
                if (val[last_count - i] != 0.0)
                {
                    val2[num4] = val[last_count - i];
                    num4++;
                }
            }
            if (num4 < 2)
            {
                return stVal;
            }
            var num7 = val2[0];
            var num8 = val2[0];
            for (var j = 0; j < num4; j++)
            {
                if (num7 > val2[j])
                {
                    num7 = val2[j];
                }
                if (num8 < val2[j])
                {
                    num8 = val2[j];
                }
                num2 += val2[j];
            }
            num2 /= num4;
            stVal.Average = num2;
            stVal.Maximum = num8;
            stVal.Minimum = num7;
            for (var k = 0; k < num4; k++)
            {
                num3 += Math.Pow(val2[k] - num2, 2.0);
            }
            // Sample deviation with n-1, which is why two samples are required.
            stVal.STDev = Math.Sqrt(num3 / ((double)(num4 - 1)));
            // A deviation below a millionth of the minimum is treated as rounding noise and
            // reported as 0.
            if (stVal.STDev < (stVal.Minimum / 1000000.0))
            {
                stVal.STDev = 0.0;
            }
            return stVal;
        }

        /// <summary>
        /// Repeats until the length stops changing, e.g. "a    b" to "a  b" to "a b".
        /// </summary>
        public static string RemoveDoubleSpaces(string st)
        {
            st = st.Trim();
            var num = 1;
            int num2;
            do
            {
                num = st.Length;
                st = st.Replace("  ", " ");
                num2 = st.Length;
            }
            while (num2 != num);
            return st;
        }

        /// <summary>
        /// Waits at most 1000 ms for the reply.
        /// </summary>
        public static bool CheckConnectionsPing(string IP)
        {
            using (var ping = new Ping())
            {
                var reply = ping.Send(IP, 1000);
                return (reply.Status == IPStatus.Success);
            }
        }

        /// <summary>
        /// The destination is deleted first because File.Move fails if it exists. A missing source
        /// returns true with nothing moved.
        /// </summary>
        public bool DoBackupFile(string source, string dest)
        {
            try
            {
                if (File.Exists(source) == true)
                {
                    if (File.Exists(dest) == true)
                    {
                        File.Delete(dest);
                    }
                    File.Move(source, dest);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Exact string match against BaudRates. On no match it returns false with outBD set to
        /// DefaultBaudRate and index at its place in BaudRates.
        /// </summary>
        public static bool CheckBaudRate(string inBD, out string outBD, out int index)
        {
            var num = 0;
            index = 1;
            outBD = Convert.ToString(DefaultBaudRate);
            foreach (var str in BaudRates)
            {
                if (inBD == BaudRates[num])
                {
                    outBD = str;
                    index = num;
                    return true;
                }
                num++;
            }
            return false;
        }

        // Nested Types
        public enum MeasurementUnit
        {
            UNKNOWN,
            POWER,
            ENERGY,
            RAW,
            AMPS
        }

        public struct NetInterfacesPresents
        {
            public IPAddress IP;
            public IPAddress MaskIP;
            public IPAddress Start;
            public IPAddress End;
        }

        public struct NetParametersForSetting
        {
            public IPAddress Local;
            public IPAddress Subnet;
            public IPAddress Gateway;
            public PhysicalAddress MAC;
            public bool DHCP_en;
            public bool ResetAfterSaveERROM;
            public bool SetEn;
        }

        public enum SpecialMode
        {
            UNKNOWN,
            REGULAR,
            LOW_FREQ_POWER,
            WFM_Mode
        }

        public struct StatisticStruct
        {
            public double STDev;
            public double Average;
            public double Maximum;
            public double Minimum;
        }
    }
}
