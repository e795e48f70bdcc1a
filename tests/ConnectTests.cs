/*
 * Drives the main and sensor windows against simulated meters from TestMeter to check what a
 * connect produces: the window title, a measurement that starts running, and the message boxes
 * recorded in Ui.Messages. Each test runs its UI inside Ui.Run. One test repeats the connect over
 * the network address and over a serial name. One makes the head read fail once and repairs it
 * from a background task. One walks through failing and boot-mode cases in a fixed order, with
 * Ui.Answer queuing the dialog replies before each connect.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SelsaRa;
using Xunit;

namespace DalviTor.Tests
{
    public class ConnectTests
    {
        [Fact]
        public void ConnectOverTelnetAndSerialTitlesTheWindowAndStartsMeasuring()
        {
            using (TestMeter meter = new TestMeter("--serial", "COM9"))
            {
                Ui.Run(() =>
                {
                    MainWindow main = new MainWindow();
                    main.Show();
                    // The title's serial numbers end in the address's last octet: for an address
                    // ending in .5, n is "5" and the title holds S/N:70005 and S/N: 30005.
                    string n = meter.Address.Split('.')[3];
                    // The meter was started with --serial COM9, so the same meter is reached once
                    // over its address and once over COM9, and both titles must match apart from
                    // the address.
                    foreach (string address in new[] { meter.Address, "COM9" })
                    {
                        SensorWindow sensor = main.OpenSensorWindow(address);
                        Assert.NotNull(sensor);
                        Assert.Equal("LabMeter" + n + " (S/N:7000" + n + ") (F/W:1.20) Address: " + address + " Sensor: T30-TH (S/N: 3000" + n + ")", sensor.Text);
                        Label reading = Ui.Get<Label>(sensor, "MeasurementValueLabel");
                        // WaitFor polls until the reading looks like a value of about 1 mW; on
                        // timeout the failure text shows the address and the last reading.
                        Assert.True(Ui.WaitFor(() => reading.Text.StartsWith("1.") && reading.Text.EndsWith("mW")), address + ": " + reading.Text);
                        // The button reading Stop shows that measuring started by itself on
                        // connect.
                        Assert.Equal("Stop", Ui.Get<Button>(sensor, "StartStopButton").Text);
                        sensor.Close();
                    }
                    // Neither connection may raise any message box.
                    Assert.Empty(Ui.Messages);
                });
            }
        }

        [Fact]
        public void AHeadReadThatFailsOnceIsReadAgainInTheSameControls()
        {
            using (TestMeter meter = new TestMeter())
            {
                // A space in the head's name shifts the head information's fields until it is mended.
                object head = Ui.Get<object>(meter.Meter, "kind");
                // The head information is a member named kind inside the simulated meter; setting
                // its Name by reflection puts the space in before any connect.
                FieldInfo name = head.GetType().GetField("Name");
                name.SetValue(head, "T30 TH");
                Ui.Run(() =>
                {
                    // The task waits up to 30 s for the first message box to be recorded, then
                    // restores the name, so the read after that message sees a valid head.
                    Task mend = Task.Run(() =>
                    {
                        SpinWait.SpinUntil(() => Ui.Messages.Count > 0, 30000);
                        name.SetValue(head, "T30-TH");
                    });
                    SensorWindow sensor = meter.Connect();
                    // Waiting makes sure the name was restored before the asserts, and rethrows
                    // anything the task threw.
                    mend.Wait();
                    // Exactly these two messages in this order, and none after the retry.
                    Assert.Equal(new[] { "Read Head Information Error!", "Connection Unsuccessful!" }, Ui.Messages);
                    Assert.EndsWith("Sensor: T30-TH (S/N: 3000" + meter.Address.Split('.')[3] + ")", sensor.Text);
                    // Only one reading label may exist, so the retry added no second set of
                    // controls.
                    Assert.Single(sensor.Controls.Find("MeasurementValueLabel", true));
                    Label reading = Ui.Get<Label>(sensor, "MeasurementValueLabel");
                    Assert.True(Ui.WaitFor(() => reading.Text.StartsWith("1.") && reading.Text.EndsWith("mW")), reading.Text);
                });
            }
        }

        [Fact]
        public void NoMeterASilentMeterBootModeAndANewerFirmwareFileEachGiveTheirMessage()
        {
            // "IP not responding!" needs an address that doesn't answer ping, which loopback can't give.
            TestMeter gone = new TestMeter();
            // gone is disposed before use, so its connect below must fail.
            gone.Dispose();
            // A silent meter takes the telnet connection and never answers.
            TestMeter silent = new TestMeter();
            silent.Dispose();
            // A bare listener takes telnet's port 23 on the disposed meter's address; it accepts
            // connections but never replies.
            TcpListener listener = new TcpListener(IPAddress.Parse(silent.Address), 23);
            listener.Start();
            string firmware = Path.Combine("Firmware", "EA1A121.bin");
            using (TestMeter boot = new TestMeter())
            using (TestMeter old = new TestMeter())
            {
                // The boot-mode warnings below expect this meter to be in boot mode after this
                // command.
                boot.Meter.Handle("DL 777");
                try
                {
                    Ui.Run(() =>
                    {
                        MainWindow main = new MainWindow();
                        main.Show();
                        // With nothing at the address, Connect returns null and only the telnet
                        // failure is recorded.
                        Assert.Null(gone.Connect(main));
                        Assert.Equal(new[] { "Telnet Connection Failed! (May be busy)" }, Ui.Messages);

                        // No: stay in boot mode; Cancel: close.
                        Ui.Answer(DialogResult.No, DialogResult.Cancel);
                        SensorWindow sensor = boot.Connect(main);
                        Assert.NotNull(sensor);
                        // Index 1, because the failed connect above recorded message 0; every
                        // later index relies on this running order.
                        Assert.StartsWith("Warning: Device is in Boot Mode.", Ui.Messages[1]);
                        Assert.Equal("Boot Mode Device (S/N:7000" + boot.Address.Split('.')[3] + ") (F/W:1.20) Address: " + boot.Address, sensor.Text);
                        // In boot mode the title has no sensor part and measuring cannot be
                        // started.
                        Assert.False(Ui.Get<Button>(sensor, "StartStopButton").Enabled);
                        sensor.Close();
                        Assert.Null(boot.Connect(main));
                        Assert.StartsWith("Warning: Device is in Boot Mode.", Ui.Messages[2]);

                        Directory.CreateDirectory("Firmware");
                        // Sixty-four zero bytes are enough for the connect to find a firmware file
                        // and offer it; answered Cancel, the meter is left out of boot mode.
                        File.WriteAllBytes(firmware, new byte[64]);
                        Ui.Answer(DialogResult.Cancel);
                        Assert.Null(old.Connect(main));
                        // So far there is one message per connect.
                        Assert.Equal(4, Ui.Messages.Count);
                        Assert.StartsWith("Found new firmware version!", Ui.Messages[3]);
                        Assert.False(old.Meter.BootMode);

                        // The connect reaches the listener, but no reply ever comes, which gives
                        // the not-responding message rather than the telnet failure.
                        Assert.Null(silent.Connect(main));
                        Assert.Equal(5, Ui.Messages.Count);
                        Assert.Equal("Mivelin device not responding", Ui.Messages[4]);
                    });
                }
                finally
                {
                    // Deleting the file and freeing the port run even when an assert fails, so
                    // later tests find neither.
                    File.Delete(firmware);
                    listener.Stop();
                }
            }
        }
    }
}
