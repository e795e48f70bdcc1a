using System.Windows.Forms;
using SelsaRa;
using Xunit;

namespace DalviTor.Tests
{
    public class ConnectTests
    {
        [Fact]
        public void ConnectTitlesTheWindowAndStartsMeasuring()
        {
            using (TestMeter meter = new TestMeter())
            {
                Ui.Run(() =>
                {
                    MainWindow main = new MainWindow();
                    main.Show();
                    SensorWindow sensor = meter.Connect(main);
                    Assert.NotNull(sensor);
                    Assert.Contains("(F/W:1.20)", sensor.Text);
                    Assert.Contains("Sensor:", sensor.Text);
                    Label reading = Ui.Get<Label>(sensor, "MeasurementValueLabel");
                    Assert.True(Ui.WaitFor(() => reading.Text.EndsWith("mW")), reading.Text);
                    Assert.Equal("Stop", Ui.Get<Button>(sensor, "StartStopButton").Text);
                });
            }
        }
    }
}
