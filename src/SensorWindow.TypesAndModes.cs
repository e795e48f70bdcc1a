/*
 * Declares SensorWindow's nested enums and the Sensor and WFA_Limits data classes, plus handlers
 * that talk to the device through SendCommand. The mode code reads and switches a PD sensor's
 * low-frequency power mode. It converts that mode's frequency between Hz in the pulse-width combo
 * box and a microsecond period on the device. Chart code stamps each sample with seconds since the
 * first point and adds it to five lines, redrawing only while the chart window is open. The flow
 * and temperature code reads limits, reads and toggles a temperature offset, and writes start and
 * column headers to the CSV logs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Drawing;

namespace SelsaRa
{
    public partial class SensorWindow : Form
    {
        public enum SensorType { NO_HEAD, PY, TH, PD , WM };
        public enum WL_CurveType { NONE, CONTINUOUS, DISCRETE };
        public enum DeviceState { IDLE, Measurement, FirmwareUpgrade };
        /// <summary>
        /// Values start at 1, so NO_Continuous is 1 and PYRO_BINARY_ADC_RAW is 5 when cast to int.
        /// </summary>
        public enum ContinuousSendMode { NO_Continuous = 1, REGULAR_ASCII, PYRO_FULL_ASCII, PYRO_BINARY_CALC, PYRO_BINARY_ADC_RAW };
        public enum WL_ChangeType { NOTHING, ADD, MODIFY, REMOVE };
#pragma warning disable 0169 // field is never used
        /// <summary>
        /// The 24 members are numbered 0 to 23 in declaration order.
        /// </summary>
        enum EE_CAPABILITIES_FILEDS{
          EE_HAS_POWER = 0,
          EE_HAS_ENERGY,
          EE_HAS_POWER_DENSITY,
          EE_HAS_ENERGY_DENSITY,
          EE_HAS_RP_ENERGY,
          EE_HAS_NON_LINEAR_POWER,
          EE_HAS_NON_LINEAR_ENERGY,
          EE_HAS_PHOTODIODE_TRIGGER,
          EE_HAS_ELECTRICAL_CALIBRATION,
          EE_HAS_FREQUENCY_WITH_POWER,
          EE_HAS_DBM_WITH_POWER,
          EE_HAS_SWITCH_IN_HEAD,
          EE_HAS_SPECIAL_OPTIONS,
          EE_HAS_POLLED_EEROM,
          EE_HAS_ENERGY_VS_FREQUENCY,
          EE_HAS_NOT_BE_APPROVED,
          EE_HAS_DIFFUSER,
          EE_HAS_RT_ENERGY,
          EE_HAS_TEMPERATURE,
          EE_READ_ONLY,
          EE_SPARE_4,
          EE_SPI_SENSOR,
          EE_IS_RoHS,
          EE_OLD_READ_ONLY
        };
#pragma warning restore 0169 // field is never used
        public enum CommandError { Connect, Sending, Receiving, Reply, NoError, AllOk };
        public enum EnergyReadState { IDLE, WAIT_TRIGGER, INTEGRATION, CHECK_NEW_VALUE_READY, PRINT, FREQUENCY_UPDATE };
        public enum ConnectionType { NO_CONNECTION, RS232_USB, EthernetTelnet, EthernetHTTP };
        public enum RenewConnectiontSate { IDLE, StartReconnect, TryAutoReconnect, UserAskReconnect, CloseSensorWindow, CheckDevice, ConnectionEnable};
        
        /// <summary>
        /// ModifyWL and the code below read these fields through currentSensor. ListWLs and
        /// LUT_for_WL_index are indexed from 0, while WL_CurrentIndex and slot numbers in commands
        /// are one higher.
        /// </summary>
        public class Sensor
        {
            public string Name;
            public long SerialNumber;
            public SensorType Type;
            public bool DiffuserEN;
            public bool FilterEN;

            public bool EnergyEnable;
            public bool AUTO_RangeEn;
            public GlobalFunctions.MeasurementUnit CurrentUnit;
            public GlobalFunctions.SpecialMode ExtraMode; // (NFC, HE_NE, ...)
            public EnergyReadState EnergySt;

            public double MaxValueCurrentScale;
            /// <summary>
            /// In ModifyWL's search, an entry of 0 or one larger than its one-based position marks
            /// a free slot.
            /// </summary>
            public int[] LUT_for_WL_index;
            /// <summary>
            /// Entries containing NONE are empty slots; ModifyWL reads WL_MaxNumber entries.
            /// </summary>
            public List<string> ListWLs;
            public int WL_MIN;
            public int WL_MAX;
            public int WL_LastIndex;
            public int WL_CurrentIndex;
            public int WL_MaxNumber;
            public WL_CurveType CurveTypeWL;
            public ContinuousSendMode CS_Mode;
            public ContinuousSendMode tmpCS_Mode;
            public bool CommandInCSmodePeriodFlag;
            public double K_PYRO;
            public double C_PYRO;
        }

        public class WFA_Limits
        {
            public uint InputTemperatureMax;
            public uint UserPowerMax;
            public uint DeltaTemperatureMax;
            public double FlowRateMin;
            public double FlowRateMax;
        }

        #region Function

        #region Connection
        /// -----------------------------------------------------------------------------------------------------------
        ///UDP Settings
        private void UDP_CommandEnCheckBox_CheckedChanged(object sender, EventArgs e)
        {
           // A UDP socket is created only when the connection is not RS232_USB; on RS232_USB the
           // box stays checked and nothing is created. If creation fails, unchecking the box
           // raises this handler again, which takes the close branch.
           if (UDP_CommandEnCheckBox.Checked)
           {
               if (TypeOfConnection!=ConnectionType.RS232_USB)
               {
                   if (!UDP_CreateSocket())
                   {
                       UDP_CommandEnCheckBox.Checked = false;
                       return;
                   }
               }
           }
           else
           {
              UDP_Socket.Close();
           }
        }

        private void CloseSocketButton_Click(object sender, EventArgs e)
        {
            // Closes both the raw socket and its TcpClient without reopening either.
            TelnetConn.MySocket.Close();
            TelnetConn.tcpSocket.Close();
        }

        /// -----------------------------------------------------------------------------------------------------------
        ///Connection Test
        private void TestSocketConnect()
        {
            // Runs synchronously inside the click handler for up to 10000 rounds. Each round sends
            // SP until it is acknowledged, then a raw $sp, then drops and reopens the Telnet TCP
            // connection. Start and End lines mark the run in SensorBufferFile.
            SensorBufferFile.WriteLine("Start Test");
            for (int i = 0; i < 10000; i++)
            {
                this.TestSocketButton.ForeColor = Color.Black;
                int j = 0;
                int WaitTime = 20000;
                // The do-while sends SP at most 20001 times, stopping at the first success; the
                // round goes on even if every send fails.
                do
                {
                    if (SendCommand("SP", "*"))
                        break;
                } while (WaitTime-- > 0);
                j += 1;
                
                string Command = "$" + "sp" + "\r";
                // Written straight to TelnetConn, not through SendCommand, just before the
                // connection is closed.
                TelnetConn.WriteLine(Command);
                TelnetConn.tcpSocket.Close();
                TelnetConn.MySocket.Close();
                
                try
                {
                    // Reconnects with a 2000 ms send timeout and a 10,000,000-byte receive buffer.
                    // A failure turns the button red and ends the test early.
                    TelnetConn.tcpSocket = new System.Net.Sockets.TcpClient(DeviceInterfaceAddress, DevicePortNumberIP_Telnet);
                    TelnetConn.MySocket = TelnetConn.tcpSocket.Client;
                    TelnetConn.tcpSocket.SendTimeout = 2000;
                    TelnetConn.tcpSocket.ReceiveBufferSize = 10000000;
                }
                catch
                {
                    this.TestSocketButton.ForeColor = Color.Red;
                    break;
                }
            }
            SensorBufferFile.WriteLine("End Test");
        }
      
        private void TestSocketButton_Click(object sender, EventArgs e)
        {
            TestSocketConnect();
        }
        #endregion

        #region MODES

        /// <summary>
        /// Only PD sensors are queried. Any other type, a failed MM command, or a mode other than
        /// 16 sets ExtraMode to REGULAR and returns false.
        /// </summary>
        private bool CheckLowFreqPowerModeEnable()
        {
            if (currentSensor.Type != SensorType.PD)
            {
                currentSensor.ExtraMode = GlobalFunctions.SpecialMode.REGULAR;
                return false;
            }

            string Reply;
            int RpyLen;
            if (!SendCommand("MM", "*", out Reply, out RpyLen, false))
            {
                currentSensor.ExtraMode = GlobalFunctions.SpecialMode.REGULAR;
                return false;
            }
            // The first character of the reply is dropped before the mode number is parsed.
            UInt32 NewMode = Convert.ToUInt32(Reply.Substring(1));
            switch (NewMode)
            {
                case 2: // normal mode
                    currentSensor.ExtraMode = GlobalFunctions.SpecialMode.REGULAR;
                    return false; // low frequency mode is not enable in current mode

                case 16: // low frequency power mode
                    currentSensor.ExtraMode = GlobalFunctions.SpecialMode.LOW_FREQ_POWER;
                    return true; // low frequency mode is enable in current mode
                default:
                    currentSensor.ExtraMode = GlobalFunctions.SpecialMode.REGULAR;
                    return false;
            }
        }
        private bool LowFreqPowerMode(bool new_state)
        {
            string Reply;
            int RpyLen;
            // Requests mode 16 or 2, then re-reads with MM, so the result reflects what the sensor
            // now reports rather than what was asked for.
            if (!SendCommand("MM " + (new_state ? "16" : "2"), "*", out Reply, out RpyLen, false))
            {
                return false;
            }
            
            return CheckLowFreqPowerModeEnable();
        }

        private void ChangeFreqForLowFreqPowerMode()
        {
            double PeriodMicroSec = 0;

            try
            {
                String Val = PulseWidthComboBox.Text;
                // Spaces, asterisks, CR and LF are stripped before parsing.
                Val = Val.Replace(" ", "").Replace("*", "").Replace("\r", "").Replace("\n", "");
                
                // Only values from 5000 to 100000 mHz are accepted, the 5 to 100 Hz range named
                // in the message.
                double Freq_mHz = Math.Round(Convert.ToDouble(Val) * 1000.0, 0);
                if (Freq_mHz > 100000 || Freq_mHz < 5000)
                {
                    GlobalFunctions.MessagePopUp("Frequency from 5-100Hz", ref SensorBufferFile, Text);
                    GetFreqOfLowFreqPowerMode();
                    return;
                }

                // The period in microseconds is 10^9 / mHz: 50 Hz is 50000 mHz and gives 20000; 5
                // Hz gives 200000 and 100 Hz gives 10000.
                PeriodMicroSec = Math.Round(1000000000 / (Freq_mHz), 0);
                string Reply;

                if (!SendCommand("AAPC " + PeriodMicroSec.ToString("0"), "*", out Reply))
                {
                    return;
                }

                // After an accepted send the combo box is reloaded from the device, so it shows
                // the period the sensor holds, converted back to Hz.
                GetFreqOfLowFreqPowerMode();

               
                if (!Reply.Contains(PeriodMicroSec.ToString("0")))
                {
                    return;
                }
            }
            catch
            {
                // Non-numeric text ends up here and only reloads the device's value into the combo
                // box.
                GetFreqOfLowFreqPowerMode();
            }
            
        }

        /// <summary>
        /// Reads the period back and shows it in Hz: a reply of 20000 becomes "50.000". A failed
        /// command or an unparseable reply leaves the combo box unchanged.
        /// </summary>
        private void GetFreqOfLowFreqPowerMode()
        {
            string Reply;
            
            if (!SendCommand("AAPC", "*", out Reply))
            {
                return;
            }

            try
            {
                Reply = Reply.Replace(" ", "").Replace("*", "").Replace("\r", "").Replace("\n", "");
                double PeriodMicroSec = Convert.ToDouble(Reply);
                string FreqHzText = ((1000000 / PeriodMicroSec)).ToString("0.000");
                PulseWidthGroupBox.Visible = true;
                PulseWidthGroupBox.Text = "Frequency(Hz)";
                // Both handlers are detached while Text and Items are set, so these changes made
                // in code don't call PulseWidthIndexChanged; they are attached again at the end.
                PulseWidthComboBox.SelectedIndexChanged -= new System.EventHandler(PulseWidthIndexChanged);
                PulseWidthComboBox.Leave -= new System.EventHandler(PulseWidthIndexChanged);
                PulseWidthComboBox.Text = FreqHzText;
                PulseWidthComboBox.Items.Clear();

                // 5 through 100 is 96 values, which exactly fills the array.
                string[] PwDataSource = new string[96];
                int meas = 0;
                for (int i = 5; i <= 100; i++) PwDataSource[meas++] = i.ToString("0.000");
                PulseWidthComboBox.Items.AddRange(PwDataSource);
                PulseWidthComboBox.SelectedIndexChanged += new System.EventHandler(PulseWidthIndexChanged);
                PulseWidthComboBox.Leave += new System.EventHandler(PulseWidthIndexChanged);
            }
            catch
            {
            }


        }


        #endregion
        #region GraphIndicator
        /// -----------------------------------------------------------------------------------------------------------
        ///Graph on Main Window
        public void EnableOpenChartButton()
        {
            // Undoes what OpenChart_Click sets, so a new chart can be opened.
            OpenChartButton.Enabled = true;
            GraphsChartOpenned = false;
        }
        private void OpenChart_Click(object sender, EventArgs e)
        {
            // The button stays disabled and the flag set while a chart is open, so this button
            // creates one chart at a time.
            OpenChartButton.Enabled = false;
            GraphsChartOpenned = true;
            GraphsChart = new SelsaRa.Chart(this);
            GraphsChart.Show();
            // The chart opens beside this window, offset to the right by 10 pixels.
            GraphsChart.Location = new Point(Location.X + this.Size.Width + 10, Location.Y);
            GraphsChart.Size = new Size(GraphsChart.Size.Width, Size.Height);
            GraphsChart.Text = "Graph. " + this.Text + " F/W: " + DeviceVersion.ToString("0.00");

        }
        private void AddNewDataOnChart(double power, double rate, double Ti, double To, double dT)
        {

            // The first sample after FirstPointFlag is set becomes time 0.
            if (FirstPointFlag)
            {
                StartGraph = DateTime.Now;
                FirstPointFlag = false;
            }
            double TimeFromStart = (DateTime.Now - StartGraph).TotalSeconds;
            // Points go onto all five lines even with no chart open; only the axis rescale and
            // redraw depend on GraphsChartOpenned.
            PowerLine.AddPoint(TimeFromStart, power);
            FlowRateLine.AddPoint(TimeFromStart, rate);
            TempInLine.AddPoint(TimeFromStart, Ti);
            TempOutLine.AddPoint(TimeFromStart, To);
            TempDeltaLine.AddPoint(TimeFromStart, dT);
            if (GraphsChartOpenned)
            {
                GraphsChart.myGraphControl.GraphPane.AxisChange();
                GraphsChart.Refresh();
            }
        }
        private void AddNewDataOnChart(double res)
        {
            // A single reading is plotted as power, with zero on the other four lines.
            AddNewDataOnChart(res, 0, 0, 0, 0);
        }
        #endregion

        #region WFA  Thermophile

        /// <summary>
        /// limits is always assigned, even when the command fails, and unread fields then stay 0. A
        /// parse error part way through keeps the fields already set.
        /// </summary>
        public void WarningsFlowLimitsReading(out WFA_Limits limits)
        {
            string Reply;
            WFA_Limits ReadLimits = new WFA_Limits();
            // For WFM devices only two fields, minimum and maximum flow, are parsed from FL, and
            // the other three limits are zeroed. Other devices are sent FL 777, and five
            // space-separated fields are parsed in field order.
            if (DeviceClass == MainWindow.DeviceClass.WFM)
            {
                if (SendCommand("FL", "*", out Reply))
                {
                    try
                    {
                        string[] sub = Reply.Substring(1).Split(' ');
                        ReadLimits.FlowRateMin = Convert.ToDouble(sub[0]);
                        ReadLimits.FlowRateMax = Convert.ToDouble(sub[1]);
                        ReadLimits.InputTemperatureMax = 0;
                        ReadLimits.DeltaTemperatureMax = 0;
                        ReadLimits.UserPowerMax = 0;
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                if (SendCommand("FL 777", "*", out Reply))
                {
                    try
                    {
                        string[] sub = Reply.Substring(1).Split(' ');
                        ReadLimits.FlowRateMin = Convert.ToDouble(sub[0]);
                        ReadLimits.FlowRateMax = Convert.ToDouble(sub[1]);
                        ReadLimits.InputTemperatureMax = Convert.ToUInt32(sub[2]);
                        ReadLimits.DeltaTemperatureMax = Convert.ToUInt32(sub[3]);
                        ReadLimits.UserPowerMax = Convert.ToUInt32(sub[4]);
                    }
                    catch
                    {
                    }
                }
            }
            limits = ReadLimits;
        }

        /// <summary>
        /// Reads the offset in thousandths of a degree and shows it on the button: 2500 shows
        /// 2.50°C, and values above 10000 get one decimal, so 12500 shows 12.5°C. On failure the
        /// previous offset is kept, but the button is still redrawn.
        /// </summary>
        private void WM_GetTemperatureOffset()
        {
            string Reply;
            string[] sub;
            if (SendCommand("OT", "*", out Reply))
            {
                try
                {
                    sub = Reply.Substring(1).Split(' ');
                    dTemperature_offset = Convert.ToInt32(sub[0]);
                }
                catch
                {
                }
            }
            SetMeasurementValueButton.Text = "Offset\n" + (((double)dTemperature_offset) / 1000).ToString(dTemperature_offset > 10000 ? "0.0°C" : "0.00°C");
            // White marks a zero offset, gray a non-zero one.
            SetMeasurementValueButton.BackColor = (dTemperature_offset == 0) ? Color.White : Color.Gray;
        }

        private void WMA_TemperatureOffsetChangeEvent(object sender, EventArgs e)
        {
            string Reply;
            string Data = "OT 2";
            // Sends "OT 2" when the offset is zero and "OT 1 0" otherwise. The button is refreshed
            // only if that command succeeded.
            if (dTemperature_offset != 0)
            {
                Data = "OT 1 0";
            }
            if (SendCommand(Data, "*", out Reply))
            {
                WM_GetTemperatureOffset();
            }
        }

        private void calculatorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The calculator opens with T_IN_Current, T_OUT_Current and FLOW_Current as they are
            // at the click.
            Calculator calc = new Calculator(T_IN_Current, T_OUT_Current, FLOW_Current);
            calc.Show();
        }

        private void WriteHeaderToLogFiles()
        {
            // Stamps StartTime and writes a start line in dd/MM/yy HH:mm:ss to each CSV writer
            // that is not null. WM sensors also get a column header in each of those writers.
            StartTime = DateTime.Now;
            if (SensorDataFileCSV != null)
            {
                SensorDataFileCSV.WriteLine("Start: " + StartTime.ToString("dd/MM/yy HH:mm:ss"));
            }
            if (DebugDataFileCSV != null)
            {
                DebugDataFileCSV.WriteLine("Start: " + StartTime.ToString("dd/MM/yy HH:mm:ss"));
            }
            
            if (currentSensor.Type == SensorType.WM)
            {
                if (SensorDataFileCSV != null)
                {
                    SensorDataFileCSV.WriteLine("Time(s),Tin(°C),Tout(°C),Flow(l/m),Power(W)");
                }
                if (DebugDataFileCSV != null)
                {
                    DebugDataFileCSV.WriteLine("Time,P,Tin(-1),Tin,Tout,Hz,Flow,/Flow,K,D,DC,CF");
                }
            }
        }

        #endregion

        #endregion

    }
    
}
