/*
 * Exercises the wavelength list of a TH head. Choosing the Add, Modify or Remove entry in the
 * sensor's combo box opens a ModifyWL dialog, and after each change the meter's AW reply is
 * compared with the expected slot index and six entries. The second test sets fields of the
 * meter's settings object by reflection before connecting, giving it an index past the last entry
 * and a last entry that is not a number.
 */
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
                    // A value outside the head's range is refused on leaving the box, and OK stays
                    // disabled until the value changes.
                    value.Text = "50";
                    // Moving the active control from the box to the button makes the box lose
                    // focus, which runs its check of the value 50.
                    add.ActiveControl = value;
                    add.ActiveControl = Ui.Get<Button>(add, "ChangeWL_button");
                    Assert.False(Ui.Get<Button>(add, "ChangeWL_button").Enabled);
                    // The button is disabled, so the click has no effect and the dialog must still
                    // be open.
                    Ui.Click(add, "ChangeWL_button");
                    Assert.False(add.IsDisposed);
                    value.Text = "800";
                    Ui.Click(add, "ChangeWL_button");
                    Assert.True(add.IsDisposed);
                    // The slot index stays 1, and 800 now follows 532 in the list.
                    Assert.Equal("* CONTINUOUS 190 20000 1 1064 10600 532 800 NONE NONE", meter.Meter.Handle("AW"));

                    ModifyWL modify = Choose(choice, "Modify...");
                    Ui.Get<TextBox>(modify, "EditWL_TextBox").Text = "1100";
                    Ui.Click(modify, "ChangeWL_button");
                    // Modify replaces the entry in the current slot 1, so 1064 becomes 1100.
                    Assert.Equal("* CONTINUOUS 190 20000 1 1100 10600 532 800 NONE NONE", meter.Meter.Handle("AW"));

                    // Removing the wavelength in use first switches the head to another one.
                    ModifyWL remove = Choose(choice, "Remove...");
                    ListBox list = Ui.Get<ListBox>(remove, "ListOf_WL_ListBox");
                    Assert.Equal(new[] { "1100", "10600", "532", "800" }, list.Items.Cast<string>());
                    list.SelectedIndex = 0;
                    // OnClick is protected on Control, so reflection calls it to raise the list's
                    // Click event the way a user's click would.
                    typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });
                    Ui.Click(remove, "RemoveButton");
                    // Slot 1 now reads NONE and the index has moved to 2, where 10600 sits.
                    Assert.Equal("* CONTINUOUS 190 20000 2 NONE 10600 532 800 NONE NONE", meter.Meter.Handle("AW"));
                    Assert.Equal(new[] { "10600", "532", "800", "Add...", "Modify...", "Remove..." }, choice.Items.Cast<string>());
                    Assert.Equal("10600", choice.Text);

                    // The editor closed by its close box also restores the list and measuring.
                    Choose(choice, "Add...").Close();
                    Assert.Equal("10600", choice.Text);

                    // Exactly one message appears over the whole test.
                    Assert.Equal(new[] { "Wavelength Bad Value" }, Ui.Messages);
                    Assert.Equal("Stop", Ui.Get<Button>(sensor, "StartStopButton").Text);
                });
            }
        }

        [Fact]
        public void ACurrentSlotPastTheLastIsTakenBackAndAWavelengthThatIsNoNumberIsRefused()
        {
            using (TestMeter meter = new TestMeter("--head", "TH"))
            {
                // A meter whose current slot is one past its six, and whose last wavelength is no number.
                object settings = Ui.Get<object>(meter.Meter, "cur");
                // The fields are set before Connect, so the connection starts from these values.
                settings.GetType().GetField("Wl").SetValue(settings, new[] { "1064", "10600", "532", "800", "900", "1000x" });
                settings.GetType().GetField("WlIndex").SetValue(settings, 7);
                Ui.Run(() =>
                {
                    SensorWindow sensor = meter.Connect();
                    Assert.Empty(Ui.Messages);
                    ComboBox choice = Ui.Get<ComboBox>(sensor, "WavelengthsChoiceComboBox");
                    Assert.Equal("1000x", choice.Text);
                    // The index 7 is taken back to 6, the last slot, without any message.
                    Assert.StartsWith("* CONTINUOUS 190 20000 6 ", meter.Meter.Handle("AW"));

                    choice.SelectedIndex = 0;
                    Assert.StartsWith("* CONTINUOUS 190 20000 1 ", meter.Meter.Handle("AW"));
                    // Index 5 is "1000x"; choosing it raises the range message, and the selection
                    // goes back to 1064 with the index still 1.
                    choice.SelectedIndex = 5;
                    Assert.Equal(new[] { "WAVELENGTH OUT OF RANGE (From 190nm to20000nm)" }, Ui.Messages);
                    Assert.Equal("1064", choice.Text);
                    Assert.StartsWith("* CONTINUOUS 190 20000 1 ", meter.Meter.Handle("AW"));
                });
            }
        }

        private static ModifyWL Choose(ComboBox choice, string entry)
        {
            // IndexOf gives -1 for an entry that is not in the list, and that index clears the
            // selection.
            choice.SelectedIndex = choice.Items.IndexOf(entry);
            return Ui.Find<ModifyWL>();
        }
    }
}
