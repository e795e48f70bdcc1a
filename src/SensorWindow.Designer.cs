using System.Windows.Forms;

namespace SelsaRa
{
    public partial class SensorWindow : Form
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.Main_Menu = new System.Windows.Forms.MenuStrip();
            this.Setup_ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deviceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.Zeroing_ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.firmwareUpgradeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.calculatorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MyAboutMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.OpenUserManual = new System.Windows.Forms.ToolStripMenuItem();
            this.MeasurmentGroupBox = new System.Windows.Forms.GroupBox();
            this.MeasurementValueLabel = new System.Windows.Forms.Label();
            this.AdditionalData1 = new System.Windows.Forms.Label();
            this.AdditionalData2 = new System.Windows.Forms.Label();
            this.AdditionalData3 = new System.Windows.Forms.Label();
            this.StartStopButton = new System.Windows.Forms.Button();
            this.SetMeasurementValueButton = new System.Windows.Forms.Button();
            this.OpenChartButton = new System.Windows.Forms.Button();
            this.SaveStartUpButton = new System.Windows.Forms.Button();
            this.SetupGroupBox = new System.Windows.Forms.GroupBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.RangeBox = new System.Windows.Forms.GroupBox();
            this.RangeChoice = new System.Windows.Forms.ComboBox();
            this.WavelengthBox = new System.Windows.Forms.GroupBox();
            this.WavelengthsChoiceComboBox = new System.Windows.Forms.ComboBox();
            this.FilterGroupBox = new System.Windows.Forms.GroupBox();
            this.ChoiceFilterComboBox = new System.Windows.Forms.ComboBox();
            this.PulseWidthGroupBox = new System.Windows.Forms.GroupBox();
            this.PulseWidthComboBox = new System.Windows.Forms.ComboBox();
            this.ThresholdEnergyGroupBox = new System.Windows.Forms.GroupBox();
            this.ThresholdComboBox = new System.Windows.Forms.ComboBox();
            this.StatisticGroupBox = new System.Windows.Forms.GroupBox();
            this.StatisticTimeCaptionLabel = new System.Windows.Forms.Label();
            this.StatisticTimeChoiceComboBox = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.AveragePrintLabel = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.MinimumPrintLabel = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.MaximumPrintLabel = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.STDevPrintLabel = new System.Windows.Forms.Label();
            this.CommandTermGroupBox = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.CommandStringTextBox = new System.Windows.Forms.TextBox();
            this.SendCommButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.TimeoutTextLabel = new System.Windows.Forms.Label();
            this.CommandReplyCaptionLabel = new System.Windows.Forms.Label();
            this.CommandReply = new System.Windows.Forms.Label();
            this.CommandTexLabel = new System.Windows.Forms.Label();
            this.DebugTestGroupBox = new System.Windows.Forms.GroupBox();
            this.TestNoiseButton = new System.Windows.Forms.Button();
            this.PingButton = new System.Windows.Forms.Button();
            this.ResetButton = new System.Windows.Forms.Button();
            this.EchoButton = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.BLACK_HOLE_button = new System.Windows.Forms.Button();
            this.StartCS_mode2_Button = new System.Windows.Forms.Button();
            this.StartCS_mode3_Button = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.TestSpeedButton = new System.Windows.Forms.Button();
            this.POWER = new System.Windows.Forms.RadioButton();
            this.RAW = new System.Windows.Forms.RadioButton();
            this.AMPS = new System.Windows.Forms.RadioButton();
            this.SimulFreqTextBox = new System.Windows.Forms.TextBox();
            this.SimulFreqButton = new System.Windows.Forms.Button();
            this.TurboUpgradeCheckBox = new System.Windows.Forms.CheckBox();
            this.AllPointsCheckBox = new System.Windows.Forms.CheckBox();
            this.CS_mode_label = new System.Windows.Forms.Label();
            this.CountMissPulseLabel = new System.Windows.Forms.Label();
            this.ReceiveLabel = new System.Windows.Forms.Label();
            this.UDP_SensorOptionsGroupBox = new System.Windows.Forms.GroupBox();
            this.UDP_CommandEnCheckBox = new System.Windows.Forms.CheckBox();
            this.CloseSocketButton = new System.Windows.Forms.Button();
            this.TestSocketButton = new System.Windows.Forms.Button();
            this.Main_Menu.SuspendLayout();
            this.MeasurmentGroupBox.SuspendLayout();
            this.SetupGroupBox.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.RangeBox.SuspendLayout();
            this.WavelengthBox.SuspendLayout();
            this.FilterGroupBox.SuspendLayout();
            this.PulseWidthGroupBox.SuspendLayout();
            this.ThresholdEnergyGroupBox.SuspendLayout();
            this.StatisticGroupBox.SuspendLayout();
            this.CommandTermGroupBox.SuspendLayout();
            this.DebugTestGroupBox.SuspendLayout();
            this.UDP_SensorOptionsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // Main_Menu
            // 
            this.Main_Menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Setup_ToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.Main_Menu.Location = new System.Drawing.Point(0, 0);
            this.Main_Menu.Name = "Main_Menu";
            this.Main_Menu.Size = new System.Drawing.Size(600, 24);
            this.Main_Menu.TabIndex = 5;
            this.Main_Menu.Text = "Main_Menu";
            // 
            // Setup_ToolStripMenuItem
            // 
            this.Setup_ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.deviceToolStripMenuItem,
            this.Zeroing_ToolStripMenuItem,
            this.firmwareUpgradeToolStripMenuItem,
            this.calculatorToolStripMenuItem});
            this.Setup_ToolStripMenuItem.Name = "Setup_ToolStripMenuItem";
            this.Setup_ToolStripMenuItem.Size = new System.Drawing.Size(49, 20);
            this.Setup_ToolStripMenuItem.Text = "Setup";
            // 
            // deviceToolStripMenuItem
            // 
            this.deviceToolStripMenuItem.Name = "deviceToolStripMenuItem";
            this.deviceToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.deviceToolStripMenuItem.Text = "Device";
            this.deviceToolStripMenuItem.Click += new System.EventHandler(this.SetupDeviceToolStripMenuItem_Click);
            // 
            // Zeroing_ToolStripMenuItem
            // 
            this.Zeroing_ToolStripMenuItem.Name = "Zeroing_ToolStripMenuItem";
            this.Zeroing_ToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.Zeroing_ToolStripMenuItem.Text = "Zeroing";
            this.Zeroing_ToolStripMenuItem.Click += new System.EventHandler(this.zeroingToolStripMenuItem_Click);
            // 
            // firmwareUpgradeToolStripMenuItem
            // 
            this.firmwareUpgradeToolStripMenuItem.Name = "firmwareUpgradeToolStripMenuItem";
            this.firmwareUpgradeToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.firmwareUpgradeToolStripMenuItem.Text = "Firmware Upgrade";
            this.firmwareUpgradeToolStripMenuItem.Click += new System.EventHandler(this.newFirmwareToolStripMenuItem_Click);
            // 
            // calculatorToolStripMenuItem
            // 
            this.calculatorToolStripMenuItem.Name = "calculatorToolStripMenuItem";
            this.calculatorToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.calculatorToolStripMenuItem.Text = "Calculator";
            this.calculatorToolStripMenuItem.Click += new System.EventHandler(this.calculatorToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MyAboutMenu,
            this.OpenUserManual});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // MyAboutMenu
            // 
            this.MyAboutMenu.Name = "MyAboutMenu";
            this.MyAboutMenu.Size = new System.Drawing.Size(180, 22);
            this.MyAboutMenu.Text = "About";
            this.MyAboutMenu.Click += new System.EventHandler(this.MyAboutMenu_Click);
            // 
            // OpenUserManual
            // 
            this.OpenUserManual.Name = "OpenUserManual";
            this.OpenUserManual.Size = new System.Drawing.Size(180, 22);
            this.OpenUserManual.Text = "User Manual";
            this.OpenUserManual.Click += new System.EventHandler(this.MyHelpFile_Click);
            // 
            // MeasurmentGroupBox
            // 
            this.MeasurmentGroupBox.Controls.Add(this.SaveStartUpButton);
            this.MeasurmentGroupBox.Controls.Add(this.OpenChartButton);
            this.MeasurmentGroupBox.Controls.Add(this.SetMeasurementValueButton);
            this.MeasurmentGroupBox.Controls.Add(this.StartStopButton);
            this.MeasurmentGroupBox.Controls.Add(this.AdditionalData3);
            this.MeasurmentGroupBox.Controls.Add(this.AdditionalData2);
            this.MeasurmentGroupBox.Controls.Add(this.AdditionalData1);
            this.MeasurmentGroupBox.Controls.Add(this.MeasurementValueLabel);
            this.MeasurmentGroupBox.Location = new System.Drawing.Point(12, 27);
            this.MeasurmentGroupBox.Name = "MeasurmentGroupBox";
            this.MeasurmentGroupBox.Size = new System.Drawing.Size(576, 132);
            this.MeasurmentGroupBox.TabIndex = 0;
            this.MeasurmentGroupBox.Text = "Measurement";
            // 
            // MeasurementValueLabel
            // 
            this.MeasurementValueLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 26F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MeasurementValueLabel.Location = new System.Drawing.Point(8, 16);
            this.MeasurementValueLabel.Name = "MeasurementValueLabel";
            this.MeasurementValueLabel.Size = new System.Drawing.Size(440, 54);
            this.MeasurementValueLabel.TabIndex = 0;
            this.MeasurementValueLabel.Text = "0.000";
            this.MeasurementValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // AdditionalData1
            // 
            this.AdditionalData1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AdditionalData1.Location = new System.Drawing.Point(10, 78);
            this.AdditionalData1.Name = "AdditionalData1";
            this.AdditionalData1.Size = new System.Drawing.Size(200, 22);
            this.AdditionalData1.TabIndex = 1;
            this.AdditionalData1.Text = "";
            this.AdditionalData1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // AdditionalData2
            // 
            this.AdditionalData2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AdditionalData2.Location = new System.Drawing.Point(216, 78);
            this.AdditionalData2.Name = "AdditionalData2";
            this.AdditionalData2.Size = new System.Drawing.Size(110, 22);
            this.AdditionalData2.TabIndex = 2;
            this.AdditionalData2.Text = "";
            this.AdditionalData2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // AdditionalData3
            // 
            this.AdditionalData3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AdditionalData3.Location = new System.Drawing.Point(332, 78);
            this.AdditionalData3.Name = "AdditionalData3";
            this.AdditionalData3.Size = new System.Drawing.Size(116, 22);
            this.AdditionalData3.TabIndex = 3;
            this.AdditionalData3.Text = "";
            this.AdditionalData3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // StartStopButton
            // 
            this.StartStopButton.Location = new System.Drawing.Point(458, 16);
            this.StartStopButton.Name = "StartStopButton";
            this.StartStopButton.Size = new System.Drawing.Size(110, 25);
            this.StartStopButton.TabIndex = 4;
            this.StartStopButton.Text = "Start";
            this.StartStopButton.UseVisualStyleBackColor = true;
            this.StartStopButton.Click += new System.EventHandler(this.StopStartButton_Click);
            // 
            // SetMeasurementValueButton
            // 
            this.SetMeasurementValueButton.Location = new System.Drawing.Point(458, 44);
            this.SetMeasurementValueButton.Name = "SetMeasurementValueButton";
            this.SetMeasurementValueButton.Size = new System.Drawing.Size(110, 25);
            this.SetMeasurementValueButton.TabIndex = 5;
            this.SetMeasurementValueButton.Text = "Energy";
            this.SetMeasurementValueButton.UseVisualStyleBackColor = true;
            this.SetMeasurementValueButton.Click += new System.EventHandler(this.SetMeasurementValueButton_Click);
            // 
            // OpenChartButton
            // 
            this.OpenChartButton.Location = new System.Drawing.Point(458, 72);
            this.OpenChartButton.Name = "OpenChartButton";
            this.OpenChartButton.Size = new System.Drawing.Size(110, 25);
            this.OpenChartButton.TabIndex = 6;
            this.OpenChartButton.Text = "Open Chart";
            this.OpenChartButton.UseVisualStyleBackColor = true;
            this.OpenChartButton.Click += new System.EventHandler(this.OpenChart_Click);
            // 
            // SaveStartUpButton
            // 
            this.SaveStartUpButton.Location = new System.Drawing.Point(458, 100);
            this.SaveStartUpButton.Name = "SaveStartUpButton";
            this.SaveStartUpButton.Size = new System.Drawing.Size(110, 25);
            this.SaveStartUpButton.TabIndex = 7;
            this.SaveStartUpButton.Text = "Save Start-up";
            this.SaveStartUpButton.UseVisualStyleBackColor = true;
            this.SaveStartUpButton.Visible = false;
            this.SaveStartUpButton.Click += new System.EventHandler(this.SaveStartUpButton_Click);
            // 
            // SetupGroupBox
            // 
            this.SetupGroupBox.Controls.Add(this.ThresholdEnergyGroupBox);
            this.SetupGroupBox.Controls.Add(this.PulseWidthGroupBox);
            this.SetupGroupBox.Controls.Add(this.FilterGroupBox);
            this.SetupGroupBox.Controls.Add(this.groupBox5);
            this.SetupGroupBox.Location = new System.Drawing.Point(12, 165);
            this.SetupGroupBox.Name = "SetupGroupBox";
            this.SetupGroupBox.Size = new System.Drawing.Size(576, 96);
            this.SetupGroupBox.TabIndex = 1;
            this.SetupGroupBox.Text = "Setup";
            this.SetupGroupBox.Visible = false;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.WavelengthBox);
            this.groupBox5.Controls.Add(this.RangeBox);
            this.groupBox5.Location = new System.Drawing.Point(6, 16);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(232, 72);
            this.groupBox5.TabIndex = 0;
            this.groupBox5.Text = "Head";
            // 
            // RangeBox
            // 
            this.RangeBox.Controls.Add(this.RangeChoice);
            this.RangeBox.Location = new System.Drawing.Point(6, 16);
            this.RangeBox.Name = "RangeBox";
            this.RangeBox.Size = new System.Drawing.Size(106, 48);
            this.RangeBox.TabIndex = 0;
            this.RangeBox.Text = "Range";
            // 
            // RangeChoice
            // 
            this.RangeChoice.FormattingEnabled = true;
            this.RangeChoice.Location = new System.Drawing.Point(8, 18);
            this.RangeChoice.Name = "RangeChoice";
            this.RangeChoice.Size = new System.Drawing.Size(90, 21);
            this.RangeChoice.TabIndex = 0;
            // 
            // WavelengthBox
            // 
            this.WavelengthBox.Controls.Add(this.WavelengthsChoiceComboBox);
            this.WavelengthBox.Location = new System.Drawing.Point(118, 16);
            this.WavelengthBox.Name = "WavelengthBox";
            this.WavelengthBox.Size = new System.Drawing.Size(106, 48);
            this.WavelengthBox.TabIndex = 1;
            this.WavelengthBox.Text = "Wavelength";
            this.WavelengthBox.Visible = false;
            // 
            // WavelengthsChoiceComboBox
            // 
            this.WavelengthsChoiceComboBox.FormattingEnabled = true;
            this.WavelengthsChoiceComboBox.Location = new System.Drawing.Point(8, 18);
            this.WavelengthsChoiceComboBox.Name = "WavelengthsChoiceComboBox";
            this.WavelengthsChoiceComboBox.Size = new System.Drawing.Size(90, 21);
            this.WavelengthsChoiceComboBox.TabIndex = 0;
            // 
            // FilterGroupBox
            // 
            this.FilterGroupBox.Controls.Add(this.ChoiceFilterComboBox);
            this.FilterGroupBox.Location = new System.Drawing.Point(246, 32);
            this.FilterGroupBox.Name = "FilterGroupBox";
            this.FilterGroupBox.Size = new System.Drawing.Size(104, 48);
            this.FilterGroupBox.TabIndex = 1;
            this.FilterGroupBox.Text = "Filter";
            this.FilterGroupBox.Visible = false;
            // 
            // ChoiceFilterComboBox
            // 
            this.ChoiceFilterComboBox.FormattingEnabled = true;
            this.ChoiceFilterComboBox.Location = new System.Drawing.Point(8, 18);
            this.ChoiceFilterComboBox.Name = "ChoiceFilterComboBox";
            this.ChoiceFilterComboBox.Size = new System.Drawing.Size(88, 21);
            this.ChoiceFilterComboBox.TabIndex = 0;
            // 
            // PulseWidthGroupBox
            // 
            this.PulseWidthGroupBox.Controls.Add(this.PulseWidthComboBox);
            this.PulseWidthGroupBox.Location = new System.Drawing.Point(356, 32);
            this.PulseWidthGroupBox.Name = "PulseWidthGroupBox";
            this.PulseWidthGroupBox.Size = new System.Drawing.Size(104, 48);
            this.PulseWidthGroupBox.TabIndex = 2;
            this.PulseWidthGroupBox.Text = "Pulse Width";
            this.PulseWidthGroupBox.Visible = false;
            // 
            // PulseWidthComboBox
            // 
            this.PulseWidthComboBox.FormattingEnabled = true;
            this.PulseWidthComboBox.Location = new System.Drawing.Point(8, 18);
            this.PulseWidthComboBox.Name = "PulseWidthComboBox";
            this.PulseWidthComboBox.Size = new System.Drawing.Size(88, 21);
            this.PulseWidthComboBox.TabIndex = 0;
            // 
            // ThresholdEnergyGroupBox
            // 
            this.ThresholdEnergyGroupBox.Controls.Add(this.ThresholdComboBox);
            this.ThresholdEnergyGroupBox.Location = new System.Drawing.Point(466, 32);
            this.ThresholdEnergyGroupBox.Name = "ThresholdEnergyGroupBox";
            this.ThresholdEnergyGroupBox.Size = new System.Drawing.Size(104, 48);
            this.ThresholdEnergyGroupBox.TabIndex = 3;
            this.ThresholdEnergyGroupBox.Text = "Threshold";
            this.ThresholdEnergyGroupBox.Visible = false;
            // 
            // ThresholdComboBox
            // 
            this.ThresholdComboBox.FormattingEnabled = true;
            this.ThresholdComboBox.Location = new System.Drawing.Point(8, 18);
            this.ThresholdComboBox.Name = "ThresholdComboBox";
            this.ThresholdComboBox.Size = new System.Drawing.Size(88, 21);
            this.ThresholdComboBox.TabIndex = 0;
            // 
            // StatisticGroupBox
            // 
            this.StatisticGroupBox.Controls.Add(this.STDevPrintLabel);
            this.StatisticGroupBox.Controls.Add(this.label14);
            this.StatisticGroupBox.Controls.Add(this.MaximumPrintLabel);
            this.StatisticGroupBox.Controls.Add(this.label11);
            this.StatisticGroupBox.Controls.Add(this.MinimumPrintLabel);
            this.StatisticGroupBox.Controls.Add(this.label9);
            this.StatisticGroupBox.Controls.Add(this.AveragePrintLabel);
            this.StatisticGroupBox.Controls.Add(this.label7);
            this.StatisticGroupBox.Controls.Add(this.StatisticTimeChoiceComboBox);
            this.StatisticGroupBox.Controls.Add(this.StatisticTimeCaptionLabel);
            this.StatisticGroupBox.Location = new System.Drawing.Point(12, 267);
            this.StatisticGroupBox.Name = "StatisticGroupBox";
            this.StatisticGroupBox.Size = new System.Drawing.Size(576, 72);
            this.StatisticGroupBox.TabIndex = 2;
            this.StatisticGroupBox.Text = "Statistics";
            this.StatisticGroupBox.Visible = false;
            // 
            // StatisticTimeCaptionLabel
            // 
            this.StatisticTimeCaptionLabel.AutoSize = true;
            this.StatisticTimeCaptionLabel.Location = new System.Drawing.Point(8, 20);
            this.StatisticTimeCaptionLabel.Name = "StatisticTimeCaptionLabel";
            this.StatisticTimeCaptionLabel.Size = new System.Drawing.Size(88, 13);
            this.StatisticTimeCaptionLabel.TabIndex = 0;
            this.StatisticTimeCaptionLabel.Text = "Average over (s):";
            // 
            // StatisticTimeChoiceComboBox
            // 
            this.StatisticTimeChoiceComboBox.FormattingEnabled = true;
            this.StatisticTimeChoiceComboBox.Items.AddRange(new object[] {
            "1",
            "5",
            "10",
            "30",
            "60",
            "600",
            "3600",
            "All samples"});
            this.StatisticTimeChoiceComboBox.Location = new System.Drawing.Point(10, 38);
            this.StatisticTimeChoiceComboBox.Name = "StatisticTimeChoiceComboBox";
            this.StatisticTimeChoiceComboBox.Size = new System.Drawing.Size(110, 21);
            this.StatisticTimeChoiceComboBox.TabIndex = 1;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(150, 22);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(50, 13);
            this.label7.TabIndex = 2;
            this.label7.Text = "Average:";
            // 
            // AveragePrintLabel
            // 
            this.AveragePrintLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AveragePrintLabel.Location = new System.Drawing.Point(212, 20);
            this.AveragePrintLabel.Name = "AveragePrintLabel";
            this.AveragePrintLabel.Size = new System.Drawing.Size(136, 18);
            this.AveragePrintLabel.TabIndex = 3;
            this.AveragePrintLabel.Text = "0.000";
            this.AveragePrintLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(150, 46);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(51, 13);
            this.label9.TabIndex = 4;
            this.label9.Text = "Minimum:";
            // 
            // MinimumPrintLabel
            // 
            this.MinimumPrintLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MinimumPrintLabel.Location = new System.Drawing.Point(212, 44);
            this.MinimumPrintLabel.Name = "MinimumPrintLabel";
            this.MinimumPrintLabel.Size = new System.Drawing.Size(136, 18);
            this.MinimumPrintLabel.TabIndex = 5;
            this.MinimumPrintLabel.Text = "0.000";
            this.MinimumPrintLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(362, 22);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(54, 13);
            this.label11.TabIndex = 6;
            this.label11.Text = "Maximum:";
            // 
            // MaximumPrintLabel
            // 
            this.MaximumPrintLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MaximumPrintLabel.Location = new System.Drawing.Point(426, 20);
            this.MaximumPrintLabel.Name = "MaximumPrintLabel";
            this.MaximumPrintLabel.Size = new System.Drawing.Size(142, 18);
            this.MaximumPrintLabel.TabIndex = 7;
            this.MaximumPrintLabel.Text = "0.000";
            this.MaximumPrintLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(362, 46);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(40, 13);
            this.label14.TabIndex = 8;
            this.label14.Text = "STDev:";
            // 
            // STDevPrintLabel
            // 
            this.STDevPrintLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.STDevPrintLabel.Location = new System.Drawing.Point(426, 44);
            this.STDevPrintLabel.Name = "STDevPrintLabel";
            this.STDevPrintLabel.Size = new System.Drawing.Size(142, 18);
            this.STDevPrintLabel.TabIndex = 9;
            this.STDevPrintLabel.Text = "0.000";
            this.STDevPrintLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // CommandTermGroupBox
            // 
            this.CommandTermGroupBox.Controls.Add(this.CommandTexLabel);
            this.CommandTermGroupBox.Controls.Add(this.CommandReply);
            this.CommandTermGroupBox.Controls.Add(this.CommandReplyCaptionLabel);
            this.CommandTermGroupBox.Controls.Add(this.TimeoutTextLabel);
            this.CommandTermGroupBox.Controls.Add(this.label2);
            this.CommandTermGroupBox.Controls.Add(this.SendCommButton);
            this.CommandTermGroupBox.Controls.Add(this.CommandStringTextBox);
            this.CommandTermGroupBox.Controls.Add(this.label1);
            this.CommandTermGroupBox.Location = new System.Drawing.Point(12, 345);
            this.CommandTermGroupBox.Name = "CommandTermGroupBox";
            this.CommandTermGroupBox.Size = new System.Drawing.Size(576, 104);
            this.CommandTermGroupBox.TabIndex = 3;
            this.CommandTermGroupBox.Text = "Command Terminal";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(57, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Command:";
            // 
            // CommandStringTextBox
            // 
            this.CommandStringTextBox.Location = new System.Drawing.Point(68, 20);
            this.CommandStringTextBox.Name = "CommandStringTextBox";
            this.CommandStringTextBox.Size = new System.Drawing.Size(298, 20);
            this.CommandStringTextBox.TabIndex = 1;
            this.CommandStringTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CommandStringEntered_KeyDown);
            this.CommandStringTextBox.DoubleClick += new System.EventHandler(this.SendCommandButton_Click);
            // 
            // SendCommButton
            // 
            this.SendCommButton.Location = new System.Drawing.Point(372, 18);
            this.SendCommButton.Name = "SendCommButton";
            this.SendCommButton.Size = new System.Drawing.Size(75, 23);
            this.SendCommButton.TabIndex = 2;
            this.SendCommButton.Text = "Send";
            this.SendCommButton.UseVisualStyleBackColor = true;
            this.SendCommButton.Click += new System.EventHandler(this.SendCommandButton_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(460, 23);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(48, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Timeout:";
            // 
            // TimeoutTextLabel
            // 
            this.TimeoutTextLabel.Location = new System.Drawing.Point(512, 23);
            this.TimeoutTextLabel.Name = "TimeoutTextLabel";
            this.TimeoutTextLabel.Size = new System.Drawing.Size(56, 13);
            this.TimeoutTextLabel.TabIndex = 4;
            this.TimeoutTextLabel.Text = "0";
            // 
            // CommandReplyCaptionLabel
            // 
            this.CommandReplyCaptionLabel.AutoSize = true;
            this.CommandReplyCaptionLabel.Location = new System.Drawing.Point(8, 50);
            this.CommandReplyCaptionLabel.Name = "CommandReplyCaptionLabel";
            this.CommandReplyCaptionLabel.Size = new System.Drawing.Size(37, 13);
            this.CommandReplyCaptionLabel.TabIndex = 5;
            this.CommandReplyCaptionLabel.Text = "Reply:";
            // 
            // CommandReply
            // 
            this.CommandReply.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.CommandReply.Location = new System.Drawing.Point(68, 46);
            this.CommandReply.Name = "CommandReply";
            this.CommandReply.Size = new System.Drawing.Size(500, 22);
            this.CommandReply.TabIndex = 6;
            this.CommandReply.Text = "";
            this.CommandReply.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // CommandTexLabel
            // 
            this.CommandTexLabel.Location = new System.Drawing.Point(8, 76);
            this.CommandTexLabel.Name = "CommandTexLabel";
            this.CommandTexLabel.Size = new System.Drawing.Size(560, 20);
            this.CommandTexLabel.TabIndex = 7;
            this.CommandTexLabel.Text = "";
            this.CommandTexLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // DebugTestGroupBox
            // 
            this.DebugTestGroupBox.Controls.Add(this.UDP_SensorOptionsGroupBox);
            this.DebugTestGroupBox.Controls.Add(this.ReceiveLabel);
            this.DebugTestGroupBox.Controls.Add(this.CountMissPulseLabel);
            this.DebugTestGroupBox.Controls.Add(this.CS_mode_label);
            this.DebugTestGroupBox.Controls.Add(this.AllPointsCheckBox);
            this.DebugTestGroupBox.Controls.Add(this.TurboUpgradeCheckBox);
            this.DebugTestGroupBox.Controls.Add(this.SimulFreqButton);
            this.DebugTestGroupBox.Controls.Add(this.SimulFreqTextBox);
            this.DebugTestGroupBox.Controls.Add(this.AMPS);
            this.DebugTestGroupBox.Controls.Add(this.RAW);
            this.DebugTestGroupBox.Controls.Add(this.POWER);
            this.DebugTestGroupBox.Controls.Add(this.TestSpeedButton);
            this.DebugTestGroupBox.Controls.Add(this.button4);
            this.DebugTestGroupBox.Controls.Add(this.button2);
            this.DebugTestGroupBox.Controls.Add(this.StartCS_mode3_Button);
            this.DebugTestGroupBox.Controls.Add(this.StartCS_mode2_Button);
            this.DebugTestGroupBox.Controls.Add(this.BLACK_HOLE_button);
            this.DebugTestGroupBox.Controls.Add(this.button1);
            this.DebugTestGroupBox.Controls.Add(this.EchoButton);
            this.DebugTestGroupBox.Controls.Add(this.ResetButton);
            this.DebugTestGroupBox.Controls.Add(this.PingButton);
            this.DebugTestGroupBox.Controls.Add(this.TestNoiseButton);
            this.DebugTestGroupBox.Location = new System.Drawing.Point(12, 455);
            this.DebugTestGroupBox.Name = "DebugTestGroupBox";
            this.DebugTestGroupBox.Size = new System.Drawing.Size(576, 196);
            this.DebugTestGroupBox.TabIndex = 4;
            this.DebugTestGroupBox.Text = "Debug / Test";
            // 
            // TestNoiseButton
            // 
            this.TestNoiseButton.Location = new System.Drawing.Point(8, 18);
            this.TestNoiseButton.Name = "TestNoiseButton";
            this.TestNoiseButton.Size = new System.Drawing.Size(88, 23);
            this.TestNoiseButton.TabIndex = 0;
            this.TestNoiseButton.Text = "Test Noise";
            this.TestNoiseButton.UseVisualStyleBackColor = true;
            this.TestNoiseButton.Click += new System.EventHandler(this.TestNoise_Click);
            // 
            // PingButton
            // 
            this.PingButton.Location = new System.Drawing.Point(100, 18);
            this.PingButton.Name = "PingButton";
            this.PingButton.Size = new System.Drawing.Size(88, 23);
            this.PingButton.TabIndex = 1;
            this.PingButton.Text = "Ping";
            this.PingButton.UseVisualStyleBackColor = true;
            this.PingButton.Click += new System.EventHandler(this.PingButton_Click);
            // 
            // ResetButton
            // 
            this.ResetButton.Location = new System.Drawing.Point(192, 18);
            this.ResetButton.Name = "ResetButton";
            this.ResetButton.Size = new System.Drawing.Size(88, 23);
            this.ResetButton.TabIndex = 2;
            this.ResetButton.Text = "Reset";
            this.ResetButton.UseVisualStyleBackColor = true;
            this.ResetButton.Click += new System.EventHandler(this.TestResetButton_Click);
            // 
            // EchoButton
            // 
            this.EchoButton.Location = new System.Drawing.Point(284, 18);
            this.EchoButton.Name = "EchoButton";
            this.EchoButton.Size = new System.Drawing.Size(88, 23);
            this.EchoButton.TabIndex = 3;
            this.EchoButton.Text = "Echo Off";
            this.EchoButton.UseVisualStyleBackColor = true;
            this.EchoButton.Click += new System.EventHandler(this.EchoButton_Click);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(376, 18);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(88, 23);
            this.button1.TabIndex = 4;
            this.button1.Text = "Test VE";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.TestCommandButton_Click);
            // 
            // BLACK_HOLE_button
            // 
            this.BLACK_HOLE_button.Location = new System.Drawing.Point(468, 18);
            this.BLACK_HOLE_button.Name = "BLACK_HOLE_button";
            this.BLACK_HOLE_button.Size = new System.Drawing.Size(88, 23);
            this.BLACK_HOLE_button.TabIndex = 5;
            this.BLACK_HOLE_button.Text = "Black Hole";
            this.BLACK_HOLE_button.UseVisualStyleBackColor = true;
            this.BLACK_HOLE_button.Click += new System.EventHandler(this.BLACK_HOLE_button_Click);
            // 
            // StartCS_mode2_Button
            // 
            this.StartCS_mode2_Button.Location = new System.Drawing.Point(8, 47);
            this.StartCS_mode2_Button.Name = "StartCS_mode2_Button";
            this.StartCS_mode2_Button.Size = new System.Drawing.Size(88, 23);
            this.StartCS_mode2_Button.TabIndex = 6;
            this.StartCS_mode2_Button.Text = "CS 2";
            this.StartCS_mode2_Button.UseVisualStyleBackColor = true;
            this.StartCS_mode2_Button.Click += new System.EventHandler(this.StartCS_mode2_Button_Click);
            // 
            // StartCS_mode3_Button
            // 
            this.StartCS_mode3_Button.Location = new System.Drawing.Point(100, 47);
            this.StartCS_mode3_Button.Name = "StartCS_mode3_Button";
            this.StartCS_mode3_Button.Size = new System.Drawing.Size(88, 23);
            this.StartCS_mode3_Button.TabIndex = 7;
            this.StartCS_mode3_Button.Text = "CS 3";
            this.StartCS_mode3_Button.UseVisualStyleBackColor = true;
            this.StartCS_mode3_Button.Click += new System.EventHandler(this.StartCS_mode3_Button_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(192, 47);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(88, 23);
            this.button2.TabIndex = 8;
            this.button2.Text = "CS 4";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.StartCS_mode4_Button_Click);
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(284, 47);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(88, 23);
            this.button4.TabIndex = 9;
            this.button4.Text = "CS 5";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.StartCS_mode6_Button_Click);
            // 
            // TestSpeedButton
            // 
            this.TestSpeedButton.Location = new System.Drawing.Point(376, 47);
            this.TestSpeedButton.Name = "TestSpeedButton";
            this.TestSpeedButton.Size = new System.Drawing.Size(180, 23);
            this.TestSpeedButton.TabIndex = 10;
            this.TestSpeedButton.Text = "Test Speed Start";
            this.TestSpeedButton.UseVisualStyleBackColor = true;
            this.TestSpeedButton.Click += new System.EventHandler(this.TestSpeedButton_Click);
            // 
            // POWER
            // 
            this.POWER.Checked = true;
            this.POWER.Location = new System.Drawing.Point(10, 80);
            this.POWER.Name = "POWER";
            this.POWER.Size = new System.Drawing.Size(64, 17);
            this.POWER.TabIndex = 11;
            this.POWER.TabStop = true;
            this.POWER.Text = "POWER";
            this.POWER.UseVisualStyleBackColor = true;
            this.POWER.CheckedChanged += new System.EventHandler(this.MeasurementChoice_Changed);
            // 
            // RAW
            // 
            this.RAW.Location = new System.Drawing.Point(80, 80);
            this.RAW.Name = "RAW";
            this.RAW.Size = new System.Drawing.Size(50, 17);
            this.RAW.TabIndex = 12;
            this.RAW.TabStop = true;
            this.RAW.Text = "RAW";
            this.RAW.UseVisualStyleBackColor = true;
            this.RAW.CheckedChanged += new System.EventHandler(this.MeasurementChoice_Changed);
            // 
            // AMPS
            // 
            this.AMPS.Location = new System.Drawing.Point(136, 80);
            this.AMPS.Name = "AMPS";
            this.AMPS.Size = new System.Drawing.Size(54, 17);
            this.AMPS.TabIndex = 13;
            this.AMPS.TabStop = true;
            this.AMPS.Text = "AMPS";
            this.AMPS.UseVisualStyleBackColor = true;
            this.AMPS.CheckedChanged += new System.EventHandler(this.MeasurementChoice_Changed);
            // 
            // SimulFreqTextBox
            // 
            this.SimulFreqTextBox.Location = new System.Drawing.Point(200, 79);
            this.SimulFreqTextBox.Name = "SimulFreqTextBox";
            this.SimulFreqTextBox.Size = new System.Drawing.Size(80, 20);
            this.SimulFreqTextBox.TabIndex = 14;
            // 
            // SimulFreqButton
            // 
            this.SimulFreqButton.Location = new System.Drawing.Point(284, 77);
            this.SimulFreqButton.Name = "SimulFreqButton";
            this.SimulFreqButton.Size = new System.Drawing.Size(88, 23);
            this.SimulFreqButton.TabIndex = 15;
            this.SimulFreqButton.Text = "Simul. Freq";
            this.SimulFreqButton.UseVisualStyleBackColor = true;
            this.SimulFreqButton.Click += new System.EventHandler(this.SimulFreqButton_Click);
            // 
            // TurboUpgradeCheckBox
            // 
            this.TurboUpgradeCheckBox.Location = new System.Drawing.Point(384, 80);
            this.TurboUpgradeCheckBox.Name = "TurboUpgradeCheckBox";
            this.TurboUpgradeCheckBox.Size = new System.Drawing.Size(54, 17);
            this.TurboUpgradeCheckBox.TabIndex = 16;
            this.TurboUpgradeCheckBox.Text = "Turbo";
            this.TurboUpgradeCheckBox.UseVisualStyleBackColor = true;
            // 
            // AllPointsCheckBox
            // 
            this.AllPointsCheckBox.Location = new System.Drawing.Point(456, 80);
            this.AllPointsCheckBox.Name = "AllPointsCheckBox";
            this.AllPointsCheckBox.Size = new System.Drawing.Size(72, 17);
            this.AllPointsCheckBox.TabIndex = 17;
            this.AllPointsCheckBox.Text = "All Points";
            this.AllPointsCheckBox.UseVisualStyleBackColor = true;
            this.AllPointsCheckBox.Click += new System.EventHandler(this.AllPointsCheckBox_Click);
            // 
            // CS_mode_label
            // 
            this.CS_mode_label.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.CS_mode_label.Location = new System.Drawing.Point(10, 108);
            this.CS_mode_label.Name = "CS_mode_label";
            this.CS_mode_label.Size = new System.Drawing.Size(170, 18);
            this.CS_mode_label.TabIndex = 18;
            this.CS_mode_label.Text = "CS mode";
            this.CS_mode_label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // CountMissPulseLabel
            // 
            this.CountMissPulseLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.CountMissPulseLabel.Location = new System.Drawing.Point(190, 108);
            this.CountMissPulseLabel.Name = "CountMissPulseLabel";
            this.CountMissPulseLabel.Size = new System.Drawing.Size(110, 18);
            this.CountMissPulseLabel.TabIndex = 19;
            this.CountMissPulseLabel.Text = "Miss pulses";
            this.CountMissPulseLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ReceiveLabel
            // 
            this.ReceiveLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ReceiveLabel.Location = new System.Drawing.Point(310, 108);
            this.ReceiveLabel.Name = "ReceiveLabel";
            this.ReceiveLabel.Size = new System.Drawing.Size(70, 18);
            this.ReceiveLabel.TabIndex = 20;
            this.ReceiveLabel.Text = "Rx %";
            this.ReceiveLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // UDP_SensorOptionsGroupBox
            // 
            this.UDP_SensorOptionsGroupBox.Controls.Add(this.TestSocketButton);
            this.UDP_SensorOptionsGroupBox.Controls.Add(this.CloseSocketButton);
            this.UDP_SensorOptionsGroupBox.Controls.Add(this.UDP_CommandEnCheckBox);
            this.UDP_SensorOptionsGroupBox.Location = new System.Drawing.Point(8, 134);
            this.UDP_SensorOptionsGroupBox.Name = "UDP_SensorOptionsGroupBox";
            this.UDP_SensorOptionsGroupBox.Size = new System.Drawing.Size(560, 54);
            this.UDP_SensorOptionsGroupBox.TabIndex = 21;
            this.UDP_SensorOptionsGroupBox.Text = "UDP";
            this.UDP_SensorOptionsGroupBox.Visible = false;
            // 
            // UDP_CommandEnCheckBox
            // 
            this.UDP_CommandEnCheckBox.Location = new System.Drawing.Point(10, 24);
            this.UDP_CommandEnCheckBox.Name = "UDP_CommandEnCheckBox";
            this.UDP_CommandEnCheckBox.Size = new System.Drawing.Size(98, 17);
            this.UDP_CommandEnCheckBox.TabIndex = 0;
            this.UDP_CommandEnCheckBox.Text = "UDP Commands";
            this.UDP_CommandEnCheckBox.UseVisualStyleBackColor = true;
            this.UDP_CommandEnCheckBox.CheckedChanged += new System.EventHandler(this.UDP_CommandEnCheckBox_CheckedChanged);
            // 
            // CloseSocketButton
            // 
            this.CloseSocketButton.Location = new System.Drawing.Point(130, 20);
            this.CloseSocketButton.Name = "CloseSocketButton";
            this.CloseSocketButton.Size = new System.Drawing.Size(90, 23);
            this.CloseSocketButton.TabIndex = 1;
            this.CloseSocketButton.Text = "Close Socket";
            this.CloseSocketButton.UseVisualStyleBackColor = true;
            this.CloseSocketButton.Click += new System.EventHandler(this.CloseSocketButton_Click);
            // 
            // TestSocketButton
            // 
            this.TestSocketButton.Location = new System.Drawing.Point(226, 20);
            this.TestSocketButton.Name = "TestSocketButton";
            this.TestSocketButton.Size = new System.Drawing.Size(90, 23);
            this.TestSocketButton.TabIndex = 2;
            this.TestSocketButton.Text = "Test Socket";
            this.TestSocketButton.UseVisualStyleBackColor = true;
            this.TestSocketButton.Click += new System.EventHandler(this.TestSocketButton_Click);
            // 
            // SensorWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 657);
            this.Controls.Add(this.DebugTestGroupBox);
            this.Controls.Add(this.CommandTermGroupBox);
            this.Controls.Add(this.StatisticGroupBox);
            this.Controls.Add(this.SetupGroupBox);
            this.Controls.Add(this.MeasurmentGroupBox);
            this.Controls.Add(this.Main_Menu);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MainMenuStrip = this.Main_Menu;
            this.MaximizeBox = false;
            this.Name = "SensorWindow";
            this.Text = "Sensor";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.SensorWindow_FormClosed);
            this.Main_Menu.ResumeLayout(false);
            this.Main_Menu.PerformLayout();
            this.MeasurmentGroupBox.ResumeLayout(false);
            this.MeasurmentGroupBox.PerformLayout();
            this.SetupGroupBox.ResumeLayout(false);
            this.SetupGroupBox.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.RangeBox.ResumeLayout(false);
            this.RangeBox.PerformLayout();
            this.WavelengthBox.ResumeLayout(false);
            this.WavelengthBox.PerformLayout();
            this.FilterGroupBox.ResumeLayout(false);
            this.FilterGroupBox.PerformLayout();
            this.PulseWidthGroupBox.ResumeLayout(false);
            this.PulseWidthGroupBox.PerformLayout();
            this.ThresholdEnergyGroupBox.ResumeLayout(false);
            this.ThresholdEnergyGroupBox.PerformLayout();
            this.StatisticGroupBox.ResumeLayout(false);
            this.StatisticGroupBox.PerformLayout();
            this.CommandTermGroupBox.ResumeLayout(false);
            this.CommandTermGroupBox.PerformLayout();
            this.DebugTestGroupBox.ResumeLayout(false);
            this.DebugTestGroupBox.PerformLayout();
            this.UDP_SensorOptionsGroupBox.ResumeLayout(false);
            this.UDP_SensorOptionsGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        // Caption labels that have no field in SensorWindow.cs.
        private System.Windows.Forms.Label StatisticTimeCaptionLabel;
        private System.Windows.Forms.Label CommandReplyCaptionLabel;
    }
}
