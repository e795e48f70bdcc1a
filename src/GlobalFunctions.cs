/*
 * Static helpers shared across the program: engineering-notation formatting and parsing with
 * metric prefixes, and log text helpers for timestamps, visible CR/LF and hex dumps of binary
 * commands. They also cover baud-rate checks against a fixed list and statistics over a ring of
 * samples where zero marks an empty slot. Process-wide settings such as DebugModeEn and
 * DefaultBaudRate live here, along with structs and enums used by other windows. TestAllRAngeNoise
 * feeds StatisticCalculation, and both EngineeringFormat overloads share one implementation.
 */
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
        /// <summary>
        /// Read and written by AboutMainWindow's test-mode check box. Being static, it is shared by
        /// every window.
        /// </summary>
        public static bool DebugModeEn = false;

        public static string[] BaudRates = new string[] { "4800", "9600", "19200", "38400", "57600", "115200" };

        /// <summary>
        /// Start value of ComPortClassFunctions.baud_rate before its constructor sets it, and the
        /// fallback in CheckBaudRate.
        /// </summary>
        public static int DefaultBaudRate = 9600;

        /// <summary>
        /// UNKNOWN, and any value not listed, falls back to watts. RAW gets no unit.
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
        /// Input needs at least two characters. The last one is dropped as the unit, then a
        /// trailing metric prefix is read, with 'K' and 'k' both meaning 3. fValue is returned
        /// without the prefix applied, so the caller scales by 10^suffix_exp. For example, "12.5mW"
        /// gives 12.5 and -3, and "12.5W" gives 12.5 and 0. Text that does not parse in the current
        /// culture leaves fValue at 0.
        /// </summary>
        public static void FromEngineeringFormatToVal(string val_txt, out double fValue, out double suffix_exp)
        {
            fValue = 0.0;
            suffix_exp = 0.0;
            val_txt = val_txt.Substring(0, val_txt.Length - 1);
            var prefix = val_txt[val_txt.Length - 1];
            var noPrefix = false;
            switch (prefix)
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
                    noPrefix = true;
                    suffix_exp = 0.0;
                    break;
            }
            // Only a recognized prefix is stripped. With none, the text is already the bare
            // number.
            val_txt = val_txt.Substring(0, val_txt.Length - (noPrefix ? 0 : 1));
            try
            {
                fValue = Convert.ToDouble(val_txt);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Formats with up to 3 digits after the dot, fewer as the integer part grows.
        /// </summary>
        public static string EngineeringFormat(double val, double ExponetFactor)
        {
            return EngineeringFormat(val, ExponetFactor, 3);
        }

        /// <summary>
        /// ExponetFactor 0 picks the prefix from the value's own magnitude. Any other factor fixes
        /// the prefix, so every value in that range gets the same one. signedValue keeps the sign
        /// while val holds the magnitude.
        /// </summary>
        public static string EngineeringFormat(double val, double ExponetFactor, int MaxNumbersSymbolsAfterDot)
        {
            var prefix = "";
            var scale = 1.0;
            double signedValue = val;
            val = (val >= 0.0) ? val : -val;
            // Auto mode takes the largest prefix whose scale the magnitude reaches. Magnitudes
            // above about 1E18 get no prefix, and below 1E-18 nothing matches, so prefix and scale
            // stay "" and 1.
            if (ExponetFactor == 0.0)
            {
                if (val > 9.99999999E+17)
                {
                    prefix = "";
                    scale = 1.0;
                }
                else if (val >= 1E+15)
                {
                    prefix = "B";
                    scale = 1E+15;
                }
                else if (val >= 1E+12)
                {
                    prefix = "T";
                    scale = 1E+12;
                }
                else if (val >= 1E+09)
                {
                    prefix = "G";
                    scale = 1E+09;
                }
                else if (val >= 1000000.0)
                {
                    prefix = "M";
                    scale = 1000000.0;
                }
                else if (val >= 1000.0)
                {
                    prefix = "k";
                    scale = 1000.0;
                }
                else if (val >= 1.0)
                {
                    prefix = "";
                    scale = 1.0;
                }
                else if (val >= 0.001)
                {
                    prefix = "m";
                    scale = 0.001;
                }
                else if (val >= 9.9999999999999995E-07)
                {
                    prefix = "u";
                    scale = 9.9999999999999995E-07;
                }
                else if (val >= 9.9999999999999995E-10)
                {
                    prefix = "n";
                    scale = 9.9999999999999995E-10;
                }
                else if (val >= 9.9999999999999998E-13)
                {
                    prefix = "p";
                    scale = 9.9999999999999998E-13;
                }
                else if (val >= 1E-15)
                {
                    prefix = "f";
                    scale = 1E-15;
                }
                else if (val >= 9.9999999999999995E-19)
                {
                    prefix = "a";
                    scale = 9.9999999999999995E-19;
                }
            }
            else if (ExponetFactor >= 1E+15)
            {
                prefix = "B";
                scale = 1E+15;
            }
            else if ((ExponetFactor >= 1E+12) && (ExponetFactor < 1E+15))
            {
                prefix = "T";
                scale = 1E+12;
            }
            else if ((ExponetFactor >= 1E+09) && (ExponetFactor < 1E+12))
            {
                prefix = "G";
                scale = 1E+09;
            }
            else if ((ExponetFactor >= 1000000.0) && (ExponetFactor < 1E+09))
            {
                prefix = "M";
                scale = 1000000.0;
            }
            else if ((ExponetFactor >= 1000.0) && (ExponetFactor < 1000000.0))
            {
                prefix = "k";
                scale = 1000.0;
            }
            else if ((ExponetFactor >= 1.0) && (ExponetFactor < 1000.0))
            {
                prefix = "";
                scale = 1.0;
            }
            else if ((ExponetFactor >= 0.001) && (ExponetFactor < 1.0))
            {
                prefix = "m";
                scale = 0.001;
            }
            else if ((ExponetFactor >= 9.9999999999999995E-07) && (ExponetFactor < 0.001))
            {
                prefix = "u";
                scale = 9.9999999999999995E-07;
            }
            else if ((ExponetFactor >= 9.9999999999999995E-10) && (ExponetFactor < 9.9999999999999995E-07))
            {
                prefix = "n";
                scale = 9.9999999999999995E-10;
            }
            else if ((ExponetFactor >= 9.9999999999999998E-13) && (ExponetFactor < 9.9999999999999995E-10))
            {
                prefix = "p";
                scale = 9.9999999999999998E-13;
            }
            else if ((ExponetFactor >= 1E-15) && (ExponetFactor < 9.9999999999999998E-13))
            {
                prefix = "f";
                scale = 1E-15;
            }
            else if ((ExponetFactor >= 9.9999999999999995E-19) && (ExponetFactor < 1E-15))
            {
                prefix = "a";
                scale = 9.9999999999999995E-19;
            }
            else
            {
                prefix = "";
                scale = 1.0;
            }
            signedValue /= scale;
            val /= scale;
            var decimals = 0;
            // Decimals shrink by one per decade of the integer part. For example, 25000 scales to
            // 25 with k, Log10 truncates to 1, and 3-1 gives 2 decimals, so the result is
            // "25.00k".
            if (ExponetFactor == 0.0)
            {
                decimals = MaxNumbersSymbolsAfterDot - ((int)Math.Log10(val));
            }
            else
            {
                // Counts the factor's decades above the start of its band instead of the value's.
                // For example, factor 100000 in band k gives 3-(5-3) = 1 decimal for every value
                // shown with it.
                var factorExponent = (int)Math.Log10(ExponetFactor);
                var scaleExponent = (int)Math.Log10(scale);
                decimals = MaxNumbersSymbolsAfterDot - (factorExponent - scaleExponent);
            }
            var format = "0";
            // Counts outside 0 to 11 fall to "0.000". One such count is the negative result for a
            // value above 1E18 in auto mode.
            switch (decimals)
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

                default:
                    format = "0.000";
                    break;
            }
            // signedValue was divided by the same scale, so the sign survives the magnitude-based
            // choice.
            return signedValue.ToString(format) + prefix;
        }

        /// <summary>
        /// Relative path, so the file is looked for in the current working directory.
        /// </summary>
        public static bool DebugGroupBoxEn()
        {
            return File.Exists("test.test");
        }

        /// <summary>
        /// Matches anywhere in the string. CangeBinaryCodesToString treats everything after the
        /// first three characters of such a command as binary.
        /// </summary>
        public static bool BinaryCommand(string comm)
        {
            return (comm.Contains("$WX") || comm.Contains("$WJ"));
        }

        /// <summary>
        /// For a binary command the first three characters stay, and each later character becomes
        /// [0xHH] from its low byte. Other text only has CR and LF made visible, so "$VE\r" becomes
        /// "$VE[CR]".
        /// </summary>
        public static string CangeBinaryCodesToString(string st)
        {
            var text = st;
            if (BinaryCommand(st))
            {
                text = st.Substring(0, 3);
                var binaryPart = st.Substring(3);
                for (var i = 0; i < binaryPart.Length; i++)
                {
                    var code = (byte)binaryPart[i];
                    text = text + "[0x" + code.ToString("X2") + "]";
                }
                return text;
            }
            text = text.Replace("\r", "[CR]");
            return text.Replace("\n", "[LF]");
        }

        /// <summary>
        /// Swaps the two bytes, so 0x1234 becomes 0x3412.
        /// </summary>
        public static ushort ReverseBytes(ushort value)
        {
            return (ushort)(((value & 0xff) << 8) | ((value & 0xff00) >> 8));
        }

        /// <summary>
        /// Shows a blocking message box, then logs the text to logfile if one is given. An
        /// exception on the way is logged to MainWindow.GlobalLogFile instead.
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
            var window = new double[SensorWindow.MAXIMUM_LENGTH_FOR_STATISTIC_ARRAY];
            stVal.Average = 0.0;
            stVal.Maximum = 0.0;
            stVal.Minimum = 0.0;
            stVal.STDev = 0.0;
            if (last_count < 300)
            {
                return false;
            }
            // With 10000 ms as the span, the walk reads 10,000,000 / AvrTimeOutsUs samples, capped
            // at the store length.
            Array.Copy(val, 150, window, 0, 150);
            stVal = StatisticCalculation(window, AvrTimeOutsUs, 149, 10000);
            return true;
        }

        /// <summary>
        /// Begins with CR LF so each log entry starts a new line. Then comes day/month/two-digit
        /// year and the time with milliseconds, each followed by a comma.
        /// </summary>
        public static string DateTimeString()
        {
            return DateTime.Now.ToString("\r\ndd/MM/yy,HH:mm:ss.fff,");
        }

        public static string TimeString()
        {
            return DateTime.Now.ToString("HH:mm,ss.fff,");
        }

        /// <summary>
        /// Walks back from index last_count through a ring of MAXIMUM_LENGTH_FOR_STATISTIC_ARRAY
        /// slots. It takes TimeForCalcMs*1000/AvrTimeOutsUs samples, for example 1000 ms at 500 µs
        /// gives 2000. The count is capped at the ring length, and a count of exactly zero also
        /// becomes the full ring.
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
                // A zero period would divide by zero below, so it is read as 1 µs.
                AvrTimeOutsUs = 1.0;
            }
            var sampleCount = (long)(TimeForCalcMs * 1000.0) / AvrTimeOutsUs;
            if ((sampleCount > SensorWindow.MAXIMUM_LENGTH_FOR_STATISTIC_ARRAY) || (sampleCount == 0.0))
            {
                sampleCount = SensorWindow.MAXIMUM_LENGTH_FOR_STATISTIC_ARRAY;
            }
            var average = 0.0;
            var squareSum = 0.0;
            var count = 0;
            var samples = (int)sampleCount;
            var nonZero = new double[SensorWindow.MAXIMUM_LENGTH_FOR_STATISTIC_ARRAY];
            for (var i = 0; i < samples; i++)
            {
                // Wraps once i passes the newest index: the base moves up one ring length. For
                // example, last_count 2 at i 3 reads slot MAX-1.
                if (last_count < i)
                {
                    last_count += SensorWindow.MAXIMUM_LENGTH_FOR_STATISTIC_ARRAY;
                }
                // Zero marks an empty slot and is skipped, so a genuine zero reading is never
                // counted.
                if (val[last_count - i] != 0.0)
                {
                    nonZero[count] = val[last_count - i];
                    count++;
                }
            }
            // Fewer than two non-zero samples leaves every field at zero, since the deviation
            // below divides by count-1.
            if (count < 2)
            {
                return stVal;
            }
            var minimum = nonZero[0];
            var maximum = nonZero[0];
            for (var j = 0; j < count; j++)
            {
                if (minimum > nonZero[j])
                {
                    minimum = nonZero[j];
                }
                if (maximum < nonZero[j])
                {
                    maximum = nonZero[j];
                }
                average += nonZero[j];
            }
            average /= count;
            stVal.Average = average;
            stVal.Maximum = maximum;
            stVal.Minimum = minimum;
            for (var k = 0; k < count; k++)
            {
                squareSum += Math.Pow(nonZero[k] - average, 2.0);
            }
            stVal.STDev = Math.Sqrt(squareSum / (count - 1));
            // A deviation under a millionth of the minimum is reported as zero. With minimum 5.0,
            // any STDev under 0.000005 becomes 0.
            if (stVal.STDev < (stVal.Minimum / 1000000.0))
            {
                stVal.STDev = 0.0;
            }
            return stVal;
        }

        public static string RemoveDoubleSpaces(string st)
        {
            // Repeats until the length stops changing, so four spaces shrink to two and then to
            // one.
            st = st.Trim();
            int lengthBefore;
            int lengthAfter;
            do
            {
                lengthBefore = st.Length;
                st = st.Replace("  ", " ");
                lengthAfter = st.Length;
            }
            while (lengthAfter != lengthBefore);
            return st;
        }

        public static bool CheckConnectionsPing(string IP)
        {
            using (var ping = new Ping())
            {
                // Waits up to 1000 ms for the echo. Any status other than Success counts as
                // unreachable.
                var reply = ping.Send(IP, 1000);
                return (reply.Status == IPStatus.Success);
            }
        }

        /// <summary>
        /// Moves source to dest, replacing an existing dest. A missing source is not an error: it
        /// returns true with nothing changed. Any I/O failure returns false. Unlike the other
        /// helpers, this is an instance method.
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
            // position follows the foreach index. The match is exact, so " 9600" or "9600.0" is
            // rejected.
            var position = 0;
            index = 1;
            outBD = Convert.ToString(DefaultBaudRate);
            foreach (var rate in BaudRates)
            {
                if (inBD == BaudRates[position])
                {
                    outBD = rate;
                    index = position;
                    return true;
                }
                position++;
            }
            return false;
        }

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
