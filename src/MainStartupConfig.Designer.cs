using System.Net.Sockets;
using System.IO.Ports;
using System.Windows.Forms;
namespace SelsaRa
{
	public partial class MainStartupConfig : Form
	{
		// Clean up any resources being used.
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			this.LabelNicText = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.COM_PortBR = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// LabelNicText
			// 
			this.LabelNicText.AutoSize = true;
			this.LabelNicText.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			this.LabelNicText.ForeColor = System.Drawing.SystemColors.WindowText;
			this.LabelNicText.Location = new System.Drawing.Point(12, 35);
			this.LabelNicText.Name = "LabelNicText";
			this.LabelNicText.Size = new System.Drawing.Size(287, 18);
			this.LabelNicText.TabIndex = 19;
			this.LabelNicText.Text = "Startup Ethernet Interface for search:";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			this.label1.ForeColor = System.Drawing.SystemColors.WindowText;
			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(147, 18);
			this.label1.TabIndex = 20;
			this.label1.Text = "RS232 Baud Rate:";
			// 
			// COM_PortBR
			// 
			this.COM_PortBR.FormattingEnabled = true;
			this.COM_PortBR.Location = new System.Drawing.Point(165, 7);
			this.COM_PortBR.Name = "COM_PortBR";
			this.COM_PortBR.Size = new System.Drawing.Size(81, 21);
			this.COM_PortBR.TabIndex = 21;
			// 
			// MainStartupConfig
			// 
			this.ClientSize = new System.Drawing.Size(437, 142);
			this.Controls.Add(this.COM_PortBR);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.LabelNicText);
			this.Name = "MainStartupConfig";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainStartupConfig_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label LabelNicText;
		private System.Windows.Forms.Label label1;
		private ComboBox COM_PortBR;
	}
}
