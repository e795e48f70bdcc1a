using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SelsaRa;
using Xunit;

namespace DalviTor.Tests
{
    public class WavelengthEditTests
    {
        [Fact]
        public void WavelengthsAreAddedModifiedAndRemovedAndABadValueIsRefused()
        {
            using (TestMeter meter = new TestMeter("--head", "TH"))
            {
                Ui.Run(() =>
                {
                    SensorWindow sensor = meter.Connect();
                    ComboBox choice = Ui.Get<ComboBox>(sensor, "WavelengthsChoiceComboBox");

                    ModifyWL add = Choose(choice, "Add...");
                    TextBox value = Ui.Get<TextBox>(add, "EditWL_TextBox");
                    // A value outside the head's range: refused on leaving the box and by the meter.
                    value.Text = "50";
                    add.ActiveControl = value;
                    add.ActiveControl = Ui.Get<Button>(add, "ChangeWL_button");
                    Ui.Click(add, "ChangeWL_button");
                    Assert.False(add.IsDisposed);
                    value.Text = "800";
                    Ui.Click(add, "ChangeWL_button");
                    Assert.True(add.IsDisposed);
                    Assert.Equal("* CONTINUOUS 190 20000 1 1064 10600 532 800 NONE NONE", meter.Meter.Handle("AW"));

                    ModifyWL modify = Choose(choice, "Modify...");
                    Ui.Get<TextBox>(modify, "EditWL_TextBox").Text = "1100";
                    Ui.Click(modify, "ChangeWL_button");
                    Assert.Equal("* CONTINUOUS 190 20000 1 1100 10600 532 800 NONE NONE", meter.Meter.Handle("AW"));

                    // Removing the wavelength in use first switches the head to another one.
                    ModifyWL remove = Choose(choice, "Remove...");
                    ListBox list = Ui.Get<ListBox>(remove, "ListOf_WL_ListBox");
                    Assert.Equal(new[] { "1100", "10600", "532", "800" }, list.Items.Cast<string>());
                    list.SelectedIndex = 0;
                    typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });
                    Ui.Click(remove, "RemoveButton");
                    Assert.Equal("* CONTINUOUS 190 20000 2 NONE 10600 532 800 NONE NONE", meter.Meter.Handle("AW"));
                    Assert.Equal(new[] { "10600", "532", "800", "Add...", "Modify...", "Remove..." }, choice.Items.Cast<string>());
                    Assert.Equal("10600", choice.Text);

                    // The editor closed by its close box also restores the list and measuring.
                    Choose(choice, "Add...").Close();
                    Assert.Equal("10600", choice.Text);

                    Assert.Equal(2, Ui.Messages.Count);
                    Assert.Equal("Wavelength Bad Value", Ui.Messages[0]);
                    Assert.Contains("$WD 4 50->OUT OF RANGE", Ui.Messages[1]);
                    Assert.Equal("Stop", Ui.Get<Button>(sensor, "StartStopButton").Text);
                });
            }
        }

        private static ModifyWL Choose(ComboBox choice, string entry)
        {
            choice.SelectedIndex = choice.Items.IndexOf(entry);
            return Ui.Find<ModifyWL>();
        }
    }
}
