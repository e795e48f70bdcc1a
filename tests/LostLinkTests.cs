/*
 * Checks how a sensor window handles a lost link to a TestMeter, with each test running on the UI
 * thread inside Ui.Run. Disposing or restarting the meter while Ui.WaitFor pumps messages makes
 * the window reconnect by itself. After three tries it shows a message box, which takes its answer
 * from Ui.Answer in queued order. The box's text goes into Ui.Messages for the final checks.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SelsaRa;
using Xunit;

namespace DalviTor.Tests
{
    public class LostLinkTests
    {
        [Fact]
        public void LostLinkReconnectsByItselfRetryWithTheMeterBackResumesAndAbortCloses()
        {
            using (TestMeter meter = new TestMeter())
            {
                Ui.Run(() =>
                {
                    SensorWindow sensor = meter.Connect();
                    Label reading = Ui.Get<Label>(sensor, "MeasurementValueLabel");
                    // A meter started without --value reads between 1.4 and 1.6 mW in the
                    // measurement tests, so the first reading starts with "1.".
                    Assert.True(Ui.WaitFor(() => reading.Text.StartsWith("1.")), reading.Text);

                    // The meter restarts on the same address, now reading 4.5 mW.
                    meter.Restart("--value", "4.5E-3");
                    // Restart stops the old meter and starts a new one at the same address, so the
                    // reading can only change after an automatic reconnect. No message box may
                    // appear for it.
                    Assert.True(Ui.WaitFor(() => reading.Text.StartsWith("4.") && reading.Text.EndsWith("mW"), 20000), reading.Text);
                    Assert.Empty(Ui.Messages);

                    // Away through the three tries, back for Retry: measuring and the file flush resume.
                    meter.Meter.Dispose();
                    Label status = Ui.Get<Label>(sensor, "CommandTexLabel");
                    Assert.True(Ui.WaitFor(() => status.Text.EndsWith("try Auto Reconnect 3"), 20000), status.Text);
                    meter.Restart("--value", "7.5E-3");
                    // The meter is back before the box after the third try is answered, so Retry
                    // reconnects and the 7.5 mW reading proves it.
                    Ui.Answer(DialogResult.Retry);
                    Assert.True(Ui.WaitFor(() => reading.Text.StartsWith("7.") && reading.Text.EndsWith("mW"), 20000), reading.Text);
                    Assert.Equal("Stop", Ui.Get<Button>(sensor, "StartStopButton").Text);
                    Assert.True(Ui.Get<Timer>(sensor, "TimerFileFlush").Enabled);

                    meter.Meter.Dispose();
                    Ui.Answer(DialogResult.Abort);
                    // Abort on the second loss closes the window; 30 s covers three more tries
                    // plus the close.
                    Assert.True(Ui.WaitFor(() => sensor.IsDisposed, 30000));
                    Assert.Equal(new[] { "Lost connection : " + meter.Address, "Lost connection : " + meter.Address }, Ui.Messages);
                    Assert.Null(Ui.Find<SensorWindow>());
                });
            }
        }

        [Fact]
        public void ThreeAutoTriesPrecedeEachQuestionRetryTriesAgainAndIgnoreLeavesTheWindowIdle()
        {
            using (TestMeter meter = new TestMeter())
            {
                Ui.Run(() =>
                {
                    SensorWindow sensor = meter.Connect();
                    Label reading = Ui.Get<Label>(sensor, "MeasurementValueLabel");
                    Assert.True(Ui.WaitFor(() => reading.Text.EndsWith("mW")), reading.Text);

                    meter.Dispose();
                    // Retry answers the first box and Ignore the second, so two messages appear
                    // only after two rounds of three tries each.
                    Ui.Answer(DialogResult.Retry, DialogResult.Ignore);
                    Assert.True(Ui.WaitFor(() => Ui.Messages.Count == 2, 40000));
                    // The extra pump shows that Ignore leads to no third box, while the window
                    // stays open and idle.
                    Ui.Pump(1500);
                    Assert.Equal(2, Ui.Messages.Count);
                    Assert.False(sensor.IsDisposed);
                    Assert.Equal("IDLE", Ui.Get<object>(sensor, "ConnectState").ToString());
                    Assert.False(Ui.Get<Timer>(sensor, "TimerStartMeasuremen").Enabled);

                    sensor.Close();
                    string log = File.ReadAllText(meter.Files + ".log");
                    // Tries are numbered 1 to 3 in each round, so the count starts again after
                    // Retry.
                    Assert.Equal(new[] { "1", "2", "3", "1", "2", "3" },
                        Regex.Matches(log, @"try Auto Reconnect (\d+)").Cast<Match>().Select(m => m.Groups[1].Value));
                });
            }
        }
    }
}
