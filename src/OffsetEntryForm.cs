/*
 * Provides a dialog for editing an offset table of up to fifteen frequency and offset pairs in a
 * flex grid and applying it to a shared USBSensor. Apply and Save both run one validation pass. It
 * reads the grid, checks each frequency against the range for the current sensor family and each
 * offset against ±100, and rebuilds a frequency-sorted list of delimited strings. Apply copies
 * that list into the sensor's arrays, Save writes it one pair per line, and Open reads such a file
 * back into the grid. Import S2P parses a two-port Touchstone file line by line, picks or
 * interpolates S21 for each of fifteen calibration frequencies, and writes the resulting losses
 * into the grid. The S2P helpers share the current line, the previous and current value lists and
 * several counters as fields, so they are meant to run inside that parse, which resets them first.
 */
namespace PowerMeterApp
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.IO;
    using System.Collections;
    using System.Globalization;

    /// <summary>
    /// Summary description for OffsetEntryForm.
    /// </summary>
    public class OffsetEntryForm : Form
    {
        #region Local Constants
        /// <summary>
        /// Grid column indices: column 0 holds the row numbers written at load, and row 0 holds the
        /// headings, so data occupies rows 1 to 15 of these two columns.
        /// </summary>
        private const int    FREQ_COL = 1;
        private const int    OFFSET_COL = 2;
        /// <summary>
        /// Caps the grid rows scanned, the sensor array slots cleared, the lines read from an
        /// offset file and the calibration frequencies consumed during an S2P import; the grid is
        /// built with 16 rows, one heading row plus fifteen.
        /// </summary>
        private const short  MAX_NUM_FREQ = 15;
        private const char   Space = ' ';
        private const char   validReference = 'R';
        /// <summary>
        /// Character codes compared with keyAscii in the grid key-press handler; ZERO and NINE
        /// bound the digit range, and CAR_RETURN moves to the next row.
        /// </summary>
        private const int ZERO    = 48;
        private const int NINE    = 57;
        private const int COMMA = 44;
        private const int DOT = 46;
        private const int NEG_SIGN = 45;
        private const int CAR_RETURN = 13;
        #endregion

        #region Local Variables
        private System.Windows.Forms.GroupBox groupBox1;
        /// <summary>
        /// The designer sets this to 16 rows and 3 columns; every read or write first selects a
        /// cell through Row and Col and then uses Text, so the selection is shared state between
        /// steps.
        /// </summary>
        private AxMSFlexGridLib.AxMSFlexGrid OffsetFlexGrid;
        /// <summary>
        /// Apply and Clear Table write straight into this object's freqArray and offsetArray, so
        /// the sensor sees changes without any copy back.
        /// </summary>
        private USBSensor Sensor;

        private System.Windows.Forms.Button btnApply;
        private System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// Instance fields despite their names; both are reassigned from MainForm.sensorFamily
        /// before each validation and each S2P import.
        /// </summary>
        private float MAX_FREQ_GHZ;
        private float MIN_FREQ_GHZ;
        /// <summary>
        /// Holds one "frequency, delimiter, offset" string per filled grid row, kept as the typed
        /// text; it is rebuilt and sorted on every validation and read by Apply and Save.
        /// </summary>
        private System.Collections.ArrayList alDataList;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem mnuFile;
        private System.Windows.Forms.MenuItem mnuOpen;
        private System.Windows.Forms.MenuItem mnuImportS2P;
        private System.Windows.Forms.MenuItem mnuSave;
        private System.Windows.Forms.MenuItem mnuExit;
        /// <summary>
        /// openFileDialog1 picks offset table files and openFileDialog2 picks S2P files; the menu
        /// handlers only show the dialogs, and the reading and writing happen in their FileOk
        /// handlers.
        /// </summary>
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.OpenFileDialog openFileDialog2;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Multiplier from the option-line frequency unit to GHz; a value of 1500 in a file
        /// declaring MHZ becomes 1500 × 0.001 = 1.5 GHz.
        /// </summary>
        private double freqFactor;
        /// <summary>
        /// Index into validFormat (0 MA, 1 RI, 2 DB); writeToTable uses it to choose how the S21
        /// pair becomes an offset.
        /// </summary>
        private int inputFormat;
        /// <summary>
        /// The S2P line being parsed; checkForComments and getUniformDecimalFormatting change it in
        /// place before it is split.
        /// </summary>
        private string cString;
        /// <summary>
        /// totalLineCount counts every line read, option and comment lines included, and is used
        /// only in messages; dataLineCount counts data lines, and its zero value tells
        /// getUniformDecimalFormatting to detect the file's separator.
        /// </summary>
        private int totalLineCount, dataLineCount;
        /// <summary>
        /// Index in calFreq of the next calibration frequency still to be filled; the read loop
        /// stops once it reaches MAX_NUM_FREQ.
        /// </summary>
        private int reqFreqCount;
        private System.Collections.ArrayList validFreqUnit = new ArrayList();
        private System.Collections.ArrayList freqUnitFactor = new ArrayList();
        private System.Collections.ArrayList validParam = new ArrayList();
        private System.Collections.ArrayList validFormat = new ArrayList();
        /// <summary>
        /// Fifteen calibration frequencies in GHz, ascending, chosen by sensor family; the parse
        /// walks them in order as the file's frequencies rise.
        /// </summary>
        private System.Collections.ArrayList calFreq = new ArrayList();
        /// <summary>
        /// tableFreq, tableS21M and tableS21A are parallel lists with one entry per calibration
        /// frequency that was filled: the chosen frequency and the two S21 values taken from
        /// columns 3 and 4 of a data line.
        /// </summary>
        private System.Collections.ArrayList tableFreq = new ArrayList();
        private System.Collections.ArrayList tableS21M = new ArrayList();
        private System.Collections.ArrayList tableS21A = new ArrayList();
        /// <summary>
        /// maxThreshold and minThreshold bound the band of acceptable rows around the current
        /// calibration frequency; on each step the old upper edge becomes the new lower edge.
        /// </summary>
        private double maxThreshold;
        /// <summary>
        /// prevInputData holds the parsed values of the last data line below the current target,
        /// and currInputData holds the line being examined; most branches copy current into
        /// previous and then clear current.
        /// </summary>
        private System.Collections.ArrayList prevInputData = new ArrayList();
        private System.Collections.ArrayList currInputData = new ArrayList();
        /// <summary>
        /// Uppercased tokens of the "#" option line without the "#": index 0 is the frequency unit
        /// and index 2 the data format.
        /// </summary>
        private System.Collections.ArrayList optionInputData = new ArrayList();
        private System.Windows.Forms.Button btnClearTable;
        private double minThreshold;
        /// <summary>
        /// Separator found in the first data line of the S2P file and reused for every later line
        /// of that file.
        /// </summary>
        private string fileDecimalSeperator;
        #endregion
        /// <summary>
        /// This method creates an object of OffsetEntryForm and initialises the local variables
        /// </summary>
        /// <param name="Sen1">USBSensor Object whose reference is to be stored</param>
        public OffsetEntryForm(ref USBSensor Sen1)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Stores the reference; Apply later writes into the arrays of this same object until
            // RefreshSensorReference swaps it.
            Sensor = Sen1;
            // alDataList is created here, and the other lists at their field declarations.
            alDataList = new ArrayList();
        }
        /// <summary>
        /// This method stores the sensor Object in a local variable
        /// </summary>
        /// <param name="Sen1"></param>
        public void RefreshSensorReference(ref USBSensor Sen1)
        {
            // Later Apply and Clear Table act on the new sensor, while the grid keeps whatever it
            // showed.
            Sensor = Sen1;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The lists are cleared and their references dropped only when disposing is true;
            // after that, any handler that touches them would find null.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }

                #region Cleaning Up Global Variables
                if( OffsetFlexGrid != null )
                    OffsetFlexGrid = null;
                if( Sensor != null )
                    Sensor = null;
                if( alDataList != null )
                {
                    alDataList.Clear();
                    alDataList = null;
                }
                if( validFreqUnit != null )
                {
                    validFreqUnit.Clear();
                    validFreqUnit = null;
                }
                if( freqUnitFactor != null )
                {
                    freqUnitFactor.Clear();
                    freqUnitFactor = null;
                }
                if( validParam != null )
                {
                    validParam.Clear();
                    validParam = null;
                }
                if( validFormat != null )
                {
                    validFormat.Clear();
                    validFormat = null;
                }
                if( calFreq != null )
                {
                    calFreq.Clear();
                    calFreq = null;
                }
                if( tableFreq != null )
                {
                    tableFreq.Clear();
                    tableFreq = null;
                }
                if( tableS21M != null )
                {
                    tableS21M.Clear();
                    tableS21M = null;
                }
                if( tableS21A != null )
                {
                    tableS21A.Clear();
                    tableS21A = null;
                }
                if( prevInputData != null )
                {
                    prevInputData.Clear();
                    prevInputData = null;
                }
                if( currInputData != null )
                {
                    currInputData.Clear();
                    currInputData = null;
                }
                if( optionInputData!= null )
                {
                    optionInputData.Clear();
                    optionInputData = null;
                }
                #endregion
                
            }
            base.Dispose( disposing );
            // Forces a garbage collection after the base class has released the controls.
            GC.Collect();
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Apply is the AcceptButton and Cancel the CancelButton, and ControlBox is off, so the
        /// buttons and File &gt; Exit are the ways out; each of them hides the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OffsetEntryForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnClearTable = new System.Windows.Forms.Button();
            this.OffsetFlexGrid = new AxMSFlexGridLib.AxMSFlexGrid();
            this.btnApply = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
            this.mnuFile = new System.Windows.Forms.MenuItem();
            this.mnuOpen = new System.Windows.Forms.MenuItem();
            this.mnuImportS2P = new System.Windows.Forms.MenuItem();
            this.mnuSave = new System.Windows.Forms.MenuItem();
            this.mnuExit = new System.Windows.Forms.MenuItem();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.openFileDialog2 = new System.Windows.Forms.OpenFileDialog();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.OffsetFlexGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnClearTable);
            this.groupBox1.Controls.Add(this.OffsetFlexGrid);
            this.groupBox1.Location = new System.Drawing.Point(8, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(248, 360);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            // 
            // btnClearTable
            // 
            this.btnClearTable.Location = new System.Drawing.Point(76, 329);
            this.btnClearTable.Name = "btnClearTable";
            this.btnClearTable.Size = new System.Drawing.Size(96, 25);
            this.btnClearTable.TabIndex = 5;
            this.btnClearTable.Text = "Clear Table";
            this.btnClearTable.UseVisualStyleBackColor = true;
            this.btnClearTable.Click += new System.EventHandler(this.btnClearTable_Click);
            // 
            // OffsetFlexGrid
            // 
            this.OffsetFlexGrid.Location = new System.Drawing.Point(8, 16);
            this.OffsetFlexGrid.Name = "OffsetFlexGrid";
            this.OffsetFlexGrid.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("OffsetFlexGrid.OcxState")));
            this.OffsetFlexGrid.Rows = 16;
            this.OffsetFlexGrid.Cols = 3;
            this.OffsetFlexGrid.Size = new System.Drawing.Size(232, 312);
            this.OffsetFlexGrid.TabIndex = 4;
            this.OffsetFlexGrid.KeyDownEvent += new AxMSFlexGridLib.DMSFlexGridEvents_KeyDownEventHandler(this.OffsetFlexGrid_KeyDownEvent);
            this.OffsetFlexGrid.KeyPressEvent += new AxMSFlexGridLib.DMSFlexGridEvents_KeyPressEventHandler(this.OffsetFlexGrid_KeyPressEvent);
            // 
            // btnApply
            // 
            this.btnApply.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnApply.Location = new System.Drawing.Point(8, 384);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(96, 32);
            this.btnApply.TabIndex = 3;
            this.btnApply.Text = "Apply";
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCancel.Location = new System.Drawing.Point(160, 384);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(96, 32);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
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
            this.mnuOpen,
            this.mnuImportS2P,
            this.mnuSave,
            this.mnuExit});
            this.mnuFile.Text = "&File";
            // 
            // mnuOpen
            // 
            this.mnuOpen.Index = 0;
            this.mnuOpen.Text = "&Open";
            this.mnuOpen.Click += new System.EventHandler(this.mnuOpen_Click);
            // 
            // mnuImportS2P
            // 
            this.mnuImportS2P.Index = 1;
            this.mnuImportS2P.Text = "Import S2P file";
            this.mnuImportS2P.Click += new System.EventHandler(this.mnuImportS2P_Click);
            // 
            // mnuSave
            // 
            this.mnuSave.Index = 2;
            this.mnuSave.Text = "&Save";
            this.mnuSave.Click += new System.EventHandler(this.mnuSave_Click);
            // 
            // mnuExit
            // 
            this.mnuExit.Index = 3;
            this.mnuExit.Text = "&Exit";
            this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileOk += new System.ComponentModel.CancelEventHandler(this.openFileDialog1_FileOk);
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.FileOk += new System.ComponentModel.CancelEventHandler(this.saveFileDialog1_FileOk);
            // 
            // openFileDialog2
            // 
            this.openFileDialog2.FileOk += new System.ComponentModel.CancelEventHandler(this.openFileDialog2_FileOk);
            // 
            // OffsetEntryForm
            // 
            this.AcceptButton = this.btnApply;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(266, 424);
            this.ControlBox = false;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Menu = this.mainMenu1;
            this.Name = "OffsetEntryForm";
            this.Text = "Offset Table Entry Screen";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.OffsetEntryForm_Load);
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.OffsetFlexGrid)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
        /// <summary>
        /// This method clears the values in freqArray and offsetArray of Sensor Object
        /// </summary>
        private void clearSensorArrays()
        {
            // Zeroes the first MAX_NUM_FREQ slots of both sensor arrays, so those arrays must hold
            // at least fifteen entries.
            for (int i = 0; i < MAX_NUM_FREQ; i++)
            {
                Sensor.freqArray[i] = 0;
                Sensor.offsetArray[i] = 0;
            }

        }
        /// <summary>
        /// This method checks the validity of data in arraylist and stores the data in Sensor Object
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">object</param>
        private void btnApply_Click(object sender, System.EventArgs e)
        {
            // Holds the two halves of one stored "frequency, delimiter, offset" string while it is
            // copied.
            string[] arrStrValue;
            
            // A failed validation leaves the applied table as it was while the form stays open.
            if (ValidateSortAndStoreDataInArrayList())
            {
                // Zeroing comes first so that slots past the new count do not keep old values;
                // three new rows replacing five old ones leave slots 3 and 4 at 0.
                clearSensorArrays();
                for (int i = 0; i < alDataList.Count; i++)
                {
                    // Index 0 is the frequency and index 1 the offset; Convert.ToSingle parses
                    // them in the current culture, the same way the validation did.
                    arrStrValue = alDataList[i].ToString().Split(Convert.ToChar(MainForm.FILE_DELIMITER));
                    Sensor.freqArray[i] = Convert.ToSingle(arrStrValue[0]);
                    Sensor.offsetArray[i] = Convert.ToSingle(arrStrValue[1]);
                }
                // The applied flag follows whether any row survived validation, so applying an
                // empty grid turns the table off.
                if(alDataList.Count > 0)
                {
                    Sensor.bOffsetTableApplied = true;
                }
                else
                {
                    Sensor.bOffsetTableApplied = false;
                }
                // Hide rather than Close keeps this instance, its grid and its sensor reference
                // for the next showing.
                this.Hide();
            }
        }
        /// <summary>
        /// This method checks the validity of each entry and  stores data from flexgrid in an ArrayList
        /// </summary>
        /// <returns></returns>
        private bool ValidateSortAndStoreDataInArrayList()
        {
            // Starts each pass from an empty alDataList so no rows carry over from a previous
            // Apply or Save.
            string strValue = "";
            float offset;
            alDataList.Clear();

            // MA24106A sensors accept 0.05 to 6 GHz; every other family accepts 0.6 to 4 GHz. The
            // same limits are set again on each S2P import.
            if( MainForm.sensorFamily == "MA24106A")
            {
                MAX_FREQ_GHZ = 6;
                MIN_FREQ_GHZ = 0.05f;
            }
            else
            {
                MAX_FREQ_GHZ = 4;
                MIN_FREQ_GHZ = 0.6f;
            }
            // Scans data rows 1 to 15 only, because row 0 holds the headings.
            for (int i = 1; i <= MAX_NUM_FREQ; i++)
            {
                OffsetFlexGrid.Col = FREQ_COL;
                OffsetFlexGrid.Row = i;
                // The stored text is taken untrimmed, while the checks below use the trimmed text.
                strValue = OffsetFlexGrid.Text;

                // A row whose frequency cell is blank is skipped whole, so an offset typed beside
                // an empty frequency is ignored.
                if (OffsetFlexGrid.Text.Trim() != "")
                {
                    // The first bad row ends the pass after its message; alDataList then holds
                    // only the earlier rows, and callers discard it when false is returned.
                    if (!IsValidFrequency(OffsetFlexGrid.Text.Trim()))
                    {
                        return false;
                    }
                    strValue = strValue + MainForm.FILE_DELIMITER;
                    OffsetFlexGrid.Col=OFFSET_COL;
                    OffsetFlexGrid.Row = i;
                    strValue = strValue + OffsetFlexGrid.Text ;
                        
                    // An offset must be present and must parse as a number whose absolute value is
                    // at most 100; -100 and 100 pass, while 100.5 and text fail.
                    if(OffsetFlexGrid.Text.Trim() == "")
                    {
                        MessageBox.Show("Offset must be entered for each frequecy entry.","Rendalor Power Meter");
                        return false;
                    }
                    else if(!float.TryParse(OffsetFlexGrid.Text, out offset) || Math.Abs(offset) > 100)
                    {
                        MessageBox.Show("Offsets should be between -100dBm and +100dBm.","Rendalor Power Meter");
                        return false;
                    }
                    // Stored as the frequency text, the delimiter and then the offset text, which
                    // is the format Apply splits and Save writes.
                    alDataList.Add(strValue);

                }
                
            }
            // The entries are ordered by their frequency, the number before FILE_DELIMITER.
            alDataList.Sort(System.Collections.Generic.Comparer<object>.Create((x, y) =>
                Convert.ToSingle(x.ToString().Split(Convert.ToChar(MainForm.FILE_DELIMITER))[0]).CompareTo(
                Convert.ToSingle(y.ToString().Split(Convert.ToChar(MainForm.FILE_DELIMITER))[0]))));
            // Returns true even when every row is blank; alDataList is then empty, so Apply clears
            // the applied flag and Save writes an empty file.
            return true;
        }
        /// <summary>
        /// This method checks the validity of frequency
        /// </summary>
        /// <param name="strFreq">Frequency to be validated</param>
        /// <returns>boolean value indicating the validity of the frequency</returns>
        private bool IsValidFrequency(string strFreq)
        {
            // The range is inclusive at both ends. The text is parsed in the current culture, so
            // it must use the application decimal separator; text that is not a number is out of
            // range.
            float freq;
            if(!float.TryParse(strFreq, out freq) || freq > MAX_FREQ_GHZ || freq < MIN_FREQ_GHZ)
            {
                // The limits are formatted and any '.' is replaced by the application separator,
                // so with ',' the message reads, for example, 0,05 GHz to 6 GHz.
                string freqS = MIN_FREQ_GHZ.ToString();
                string freqE = MAX_FREQ_GHZ.ToString();

                freqS = freqS.Replace('.', MainForm.DECIMAL_SEPERATOR[0]);
                freqE = freqE.Replace('.', MainForm.DECIMAL_SEPERATOR[0]);
                
                MessageBox.Show("Frequency should be between " + freqS + " GHz to " + freqE + " GHz.","Rendalor Power Meter");
                
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// This method checks the validity of each key pressed on flex grid
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">DMSFlexGridEvents_KeyPressEvent variable</param>
        private void OffsetFlexGrid_KeyPressEvent(object sender, AxMSFlexGridLib.DMSFlexGridEvents_KeyPressEvent e)
        {
            // Code 8 is backspace and drops the last character of the cell; it matches none of the
            // cases below, so nothing is appended for it.
            if(e.keyAscii == 8)
            {
                if (OffsetFlexGrid.Text != "")
                {
                    OffsetFlexGrid.Text = OffsetFlexGrid.Text.Remove(OffsetFlexGrid.Text.Length - 1,1);
                }
            }
            
            // The cell text is built here one character at a time: only digits, '.', ',' and '-'
            // are appended, and any other character is ignored.
            if((e.keyAscii >= ZERO && e.keyAscii <= NINE) || e.keyAscii == DOT || e.keyAscii == NEG_SIGN || e.keyAscii == COMMA)
            {
                if(e.keyAscii == DOT)
                {
                    // A '.' is accepted only when it is the application separator and the cell has
                    // none yet; with ',' as separator, typing '.' does nothing.
                    if(MainForm.DECIMAL_SEPERATOR == "." && OffsetFlexGrid.Text.IndexOf(Convert.ToChar(e.keyAscii)) == -1)
                    {
                        OffsetFlexGrid.Text = OffsetFlexGrid.Text + Convert.ToChar(e.keyAscii);
                    }
                }
                else if(e.keyAscii == COMMA)
                {
                    // The same rule applies to ',': it is accepted only as the application
                    // separator and only once per cell.
                    if(MainForm.DECIMAL_SEPERATOR == "," && OffsetFlexGrid.Text.IndexOf(Convert.ToChar(e.keyAscii)) == -1)
                    {
                        OffsetFlexGrid.Text = OffsetFlexGrid.Text + Convert.ToChar(e.keyAscii);
                    }
                }
                else if(e.keyAscii == NEG_SIGN)
                {
                    // Allows one minus sign per cell; like every character here, it is added at
                    // the end of the text.
                    if(OffsetFlexGrid.Text.IndexOf(Convert.ToChar(e.keyAscii)) == -1)
                    {
                        OffsetFlexGrid.Text = OffsetFlexGrid.Text + Convert.ToChar(e.keyAscii);
                    }
                }
                else
                {
                    OffsetFlexGrid.Text = OffsetFlexGrid.Text + Convert.ToChar(e.keyAscii);
                }
            }
            // Enter moves the selection down one row but never past the last row (Rows - 1).
            if(OffsetFlexGrid.Row < OffsetFlexGrid.Rows - 1 && e.keyAscii == CAR_RETURN)
            {
                OffsetFlexGrid.Row = OffsetFlexGrid.Row + 1;
            }
        
        }
        /// <summary>
        /// This method closes the form withough any changes
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            // Hides the form without touching the sensor; unapplied grid edits are still visible
            // when the form is shown again.
            this.Hide();
        }
        /// <summary>
        /// This method closes the form withough any changes
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void mnuExit_Click(object sender, System.EventArgs e)
        {
            // Exit behaves exactly like Cancel.
            btnCancel_Click(sender, e);
        }
        /// <summary>
        /// This method saves the data in flex grid to file
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void mnuSave_Click(object sender, System.EventArgs e)
        {
            // The file extension follows the decimal separator: ',' offers .xls and '.' offers
            // .csv; the written content is the same delimited text either way.
            saveFileDialog1.InitialDirectory = Application.StartupPath;
            if(MainForm.DECIMAL_SEPERATOR == ",")
            {
                saveFileDialog1.DefaultExt = ".xls";
                saveFileDialog1.Filter = "xls files (*.xls)|*.xls";
            }
            else
            {
                saveFileDialog1.DefaultExt = ".csv";
                saveFileDialog1.Filter = "csv files (*.csv)|*.csv";  
            }
            // The file is written in saveFileDialog1_FileOk, which runs only when the user
            // confirms a name.
            saveFileDialog1.ShowDialog();
            
        }
        /// <summary>
        /// This method loads data input file for uploading into flex grid
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void mnuImportS2P_Click(object sender, System.EventArgs e)
        {
            // Reading and parsing happen in openFileDialog2_FileOk.
            openFileDialog2.InitialDirectory = Application.StartupPath;
            openFileDialog2.DefaultExt = ".S2P";
            openFileDialog2.Filter = "S2P files (*.S2P)|*.S2P";
            openFileDialog2.ShowDialog();
        }
        /// <summary>
        /// This method upload data from file to flex grid
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void mnuOpen_Click(object sender, System.EventArgs e)
        {
            // Uses the same extension choice as Save, so a saved table can be reopened with the
            // same separator setting.
            openFileDialog1.InitialDirectory = Application.StartupPath ;
            if(MainForm.DECIMAL_SEPERATOR == ",")
            {
                openFileDialog1.Filter = "xls files (*.xls)|*.xls";
                openFileDialog1.DefaultExt = ".xls";

            }
            else
            {
                openFileDialog1.DefaultExt = ".csv";
                openFileDialog1.Filter = "csv files (*.csv)|*.csv"; 

            }
            // The grid is filled in openFileDialog1_FileOk.
            openFileDialog1.ShowDialog();
        }
        /// <summary>
        /// This method reads the file and validates the data
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void openFileDialog1_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // e.Cancel is never set, so the dialog closes even when loading fails.
            if(openFileDialog1.FileName != "")
            {
                // On failure ReadFileAndDisplayInGrid has already shown its own message, so the
                // user then sees this general one as well.
                if(!ReadFileAndDisplayInGrid(openFileDialog1.FileName))
                {
                    MessageBox.Show("File is not in the correct format.","Rendalor Power Meter");
                }
            }
            else
            {
                MessageBox.Show("Please select a file to open.","Rendalor Power Meter");
            }
        }
        /// <summary>
        /// This method reads the file and loads ths data into flex grid
        /// </summary>
        /// <param name="offsetFileName">file name to be read</param>
        /// <returns>boolean value indicating the success of file reading</returns>
        private bool ReadFileAndDisplayInGrid(string offsetFileName)
        {
            string strValue;
            // The counter starts at FREQ_COL, which is 1, and is used as a row index, so the first
            // line goes to the first data row.
            int i=FREQ_COL;

            string [] strTemp;                 
            
            try
            {
                using(StreamReader sr=new StreamReader(offsetFileName))
                {
                    // At most fifteen lines are read; later lines are ignored. The grid is emptied
                    // first, so rows not reached do not keep their earlier contents.
                    clearTable();
                    while ((strValue = sr.ReadLine()) != null && i <= MAX_NUM_FREQ)
                    {
                        strTemp = strValue.Split(Convert.ToChar(MainForm.FILE_DELIMITER));
                        // Each line must split into exactly two fields; "1.5" alone or three
                        // fields stop the load, and rows already copied stay in the grid.
                        if(strTemp.Length >2 || strTemp.Length <=  1)
                        {
                            MessageBox.Show("File is not in correct format.","Rendalor Power Meter");
                            return false;
                        }
                        else
                        {
                            OffsetFlexGrid.Row = i;
                            OffsetFlexGrid.Col = FREQ_COL;
                            // Both fields are copied as text with no range check; they are checked
                            // only when Apply or Save validates the grid.
                            OffsetFlexGrid.Text = strTemp[0];
                            OffsetFlexGrid.Row = i;
                            OffsetFlexGrid.Col = OFFSET_COL;
                            OffsetFlexGrid.Text = strTemp[1];
                            i++;
                        }
                    }
                }
                // An empty file also returns true and leaves the grid cleared.
                return true;
            }
            catch(Exception ex)
            {
                MessageBox.Show("The file could not be read: "+ex.Message,"Rendalor Power Meter");
                return false;
            }
        }
        /// <summary>
        /// This method validates the data in flexgrid and saves data to file
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void saveFileDialog1_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Saving runs the full validation, so an invalid grid shows the validation message and
            // then this one.
            if(saveFileDialog1.FileName != "")
            {
                if(!SaveGridDataToFile(saveFileDialog1.FileName))
                {
                    MessageBox.Show("Data is not in the correct format. Please fix data & try again.","Rendalor Power Meter");
                }
            }
            else
            {
                MessageBox.Show("Please select a file name to save.","Rendalor Power Meter");
            }

        }
        /// <summary>
        /// This method validates the data in flex grid before saving to file
        /// </summary>
        /// <param name="offsetFileName">file name to be saved</param>
        /// <returns>boolean value indicating success of file saving</returns>
        private bool SaveGridDataToFile(string offsetFileName)
        {
            int i;
            // Validation rebuilds and sorts alDataList, so the file lists the filled rows in
            // ascending frequency with blank rows left out, while the grid itself is not
            // reordered.
            if(ValidateSortAndStoreDataInArrayList())
            {
                try
                {
                    using(StreamWriter sw=new StreamWriter(offsetFileName))
                    {

                        for (i = 0; i < alDataList.Count; i++)
                        {
                            // One "frequency, delimiter, offset" line per entry, the format
                            // ReadFileAndDisplayInGrid accepts.
                            sw.WriteLine(alDataList[i].ToString());
                            
                        }
                    }
                    return true;
                }
                catch(Exception ex)
                {
                    MessageBox.Show("The file could not be saved: "+ex.Message,"Rendalor Power Meter");
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// This method sets up the flexgrid on form load
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs variable</param>
        private void OffsetEntryForm_Load(object sender, System.EventArgs e)
        {
            // Runs once per load, so the headings and row numbers are written when the form is
            // first shown.
            SetupOffsetEntryFlexGrid();
        }
        /// <summary>
        /// This method sets the FlexGrid in the offset entry form
        /// </summary>
        void SetupOffsetEntryFlexGrid()
        {
            // Column 0 numbers the data rows 1 to 15.
            for (int i = 1; i <= MAX_NUM_FREQ; i++)
            {
                OffsetFlexGrid.Col = 0;
                OffsetFlexGrid.Row = i;
                OffsetFlexGrid.Text = i.ToString();
            }
            OffsetFlexGrid.Row = 0;
            OffsetFlexGrid.Col = FREQ_COL;
            OffsetFlexGrid.Text = "Frequency(GHz)";
            OffsetFlexGrid.Row = 0;
            OffsetFlexGrid.Col = OFFSET_COL;
            OffsetFlexGrid.Text = "Offset(dB)";
            OffsetFlexGrid.set_ColWidth(0,350);
            OffsetFlexGrid.set_ColWidth(FREQ_COL,1550);
            OffsetFlexGrid.set_ColWidth(OFFSET_COL,1450);
            OffsetFlexGrid.set_ColAlignment(0,4);
            OffsetFlexGrid.set_ColAlignment(FREQ_COL,4);
            OffsetFlexGrid.set_ColAlignment(OFFSET_COL,4);
            // Leaves the first frequency cell selected, so typing starts there.
            OffsetFlexGrid.Row = 1;
            OffsetFlexGrid.Col = FREQ_COL;
            
                   
        }
        /// <summary>
        /// This method checks the validity of data in S2P file and displays valid data in flex grid
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs variable</param>
        private void openFileDialog2_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // No empty-name check is done here; parseS2PFile reports any failure through its own
            // catch.
            parseS2PFile(openFileDialog2.FileName);
        }
        /// <summary>
        /// This methods checks for the comments in input S2P file
        /// </summary>
        private void checkForComments()
        {
            int commentIndex;
            // Cuts everything from the first '!' on, so "1 0.9 0 ! note" keeps only "1 0.9 0 ";
            // lines that begin with '!' never reach this method.
            commentIndex = cString.IndexOf('!');
            if (commentIndex != -1)
            {
                cString = cString.Substring(0, commentIndex);
            }
        }
        /// <summary>
        /// This method checks the validity of each input given by the user in the S2P file.
        /// </summary>
        /// <param name="fName"></param>
        private void parseS2PFile(string fName)
        {
            // Initializations
            freqFactor = 1;     // GHz when the file has no option line
            // Format 0 is MA, which applies when the file has no option line.
            inputFormat = 0;
            totalLineCount = 0;
            reqFreqCount = 0;
            dataLineCount = 0;
            
            // Set once on the first data line, when the first calibration frequency to match is
            // found.
            bool startIndexFound = false;
            // When false, the last line was not consumed: it is not reread and currInputData keeps
            // its values, so the next pass tests the same row against the next calibration
            // frequency.
            bool validDataLine = true;
            
            // initialize the array lists for S2P parsing
            initializeS2PArrayLists();

            // Process the input S2P file
            try
            {
                using (StreamReader sr = new StreamReader(fName))
                {
                    // read data from file
                    cString = sr.ReadLine();

                    // Runs until the file ends or all fifteen calibration frequencies have been
                    // handled. An empty file leaves cString null, so the first index throws and
                    // the catch reports it.
                    do
                    {
                        // A line starting with '!' is a comment, one starting with '#' is the
                        // option line, and everything else is treated as data.
                        if (cString[0] != '!' && cString[0] != '#')
                        {
                            // Remove Comments from the data
                            checkForComments();

                            // Check for valid data line
                            if (validDataLine)
                            {
                                // Cleared before parsing; on a reused line this block is skipped,
                                // so the previous values remain.
                                currInputData.Clear();

                                // get uniform formatting of decimals
                                getUniformDecimalFormatting();


                                string  [] arrTemp;

                                arrTemp = cString.Split(' ');

                                foreach(string strTemp in arrTemp)
                                {
                                    if(strTemp != "")
                                        currInputData.Add(Convert.ToDouble(strTemp));
                 
                                }
                           
                                // Calculate frequency in GHz
                                currInputData[0] = Convert.ToDouble(currInputData[0]) * freqFactor;

                                // Check for number of colums
                                if (currInputData.Count != 9)
                                {
                                    // A two-port line holds a frequency and four value pairs, nine
                                    // numbers in all; other counts are reported, but the line is
                                    // still processed.
                                    System.Windows.Forms.MessageBox.Show("Line " + totalLineCount + ": Invalid data line");
                                }
                            }
                            else
                            {
                                // Consumes the reuse flag so the following pass reads and parses a
                                // fresh line.
                                validDataLine = true;
                            }

                            // checks for the nearest frequency
                            if (!startIndexFound)
                            {
                                // if the frequency range is less than the minimum frequency.
                                if(Convert.ToDouble(currInputData[0]) <= MIN_FREQ_GHZ)
                                {
                                    // A first row at or below the range minimum starts matching at
                                    // calibration index 0 and seeds maxThreshold, which becomes
                                    // the lower band edge at the first inner calibration
                                    // frequency.
                                    reqFreqCount = 0;
                                    minThreshold = 0;
                                    maxThreshold = 0.075;
                                    startIndexFound = true;
                                }
                                else
                                {
                                    // Otherwise the first calibration frequency at or above the
                                    // row is chosen, and lower ones stay unfilled; for the 0.6 to
                                    // 4 GHz family, a first row at 0.95 GHz starts at index 4
                                    // (1.0).
                                    for(int i=0;i<calFreq.Count;i++)
                                    {
                                        if(Convert.ToDouble(calFreq[i]) >= Convert.ToDouble(currInputData[0]))
                                        {
                                            reqFreqCount = i;
                                            startIndexFound = true;
                                            break;
                                        }
                                    }
                                    if (!startIndexFound)
                                    {
                                        // A first row above every calibration frequency aborts the
                                        // import; the catch reports it and the grid is left
                                        // unchanged.
                                        throw new Exception("Input Frequencies out of range");
                                    }
                                }
                            }

                            // Checks for frequency nearest to required frequency
                            if (Convert.ToDouble(currInputData[0]) < Convert.ToDouble(calFreq[reqFreqCount]))
                            {
                                // The row is still below the target, so it becomes the previous
                                // row and the loop reads the next line.
                                prevInputData.Clear();
                                for (int i = 0; i < currInputData.Count; i++)
                                {
                                    prevInputData.Add(currInputData[i]);
                                }
                                currInputData.Clear();
                            }
                            else if (Convert.ToDouble(currInputData[0]) == Convert.ToDouble(calFreq[reqFreqCount]))
                            {
                                // An exact frequency match uses that row's S21 values directly and
                                // then moves to the next target.
                                tableFreq.Add(Convert.ToDouble(currInputData[0]));
                                tableS21M.Add(currInputData[3]);
                                tableS21A.Add(currInputData[4]);
                                
                                prevInputData.Clear();
                                for (int j = 0; j < currInputData.Count; j++)
                                {
                                    prevInputData.Add(currInputData[j]);
                                }
                                currInputData.Clear();
                                
                                reqFreqCount++;
                            }
                            else if (Convert.ToDouble(prevInputData[0]) < Convert.ToDouble(calFreq[reqFreqCount]) && Convert.ToDouble(currInputData[0]) > Convert.ToDouble(calFreq[reqFreqCount]))
                            {
                                // Only inner calibration frequencies pick the nearer real row. The
                                // first (index 0) and last (index MAX_NUM_FREQ - 1) are always
                                // interpolated, and this also keeps calFreq[reqFreqCount + 1]
                                // inside the list.
                                if (reqFreqCount != 0 && reqFreqCount != MAX_NUM_FREQ - 1)
                                {
                                    double prevFreq = Convert.ToDouble(prevInputData[0]);
                                    double currFreq = Convert.ToDouble(currInputData[0]);
                                    double reqFreq = Convert.ToDouble(calFreq[reqFreqCount]);

                                    // The band moves up: the old upper edge becomes the lower
                                    // edge, and the new upper edge is the midpoint to the next
                                    // calibration frequency; targets 1.5 and 2 give 1.75.
                                    minThreshold = maxThreshold;
                                    maxThreshold = (Convert.ToDouble(calFreq[reqFreqCount + 1]) + reqFreq) / 2;
                                    
                                    // A row qualifies only if it lies within the band around this
                                    // calibration frequency: the row below in the lower half of the
                                    // band, or the row above in the upper half.
                                    bool prevInLowerHalf = (prevFreq >= minThreshold) && (prevFreq < reqFreq);
                                    bool currInUpperHalf = (currFreq <= maxThreshold) && (currFreq > reqFreq);

                                    if (prevInLowerHalf || currInUpperHalf)
                                    {
                                        // The nearer row wins, and a tie goes to the lower row.
                                        // For target 2 with rows 1.9 and 2.2, 0.1 ≤ 0.2 picks 1.9
                                        // if 1.9 is inside the band. If neither row qualifies,
                                        // nothing is added, and later grid rows move up.
                                        if (Math.Abs(reqFreq - prevFreq) <= Math.Abs(currFreq - reqFreq) && prevInLowerHalf)
                                        {
                                            tableFreq.Add(prevFreq);
                                            tableS21M.Add(prevInputData[3]);
                                            tableS21A.Add(prevInputData[4]);
                                        }
                                        else
                                        {
                                            tableFreq.Add(currFreq);
                                            tableS21M.Add(currInputData[3]);
                                            tableS21A.Add(currInputData[4]);
                                        }
                                    }


                                    // The current row becomes the previous row either way, so the
                                    // next target compares against it.
                                    prevInputData.Clear();
                                    for (int m = 0; m < currInputData.Count; m++)
                                    {
                                        prevInputData.Add(currInputData[m]);
                                    }
                                    currInputData.Clear();
                                }
                                else
                                {
                                    // interpolateFrequency does its own previous and current
                                    // shift.
                                    interpolateFrequency(reqFreqCount);
                                }

                                // The target is passed whether or not a row was added for it.
                                reqFreqCount++;
                            }
                            else
                            {
                                // Reached when the row is above the target and the previous row is
                                // not below it, because it was already taken for an earlier
                                // target. With previous 2.6, target 2.5 and next 3, the edge is
                                // 2.75, so 2.6 is added.
                                double prevFreq = Convert.ToDouble(prevInputData[0]);
                                double currFreq = Convert.ToDouble(currInputData[0]);
                                double reqFreq = Convert.ToDouble(calFreq[reqFreqCount]);

                                minThreshold = maxThreshold;
                                maxThreshold = (Convert.ToDouble(calFreq[reqFreqCount + 1]) + reqFreq) / 2;
                                
                                if (prevFreq < maxThreshold)
                                {
                                    tableFreq.Add(prevFreq);
                                    tableS21M.Add(prevInputData[3]);
                                    tableS21A.Add(prevInputData[4]);

                                    // In both cases the current line is kept for the next pass,
                                    // which tests it against the next calibration frequency.
                                    validDataLine = false;
                                }
                                else
                                {
                                    validDataLine = false;
                                }
                                reqFreqCount++;
                            }

                            // Mkaes here - to count the array count/index
                            dataLineCount++;
                        }
                        else if (cString[0] == '#')
                        {
                            // Each option line replaces the unit and format settings for the data
                            // lines that follow it.
                            optionInputData.Clear();

                            string[] arrTemp;

                            arrTemp = cString.Split(' ');

                            foreach (string strTemp in arrTemp)
                            {
                                // "# MHz S MA R 50" yields MHZ, S, MA, R and 50; only indices 0
                                // and 2 are used.
                                if( strTemp != "" && strTemp != "#")
                                    optionInputData.Add(strTemp.ToUpper());

                            }

                            // The position in validFreqUnit selects the matching factor in
                            // freqUnitFactor; an unknown unit is reported and GHz is assumed.
                            int unitIndex = validFreqUnit.IndexOf(optionInputData[0]);
                            freqFactor = unitIndex == -1 ? -1 : Convert.ToDouble(freqUnitFactor[unitIndex]);

                            if (freqFactor == -1)
                            {
                                System.Windows.Forms.MessageBox.Show("Line " + totalLineCount + ": File contains an invalid Frequency Value", "Rendalor Power Meter");
                                freqFactor = 1;
                            }
                            // The position in validFormat becomes inputFormat.
                            inputFormat = validFormat.IndexOf(optionInputData[2]);

                            // An unknown format is reported and MA is assumed.
                            if (inputFormat == -1)
                            {
                                System.Windows.Forms.MessageBox.Show("Line " + (totalLineCount + 1).ToString() + ": File contains an invalid Data Format", "Rendalor Power Meter");
                                inputFormat = 0;
                            }

                            
                        }
                        
                        // Counts every line, comments and option lines included, for the line
                        // numbers in messages.
                        totalLineCount++;
                        
                        // A line marked for reuse is not replaced, so the same text is examined
                        // again.
                        if (validDataLine == true)
                        {
                            cString = sr.ReadLine();
                        }
                        
                    } while (cString != null && reqFreqCount < MAX_NUM_FREQ);

                    // Write final frequency and S21 values to table Offset values 

                    writeToTable();
                    
                }
            }
            
            catch (Exception ex)
            {
                // Catches any failure while reading, parsing or writing to the grid; when the
                // failure comes before writeToTable, the grid keeps its previous contents.
                System.Windows.Forms.MessageBox.Show("Process Failed Line " + (totalLineCount + 1).ToString() + ": " + ex.Message, "Rendalor Power Meter");
            }
        }
        /// <summary>
        /// this method is used for the interpolation of frequencies
        /// </summary>
        /// <param name="freqIndx">index</param>
        private void interpolateFrequency(int freqIndx)
        {
         
            // Adds the calibration frequency itself together with S21 values interpolated linearly
            // between the previous and current rows. Rows 0.04 with 0.9 and 0.06 with 0.8 at
            // target 0.05 give 0.9 + (0.8 − 0.9) / 0.02 × 0.01 = 0.85.
            tableFreq.Add(Convert.ToDouble(calFreq[freqIndx]));
            tableS21M.Add(Convert.ToDouble(prevInputData[3]) + (((Convert.ToDouble(currInputData[3])) - Convert.ToDouble(prevInputData[3])) / (((Convert.ToDouble(currInputData[0]) - Convert.ToDouble(prevInputData[0])))) * (Convert.ToDouble(calFreq[freqIndx]) - Convert.ToDouble(prevInputData[0]))));
            // The second S21 value is interpolated the same way, component by component.
            tableS21A.Add(Convert.ToDouble(prevInputData[4]) + (((Convert.ToDouble(currInputData[4])) - Convert.ToDouble(prevInputData[4])) / (Convert.ToDouble(currInputData[0]) - Convert.ToDouble(prevInputData[0])) * (Convert.ToDouble(calFreq[freqIndx]) - Convert.ToDouble(prevInputData[0]))));
         
            // Shifts current into previous so the next target compares against the row just used.
            prevInputData.Clear();
            for (int j = 0; j < currInputData.Count; j++)
            {
                prevInputData.Add(currInputData[j]);
            }
            currInputData.Clear();
            
        }
        /// <summary>
        /// this method clears the contents of the table
        /// </summary>
        private void clearTable()
        {
            // Empties only the frequency and offset cells; the row numbers in column 0 stay.
            for (int i = 0; i < MAX_NUM_FREQ; i++)
            {
                OffsetFlexGrid.Row = i + 1; // 0th index is for headings in the flexgrid.
                OffsetFlexGrid.Col = FREQ_COL;
                OffsetFlexGrid.Text = "";
               
                OffsetFlexGrid.Row = i + 1;
                OffsetFlexGrid.Col = OFFSET_COL;
                OffsetFlexGrid.Text = "";
            }
        }
        /// <summary>
        /// this method writes the contents of the ArrayList into the table from S2P file
        /// </summary>
        private void writeToTable()
        {
            // Rows are filled from 1 in the order entries were added, and calibration frequencies
            // that got no entry leave empty rows at the bottom.
            clearTable();
            for (int i = 0; i < tableFreq.Count; i++)
            {
                OffsetFlexGrid.Row = i + 1; // 0th index is for headings in the flexgrid.
                OffsetFlexGrid.Col = FREQ_COL;
                // Written in the current culture, so the validation's float.TryParse reads it
                // back.
                OffsetFlexGrid.Text = Convert.ToString(tableFreq[i],CultureInfo.CurrentCulture); // Freqency
                OffsetFlexGrid.Row = i + 1;
                OffsetFlexGrid.Col = OFFSET_COL;
                // The offset is S21 in dB with its sign reversed. In MA, a magnitude of 0.5 gives
                // -20 × log10(0.5) = 6.020600.
                if (inputFormat == 0) //MA format
                {
                    OffsetFlexGrid.Text = (-20 * Math.Log10(Math.Abs((Convert.ToDouble(tableS21M[i]))))).ToString("#0.000000");
                }
                else if (inputFormat == 1) //RI format
                {
                    // RI uses the magnitude of the real and imaginary parts; 0.6 and 0.8 give a
                    // magnitude of 1, so the offset is 0.000000.
                    OffsetFlexGrid.Text = (-20 * Math.Log10(Math.Sqrt(Math.Pow(Convert.ToDouble(tableS21M[i]), 2) + Math.Pow(Convert.ToDouble(tableS21A[i]), 2)))).ToString("#0.000000");
                }
                else if (inputFormat == 2) //DB format
                {
                    // DB values are negated, so -3 becomes 3.000000; any other inputFormat leaves
                    // the offset cell empty.
                    OffsetFlexGrid.Text = ((-1) *  Convert.ToDouble(tableS21M[i])).ToString("#0.000000");
                }
            }
        }
        /// <summary>
        /// this method initializes the frequency upper limit, lower limit, calibration frequencies.
        /// </summary>
        private void initializeS2PArrayLists()
        {
            // Initialise valid frequency unit ArrayLists

            validFreqUnit.Clear();
            
            // Units are compared after the option tokens are uppercased, so the file may use any
            // case.
            validFreqUnit.Add("GHZ");
            validFreqUnit.Add("MHZ");
            validFreqUnit.Add("KHZ");
            validFreqUnit.Add("HZ");

            freqUnitFactor.Clear();
            // freqUnitFactor runs parallel to validFreqUnit; each entry is the factor from that unit
            // to GHz.
            // Both lists must keep the same order.
            freqUnitFactor.Add(1);
            freqUnitFactor.Add(0.001);
            freqUnitFactor.Add(0.000001);
            freqUnitFactor.Add(0.000000001);

            // Intialize valid parameters
            validParam.Clear();
            
            validParam.Add('S');
            validParam.Add('Y');
            validParam.Add('Z');
            validParam.Add('G');
            validParam.Add('H');

            // Intialize valid formats
            validFormat.Clear();
            
            // The order must stay MA, RI, DB, because the index becomes inputFormat and
            // writeToTable branches on 0, 1 and 2.
            validFormat.Add("MA");
            validFormat.Add("RI");
            validFormat.Add("DB");

            
            // Initialize frequenciy upper and lower limit and calibration frequency
            if(MainForm.sensorFamily == "MA24106A")
            {
                // Sets the same limits as the validation pass, which the start-index check
                // compares against.
                MAX_FREQ_GHZ = 6;
                MIN_FREQ_GHZ = 0.05f;
                // Each family has exactly MAX_NUM_FREQ ascending entries, because the parse
                // indexes calFreq up to MAX_NUM_FREQ - 1 and, for inner targets, one beyond the
                // current index.
                calFreq.Clear();
                calFreq.Add(0.05);
                calFreq.Add(0.1);
                calFreq.Add(0.3);
                calFreq.Add(0.5);
                calFreq.Add(1);
                calFreq.Add(1.5);
                calFreq.Add(2);
                calFreq.Add(2.5);
                calFreq.Add(3);
                calFreq.Add(3.5);
                calFreq.Add(4);
                calFreq.Add(4.5);
                calFreq.Add(5);
                calFreq.Add(5.5);
                calFreq.Add(6);
            }
            else
            {
                MAX_FREQ_GHZ = 4;
                MIN_FREQ_GHZ = 0.6f;
                calFreq.Clear();
                calFreq.Add(0.6);
                calFreq.Add(0.7);
                calFreq.Add(0.8);
                calFreq.Add(0.9);
                calFreq.Add(1);
                calFreq.Add(1.1);
                calFreq.Add(1.2);
                calFreq.Add(1.3);
                calFreq.Add(1.5);
                calFreq.Add(2);
                calFreq.Add(2.5);
                calFreq.Add(3);
                calFreq.Add(3.5);
                calFreq.Add(3.7);
                calFreq.Add(4);
            }
            // Results from any earlier import are dropped so each import builds its table from
            // scratch.
            tableFreq.Clear();
            tableS21M.Clear();
            tableS21A.Clear();
            
            
            


        }
        /// <summary>
        /// This method clears the data in table and re-sets the values in freqarray and offsetarray in Sensor Object
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void btnClearTable_Click(object sender, System.EventArgs e)
        {
            // Clears the grid and zeroes the sensor arrays at once, without Apply, and leaves
            // bOffsetTableApplied as it was.
            clearTable();
            clearSensorArrays();
        }
        /// <summary>
        ///  This function is used to convert data to the form with uniform formatting of decimals.
        /// </summary>
        private void getUniformDecimalFormatting()
        {
            // Only the first data line of a file sets fileDecimalSeperator; later lines reuse it.
            if (dataLineCount == 0)
            {
                string[] arrTemp;

                arrTemp = cString.Split(' ');

                foreach (string strTemp in arrTemp)
                {
                    if( strTemp != "")
                        currInputData.Add(strTemp);

                }
               
                
                {
                    int k,l;
                    k= Convert.ToString (currInputData[0]).IndexOf(",");
                    l= Convert.ToString (currInputData[0]).IndexOf(".");
                    // Whichever separator appears later in the first token wins: "1,5" gives ',',
                    // while "1.5" or "2" gives '.'.
                    if (k > l)
                    {
                        fileDecimalSeperator = ",";
                    }
                    else
                    {
                        fileDecimalSeperator = ".";
                    }
                    if (fileDecimalSeperator != MainForm.DECIMAL_SEPERATOR)
                    {
                        cString = cString.Replace(fileDecimalSeperator[0], MainForm.DECIMAL_SEPERATOR[0]);
                    }
                    currInputData.Clear();
                }
            }
            else
            {

                // Later data lines get the same replacement without detecting the separator again.
                if (fileDecimalSeperator != MainForm.DECIMAL_SEPERATOR)
                {
                    cString = cString.Replace(fileDecimalSeperator, MainForm.DECIMAL_SEPERATOR);
                
                }
            }
        }
        /// <summary>
        /// Delete is handled in this key-down event because the key-press handler acts only on
        /// character codes.
        /// </summary>
        private void OffsetFlexGrid_KeyDownEvent(object sender, AxMSFlexGridLib.DMSFlexGridEvents_KeyDownEvent e)
        {
            // The Delete key empties the current cell.
            if (e.keyCode == (int)Keys.Delete)
            {
                OffsetFlexGrid.Text = "";
            }
        }
    }
}
