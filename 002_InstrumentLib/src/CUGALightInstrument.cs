/*
 * Controls an instrument through a connector object (m_connector) by sending short text commands
 * and parsing the replies, then copying each reading into cached properties and state fields held
 * by the base class. Probe identifies the unit from a binary info block and the ZQID? reply.
 * Connect and InitConnection set up the connector and the error logger. The mode, pressure,
 * component, recipe and network methods each send one command or query. Replies go through shared
 * helpers that either parse them directly or, when bCheckSum is set, first check a trailing
 * three-digit checksum. Many overrides return fixed values or false without contacting the unit,
 * and the QueryAll* methods run the individual queries in batches.
 */
using System;
using System.Xml.Serialization;
using System.Threading;
using System.Net.Sockets;
using System.Net;


using UGAUtilLib;

namespace InstrumentLib
{
    /// <summary>
    /// Each public method here overrides CBaseUGAInstrument. The fields it uses (m_connector,
    /// myLock, bCheckSum, the cached readings and the _XxxState fields) belong to that base class.
    /// </summary>
    public class CUGALightInstrument : CBaseUGAInstrument
    {
       

        /// <summary>
        /// Sets the default identity and starts in SLEEP mode with empty warning and error text.
        /// Probe and QueryCurrentState later replace the name and mode with values read from the
        /// unit.
        /// </summary>
        public CUGALightInstrument()
            : base()
        {
            //set default settings.
            name = "UGA LT";
            eInstrumentType = InstrumentType.UGA_LIGHT;
            CurrentMode = CurrentModeType.SLEEP;
            status = "UGA LT Instrument is ON";
            WarningMessage = "";
            ErrorMessage = "";
        }

        
       #region Connect
       /// <summary>
       /// Builds a two-line header, each line ending in CRLF, from the stored id and
       /// ConnectionTime. It sends nothing to the device and always returns true. InitConnection
       /// calls it before stamping ConnectionTime, so the header carries the value held at that
       /// moment.
       /// </summary>
       public override bool QueryInstrumentInfo(out string strInfo)
        {
            strInfo = "InstrumentID:" + this._id + "\r\n";
            strInfo += "Connected at:" + this.ConnectionTime + "\r\n";
            return true;
        }

       #region Getting Instrument Type
        /// <summary>
        /// Returns true only when Connect succeeds and the unit answers ZQID? with a reply
        /// containing UGA. The Ethernet info block read first only fills ID, name, status and the
        /// occupied flag. Every path that opens a connection closes it again, so callers must call
        /// Connect afterwards to use the instrument.
        /// </summary>
        public override bool Probe()
        {
            //This function is supposed to
            //    1. Find if the connection is good, and indeed UGA LT.
            //    2. Find out if the UGA LT is in use.
            //    3. Find out UGA LT ID and change the name to something descriptive.
            if (m_connector == null) return false;
            // A dummy connector has no device behind it, so probing it reports failure.
            if (m_connector.GetConnectorType() == ConnectorType.DUMMY) return false;

            bool bSuccess = false;
            int count = 0;
            if (m_connector.GetConnectorType() == ConnectorType.ETHERNET)
            {
                // Cleared before each probe so an occupied mark from an earlier probe does not
                // carry over. It is set again when the info block names a host or when Connect
                // fails below.
                m_connector.bOccupied = false;
                string strInfo = "";
                int nTimeOutMili = 500;
                // The info block is fetched once, with a 500 ms timeout, before the loop starts.
                // The loop examines this same reply.
                bool bConnect = m_connector.RequestInfo(ref strInfo, nTimeOutMili);
                bool bContinue = false;
                string strModelName = "";
                count = 0;
                // Runs at most two passes. bContinue becomes true as soon as the reply starts with
                // a UGA model name, which ends the loop.
                while (!bContinue && count < 2)
                {
                    count++;
                    if (bConnect)
                    {
                        // The fields read below reach index 19, so a reply shorter than 20
                        // characters cannot hold a full block and is treated as an unknown device.
                        if (strInfo.Length < 20)
                        {
                            ID = "Unknown ID";
                            this.name = "Unknown";
                            bSuccess = false;
                        }
                        else if (strInfo.Substring(0, 3) != "UGA")
                        {
                            ID = "Unknown ID";
                            this.name = "Unknown";
                            bSuccess = false;
                        }
                        else
                        {
                            //extract model name
                            string modelName = strInfo.Substring(0, 6);
                            // The first six characters hold the model name padded with NUL
                            // characters. Dropping every '\0' leaves only the printable part, so
                            // "UGA\0\0\0" becomes "UGA".
                            for (int k=0; k<modelName.Length; k++)
                            {
                                if (modelName[k] != '\0') strModelName += modelName[k];
                            }

                            //exit loop if found correct model name
                            bContinue = true;
                            //Extract Serial Number
                            char[] charArray = strInfo.ToCharArray();
                            // Characters 6 to 9 carry the serial number as four raw bytes, most
                            // significant first. Convert.ToByte throws for a character code above
                            // 255, and nothing here catches that exception.
                            byte[] SerialNum = new byte[4];
                            SerialNum[0] = Convert.ToByte(charArray[6]);
                            SerialNum[1] = Convert.ToByte(charArray[7]);
                            SerialNum[2] = Convert.ToByte(charArray[8]);
                            SerialNum[3] = Convert.ToByte(charArray[9]);
                            // BitConverter reads in machine byte order, so on little-endian
                            // hardware the bytes are reversed to keep the big-endian meaning.
                            // Bytes 0,0,1,2 give 258 on either kind of machine.
                            if (BitConverter.IsLittleEndian)
                            {
                                Array.Reverse(SerialNum);
                            }
                            int nSerialNum = BitConverter.ToInt32(SerialNum, 0);
                            string strSerialNum = nSerialNum.ToString();
                            // Characters 10 to 13 are the four parts of a host address.
                            // Convert.ToInt16 on a char yields the character code, not a parsed
                            // digit.
                            int nHost1 = Convert.ToInt16(strInfo[10]);
                            int nHost2 = Convert.ToInt16(strInfo[11]);
                            int nHost3 = Convert.ToInt16(strInfo[12]);
                            int nHost4 = Convert.ToInt16(strInfo[13]);
                            // Characters 14 to 19 are taken as they are, as the firmware version
                            // text.
                            string strFirmwareVersion = strInfo.Substring(14,6);
                            // An all-zero host address means no host holds the unit. Any non-zero
                            // part means it is occupied.
                            if (nHost1 == 0 && nHost2 == 0 && nHost3 == 0 && nHost4 == 0)
                            {
                                bSuccess = true;
                                ID = strModelName + ",S/N:" + strSerialNum + ",V." + strFirmwareVersion;
                                this.name = strModelName;
                            }
                            else  //instrument is occupied 
                            {
                                ID = strModelName + ",S/N:" + strSerialNum + ",V." + strFirmwareVersion;
                                this.status = "Occupied by:" + nHost1.ToString() + "." + nHost2.ToString() + "." + nHost3.ToString() + "." + nHost4.ToString() ;
                                m_connector.strStatus = this.status;
                                this.name = strModelName;
                                bSuccess = true;
                                // An occupied unit still counts as a successful probe. Only the
                                // connector's bOccupied flag tells callers that it is held
                                // elsewhere.
                                m_connector.bOccupied = true;
                            }
                        }
                    }
                    else
                    {
                        // RequestInfo failed, so the unit gave no info block. It is marked
                        // unknown, and the connector status records it as unreachable.
                        this.status = "Unreachable destination";
                        m_connector.strStatus = this.status;
                        ID = "Unknown ID";
                        this.name = "Unknown";
                        bSuccess = false;
                    }
                }

            }
            
            //pulling the general info
            if (!Connect())
            {
                // After a failed Connect the connection is shut down and the connector is marked
                // occupied. Non-Ethernet connectors reach this step directly, without reading an
                // info block.
                Disconnect();
                m_connector.bOccupied = true;
                return false; 
            }
            // Change name to something more specific
            bool bOk = false;
            bool bLostConnection = false;
            string strID;
            count = 0;
            do
            {
                // Makes up to two ZQID? attempts. An empty reply is taken as a lost connection and
                // stops retrying at once. A reply without UGA marks the attempt as failed and
                // retries while attempts remain.
                bOk = QueryID(out strID);
                if (strID.Length == 0) bLostConnection = true;
                if (!strID.Contains("UGA")) bOk = false;
                count++;
            } while (!bLostConnection && !bOk && count < 2);
            
            // When no valid ID came back, disconnects and reports Unknown status. The ID and name
            // taken from the info block are left as they were.
            if (!bOk)
            {
                Disconnect();
                this.status = "Unknown";
                return false;
            }
            // The ZQID? reply replaces the ID built from the info block, and the generic name UGA
            // replaces the model name.
            this.name = "UGA";
            this.ID = strID;
            bSuccess = true;
            // Probe leaves the unit disconnected. On this path bSuccess is always true.
            Disconnect();
            
            return bSuccess;
        }
        #endregion // Getting Instrument Type

        /// <summary>
        /// Points the connector back at this instrument before opening it. On success it restarts
        /// the mode timer and sends ZECL to clear the unit's error buffer. The result of that clear
        /// is ignored, so Connect reports only the connector's result.
        /// </summary>
        public override bool Connect()
        {
            if (m_connector == null) return false;
            m_connector.instrument = this;
            bool bOk = m_connector.Connect();
            if (bOk)
            {
                this.BeginModeTime = DateTime.Now;
                this.ClearErrorBuffer();

               
            }
           
            return bOk;
        }

        /// <summary>
        /// Returns false when there is no connector; otherwise it passes on the connector's result.
        /// The error logger is closed separately, in CleanConnection.
        /// </summary>
        public override bool Disconnect()
        {
            if (m_connector == null) return false;
            bool bOk= m_connector.Disconnect();
           
            return bOk;
        }

        /// <summary>
        /// Only the null check runs under myLock. bConnected is read after the lock is released, so
        /// the answer is the connector's flag at that moment.
        /// </summary>
        public override bool CheckOnLine()
        {                      
            lock (myLock)
            {
                if (m_connector == null) return false;
            }
            return m_connector.bConnected;
        }

        /// <summary>
        /// Sends ZQID? under myLock and returns the raw reply, which Probe checks for UGA.
        /// m_connector is not null-checked here, so a connector must already be set.
        /// </summary>
        public override bool QueryID(out string str)
        {            
             bool bSuccess;
             lock (myLock)
             {
                 bSuccess = m_connector.Query("ZQID?", out str);
             }  
            return bSuccess;
        }

        #endregion


        #region Login
        /// <summary>
        /// Runs the base setup first, then builds a time-stamped error log name and gives the same
        /// logger object to the connector. ConnectionTime and BeginModeTime are stamped last, after
        /// the header has been handed to the logger.
        /// </summary>
        public override void InitConnection()
        {
            base.InitConnection();
            string info;
            this.QueryInstrumentInfo(out info);

            // Slashes become '_', spaces become '_' and colons become '-'. This keeps characters
            // that the culture's date and time text may contain out of the file name.
            string stTime = System.DateTime.Now.ToString().Replace("/", "_");
            stTime = stTime.Trim().Replace(" ", "_").Replace(":", "-");
            // The log goes in an errors subfolder of the global log directory, joined with a
            // backslash and named err_ followed by the cleaned time and .txt.
            string errorFileName = CGlobalSettings.Instance.logDir + "errors\\err_" + stTime + ".txt";
            SetErrorLogFileName(errorFileName);

            // Logging is switched on or off from the global setting once, at this call. Later
            // changes to that setting do not reach this logger.
            bErrorLogging = CGlobalSettings.Instance.bErrorLogging;
            _errorLogger.bLogging = bErrorLogging;
            _errorLogger.WriteHeaderToBuffer(info);
            _errorLogger.FileName = errorFileName;
            m_connector.errorLogger = _errorLogger;
            this.ConnectionTime = DateTime.Now;
            this.BeginModeTime = this.ConnectionTime;
        }
        /// <summary>
        /// Flushes the error logger and then closes it. The connector itself is not disconnected
        /// here.
        /// </summary>
        public override void CleanConnection()
        {
            _errorLogger.FlushBuffer();
            _errorLogger.Close();
        }


        #endregion

        #region Modes

        /// <summary>
        /// Each mode method sets CurrentMode under myLock, restarts the mode timer, and only then
        /// sends its command. CurrentMode and BeginModeTime therefore change even if the send
        /// fails, until QueryCurrentState replaces CurrentMode with the unit's own report.
        /// </summary>
        public override bool Start()
        {
            lock (myLock)
            {
                CurrentMode = CurrentModeType.START;
            }
            this.BeginModeTime = DateTime.Now;
            return m_connector.SendCommand("ZMST");
        }
        /// <summary>
        /// Wake has no command of its own and sends the same ZMST as Start.
        /// </summary>
        public override bool Wake()
        {
            return this.Start();
        }
        /// <summary>
        /// Bake on sets the cached mode to GOBAKE. BakeOff below sets it back to READY and sends
        /// ZMBK0.
        /// </summary>
        public override bool BakeOn()
        {
            lock (myLock)
            {
                CurrentMode = CurrentModeType.GOBAKE;
            }
            this.BeginModeTime = DateTime.Now;
            return m_connector.SendCommand("ZMBK1");
        }

        public override bool BakeOff()
        {
            lock (myLock)
            {
                CurrentMode = CurrentModeType.READY;
            }
            this.BeginModeTime = DateTime.Now;
            return m_connector.SendCommand("ZMBK0");
        }

        public override bool Stop()
        {
            lock (myLock)
            {
                CurrentMode = CurrentModeType.STOP;
            }
            this.BeginModeTime = DateTime.Now;
            return m_connector.SendCommand("ZMSP");
        }

        public override bool Sleep()
        {
            lock (myLock)
            {
                CurrentMode = CurrentModeType.SLEEP;
            }
            this.BeginModeTime = DateTime.Now;
            return m_connector.SendCommand("ZMSL");
        }


        /// <summary>
        /// Neither mode switch is supported here. Both return false without sending anything.
        /// </summary>
        public override bool SetCapLenMode()
        {
            return false;
        }

        public override bool SetBakeMode()
        {
            return false;
        }


        /// <summary>
        /// Reads ZMOD? as a plain integer and casts it straight to CurrentModeType; C# allows the
        /// cast even for a number that has no named enum value. Every failure (no connection,
        /// failed query, non-numeric reply) returns the cached mode with false.
        /// </summary>
        public override bool QueryCurrentState(out CurrentModeType eType)
        {
            if (m_connector == null || !m_connector.bConnected)
            {
                eType = this.CurrentMode;
                return false;
            }
            string str;
            if (!m_connector.Query("ZMOD?", out str))
            {
                eType = this.CurrentMode;
                return false;
            }
            int value;
            if (!Int32.TryParse(str, out value))
            {
                eType = this.CurrentMode;
                return false;
            }
            this.CurrentMode = (CurrentModeType)value;
            eType = this.CurrentMode;
            return true;
        }
        #endregion

        #region General Query
        /// <summary>
        /// Firmware version, heater option and pump-up flag are not read from the unit. Each
        /// returns a fixed value with false.
        /// </summary>
        public override bool QueryCurrentFirmwareVersion(out string str)
        {
            str = "Not implemented";
            return false;
        }

        public override bool QueryIfHeaterOptionInstalled(out bool bInstalled)
        {
            bInstalled = false;
            return false;
        }

        public override bool QueryCurrentPumpUp(out bool bUp)
        {
            bUp = false;
            return false;
        }
        #endregion

        #region Pressure
        /// <summary>
        /// Reads channel 2 of ZQAD?. With checksums on, the reply is checked against the ZQAD
        /// prefix; otherwise the whole reply is parsed. Either way the number is then multiplied by
        /// 1e-6, so a raw 2500000 becomes 2.5.
        /// </summary>
        public override bool QueryBypassLinePressure(out double fValue)
        {
            // When not connected, the cached BypassLinePressure is left unchanged. Only a failed
            // query or parse resets it to 0.
            if (m_connector == null || !m_connector.bConnected)
            {
                fValue = 0;
                return false;
            }
            string str;
            if (!m_connector.Query("ZQAD?2", out str))
            {
                fValue = 0;
                this.BypassLinePressure = fValue;
                return false;
            }
            bool bOk = false;
            try
            {
                // A checksum mismatch returns false with fValue 0, and 0 scaled is still 0, so the
                // cached value is cleared.
                if (bCheckSum)
                {
                    bOk = this.ValidateCheckSumDouble("ZQAD", str, out fValue);
                }
                else
                {
                    fValue = Double.Parse(str);
                    bOk = true;
                }
                fValue *= 1e-6;
            }
            catch (System.Exception)
            {
                // Double.Parse uses the current culture. A reply it cannot read lands here and
                // clears the reading.
                fValue = 0;
                bOk = false;
            }
            this.BypassLinePressure = fValue;
            return bOk;
        }

        /// <summary>
        /// Same scheme as the bypass line, on channel 0. fValue is zeroed up front, so the out
        /// value is 0 on every failure. The cached BackingLinePressure is cleared only once a query
        /// has been attempted.
        /// </summary>
        public override bool QueryBackingLinePressure(out double fValue)
        {
            fValue = 0;
            if (m_connector == null || !m_connector.bConnected)
            {
                return false;
            }
            string str;
            if (!m_connector.Query("ZQAD?0", out str))
            {
                fValue = 0;
                this.BackingLinePressure = fValue;
                return false;
            }
            bool bOk = false;
            try
            {
                if (bCheckSum)
                {
                    bOk = this.ValidateCheckSumDouble("ZQAD", str, out fValue);
                }
                else
                {
                    fValue = Double.Parse(str);
                    bOk = true;
                }
                fValue *= 1e-6;
            }
            catch (System.Exception)
            {
                fValue = 0;
                bOk = false;
            }
            this.BackingLinePressure = fValue;
            return bOk;
        }

        /// <summary>
        /// Chamber pressure is channel 3 of ZQAD?, scaled by 1e-6 like the other two channels.
        /// </summary>
        public override bool QueryChamberPressure(out double fValue)
        {
            if (m_connector == null || !m_connector.bConnected)
            {
                fValue = 0;
                return false;
            }
            string str;
            if (!m_connector.Query("ZQAD?3", out str))
            {
                fValue = 0;
                this.ChamberPressure = fValue;
                return false;
            }
            bool bOk = false;
            try
            {
                if (bCheckSum)
                {
                    bOk = this.ValidateCheckSumDouble("ZQAD", str, out fValue);
                }
                else
                {
                    fValue = Double.Parse(str);
                    bOk = true;
                }
                fValue *= 1e-6;
            }
            catch (System.Exception)
            {
                fValue = 0;
                bOk = false;
            }
            this.ChamberPressure = fValue;
            return bOk;
        }
        #endregion
        #region Turbopump
        /// <summary>
        /// Reads ZQHZ? and stores fValue * 3 / 50 in TPRPM, while the out value stays the raw
        /// reading: a raw 1000 gives TPRPM 60 but fValue 1000. On a parse or checksum failure both
        /// become 0.
        /// </summary>
        public override bool QueryTPRPM(out double fValue)
        {
            if (m_connector == null || !m_connector.bConnected)
            {
                fValue = 0;
                return false;
            }
            string str;
            if (!m_connector.Query("ZQHZ?", out str))
            {
                fValue = 0;
                this.TPRPM = fValue;
                return false;
            }
            bool bOk = false;
            try
            {
                if (bCheckSum)
                {
                    bOk = this.ValidateCheckSumDouble("ZQHZ", str, out fValue);
                }
                else
                {
                    fValue = Double.Parse(str);
                    bOk = true;
                }

            }
            catch (System.Exception)
            {
                fValue = 0;
                bOk = false;
            }
            this.TPRPM = fValue * 3 / 50;
            
            return bOk;
        }

        /// <summary>
        /// Turbo pump current is stored without scaling. A failed query sets both the out value and
        /// TPCurrent to 0.
        /// </summary>
        public override bool QueryTPCurrent(out double fValue)
        {
            if (m_connector == null || !m_connector.bConnected)
            {
                fValue = 0;
                return false;
            }
            string str;
            if (!m_connector.Query("ZQCU?", out str))
            {
                fValue = 0;
                this.TPCurrent = fValue;
                return false;
            }
            bool bOk = false;
            try
            {
                if (bCheckSum)
                {
                    bOk = this.ValidateCheckSumDouble("ZQCU", str, out fValue);
                }
                else
                {
                    fValue = Double.Parse(str);
                    bOk = true;
                }

            }
            catch (System.Exception)
            {
                fValue = 0;
                bOk = false;
            }
            this.TPCurrent = fValue;
            return bOk;
        }

        #endregion

        #region Temperatures
        /// <summary>
        /// Reads the turbo pump temperature with ZQTT?, without scaling, using the same checksum
        /// and failure handling as the pressure readings.
        /// </summary>
        public override bool QueryTPTemperature(out double fValue)
        {
            if (m_connector == null || !m_connector.bConnected)
            {
                fValue = 0;
                return false;
            }
            string str;
            if (!m_connector.Query("ZQTT?", out str))
            {
                fValue = 0;
                this.TPTemperature = fValue;
                return false;
            }
            bool bOk = false;
            try
            {
                if (bCheckSum)
                {
                    bOk = this.ValidateCheckSumDouble("ZQTT", str, out fValue);
                }
                else
                {
                    fValue = Double.Parse(str);
                    bOk = true;
                }
               
            }
            catch (System.Exception)
            {
                fValue = 0;
                bOk = false;
            }
            this.TPTemperature = fValue ;
            return bOk;
        }

        /// <summary>
        /// Sends no command. Capillary, chamber, sample-line and elbow temperatures are always
        /// reported as 0 with success.
        /// </summary>
        public override bool QueryCapillaryTemperature(out double fValue)
        {
            fValue = 0;
            this.CapillaryTemperature = fValue;
            return true;
        }

        public override bool QueryChamberTemperature(out double fValue)
        {
            fValue = 0;
            this.ChamberTemperature = fValue;
            return true;
        }

        public override bool QuerySampleLineTemperature(out double fValue)
        {
            fValue = 0;
            this.SampleLineTemperature = fValue;
            return true;
        }

        public override bool QueryElbowTemperature(out double fValue)
        {
            fValue = 0;
            this.ElbowTemperature= fValue;
            return true;
        }
        #endregion

        #region Voltage
        /// <summary>
        /// Both set-voltage queries report 0 with false without contacting the unit.
        /// </summary>
        public override bool QueryDP1SetVoltage(out double fValue)
        {
            fValue = 0;
            return false;
        }

        public override bool QueryDP2SetVoltage(out double fValue)
        {
            fValue = 0;
            return false;
        }
        #endregion

        #region Options
        /// <summary>
        /// HelperQueryState leaves -1 when the connector is missing or not connected. Any code
        /// other than 0 or 1, including that -1, is shown as NOT_INSTALLED, while bOk still tells
        /// callers whether the read happened.
        /// </summary>
        public override bool QueryAutoSampleValve(out ComponentState state)
        {
            int nTemp;
            bool bOk = this.HelperQueryState("ZPAS?", out nTemp);
            if (nTemp == 0) this._AutoSampleValveState = ComponentState.OFF;
            else if (nTemp == 1) this._AutoSampleValveState = ComponentState.ON;
            else this._AutoSampleValveState = ComponentState.NOT_INSTALLED;
            state = this._AutoSampleValveState;
            return bOk;
        }

        /// <summary>
        /// OFF sends ZPAS0, ON sends ZPAS1, and every other state sends ZPAS2.
        /// </summary>
        public override bool SetAutoSampleValve(ComponentState state)
        {
            int nTemp=0;
            if (state == ComponentState.OFF) nTemp = 0;
            else if (state == ComponentState.ON) nTemp = 1;
            else nTemp = 2;
            string cmdString = "ZPAS" + nTemp.ToString();
            return this.HelperSetState(cmdString);
        }

        /// <summary>
        /// Uses the same mapping as the auto sample valve, with the ZPAV command.
        /// </summary>
        public override bool QueryAutoVent(out ComponentState state)
        {
            int nTemp=0;
            bool bOk = this.HelperQueryState("ZPAV?", out nTemp);
            if (nTemp == 0) this._AutoVentState = ComponentState.OFF;
            else if (nTemp == 1) this._AutoVentState = ComponentState.ON;
            else this._AutoVentState= ComponentState.NOT_INSTALLED;
            state = this._AutoVentState;
            return bOk;
        }

        public override bool SetAutoVent(ComponentState state)
        {
            int nTemp = 0;
            if (state == ComponentState.OFF) nTemp = 0;
            else if (state == ComponentState.ON) nTemp = 1;
            else  nTemp = 2;
            string cmdString = "ZPAV" + nTemp.ToString();
            return this.HelperSetState(cmdString);
        }

        /// <summary>
        /// Multiple inlet is always reported as not installed, with inlet 0 and success. Setting it
        /// returns false without sending anything.
        /// </summary>
        public override bool QueryMultipleInlet(out int inlet)
        {
            _MultipleInletState = ComponentState.NOT_INSTALLED;
            inlet = 0;
            return true;
        }

        public override bool SetMultipleInlet(int inlet)
        {
            _MultipleInletState = ComponentState.NOT_INSTALLED;
            return false;
        }

        /// <summary>
        /// Codes 0 and 1 map to OFF and ON. Anything else, including the -1 left by a failed read,
        /// becomes NOT_INSTALLED.
        /// </summary>
        public override bool QueryTurboPumpValveVent(out ComponentState state)
        {
            int nTemp=0;
            bool bOk = this.HelperQueryState("ZCVV?", out nTemp);
            if (nTemp == 0) _TurboPumpValveVentState = ComponentState.OFF;
            else if (nTemp == 1) _TurboPumpValveVentState = ComponentState.ON;
            else _TurboPumpValveVentState = ComponentState.NOT_INSTALLED;
            state = this._TurboPumpValveVentState;
            return bOk;
        }

        /// <summary>
        /// Only OFF and ON have codes. Any other state keeps the initial 0 and so sends ZCVV0.
        /// </summary>
        public override bool SetTurboPumpValveVent(ComponentState state)
        {
            int nTemp = 0;
            if (state == ComponentState.OFF) nTemp = 0;
            else if (state == ComponentState.ON) nTemp = 1;
           
            string cmdString = "ZCVV" + nTemp.ToString();
            return this.HelperSetState(cmdString);
        }
        #endregion

        #region Components

        /// <summary>
        /// Bypass pump state is not read from the unit and is always NOT_INSTALLED with success,
        /// although SetBypassPumpState below still sends ZCBP.
        /// </summary>
        public override bool QueryBypassPumpState(out ComponentState state)
        {
            state = ComponentState.NOT_INSTALLED;
            _BypassPumpState = ComponentState.NOT_INSTALLED;
            return true;
        }

        /// <summary>
        /// OFF sends ZCBP0; every other state sends ZCBP1.
        /// </summary>
        public override bool SetBypassPumpState(ComponentState state)
        {
            int nTemp=0;
            if (state == ComponentState.OFF) nTemp = 0;
            else nTemp = 1;
            string cmdString = "ZCBP" + nTemp.ToString();
            return this.HelperSetState(cmdString);
        }

        /// <summary>
        /// Maps 0 to OFF, 1 to ON, 2 to IDLE and any other code to TRANSITION. A failed read that
        /// leaves -1 also shows as TRANSITION.
        /// </summary>
        public override bool QueryRoughingPumpState(out ComponentState state)
        {
            int nTemp=0;
            bool bOk = this.HelperQueryState("ZCRP?", out nTemp);
            if (nTemp == 0) this._RoughingPumpState = ComponentState.OFF;
            else if (nTemp == 1) this._RoughingPumpState = ComponentState.ON;
            else if (nTemp == 2) this._RoughingPumpState = ComponentState.IDLE;
            else this._RoughingPumpState = ComponentState.TRANSITION;
            state = this._RoughingPumpState;
            return bOk;
        }

        /// <summary>
        /// OFF sends ZCRP0, ON sends ZCRP1, and all other states send ZCRP2.
        /// </summary>
        public override bool SetRoughingPumpState(ComponentState state)
        {
            int nTemp =0;
            if (state == ComponentState.OFF) nTemp = 0;
            else if (state == ComponentState.ON) nTemp = 1;
            else nTemp = 2;
            string cmdString = "ZCRP" + nTemp.ToString();
            return this.HelperSetState(cmdString);
        }

        /// <summary>
        /// Read with ZCTP?, the turbo pump uses the same four-way mapping as the roughing pump.
        /// </summary>
        public override bool QueryTPState(out ComponentState state)
        {
            int nTemp=0;
            bool bOk = this.HelperQueryState("ZCTP?", out nTemp);
            if (nTemp == 0) this._TurboPumpState = ComponentState.OFF;
            else if (nTemp == 1) this._TurboPumpState = ComponentState.ON;
            else if (nTemp == 2) this._TurboPumpState = ComponentState.IDLE;
            else this._TurboPumpState = ComponentState.TRANSITION;
            state = this._TurboPumpState;
            return bOk;
        }

        /// <summary>
        /// Any state other than OFF or ON sends 2, which the inline comment names BRAKE.
        /// </summary>
        public override bool SetTPState(ComponentState state)
        {
            int nTemp =0;
            if (state == ComponentState.OFF) nTemp = 0;
            else if (state == ComponentState.ON) nTemp = 1;
            else nTemp = 2; //BRAKE
            string cmdString = "ZCTP" + nTemp.ToString();
            return this.HelperSetState(cmdString);
        }

        /// <summary>
        /// Bypass valve mapping: 0 is OFF, 1 is ON, and anything else, including -1 from a failed
        /// read, is TRANSITION.
        /// </summary>
        public override bool QueryBVState(out ComponentState state)
        {
            int nTemp=0;
            bool bOk = this.HelperQueryState("ZCBV?", out nTemp);
            if (nTemp == 0) this._BypassValveState = ComponentState.OFF;
            else if (nTemp == 1) this._BypassValveState = ComponentState.ON;
            else this._BypassValveState = ComponentState.TRANSITION;
            state = this._BypassValveState;
            return bOk;
        }

        /// <summary>
        /// OFF sends 0 and every other state sends 1.
        /// </summary>
        public override bool SetBVState(ComponentState state)
        {
            int nTemp =0;
            if (state == ComponentState.OFF) nTemp = 0;
            else nTemp = 1;
            string cmdString = "ZCBV" + nTemp.ToString();
            return this.HelperSetState(cmdString);
        }

        /// <summary>
        /// Read with ZCSV?, the sample valve uses the same three-way mapping as the bypass valve.
        /// </summary>
        public override bool QuerySVState(out ComponentState state)
        {
            int nTemp=0;
            bool bOk = this.HelperQueryState("ZCSV?", out nTemp);
            if (nTemp == 0) this._SampleValveState = ComponentState.OFF;
            else if (nTemp == 1) this._SampleValveState = ComponentState.ON;
            else this._SampleValveState = ComponentState.TRANSITION;
            state = this._SampleValveState;
            return bOk;
        }

        public override bool SetSVState(ComponentState state)
        {
            int nTemp =0;
            if (state == ComponentState.OFF) nTemp = 0;
            else nTemp = 1;
            string cmdString = "ZCSV" + nTemp.ToString();
            return this.HelperSetState(cmdString);
        }

        /// <summary>
        /// Maps 0 to OFF, 1 to ON, 2 to DEGAS and any other code, including -1 from a failed read,
        /// to TRANSITION. SetIGFilamentState relies on the _IGState cached here.
        /// </summary>
        public override bool QueryIGState(out ComponentState state)
        {
            int nTemp = 0;
            bool bOk = this.HelperQueryState("ZCIG?", out nTemp);
            if (nTemp == 0) this._IGState = ComponentState.OFF;
            else if (nTemp == 1) this._IGState = ComponentState.ON;
            else if (nTemp == 2) this._IGState = ComponentState.DEGAS;
            else this._IGState = ComponentState.TRANSITION;
            state = this._IGState;
            return bOk;

        }

        /// <summary>
        /// OFF, ON and DEGAS map to 0, 1 and 2. Any other state keeps the initial 0 and sends
        /// ZCIG0.
        /// </summary>
        public override bool SetIGState(ComponentState state)
        {
            int nTemp = 0;
            if (state == ComponentState.OFF) nTemp = 0;
            else if (state == ComponentState.ON) nTemp = 1;
            else if (state == ComponentState.DEGAS) nTemp = 2;
            string cmdString = "ZCIG" + nTemp.ToString();
            return this.HelperSetState(cmdString);
        }

        /// <summary>
        /// Read through HelperQueryInteger, so the reply is parsed as a bare integer with no
        /// checksum step. A failed read yields 0, so the cache becomes FILAMENT1 while the method
        /// returns false. Codes other than 0 or 1 return false and keep the previously cached
        /// filament.
        /// </summary>
        public override bool QueryIGFilamentState(out ComponentState state)
        {
            int nTemp;
            bool bOk = this.HelperQueryInteger("ZPFL?", out nTemp);
            if (nTemp == 0)
                this._IGFilamentState = ComponentState.FILAMENT1;
            else if (nTemp == 1)
                this._IGFilamentState = ComponentState.FILAMENT2;
            else
                bOk = false;
            state = this._IGFilamentState;
            return bOk;
        }

        /// <summary>
        /// Switches the filament with the ion gauge off. If the cached _IGState is ON, it sends
        /// OFF, waits, sends ZPFL0 or ZPFL1, and then turns the gauge back ON. States other than
        /// FILAMENT1 and FILAMENT2 return false before anything is sent.
        /// </summary>
        public override bool SetIGFilamentState(ComponentState state)
        {
            int nTemp = 0;
            if (state == ComponentState.FILAMENT1)
            {
                nTemp = 0;
            }
            else if (state == ComponentState.FILAMENT2)
            {
                nTemp = 1;
            }
            else
            {
                return false;
            }

            bool bRestoreIG = false;
            if (this._IGState == ComponentState.ON)
            {
                bRestoreIG = true;
                this.SetIGState(ComponentState.OFF);

                //wait until ig is actually off
                DateTime t1 = DateTime.Now;
                TimeSpan t2 = new TimeSpan();
                t2 = DateTime.Now - t1;
                // The loop checks only the clock and the cached _IGState field. It ends when
                // another caller's QueryIGState stores a state other than ON, or after 15000 ms,
                // and it blocks the calling thread until then.
                while (t2.TotalMilliseconds < 15000.0 && this._IGState == ComponentState.ON)
                {
                    t2 = DateTime.Now - t1;
                }
            }

            string cmdString = "ZPFL" + nTemp.ToString();
            bool bOK = this.HelperSetState(cmdString);
            // The gauge is switched back on even if the filament command failed. The return value
            // reflects only that command.
            if (bRestoreIG)
            {
                this.SetIGState(ComponentState.ON);
            }
            return bOK;
        }

        /// <summary>
        /// RGA mapping: 0 is OFF, 1 is ON, and anything else is TRANSITION.
        /// </summary>
        public override bool QueryRGAState(out ComponentState state)
        {
            int nTemp = 0;
            bool bOk = this.HelperQueryState("ZCRG?", out nTemp);
            if (nTemp == 0) this._RGAState = ComponentState.OFF;
            else if (nTemp == 1) this._RGAState = ComponentState.ON;
            else this._RGAState = ComponentState.TRANSITION;
            state = this._RGAState;
            return bOk;
        }

        public override bool SetRGAState(ComponentState state)
        {
            int nTemp =0;
            if (state == ComponentState.OFF) nTemp = 0;
            else nTemp = 1;
            string cmdString = "ZCRG" + nTemp.ToString();
            return this.HelperSetState(cmdString);
        }

        /// <summary>
        /// Heater state is always NOT_INSTALLED with success, while SetHeaterState below still
        /// sends ZCHT.
        /// </summary>
        public override bool QueryHeaterState(out ComponentState state)
        {
            this._SampleHeaterState = ComponentState.NOT_INSTALLED;
            state = this._SampleHeaterState;
            return true;
        }

        /// <summary>
        /// OFF sends ZCHT0 and every other state sends ZCHT2. Code 1 is never sent from here.
        /// </summary>
        public override bool SetHeaterState(ComponentState state)
        {

            int nTemp = 0;
            if (state == ComponentState.OFF) nTemp = 0;
            else nTemp = 2;
            string cmdString = "ZCHT" + nTemp.ToString();
            return this.HelperSetState(cmdString);
        }

        /// <summary>
        /// Aux outputs 1 and 2: queries report OFF with false, and sets return false without
        /// sending anything.
        /// </summary>
        public override bool QueryAux1State(out ComponentState state)
        {
            state = ComponentState.OFF;
            return false;
        }

        public override bool SetAux1State(ComponentState state)
        {
            return false;
        }

        public override bool QueryAux2State(out ComponentState state)
        {
            state = ComponentState.OFF;
            return false;
        }

        public override bool SetAux2State(ComponentState state)
        {
            return false;
        }
        #endregion

        #region Checksum
        /// <summary>
        /// Reads ZCCS?. A one-character reply is a bare digit, where 0 means off and anything else
        /// means on. A longer reply is checked as a checksummed ZCCS response. A failed query
        /// returns false with bValue false.
        /// </summary>
        public override bool QueryCheckSum(out bool bValue)
        {
            if (m_connector == null || !m_connector.bConnected)
            {
                bValue = false;
                return false;
            }
            string str;
            bool bOk = m_connector.Query("ZCCS?", out str);
            bValue = false;
            try
            {
                if (bOk)
                {
                    if (str.Length == 1)
                    {
                        // Int32.Parse throws on a non-digit, and the catch below turns that into
                        // false.
                        bValue = Int32.Parse(str) == 0 ? false : true;

                    }
                    else
                    {
                        int value;
                        if (this.ValidateCheckSumInteger("ZCCS", str, out value))
                        {
                            bValue = value == 0 ? false : true;
                        }
                        else
                        {
                            bValue = false;
                            return false;
                        }
                    }
                }

            }
            catch (System.Exception)
            {
                bValue = false;
                bOk = false;
            }
            return bOk;
        }

        /// <summary>
        /// Sends ZCCS1 or ZCCS0 straight through the connector, so the Warning flag that
        /// HelperSetState clears is left alone. bCheckSum, which decides how replies are parsed, is
        /// not changed by this method.
        /// </summary>
        public override bool SetCheckSum(bool bValue)
        {
            if (m_connector == null) return false;
            int nVal = bValue ? 1 : 0;
            string cmd = string.Format("ZCCS{0}", nVal);
            return this.m_connector.SendCommand(cmd);
        }
        #endregion
       
        #region Recipe
        /// <summary>
        /// Recipe values are appended to the command as decimal text, so SetBakingTime(30) sends
        /// ZPBT30. Only the chamber baking temperature can be read back.
        /// </summary>
        public override bool SetBakingTime(int nValue)
        {
            string cmdString = "ZPBT" + nValue.ToString();
            return this.HelperSetState(cmdString);
        }

        public override bool QueryBakingTime(out int nValue)
        {
            nValue = 0;
            return false;
        }

        /// <summary>
        /// The digit after ZPTB selects the zone (0 for elbow, 1 for chamber), followed by a comma
        /// and the value: 120 for the elbow gives ZPTB0,120.
        /// </summary>
        public override bool SetElbowBakingTemperature(int nValue)
        {
            string cmdString = "ZPTB0," + nValue.ToString();
            return this.HelperSetState(cmdString);
        }

        public override bool QueryElbowBakingTemperature(out int nValue)
        {
            nValue = 0;
            return false;
        }

        public override bool SetChamberBakingTemperature(int nValue)
        {
            string cmdString = "ZPTB1," + nValue.ToString();
            return this.HelperSetState(cmdString);
        }

        /// <summary>
        /// Reads ZPTB?1 as a bare integer. _ChamberBakingTemperature is updated only when the read
        /// succeeds; on failure nValue is 0.
        /// </summary>
        public override bool QueryChamberBakingTemperature(out int nValue)
        {
            nValue = 0;
            if (this.HelperQueryInteger("ZPTB?1", out nValue))
            {
                this._ChamberBakingTemperature = nValue;
                return true;
            }
            else
            {
                return false;
            }
            
        }

        /// <summary>
        /// Heating set points use ZPTH with zone 0 for elbow, 1 for chamber, 2 for sample and 3 for
        /// capillary, so SetSampleHeatingTemperature(80) sends ZPTH2,80. None can be read back:
        /// each matching query returns 0 with false.
        /// </summary>
        public override bool SetElbowHeatingTemperature(int nValue)
        {
            string cmdString = "ZPTH0," + nValue.ToString();
            return this.HelperSetState(cmdString);
        }

        public override bool QueryElbowHeatingTemperature(out int nValue)
        {
            nValue = 0;
            return false;
        }

        public override bool SetChamberHeatingTemperature(int nValue)
        {
            string cmdString = "ZPTH1," + nValue.ToString();
            return this.HelperSetState(cmdString);
        }

        public override bool QueryChamberHeatingTemperature(out int nValue)
        {
            nValue = 0;
            return false;
        }

        public override bool SetSampleHeatingTemperature(int nValue)
        {
            string cmdString = "ZPTH2," + nValue.ToString();
            return this.HelperSetState(cmdString);
        }

        public override bool QuerySampleHeatingTemperature(out int nValue)
        {
            nValue = 0;
            return false;
        }

        public override bool SetCapillaryHeatingTemperature(int nValue)
        {
            string cmdString = "ZPTH3," + nValue.ToString();
            return this.HelperSetState(cmdString);
        }

        public override bool QueryCapillaryHeatingTemperature(out int nValue)
        {
            nValue = 0;
            return false;
        }
        #endregion

        #region Power Source
        /// <summary>
        /// Bypass and roughing pump control voltages: queries return 0 with false, and sets return
        /// false without sending anything.
        /// </summary>
        public override bool QueryBPConrolVoltage(out double fValue)
        {
            fValue = 0;
            return false;
        }

        public override bool SetBPControlVoltage(double fValue)
        {
            return false;
        }

        public override bool QueryRPConrolVoltage(out double fValue)
        {
            fValue = 0;
            return false;
        }

        public override bool SetRPControlVoltage(double Value)
        {
            return false;
        }
        #endregion

        #region Network
        /// <summary>
        /// Baud rate is neither read nor set; both methods return false.
        /// </summary>
        public override bool QueryRS232BaudRate(out int nValue)
        {
            nValue = 0;
            return false;
        }

        public override bool SetRS232BaudRate(int nValue)
        {
            return false;
        }
            
        /// <summary>
        /// Reads ZPIP?, trims the reply, and accepts it only if IPAddress.Parse can read it; only
        /// then are the out value and the cached IP set. An unparsable reply returns false with str
        /// still empty.
        /// </summary>
        public override bool QueryIP(out string str)
        {
            string strValue="";
            str = strValue;
            if (!this.HelperQueryString("ZPIP?", out strValue)) return false;
            try
            {
                IPAddress ip = IPAddress.Parse(strValue);
                str = strValue;
                this.IP = strValue;
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The address text follows ZPIP directly, with no separator.
        /// </summary>
        public override bool SetIP(string IP)
        {
            return this.HelperSetState("ZPIP"+IP);
        }

        /// <summary>
        /// Validates the ZPSM? reply the same way as QueryIP. SubnetMask changes only on a valid
        /// reply.
        /// </summary>
        public override bool QuerySubnetMask(out string str)
        {
            string strValue ="";
            str = strValue;
            if (!this.HelperQueryString("ZPSM?", out strValue)) return false;
            try
            {
                IPAddress ip = IPAddress.Parse(strValue);
                str = strValue;
                this.SubnetMask = strValue;
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        public override bool SetSubnetMask(string mask)
        {
            return this.HelperSetState("ZPSM" + mask);
        }

        /// <summary>
        /// The gateway reply must also parse as an IP address before Gateway is updated.
        /// </summary>
        public override bool QueryGateway(out string str)
        {
            string strValue="";
            str = strValue;
            if (!this.HelperQueryString("ZPGW?", out strValue)) return false;
            try
            {
                IPAddress ip = IPAddress.Parse(strValue);
                str = strValue;
                Gateway = strValue;
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        public override bool SetGateway(string Gateway)
        {
            return this.HelperSetState("ZPGW"+Gateway);
        }

        /// <summary>
        /// Accepts any trimmed reply as the login name, with no format check.
        /// </summary>
        public override bool QueryLoginName(out string str)
        {
            string strValue = "";
            str = strValue;
            if (!this.HelperQueryString("ZPNM?", out strValue)) return false;
            str = strValue;
            this.LoginName = strValue;
            return true;
        }

        /// <summary>
        /// Login name and password are sent after an '@' character, as in ZPNM@ followed by the
        /// name.
        /// </summary>
        public override bool SetLoginName(string str)
        {
            return this.HelperSetState("ZPNM@" + str);
        }

        /// <summary>
        /// Works like QueryLoginName, reading ZPPW? into the cached Password.
        /// </summary>
        public override bool QueryPassword(out string str)
        {
            string strValue = "";
            str = strValue;
            if (!this.HelperQueryString("ZPPW?", out strValue)) return false;
            str = strValue;
            this.Password = strValue;
            return true;
        }

        public override bool SetPassword(string str)
        {
            return this.HelperSetState("ZPPW@" + str);
        }

        /// <summary>
        /// ZPPU? returns an index into PressureUnitTable. An index outside the table returns false
        /// with str empty, and PressureUnits changes only for a valid index.
        /// </summary>
        public override bool QueryPressureUnits(out string str)
        {
            str = "";
            int nValue = 0;
            if (!this.HelperQueryInteger("ZPPU?", out nValue))
            {
                return false;
            }
            if (nValue < 0 || nValue >= PressureUnitTable.Length) return false;
            str = PressureUnitTable[nValue];
            this.PressureUnits = str;
            return true;
        }

        /// <summary>
        /// Finds str in PressureUnitTable by exact, case-sensitive match. A string not in the table
        /// falls back to index 0 and sends ZPPU0.
        /// </summary>
        public override bool SetPressureUnits(string str)
        {
            int nIndex = 0;
            for (int i = 0; i < PressureUnitTable.Length; i++)
            {
                if (str == PressureUnitTable[i])
                {
                    nIndex = i;
                    break;
                }
            }
            return this.HelperSetState("ZPPU" + nIndex);
        }

        /// <summary>
        /// Stores the trimmed ZQSN? reply as the serial number. This text is separate from the
        /// serial number Probe decodes from the info block.
        /// </summary>
        public override bool QuerySerialNumber(out string str)
        {
            string strValue;
            str = "";
            if (!this.HelperQueryString("ZQSN?", out strValue)) return false;
            str = strValue;
            this.SerialNumber = strValue;
            return true;
        }
        #endregion

        #region Error
        /// <summary>
        /// Classifies the ZERR? code: 0 clears both flags, any other code sets Error, and codes 30
        /// to 60 override that to a warning. So 12 gives Error, 45 gives Warning and 0 gives
        /// neither. If the read fails, Error and Warning keep their previous values.
        /// </summary>
        public override bool QueryError(out int nVal)//the method returns 0 if no error, and not 0  for some error
        {
            nVal = 0;
            if (!this.HelperQueryInteger("ZERR?", out nVal))
            {
                this.ErrorMessage = "Failed to read error message";
                return false;
            }
            if (nVal == 0)
            {
                this.Error = false;
                this.Warning = false;
            }
            else
            {
                this.Error= true;
                this.Warning = false;
            }
            if (nVal >= 30 && nVal <= 60) 
            {
                this.Error = false;
                this.Warning = true; 
            }
            return true;
        }

        /// <summary>
        /// Clears both messages, reads the text for nErr with ZEDS?, and files it as an error or a
        /// warning according to the flags QueryError just set, so QueryError must run first. With
        /// neither flag set, the text is returned in str but both messages stay empty.
        /// </summary>
        public override bool QueryErrorMessage(int nErr, out string str)
        {
            str = "";
            this.ErrorMessage = str;
            this.WarningMessage = str;
            if (!this.HelperQueryString("ZEDS?"+nErr.ToString(), out str))
            {
                this.ErrorMessage = "Failed to read error message";
                return false;
            }
            if (Error)
            { 
                ErrorMessage = str;
                WarningMessage = "";
            }
            if (Warning)
            {
                this.ErrorMessage = "";
                this.WarningMessage = str;
            }
            return true;
        }

        /// <summary>
        /// Makes up to three attempts, each waiting one second and then reading the error code. A
        /// successful QueryError ends recovery at once with the QueryErrorMessage result. Otherwise
        /// it waits ten more seconds and reconnects, stopping at the first successful Connect. The
        /// worst case blocks the caller for about 33 seconds.
        /// </summary>
        public override bool RecoverFromError()
        {
            int count = 3;   // number of retry to enterr to touch-down
            int errorCode;
            string errorMessage;
            bool bOK = false;

            for (int i = 0; i < count; i++)
            {             
                System.Threading.Thread.Sleep(1000); //wait for 1 second
                
                //check error status. this can "clear" the transition to touch-down.
                if (this.QueryError(out errorCode))
                {
                    return this.QueryErrorMessage(errorCode, out errorMessage);
                }

                // disconnect and reconnect, if above commands do not help
                System.Threading.Thread.Sleep(10000);
                // Disconnect runs before Connect so the connector opens a new session. A
                // successful Connect also sends ZECL to clear the unit's error buffer.
                this.Disconnect();                
                bOK = this.Connect();
                if (bOK)
                {
                    if (this._errorLogger != null && _errorLogger.bLogging) _errorLogger.WriteAndFlush("Reconnected successfully");
                    break;
                }
            }

            if (!bOK)
            {
                // Written only when every reconnect attempt failed; the method then returns false.
                if (this._errorLogger != null &&_errorLogger.bLogging) _errorLogger.WriteAndFlush("Cannot recover from errors, disconnecting ...");
            }
            return bOK;
        }

        /// <summary>
        /// Sends ZECL. Because it goes through HelperSetState, a successful send also clears the
        /// Warning flag.
        /// </summary>
        public override bool ClearErrorBuffer()
        {
            return this.HelperSetState("ZECL");
        }

        #endregion

        #region Calibration
        /// <summary>
        /// PG gain returns false, but the other calibration methods below throw an Exception, so
        /// callers reaching them must catch it.
        /// </summary>
        public override bool QueryPGGain(out double fValue)
        {
            fValue = 0;
            return false;
        }

        public override bool SetPGGain(double fValue)
        {
            return false;
        }

        public override bool QueryPGOffset(out double fValue)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool SetPGOffset(double fValue)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool QueryCMGain(out double fValue)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool SetCMGain(double fValue)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool QueryCMOffset(out double fValue)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool SetCMOffset(double fValue)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Sends a query and returns its integer reply in nState, which stays -1 when there is no
        /// connector, no connection or a failed query. With checksums on, the prefix checked is the
        /// command without its last character, so ZCRP? is checked against ZCRP.
        /// </summary>
        private bool HelperQueryState(string command, out int nState)
        {
            nState = -1; //-1 means not  installed 
            if (m_connector == null) return false;
            if (!m_connector.bConnected) return false;

            string str;
            bool bOk = m_connector.Query(command, out str);

            if (bOk)
            {
                try
                {
                    if (bCheckSum)
                    {
                        // A failed checksum returns false, with nState already set to 0 by
                        // ValidateCheckSumInteger.
                        if (!this.ValidateCheckSumInteger(command.Substring(0, command.Length - 1), str, out nState))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // A non-numeric reply throws here and the catch reports failure. nState
                        // still holds the -1 set above.
                        nState = Int32.Parse(str);
                    }
                }
                catch (System.Exception)
                {
                    bOk = false;
                }
            }
            return bOk;
        }

        /// <summary>
        /// Sends a command through SendCommand. Every successful send clears the Warning flag,
        /// including the set commands for components, recipes and network settings.
        /// </summary>
        private bool HelperSetState(string command)
        {
            bool bSuccess;
            if (m_connector == null) return false;
            bSuccess = m_connector.SendCommand(command);
            if (bSuccess)
            {
                this.Warning = false;
            }
            return bSuccess;
        }
        
        /// <summary>
        /// Checks a reply laid out as the command, one character, the value, one more character and
        /// a three-digit checksum. The checksum is the sum of the character codes of everything
        /// before it, modulo 256, compared with those last three digits.
        /// </summary>
        private bool ValidateCheckSumInteger(string command, string response, out int nValue)
        {
            int cmdLength = command.Length;
            if (response.Length < cmdLength) //invalid response string
            {
                nValue = 0;
                return false;
            }
           
            // The reply must start with exactly the command text; otherwise it is rejected with 0.
            if (command.CompareTo(response.Substring(0, cmdLength)) != 0)
            {
                nValue = 0;
                return false;
            }
            int responseLength = response.Length;
            string checksum = response.Substring(responseLength-3, 3);
            try
            {
                int checksumValue = int.Parse(checksum);
                int checksumActual = 0;
                string msgString = response.Substring(0, responseLength - 3);
                for (int k = 0; k < msgString.Length; k++)
                {
                    checksumActual += msgString[k];
                }
                // Character codes that sum to 600 give 600 % 256 = 88, so the reply must end in
                // 088, which int.Parse reads as 88.
                checksumActual = checksumActual % 256;
                if (checksumActual != checksumValue)
                {
                    nValue = 0;
                    return false;
                }
                else
                {
                    // The value starts one character after the command and stops one character
                    // before the checksum. For ZCRP and a 13-character reply, 13 - 5 - 4 = 4
                    // characters are read from index 5.
                    int remainder = responseLength - 5 - cmdLength;
                    nValue = int.Parse(response.Substring(cmdLength + 1, remainder));
                }
            }
            catch (System.Exception) // error in checksum conversion
            {
                nValue = 0;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the same layout and checksum rule as ValidateCheckSumInteger, but parses the value
        /// as a double; the pressure, turbo pump and temperature queries use it.
        /// </summary>
        private bool ValidateCheckSumDouble(string command, string response, out double dValue)
        {
            int cmdLength = command.Length;
            if (command.CompareTo(response.Substring(0, cmdLength)) != 0)
            {
                dValue = 0;
                
                return false;
            }
            int responseLength = response.Length;
            string checksum = response.Substring(responseLength - 3, 3);
            try
            {
                int checksumValue = int.Parse(checksum);
                int checksumActual = 0;
                string msgString = response.Substring(0, responseLength - 3);
                for (int k = 0; k < msgString.Length; k++)
                {
                    checksumActual += msgString[k];
                }
                checksumActual = checksumActual % 256;
                if (checksumActual != checksumValue)
                {
                    dValue = 0;                   
                    return false;
                }
                else
                {
                    int remainder = responseLength - 5 - cmdLength;
                    dValue = Double.Parse(response.Substring(cmdLength + 1, remainder));
                }
            }
            catch (System.Exception) // error in checksum conversion
            {
                dValue = 0;
               
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parses the whole reply as an integer with no checksum handling. Any failure returns
        /// false with nValue 0.
        /// </summary>
        private bool HelperQueryInteger(string command, out int nValue)
        {
            if (m_connector == null ||!m_connector.bConnected)
            {
                nValue = 0;
                return false;
            }
            string response;
            bool bOk = m_connector.Query(command, out response);
            if (!bOk)
            {
                nValue = 0;
                return false;
            }
            try
            {
                nValue = Int32.Parse(response);
                return true;
            }
            catch (System.Exception)
            {
                nValue = 0;
                return false;
            }
        }

        /// <summary>
        /// Returns the reply with surrounding whitespace trimmed; strValue is empty on any failure.
        /// </summary>
        private bool HelperQueryString(string command, out string strValue)
        {
            strValue = "";
            if (m_connector == null || !m_connector.bConnected)
            {
                return false;
            }
            string response;
            bool bOk = m_connector.Query(command, out response);
            if (!bOk)
            {
                return false;
            }
            strValue = response.Trim();
            return true;
        }
        #endregion

        #region Update
        /// <summary>
        /// The &amp;= operator evaluates both sides, so every query in each QueryAll* method runs
        /// even after an earlier one fails, refreshing as many cached values as possible. The
        /// result is true only if all of them succeed.
        /// </summary>
        public override bool QueryAllPressure()
        {
            double value;
            bool bOk = this.QueryBypassLinePressure(out value);
            bOk &= this.QueryBackingLinePressure(out value);
            bOk &= this.QueryChamberPressure(out value);
            return bOk;
        }

        /// <summary>
        /// The bypass pump query always succeeds. The filament and mode reads at the end return
        /// false on unexpected codes or replies.
        /// </summary>
        public override bool QueryAllStates()
        {         
            ComponentState val;
            CurrentModeType modeType;
            bool bOk = this.QueryBypassPumpState(out val);
            bOk &= this.QueryRoughingPumpState(out val);
            bOk &= this.QueryTPState(out val);
            bOk &= this.QueryBVState(out val);
            bOk &= this.QuerySVState(out val);
            bOk &= this.QueryRGAState(out val);
            bOk &= this.QueryIGState(out val);
            bOk &= this.QueryIGFilamentState(out val);
            bOk &= this.QueryCurrentState(out modeType);
            return bOk;
        }

        /// <summary>
        /// QueryMultipleInlet and QueryHeaterState never contact the unit and always succeed, so
        /// only the three HelperQueryState-based options can make this false.
        /// </summary>
        public override bool QueryAllOptions()
        {
            int value;
            ComponentState val;
            bool bOk = this.QueryMultipleInlet(out value);
            bOk &= this.QueryHeaterState(out val);
            bOk &= this.QueryTurboPumpValveVent(out val);
            bOk &= this.QueryAutoSampleValve(out val);
            bOk &= this.QueryAutoVent(out val);
            return bOk;
        }

        /// <summary>
        /// Four of these five temperatures are fixed at 0 with success, so the result equals that
        /// of the turbo pump temperature read.
        /// </summary>
        public override bool QueryAllTemperatures()
        {
            bool bOk;
            double value;
            bOk = this.QueryTPTemperature(out value);
            bOk &= this.QueryCapillaryTemperature(out value);
            bOk &= this.QueryChamberTemperature(out value);
            bOk &= this.QuerySampleLineTemperature(out value);
            bOk &= this.QueryElbowTemperature(out value);
            return bOk;
        }

        /// <summary>
        /// Refreshes TPCurrent and TPRPM. TPRPM holds the scaled value from QueryTPRPM, not the raw
        /// out value.
        /// </summary>
        public override bool QueryAllPumps()
        {
            bool bOk;
            double value;
            bOk = this.QueryTPCurrent(out value);
            bOk &= this.QueryTPRPM(out value);
            return bOk;
        }

        /// <summary>
        /// Both voltage queries return false, so this always returns false.
        /// </summary>
        public override bool QueryAllVoltages()
        {
            double value;
            bool bOk = this.QueryBPConrolVoltage(out value);
            bOk &= this.QueryRPConrolVoltage(out value);
            return bOk;
        }

        #endregion
    }
}
