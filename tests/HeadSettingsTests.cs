/*
 * Checks that changing a sensor window's controls sets the matching mode or setting on simulated
 * thermal, photodiode (--head SI) and pyro (--head PY) meters. After each change the test queries
 * the simulated meter directly with Handle and compares its reply text, so the window's command
 * and the meter's resulting state are checked together. Several tests open more than one sensor
 * window from one main window, and each test runs its UI inside Ui.Run.
 */
using System.Linq;
using System.Windows.Forms;
using SelsaRa;
using Xunit;

namespace DalviTor.Tests
{
    public class HeadSettingsTests
    {
        [Fact]
        public void ToggleThresholdAndLowFrequencyPowerChangeTheMetersMode()
        {
            using (TestMeter thermal = new TestMeter())
            using (TestMeter photodiode = new TestMeter("--head", "SI"))
            {
                Ui.Run(() =>
                {
                    MainWindow main = new MainWindow();
                    main.Show();
                    SensorWindow sensor = thermal.Connect(main);
                    // One button switches between measurement modes; the test expects it to read
                    // Energy once the meter is back in mode 2.
                    Button toggle = Ui.Get<Button>(sensor, "SetMeasurementValueButton");
                    toggle.PerformClick();
                    // After the first click MM answers *3; after the second it answers *2 again.
                    Assert.Equal("*3", thermal.Meter.Handle("MM"));
                    ComboBox threshold = Ui.Get<ComboBox>(sensor, "ThresholdComboBox");
                    // The thermal threshold starts at MEDIUM, and choosing HIGH is read back by ET
                    // as *3.
                    Assert.Equal("MEDIUM", threshold.Text);
                    threshold.SelectedItem = "HIGH";
                    Assert.Equal("*3", thermal.Meter.Handle("ET"));
                    toggle.PerformClick();
                    Assert.Equal("*2", thermal.Meter.Handle("MM"));
                    Assert.Equal("Energy", toggle.Text);
                    // Back in mode 2, the reading returns to milliwatts.
                    Assert.True(Ui.WaitFor(() => Ui.Get<Label>(sensor, "MeasurementValueLabel").Text.EndsWith("mW")));

                    SensorWindow pd = photodiode.Connect(main);
                    Button lowFreq = Ui.Get<Button>(pd, "SetMeasurementValueButton");
                    Assert.Equal("Low Freq. Power", lowFreq.Text);
                    lowFreq.PerformClick();
                    // Low-frequency power answers *16 to MM, and the window relabels its
                    // pulse-width box as a frequency box.
                    Assert.Equal("*16", photodiode.Meter.Handle("MM"));
                    Assert.Equal("LOW FREQUENCY POWER", Ui.Get<Label>(pd, "AdditionalData1").Text);
                    Assert.Equal("Frequency(Hz)", Ui.Get<GroupBox>(pd, "PulseWidthGroupBox").Text);
                    ComboBox frequency = Ui.Get<ComboBox>(pd, "PulseWidthComboBox");
                    Assert.Equal("10.000", frequency.Text);
                    frequency.SelectedItem = "20.000";
                    // The meter's value falls as the frequency rises: 20 Hz answers 50000 here,
                    // and 10 Hz answers 100000 in the refusal test.
                    Assert.Equal("*50000", photodiode.Meter.Handle("AAPC"));
                    Assert.Equal("20.000", frequency.Text);
                    lowFreq.PerformClick();
                    // A second click returns the photodiode to mode 2.
                    Assert.Equal("*2", photodiode.Meter.Handle("MM"));
                    Assert.Empty(Ui.Messages);
                });
            }
        }

        [Fact]
        public void RangeWavelengthFilterDiffuserAndPulseWidthAreSetOnTheMeterAndSaved()
        {
            using (TestMeter thermal = new TestMeter())
            using (TestMeter photodiode = new TestMeter("--head", "SI"))
            using (TestMeter pyro = new TestMeter("--head", "PY"))
            {
                Ui.Run(() =>
                {
                    MainWindow main = new MainWindow();
                    main.Show();
                    SensorWindow sensor = thermal.Connect(main);
                    Ui.Get<ComboBox>(sensor, "RangeChoice").SelectedItem = "3W";
                    Ui.Get<ComboBox>(sensor, "WavelengthsChoiceComboBox").SelectedItem = "532";
                    // Both replies are checked only by prefix, so the meter's later fields are not
                    // pinned.
                    Assert.StartsWith("* 2 AUTO", thermal.Meter.Handle("AR"));
                    Assert.StartsWith("* CONTINUOUS 190 20000 3 ", thermal.Meter.Handle("AW"));
                    Ui.Click(sensor, "SaveStartUpButton");
                    // Saving the start-up settings shows a single Saved message.
                    Assert.Equal(new[] { "Saved" }, Ui.Messages);

                    SensorWindow pd = photodiode.Connect(main);
                    ComboBox filter = Ui.Get<ComboBox>(pd, "ChoiceFilterComboBox");
                    filter.SelectedItem = "FLT";
                    Assert.Equal("* 2 OUT FLT", photodiode.Meter.Handle("FQ"));
                    Assert.Equal("Filter", Ui.Get<GroupBox>(pd, "FilterGroupBox").Text);

                    SensorWindow py = pyro.Connect(main);
                    // The pyro filter is read back with DQ, while the photodiode's is read with
                    // FQ.
                    Ui.Get<ComboBox>(py, "ChoiceFilterComboBox").SelectedItem = "IN";
                    Ui.Get<ComboBox>(py, "PulseWidthComboBox").SelectedItem = "5ms";
                    Assert.Equal("* 2 OUT IN", pyro.Meter.Handle("DQ"));
                    Assert.StartsWith("* 3 ", pyro.Meter.Handle("PL"));
                    // Still a single message, because the filter and pulse-width changes raise
                    // none.
                    Assert.Equal(new[] { "Saved" }, Ui.Messages);
                });
                // This command is sent after the windows are gone, and the range and wavelength
                // are read again; they must still match what SaveStartUpButton stored.
                thermal.Meter.Handle("RS 8");
                Assert.StartsWith("* 2 AUTO", thermal.Meter.Handle("AR"));
                Assert.StartsWith("* CONTINUOUS 190 20000 3 ", thermal.Meter.Handle("AW"));
            }
        }

        [Fact]
        public void PyroThresholdIsSentInHundredthsAndAFrequencyOutside5To100HzIsRefused()
        {
            using (TestMeter pyro = new TestMeter("--head", "PY"))
            using (TestMeter photodiode = new TestMeter("--head", "SI"))
            {
                Ui.Run(() =>
                {
                    MainWindow main = new MainWindow();
                    main.Show();
                    SensorWindow py = pyro.Connect(main);
                    ComboBox threshold = Ui.Get<ComboBox>(py, "ThresholdComboBox");
                    Assert.Equal("10%", threshold.Text);
                    threshold.SelectedItem = "25%";
                    // 25% goes to the meter as 2500, in hundredths, as the reply's first field
                    // shows.
                    Assert.Equal("* 2500 100 3000", pyro.Meter.Handle("UT"));

                    SensorWindow pd = photodiode.Connect(main);
                    // The click puts the photodiode into low-frequency power, where the box holds
                    // a frequency.
                    Ui.Click(pd, "SetMeasurementValueButton");
                    ComboBox frequency = Ui.Get<ComboBox>(pd, "PulseWidthComboBox");
                    frequency.Text = "200";
                    // OnLeave is protected, so it is invoked by reflection to run the leave check
                    // without moving focus.
                    typeof(Control).GetMethod("OnLeave", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(frequency, new object[] { System.EventArgs.Empty });
                    Assert.True(Ui.WaitForMessage("Frequency from 5-100Hz"));
                    // The refused 200 leaves the meter at the 10 Hz value, and the box text goes
                    // back to 10.000.
                    Assert.Equal("*100000", photodiode.Meter.Handle("AAPC"));
                    Assert.Equal("10.000", frequency.Text);
                });
            }
        }

        [Fact]
        public void ListPositionsMapToTheMetersSlotsAndRanges()
        {
            using (TestMeter thermal = new TestMeter())
            using (TestMeter photodiode = new TestMeter("--head", "SI"))
            {
                // The list below expects two wavelengths after this command, followed by the three
                // editing items.
                thermal.Meter.Handle("WE 2");
                Ui.Run(() =>
                {
                    MainWindow main = new MainWindow();
                    main.Show();
                    SensorWindow sensor = thermal.Connect(main);
                    ComboBox wavelengths = Ui.Get<ComboBox>(sensor, "WavelengthsChoiceComboBox");
                    Assert.Equal(new[] { "1064", "532", "Add...", "Modify...", "Remove..." }, wavelengths.Items.Cast<string>());
                    wavelengths.SelectedItem = "532";
                    Assert.StartsWith("* CONTINUOUS 190 20000 3 ", thermal.Meter.Handle("AW"));

                    SensorWindow pd = photodiode.Connect(main);
                    ComboBox ranges = Ui.Get<ComboBox>(pd, "RangeChoice");
                    Assert.Equal("3mW", ranges.Text);
                    // The selected text and the reply differ because the list position, not the
                    // text, picks the meter's range slot.
                    ranges.SelectedItem = "30uW";
                    Assert.StartsWith("* 2 300nW", photodiode.Meter.Handle("AR"));
                    Ui.Get<ComboBox>(pd, "WavelengthsChoiceComboBox").SelectedItem = "905";
                    // The photodiode's wavelengths come back as a discrete list that includes 905.
                    Assert.Equal("* DISCRETE 4 355 532 633 905 1064", photodiode.Meter.Handle("AW"));
                    Assert.Empty(Ui.Messages);
                });
            }
        }
    }
}
