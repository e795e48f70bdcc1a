/*
 * Sends each setup query to the meter through the sensor window, in the order of the array, and
 * shows every reply on its own line as "query:<tab>reply". On the first failure it stops and
 * reports false, keeping the lines already shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelsaRa
{
    /// <summary>
    /// Read-only view of the meter's setup: each identity and settings query the sensor window
    /// sends, with the meter's reply.
    /// </summary>
    public class SensorSetupDisplayView : Form
    {
        private static readonly string[] SetupQueries = { "VE", "II", "DN", "HI", "AR", "AW", "MM" };

        private TextBox SetupTextBox;
        private Button CloseButton;

        /// <summary>
        /// Status is false when a query fails; the view then holds the replies read so far.
        /// </summary>
        public SensorSetupDisplayView(string caption, SensorWindow SW, out bool Status)
        {
            InitializeComponent();
            Text = caption;
            Status = true;
            foreach (string query in SetupQueries)
            {
                string reply;
                // Each query is sent with "*" as the second argument.
                if (!SW.SendCommand(query, "*", out reply))
                {
                    Status = false;
                    return;
                }
                SetupTextBox.AppendText(query + ":\t" + reply.Trim() + Environment.NewLine);
            }
        }

        private void InitializeComponent()
        {
            this.SetupTextBox = new TextBox();
            this.CloseButton = new Button();
            this.SuspendLayout();
            this.SetupTextBox.Font = new Font(FontFamily.GenericMonospace, 9F);
            this.SetupTextBox.Location = new Point(8, 8);
            this.SetupTextBox.Multiline = true;
            this.SetupTextBox.Name = "SetupTextBox";
            this.SetupTextBox.ReadOnly = true;
            this.SetupTextBox.ScrollBars = ScrollBars.Both;
            this.SetupTextBox.Size = new Size(560, 150);
            this.SetupTextBox.TabIndex = 0;
            this.SetupTextBox.WordWrap = false;
            this.CloseButton.DialogResult = DialogResult.OK;
            this.CloseButton.Location = new Point(493, 166);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new Size(75, 25);
            this.CloseButton.TabIndex = 1;
            this.CloseButton.Text = "Close";
            this.CloseButton.UseVisualStyleBackColor = true;
            this.AcceptButton = this.CloseButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(576, 200);
            this.Controls.Add(this.CloseButton);
            this.Controls.Add(this.SetupTextBox);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SensorSetupDisplayView";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
