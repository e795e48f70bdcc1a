using System.Reflection;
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
            using (TestMeter meter = new TestMeter())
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
                    typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(command, new object[] { new KeyEventArgs(Keys.Return) });
                    Assert.Equal("*EA1.20\r", reply.Text);

                    // The UDP send is asynchronous: Send shows the last datagram received
                    // (the whole reply, with its line end), which may be the previous one.
                    sensor.UDP_CommandEnCheckBox.Checked = true;
                    Assert.True(sensor.UDP_CommandEnCheckBox.Checked);
                    command.Text = "DN";
                    Ui.Click(sensor, "SendCommButton");
                    Ui.Pump(500);
                    Ui.Click(sensor, "SendCommButton");
                    Assert.Equal(meter.Meter.Handle("DN") + "\r\n", reply.Text);
                    Assert.Empty(Ui.Messages);
                });
            }
        }
    }
}
