using System.Windows.Forms;
namespace SelsaRa
{
	public partial class MainWindow : Form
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
			this.MainMenu = new System.Windows.Forms.MenuStrip();
			this.SetupMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.StartupConfigMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.HelpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.AboutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.UserManualMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.LabelNetInterface = new System.Windows.Forms.Label();
			this.NetInterfacesComboBox = new System.Windows.Forms.ComboBox();
			this.SearchButton = new System.Windows.Forms.Button();
			this.AddIPButton = new System.Windows.Forms.Button();
			this.ConnectButton = new System.Windows.Forms.Button();
			this.DevicesListBox = new System.Windows.Forms.ListBox();
			this.MainMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// MainMenu
			// 
			this.MainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.SetupMenuItem,
			this.HelpMenuItem});
			this.MainMenu.Location = new System.Drawing.Point(0, 0);
			this.MainMenu.Name = "MainMenu";
			this.MainMenu.Size = new System.Drawing.Size(560, 24);
			this.MainMenu.TabIndex = 0;
			// 
			// SetupMenuItem
			// 
			this.SetupMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.StartupConfigMenuItem});
			this.SetupMenuItem.Name = "SetupMenuItem";
			this.SetupMenuItem.Text = "Setup";
			// 
			// StartupConfigMenuItem
			// 
			this.StartupConfigMenuItem.Name = "StartupConfigMenuItem";
			this.StartupConfigMenuItem.Text = "Startup configuration";
			this.StartupConfigMenuItem.Click += new System.EventHandler(this.StartupConfigMenuItem_Click);
			// 
			// HelpMenuItem
			// 
			this.HelpMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.AboutMenuItem,
			this.UserManualMenuItem});
			this.HelpMenuItem.Name = "HelpMenuItem";
			this.HelpMenuItem.Text = "Help";
			// 
			// AboutMenuItem
			// 
			this.AboutMenuItem.Name = "AboutMenuItem";
			this.AboutMenuItem.Text = "About";
			this.AboutMenuItem.Click += new System.EventHandler(this.AboutMenuItem_Click);
			// 
			// UserManualMenuItem
			// 
			this.UserManualMenuItem.Name = "UserManualMenuItem";
			this.UserManualMenuItem.Text = "User manual";
			this.UserManualMenuItem.Click += new System.EventHandler(this.UserManualMenuItem_Click);
			// 
			// LabelNetInterface
			// 
			this.LabelNetInterface.AutoSize = true;
			this.LabelNetInterface.Location = new System.Drawing.Point(12, 37);
			this.LabelNetInterface.Name = "LabelNetInterface";
			this.LabelNetInterface.Size = new System.Drawing.Size(96, 13);
			this.LabelNetInterface.TabIndex = 1;
			this.LabelNetInterface.Text = "Network interface:";
			// 
			// NetInterfacesComboBox
			// 
			this.NetInterfacesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.NetInterfacesComboBox.FormattingEnabled = true;
			this.NetInterfacesComboBox.Location = new System.Drawing.Point(120, 34);
			this.NetInterfacesComboBox.Name = "NetInterfacesComboBox";
			this.NetInterfacesComboBox.Size = new System.Drawing.Size(220, 21);
			this.NetInterfacesComboBox.TabIndex = 2;
			// 
			// SearchButton
			// 
			this.SearchButton.Location = new System.Drawing.Point(350, 32);
			this.SearchButton.Name = "SearchButton";
			this.SearchButton.Size = new System.Drawing.Size(90, 25);
			this.SearchButton.TabIndex = 3;
			this.SearchButton.Text = "Search";
			this.SearchButton.UseVisualStyleBackColor = true;
			this.SearchButton.Click += new System.EventHandler(this.SearchButton_Click);
			// 
			// AddIPButton
			// 
			this.AddIPButton.Location = new System.Drawing.Point(450, 32);
			this.AddIPButton.Name = "AddIPButton";
			this.AddIPButton.Size = new System.Drawing.Size(90, 25);
			this.AddIPButton.TabIndex = 4;
			this.AddIPButton.Text = "Add IP...";
			this.AddIPButton.UseVisualStyleBackColor = true;
			this.AddIPButton.Click += new System.EventHandler(this.AddIPButton_Click);
			// 
			// DevicesListBox
			// 
			this.DevicesListBox.FormattingEnabled = true;
			this.DevicesListBox.HorizontalScrollbar = true;
			this.DevicesListBox.Location = new System.Drawing.Point(12, 66);
			this.DevicesListBox.Name = "DevicesListBox";
			this.DevicesListBox.Size = new System.Drawing.Size(528, 160);
			this.DevicesListBox.TabIndex = 5;
			this.DevicesListBox.DoubleClick += new System.EventHandler(this.ConnectButton_Click);
			// 
			// ConnectButton
			// 
			this.ConnectButton.Location = new System.Drawing.Point(450, 236);
			this.ConnectButton.Name = "ConnectButton";
			this.ConnectButton.Size = new System.Drawing.Size(90, 25);
			this.ConnectButton.TabIndex = 6;
			this.ConnectButton.Text = "Connect";
			this.ConnectButton.UseVisualStyleBackColor = true;
			this.ConnectButton.Click += new System.EventHandler(this.ConnectButton_Click);
			// 
			// MainWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(560, 273);
			this.Controls.Add(this.ConnectButton);
			this.Controls.Add(this.DevicesListBox);
			this.Controls.Add(this.AddIPButton);
			this.Controls.Add(this.SearchButton);
			this.Controls.Add(this.NetInterfacesComboBox);
			this.Controls.Add(this.LabelNetInterface);
			this.Controls.Add(this.MainMenu);
			this.MainMenuStrip = this.MainMenu;
			this.Name = "MainWindow";
			this.Text = "DalviTor";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainWindow_FormClosed);
			this.MainMenu.ResumeLayout(false);
			this.MainMenu.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MenuStrip MainMenu;
		private System.Windows.Forms.ToolStripMenuItem SetupMenuItem;
		private System.Windows.Forms.ToolStripMenuItem StartupConfigMenuItem;
		private System.Windows.Forms.ToolStripMenuItem HelpMenuItem;
		private System.Windows.Forms.ToolStripMenuItem AboutMenuItem;
		private System.Windows.Forms.ToolStripMenuItem UserManualMenuItem;
		private System.Windows.Forms.Label LabelNetInterface;
		public System.Windows.Forms.ComboBox NetInterfacesComboBox;
		private System.Windows.Forms.Button SearchButton;
		private System.Windows.Forms.Button AddIPButton;
		private System.Windows.Forms.Button ConnectButton;
		private System.Windows.Forms.ListBox DevicesListBox;
	}
}
