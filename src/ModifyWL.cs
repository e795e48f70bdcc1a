/*
 * A dialog that adds, modifies or removes one wavelength slot on the sensor of a SensorWindow. The
 * action is fixed by the WL_ChangeType given to the constructor. For ADD and MODIFY the value
 * comes from the scroll bar or text box, bounded by the sensor's WL_MIN and WL_MAX. For REMOVE a
 * list of the used slots is shown instead. OK or Remove sends one or two commands through
 * SW.SendCommand and then calls SW.SaveCurrentState, and a failure shows a popup and leaves the
 * form open.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;

namespace SelsaRa
{
    public class ModifyWL : Form
    {
        /// <summary>
        /// Set from the owner's SensorBufferFile in the constructor and passed by ref to each
        /// GlobalFunctions.MessagePopUp call.
        /// </summary>
        public System.IO.StreamWriter LinkToFile;

        #region Variable
        /// <summary>
        /// Owning window: its currentSensor supplies the limits and slot lists, and its
        /// SendCommand, SaveCurrentState, ReadWavelengths and StartMeasurementFunc carry out the
        /// device work.
        /// </summary>
        private SensorWindow SW;
        private SensorWindow.WL_ChangeType ChangeType;
        /// <summary>
        /// Built only in REMOVE mode: maps each list box position to the zero-based slot index in
        /// ListWLs, with slots marked NONE skipped.
        /// </summary>
        private int[] LUT_WL_UsedList_OriginalList;
        #endregion
        #region ModifyWL

        /// <summary>
        /// SWT must already have a currentSensor, because its fields are read at once. WL_MIN and
        /// WL_MAX become the scroll bar range, and that range is what makes out-of-range typed
        /// values throw in EditWL_TextBox_Leave.
        /// </summary>
        public ModifyWL(SensorWindow SWT, SensorWindow.WL_ChangeType CT)
        {
            InitializeComponent();
            SW = SWT;
            ChangeType = CT;
            LinkToFile = SW.SensorBufferFile;
            MaxWL.Text = SW.currentSensor.WL_MAX.ToString();
            MinWL.Text = SW.currentSensor.WL_MIN.ToString();
            WaveLendthScrollBar.Minimum = SW.currentSensor.WL_MIN;
            WaveLendthScrollBar.Maximum = SW.currentSensor.WL_MAX;
            RemoveWantedWL_GroupBox.Enabled = false;
            RemoveWantedWL_GroupBox.Visible = false;
            {
                int tmpW, tmpH;
                // The window is sized to the group box plus equal margins on both sides, plus 30
                // pixels in height. With the designer layout this is 558 + 2*12 = 582 wide and 160
                // + 24 + 30 = 214 high.
                tmpW = WavelengthGroupBox.Size.Width + 2 * WavelengthGroupBox.Location.X;
                tmpH = WavelengthGroupBox.Size.Height + 2 * WavelengthGroupBox.Location.Y + 30;
                this.Size = new System.Drawing.Size(tmpW, tmpH);
            }
            ChangeWL_button.Enabled = false;

            // ADD and MODIFY share one panel and differ only in its title; both start the text box
            // at the sensor's minimum wavelength.
            if (ChangeType == SensorWindow.WL_ChangeType.ADD)
            {
                WavelengthGroupBox.Text = "Add Wavelength";
                EditWL_TextBox.Text = MinWL.Text;
            }
            else if (ChangeType == SensorWindow.WL_ChangeType.MODIFY)
            {
                WavelengthGroupBox.Text = "Modify Wavelength";
                EditWL_TextBox.Text = MinWL.Text;
            }
            else if (ChangeType == SensorWindow.WL_ChangeType.REMOVE)
            {
                // REMOVE hides the wavelength panel, moves the list panel into its place and sizes
                // the window around it the same way.
                WavelengthGroupBox.Enabled = false;
                WavelengthGroupBox.Visible = false;
                RemoveWantedWL_GroupBox.Enabled = true;
                RemoveWantedWL_GroupBox.Visible = true;
                RemoveWantedWL_GroupBox.Location = WavelengthGroupBox.Location;
                {
                    int tmpW, tmpH;
                    tmpW = RemoveWantedWL_GroupBox.Size.Width + 2 * RemoveWantedWL_GroupBox.Location.X;
                    tmpH = RemoveWantedWL_GroupBox.Size.Height + 2 * RemoveWantedWL_GroupBox.Location.Y + 30;
                    this.Size = new System.Drawing.Size(tmpW, tmpH);
                }
                ListOf_WL_ListBox.Items.Clear();
                LUT_WL_UsedList_OriginalList = new int[SW.currentSensor.WL_MaxNumber];
                int counter = 0;
                for (int j = 0; j < SW.currentSensor.WL_MaxNumber; j++)
                {
                    string Slot = SW.currentSensor.ListWLs[j];
                    // A slot whose text contains NONE counts as empty and is left out. For ListWLs
                    // {"1064", "NONE", "532"} the list shows 1064 and 532, and the table holds {0,
                    // 2}.
                    if (Slot.Contains("NONE"))
                    {
                        continue;
                    }
                    else
                    {
                        LUT_WL_UsedList_OriginalList[counter++] = j;
                        ListOf_WL_ListBox.Items.Add(Slot);
                    }
                }
            }
            // In REMOVE mode the hidden wavelength panel keeps its designer text, and that text
            // heads the title.
            this.Text = WavelengthGroupBox.Text + " " + SW.currentSensor.Name + " (s/n:" + SW.currentSensor.SerialNumber + ")";
        }

        /// <summary>
        /// Moving the scroll bar writes its value into the text box and enables OK.
        /// </summary>
        private void WaveLendthScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            EditWL_TextBox.Text = (WaveLendthScrollBar.Value).ToString();
            if (!ChangeWL_button.Enabled)
                ChangeWL_button.Enabled = true;
        }

        private void EditWL_TextBox_Leave(object sender, EventArgs e)
        {
            // While OK is disabled the check is skipped, so a rejected value doesn't raise the
            // popup again on every focus loss until the text is edited.
            if (!ChangeWL_button.Enabled)
                return;

            try
            {
                // A value that is not a number, or is outside the scroll bar's range, throws and
                // shows the popup instead, and OK stays disabled until the text changes again.
                WaveLendthScrollBar.Value = Convert.ToInt32(EditWL_TextBox.Text);
            }
            catch
            {
               ChangeWL_button.Enabled = false;
               GlobalFunctions.MessagePopUp("Wavelength Bad Value", ref LinkToFile, this.Text);
            }
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            CloseModifyForm();

        }

        /// <summary>
        /// Shared by OK and Remove, with the branch chosen by ChangeType. Each branch returns early
        /// on failure, so the form closes only when its commands and the save succeed.
        /// </summary>
        private void ChangeWL_button_Click(object sender, EventArgs e)
        {
            string Reply, Command;
            if (ChangeType == SensorWindow.WL_ChangeType.ADD)
            {
                // to add wavelen first look for the next empty Wavelength's Index and change that index
                int SensorLUTempty = 0;
                // Takes the first free slot from LUT_for_WL_index: slot j+1 is free when its entry
                // is 0 or larger than j+1. With entries {1, 2, 4, ...}, j = 2 gives 3 < 4, so slot
                // 3 is used. If no slot qualifies, SensorLUTempty stays 0.
                for (int j = 0; j < SW.currentSensor.WL_MaxNumber; j++)
                {
                    int SensorLUT = SW.currentSensor.LUT_for_WL_index[j];
                    int ind = j + 1;
                    if ((ind < SensorLUT) || SensorLUT == 0)
                    {
                        SensorLUTempty = ind;
                        break;
                    }
                }
                Command = "WD " + (SensorLUTempty).ToString() + " " + EditWL_TextBox.Text;
                if (!SW.SendCommand(Command, "*", out Reply))
                {
                    GlobalFunctions.MessagePopUp("Failed Add WaveLendth: $" + Command + "->" + Reply.Substring(1), ref LinkToFile, this.Text);
                    return;
                }
                // SaveCurrentState(false) runs only after the device accepted the command.
                if (!SW.SaveCurrentState(false))
                {
                    GlobalFunctions.MessagePopUp("Failed Save New WaveLendth", ref LinkToFile, this.Text);
                    return;
                }
            }
            else if (ChangeType == SensorWindow.WL_ChangeType.MODIFY)
            {
                // MODIFY sends no slot number, only the new value.
                Command = "WL " + EditWL_TextBox.Text;
                if (!SW.SendCommand(Command, "*", out Reply))
                {
                    GlobalFunctions.MessagePopUp("Failed Modify WaveLendth: $" + Command + "->" + Reply.Substring(1), ref LinkToFile, this.Text);
                    return;
                }
                if (!SW.SaveCurrentState(false))
                {
                    GlobalFunctions.MessagePopUp("Failed Save Modify WaveLendth", ref LinkToFile, this.Text);
                    return;
                }
            }
            else if (ChangeType == SensorWindow.WL_ChangeType.REMOVE)
            {


                // Remove stays disabled until a list item has been clicked. The sensor's slots are
                // one-based: with table {0, 2}, picking the second entry gives 2 + 1 = 3.
                int currentIndexSelected = 1 + LUT_WL_UsedList_OriginalList[ListOf_WL_ListBox.SelectedIndex];

                // If the slot being removed is the sensor's current one, the sensor is first
                // switched to another used slot.
                if (currentIndexSelected == SW.currentSensor.WL_CurrentIndex)
                {
                    // we want to remove current wanted
                    // change to the first wavelen in lUT
                    int index = 0;
                    // Switches to the first used slot unless that is the one being removed, in
                    // which case it takes the second.
                    if (ListOf_WL_ListBox.SelectedIndex != 0)
                        index = LUT_WL_UsedList_OriginalList[0];
                    else if (ListOf_WL_ListBox.SelectedIndex != 1)
                        index = LUT_WL_UsedList_OriginalList[1];
                    index++;// The Index of the Sensor is one more than on computer!!
                    Command = "WI " + index.ToString();
                    if (!SW.SendCommand(Command, "*", out Reply))
                    {
                        GlobalFunctions.MessagePopUp("Failed Remove WaveLendth: $" + Command + "->" + Reply.Substring(1), ref LinkToFile, this.Text);
                        return;
                    }

                }

                // remove the WL on the Sensor
                Command = "WE " + currentIndexSelected.ToString();
                // The slot is erased only after any switch away from it has succeeded, and the
                // owner's saved state is refreshed only after the erase.
                if (!SW.SendCommand(Command, "*", out Reply))
                {
                    GlobalFunctions.MessagePopUp("Failed Remove WaveLendth: $" + Command + "->" + Reply.Substring(1), ref LinkToFile, this.Text);

                    return;
                }

                // update Commputer memory about wavelenths after remove
                if (!SW.SaveCurrentState(false))
                {
                    GlobalFunctions.MessagePopUp("Failed Save New WaveLendth", ref LinkToFile, this.Text);
                    return;
                }


            }
            // Reached only when the chosen branch finished without failure; ChangeType NOTHING
            // falls straight through to here.
            CloseModifyForm();
        }

        /// <summary>
        /// The form is closed first, then ModifyWL_FormClosed has the owner re-read its wavelength
        /// list and restart measurement. This also runs on Cancel.
        /// </summary>
        private void CloseModifyForm()
        {
            this.Close();
        }

        /// <summary>
        /// Runs once on every close, by OK, Cancel or the close box.
        /// </summary>
        private void ModifyWL_FormClosed(object sender, FormClosedEventArgs e)
        {
            SW.ReadWavelengths();
            SW.StartMeasurementFunc();
        }

        private void EditWL_TextBox_TextChanged_1(object sender, EventArgs e)
        {
            // Any text change re-enables OK, which also lets EditWL_TextBox_Leave check the new
            // value.
            if (!ChangeWL_button.Enabled)
                ChangeWL_button.Enabled = true;
        }

        private void ListOf_WL_ListBox_Click(object sender, EventArgs e)
        {
            // Remove is enabled once a click leaves an item selected and is not disabled again
            // here.
            if (ListOf_WL_ListBox.SelectedIndex >= 0)
            {
                RemoveButton.Enabled = true;
            }
        }
	    #endregion		Constructor
        #region Form components
        // Component Designer Variables
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox WavelengthGroupBox;
        private System.Windows.Forms.Label MinWL;
        private System.Windows.Forms.Label MaxWL;
        private System.Windows.Forms.HScrollBar WaveLendthScrollBar;
        private System.Windows.Forms.TextBox EditWL_TextBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button ChangeWL_button;
        private System.Windows.Forms.Button Cancel_Button1;
        private System.Windows.Forms.GroupBox RemoveWantedWL_GroupBox;
        private System.Windows.Forms.Button Cancel_Button2;
        private System.Windows.Forms.ListBox ListOf_WL_ListBox;
        private System.Windows.Forms.Button RemoveButton;

        /// <summary>
        /// Designer disposal: components is disposed only when disposing is true and it exists.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Both Cancel buttons share CancelButton_Click, and Remove shares OK's handler. The list
        /// box items set here are cleared and refilled in REMOVE mode; in other modes the list
        /// panel stays hidden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModifyWL));
            this.WavelengthGroupBox = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.Cancel_Button1 = new System.Windows.Forms.Button();
            this.EditWL_TextBox = new System.Windows.Forms.TextBox();
            this.ChangeWL_button = new System.Windows.Forms.Button();
            this.MinWL = new System.Windows.Forms.Label();
            this.MaxWL = new System.Windows.Forms.Label();
            this.WaveLendthScrollBar = new System.Windows.Forms.HScrollBar();
            this.RemoveWantedWL_GroupBox = new System.Windows.Forms.GroupBox();
            this.RemoveButton = new System.Windows.Forms.Button();
            this.ListOf_WL_ListBox = new System.Windows.Forms.ListBox();
            this.Cancel_Button2 = new System.Windows.Forms.Button();
            this.WavelengthGroupBox.SuspendLayout();
            this.RemoveWantedWL_GroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // WavelengthGroupBox
            // 
            this.WavelengthGroupBox.Controls.Add(this.label1);
            this.WavelengthGroupBox.Controls.Add(this.Cancel_Button1);
            this.WavelengthGroupBox.Controls.Add(this.EditWL_TextBox);
            this.WavelengthGroupBox.Controls.Add(this.ChangeWL_button);
            this.WavelengthGroupBox.Controls.Add(this.MinWL);
            this.WavelengthGroupBox.Controls.Add(this.MaxWL);
            this.WavelengthGroupBox.Controls.Add(this.WaveLendthScrollBar);
            this.WavelengthGroupBox.Location = new System.Drawing.Point(12, 12);
            this.WavelengthGroupBox.Name = "WavelengthGroupBox";
            this.WavelengthGroupBox.Size = new System.Drawing.Size(558, 160);
            this.WavelengthGroupBox.TabIndex = 75;
            this.WavelengthGroupBox.TabStop = false;
            this.WavelengthGroupBox.Text = "Name Action for Wavelength";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.label1.Location = new System.Drawing.Point(290, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(28, 15);
            this.label1.TabIndex = 80;
            this.label1.Text = " nm";
            // 
            // Cancel_Button1
            // 
            this.Cancel_Button1.Location = new System.Drawing.Point(249, 90);
            this.Cancel_Button1.Name = "Cancel_Button1";
            this.Cancel_Button1.Size = new System.Drawing.Size(122, 27);
            this.Cancel_Button1.TabIndex = 77;
            this.Cancel_Button1.Text = "Cancel";
            this.Cancel_Button1.UseVisualStyleBackColor = true;
            this.Cancel_Button1.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // EditWL_TextBox
            // 
            this.EditWL_TextBox.Location = new System.Drawing.Point(185, 19);
            this.EditWL_TextBox.Name = "EditWL_TextBox";
            this.EditWL_TextBox.Size = new System.Drawing.Size(99, 20);
            this.EditWL_TextBox.TabIndex = 79;
            this.EditWL_TextBox.TextChanged += new System.EventHandler(this.EditWL_TextBox_TextChanged_1);
            this.EditWL_TextBox.Leave += new System.EventHandler(this.EditWL_TextBox_Leave);
            // 
            // ChangeWL_button
            // 
            this.ChangeWL_button.Location = new System.Drawing.Point(112, 90);
            this.ChangeWL_button.Name = "ChangeWL_button";
            this.ChangeWL_button.Size = new System.Drawing.Size(122, 27);
            this.ChangeWL_button.TabIndex = 76;
            this.ChangeWL_button.Text = "OK";
            this.ChangeWL_button.UseVisualStyleBackColor = true;
            this.ChangeWL_button.Click += new System.EventHandler(this.ChangeWL_button_Click);
            // 
            // MinWL
            // 
            this.MinWL.AutoSize = true;
            this.MinWL.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.MinWL.Location = new System.Drawing.Point(8, 52);
            this.MinWL.Name = "MinWL";
            this.MinWL.Size = new System.Drawing.Size(54, 15);
            this.MinWL.TabIndex = 78;
            this.MinWL.Text = "MAX nm";
            // 
            // MaxWL
            // 
            this.MaxWL.AutoSize = true;
            this.MaxWL.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.MaxWL.Location = new System.Drawing.Point(498, 53);
            this.MaxWL.Name = "MaxWL";
            this.MaxWL.Size = new System.Drawing.Size(54, 15);
            this.MaxWL.TabIndex = 77;
            this.MaxWL.Text = "MAX nm";
            // 
            // WaveLendthScrollBar
            // 
            this.WaveLendthScrollBar.Location = new System.Drawing.Point(65, 48);
            this.WaveLendthScrollBar.Name = "WaveLendthScrollBar";
            this.WaveLendthScrollBar.Size = new System.Drawing.Size(430, 21);
            this.WaveLendthScrollBar.TabIndex = 76;
            this.WaveLendthScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.WaveLendthScrollBar_Scroll);
            // 
            // RemoveWantedWL_GroupBox
            // 
            this.RemoveWantedWL_GroupBox.Controls.Add(this.RemoveButton);
            this.RemoveWantedWL_GroupBox.Controls.Add(this.ListOf_WL_ListBox);
            this.RemoveWantedWL_GroupBox.Controls.Add(this.Cancel_Button2);
            this.RemoveWantedWL_GroupBox.Location = new System.Drawing.Point(12, 184);
            this.RemoveWantedWL_GroupBox.Name = "RemoveWantedWL_GroupBox";
            this.RemoveWantedWL_GroupBox.Size = new System.Drawing.Size(264, 138);
            this.RemoveWantedWL_GroupBox.TabIndex = 78;
            this.RemoveWantedWL_GroupBox.TabStop = false;
            this.RemoveWantedWL_GroupBox.Text = "Name of  Wavelength";
            // 
            // RemoveButton
            // 
            this.RemoveButton.Enabled = false;
            this.RemoveButton.Location = new System.Drawing.Point(94, 39);
            this.RemoveButton.Name = "RemoveButton";
            this.RemoveButton.Size = new System.Drawing.Size(122, 27);
            this.RemoveButton.TabIndex = 82;
            this.RemoveButton.Text = "Remove";
            this.RemoveButton.UseVisualStyleBackColor = true;
            this.RemoveButton.Click += new System.EventHandler(this.ChangeWL_button_Click);
            // 
            // ListOf_WL_ListBox
            // 
            this.ListOf_WL_ListBox.FormattingEnabled = true;
            this.ListOf_WL_ListBox.Items.AddRange(new object[] {
            "9999",
            "2",
            "3",
            "4",
            "5",
            "6"});
            this.ListOf_WL_ListBox.Location = new System.Drawing.Point(11, 19);
            this.ListOf_WL_ListBox.Name = "ListOf_WL_ListBox";
            this.ListOf_WL_ListBox.Size = new System.Drawing.Size(61, 95);
            this.ListOf_WL_ListBox.TabIndex = 81;
            this.ListOf_WL_ListBox.Click += new System.EventHandler(this.ListOf_WL_ListBox_Click);
            // 
            // Cancel_Button2
            // 
            this.Cancel_Button2.Location = new System.Drawing.Point(94, 72);
            this.Cancel_Button2.Name = "Cancel_Button2";
            this.Cancel_Button2.Size = new System.Drawing.Size(122, 27);
            this.Cancel_Button2.TabIndex = 80;
            this.Cancel_Button2.Text = "Cancel";
            this.Cancel_Button2.UseVisualStyleBackColor = true;
            this.Cancel_Button2.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // ModifyWL
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(582, 357);
            this.Controls.Add(this.RemoveWantedWL_GroupBox);
            this.Controls.Add(this.WavelengthGroupBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ModifyWL";
            this.Text = "ModifyWL";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ModifyWL_FormClosed);
            this.WavelengthGroupBox.ResumeLayout(false);
            this.WavelengthGroupBox.PerformLayout();
            this.RemoveWantedWL_GroupBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }

}
