/*
 * Checks water-flow readings on two simulated meters. The first test reads the power, inlet,
 * outlet and flow labels, switches the outlet offset on and off, repeats it after a restart, and
 * then drives the power calculator. The second checks which labels turn red when the value is past
 * the limits. Text is parsed with the current culture, so each pattern accepts a point or a comma
 * as the decimal mark.
 */
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SelsaRa;
using Xunit;

namespace DalviTor.Tests
{
    /// <summary>
    /// Job 17: water-flow heads on WFM and WFA meters, their limits, temperature offset and the
    /// power calculator.
    /// </summary>
    public class WaterFlowTests
    {
        [Fact]
        public void WaterFlowReadingsOffsetAndCalculator()
        {
            using (TestMeter meter = new TestMeter("--class", "WM", "--head", "WM", "--value", "300"))
            {
                Ui.Run(() =>
                {
                    SensorWindow sensor = meter.Connect();
                    Label power = Ui.Get<Label>(sensor, "MeasurementValueLabel");
                    Label temperature = Ui.Get<Label>(sensor, "AdditionalData1"), outlet = Ui.Get<Label>(sensor, "AdditionalData2");
                    Label flow = Ui.Get<Label>(sensor, "AdditionalData3");
                    // The value 300 must show as 290 to 309 W, with or without decimals.
                    Assert.True(Ui.WaitFor(() => Regex.IsMatch(power.Text, @"^(29\d|30\d)([.,]\d*)?W$")), power.Text);
                    Assert.Matches(@"^2[23][.,]\d\d°C$", temperature.Text);
                    // Strips the unit, so "2.00 l/m" parses to 2.00, inside the 1.97 to 2.03 band.
                    Assert.InRange(Number(flow.Text.Replace(" l/m", "")), 1.97, 2.03);
                    Assert.Equal(Color.Black, flow.ForeColor);
                    Assert.Equal(Color.Black, power.ForeColor);

                    // The outlet sensor reads 1.5 C high; the offset button measures and clears it.
                    Button offset = Ui.Get<Button>(sensor, "SetMeasurementValueButton");
                    Assert.Equal("Offset\n0.00°C", offset.Text);
                    double before = Celsius(outlet.Text);
                    offset.PerformClick();
                    // Substring(1) drops the leading character of the reply, so a reply such as
                    // *1500 yields 1500 and passes.
                    Assert.InRange(int.Parse(meter.Meter.Handle("OT").Substring(1)), 1490, 1510);
                    Assert.Matches(@"^Offset\n1[.,]50°C$", offset.Text);
                    // Once the offset is on, the displayed outlet temperature must fall by more
                    // than 1.2 °C from the reading taken before the click.
                    Assert.True(Ui.WaitFor(() => Celsius(outlet.Text) < before - 1.2), outlet.Text);
                    offset.PerformClick();
                    Assert.Equal("*0", meter.Meter.Handle("OT"));
                    Assert.Equal("Offset\n0.00°C", offset.Text);

                    // After a reconnect one click still switches the offset on, with one command.
                    meter.Restart("--class", "WM", "--head", "WM", "--value", "400");
                    // The power label must follow the restarted meter's value of 400, reading 390
                    // to 409 W, before the offset is clicked again.
                    Assert.True(Ui.WaitFor(() => Regex.IsMatch(power.Text, @"^(39\d|40\d)([.,]\d*)?W$"), 20000), power.Text);
                    offset.PerformClick();
                    Assert.InRange(int.Parse(meter.Meter.Handle("OT").Substring(1)), 1490, 1510);

                    Ui.Click(sensor, "StartStopButton");
                    Ui.Click(sensor, "calculatorToolStripMenuItem");
                    Calculator calculator = Ui.Find<Calculator>();
                    TextBox tIn = Ui.Get<TextBox>(calculator, "T_IN_TextBox"), tOut = Ui.Get<TextBox>(calculator, "T_OUT_TextBox");
                    TextBox rate = Ui.Get<TextBox>(calculator, "FlowTextBox");
                    Label result = Ui.Get<Label>(calculator, "PowerLabel");
                    // The calculator opens filled with the sensor's last inlet, outlet and flow
                    // readings, without their units.
                    Assert.Equal(temperature.Text, tIn.Text + "°C");
                    Assert.Equal(outlet.Text, tOut.Text + "°C");
                    Assert.Equal(flow.Text, rate.Text + " l/m");
                    // The result is 4186 times the flow divided by 60, times the outlet minus the
                    // inlet, formatted to two decimals.
                    Assert.Equal((4186 * Number(rate.Text) / 60 * (Number(tOut.Text) - Number(tIn.Text))).ToString("0.00"), result.Text);
                    tIn.Text = "20";
                    tOut.Text = "21";
                    rate.Text = "6";
                    // Traced: 4186 * 6 / 60 * (21 - 20) = 418.6, shown as 418.60 in the current
                    // culture.
                    Assert.Equal(418.60.ToString("0.00"), result.Text);
                    rate.Text = "six";
                    Assert.Equal("Not a number", result.Text);
                    Assert.Equal(Color.Red, result.ForeColor);
                    // A rate that is not a number only changes the result label; no message is
                    // shown.
                    Assert.Empty(Ui.Messages);
                    sensor.Close();
                    string log = File.ReadAllText(meter.Files + ".log");
                    // The log must hold exactly three lines ending in $OT 2[CR] or $OT 1 0[CR],
                    // one for each of the three offset clicks, so the click after the restart adds
                    // only one.
                    Assert.Equal(3, Regex.Matches(log, @",\$OT (2|1 0)\[CR\]\r?$", RegexOptions.Multiline).Count);
                });
            }
        }

        [Fact]
        public void ReadingsBeyondTheMeterLimitsTurnRed()
        {
            // The WFA meter's limits: power 5000 W, outlet minus inlet 20 C; flow 1 to 10 l/min.
            using (TestMeter meter = new TestMeter("--class", "FM", "--head", "WM", "--value", "6000"))
            {
                Ui.Run(() =>
                {
                    SensorWindow sensor = meter.Connect();
                    Label power = Ui.Get<Label>(sensor, "MeasurementValueLabel");
                    Assert.True(Ui.WaitFor(() => power.Text.EndsWith("kW")), power.Text);
                    // 6000 is above the 5000 W limit, so the value is shown in kW and in red.
                    Assert.Equal(Color.Red, power.ForeColor);
                    Assert.Equal(Color.Red, Ui.Get<Label>(sensor, "AdditionalData1").ForeColor);
                    Assert.Equal(Color.Red, Ui.Get<Label>(sensor, "AdditionalData2").ForeColor);
                    // Of the four labels, only the flow label stays black.
                    Assert.Equal(Color.Black, Ui.Get<Label>(sensor, "AdditionalData3").ForeColor);
                });
            }
        }

        /// <summary>
        /// Throws FormatException on text that is not a number, so a label in an unexpected format
        /// fails the test.
        /// </summary>
        private static double Number(string text)
        {
            return double.Parse(text, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Removes the unit, so "23.45°C" parses to 23.45.
        /// </summary>
        private static double Celsius(string text)
        {
            return Number(text.Replace("°C", ""));
        }
    }
}
