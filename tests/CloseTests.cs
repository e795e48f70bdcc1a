/*
 * Closes a streaming sensor window that has a chart open, then checks that the chart is disposed,
 * the window's three file fields are cleared, QU and its reply end the log, and none of the three
 * files stays locked.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SelsaRa;
using Xunit;

namespace DalviTor.Tests
{
    public class CloseTests
    {
        [Fact]
        public void ClosingASensorWindowSendsQuAndClosesItsFilesAndItsChart()
        {
            using (TestMeter meter = new TestMeter())
            {
                string logs = meter.Files;
                Chart chart = null;
                Ui.Run(() =>
                {
                    SensorWindow sensor = meter.Connect();
                    Label reading = Ui.Get<Label>(sensor, "MeasurementValueLabel");
                    // A first reading starting with "1." shows data is flowing before the close.
                    Assert.True(Ui.WaitFor(() => reading.Text.StartsWith("1.")), reading.Text);
                    Ui.Click(sensor, "OpenChartButton");
                    chart = sensor.GraphsChart;
                    Assert.True(chart.Visible);
                    sensor.Close();
                    Assert.True(chart.IsDisposed);
                    Assert.DoesNotContain(chart, Application.OpenForms.Cast<Form>());
                    Assert.Null(sensor.SensorBufferFile);
                    Assert.Null(sensor.SensorDataFileCSV);
                    Assert.Null(sensor.DebugDataFileCSV);
                });
                // The flush timer stops before QU, so the reply is on disk only if the log was closed.
                Assert.EndsWith("$QU[CR][LF]*OK[CR][LF]", File.ReadAllLines(logs + ".log").Last());
                foreach (string file in new[] { logs + ".log", logs + ".csv", logs + "Debug.csv" })
                    using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
            }
        }
    }
}
