/*
 * Checks that Search finds a meter both on its serial device and over loopback. Loopback is chosen
 * as the network interface before clicking Search. The expected entries are built from the last
 * octet of the meter's address, which the meter puts into its serial numbers and name.
 */
using System.Linq;
using System.Windows.Forms;
using SelsaRa;
using Xunit;

namespace DalviTor.Tests
{
    public class SearchTests
    {
        [Fact]
        public void SearchListsTheMeterOnItsSerialPortAndOnLoopback()
        {
            using (TestMeter meter = new TestMeter("--serial-dev", "/dev/ttyUSB9"))
            {
                Ui.Run(() =>
                {
                    MainWindow main = new MainWindow();
                    main.Show();
                    // Search scans only the selected interface, and loopback is where every
                    // TestMeter listens.
                    main.NetInterfacesComboBox.SelectedIndex = main.NetInterfacesComboBox.Items.Cast<object>().ToList().FindIndex(item => item.ToString().StartsWith("lo "));
                    Ui.Click(main, "SearchButton");
                    string[] listed = Ui.Get<ListBox>(main, "DevicesListBox").Items.Cast<object>().Select(item => item.ToString()).ToArray();
                    string n = meter.Address.Split('.')[3];
                    Assert.Contains("/dev/ttyUSB9 Device:LabMeter" + n + "-(S/N:7000" + n + ") Sensor:T30-TH S/N:3000" + n, listed);
                    // The network entry shows the address and the meter's identification reply.
                    Assert.Contains(meter.Address + " *EA1.20", listed);
                });
            }
        }

        [Fact]
        public void SearchListsABootModeMeterByItsDeviceSerialOnly()
        {
            using (TestMeter meter = new TestMeter("--serial-dev", "/dev/ttyUSB9"))
            {
                // The command goes straight to the meter before any window exists. After it, the
                // serial entry carries only the device serial number and the network reply reads
                // *ED instead of *EA.
                meter.Meter.Handle("DL 777");
                Ui.Run(() =>
                {
                    MainWindow main = new MainWindow();
                    main.Show();
                    main.NetInterfacesComboBox.SelectedIndex = main.NetInterfacesComboBox.Items.Cast<object>().ToList().FindIndex(item => item.ToString().StartsWith("lo "));
                    Ui.Click(main, "SearchButton");
                    string[] listed = Ui.Get<ListBox>(main, "DevicesListBox").Items.Cast<object>().Select(item => item.ToString()).ToArray();
                    Assert.Contains("/dev/ttyUSB9 (DEVICE S/N:7000" + meter.Address.Split('.')[3] + ")", listed);
                    Assert.Contains(meter.Address + " *ED1.20", listed);
                });
            }
        }
    }
}
