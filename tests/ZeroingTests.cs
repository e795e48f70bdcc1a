/*
 * Drives the zeroing form three times against one meter: a run left to finish and then saved, a
 * run exited while in progress, and a run exited right after starting. All three runs share the
 * message list, so the checks count messages across runs: one after saving, a second after the
 * abort, and still two at the end.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using SelsaRa;
using Xunit;

namespace DalviTor.Tests
{
    public class ZeroingTests
    {
        [Fact]
        public void ZeroingShowsSecondsCompletesAndSavesAndExitWhileZeroingAborts()
        {
            using (TestMeter meter = new TestMeter())
            {
                Ui.Run(() =>
                {
                    SensorWindow sensor = meter.Connect();
                    Button startStop = Ui.Get<Button>(sensor, "StartStopButton");

                    ZeroingForm zeroing = Open(sensor);
                    Label status = Ui.Get<Label>(zeroing, "ZeroingStatusLabel");
                    Label seconds = Ui.Get<Label>(zeroing, "TimerLabel");
                    Assert.Equal("Start", startStop.Text);
                    Ui.Click(zeroing, "StartZeroingButton");
                    Button save = Ui.Get<Button>(zeroing, "SaveZeroingButton");
                    // Collects each distinct seconds text while the label is visible, until Save
                    // is enabled at completion.
                    List<string> shown = new List<string>();
                    Assert.True(Ui.WaitFor(() =>
                    {
                        if (seconds.Visible && !shown.Contains(seconds.Text))
                            shown.Add(seconds.Text);
                        return save.Enabled;
                    }));
                    Assert.Equal("Zeroing completed", status.Text);
                    Assert.Contains("01", shown);
                    Assert.Contains("02", shown);
                    Ui.Click(zeroing, "SaveZeroingButton");
                    Assert.True(zeroing.IsDisposed);
                    // Saving closes the form, shows a single message and starts measuring, which
                    // was stopped before.
                    Assert.Equal(new[] { "Zeroing saved \rQuitting zeroing mode" }, Ui.Messages);
                    Assert.Equal("Stop", startStop.Text);

                    zeroing = Open(sensor);
                    status = Ui.Get<Label>(zeroing, "ZeroingStatusLabel");
                    Ui.Click(zeroing, "StartZeroingButton");
                    Assert.True(Ui.WaitFor(() => status.Text == "Zeroing in progress"));
                    Assert.Equal("*ZEROING IN PROGRESS", meter.Meter.Handle("ZQ"));
                    Ui.Click(zeroing, "ExitZeroingButton");
                    // Exit during zeroing leaves the form open at first; it must close within the
                    // wait that follows.
                    Assert.False(zeroing.IsDisposed);
                    Assert.True(Ui.WaitFor(() => zeroing.IsDisposed, 5000));
                    Assert.Equal("Zeroing aborted \r Quit zeroing mode", Ui.Messages[1]);
                    Assert.Equal("*ZEROING FAILED", meter.Meter.Handle("ZQ"));
                    Assert.Equal("Stop", startStop.Text);

                    // Exit before the first step closes the form and leaves the meter alone.
                    zeroing = Open(sensor);
                    Ui.Click(zeroing, "StartZeroingButton");
                    Ui.Click(zeroing, "ExitZeroingButton");
                    Assert.True(zeroing.IsDisposed);
                    Ui.Pump(1500);
                    // The ZQ reply is still the failure left by the earlier abort, and no further
                    // message appears.
                    Assert.Equal("*ZEROING FAILED", meter.Meter.Handle("ZQ"));
                    Assert.Equal(2, Ui.Messages.Count);
                });
            }
        }

        private static ZeroingForm Open(SensorWindow sensor)
        {
            // Clicking the menu item opens a new ZeroingForm, which is returned.
            Ui.Click(sensor, "Zeroing_ToolStripMenuItem");
            return Ui.Find<ZeroingForm>();
        }
    }
}
