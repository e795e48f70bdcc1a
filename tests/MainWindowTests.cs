/*
 * Checks the main window's menus and dialogs: startup configuration, adding a device address,
 * About and the user manual. Each dialog is handled through Ui.When, which is registered before
 * the click that shows it. The Ui timer then runs the handler once that form is visible, and the
 * handler closes the form so the click can return. Values captured inside a handler are asserted
 * only after the click returns.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SelsaRa;
using Xunit;

namespace DalviTor.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void StartupConfigurationIsStoredAndAppliedAtOnceAndAtTheNextStart()
        {
            // The test writes to the shared data folder, so the existing file's text is kept, or
            // null if there is none, for the finally block to restore.
            string ini = Path.Combine(MainWindow.DataFolder, "MainStartup.ini");
            string saved = File.Exists(ini) ? File.ReadAllText(ini) : null;
            try
            {
                Ui.Run(() =>
                {
                    MainWindow main = new MainWindow();
                    main.Show();
                    // Clearing the selection first lets the assertion below show that closing the
                    // dialog selected loopback.
                    main.NetInterfacesComboBox.SelectedIndex = -1;
                    Ui.When<MainStartupConfig>(config =>
                    {
                        CheckBox lo = Ui.Get<CheckBox[]>(config, "interfaceCheckBoxArray").First(box => box.Text.StartsWith("lo "));
                        // Toggling and then setting true leaves the box checked and raises at
                        // least one change, whatever its first state: a box that starts checked
                        // changes twice, and one that starts unchecked changes once.
                        lo.Checked = !lo.Checked;
                        lo.Checked = true;
                        Ui.Get<ComboBox>(config, "COM_PortBR").SelectedItem = "19200";
                        config.Close();
                    });
                    Ui.Click(main, "StartupConfigMenuItem");

                    // FindIndex gives -1 when no item starts with "lo ", and the checks below
                    // would then compare -1.
                    int loIndex = main.NetInterfacesComboBox.Items.Cast<object>().ToList().FindIndex(item => item.ToString().StartsWith("lo "));
                    Assert.Equal(loIndex, main.NetInterfacesComboBox.SelectedIndex);
                    Assert.Equal(19200, main.ComPortClass.baud_rate);
                    // The setting must already be in the file, as key=value, when the dialog
                    // closes.
                    Assert.Contains("BAUDRATE=19200", File.ReadAllLines(ini));

                    // The second window is never shown, so its constructor must read the stored
                    // file itself.
                    MainWindow next = new MainWindow();
                    Assert.Equal(19200, next.MainStartup.BAUDRATE);
                    Assert.Equal(loIndex, next.NetInterfacesComboBox.SelectedIndex);
                    next.Dispose();
                });
            }
            finally
            {
                // Restores the earlier state even when an assertion failed.
                if (saved == null)
                    File.Delete(ini);
                else
                    File.WriteAllText(ini, saved);
            }
        }

        [Fact]
        public void AddedAddressIsListedAndBadOnesAreRefused()
        {
            Ui.Run(() =>
            {
                MainWindow main = new MainWindow();
                main.Show();
                ListBox list = Ui.Get<ListBox>(main, "DevicesListBox");
                // Each pass registers its handler again, because a When handler runs only once.
                foreach (string first in new[] { "127", "300", "a" })
                {
                    Ui.When<AddNewIPaddress>(dialog =>
                    {
                        Ui.Get<ComboBox>(dialog, "IP0_ComboBox").Text = first;
                        Ui.Get<ComboBox>(dialog, "IP3_ComboBox").Text = "010";
                        Ui.Click(dialog, "AddNewIP");
                    });
                    Ui.Click(main, "AddIPButton");
                }
                // "010" becomes the octet 10. The "300" and "a" entries are refused, and "fake" is
                // filtered out because it is listed in test mode.
                Assert.Equal(new[] { "127.0.0.10" }, list.Items.Cast<object>().Select(item => item.ToString()).Where(item => item != "fake"));
                Assert.Equal(new[] { "Bad IP", "Bad IP" }, Ui.Messages);
            });
        }

        [Fact]
        public void AboutShowsNameAndVersionAndItsBoxSwitchesTestMode()
        {
            Ui.Run(() =>
            {
                // Ui.Run resets the flag after each test, but clearing it here makes the About
                // box's check the only thing that can set it.
                GlobalFunctions.DebugModeEn = false;
                MainWindow main = new MainWindow();
                main.Show();
                string name = null, version = null;
                Ui.When<AboutMainWindow>(about =>
                {
                    name = Ui.Get<Label>(about, "AppNameHeader").Text;
                    version = Ui.Get<Label>(about, "VersionNumLabel").Text;
                    Ui.Get<CheckBox>(about, "checkBoxTestMode").Checked = true;
                    Ui.Click(about, "CloseAboutButton");
                });
                Ui.Click(main, "AboutMenuItem");
                Assert.Equal("DalviTor", name);
                Assert.Equal("Version : 1.20", version);
                Assert.True(GlobalFunctions.DebugModeEn);
            });
        }

        /// <summary>
        /// The click must return before the file and the message are checked, so any message box it
        /// shows is answered OK by the Ui timer.
        /// </summary>
        [Fact]
        public void UserManualShipsBesideTheProgramAndAFailureToOpenItIsReported()
        {
            Ui.Run(() =>
            {
                MainWindow main = new MainWindow();
                main.Show();
                Ui.Click(main, "UserManualMenuItem");
                string manual = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "README.md");
                Assert.True(File.Exists(manual));
                // No viewer opens it under Mono here, so a message names the manual.
                Assert.Contains(Ui.Messages, message => message.Contains(manual));
            });
        }
    }
}
