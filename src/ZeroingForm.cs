/*
 * Runs an instrument zeroing sequence on the sensor of the SensorWindow passed to the constructor,
 * driven by a one-second timer whose tick calls ZeroinStateMachine. The Start button sets START;
 * that state sends HS 4 (except for PY sensors) and ZE. PROCESSING then sends ZQ each tick and
 * counts seconds until the answer contains COMPLETED or FAILED. END enables Save, which sends ZS
 * and closes the form; Exit during PROCESSING sets ABORT, which sends ZA on the next tick.
 * Failures in START and PROCESSING are reported with MessagePopUp and go to ERROR, which stops the
 * timer and re-enables Start.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using System.Windows.Forms.DataVisualization.Charting;
// This controls ZedGraph
using ZedGraph;

namespace SelsaRa
{
  public class ZeroingForm : System.Windows.Forms.Form
  {
    private System.Windows.Forms.Button StartZeroingButton;
    private System.Windows.Forms.Button SaveZeroingButton;
    private System.Windows.Forms.Button ExitZeroingButton;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label ZeroingStatusLabel;
    private System.Windows.Forms.Label TimerLabel;
    private System.Windows.Forms.Label TimerLabelMes;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    private System.Windows.Forms.Timer TimerZeroingState = new Timer();
    public StreamWriter LinkToFile;
    private SensorWindow SW;
    /// <summary>
    /// Counts PROCESSING ticks, shown as elapsed seconds because the timer interval is 1000 ms;
    /// reset to 0 when START succeeds.
    /// </summary>
    int ElapsedSeconds;

    private enum ZeroingState
    {
      IDLE = 0,
      START,
      PROCESSING,
      END,
      ABORT,
      ERROR,
    };
    /// <summary>
    /// Outside the constructor, the Start button sets this to START and Exit sets it to ABORT;
    /// every other change happens inside ZeroinStateMachine.
    /// </summary>
    private ZeroingState ZeroingSt;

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


    public ZeroingForm(SensorWindow SWT)
    {
      InitializeComponent();
      SW = SWT;
      LinkToFile = SW.SensorBufferFile;

      ZeroingStatusLabel.Visible = false;
      SaveZeroingButton.Enabled = false;
      TimerLabel.Visible = false;
      TimerLabelMes.Visible = false;
      ZeroingSt = ZeroingState.IDLE;
      // Hides the title-bar buttons, so the form is left through Exit or a successful Save, both
      // of which end in CloseZeroingForm.
      this.ControlBox = false;
      this.Text = "Zeroing Instrument -  " + SW.currentSensor.Name +
                  " (s/n:" + SW.currentSensor.SerialNumber + ")";
    }

    /// <summary>
    /// Hands control back to the sensor window: stops the state machine's timer, re-checks the
    /// mode, restarts measuring and re-enables the zeroing menu item.
    /// </summary>
    private void CloseZeroingForm()
    {
      TimerZeroingState.Stop();
      Close();
      SW.CheckEnergyPowerState();
      SW.StartMeasurementFunc();
      SW.Zeroing_ToolStripMenuItem.Enabled = true;
    }
    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZeroingForm));
      this.StartZeroingButton = new System.Windows.Forms.Button();
      this.SaveZeroingButton = new System.Windows.Forms.Button();
      this.ExitZeroingButton = new System.Windows.Forms.Button();
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.ZeroingStatusLabel = new System.Windows.Forms.Label();
      this.TimerLabel = new System.Windows.Forms.Label();
      this.TimerLabelMes = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // StartZeroingButton
      // 
      this.StartZeroingButton.Location = new System.Drawing.Point(107, 90);
      this.StartZeroingButton.Name = "StartZeroingButton";
      this.StartZeroingButton.Size = new System.Drawing.Size(75, 23);
      this.StartZeroingButton.TabIndex = 0;
      this.StartZeroingButton.Text = "Start";
      this.StartZeroingButton.UseVisualStyleBackColor = true;
      this.StartZeroingButton.Click += new System.EventHandler(this.StartZeroingButton_Click);
      // 
      // SaveZeroingButton
      // 
      this.SaveZeroingButton.Location = new System.Drawing.Point(188, 90);
      this.SaveZeroingButton.Name = "SaveZeroingButton";
      this.SaveZeroingButton.Size = new System.Drawing.Size(75, 23);
      this.SaveZeroingButton.TabIndex = 1;
      this.SaveZeroingButton.Text = "Save";
      this.SaveZeroingButton.UseVisualStyleBackColor = true;
      this.SaveZeroingButton.Click += new System.EventHandler(this.SaveZeroingButton_Click);
      // 
      // ExitZeroingButton
      // 
      this.ExitZeroingButton.Location = new System.Drawing.Point(269, 90);
      this.ExitZeroingButton.Name = "ExitZeroingButton";
      this.ExitZeroingButton.Size = new System.Drawing.Size(75, 23);
      this.ExitZeroingButton.TabIndex = 2;
      this.ExitZeroingButton.Text = "Exit";
      this.ExitZeroingButton.UseVisualStyleBackColor = true;
      this.ExitZeroingButton.Click += new System.EventHandler(this.ExitZeroingButton_Click);
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
      this.label1.ForeColor = System.Drawing.Color.Red;
      this.label1.Location = new System.Drawing.Point(116, 6);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(228, 18);
      this.label1.TabIndex = 3;
      this.label1.Text = "Turn off laser before zeroing.";
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
      this.label2.ForeColor = System.Drawing.Color.Red;
      this.label2.Location = new System.Drawing.Point(95, 24);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(295, 18);
      this.label2.TabIndex = 4;
      this.label2.Text = "Note:zeroing takes about 30 seconds.";
      // 
      // ZeroingStatusLabel
      // 
      this.ZeroingStatusLabel.AutoSize = true;
      this.ZeroingStatusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
      this.ZeroingStatusLabel.ForeColor = System.Drawing.Color.MediumBlue;
      this.ZeroingStatusLabel.Location = new System.Drawing.Point(153, 42);
      this.ZeroingStatusLabel.Name = "ZeroingStatusLabel";
      this.ZeroingStatusLabel.Size = new System.Drawing.Size(116, 18);
      this.ZeroingStatusLabel.TabIndex = 5;
      this.ZeroingStatusLabel.Text = "Zeroing status";
      // 
      // TimerLabel
      // 
      this.TimerLabel.AutoSize = true;
      this.TimerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
      this.TimerLabel.ForeColor = System.Drawing.Color.MediumBlue;
      this.TimerLabel.Location = new System.Drawing.Point(268, 62);
      this.TimerLabel.Name = "TimerLabel";
      this.TimerLabel.Size = new System.Drawing.Size(26, 18);
      this.TimerLabel.TabIndex = 6;
      this.TimerLabel.Text = "00";
      // 
      // TimerLabelMes
      // 
      this.TimerLabelMes.AutoSize = true;
      this.TimerLabelMes.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
      this.TimerLabelMes.ForeColor = System.Drawing.Color.MediumBlue;
      this.TimerLabelMes.Location = new System.Drawing.Point(153, 62);
      this.TimerLabelMes.Name = "TimerLabelMes";
      this.TimerLabelMes.Size = new System.Drawing.Size(115, 18);
      this.TimerLabelMes.TabIndex = 7;
      this.TimerLabelMes.Text = "Elapsed Time:";
      // 
      // ZeroingForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(454, 128);
      this.Controls.Add(this.TimerLabelMes);
      this.Controls.Add(this.TimerLabel);
      this.Controls.Add(this.ZeroingStatusLabel);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.ExitZeroingButton);
      this.Controls.Add(this.SaveZeroingButton);
      this.Controls.Add(this.StartZeroingButton);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "ZeroingForm";
      this.Text = "Zeroing";
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    private void ExitZeroingButton_Click(object sender, System.EventArgs e)
    {
      // During PROCESSING, Exit only marks ABORT; the ZA command is sent on the next tick, and the
      // form closes only if that command succeeds.
      if (ZeroingSt == ZeroingState.PROCESSING)
      {
        ZeroingSt = ZeroingState.ABORT;
      }
      else
      {
        CloseZeroingForm();
      }
    }
    private void ZeroinStateMachine()
    {
      // Every pass detaches the tick handler, and only paths that reach the default label attach
      // it again. END and ERROR, which also stop the timer, leave it detached until Start is
      // pressed.
      TimerZeroingState.Tick -= new System.EventHandler(TimerZeroingStateTick);
      string ans, cmd;
      switch (ZeroingSt)
      {
        case ZeroingState.ABORT:
          cmd = "ZA"; //ZeroAbort
          if (!SW.SendCommand(cmd, "*", out ans))
          {
            GlobalFunctions.MessagePopUp("Failed abort zeroing: $" + cmd + "->" + ans.Substring(1), ref LinkToFile, this.Text);
            break;
          }
          GlobalFunctions.MessagePopUp("Zeroing aborted \r Quit zeroing mode", ref LinkToFile, this.Text);
          CloseZeroingForm();
          break;
        case ZeroingState.START:
          // PY sensors skip HS 4; for other sensors a failed HS 4 goes to ERROR before ZE is sent.
          if (SW.currentSensor.Type != SensorWindow.SensorType.PY)
          {
            if (!SW.SendCommand("HS 4", "*", out ans))
            {
              GlobalFunctions.MessagePopUp("Failed start measuring mode: $HS 4->" + ans.Substring(1), ref LinkToFile, this.Text);
              ZeroingSt = ZeroingState.ERROR;
              goto default;
            }
          }
          cmd = "ZE"; //ZeroEnterMode
          if (!SW.SendCommand(cmd, "*", out ans))
          {
            GlobalFunctions.MessagePopUp("Failed start zeroing: $" + cmd + "->" + ans.Substring(1), ref LinkToFile, this.Text);
            ZeroingSt = ZeroingState.ERROR;
            goto default;
          }

          StartZeroingButton.Enabled = false;
          ZeroingSt = ZeroingState.PROCESSING;
          ZeroingStatusLabel.Visible = true;
          ZeroingStatusLabel.Text = "Zeroing in progress";
          ZeroingStatusLabel.ForeColor = System.Drawing.Color.Black;
          TimerLabel.Visible = true;
          TimerLabelMes.Visible = true;
          ElapsedSeconds = 0;
          TimerLabel.Text = ElapsedSeconds.ToString();
          // A successful START falls to default and keeps the timer running, so the next tick
          // begins polling with ZQ.
          goto default;
        case ZeroingState.PROCESSING:
          cmd = "ZQ"; //ZeroQuery
          if (!SW.SendCommand(cmd, "*ZEROING", out ans))
          {
            GlobalFunctions.MessagePopUp("Failed zeroing: $" + cmd + "->" + ans.Substring(1), ref LinkToFile, this.Text);
            ZeroingSt = ZeroingState.ERROR;
            goto default;
          }
          // FAILED is tested first and ends the run without counting the tick.
          if (ans.Contains("FAILED"))
          {
            ZeroingStatusLabel.Text = "Zeroing failed";
            ZeroingStatusLabel.ForeColor = System.Drawing.Color.Tomato;
            ZeroingSt = ZeroingState.ERROR;
            goto default;
          }
          // COMPLETED only moves the state to END; the counter still advances and the handler is
          // reattached, so END's button and timer changes run on the following tick.
          if (ans.Contains("COMPLETED"))
          {
            ZeroingStatusLabel.Text = "Zeroing completed";
            ZeroingStatusLabel.ForeColor = System.Drawing.Color.Black;
            ZeroingSt = ZeroingState.END;
          }
          ElapsedSeconds++;
          // Two-digit format: after 5 ticks the label reads "05", while START wrote the unpadded
          // "0".
          TimerLabel.Text = ElapsedSeconds.ToString("00");
          goto default;
        case ZeroingState.END:
          // Save is enabled only here; the constructor and ERROR disable it.
          StartZeroingButton.Enabled = true;
          SaveZeroingButton.Enabled = true;
          TimerZeroingState.Stop();
          ZeroingSt = ZeroingState.IDLE;
          break;
        case ZeroingState.ERROR:
          StartZeroingButton.Enabled = true;
          SaveZeroingButton.Enabled = false;
          TimerZeroingState.Stop();
          ZeroingSt = ZeroingState.IDLE;
          break;
        case ZeroingState.IDLE:
        default:
          TimerZeroingState.Tick += new System.EventHandler(TimerZeroingStateTick);
          break;
      }
    }
    private void TimerZeroingStateTick(object sender, System.EventArgs e)
    {
      ZeroinStateMachine();
    }
    private void StartZeroingButton_Click(object sender, System.EventArgs e)
    {
      // The handler is removed first, so a second click before the first tick attaches no second
      // one.
      TimerZeroingState.Interval = 1000;
      TimerZeroingState.Tick -= new System.EventHandler(TimerZeroingStateTick);
      TimerZeroingState.Tick += new System.EventHandler(TimerZeroingStateTick);
      TimerZeroingState.Start();
      // The state is set after the timer starts; the first tick, a second later, runs START.
      ZeroingSt = ZeroingState.START;
    }

    private void SaveZeroingButton_Click(object sender, System.EventArgs e)
    {
      string cmd = "ZS"; //ZeroSave
      string ans;
      // On failure the message is shown and the form stays open, so Save can be tried again.
      if (!SW.SendCommand(cmd, "*SAVED", out ans))
      {
        GlobalFunctions.MessagePopUp("Failed save zeroing: $" + cmd + "->" + ans.Substring(1), ref LinkToFile, this.Text);
        return;
      }
      GlobalFunctions.MessagePopUp("Zeroing saved \rQuitting zeroing mode", ref LinkToFile, this.Text);
      CloseZeroingForm();
    }
  }
}
