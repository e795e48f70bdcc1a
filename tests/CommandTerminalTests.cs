/*
 * Exercises the command terminal of a sensor window connected to a TestMeter started with "--head"
 * and "PY", under a shown MainWindow with debug mode on. Commands go out by button and by the
 * Return key, then while continuous mode 2 streams, then over UDP. The log read after the window
 * closes must hold exactly two RR commands.
 */
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SelsaRa;
using Xunit;

namespace DalviTor.Tests
{
    public class CommandTerminalTests
    {
        [Fact]
        public void TypedCommandShowsTheReplyAndTestModeSendsItOverUdp()
        {
            using (TestMeter meter = new TestMeter("--head", "PY"))
            {
                Ui.Run(() =>
                {
                    MainWindow main = new MainWindow();
                    main.Show();
                    GlobalFunctions.DebugModeEn = true;
                    SensorWindow sensor = meter.Connect(main);
                    TextBox command = Ui.Get<TextBox>(sensor, "CommandStringTextBox");
                    Label reply = Ui.Get<Label>(sensor, "CommandReply");

                    command.Text = "DN";
                    Ui.Click(sensor, "SendCommButton");
                    Assert.Equal(meter.Meter.Handle("DN") + "\r", reply.Text);
                    command.Text = "VE";
                    // OnKeyDown is protected, so reflection raises the Return key as if it were
                    // typed into the box.
                    typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(command, new object[] { new KeyEventArgs(Keys.Return) });
                    Assert.Equal("*EA1.20\r", reply.Text);

                    // Each Send reaches the meter once, also while the pyro streams and a nested CS 1 stops it first.
                    Ui.Click(sensor, "StartCS_mode2_Button");
                    // The mode 2 button puts the sensor into REGULAR_ASCII continuous sending, the
                    // state in which RR is sent next.
                    Assert.Equal(SensorWindow.ContinuousSendMode.REGULAR_ASCII, sensor.currentSensor.CS_Mode);
                    command.Text = "RR";
                    Ui.Click(sensor, "SendCommButton");
                    // Two clicks, so the log check at the end expects two RR lines.
                    Ui.Click(sensor, "SendCommButton");

                    // The UDP reply (the whole datagram, with its line end) shows once it arrives.
                    sensor.UDP_CommandEnCheckBox.Checked = true;
                    Assert.True(sensor.UDP_CommandEnCheckBox.Checked);
                    command.Text = "DN";
                    Ui.Click(sensor, "SendCommButton");
                    // Over UDP the reply keeps its full line end, so "\r\n" follows the meter's
                    // reply rather than the single "\r" of the earlier replies.
                    Assert.True(Ui.WaitFor(() => reply.Text == meter.Meter.Handle("DN") + "\r\n", 3000), reply.Text);
                    Assert.Empty(Ui.Messages);
                    sensor.Close();
                    string log = File.ReadAllText(meter.Files + ".log");
                    // Multiline mode lets $ match at each line end, and the optional \r allows for
                    // CRLF line ends in the log.
                    Assert.Equal(2, Regex.Matches(log, @",\$RR\[CR\]\r?$", RegexOptions.Multiline).Count);
                });
            }
        }
    }
}
