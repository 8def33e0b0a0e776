using System;
using System.Windows.Forms;
using System.Threading;
using System.Management;
using System.IO.Ports;
using System.Runtime.ConstrainedExecution;


namespace PowerMeterApp
{
    public class USBSensor
    {
        public enum powerUnits { dBm = 1, mW, W, uW };
        public const int OFFSET_ARR_SIZE = 15;
        private string modelNo;
        private string serialNo;
        private string moduleSerialNo;
        private string firmwareVersionNo;
        private string sensorErrors = "";
        string commState = "No Sensor";
        float frequency = 0.05f;
        public float[] freqArray = new float[OFFSET_ARR_SIZE];
        public float[] offsetArray = new float[OFFSET_ARR_SIZE];
        private SerialPort usbSerialControl;
        private int noOfAverages;
        private int currentAvgCount;
        private bool zeroState;
        private bool holdPowerRead;
        private powerUnits currentPowerUnits;
        private float fixedOffset;
        const int MAX_NO_DATACOUNT = 3;
        string lastPower = "";
        public const int LAT_WAIT_TIME = 70;
        public const int HAT_WAIT_TIME = 700;
        int waitTime = LAT_WAIT_TIME;
        public bool bOffsetTableApplied = false;
        int noDataCount = 0;
        int nZeroErrorCount = 0;
        public bool bCommEventArrived = false;
        bool sendOK = false;               //To know weather sending failed or not

        /// <summary>
        /// USBSensor Constructor : Opens serial comport for communications
        /// </summary>
        /// <param name="SerialPortComm">Datatype:SerialPort.Reference of System.IO.Ports.SerialPort</param>
        /// <param name="comPortNo">Datatype:integer.COM port address</param>
        /// <param name="bOk">Datatype:boolean.True if port opened successfully</param>
        public USBSensor(ref SerialPort SerialPortComm,
            Int32 comPortNo,ref bool bOk)
        {
                try
                {
                    usbSerialControl = SerialPortComm;
                    if (usbSerialControl.IsOpen) {
                        usbSerialControl.Close();
                    }
                    usbSerialControl.PortName = "COM" + comPortNo.ToString();
                   
                    // RTS is set before the port is opened, and short pauses come before and after
                    // the open.
                    usbSerialControl.RtsEnable = true;
                    Thread.Sleep(100);
                    usbSerialControl.Open();
                    Thread.Sleep(100);
                    commState = "Connected";
                    currentPowerUnits = powerUnits.dBm;
                    // Zero frequencies mark the table as empty; GetOffsetFromTable stops at the
                    // first 0.
                    for (int i = 0; i < OFFSET_ARR_SIZE; i++)
                    {
                        freqArray[i] = 0;
                        offsetArray[i] = 0;
                    }
                    
                    bOk = true;
                }
                catch
                {
                    // Any failure while setting up the port, such as a port that does not exist or
                    // is in use, is reported only through bOk.
                    bOk = false;
                }
        }

        public USBSensor()
        {
        }

        /// <summary>
        /// Destructor function for USBSensor Class : For memory cleanup
        /// </summary>
        ~USBSensor()
        {
            // The port is not closed here; the references are only cleared.
            Dispose(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Memory cleanup function : Releases all the resources
        /// </summary>
       public   virtual void Dispose(bool disposing)
        {
            //For releasing the unmaged resources : Buffer & Serial Port
            
            if (freqArray != null)
            {
                freqArray = null;
            }

            if (offsetArray != null)
            {
                offsetArray = null;
            }

            if (usbSerialControl != null)
            {
                usbSerialControl = null;
            }

            // Give a hint to GC for garbage collection
            GC.Collect();
        }       // End of Dispose()

        /// <summary>
        /// Get the status of sensor
        /// </summary>
        public string SensorErrors
        {
            get { return sensorErrors; }
        }

        /// <summary>
        /// Get the model number of sensor
        /// </summary>
        public string ModelNo
        {
            get { return modelNo; }
        }

        /// <summary>
        /// Get the serial number of sensor
        /// </summary>
        public string SerialNo
        {
            get { return serialNo; }
        }

        /// <summary>
        /// Get the module serial number of sensor
        /// </summary>
        public string ModuleSerialNo
        {
            get { return moduleSerialNo; }
        }

        /// <summary>
        /// Get the firmware version number of sensor
        /// </summary>
        public string FirmwareVersionNo
        {
            get { return firmwareVersionNo; }
        }

        /// <summary>
        /// Get the sensor's zeroed state
        /// </summary>
        public bool ZeroState
        {
            get { return zeroState; }
        }

        /// <summary>
        /// Get/Set stop reading the power from sensor
        /// </summary>
        public bool HoldPowerRead
        {
            get { return holdPowerRead; }
            set { holdPowerRead = value; }
        }

        /// <summary>
        /// Get/Set sensor's number of averages
        /// </summary>
        public int NoOfAverages
        {
            get { return noOfAverages; }
            set { noOfAverages = value; }
        }

        /// <summary>
        /// Get/Set sensor's current average count
        /// </summary>
        public int CurrentAvgCount
        {
            get { return currentAvgCount; }
            set { currentAvgCount = value; }
        }
        
        /// <summary>
        /// Get/Set sensor's current power
        /// </summary>
        public powerUnits CurrentPowerUnits
        {
            get { return currentPowerUnits; }
            set { currentPowerUnits = value; }
        }

        /// <summary>
        /// Get/Set sensor's FIXED Offset Field
        /// </summary>
        public float FixedOffset
        {
            get { return fixedOffset; }
            set { fixedOffset = value; }
        }

        /// <summary>
        /// Get/Set Sensor wait time 
        /// </summary>
        public int WaitTime
        {
            get { return waitTime; }
            set { waitTime = value; }
        }

        /// <summary>
        /// SendCommand() function :  Sends commands to serial port
        /// </summary>
        /// <param name="str">Datatype:string.Command to send</param>

        void SendCommand(string str)
        {
            try
            {
                //replace "," with "."  
                str = str.Replace(MainForm.DECIMAL_SEPERATOR, ".");

                usbSerialControl.WriteLine(str);
                sendOK = true;
            }
            catch
            {
                sendOK = false;
            }
        }       // End of SendCommand()


        /// <summary>
        /// ReadData() function :Reads serial port buffer
        /// </summary>
        /// <param name="sResult">Datatype:string ReferenceResult string from serial Port</param>
        /// <returns>Datatype:boolean.True if data read successfully</returns>
        bool ReadData(ref string sResult )
        {
            bool bOk = false;
            int noOfReties = 0 ;
            // Every read waits this long first; SetHAT raises it to HAT_WAIT_TIME and SetLAT
            // lowers it to LAT_WAIT_TIME, so the mode must be set through those methods.
            Thread.Sleep(waitTime);
            try
            {
                // After the fixed wait, up to 5 more polls of 10 ms are made before the read counts
                // as empty.
                while (usbSerialControl.BytesToRead == 0 && noOfReties < 5)
                {
                    Thread.Sleep(10);
                    noOfReties++;
                }

                if (usbSerialControl.BytesToRead != 0)
                {

                    sResult = usbSerialControl.ReadLine() + "\n";
                    noDataCount = 0; //reset this count when data is read successfully
                    // A reply longer than 12 characters is taken as several lines read together,
                    // and only the last complete line is kept; arr[Length - 1] is the empty text
                    // after the final "\n".
                    if (sResult.Length > 12)
                    {
                        string[] arr = sResult.Split('\n');         //For receiving more than one \n in buffer : Receive data is = 3044 PKT\n3106 PKT\n
                        sResult = arr[arr.Length - 2];
                    }
                    bOk = true;
                }
                else if(( ++noDataCount ) >= MAX_NO_DATACOUNT)
                {
                    FileLogger.LogStatement("READ DATA :: noDataCount = " + noDataCount + "\r\n", serialNo);
                    bOk = false;
                    sResult = "NULL_STR_ERROR";
                    throw new Exception("NULL_STR_ERROR");
                }
                else
                {
                    FileLogger.LogStatement("No Data Read\r\n", SerialNo);
                    bOk = true;
                }
            }
            catch (System.Threading.ThreadAbortException) {
                FileLogger.LogStatement("ReadData Function :: ThreadAbortException.\r\n", serialNo);
                MessageBox.Show("ThreadAbortException");
                sResult = "OK";
                return true;
            }

            catch (Exception E)
            {
                if(E.Message== "NULL_STR_ERROR")
                {
                    bOk = false;
                    // After this the field is null, so every later command on this instance fails
                    // in SendCommand and leaves sendOK false, and every later read fails here.
                    usbSerialControl = null;
                    GC.Collect();           //Cannot call Dispose()
                    FileLogger.LogStatement("Catch :: NULL_STR_ERROR: " + E.Message, serialNo);
                    MainForm.displayStatusString = "Sensor timeout. Please disconnect and reconnect sensor.";
                }

                FileLogger.LogStatement("ReadData :: " + E.Message, serialNo);
            }

            // Replies are compared with the "\n" appended by ReadData, so these cases only match
            // lines that the sensor sent by themselves.
            switch (sResult)
            {
                case "NO TERM\n":
                    bOk = false;
                    break;
                case "BAD CMD\n":
                    bOk = false;
                    break;
                case "ERR\n":
                    bOk = false;
                    break;
                case "\n":
                    bOk = false;
                    break;
                case "OK\n":
                    bOk = true;
                    break;
                case "NULL_STR_ERROR":
                    bOk = false;
                    break;
                default:
                    break;
            }
            // A read succeeds only if the last write also succeeded, so a failed send is reported
            // even when stale data is read.
            return bOk && sendOK;
        }       // End of readData()


        /// <summary>
        /// GetSensorState() function : 
        /// </summary>
        /// <returns>Datatype:string.</returns>
        public string GetSensorState()
        {
            return commState;
        }       // End of GetSensorState()


        /// <summary>
        /// ZeroSensor() function : 
        /// </summary>
        /// <param name="sResult">Datatype:string.</param>
        /// <returns>Datatype:boolean.</returns>
        public bool ZeroSensor(ref string sResult)
        {
            SendCommand("ZERO");
            Thread.Sleep(1000);
            // Anything the sensor sent before or just after ZERO is discarded, so the read after
            // the long wait sees only the zero reply.
            if (usbSerialControl != null)
                usbSerialControl.DiscardInBuffer();     //Clear buffer contents to retrive immediate command's reply
            // Zeroing takes about 20 seconds in total, and the calling thread blocks for the whole
            // time.
            Thread.Sleep(19000);
            bool bOk = ReadData(ref sResult);
            if (bOk)
            {
                zeroState = true;
            }
            else
            {
                zeroState = false;
            }
            return bOk;
        }       // End of ZeroSensor()


        /// <summary>
        /// ReadPower() function : 
        /// </summary>
        /// <param name="sResult">Datatype:string.</param>
        /// <returns>Datatype:boolean.</returns>
        public bool ReadPower(ref string sResult)
        {
            SendCommand("PWR?");
            bool bOk = ReadData(ref sResult);
            // An "E" prefix marks a reading that comes with error flags, which are then fetched
            // with STATUS? and stored in SensorErrors.
            if (sResult.Trim().StartsWith("E"))
            {
                sResult = sResult.Substring(1);
                RetriveErrorCodeAndSetSensorErrors();
            }
            else
            {
                sensorErrors = "";
                nZeroErrorCount = 0;
            }

            // When the reply does not parse as a number, the previous reading is handed back
            // instead. The parse uses the current culture.
            try
            {
                Convert.ToSingle(sResult);
                lastPower = sResult;        //Reading finished successfully
            }
            catch
            {
                sResult = lastPower;
            }

            return bOk;
        }       // End of ReadPower()


        /// <summary>
        /// ReadFrequency() function : 
        /// </summary>
        /// <param name="sResult">Datatype:string.</param>
        /// <returns>Datatype:boolean.</returns>
        public bool ReadFrequency(ref string sResult)
        {
            SendCommand("FREQ?");
            return ReadData(ref sResult);
        }       // End of ReadFrequency()


        /// <summary>
        /// SetFrequency() function : 
        /// </summary>
        /// <param name="sResult">Datatype:string.</param>
        /// <param name="sFreq">Datatype:string.</param>
        /// <returns>Datatype:boolean.</returns>
        public bool SetFrequency(ref string sResult, string sFreq)
        {
            SendCommand("FREQ " + sFreq);
            Thread.Sleep(200);
            bool bOk = ReadData(ref sResult);
            // If the first reply was not "OK", a second read is done so that a delayed OK does not
            // remain queued for the next command.
            if (sResult != "OK\n")        //This flushes the OK after input queue
            {
                bOk = ReadData(ref sResult);
            }
            if (bOk)
            {
                // The stored frequency is what GetOffsetFromTable looks up, so it changes only
                // after the sensor confirms the new value.
                frequency = Convert.ToSingle(sFreq);
            }
            return bOk;
        }       // End of SetFrequency()

        /// <summary>
        /// ReadTemperature() function : 
        /// </summary>
        /// <param name="sResult">Datatype:string.</param>
        /// <returns>Datatype:boolean.</returns>
        public bool ReadTemperature(ref string sResult)
        {
            SendCommand("TMP?");
            return ReadData(ref sResult);
        }       // End of ReadTemperature()


        /// <summary>
        /// StartSensor() function : 
        /// </summary>
        /// <param name="sResult">Datatype:string.</param>
        /// <returns>Datatype:boolean.</returns>
        public bool StartSensor(ref string sResult)
        {
            SendCommand("START");
            noDataCount = 0;                //Reseting the Counter for NULL_STR_ERROR
            return ReadData(ref sResult);
        }       // End of StartSensor()


        /// <summary>
        /// StopSensor() function : 
        /// </summary>
        /// <param name="sResult">Datatype:string.</param>
        /// <returns>Datatype:boolean.</returns>
        public bool StopSensor(ref string sResult)
        {
            SendCommand("STOP");
            return ReadData(ref sResult);
        }       // End of StopSensor()


        /// <summary>
        /// SetHAT() function : 
        /// </summary>
        /// <param name="sResult">Datatype:string.</param>
        /// <returns>Datatype:boolean.</returns>
        public bool SetHAT(ref string sResult)
        {
            SendCommand("HAT");
            Thread.Sleep(1000);
            bool bOk = ReadData(ref sResult);
            waitTime = HAT_WAIT_TIME;       //increase the wait time in HAT mode
            return bOk;
        }       // End of SetHAT()


        /// <summary>
        /// SetLAT() function : 
        /// </summary>
        /// <param name="sResult">Datatype:string.</param>
        /// <returns>Datatype:boolean.</returns>
        public bool SetLAT(ref string sResult)
        {
            SendCommand("LAT");
            Thread.Sleep(100);
            bool bOk = ReadData(ref sResult);
            waitTime = LAT_WAIT_TIME;       //revert back to original wait time
            return bOk;
        }       // End of SetLAT()

        /// <summary>
        /// ReadIDN() function : 
        /// </summary>
        /// <param name="sResult">Datatype:string.</param>
        /// <returns>Datatype:boolean.</returns>
        public bool ReadIDN(ref string sResult)
        {
            SendCommand("IDN?");
            Thread.Sleep(300);
            bool bOk = ReadData(ref sResult);
            try
            {
                // The identity reply is split on commas and fields 1 to 4 are used; fewer than
                // five fields throws and the method returns false, which hides any earlier read
                // result.
                string[] strArr = sResult.Split(',');
                modelNo = strArr[1];
                serialNo = strArr[2];
                moduleSerialNo = strArr[3];
                firmwareVersionNo = strArr[4];
                bOk = true;
            }
            catch (Exception)
            {
                bOk = false;
            }
            return bOk;
        }       // End of ReadIDN()


        /// <summary>
        /// VersionNO() function : 
        /// </summary>
        /// <param name="sResult">Datatype:string.</param>
        /// <returns>Datatype:boolean.</returns>
        public bool VersionNO(ref string sResult)
        {
            SendCommand("VER?");
            return ReadData(ref sResult);
        }       // End of VersionNO()


        /// <summary>
        /// ReadDetectorVoltages() function : 
        /// </summary>
        /// <param name="sResult">Datatype:string.</param>
        /// <returns>Datatype:boolean.</returns>
        public bool ReadDetectorVoltages(ref string sResult)
        {
           SendCommand("MAB");
            return ReadData(ref sResult);
        }       // End of ReadDetectorVoltages()


        /// <summary>
        /// UpgradeFirmware() function : 
        /// </summary>
        /// <param name="sResult">Datatype:string.</param>
        /// <returns>Datatype:boolean.</returns>
        public bool UpgradeFirmware(ref string sResult)
        {
            SendCommand("UPGRADE");
            Thread.Sleep(50);
            return ReadData(ref sResult);
        }       // End of UpgradeFirmware()


        /// <summary>
        /// RetriveErrorCodeAndSetSensorErrors() function : 
        /// </summary>
        /// <returns>Datatype:boolean.</returns>
        public bool RetriveErrorCodeAndSetSensorErrors()
        {
            string sResult = "";
            SendCommand("STATUS?");
            Thread.Sleep(50);
            bool bOk = ReadData(ref sResult);
            if (sResult.Length > 0)
            {
                // The last character of the reply is dropped; only the first remaining character
                // is used, and its character code is read as the error bit field.
                sResult = sResult.Substring(0, sResult.Length - 1);
                char[] cBinary = sResult.ToCharArray();
                if (cBinary.Length >= 1)
                {
                    char cErrorByteMsb = cBinary[0];
                    sensorErrors = "";
                    if ((cErrorByteMsb & 1) == 1)
                    {
                        sensorErrors += " Zero invalid as temperature changed by more than 10" + Convert.ToChar(176).ToString() + "C.";
                    }
                    if ((cErrorByteMsb & 2) == 2)
                    {
                        sensorErrors += " UNUSED_ERROR_BIT";
                    }
                    if ((cErrorByteMsb & 4) == 4)
                    {
                        sensorErrors += " ADC_TEMP_OVERRNGE";
                    }
                    if ((cErrorByteMsb & 8) == 8)
                    {
                        sensorErrors += " Input power exceeds max limit.";
                    }
                    // Both bit 16 and bit 32 count as a zero error.
                    if (((cErrorByteMsb & 16) == 16) || ((cErrorByteMsb & 32) == 32))
                    {
                        sensorErrors += " ZERO_ERROR";
                        nZeroErrorCount += 1;
                        // The count jumps from 1 to 2 here, so the message box is shown only once
                        // until a reading without an "E" prefix sets the count back to 0 in
                        // ReadPower.
                        if ( nZeroErrorCount == 1)
                        {
                            nZeroErrorCount += 1;
                            MessageBox.Show("Sensor zero failed.", "Rendalor Power Meter");
                        }
                    }
                    if ((cErrorByteMsb & 64) == 64)
                    {
                        sensorErrors += " Temperature out of operating range.";
                    }
                    if ((cErrorByteMsb & 128) == 128)
                    {
                        sensorErrors += " UNAVAILABLE_ERROR_BIT";
                    }
                }
            }
            return bOk;
        }       // End of RetriveErrorCodeAndSetSensorErrors()


        /// <summary>
        /// GetOffsetFromTable() function : 
        /// </summary>
        /// <returns>Datatype:float.</returns>
        public float GetOffsetFromTable()
        {
            int i;

            // The table is treated as filled from the start and ended by the first 0 frequency;
            // freqIndex becomes the last used entry, or the final slot when no 0 is found. Only
            // sorted, ascending frequencies give correct results.
            int freqIndex = Array.IndexOf(freqArray, 0f);
            if (freqIndex == -1)
            {
                freqIndex = freqArray.Length - 1;
            }
            else if(freqIndex!=0)
            {
                freqIndex -= 1;
            }

            // With an all-zero table freqIndex stays 0, so any frequency at or below 0 returns
            // offsetArray[0] and any above returns offsetArray[0] through the next check.
            if (frequency <= freqArray[0]) //saturates with the first value
            {
                return offsetArray[0];
            }
            if (frequency >= freqArray[freqIndex]) //saturates with the last value
            {
                return offsetArray[freqIndex];
            }

            // Example: freqArray {1, 3, 0, ...}, offsetArray {0.2, 0.6, ...}, frequency 2 gives
            // freqIndex 1 and interpolates 0.2 + (2 - 1) * 0.4 / 2 = 0.4.
            for (i = 0; i < freqIndex; i++)
            {
                if ((frequency >= freqArray[i]) && (frequency <= freqArray[i + 1]))//Check if within range
                {
                    return InterpolateXY(offsetArray[i], offsetArray[i + 1], freqArray[i], freqArray[i + 1], frequency);//Do the interpolation
                }
            }
            // Reached only when no bracketing pair is found, for example when the used entries are
            // not in ascending order.
            return 0;
        }       // End of GetOffsetFromTable()


        /// <summary>
        /// InterpolateXY() function : 
        /// </summary>
        /// <param name="fXa">Datatype:float.</param>
        /// <param name="fXb">Datatype:float.</param>
        /// <param name="fYa">Datatype:float.</param>
        /// <param name="fYb">Datatype:float.</param>
        /// <param name="fY">Datatype:float.</param>
        /// <returns>Datatype:float.</returns>
        public float InterpolateXY(float fXa, float fXb,float fYa, float fYb, float fY)
        {
            // Two equal table frequencies would divide by zero, so the first offset is returned
            // instead.
            if ((fYb - fYa) == 0)
            {
                return fXa;
            }
            // The X arguments are the offsets and the Y arguments the frequencies; fY is the
            // frequency being looked up, so the result is the offset on the straight line between
            // the two points.
            return fXa + (fY - fYa) * (fXb - fXa) / (fYb - fYa);
        }       // End of InterpolateXY()
    }       //End of USB Sensor Class
}       //End of PowerMeterApp Namespace
