/*
 * Drives a sensor window against a TestMeter inside Ui.Run, checking that the chart plots readings
 * as they arrive and that the device setup view lists the meter's replies. The second test then
 * disposes the meter mid-session and expects exactly one error message, with none added after the
 * window closes.
 */
using System;
using System.Windows.Forms;
using SelsaRa;
using Xunit;

namespace DalviTor.Tests
{
    /// <summary>
    /// Jobs 15 and 16: the live chart and the device setup view.
    /// </summary>
    public class ChartAndSetupViewTests
    {
        [Fact]
        public void ChartPlotsTheReadingsLiveAndClosingReenablesItsButton()
        {
            using (TestMeter meter = new TestMeter())
            {
                Ui.Run(() =>
                {
                    SensorWindow sensor = meter.Connect();
                    Button open = Ui.Get<Button>(sensor, "OpenChartButton");
                    open.PerformClick();
                    // The button stays disabled while the chart is open and must be enabled again
                    // after Close below.
                    Assert.False(open.Enabled);
                    Chart chart = sensor.GraphsChart;
                    Assert.True(chart.Visible);
                    ZedGraph.CurveItem line = chart.myGraphControl.GraphPane.CurveList[0];
                    Assert.Equal("Power(W)", line.Label.Text);
                    int before = line.Points.Count;
                    // Counting from the current size means more than five new points must arrive
                    // within 5000 ms, not just ones already plotted; the message shows the count
                    // on failure.
                    Assert.True(Ui.WaitFor(() => line.Points.Count > before + 5, 5000), line.Points.Count.ToString());
                    Assert.InRange(line.Points[line.Points.Count - 1].Y, 1.4E-3, 1.6E-3);
                    chart.Close();
                    // Pumping messages for 100 ms lets the close handling run before the button is
                    // checked again.
                    Ui.Pump(100);
                    Assert.True(open.Enabled);
                });
            }
        }

        [Fact]
        public void SetupViewShowsTheMeterSetupAndReportsAnErrorWhenTheMeterIsGone()
        {
            using (TestMeter meter = new TestMeter())
            {
                Ui.Run(() =>
                {
                    SensorWindow sensor = meter.Connect();
                    string setup = null;
                    // The handler is registered before the menu click so it is in place when the
                    // setup view opens; it copies the text and closes the view.
                    Ui.When<SensorSetupDisplayView>(view =>
                    {
                        setup = Ui.Get<TextBox>(view, "SetupTextBox").Text;
                        view.Close();
                    });
                    Ui.Click(sensor, "deviceToolStripMenuItem");
                    foreach (string query in new[] { "VE", "II", "DN", "HI", "AR", "AW", "MM" })
                        Assert.Contains(query + ":\t" + meter.Meter.Handle(query).Trim() + Environment.NewLine, setup);
                    // Streaming keeps running after the setup read, as the button still offers
                    // Stop.
                    Assert.Equal("Stop", Ui.Get<Button>(sensor, "StartStopButton").Text);
                    Assert.Empty(Ui.Messages);

                    meter.Dispose();
                    Ui.Click(sensor, "deviceToolStripMenuItem");
                    Assert.True(Ui.WaitForMessage("Read Setup Information Error!"));
                    // Closed, the window asks nothing more about the lost meter.
                    sensor.Close();
                    // Three seconds of pumping give any later query time to raise a second message
                    // before the list is compared.
                    Ui.Pump(3000);
                    Assert.Equal(new[] { "Read Setup Information Error!" }, Ui.Messages);
                });
            }
        }
    }
}
