/*
 * Checks the continuous-send modes a sensor window can switch into against a simulated pyro head:
 * regular ASCII, full ASCII, raw ADC binary and calculated binary. The test clicks each mode's
 * button, then waits for the mode label and for the reading and frequency labels. In the last mode
 * it writes hand-built bytes straight into the window's ReceivedRawData buffer. Packet and Record
 * build those bytes, a 16-byte header followed by 8-byte records, so the parser can be fed noise,
 * a whole packet and a packet split in two.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SelsaRa;
using Xunit;

namespace DalviTor.Tests
{
    /// <summary>
    /// The continuous-send parser of pyro heads: ASCII lines and binary packets.
    /// </summary>
    public class ContinuousSendTests
    {
        [Fact]
        public void ContinuousSendParsesAsciiModesAndFindsBinaryPacketsPastGarbageAndAcrossReads()
        {
            using (TestMeter pyro = new TestMeter("--head", "PY"))
            {
                Ui.Run(() =>
                {
                    MainWindow main = new MainWindow();
                    main.Show();
                    GlobalFunctions.DebugModeEn = true;
                    SensorWindow sensor = pyro.Connect(main);
                    Label reading = Ui.Get<Label>(sensor, "MeasurementValueLabel"), mode = Ui.Get<Label>(sensor, "CS_mode_label");
                    Label frequency = Ui.Get<Label>(sensor, "AdditionalData3");
                    List<string> readings = new List<string>();
                    // The pattern accepts a comma or a point as the separator, so the check holds
                    // under any culture.
                    Func<bool> energy = () => Regex.IsMatch(reading.Text, @"^1[.,]\d+mJ$");

                    // Regular ASCII: value lines and, once a second, a frequency line.
                    Assert.True(Ui.WaitFor(energy), reading.Text);
                    Ui.Click(sensor, "StartCS_mode2_Button");
                    Assert.True(Ui.WaitFor(() => mode.Text == "REGULAR_ASCII"));
                    // The predicate never succeeds, so WaitFor runs its full 2500 ms and only
                    // samples the reading on each poll.
                    Ui.WaitFor(() => { readings.Add(reading.Text); return false; }, 2500);
                    // Every sampled reading, not only the last, must be an energy value.
                    Assert.All(readings.Distinct(), text => Assert.Matches(@"^1[.,]\d+mJ$", text));
                    Assert.StartsWith("10", frequency.Text);

                    // Full ASCII: the frequency comes from the pulse indexes and time stamps.
                    Ui.Click(sensor, "StartCS_mode3_Button");
                    pyro.Meter.Handle("XZ$TT 25");
                    // The pattern lets the computed frequency have 24 or 25 as its integer part.
                    Assert.True(Ui.WaitFor(() => mode.Text == "PYRO_FULL_ASCII" && energy() && Regex.IsMatch(frequency.Text, @"^2[45][.,]\d+Hz$")), reading.Text + " " + frequency.Text);

                    // Raw ADC words scaled by the head's coefficients (KK).
                    Ui.Click(sensor, "button4");
                    Assert.True(Ui.WaitFor(() => mode.Text == "PYRO_BINARY_ADC_RAW"));
                    // Clearing the label makes the wait below see a value written in raw mode, not
                    // one left over from the ASCII modes.
                    reading.Text = "";
                    Assert.True(Ui.WaitFor(energy), reading.Text);

                    // Without pulses the meter sends nothing in mode 5; packets are fed as read,
                    // once the labels' half-second refresh has passed.
                    pyro.Meter.Handle("XZ$TT 0");
                    Ui.Pump(600);
                    // Bytes appended to the window's own receive buffer are parsed as if the meter
                    // had sent them.
                    List<byte> received = Ui.Get<List<byte>>(sensor, "ReceivedRawData");
                    // A second packet with one record, 24 bytes in all: 16 of header and 8 of
                    // record.
                    byte[] second = Packet(Record(0, 2000, 8.5E-3f));
                    // Noise comes first: lone FE bytes and a 55 AA pair without the full header
                    // run, which the parser has to skip.
                    received.AddRange(new byte[] { 0x2A, 0xFE, 0x0D, 0xFE, 0xFE, 0x55, 0xAA, 0x0A });
                    // One packet with a type-10 record holding 40 and a type-0 record holding
                    // 7.5E-3; the test expects 7.500mJ as the reading and 40 Hz as the frequency.
                    received.AddRange(Packet(Record(10, 1000, 40f), Record(0, 1000, 7.5E-3f)));
                    // Only 20 of the 24 bytes arrive, missing the float's four bytes, so this
                    // packet must wait for the rest.
                    received.AddRange(second.Take(20));
                    Assert.True(Ui.WaitFor(() => reading.Text == "7.500mJ" && Regex.IsMatch(frequency.Text, @"^40[.,]0+Hz$")), reading.Text + " " + frequency.Text);
                    Ui.Pump(600);
                    // After another refresh the reading still shows the first packet, so the
                    // incomplete one was not used.
                    Assert.Equal("7.500mJ", reading.Text);
                    received.AddRange(second.Skip(20));
                    Assert.True(Ui.WaitFor(() => reading.Text == "8.500mJ"), reading.Text);
                    Assert.Equal("PYRO_BINARY_CALC", mode.Text);
                    Assert.Empty(Ui.Messages);
                });
            }
        }

        /// <summary>A binary continuous-send packet of mode 4 holding the records.</summary>
        private static byte[] Packet(params byte[][] records)
        {
            int length = records.Sum(r => r.Length);
            // Eight FE bytes, then 55 AA 55 AA, the mode byte 4, the records' total length low
            // byte first, and a zero; two records give a length of 16, so the bytes are 16 and 0.
            byte[] header = { 0xFE, 0xFE, 0xFE, 0xFE, 0xFE, 0xFE, 0xFE, 0xFE, 0x55, 0xAA, 0x55, 0xAA, 4, (byte)length, (byte)(length >> 8), 0 };
            return header.Concat(records.SelectMany(r => r)).ToArray();
        }

        private static byte[] Record(byte type, uint stamp, float value)
        {
            // The type, then the stamp's low three bytes low first (a stamp above 0xFFFFFF loses
            // its top byte), then the float in BitConverter's platform byte order.
            return new[] { type, (byte)stamp, (byte)(stamp >> 8), (byte)(stamp >> 16) }.Concat(BitConverter.GetBytes(value)).ToArray();
        }

        /// <summary>A reading such as "2.500mW" in watts (or joules).</summary>
        private static double Watts(string text)
        {
            Match m = Regex.Match(text, @"^([\d.,]+)([mun]?)[WJ]$");
            Assert.True(m.Success, text);
            // The prefix's position in " mun" gives the power of 1000: "2.500mW" has m at index 1,
            // so 2.5 / 1000 = 0.0025; with no prefix, IndexOf of the empty string is 0 and the
            // value is divided by 1.
            return double.Parse(m.Groups[1].Value.Replace(',', '.'), CultureInfo.InvariantCulture) / Math.Pow(1000, " mun".IndexOf(m.Groups[2].Value));
        }
    }
}
