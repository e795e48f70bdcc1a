/*
 * Shows the inlet temperature, outlet temperature and flow it was given as editable text, and
 * shows the cooling-water power computed from them. Any edit recomputes the power. The constructor
 * fills the three boxes before it attaches the TextChanged handlers, so filling them starts no
 * recalculation. One explicit call then shows the first result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelsaRa
{
    /// <summary>
    /// Power carried away by the cooling water of a water-flow head:
    /// P [W] = 4186 J/(kg K) x 1 kg/l x flow [l/min] / 60 x (Tout - Tin).
    /// </summary>
    public class Calculator : Form
    {
        private const double WaterHeatCapacity = 4186.0;   // J/(kg K)
        private const double WaterDensity = 1.0;            // kg/l

        private TableLayoutPanel ValuesLayout;
        private TextBox T_IN_TextBox;
        private TextBox T_OUT_TextBox;
        private TextBox FlowTextBox;
        private Label PowerLabel;

        public Calculator(double T_IN, double T_OUT, double FLOW)
        {
            InitializeComponent();
            T_IN_TextBox.Text = T_IN.ToString("0.00");
            T_OUT_TextBox.Text = T_OUT.ToString("0.00");
            FlowTextBox.Text = FLOW.ToString("0.00");
            T_IN_TextBox.TextChanged += new EventHandler(Value_TextChanged);
            T_OUT_TextBox.TextChanged += new EventHandler(Value_TextChanged);
            FlowTextBox.TextChanged += new EventHandler(Value_TextChanged);
            // The handlers are attached only after the boxes are filled, so this call is what
            // gives the power label its first value.
            CalculatePower();
        }

        private void InitializeComponent()
        {
            this.ValuesLayout = new TableLayoutPanel();
            this.T_IN_TextBox = new TextBox();
            this.T_OUT_TextBox = new TextBox();
            this.FlowTextBox = new TextBox();
            this.PowerLabel = new Label();
            this.ValuesLayout.SuspendLayout();
            this.SuspendLayout();
            this.ValuesLayout.ColumnCount = 2;
            this.ValuesLayout.Dock = DockStyle.Fill;
            this.ValuesLayout.Padding = new Padding(8);
            AddRow("T in (°C):", this.T_IN_TextBox);
            AddRow("T out (°C):", this.T_OUT_TextBox);
            AddRow("Flow (l/min):", this.FlowTextBox);
            this.PowerLabel.AutoSize = true;
            this.PowerLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold);
            AddRow("Power (W):", this.PowerLabel);
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(300, 140);
            this.Controls.Add(this.ValuesLayout);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Calculator";
            this.Text = "Calculator";
            this.ValuesLayout.ResumeLayout(false);
            this.ValuesLayout.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Adds the caption first and the control second. With two columns, the table places each
        /// pair as one row: caption on the left, value on the right. Every value control is set to
        /// 150 pixels wide.
        /// </summary>
        private void AddRow(string caption, Control value)
        {
            Label label = new Label();
            label.AutoSize = true;
            label.Text = caption;
            label.Anchor = AnchorStyles.Left;
            value.Width = 150;
            this.ValuesLayout.Controls.Add(label);
            this.ValuesLayout.Controls.Add(value);
        }

        private void Value_TextChanged(object sender, EventArgs e)
        {
            CalculatePower();
        }

        private void CalculatePower()
        {
            double tIn, tOut, flow;
            // All three boxes must parse as doubles in the current culture. If any one fails, the
            // label shows red text, not a stale power.
            if (double.TryParse(T_IN_TextBox.Text, out tIn) && double.TryParse(T_OUT_TextBox.Text, out tOut) && double.TryParse(FlowTextBox.Text, out flow))
            {
                PowerLabel.ForeColor = Color.Black;
                // Example: 2 l/min with a 5 degree rise gives 4186 x 1 x 2 / 60 x 5 = 697.67. An
                // outlet colder than the inlet gives a negative power.
                PowerLabel.Text = (WaterHeatCapacity * WaterDensity * flow / 60.0 * (tOut - tIn)).ToString("0.00");
            }
            else
            {
                PowerLabel.ForeColor = Color.Red;
                PowerLabel.Text = "Not a number";
            }
        }
    }
}
