using System;
using System.Drawing;
using System.Windows.Forms;
using ZedGraph;

namespace SelsaRa
{
    /// <summary>
    /// The sensor window's graph: its readings against the seconds since the first point. Water
    /// flow heads also plot flow and temperatures. The lines belong to the sensor window, which
    /// keeps adding points while the chart is closed.
    /// </summary>
    public class Chart : Form
    {
        public ZedGraphControl myGraphControl;
        private SensorWindow SW;

        public Chart(SensorWindow SWT)
        {
            SW = SWT;
            myGraphControl = new ZedGraphControl();
            myGraphControl.Dock = DockStyle.Fill;
            Controls.Add(myGraphControl);
            ClientSize = new Size(640, 420);
            Text = "Graph";

            GraphPane pane = myGraphControl.GraphPane;
            pane.Title.Text = "";
            pane.Title.IsVisible = false;
            pane.XAxis.Title.Text = "Time (s)";
            // The legend names each line and its unit.
            pane.YAxis.Title.IsVisible = false;
            AddLine(pane, SW.PowerLine, Color.Blue);
            if (SW.currentSensor.Type == SensorWindow.SensorType.WM)
            {
                AddLine(pane, SW.FlowRateLine, Color.Green);
                AddLine(pane, SW.TempInLine, Color.DarkCyan);
                AddLine(pane, SW.TempOutLine, Color.Red);
                AddLine(pane, SW.TempDeltaLine, Color.Orange);
            }
            myGraphControl.AxisChange();
            FormClosed += new FormClosedEventHandler(Chart_FormClosed);
        }

        private static void AddLine(GraphPane pane, LineItem line, Color color)
        {
            line.Color = color;
            line.Symbol.Type = SymbolType.None;
            pane.CurveList.Add(line);
        }

        /// <summary>
        /// Empties the lines; the next point restarts the time axis at 0.
        /// </summary>
        public void ResetChart()
        {
            SW.PowerLine.Clear();
            SW.FlowRateLine.Clear();
            SW.TempInLine.Clear();
            SW.TempOutLine.Clear();
            SW.TempDeltaLine.Clear();
            SW.FirstPointFlag = true;
            myGraphControl.AxisChange();
        }

        private void Chart_FormClosed(object sender, FormClosedEventArgs e)
        {
            SW.EnableOpenChartButton();
        }
    }
}
