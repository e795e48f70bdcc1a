/*
 * Holds the state of a WinForms window for one sensor connection: fields for the serial, Telnet
 * and UDP links, the output file writers, the counters and timestamps kept between readings, and
 * the controls the window shows. The constants set limits and codes used when measurement data is
 * read, such as the largest counter values and the length of the statistic array. Dispose is the
 * only method here; it releases the designer's component container and then the base form. Other
 * parts of this partial class share these fields, so each one lives as long as the window
 * instance.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using ZedGraph;
using System.IO;

     
namespace SelsaRa
{
    public partial class SensorWindow : Form
    {
        /// <summary>
        /// Public with no initializer, so it is null until something assigns it.
        /// </summary>
        public Chart GraphsChart; //graphic form
        bool GraphsChartOpenned;       
        ComPortClassFunctions ComPortConn;
        TelnetConnection TelnetConn;
        /// <summary>
        /// Both UDP fields are public and start as null, so code outside this class can set or
        /// replace them directly.
        /// </summary>
        public Socket UDP_Socket;
        public EndPoint UDP_EndPoint;
        
        //some constants
        internal const string RequestCommandStartString = "OPHCMD";
        /// <summary>
        /// A public const is copied into every assembly compiled against it, so changing 40000
        /// means rebuilding those assemblies too.
        /// </summary>
        public const int MAXIMUM_LENGTH_FOR_STATISTIC_ARRAY = 40000;
        private const int WaitForNewPulse = 2;
        //sensor descriptor for further use in every background thread
        public long DeviceSN;
        public double DeviceVersion;
        private int StatisticArrayPointer;
        
        public System.IO.StreamWriter SensorBufferFile;
        public System.IO.StreamWriter SensorDataFileCSV;
        public System.IO.StreamWriter DebugDataFileCSV;
        int ShotCounter;
        private DateTime StartTime;        
        public bool CommandProcedureAct;
        private bool BufferFileActFailed;
        private RenewConnectiontSate ConnectState;
        public DeviceState deviceSt;

        private EnergyReadState EnergySt;
        public ConnectionType TypeOfConnection;
        public int DevicePortNumberIP_Telnet;
        public string DeviceInterfaceAddress;      
        
        /// <summary>
        /// 0xffffff is 16,777,215, the largest value that fits in 24 bits, well inside the 32-bit
        /// range of the uint that holds it.
        /// </summary>
        private const uint MAX_TIME_STAMP = 0xffffff;
        /// <summary>
        /// 0xffffffff is 4,294,967,295, equal to uint.MaxValue, so a uint index can never go above
        /// it, and one more increment in an unchecked context wraps it to 0.
        /// </summary>
        private const uint MAX_INDEX_ASCII = 0xffffffff;
        /// <summary>
        /// 0xffff is 65,535, the largest 16-bit value and the same as ushort.MaxValue.
        /// </summary>
        private const uint MAX_INDEX_BINARY = 0xffff;
        private const ushort ONE_MEASURE_PACKAGE_SIZE = 8;
        private const int MAX_COUNT_OF_SENDING_PACKET = 200;  
        /// <summary>
        /// 100,000,000, stored as an int, well below int.MaxValue of 2,147,483,647.
        /// </summary>
        private const int MAX_DATA_SIZE = 100000000;
        private const byte PacketStartIndeficator_0 = 0x55;
        private const byte PacketStartIndeficator_1 = 0xAA;
        private const byte PacketStartIndeficator_2 = 0x55;
        private const byte PacketStartIndeficator_3 = 0xAA;
        
        /// <summary>
        /// The five codes 0, 1, 10, 12 and 254 are all different and each fits in one byte.
        /// </summary>
        private const int START_MEAS_CODE       = 0;    //This is 32 bit unsigned integr of measurements
        private const int START_OVER_CODE       = 1;	//This is 32 bit unsigned integr of overlight
        private const int START_FREQ_CODE       = 10;   //This is 32 bit unsigned integr of frequency
        private const int START_RAW_ADC_CODE    = 12;
        private const int START_HEADER_CODE     = 254;  //This is 8 bit unsigned integr of meta data size (third byte). All other bytes in string are waste         
        private const int INDICATOR_SIZE_BINARY = 16; 
            
        /// <summary>
        /// At these rates statistics update every 1000 ms and measurements every 500 ms, so two
        /// measurement periods pass for each statistic period.
        /// </summary>
        private const double StatisticUdateTimeMs = 1000; //Read data every X ms
        private const double MeasuringUdateTimeMs = 500;   //Read data every X ms but do not read if it has been received in receive event handler
       
        public System.IO.StreamWriter TestFile;
        public bool TestMode;
       
        public bool TelnetEchoEnFlag;
        string UDP_ReplyText;

        public bool NeedRestartSensorWindows;

        Form InformationPopMessage;
        bool InformationPopMessageAct;

        DeviceState StateBeforeReconnect;
        
        int TimeWithoutData;
        /// <summary>
        /// 10000 ms is 10 seconds.
        /// </summary>
        private const int TimeoutWithoutData_ms = 10000;
        
        /// <summary>
        /// These are static and neither const nor readonly, so every SensorWindow instance shares
        /// one pair of values, and a change made through one window is seen by all the others.
        /// </summary>
        static int timer_FreqUpdate = 32;
        static int timer_EnergyReset = 8;
        /// <summary>
        /// A DateTime field with no initializer starts at DateTime.MinValue, so a time span
        /// measured from it before it is set reaches back to year 1.
        /// </summary>
        DateTime tmpStamp;

        DateTime oldTimeStamp;
        int TurboModeCounter;
        double T_IN_Current;
        double T_OUT_Current;
        double FLOW_Current;
        /// <summary>
        /// A ushort; when incremented in the default unchecked context it wraps from 65,535 back to
        /// 0.
        /// </summary>
        ushort CommandIndicatorCounter;

        /// <summary>
        /// Starts at 0, as does oldTS below.
        /// </summary>
        private UInt32 oldIndex;

        FirmwarUpgradeClass FUC;

        int max_buff;

        uint oldTS;

        bool TestSpeedFlag;
        long numOfChar;
        Form SpeedTestWindow;
        System.Windows.Forms.Label OnLneTestSpeedMessage;       

        private double freq;
        private uint dTime_uS;
        private ulong dTimeFreqCalc;
        private uint dPulsesFreqCalc;
        private uint ccnt;
        private bool BH_ON;
        private int dTemperature_offset;

        /// <summary>
        /// Container that the designer fills with components needing disposal; it can stay null
        /// when none are added, which is why Dispose checks it first.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox CommandStringTextBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label CommandReply;
        private System.Windows.Forms.GroupBox CommandTermGroupBox;
        private System.Windows.Forms.Button SendCommButton;
        private System.Windows.Forms.Label MeasurementValueLabel;
        private System.Windows.Forms.GroupBox MeasurmentGroupBox;
        private System.Windows.Forms.ComboBox StatisticTimeChoiceComboBox;
        /// <summary>
        /// These few controls are public rather than private, so other classes can read and change
        /// them directly.
        /// </summary>
        public System.Windows.Forms.GroupBox DebugTestGroupBox;
        private System.Windows.Forms.RadioButton AMPS;
        private System.Windows.Forms.RadioButton RAW;
        private System.Windows.Forms.RadioButton POWER;
        private System.Windows.Forms.Button TestNoiseButton;
        private System.Windows.Forms.GroupBox StatisticGroupBox;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label AveragePrintLabel;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label MinimumPrintLabel;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label MaximumPrintLabel;
        private System.Windows.Forms.Label STDevPrintLabel;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.ComboBox RangeChoice;
        private System.Windows.Forms.GroupBox RangeBox;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.GroupBox WavelengthBox;
        private System.Windows.Forms.ComboBox WavelengthsChoiceComboBox;
        private System.Windows.Forms.GroupBox FilterGroupBox;
        private System.Windows.Forms.ComboBox ChoiceFilterComboBox;
        private System.Windows.Forms.Button SaveStartUpButton;
        private System.Windows.Forms.Label TimeoutTextLabel;
        private System.Windows.Forms.Button PingButton;
        private System.Windows.Forms.Button StartStopButton;
        private System.Windows.Forms.GroupBox SetupGroupBox;
        private System.Windows.Forms.MenuStrip Main_Menu;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem Setup_ToolStripMenuItem;
        public System.Windows.Forms.ToolStripMenuItem Zeroing_ToolStripMenuItem;
        private System.Windows.Forms.Button SetMeasurementValueButton;
        private System.Windows.Forms.Label AdditionalData1;
        private System.Windows.Forms.GroupBox ThresholdEnergyGroupBox;
        private System.Windows.Forms.ComboBox ThresholdComboBox;
        private System.Windows.Forms.Label CommandTexLabel;
        private System.Windows.Forms.Button ResetButton;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ToolStripMenuItem MyAboutMenu;
        private System.Windows.Forms.ToolStripMenuItem OpenUserManual;
        private System.Windows.Forms.ToolStripMenuItem deviceToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem firmwareUpgradeToolStripMenuItem;
        private System.Windows.Forms.Button EchoButton;
        private System.Windows.Forms.Label AdditionalData3;
        private System.Windows.Forms.Button SimulFreqButton;
        private System.Windows.Forms.TextBox SimulFreqTextBox;
        private System.Windows.Forms.GroupBox PulseWidthGroupBox;
        private System.Windows.Forms.ComboBox PulseWidthComboBox;
        private System.Windows.Forms.Button TestSpeedButton;
        private System.Windows.Forms.Button StartCS_mode3_Button;
        private System.Windows.Forms.Button StartCS_mode2_Button;
        public System.Windows.Forms.CheckBox TurboUpgradeCheckBox;
        private System.Windows.Forms.Label CountMissPulseLabel;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Label CS_mode_label;
        private System.Windows.Forms.Button button4;
        public System.Windows.Forms.CheckBox AllPointsCheckBox;
        private System.Windows.Forms.Label ReceiveLabel;
        private System.Windows.Forms.Button BLACK_HOLE_button;
        public System.Windows.Forms.CheckBox UDP_CommandEnCheckBox;
        private System.Windows.Forms.GroupBox UDP_SensorOptionsGroupBox;
        private System.Windows.Forms.Button CloseSocketButton;
        private System.Windows.Forms.Button TestSocketButton;
        private System.Windows.Forms.Label AdditionalData2;
        private System.Windows.Forms.Button OpenChartButton;
        private System.Windows.Forms.ToolStripMenuItem calculatorToolStripMenuItem;

        /// <summary>
        /// disposing is true when called through Dispose() and false when called from a finalizer;
        /// the container is released only when it is true, because in the finalizer case managed
        /// objects may already have been finalized. base.Dispose runs in both cases and releases
        /// the form's window handle and child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }

}
