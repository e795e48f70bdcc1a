/*
 * Lets the user pick one startup network interface and an RS232 baud rate, then saves them. The
 * constructor loads the stored parameters from MainWindow, adds one check box per interface name
 * below the interface label and preselects the stored baud rate. Handlers are attached only after
 * these initial values are set, so loading never marks the form as changed. The check-box handler
 * keeps at most one box checked and records its 1-based position. On closing, the edited
 * parameters are written back and pushed into MainWindow only if something changed.
 */
using System;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.IO.Ports;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Drawing;

namespace SelsaRa
{
	public partial class MainStartupConfig : Form
	{
		private string[] nameOfNics;
		private CheckBox[] interfaceCheckBoxArray;
		/// <summary>
		/// Working copy of the stored startup parameters: the handlers edit it, and it is written
		/// out on close.
		/// </summary>
		private MainWindow.MainStartupParmsFromIniFile new_param;
		private MainWindow MW;
		/// <summary>
		/// Set by any user change to either control; closing saves only when it is true.
		/// </summary>
		private bool need_save;

		public MainStartupConfig(string [] nics, MainWindow tMW)
		{
			InitializeComponent();
			MW = tMW;
			MW.ReadMainStartupParmsIniFile(out new_param);
			// The first box goes 5 pixels below the interface label, e.g. Y 35 + height 18 + 5 =
			// 58, and each later box 17 + 5 = 22 lower (58, 80, 102...).
			int DY = LabelNicText.Location.Y + LabelNicText.Size.Height + 5;
			nameOfNics = nics;
			interfaceCheckBoxArray = new CheckBox[nameOfNics.Length];
			int i = 0;
			try
			{
				foreach(CheckBox aa in interfaceCheckBoxArray)
				{
					//
					// interfaceCheckBox
					// 
					interfaceCheckBoxArray[i] = new CheckBox();
					this.Controls.Add(interfaceCheckBoxArray[i]);
					this.interfaceCheckBoxArray[i].AutoSize = true;
					this.interfaceCheckBoxArray[i].Location = new System.Drawing.Point(10, DY);
					this.interfaceCheckBoxArray[i].Name = nameOfNics[i];
					this.interfaceCheckBoxArray[i].Size = new System.Drawing.Size(80, 17);
					this.interfaceCheckBoxArray[i].TabIndex = 0;
					this.interfaceCheckBoxArray[i].Text = nameOfNics[i];
					this.interfaceCheckBoxArray[i].UseVisualStyleBackColor = true;
					DY += this.interfaceCheckBoxArray[i].Size.Height + 5;
					// After each box the form height is reset to fit that box plus a 50-pixel
					// margin, so the last box decides the final height.
					this.Size = new Size(this.Size.Width, DY + this.interfaceCheckBoxArray[i].Size.Height + 50 );
					// NIC_INDEX is 1-based, with 0 for none, so a stored 2 checks the second box.
					if(new_param.NIC_INDEX == i+1)
					{
						interfaceCheckBoxArray[i].Checked = true;
					}
					this.interfaceCheckBoxArray[i].CheckStateChanged += new System.EventHandler(this.interfaceCheckBox_CheckStateChanged);
					i++;
				}
			}
			catch{}
			COM_PortBR.Items.Clear();
			COM_PortBR.Items.AddRange(GlobalFunctions.BaudRates);
			string StringBaudRates;
			int BaudRateIndex;
			GlobalFunctions.CheckBaudRate(new_param.BAUDRATE.ToString(), out StringBaudRates, out BaudRateIndex);
			// BaudRateIndex is the position of the stored rate within BaudRates.
			COM_PortBR.SelectedIndex = BaudRateIndex;
			COM_PortBR.SelectedIndexChanged += new EventHandler(COM_PortBR_SelectedIndexChanged);
		}

		private void interfaceCheckBox_CheckStateChanged(object sender, EventArgs e)
		{
    		var checkbox = sender as CheckBox;
    		if (checkbox == null)
        		return;
    		need_save = true;
    		int i = 0;
    		foreach (var other in interfaceCheckBoxArray)
    		{
    			// The counter is incremented before the comparison, so the first box yields index
    			// 1, matching the 1-based NIC_INDEX.
    			i++;
				// The handler is detached while the other boxes are cleared. Otherwise setting
				// Checked=false would re-enter this handler and overwrite NIC_INDEX with the box
				// being cleared. Unchecking the checked box leaves NIC_INDEX at 0, no interface.
				other.CheckStateChanged -= new System.EventHandler(this.interfaceCheckBox_CheckStateChanged);
    		    if (!ReferenceEquals(checkbox, other))
    		        other.Checked = false;
    		    else
    		    	new_param.NIC_INDEX = checkbox.Checked ? i : 0;
				other.CheckStateChanged += new System.EventHandler(this.interfaceCheckBox_CheckStateChanged);
            }
		}

		private void MainStartupConfig_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			if(need_save)
			{
				try{
					string tbaud;
					int tindex;
					// Re-validates whatever text the combo box shows; if that fails or the result
					// does not convert to an integer, the default rate is stored instead.
					GlobalFunctions.CheckBaudRate(COM_PortBR.Text, out tbaud, out tindex);
					new_param.BAUDRATE = Convert.ToInt32(tbaud);
				}
				catch
				{
					new_param.BAUDRATE = GlobalFunctions.DefaultBaudRate;
				}
				MW.WriteMainStartupParmsIniFile(new_param);
				MW.MainStartup = new_param;
				MW.ComPortClass.baud_rate = new_param.BAUDRATE;
				// NIC_INDEX is 1-based and the combo box 0-based; a stored 0 (no interface) gives
				// -1, which leaves the combo box with no selection.
				MW.NetInterfacesComboBox.SelectedIndex = new_param.NIC_INDEX-1;
			}
		}

		private void COM_PortBR_SelectedIndexChanged(object sender, EventArgs e)
		{
			need_save = true;
		}
	}
}
