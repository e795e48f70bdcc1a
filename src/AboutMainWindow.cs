/*
 * About dialog showing a fixed application name and version, plus a test-mode check box that
 * mirrors GlobalFunctions.DebugModeEn and writes it back whenever the form closes, by OK or by the
 * close box. When the sender is a SensorWindow, the dialog also shows that window's AboutText and
 * keeps the window and its DeviceVersion.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SelsaRa
{
    public class AboutMainWindow : Form
    {
        private IContainer components;
        private Label VersionNumLabel;
        private Label AppNameHeader;
        private Button CloseAboutButton;
        private Label SensorNameLabel;
        private CheckBox checkBoxTestMode;

        private double ver;

        private bool OpenFromSensorMenu;

        private SensorWindow SW;

        public AboutMainWindow(object sender)
        {
            this.InitializeComponent();
            this.AppNameHeader.Text = "DalviTor";
            this.VersionNumLabel.Text = "Version : 1.20";
            this.checkBoxTestMode.Checked = GlobalFunctions.DebugModeEn;
            // The height becomes 80 pixels below the OK button. That puts the check box, at y 661,
            // below the visible area.
            Size newSize = new Size(base.Size.Width, this.CloseAboutButton.Location.Y + 80);
            base.AutoSize = false;
            base.Size = newSize;
            if (sender is SensorWindow)
            {
                this.SW = (SensorWindow)sender;
                this.OpenFromSensorMenu = true;
                this.ver = this.SW.DeviceVersion;
                this.SensorNameLabel.Visible = true;
                this.SensorNameLabel.Text = this.SW.AboutText;
                // With AutoSize on, the form widens to fit the sensor text. That width is kept
                // while the height is cut back again.
                base.AutoSize = true;
                int width = base.Size.Width;
                newSize = new Size(width, this.CloseAboutButton.Location.Y + 80);
                base.AutoSize = false;
                base.Size = newSize;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AboutMainWindow));
            this.VersionNumLabel = new Label();
            this.AppNameHeader = new Label();
            this.CloseAboutButton = new Button();
            this.SensorNameLabel = new Label();
            this.checkBoxTestMode = new CheckBox();
            this.SuspendLayout();
            this.VersionNumLabel.AutoSize = true;
            this.VersionNumLabel.Font = new Font("Arial", 14.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)177);
            this.VersionNumLabel.Location = new Point(4, 31);
            this.VersionNumLabel.Name = "VersionNumLabel";
            this.VersionNumLabel.Size = new Size(74, 22);
            this.VersionNumLabel.TabIndex = 0;
            this.VersionNumLabel.Text = "Version";
            this.AppNameHeader.AutoSize = true;
            this.AppNameHeader.Font = new Font("Arial", 14.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)177);
            this.AppNameHeader.Location = new Point(4, 4);
            this.AppNameHeader.Name = "AppNameHeader";
            this.AppNameHeader.Size = new Size(60, 22);
            this.AppNameHeader.TabIndex = 1;
            this.AppNameHeader.Text = "Name";
            this.CloseAboutButton.Location = new Point(8, 139);
            this.CloseAboutButton.Name = "CloseAboutButton";
            this.CloseAboutButton.Size = new Size(67, 27);
            this.CloseAboutButton.TabIndex = 2;
            this.CloseAboutButton.Text = "OK";
            this.CloseAboutButton.UseVisualStyleBackColor = true;
            this.CloseAboutButton.Click += new EventHandler(this.CloseAboutButton_Click);
            this.SensorNameLabel.AutoSize = true;
            this.SensorNameLabel.Font = new Font("Arial", 14.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)177);
            this.SensorNameLabel.Location = new Point(4, 59);
            this.SensorNameLabel.Name = "SensorNameLabel";
            this.SensorNameLabel.Size = new Size(71, 44);
            this.SensorNameLabel.TabIndex = 3;
            this.SensorNameLabel.Text = "Sensor\r\nName";
            this.SensorNameLabel.Visible = false;
            this.checkBoxTestMode.AutoSize = true;
            this.checkBoxTestMode.Location = new Point(0, 661);
            this.checkBoxTestMode.Name = "checkBoxTestMode";
            this.checkBoxTestMode.Size = new Size(77, 17);
            this.checkBoxTestMode.TabIndex = 4;
            this.checkBoxTestMode.Text = "Test Mode";
            this.checkBoxTestMode.UseVisualStyleBackColor = true;
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new Size(124, 682);
            this.Controls.Add(this.checkBoxTestMode);
            this.Controls.Add(this.SensorNameLabel);
            this.Controls.Add(this.CloseAboutButton);
            this.Controls.Add(this.AppNameHeader);
            this.Controls.Add(this.VersionNumLabel);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MinimizeBox = false;
            this.Name = "AboutMainWindow";
            this.Text = "About";
            this.FormClosing += new FormClosingEventHandler(this.AboutMainWindow_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void AboutMainWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            GlobalFunctions.DebugModeEn = this.checkBoxTestMode.Checked;
        }

        private void CloseAboutButton_Click(object sender, EventArgs e)
        {
            base.Close();
        }
    }
}
