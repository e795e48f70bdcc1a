/*
 * Checks the debug tools that test mode enables, using test.test in the working folder or the
 * About box's check. InTestMode creates that file around Ui.Run and deletes it afterwards. Long
 * button loops are run by ClickUntilItEnds: the click blocks until the loop's private flag is
 * cleared. Meanwhile, Windows Forms timers created before the click act on the window, which keeps
 * pumping messages, and click the button again to end the loop.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SelsaRa;
using Xunit;

namespace DalviTor.Tests
{
    public class TestModeTests
    {
        [Fact]
        public void AboutFromASensorWindowShowsTheMeterTextAndItsBoxShowsTheDebugTools()
        {
            using (TestMeter meter = new TestMeter())
            {
                Ui.Run(() =>
                {
                    MainWindow main = new MainWindow();
                    main.Show();
                    SensorWindow sensor = meter.Connect(main);
                    // Outside test mode the debug group is hidden when the window opens.
                    Assert.False(sensor.DebugTestGroupBox.Visible);
                    string text = null;
                    Ui.When<AboutMainWindow>(about =>
                    {
                        // The text is captured before the About box closes, and is read after the
                        // wait below.
                        text = Ui.Get<Label>(about, "SensorNameLabel").Text;
                        Ui.Get<CheckBox>(about, "checkBoxTestMode").Checked = true;
                        Ui.Click(about, "CloseAboutButton");
                    });
                    Ui.Click(sensor, "MyAboutMenu");
                    // Waits until the handler has run and the About box has closed.
                    Assert.True(Ui.WaitFor(() => text != null && Ui.Find<AboutMainWindow>() == null));
                    string n = meter.Address.Split('.')[3];
                    // Telnet replies keep their "\r", so the serial number carries one.
                    Assert.Equal("LabMeter" + n + " (S/N:7000" + n + ") (F/W:1.20) \nAddress: " + meter.Address + " \nSensor: T30-TH (S/N: 3000" + n + ")", text.Replace("\r", ""));
                    // The flag only affects windows opened later, so a new connection must show
                    // the debug tools.
                    Assert.True(GlobalFunctions.DebugModeEn);
                    sensor.Close();
                    Assert.True(meter.Connect(main).DebugTestGroupBox.Visible);
                });
            }
        }

        [Fact]
        public void InTestModeFakeOpensAWindowWithoutALinkAndTheDebugToolsReachThePyroMeter()
        {
            using (TestMeter pyro = new TestMeter("--head", "PY", "--value", "1.2E-3"))
            {
                InTestMode(() =>
                {
                    MainWindow main = new MainWindow();
                    main.Show();
                    ListBox list = Ui.Get<ListBox>(main, "DevicesListBox");
                    // In test mode the list starts with only the "fake" entry.
                    Assert.Equal(new object[] { "fake" }, list.Items.Cast<object>());
                    list.SelectedItem = "fake";
                    Ui.Click(main, "ConnectButton");
                    SensorWindow fake = Ui.Find<SensorWindow>();
                    Assert.NotNull(fake);
                    Assert.Equal("Sensor", fake.Text);
                    // The fake window opens with no link, so the link check is false.
                    Assert.False(fake.CheckLinkConnectionStatus());
                    fake.Close();

                    SensorWindow sensor = pyro.Connect(main);
                    Assert.True(sensor.DebugTestGroupBox.Visible);
                    Ui.Click(sensor, "PingButton");
                    // Ping shows exactly one message box, answered OK by the Ui timer.
                    Assert.Equal(new[] { "Ping successful " + pyro.Address }, Ui.Messages);

                    Button echo = Ui.Get<Button>(sensor, "EchoButton");
                    Ui.Click(sensor, "EchoButton");
                    // Each click flips the meter's answer to EE between "*0" and "*1", and the
                    // button text changes with it.
                    Assert.Equal("*0", pyro.Meter.Handle("EE"));
                    Assert.Equal("Echo On", echo.Text);
                    Ui.Click(sensor, "EchoButton");
                    Assert.Equal("*1", pyro.Meter.Handle("EE"));
                    Assert.Equal("Echo Off", echo.Text);

                    // Each mode shows once a reading has come in through it; energy stays right.
                    Label mode = Ui.Get<Label>(sensor, "CS_mode_label");
                    Label reading = Ui.Get<Label>(sensor, "MeasurementValueLabel");
                    // Pairs of button field names with the mode text each one should show.
                    string[][] buttons =
                    {
                        new[] { "StartCS_mode2_Button", "REGULAR_ASCII" }, new[] { "StartCS_mode3_Button", "PYRO_FULL_ASCII" },
                        new[] { "button4", "PYRO_BINARY_ADC_RAW" }, new[] { "button2", "PYRO_BINARY_CALC" },
                    };
                    foreach (string[] button in buttons)
                    {
                        Ui.Click(sensor, button[0]);
                        // The mode label changes only after a reading arrives through that mode.
                        // The 600 ms pump then lets another reading in, which must stay between
                        // 1.1 and 1.3 mJ.
                        Assert.True(Ui.WaitFor(() => mode.Text == button[1], 5000), button[1] + ": " + mode.Text);
                        Ui.Pump(600);
                        Assert.Matches(@"^1\.[12]\d*mJ$", reading.Text);
                    }
                    // Only the ping message has appeared, so no mode switch raised a box.
                    Assert.Single(Ui.Messages);

                    // Reset restarts the meter with its start-up settings.
                    pyro.Meter.Handle("WN 4");
                    Ui.Click(sensor, "ResetButton");
                    // The setting written with WN 4 before the reset must not change the meter's
                    // "* 2 " answer to AR afterwards.
                    Assert.StartsWith("* 2 ", pyro.Meter.Handle("AR"));
                });
            }
        }

        [Fact]
        public void NoiseTestStepsThroughAllRangesAndWritesTheirStatistics()
        {
            using (TestMeter meter = new TestMeter())
            {
                // Deleting any old result first means only this run's file can pass the checks
                // below.
                File.Delete("AllRangeNoiseTest.csv");
                InTestMode(() =>
                {
                    SensorWindow sensor = meter.Connect();
                    sensor.TurboUpgradeCheckBox.Checked = true;
                    // The range is set directly on the meter, so the test must step through every
                    // range from wherever it starts.
                    meter.Meter.Handle("WR 7");
                    Button noise = Ui.Get<Button>(sensor, "TestNoiseButton");
                    Ui.Click(sensor, "TestNoiseButton");
                    // The button stays disabled while the test runs, and enabled again marks its
                    // end within 40 s.
                    Assert.False(noise.Enabled);
                    Assert.True(Ui.WaitFor(() => noise.Enabled, 40000));
                    // After the test the meter is left on range 15, the last one listed in the
                    // file.
                    Assert.Equal("*15", meter.Meter.Handle("RR"));
                });
                // The file is written to the working folder. It has a header and one row per
                // range, from 0 to 15. Every average must stay near the default 1.5 mW.
                string[] rows = File.ReadAllLines("AllRangeNoiseTest.csv");
                Assert.Equal("Range,Aver,STDev,Max,Min", rows[0]);
                Assert.Equal(Enumerable.Range(0, 16).Select(range => range.ToString()), rows.Skip(1).Select(row => row.Split(',')[0]));
                Assert.All(rows.Skip(1), row => Assert.InRange(double.Parse(row.Split(',')[1]), 1.4E-3, 1.6E-3));
            }
        }

        [Fact]
        public void RawAndAmpsReadLiveAndTheSpeedTestAndBlackHoleEachEndOnASecondClick()
        {
            using (TestMeter pyro = new TestMeter("--head", "PY", "--value", "1.2E-3"))
            {
                InTestMode(() =>
                {
                    SensorWindow sensor = pyro.Connect();
                    Label reading = Ui.Get<Label>(sensor, "MeasurementValueLabel");
                    foreach (string unit in new[] { "RAW", "AMPS" })
                    {
                        Ui.Get<RadioButton>(sensor, unit).Checked = true;
                        // A reading is in the unit once it no longer ends in J and it ends in A
                        // only for AMPS. A second, different reading then shows that values update
                        // live.
                        Func<bool> inUnit = () => !reading.Text.EndsWith("J") && reading.Text.EndsWith("A") == (unit == "AMPS");
                        Assert.True(Ui.WaitFor(inUnit, 8000), unit + ": " + reading.Text);
                        string first = reading.Text;
                        Assert.True(Ui.WaitFor(() => inUnit() && reading.Text != first, 8000), unit + ": " + reading.Text);
                    }

                    // While the speed test runs, a continuous mode streams; once a rate shows, the button is clicked again.
                    string rate = null, label = null;
                    Form speedWindow = null;
                    // The test is run by timer ticks during the blocking click: the first ticks
                    // start a continuous mode if none is running. Once the rate label leaves its
                    // "XXXXXX" text, a tick records the rate and the button label and clicks again
                    // to stop the test.
                    System.Windows.Forms.Timer during = new System.Windows.Forms.Timer { Interval = 300 };
                    during.Tick += (s, e) =>
                    {
                        speedWindow = Ui.Get<Form>(sensor, "SpeedTestWindow");
                        if (sensor.currentSensor.CS_Mode == SensorWindow.ContinuousSendMode.NO_Continuous)
                            Ui.Click(sensor, "StartCS_mode2_Button");
                        else if (Ui.Get<Label>(sensor, "OnLneTestSpeedMessage").Text != "XXXXXX")
                        {
                            during.Stop();
                            rate = Ui.Get<Label>(sensor, "OnLneTestSpeedMessage").Text;
                            label = Ui.Get<Button>(sensor, "TestSpeedButton").Text;
                            Ui.Click(sensor, "TestSpeedButton");
                        }
                    };
                    during.Start();
                    ClickUntilItEnds(sensor, "TestSpeedButton", "TestSpeedFlag");
                    during.Stop();
                    // rate stays null if no tick saw a rate, for example when the 20 s flag clear
                    // ended the loop.
                    Assert.NotNull(rate);
                    Assert.True(double.Parse(rate) > 0, rate);
                    // Stopping the test must also close the speed window found during it.
                    Assert.True(speedWindow.IsDisposed);
                    Assert.Equal("Test Speed Stop", label);
                    Assert.Equal("Test Speed Start", Ui.Get<Button>(sensor, "TestSpeedButton").Text);

                    bool clickedAgain = false;
                    // A single tick after 500 ms gives the second click that ends the black hole
                    // loop.
                    System.Windows.Forms.Timer later = new System.Windows.Forms.Timer { Interval = 500 };
                    later.Tick += (s, e) =>
                    {
                        later.Stop();
                        clickedAgain = true;
                        Ui.Click(sensor, "BLACK_HOLE_button");
                    };
                    later.Start();
                    ClickUntilItEnds(sensor, "BLACK_HOLE_button", "BH_ON");
                    Assert.True(clickedAgain);
                    // Neither loop may raise a message box.
                    Assert.Empty(Ui.Messages);
                });
            }
        }

        /// <summary>
        /// Clicks a button whose loop runs until its flag is cleared; should the loop never handle
        /// the second click, the flag is cleared after 20 s so that the test fails instead of hanging.
        /// </summary>
        private static void ClickUntilItEnds(SensorWindow sensor, string button, string flag)
        {
            // The flag is a private instance field of SensorWindow, found by reflection and not by
            // the button.
            FieldInfo field = typeof(SensorWindow).GetField(flag, BindingFlags.NonPublic | BindingFlags.Instance);
            // The timer fires once, after 20 s, on a pool thread. The using block disposes it as
            // soon as the click returns, so a loop that ended normally is not touched.
            using (new System.Threading.Timer(_ => field.SetValue(sensor, false), null, 20000, System.Threading.Timeout.Infinite))
                Ui.Click(sensor, button);
        }

        /// <summary>Runs body as Ui.Run does, with test.test in the working folder (the program's test mode).</summary>
        private static void InTestMode(Action body)
        {
            // The empty file turns test mode on for windows created inside body.
            File.WriteAllText("test.test", "");
            try
            {
                Ui.Run(body);
            }
            finally
            {
                // Deleting it in finally means later tests run outside test mode even when this
                // one failed.
                File.Delete("test.test");
            }
        }
    }
}
