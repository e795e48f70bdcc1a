/*
 * Lets the user pick or type four octets and, on Add, turns them into a dotted IPv4 string. The
 * constructor fills each combo box with 0 to 255. The click handler parses and range-checks all
 * four, stores the result in the public NewIP and sets AddIP, then closes the form whether or not
 * the entry was accepted.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using System.Windows.Forms.DataVisualization.Charting;
// This controls ZedGraph
using ZedGraph;

namespace SelsaRa
{
  public class AddNewIPaddress : System.Windows.Forms.Form
  {
    private System.Windows.Forms.GroupBox IP_GroupBox;
    private System.Windows.Forms.Button AddNewIP;
    private System.Windows.Forms.ComboBox IP3_ComboBox;
    private System.Windows.Forms.ComboBox IP2_ComboBox;
    private System.Windows.Forms.ComboBox IP1_ComboBox;
    private System.Windows.Forms.ComboBox IP0_ComboBox;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label14;

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    public string NewIP = "0.0.0.0";
    public bool AddIP;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }


    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.IP_GroupBox = new System.Windows.Forms.GroupBox();
      this.AddNewIP = new System.Windows.Forms.Button();
      this.label3 = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.label14 = new System.Windows.Forms.Label();
      this.IP3_ComboBox = new System.Windows.Forms.ComboBox();
      this.IP2_ComboBox = new System.Windows.Forms.ComboBox();
      this.IP1_ComboBox = new System.Windows.Forms.ComboBox();
      this.IP0_ComboBox = new System.Windows.Forms.ComboBox();
      this.IP_GroupBox.SuspendLayout();
      this.SuspendLayout();
      // 
      // IP_GroupBox
      // 
      this.IP_GroupBox.Controls.Add(this.AddNewIP);
      this.IP_GroupBox.Controls.Add(this.label3);
      this.IP_GroupBox.Controls.Add(this.label1);
      this.IP_GroupBox.Controls.Add(this.label14);
      this.IP_GroupBox.Controls.Add(this.IP3_ComboBox);
      this.IP_GroupBox.Controls.Add(this.IP2_ComboBox);
      this.IP_GroupBox.Controls.Add(this.IP1_ComboBox);
      this.IP_GroupBox.Controls.Add(this.IP0_ComboBox);
      this.IP_GroupBox.Location = new System.Drawing.Point(12, 12);
      this.IP_GroupBox.Name = "IP_GroupBox";
      this.IP_GroupBox.Size = new System.Drawing.Size(435, 42);
      this.IP_GroupBox.TabIndex = 83;
      this.IP_GroupBox.TabStop = false;
      this.IP_GroupBox.Text = "IP";
      // 
      // AddNewIP
      // 
      this.AddNewIP.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
      this.AddNewIP.Location = new System.Drawing.Point(363, 12);
      this.AddNewIP.Name = "AddNewIP";
      this.AddNewIP.Size = new System.Drawing.Size(65, 23);
      this.AddNewIP.TabIndex = 83;
      this.AddNewIP.Text = "Add";
      this.AddNewIP.UseVisualStyleBackColor = true;
      this.AddNewIP.Click += new System.EventHandler(this.AddNewIP_Click);
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
      this.label3.Location = new System.Drawing.Point(266, 15);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(14, 20);
      this.label3.TabIndex = 84;
      this.label3.Text = ".";
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
      this.label1.Location = new System.Drawing.Point(174, 15);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(14, 20);
      this.label1.TabIndex = 83;
      this.label1.Text = ".";
      // 
      // label14
      // 
      this.label14.AutoSize = true;
      this.label14.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
      this.label14.Location = new System.Drawing.Point(82, 15);
      this.label14.Name = "label14";
      this.label14.Size = new System.Drawing.Size(14, 20);
      this.label14.TabIndex = 75;
      this.label14.Text = ".";
      // 
      // IP3_ComboBox
      // 
      this.IP3_ComboBox.AccessibleDescription = "0";
      this.IP3_ComboBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
      this.IP3_ComboBox.ImeMode = System.Windows.Forms.ImeMode.On;
      this.IP3_ComboBox.Location = new System.Drawing.Point(282, 14);
      this.IP3_ComboBox.Name = "IP3_ComboBox";
      this.IP3_ComboBox.Size = new System.Drawing.Size(74, 21);
      this.IP3_ComboBox.TabIndex = 74;
      this.IP3_ComboBox.Text = "0";
      // 
      // IP2_ComboBox
      // 
      this.IP2_ComboBox.AccessibleDescription = "0";
      this.IP2_ComboBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
      this.IP2_ComboBox.ImeMode = System.Windows.Forms.ImeMode.On;
      this.IP2_ComboBox.Location = new System.Drawing.Point(190, 15);
      this.IP2_ComboBox.Name = "IP2_ComboBox";
      this.IP2_ComboBox.Size = new System.Drawing.Size(74, 21);
      this.IP2_ComboBox.TabIndex = 73;
      this.IP2_ComboBox.Text = "0";
      // 
      // IP1_ComboBox
      // 
      this.IP1_ComboBox.AccessibleDescription = "0";
      this.IP1_ComboBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
      this.IP1_ComboBox.ImeMode = System.Windows.Forms.ImeMode.On;
      this.IP1_ComboBox.Location = new System.Drawing.Point(97, 15);
      this.IP1_ComboBox.Name = "IP1_ComboBox";
      this.IP1_ComboBox.Size = new System.Drawing.Size(74, 21);
      this.IP1_ComboBox.TabIndex = 72;
      this.IP1_ComboBox.Text = "0";
      // 
      // IP0_ComboBox
      // 
      this.IP0_ComboBox.AccessibleDescription = "0";
      this.IP0_ComboBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
      this.IP0_ComboBox.ImeMode = System.Windows.Forms.ImeMode.On;
      this.IP0_ComboBox.Location = new System.Drawing.Point(7, 15);
      this.IP0_ComboBox.Name = "IP0_ComboBox";
      this.IP0_ComboBox.Size = new System.Drawing.Size(74, 21);
      this.IP0_ComboBox.TabIndex = 71;
      this.IP0_ComboBox.Text = "0";
      // 
      // AddNewIPaddress
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(454, 66);
      this.Controls.Add(this.IP_GroupBox);
      this.Name = "AddNewIPaddress";
      this.Text = "Add New IP Address";
      this.IP_GroupBox.ResumeLayout(false);
      this.IP_GroupBox.PerformLayout();
      this.ResumeLayout(false);
    }
    #endregion

    public AddNewIPaddress()
    {
      InitializeComponent();

      // One shared array of the strings "0" to "255" feeds all four boxes, so any value picked
      // from a list passes the range check.
      string[] octets = new string[256];
      for (int i = 0; i < 256 ; i++)
      {
        octets[i] = i.ToString();
      }
      IP0_ComboBox.Items.AddRange(octets);
      IP1_ComboBox.Items.AddRange(octets);
      IP2_ComboBox.Items.AddRange(octets);
      IP3_ComboBox.Items.AddRange(octets);
    }

    private void AddNewIP_Click(object sender, EventArgs e)
    {
      try
      {
        // Empty, non-numeric, negative or above-65535 text throws here and reaches the catch; 256
        // to 65535 parse but fail the check below, e.g. "300".
        int IP0 = Convert.ToUInt16(IP0_ComboBox.Text);
        int IP1 = Convert.ToUInt16(IP1_ComboBox.Text);
        int IP2 = Convert.ToUInt16(IP2_ComboBox.Text);
        int IP3 = Convert.ToUInt16(IP3_ComboBox.Text);
        if (IP0 <= 255 && IP1 <= 255 && IP2 <= 255 && IP3 <= 255)
        {
          // The validated numbers are joined, so an entry like "007" is listed as "7".
          NewIP = IP0 + "." + IP1 + "." + IP2 + "." + IP3;
          AddIP = true;
        }
        else
        {
          MessageBox.Show("Bad IP", "", MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }
      }
      catch
      {
        MessageBox.Show("Bad IP", "", MessageBoxButtons.OK, MessageBoxIcon.Stop);
      }
      // Runs after success and after both failure paths, so a rejected entry closes the form with
      // AddIP unset.
      this.Close();
    }
  }
}
