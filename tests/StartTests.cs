/*
 * Starting the main window lists the network interfaces, including loopback, and opens the global
 * log in the data folder; closing the window clears the log reference.
 */
using System.IO;
using System.Linq;
using SelsaRa;
using Xunit;

namespace DalviTor.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsInterfacesAndOpensTheLog()
        {
            Ui.Run(() =>
            {
                MainWindow main = new MainWindow();
                main.Show();
                // The short pump lets the window finish filling its interface list.
                Ui.Pump(200);
                Assert.Contains(main.NetInterfacesComboBox.Items.Cast<object>(), i => i.ToString().StartsWith("lo "));
                Assert.NotNull(MainWindow.GlobalLogFile);
                Assert.True(File.Exists(Path.Combine(MainWindow.DataFolder, "DalviTor.log")));
                main.Close();
                Assert.Null(MainWindow.GlobalLogFile);
            });
        }
    }
}
