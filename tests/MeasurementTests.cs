/*
 * Checks readings, statistics, log files and energy modes against meters started with options such
 * as --value and --head. Each test connects through TestMeter and polls labels with Ui.WaitFor
 * until the expected text arrives, since readings come in asynchronously. File checks run after
 * Ui.Run, when every window has been closed.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SelsaRa;
using Xunit;

namespace DalviTor.Tests
{
    public class MeasurementTests
    {
        [Fact]
        public void PowerIsShownWithStatisticsAndLoggedWithTenOlderCopies()
        {
            using (TestMeter meter = new TestMeter("--value", "2.5E-3"))
            {
                string logs = meter.Files;
                // Seeds a live log plus ten numbered copies, so the shift that connecting performs
                // can be traced.
                File.WriteAllText(logs + ".csv", "live");
                for (int i = 1; i <= 10; i++)
                    File.WriteAllText(logs + "_" + i + ".csv", "old" + i);
                Ui.Run(() =>
                {
                    SensorWindow sensor = meter.Connect();
                    Label reading = Ui.Get<Label>(sensor, "MeasurementValueLabel");
                    Label average = Ui.Get<Label>(sensor, "AveragePrintLabel");
                    // A 5 s statistics window lets the average and standard deviation fill soon.
                    Ui.Get<ComboBox>(sensor, "StatisticTimeChoiceComboBox").SelectedItem = "5";
                    Label stdev = Ui.Get<Label>(sensor, "STDevPrintLabel");
                    // The standard deviation of a steady 2.5 mW reading is small enough to print
                    // in microwatts.
                    Assert.True(Ui.WaitFor(() => average.Text.StartsWith("2.") && stdev.Text.EndsWith("uW")), average.Text + " " + stdev.Text);
                    Assert.Matches(@"^2\.\d\d\dmW$", reading.Text);
                    foreach (string name in new[] { "AveragePrintLabel", "MinimumPrintLabel", "MaximumPrintLabel" })
                        Assert.Matches(@"^2\.\d\d\dmW$", Ui.Get<Label>(sensor, name).Text);
                    sensor.Close();
                });
                // Each copy moves up one place: the live file becomes _1 and old9 becomes _10, so
                // old10 is dropped and ten copies remain.
                Assert.Equal("live", File.ReadAllText(logs + "_1.csv"));
                Assert.Equal("old9", File.ReadAllText(logs + "_10.csv"));
                string[] rows = File.ReadAllLines(logs + ".csv");
                // The new log holds values in watts, so 2.5E-3 appears with the ",W" unit column.
                Assert.Contains(rows, row => row.EndsWith(",W") && row.Contains("E-3"));
                Assert.Contains(File.ReadAllLines(logs + ".log"), line => line.Contains("$SP[CR]"));
            }
        }

        [Fact]
        public void EveryListedStatisticsWindowGivesStatisticsAndABadOneFallsBackToOneSecond()
        {
            using (TestMeter meter = new TestMeter())
            {
                Ui.Run(() =>
                {
                    SensorWindow sensor = meter.Connect();
                    ComboBox window = Ui.Get<ComboBox>(sensor, "StatisticTimeChoiceComboBox");
                    Label average = Ui.Get<Label>(sensor, "AveragePrintLabel");
                    foreach (string choice in new[] { "3600", "All samples" })
                    {
                        // Each listed window gets 2.2 s of pumping, enough for at least one
                        // average near the meter's default 1.5 mW.
                        window.SelectedItem = choice;
                        Ui.Pump(2200);
                        Assert.Matches(@"^1\.[45]\d\dmW$", average.Text);
                    }
                    // Zero is outside the allowed 1 to 3600, so a message names the range and the
                    // box falls back to 1.
                    window.Text = "0";
                    Assert.True(Ui.WaitForMessage("allowed values: whole numbers from 1 to 3600"));
                    Assert.Equal("1", window.Text);
                });
            }
        }

        [Fact]
        public void ThermalEnergyWalksItsStatesAndPyroEnergyComesFromTheBinaryStream()
        {
            // Both meters are connected from one main window, so two sensor windows run side by
            // side.
            using (TestMeter thermal = new TestMeter("--value", "0.25"))
            using (TestMeter pyro = new TestMeter("--head", "PY", "--value", "1.2E-3"))
            {
                Ui.Run(() =>
                {
                    MainWindow main = new MainWindow();
                    main.Show();
                    SensorWindow sensor = thermal.Connect(main);
                    // The click switches the thermal meter to energy, and the state label then
                    // passes through its states.
                    Ui.Click(sensor, "SetMeasurementValueButton");
                    Label state = Ui.Get<Label>(sensor, "AdditionalData1");
                    Label reading = Ui.Get<Label>(sensor, "MeasurementValueLabel");
                    var seen = new System.Collections.Generic.List<string>();
                    Assert.True(Ui.WaitFor(() =>
                    {
                        // Each poll records a state text not seen before, so the list keeps the
                        // order in which states first appeared.
                        if (!seen.Contains(state.Text)) seen.Add(state.Text);
                        return reading.Text.StartsWith("2") && reading.Text.EndsWith("mJ");
                    }), reading.Text);
                    // Empty texts are dropped, and the first three states must come in this order.
                    Assert.Equal(new[] { "WAIT", "READY", "INTEGRATION" }, seen.Where(text => text != "").Take(3));
                    // Once in energy mode, the button offers the switch back to power.
                    Assert.Equal("Power", Ui.Get<Button>(sensor, "SetMeasurementValueButton").Text);

                    SensorWindow pyroSensor = pyro.Connect(main);
                    Label pyroReading = Ui.Get<Label>(pyroSensor, "MeasurementValueLabel");
                    Label frequency = Ui.Get<Label>(pyroSensor, "AdditionalData3");
                    // A PY head reports energy in millijoules plus a frequency, and both must show
                    // before the wait ends.
                    Assert.True(Ui.WaitFor(() => pyroReading.Text.EndsWith("mJ") && pyroReading.Text.StartsWith("1.") && frequency.Text == "10.00Hz"), pyroReading.Text + " " + frequency.Text);
                    Assert.Contains("PYRO_BINARY_CALC", Ui.Get<Label>(pyroSensor, "CS_mode_label").Text);
                });
            }
        }

        [Fact]
        public void OverSerialPyroEnergyIsPolledWithItsFrequency()
        {
            using (TestMeter pyro = new TestMeter("--head", "PY", "--serial", "COM9", "--value", "1.2E-3"))
            {
                Ui.Run(() =>
                {
                    MainWindow main = new MainWindow();
                    main.Show();
                    // The port name is given directly, so the window uses the serial link rather
                    // than telnet.
                    SensorWindow sensor = main.OpenSensorWindow("COM9");
                    Label reading = Ui.Get<Label>(sensor, "MeasurementValueLabel");
                    Label frequency = Ui.Get<Label>(sensor, "AdditionalData3");
                    Assert.True(Ui.WaitFor(() => reading.Text.StartsWith("1.") && reading.Text.EndsWith("mJ") && frequency.Text == "10.00Hz"), reading.Text + " " + frequency.Text);
                    // Handle sends a command straight to the meter and returns its reply; after
                    // the window's polling, the meter answers HS with "*0".
                    Assert.Equal("*0", pyro.Meter.Handle("HS"));
                });
            }
        }
    }
}
