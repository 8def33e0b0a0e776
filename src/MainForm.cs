namespace PowerMeterApp
{
    using System;
    using System.Windows.Forms;
    using System.Globalization;
    using System.IO.Ports;

    /// <summary>
    /// The main window: connects the sensor, sets its frequency, shows its power and opens the
    /// offset table screen.
    /// </summary>
    public class MainForm : Form
    {
        #region Shared Values
        // Every number is parsed in the current culture, so its separator is the one the user
        // types and the one files are read with.
        public static readonly string DECIMAL_SEPERATOR = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        // One character that never equals the decimal separator: "," for .csv files, a tab for
        // .xls files.
        public static readonly string FILE_DELIMITER = DECIMAL_SEPERATOR == "," ? "\t" : ",";
        // The connected sensor's model number; it chooses the offset table's ranges.
        public static string sensorFamily = "";
        // The status bar text; USBSensor sets it when the sensor times out.
        public static string displayStatusString = "";
        #endregion

        #region Local Variables
        private int comPortNo;
        private SerialPort usbSerialPort = new SerialPort();
        private USBSensor Sensor;
        private OffsetEntryForm offsetEntryForm;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem mnuFile;
        private System.Windows.Forms.MenuItem mnuConnect;
        private System.Windows.Forms.MenuItem mnuOffsetTable;
        private System.Windows.Forms.MenuItem mnuExit;
        private System.Windows.Forms.Label lblFrequency;
        private System.Windows.Forms.TextBox txtFrequency;
        private System.Windows.Forms.Button btnSetFrequency;
        private System.Windows.Forms.Label lblPower;
        private System.Windows.Forms.StatusBar statusBar1;
        private System.Windows.Forms.Timer powerTimer;
        #endregion

        /// <summary>
        /// Creates the main window and connects the sensor on the given COM port.
        /// </summary>
        /// <param name="comPort">COM port number of the sensor</param>
        public MainForm(int comPort)
        {
            InitializeComponent();
            comPortNo = comPort;
            ConnectSensor();
            offsetEntryForm = new OffsetEntryForm(ref Sensor);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
            this.mnuFile = new System.Windows.Forms.MenuItem();
            this.mnuConnect = new System.Windows.Forms.MenuItem();
            this.mnuOffsetTable = new System.Windows.Forms.MenuItem();
            this.mnuExit = new System.Windows.Forms.MenuItem();
            this.lblFrequency = new System.Windows.Forms.Label();
            this.txtFrequency = new System.Windows.Forms.TextBox();
            this.btnSetFrequency = new System.Windows.Forms.Button();
            this.lblPower = new System.Windows.Forms.Label();
            this.statusBar1 = new System.Windows.Forms.StatusBar();
            this.powerTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuFile});
            // 
            // mnuFile
            // 
            this.mnuFile.Index = 0;
            this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuConnect,
            this.mnuOffsetTable,
            this.mnuExit});
            this.mnuFile.Text = "&File";
            // 
            // mnuConnect
            // 
            this.mnuConnect.Index = 0;
            this.mnuConnect.Text = "&Connect";
            this.mnuConnect.Click += new System.EventHandler(this.mnuConnect_Click);
            // 
            // mnuOffsetTable
            // 
            this.mnuOffsetTable.Index = 1;
            this.mnuOffsetTable.Text = "&Offset Table...";
            this.mnuOffsetTable.Click += new System.EventHandler(this.mnuOffsetTable_Click);
            // 
            // mnuExit
            // 
            this.mnuExit.Index = 2;
            this.mnuExit.Text = "E&xit";
            this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
            // 
            // lblFrequency
            // 
            this.lblFrequency.Location = new System.Drawing.Point(8, 16);
            this.lblFrequency.Name = "lblFrequency";
            this.lblFrequency.Size = new System.Drawing.Size(96, 20);
            this.lblFrequency.Text = "Frequency (GHz)";
            // 
            // txtFrequency
            // 
            this.txtFrequency.Location = new System.Drawing.Point(112, 14);
            this.txtFrequency.Name = "txtFrequency";
            this.txtFrequency.Size = new System.Drawing.Size(80, 20);
            this.txtFrequency.TabIndex = 0;
            // 
            // btnSetFrequency
            // 
            this.btnSetFrequency.Location = new System.Drawing.Point(200, 12);
            this.btnSetFrequency.Name = "btnSetFrequency";
            this.btnSetFrequency.Size = new System.Drawing.Size(64, 24);
            this.btnSetFrequency.TabIndex = 1;
            this.btnSetFrequency.Text = "Set";
            this.btnSetFrequency.Click += new System.EventHandler(this.btnSetFrequency_Click);
            // 
            // lblPower
            // 
            this.lblPower.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPower.Location = new System.Drawing.Point(8, 48);
            this.lblPower.Name = "lblPower";
            this.lblPower.Size = new System.Drawing.Size(256, 48);
            this.lblPower.Text = "---";
            this.lblPower.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // statusBar1
            // 
            this.statusBar1.Name = "statusBar1";
            // 
            // powerTimer
            // 
            this.powerTimer.Interval = 500;
            this.powerTimer.Tick += new System.EventHandler(this.powerTimer_Tick);
            // 
            // MainForm
            // 
            this.AcceptButton = this.btnSetFrequency;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(272, 128);
            this.Controls.Add(this.lblFrequency);
            this.Controls.Add(this.txtFrequency);
            this.Controls.Add(this.btnSetFrequency);
            this.Controls.Add(this.lblPower);
            this.Controls.Add(this.statusBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Menu = this.mainMenu1;
            this.Name = "MainForm";
            this.Text = "Rendalor Power Meter";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// The main entry point for the application. The first argument is the sensor's COM port
        /// number, 1 when none is given.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            FileLogger.LogStatement("NEW_APPLICATION", "");
            Application.Run(new MainForm(args.Length > 0 ? Convert.ToInt32(args[0]) : 1));
        }

        /// <summary>
        /// Opens the port, reads the sensor's identity, starts it and hands it to the offset
        /// table screen. Power is read while it is connected.
        /// </summary>
        private void ConnectSensor()
        {
            bool bOk = false;
            string sResult = "";
            powerTimer.Stop();
            Sensor = new USBSensor(ref usbSerialPort, comPortNo, ref bOk);
            if (bOk && Sensor.ReadIDN(ref sResult))
            {
                sensorFamily = Sensor.ModelNo;
                Sensor.StartSensor(ref sResult);
                displayStatusString = Sensor.GetSensorState() + ": " + Sensor.ModelNo + ", serial " + Sensor.SerialNo;
                powerTimer.Start();
            }
            else
            {
                displayStatusString = "No sensor answered on COM" + comPortNo + ".";
            }
            if (offsetEntryForm != null)
            {
                offsetEntryForm.RefreshSensorReference(ref Sensor);
            }
            statusBar1.Text = displayStatusString;
        }

        private void mnuConnect_Click(object sender, System.EventArgs e)
        {
            ConnectSensor();
        }

        private void mnuOffsetTable_Click(object sender, System.EventArgs e)
        {
            offsetEntryForm.Show();
        }

        private void mnuExit_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Sets the sensor's frequency, which is also the one the offset table is looked up at.
        /// </summary>
        private void btnSetFrequency_Click(object sender, System.EventArgs e)
        {
            string sResult = "";
            if (powerTimer.Enabled)
            {
                Sensor.SetFrequency(ref sResult, txtFrequency.Text);
            }
        }

        /// <summary>
        /// Reads the power, adds the applied table's offset and shows it; a failed read stops the
        /// polling until the sensor is connected again.
        /// </summary>
        private void powerTimer_Tick(object sender, System.EventArgs e)
        {
            string sResult = "";
            float power;
            if (!Sensor.ReadPower(ref sResult))
            {
                powerTimer.Stop();
            }
            // The sensor writes its decimals with "."; they become DECIMAL_SEPERATOR before the
            // parse in the current culture, the mirror of USBSensor.SendCommand.
            else if (float.TryParse(sResult.Replace(".", DECIMAL_SEPERATOR), out power))
            {
                if (Sensor.bOffsetTableApplied)
                {
                    power += Sensor.GetOffsetFromTable();
                }
                lblPower.Text = power.ToString("0.00") + " dBm";
            }
            statusBar1.Text = displayStatusString + Sensor.SensorErrors;
        }
    }
}
