/*
 * Drives a UGA HT instrument through a connector object by sending short text commands and parsing
 * the text replies. Probe identifies the device: over Ethernet it first reads a binary info block,
 * then it confirms with a ZQID? query. InitConnection sets up error logging, and Connect and
 * Disconnect bracket a session. Mode methods record CurrentMode under myLock and send a mode
 * command. Query methods send a "?" command, parse the reply (as a checksum frame when bCheckSum
 * is set) and cache the result. Set methods build a command string and send it through
 * HelperSetState. Some results depend on earlier calls: QueryMultiLineSV reads the inlet state
 * cached by QueryMultipleInlet, QueryErrorMessage reads the flags set by QueryError, and
 * SetIGFilamentState reads the cached _IGState.
 */
using System;
using UGAUtilLib;

namespace InstrumentLib
{
    /// <summary>
    /// UGA HT implementation of the CBaseUGAInstrument overrides. Members that have no device
    /// command here return false, except the PG offset and CM gain/offset members, which throw.
    /// </summary>
    public class CUGAHTInstrument : CBaseUGAInstrument
    {
        /// <summary>
        /// These cached states are filled by the matching Query methods. They keep their last value
        /// until the next query, so reading the properties does not fetch fresh device data.
        /// </summary>
        protected ComponentState _MultiLineSVState;
        /// <summary>
        /// Raw integer last read by QueryEXTCM. This includes the -1 that HelperQueryState leaves
        /// when the connector is missing or disconnected.
        /// </summary>
        protected int _extCMValue;
        protected ComponentState _ExtCMState;
        /// <summary>
        /// Filled by QueryMSVOpenSafety from the ZCMC? reply.
        /// </summary>
        protected ComponentState _MSVOpenSafetyState;
        /// <summary>
        /// Scaled pressure from QueryEXTCMPressure; it is set to 0 when that query or its parsing
        /// fails.
        /// </summary>
        protected double _ExtCMPressure;
        /// <summary>
        /// These properties are plain pass-throughs to the cache. Setting one sends nothing to the
        /// device.
        /// </summary>
        public ComponentState MultiLineSVState
        {
            get { return _MultiLineSVState; }
            set { _MultiLineSVState = value; }
        }

        public int ExtCMValue
        {
            get { return _extCMValue; }
            set { _extCMValue = value; }
        }

        public ComponentState ExtCMState
        {
            get { return _ExtCMState; }
            set { _ExtCMState = value; }
        }

        public ComponentState MSVOpenSafetyState
        {
            get { return _MSVOpenSafetyState; }
            set { _MSVOpenSafetyState = value; }
        }
        public double ExtCMPressure
        {
            get { return _ExtCMPressure; }
            set { _ExtCMPressure = value; }
        }


        /// <summary>
        /// Only sets local fields and touches no connector, so nothing is sent until Connect or
        /// Probe runs.
        /// </summary>
        public CUGAHTInstrument()
            : base()
        {
            name = "UGA HT";
            eInstrumentType = InstrumentType.UGA_HT;
            // initial state
            CurrentMode = CurrentModeType.SLEEP;

            status = "UGA HT Instrument is ON";
            WarningMessage = "";
            ErrorMessage = "";
        }
        /// <summary>
        /// Builds the header text that InitConnection writes to the error log. It reads only cached
        /// fields and returns true unconditionally.
        /// </summary>
        public override bool QueryInstrumentInfo(out string strInfo)
        {
            strInfo = "InstrumentID:" + _id + "\r\n";
            strInfo += "Connected at:" + ConnectionTime + "\r\n";
            return true;
        }
        /// <summary>
        /// Returns true only if the device answers ZQID? with text containing "UGA". The Ethernet
        /// block below only sets ID, name, status and the connector's occupied flag, and its retval
        /// is overwritten later. Even a failed info block still goes on to Connect, and every path
        /// that reaches Connect ends with Disconnect.
        /// </summary>
        public override bool Probe()
        {
            // if connector is not initialized, then return false
            if (m_connector == null)
                return false;

            // A DUMMY connector is not probed and yields false at once.
            if (m_connector.GetConnectorType() == ConnectorType.DUMMY)
                return false;

            bool retval = false;
            int reading = 0;

            string id = "";

            // Only Ethernet connectors get the info-block step; other connector types go straight
            // to Connect.
            if (m_connector.GetConnectorType() == ConnectorType.ETHERNET)
            {
                //here begin to communication,reset occupy flag to false
                m_connector.bOccupied = false;
                string strInfo = "";
                int nTimeout = 500;
                // The block is requested once, with a 500 ms timeout. The loop below re-examines
                // this same strInfo and does not request it again.
                bool bReadSocketRes = m_connector.RequestInfo(ref strInfo, nTimeout);
                bool bInfoGood = false;
                reading = 0;
                // Runs at most two passes. A good block sets bInfoGood and ends the loop; a bad or
                // missing block runs both passes with the same result.
                while ((!bInfoGood) && reading < 2)
                {
                    reading += 1;
                    if (bReadSocketRes)
                    {
                        // Fields are read up to index 19 (the version sits at 14..19), so at least
                        // 20 characters are required. A block that does not start with "UGA" is
                        // rejected.
                        if (strInfo.Length < 20 || strInfo.Substring(0, 3) != "UGA")
                        {
                            // For an unrecognised block the identity fields become placeholders,
                            // but Probe still continues to Connect.
                            ID = "Unknown ID";
                            name = "Unknown";
                            retval = false;
                        }
                        else
                        {
                            // Characters 0..5 hold the name, and zero characters are dropped. For
                            // example, "UGA" followed by three zero characters yields "UGA".
                            string sInstName = strInfo.Substring(0, 6);
                            for (int i = 0; i < sInstName.Length; i++)
                            {
                                if (sInstName[i] != 0)
                                {
                                    id += sInstName[i];
                                }
                            }
                            bInfoGood = true;
                            // Characters 6..9 are taken as four bytes of a big-endian integer,
                            // with each character converted to one byte.
                            char[] ModelSn = strInfo.ToCharArray();
                            byte[] ModelBuf = new byte[4];
                            ModelBuf[0] = Convert.ToByte(ModelSn[6]);
                            ModelBuf[1] = Convert.ToByte(ModelSn[7]);
                            ModelBuf[2] = Convert.ToByte(ModelSn[8]);
                            ModelBuf[3] = Convert.ToByte(ModelSn[9]);
                            // BitConverter reads bytes in machine order, so on little-endian hosts
                            // the bytes are reversed first. For example, bytes 00 00 01 02 become
                            // 258.
                            if (BitConverter.IsLittleEndian)
                            {
                                Array.Reverse(ModelBuf);
                            }
                            int ModelSerialNumber = BitConverter.ToInt32(ModelBuf, 0);
                            string ModelSerialNumberStr = ModelSerialNumber.ToString();
                            // Characters 10..13 are four host octets, each read as its character
                            // code.
                            Int16 nHost1 = Convert.ToInt16(strInfo[10]);
                            Int16 nHost2 = Convert.ToInt16(strInfo[11]);
                            Int16 nHost3 = Convert.ToInt16(strInfo[12]);
                            Int16 nHost4 = Convert.ToInt16(strInfo[13]);
                            string strVersion = strInfo.Substring(14, 6);
                            if (nHost1 == 0 && nHost2 == 0 && nHost3 == 0 && nHost4 == 0)//if IP address setting is all zero,instr is avaliable
                            {
                                retval = true;
                                ID = id + ",S/N:" + ModelSerialNumberStr + ",V." + strVersion;
                                name = id;
                            }
                            else
                            {
                                // Non-zero octets are joined with dots into the status text and
                                // the connector is marked occupied. Both branches still report
                                // success and fall through to Connect.
                                ID = id + ",S/N:" + ModelSerialNumberStr + ",V." + strVersion;
                                status = "Occupied by:" + nHost1.ToString() + "." + nHost2.ToString() + "." + nHost3.ToString() + "." + nHost4.ToString();
                                m_connector.strStatus = status;
                                name = id;
                                retval = true;
                                m_connector.bOccupied = true;
                            }
                        }
                    }
                    else
                    {
                        // No reply arrived within the timeout. The connector's strStatus is set to
                        // the same text as this instance's status.
                        status = "Unreachable destination";
                        m_connector.strStatus = status;
                        ID = "Unknown ID";
                        name = "Unknown";
                        retval = false;
                    }
                }
            }
            // When Connect fails, the connector's occupied flag is set regardless of what the
            // Ethernet step found.
            if (!Connect())
            {
                Disconnect();
                m_connector.bOccupied = true;
                return false;
            }
            bool bValid = false;
            bool bTimeout = false;
            reading = 0;
            // Makes up to two ZQID? attempts. An empty reply sets bTimeout and ends the loop at
            // once. A reply without "UGA" counts as invalid even when Query itself succeeded.
            do
            {
                bValid = QueryID(out id);
                if (id.Length == 0)
                {
                    bTimeout = true;
                }
                if (!id.Contains("UGA"))
                {
                    bValid = false;
                }
                reading++;
            } while (!bTimeout && (!bValid && reading < 2));
            if (!bValid)
            {
                Disconnect();
                status = "Unknown";
                return false;
            }
            // On success, name is reset to "UGA" and ID becomes the raw ZQID? reply. This
            // overwrites the ID with serial number and version built from the info block.
            name = "UGA";
            this.ID = id;
            retval = true;
            // The probe leaves the connection closed even on success.
            Disconnect();
            return retval;
        }

        /// <summary>
        /// Sets the connector's back-reference to this instrument before connecting. On success it
        /// restarts the mode timer and sends ZECL through ClearErrorBuffer, whose result is not
        /// checked.
        /// </summary>
        public override bool Connect()
        {
            if (m_connector == null)
                return false;

            m_connector.instrument = this;
            bool ret = m_connector.Connect();

            if (ret)
            {
                BeginModeTime = DateTime.Now;
                ClearErrorBuffer();
            }
            return ret;
        }

        public override bool Disconnect()
        {
            if (m_connector == null)
                return false;

            // Returns false only for a missing connector; otherwise it passes on the connector's
            // own result.
            bool retval = m_connector.Disconnect();

            return retval;
        }

        /// <summary>
        /// Reports the connector's bConnected flag under myLock. No command is sent to the device.
        /// </summary>
        public override bool CheckOnLine()
        {
            lock (myLock)
            {
                if (m_connector == null)
                    return false;
                return m_connector.bConnected;
            }
        }

        /// <summary>
        /// Sends ZQID? under myLock. Callers must have set m_connector first, because it is not
        /// checked for null here.
        /// </summary>
        public override bool QueryID(out string str)
        {
            lock (myLock)
            {
                return m_connector.Query("ZQID?", out str);
            }
        }

        /// <summary>
        /// Must run after m_connector is set, because the error logger is handed to the connector
        /// at the end. The header comes from QueryInstrumentInfo before ConnectionTime is updated,
        /// so it shows the time stored by the previous connection.
        /// </summary>
        public override void InitConnection()
        {
            base.InitConnection();
            string strProbeInfo;
            QueryInstrumentInfo(out strProbeInfo);

            // Builds a timestamp for the file name from the current culture's date format. Slashes
            // and spaces become underscores, and colons become hyphens.
            string fn = System.DateTime.Now.ToString();
            fn = fn.Replace("/", "_");
            fn = fn.Trim();
            fn = fn.Replace(" ", "_");
            fn = fn.Replace(":", "-");
            // logDir is concatenated directly with "errors\\err_", so it must end with a path
            // separator.
            string s = CGlobalSettings.Instance.logDir + "errors\\err_" + fn + ".txt";
            this.SetErrorLogFileName(s);
            // The logging on/off setting is copied from global settings into both this instance
            // and its logger before the header is written.
            this.bErrorLogging = CGlobalSettings.Instance.bErrorLogging;
            _errorLogger.bLogging = bErrorLogging;
            _errorLogger.WriteHeaderToBuffer(strProbeInfo);
            this._errorLogger.FileName = s;
            m_connector.errorLogger = _errorLogger;
            ConnectionTime = DateTime.Now;
            BeginModeTime = ConnectionTime;
        }

        public override void CleanConnection()
        {
            // Flush is called before Close so that buffered entries are written first.
            _errorLogger.FlushBuffer();
            _errorLogger.Close();
        }

        /********************
         * Changing Modes
         *********************/
        public override bool Start()
        {
            // CurrentMode changes under myLock before the command is sent, so it shows the
            // requested mode even if SendCommand fails. BeginModeTime restarts outside the lock.
            lock (myLock)
            {
                CurrentMode = CurrentModeType.START;
            }
            BeginModeTime = DateTime.Now;
            return m_connector.SendCommand("ZMST");
        }

        public override bool Wake()
        {
            // Waking uses the same START mode and ZMST command as Start.
            return Start();
        }

        public override bool BakeOn()
        {
            lock (myLock)
            {
                // Sets GOBAKE locally whether or not the ZMBK1 send succeeds.
                CurrentMode = CurrentModeType.GOBAKE;
            }
            BeginModeTime = DateTime.Now;
            // sends BAKEON command

            return m_connector.SendCommand("ZMBK1");
        }

        public override bool BakeOff()
        {
            lock (myLock)
            {
                // Turning baking off sets READY, not whichever mode was active before BakeOn.
                CurrentMode = CurrentModeType.READY;
            }
            BeginModeTime = DateTime.Now;
            // sends BAKEOFF command

            return m_connector.SendCommand("ZMBK0");
        }

        public override bool Stop()
        {
            lock (myLock)
            {
                // Sends ZMSP after recording STOP; the mode timer restarts in either case.
                CurrentMode = CurrentModeType.STOP;
            }
            BeginModeTime = DateTime.Now;
            return m_connector.SendCommand("ZMSP");
        }

        public override bool Sleep()
        {
            lock (myLock)
            {
                // Sets the same SLEEP mode the constructor starts in, then sends ZMSL.
                CurrentMode = CurrentModeType.SLEEP;
            }

            BeginModeTime = DateTime.Now;
            return m_connector.SendCommand("ZMSL");
        }

        public override bool SetCapLenMode()
        {
            // Not supported on this model: returns false without sending anything. The same holds
            // for SetBakeMode.
            return false;
        }

        public override bool SetBakeMode()
        {
            return false;
        }

        /// <summary>
        /// On any failure, eType receives the cached CurrentMode together with false, so callers
        /// always get a value. On success the reply integer is cast directly to CurrentModeType, so
        /// the device's numbering must match the enum's. For example, a reply of "2" becomes
        /// (CurrentModeType)2 and replaces whatever the last mode command set.
        /// </summary>
        public override bool QueryCurrentState(out CurrentModeType eType)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                eType = CurrentMode;
                return false;
            }

            string t;
            bool bRes = m_connector.Query("ZMOD?", out t);
            if (!bRes)
            {
                eType = CurrentMode;
                return false;
            }

            int e;
            // ZMOD? is parsed as plain text even when bCheckSum is set; no checksum frame is
            // unwrapped here.
            if (int.TryParse(t, out e) == false)
            {
                eType = CurrentMode;
                return false;
            }

            CurrentMode = (CurrentModeType)e;
            eType = CurrentMode;
            return true;
        }


        /********************
         * Queries
         *********************/
        public override bool QueryCurrentFirmwareVersion(out string str)
        {
            // Firmware version, heater option and pump-up queries are unsupported. They return
            // false with a placeholder value and send nothing.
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

        /// <summary>
        /// Sends ZQAD?2 and scales the reply by 1e-6; for example, "2500000" becomes 2.5.
        /// BypassLinePressure is left untouched when the connector is unavailable, but it is set to
        /// 0 when the query or parsing fails.
        /// </summary>
        public override bool QueryBypassLinePressure(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0.0;
                return false;
            }

            string v;
            if (!m_connector.Query("ZQAD?2", out v))
            {
                fValue = 0.0;
                BypassLinePressure = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum)
                {
                    // The frame prefix passed here is "ZQAD" without the channel digit, so the
                    // framed reply must begin with exactly that text.
                    bParsed = ValidateCheckSumDouble("ZQAD", v, out fValue);
                }
                else
                {
                    fValue = double.Parse(v);
                    bParsed = true;
                }

                // Scaling also runs after a failed checksum, but that path already set fValue to
                // 0, so the result stays 0.
                fValue *= 1.0e-6;
            }
            catch (Exception ex)
            {
                fValue = 0.0;
                bParsed = false;
            }

            BypassLinePressure = fValue;
            return bParsed;
        }

        /// <summary>
        /// Same pattern as QueryBypassLinePressure, on channel 0. Here fValue is zeroed up front,
        /// so every early return already has it set.
        /// </summary>
        public override bool QueryBackingLinePressure(out double fValue)
        {
            fValue = 0.0;
            if (m_connector == null || m_connector.bConnected == false)
            {
                return false;
            }

            string v;
            if (!m_connector.Query("ZQAD?0", out v))
            {
                fValue = 0.0;
                BackingLinePressure = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum)
                {
                    bParsed = ValidateCheckSumDouble("ZQAD", v, out fValue);
                }
                else
                {
                    fValue = double.Parse(v);
                    bParsed = true;
                }
                fValue *= 1.0e-6;
            }
            catch (Exception ex)
            {
                fValue = 0.0;
                bParsed = false;
            }

            BackingLinePressure = fValue;
            return bParsed;
        }

        /// <summary>
        /// Same pattern on channel 3, cached in ChamberPressure.
        /// </summary>
        public override bool QueryChamberPressure(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0.0;
                return false;
            }

            string v;
            if (!m_connector.Query("ZQAD?3", out v))
            {
                fValue = 0.0;
                ChamberPressure = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum)
                {
                    bParsed = ValidateCheckSumDouble("ZQAD", v, out fValue);
                }
                else
                {
                    fValue = double.Parse(v);
                    bParsed = true;
                }

                fValue *= 1.0e-6;
            }
            catch (Exception ex)
            {
                fValue = 0.0;
                bParsed = false;
            }
            ChamberPressure = fValue;
            return bParsed;
        }

        /// <summary>
        /// fValue returns the raw reading, while the cached TPRPM is that reading times 3/50. For
        /// example, raw 1000 gives fValue 1000 and TPRPM 60.
        /// </summary>
        public override bool QueryTPRPM(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0.0;
                return false;
            }

            string v;
            if (!m_connector.Query("ZQHZ?", out v))
            {
                fValue = 0.0;
                TPRPM = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum)
                {
                    bParsed = ValidateCheckSumDouble("ZQHZ", v, out fValue);
                }
                else
                {
                    fValue = double.Parse(v);
                    bParsed = true;
                }

            }
            catch (Exception ex)
            {
                fValue = 0.0;
                bParsed = false;
            }

            // Scaling happens after the try, so on failure both fValue and TPRPM are 0.
            TPRPM = fValue * 3.0 / 50.0;
            return bParsed;
        }

        /// <summary>
        /// Unscaled: fValue and TPCurrent both hold the parsed ZQCU? reply unchanged.
        /// </summary>
        public override bool QueryTPCurrent(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0.0;
                return false;
            }

            string v;
            if (!m_connector.Query("ZQCU?", out v))
            {
                fValue = 0.0;
                TPCurrent = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum)
                {
                    bParsed = ValidateCheckSumDouble("ZQCU", v, out fValue);
                }
                else
                {
                    fValue = double.Parse(v);
                    bParsed = true;
                }

            }
            catch (Exception ex)
            {
                fValue = 0.0;
                bParsed = false;
            }
            TPCurrent = fValue;
            return bParsed;
        }

        /// <summary>
        /// This method and the four temperature queries after it share one shape. Each reads a
        /// plain or checksum-framed double, stores it unscaled in the named property, and uses 0 on
        /// failure. Only the command differs.
        /// </summary>
        public override bool QueryTPTemperature(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0.0;
                return false;
            }

            string v;
            if (!m_connector.Query("ZQTT?", out v))
            {
                fValue = 0.0;
                TPTemperature = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum)
                {
                    bParsed = ValidateCheckSumDouble("ZQTT", v, out fValue);
                }
                else
                {
                    fValue = double.Parse(v);
                    bParsed = true;
                }

            }
            catch (Exception ex)
            {
                fValue = 0.0;
                bParsed = false;
            }

            TPTemperature = fValue;
            return bParsed;
        }

        /// <summary>
        /// Capillary temperature uses ZQTD?; QueryHeaterState sends the same command but parses the
        /// reply as an integer.
        /// </summary>
        public override bool QueryCapillaryTemperature(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0.0;
                return false;
            }

            string v;
            if (!m_connector.Query("ZQTD?", out v))
            {
                fValue = 0.0;
                CapillaryTemperature = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum)
                {
                    bParsed = ValidateCheckSumDouble("ZQTD", v, out fValue);
                }
                else
                {
                    fValue = double.Parse(v);
                    bParsed = true;
                }

            }
            catch (Exception ex)
            {
                fValue = 0.0;
                bParsed = false;
            }
            CapillaryTemperature = fValue;
            return bParsed;
        }

        /// <summary>
        /// Chamber temperature uses ZQTB?.
        /// </summary>
        public override bool QueryChamberTemperature(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0.0;
                return false;
            }

            string v;
            if (!m_connector.Query("ZQTB?", out v))
            {
                fValue = 0.0;
                ChamberTemperature = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum)
                {
                    bParsed = ValidateCheckSumDouble("ZQTB", v, out fValue);
                }
                else
                {
                    fValue = double.Parse(v);
                    bParsed = true;
                }

            }
            catch (Exception ex)
            {
                fValue = 0.0;
                bParsed = false;
            }
            ChamberTemperature = fValue;
            return bParsed;
        }

        /// <summary>
        /// Sample line temperature uses ZQTC?, which QueryHeaterState also sends as an integer
        /// query.
        /// </summary>
        public override bool QuerySampleLineTemperature(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0.0;
                return false;
            }

            string v;
            if (!m_connector.Query("ZQTC?", out v))
            {
                fValue = 0.0;
                SampleLineTemperature = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum)
                {
                    bParsed = ValidateCheckSumDouble("ZQTC", v, out fValue);
                }
                else
                {
                    fValue = double.Parse(v);
                    bParsed = true;
                }
            }
            catch (Exception ex)
            {
                fValue = 0.0;
                bParsed = false;
            }
            SampleLineTemperature = fValue;
            return bParsed;
        }

        /// <summary>
        /// Elbow temperature uses ZQTA?.
        /// </summary>
        public override bool QueryElbowTemperature(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0.0;
                return false;
            }

            string v;
            if (!m_connector.Query("ZQTA?", out v))
            {
                fValue = 0.0;
                ElbowTemperature = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum)
                {
                    bParsed = ValidateCheckSumDouble("ZQTA", v, out fValue);
                }
                else
                {
                    fValue = double.Parse(v);
                    bParsed = true;
                }

            }
            catch (Exception ex)
            {
                fValue = 0.0;
                bParsed = false;
            }
            ElbowTemperature = fValue;
            return bParsed;
        }

        public override bool QueryDP1SetVoltage(out double fValue)
        {
            // DP set voltages are not available here; both queries return 0 and false.
            fValue = 0.0; return false;
        }

        public override bool QueryDP2SetVoltage(out double fValue)
        {
            fValue = 0.0; return false;
        }

        /// <summary>
        /// A reply of 0 maps to OFF, 1 to ON and anything else to NOT_INSTALLED. HelperQueryState
        /// leaves -1 when the connector is unavailable, so that case also reports NOT_INSTALLED,
        /// with false returned.
        /// </summary>
        public override bool QueryAutoSampleValve(out ComponentState state)
        {
            int nState;
            bool retval = HelperQueryState("ZPAS?", out nState);

            if (nState == 0)
            {
                _AutoSampleValveState = ComponentState.OFF;
            }
            else if (nState == 1)
            {
                _AutoSampleValveState = ComponentState.ON;
            }
            else
            {
                _AutoSampleValveState = ComponentState.NOT_INSTALLED;
            }

            state = _AutoSampleValveState;
            return retval;
        }

        /// <summary>
        /// Inverse of the query mapping: OFF sends ZPAS0, ON sends ZPAS1 and any other state sends
        /// ZPAS2. The cached state is not updated until the next query.
        /// </summary>
        public override bool SetAutoSampleValve(ComponentState state)
        {
            int nState = 0;

            if (state == ComponentState.OFF)
            {
                nState = 0;
            }
            else if (state == ComponentState.ON)
            {
                nState = 1;
            }
            else
            {
                nState = 2;
            }

            string v = "ZPAS" + nState.ToString();
            return HelperSetState(v);
        }

        /// <summary>
        /// Sends the integer as given, for example 3 becomes "ZPCR3"; no range check is made here.
        /// </summary>
        public override bool SetEXTCM(int nValue)
        {
            string v = "ZPCR" + nValue.ToString();
            return HelperSetState(v);
        }

        /// <summary>
        /// Any positive reply means ON, and zero or below means NOT_INSTALLED, so this query has no
        /// OFF result. The raw number is kept in ExtCMValue.
        /// </summary>
        public override bool QueryEXTCM(out ComponentState state)
        {

            int nState = 0;
            bool retval = HelperQueryState("ZPCR?", out nState);
            if (nState > 0)
            {
                _ExtCMState = ComponentState.ON;
            }
            else
            {
                _ExtCMState = ComponentState.NOT_INSTALLED;
            }
            ExtCMValue=nState;
            state = _ExtCMState;
            return retval;
        }

        /// <summary>
        /// Uses ZCMC? with the same 0/1/other mapping as the other option queries.
        /// </summary>
        public override bool QueryMSVOpenSafety(out ComponentState state)
        {
            int nState = 0;
            bool retval = HelperQueryState("ZCMC?", out nState);

            if (nState == 0)
            {
                _MSVOpenSafetyState = ComponentState.OFF;
            }
            else if (nState == 1)
            {
                _MSVOpenSafetyState = ComponentState.ON;
            }
            else
            {
                _MSVOpenSafetyState = ComponentState.NOT_INSTALLED;
            }

            state = _MSVOpenSafetyState;
            return retval;
        }

        /// <summary>
        /// Auto vent uses ZPAV? with the 0 OFF, 1 ON, otherwise NOT_INSTALLED mapping.
        /// </summary>
        public override bool QueryAutoVent(out ComponentState state)
        {
            int nState = 0;
            bool retval = HelperQueryState("ZPAV?", out nState);

            if (nState == 0)
            {
                _AutoVentState = ComponentState.OFF;
            }
            else if (nState == 1)
            {
                _AutoVentState = ComponentState.ON;
            }
            else
            {
                _AutoVentState = ComponentState.NOT_INSTALLED;
            }

            state = _AutoVentState;
            return retval;
        }

        /// <summary>
        /// Same encoding as SetAutoSampleValve: OFF 0, ON 1, any other state 2.
        /// </summary>
        public override bool SetAutoVent(ComponentState state)
        {
            int nState = 0;

            if (state == ComponentState.OFF)
            {
                nState = 0;
            }
            else if (state == ComponentState.ON)
            {
                nState = 1;
            }
            else
            {
                nState = 2;
            }

            string v = "ZPAV" + nState.ToString();
            return HelperSetState(v);
        }


        /// <summary>
        /// The connector call sits inside the try, so a missing connector surfaces as a caught
        /// exception and false. Replies below 1 mean NOT_INSTALLED and 17 means UNDEFINED. Other
        /// values map onto ComponentState as 17 + inlet - 1, so a reply of 1 gives
        /// (ComponentState)17 and a reply of 4 gives 20.
        /// </summary>
        public override bool QueryMultipleInlet(out int inlet)
        {
            string v;
            bool bParsed = false;
            int value = 0;
            try
            {
                // On a failed query, nInlet and inlet are reset to 0, but _MultipleInletState
                // keeps its previous value.
                if (!m_connector.Query("ZCMI?", out v))
                {
                    value = 0;
                    nInlet = value;
                    inlet = value;
                    return false;
                }
                if (bCheckSum)
                {
                    // A checksum failure returns value 0, and the mapping below still runs, so the
                    // state becomes NOT_INSTALLED. That in turn makes QueryMultiLineSV skip its
                    // query.
                    bParsed = ValidateCheckSumInteger("ZCMI", v, out value);
                }
                else
                {
                    value = Int32.Parse(v);
                    bParsed = true;
                }
                inlet = value;
                nInlet = value;
                if (nInlet < 1)
                {
                    _MultipleInletState = ComponentState.NOT_INSTALLED;
                }
                else if (nInlet == 17)
                {
                    _MultipleInletState = ComponentState.UNDEFINED;
                }
                else
                {
                    _MultipleInletState = (ComponentState)(17 + inlet - 1);
                }

            }
            catch (Exception ex)
            {
                // An exception leaves _MultipleInletState as it was.
                inlet = 0;
                nInlet = 0;
                bParsed = false;
            }

            return bParsed;
        }

        /// <summary>
        /// Takes a zero-based inlet and sends it one-based. For example, inlet 0 sends "ZCMI1" and
        /// caches (ComponentState)17, the same state QueryMultipleInlet derives from a reply of 1.
        /// The cache changes before the send, even if the send fails.
        /// </summary>
        public override bool SetMultipleInlet(int inlet)
        {
            string v = "ZCMI" + (inlet + 1).ToString();
            _MultipleInletState = (ComponentState)(17 + inlet);
            return HelperSetState(v);
        }

        /// <summary>
        /// Turbo pump valve vent uses ZCVV? with 0 OFF, 1 ON, otherwise NOT_INSTALLED.
        /// </summary>
        public override bool QueryTurboPumpValveVent(out ComponentState state)
        {
            int nState = 0;
            bool retval = HelperQueryState("ZCVV?", out nState);

            if (nState == 0)
            {
                _TurboPumpValveVentState = ComponentState.OFF;
            }
            else if (nState == 1)
            {
                _TurboPumpValveVentState = ComponentState.ON;
            }
            else
            {
                _TurboPumpValveVentState = ComponentState.NOT_INSTALLED;
            }

            state = _TurboPumpValveVentState;
            return retval;
        }

        /// <summary>
        /// Only OFF and ON are told apart. Every other state leaves nState at 0 and sends ZCVV0.
        /// </summary>
        public override bool SetTurboPumpValveVent(ComponentState state)
        {
            int nState = 0;

            if (state == ComponentState.OFF)
            {
                nState = 0;
            }
            else if (state == ComponentState.ON)
            {
                nState = 1;
            }

            string v = "ZCVV" + nState.ToString();
            return HelperSetState(v);
        }

        /// <summary>
        /// The bypass pump has no third state. Replies other than 1, including the -1 left by an
        /// unavailable connector, read as OFF.
        /// </summary>
        public override bool QueryBypassPumpState(out ComponentState state)
        {
            int nState = 0;
            bool retval = HelperQueryState("ZCBP?", out nState);
            if (nState == 0)
                _BypassPumpState = ComponentState.OFF;
            else if (nState == 1)
                _BypassPumpState = ComponentState.ON;
            else
                _BypassPumpState = ComponentState.OFF;
            state = _BypassPumpState;
            return retval;
        }

        /// <summary>
        /// Every state except OFF, including NOT_INSTALLED or TRANSITION, sends ZCBP1.
        /// </summary>
        public override bool SetBypassPumpState(ComponentState state)
        {
            int nState = 0;
            if (state == ComponentState.OFF)
                nState = 0;
            else
                nState = 1;
            string v = "ZCBP" + nState.ToString();
            return HelperSetState(v);
        }

        /// <summary>
        /// Four outcomes: 0 OFF, 1 ON, 2 IDLE, anything else TRANSITION. An unavailable connector
        /// (-1) therefore reports TRANSITION.
        /// </summary>
        public override bool QueryRoughingPumpState(out ComponentState state)
        {
            int nState = 0;
            bool retval = HelperQueryState("ZCRP?", out nState);
            if (nState == 0)
                _RoughingPumpState = ComponentState.OFF;
            else if (nState == 1)
                _RoughingPumpState = ComponentState.ON;
            else if (nState == 2)
                _RoughingPumpState = ComponentState.IDLE;
            else
                _RoughingPumpState = ComponentState.TRANSITION;

            state = _RoughingPumpState;
            return retval;
        }

        /// <summary>
        /// OFF, ON and any other state send 0, 1 and 2. Requesting IDLE therefore sends 2, which
        /// matches the query's IDLE code.
        /// </summary>
        public override bool SetRoughingPumpState(ComponentState state)
        {
            int nState = 0;

            if (state == ComponentState.OFF)
            {
                nState = 0;
            }
            else if (state == ComponentState.ON)
            {
                nState = 1;
            }
            else
            {
                nState = 2;
            }

            string v = "ZCRP" + nState.ToString();
            return HelperSetState(v);
        }

        /// <summary>
        /// Turbo pump state uses ZCTP? with the same four-way mapping as the roughing pump.
        /// </summary>
        public override bool QueryTPState(out ComponentState state)
        {
            int nState = 0;
            bool retval = HelperQueryState("ZCTP?", out nState);
            if (nState == 0)
                _TurboPumpState = ComponentState.OFF;
            else if (nState == 1)
                _TurboPumpState = ComponentState.ON;
            else if (nState == 2)
                _TurboPumpState = ComponentState.IDLE;
            else
                _TurboPumpState = ComponentState.TRANSITION;

            state = _TurboPumpState;
            return retval;
        }

        /// <summary>
        /// Same 0/1/2 encoding as SetRoughingPumpState, sent as ZCTP.
        /// </summary>
        public override bool SetTPState(ComponentState state)
        {
            int nState = 0;

            if (state == ComponentState.OFF)
            {
                nState = 0;
            }
            else if (state == ComponentState.ON)
            {
                nState = 1;
            }
            else
            {
                nState = 2;
            }

            string v = "ZCTP" + nState.ToString();
            return HelperSetState(v);
        }

        /// <summary>
        /// ZCBV? maps 0 to OFF, 1 to ON and other codes to TRANSITION. QueryMultiLineSV sends the
        /// same command.
        /// </summary>
        public override bool QueryBVState(out ComponentState state)
        {
            int nState = 0;
            bool retval = HelperQueryState("ZCBV?", out nState);

            if (nState == 0)
            {
                _BypassValveState = ComponentState.OFF;
            }
            else if (nState == 1)
            {
                _BypassValveState = ComponentState.ON;
            }
            else
            {
                _BypassValveState = ComponentState.TRANSITION;
            }

            state = _BypassValveState;
            return retval;
        }

        /// <summary>
        /// Any state except OFF sends ZCBV1.
        /// </summary>
        public override bool SetBVState(ComponentState state)
        {
            int nState = 0;

            if (state == ComponentState.OFF)
            {
                nState = 0;
            }
            else
            {
                nState = 1;
            }

            string v = "ZCBV" + nState.ToString();
            return HelperSetState(v);
        }


        /// <summary>
        /// Sample valve uses ZCSV? with the same OFF/ON/TRANSITION mapping as the bypass valve.
        /// </summary>
        public override bool QuerySVState(out ComponentState state)
        {
            int nState = 0;
            bool retval = HelperQueryState("ZCSV?", out nState);

            if (nState == 0)
            {
                _SampleValveState = ComponentState.OFF;
            }
            else if (nState == 1)
            {
                _SampleValveState = ComponentState.ON;
            }
            else
            {
                _SampleValveState = ComponentState.TRANSITION;
            }

            state = _SampleValveState;
            return retval;
        }

        /// <summary>
        /// Any state except OFF sends ZCSV1.
        /// </summary>
        public override bool SetSVState(ComponentState state)
        {
            int nState = 0;

            if (state == ComponentState.OFF)
            {
                nState = 0;
            }
            else
            {
                nState = 1;
            }

            string v = "ZCSV" + nState.ToString();
            return HelperSetState(v);
        }

        /// <summary>
        /// Adds a DEGAS code of 2. Other codes, including -1 from an unavailable connector, read as
        /// TRANSITION. SetIGFilamentState checks the cached _IGState set here.
        /// </summary>
        public override bool QueryIGState(out ComponentState state)
        {
            int nState = 0;
            bool retval = HelperQueryState("ZCIG?", out nState);

            if (nState == 0)
            {
                _IGState = ComponentState.OFF;
            }
            else if (nState == 1)
            {
                _IGState = ComponentState.ON;
            }
            else if(nState==2)
            {
                _IGState=ComponentState.DEGAS;
            }
            else
            {
                _IGState = ComponentState.TRANSITION;
            }

            state = _IGState;
            return retval;
        }

        /// <summary>
        /// States other than OFF, ON and DEGAS keep nState at 0 and send ZCIG0.
        /// </summary>
        public override bool SetIGState(ComponentState state)
        {
            int nState = 0;

            if (state == ComponentState.OFF)
            {
                nState = 0;
            }
            else if (state == ComponentState.ON)
            {
                nState = 1;
            }
            else if (state == ComponentState.DEGAS)
            {
                nState = 2;
            }

            string v = "ZCIG" + nState.ToString();
            return HelperSetState(v);
        }
        /// <summary>
        /// Uses HelperQueryInteger, so the ZPFL? reply is parsed as a plain integer with no
        /// checksum handling. A code other than 0 or 1 returns false and hands back the previously
        /// cached filament state unchanged.
        /// </summary>
        public override bool QueryIGFilamentState(out ComponentState state)
        {
            int nState = 0;
            bool retval = HelperQueryInteger("ZPFL?", out nState);

            if (nState == 0)
            {
                _IGFilamentState = ComponentState.FILAMENT1;
            }
            else if (nState == 1)
            {
                _IGFilamentState = ComponentState.FILAMENT2;
            }
            else
            {
                retval = false;
            }

            state = _IGFilamentState;
            return retval;
        }

        /// <summary>
        /// Only FILAMENT1 and FILAMENT2 are accepted; anything else returns false before any
        /// command is sent.
        /// </summary>
        public override bool SetIGFilamentState(ComponentState state)
        {
            int nState = 0;
            if (state == ComponentState.FILAMENT1)
            {
                nState = 0;
            }
            else if (state == ComponentState.FILAMENT2)
            {
                nState = 1;
            }
            else
            {
                return false;
            }
            bool bRestoreIG = false;
            //Have to turn off IG before change filament file
            if (_IGState == ComponentState.ON)
            {
                // The wait polls only the cached _IGState, without sleeping or re-querying. It
                // ends early only if another thread changes that field; otherwise it spins for the
                // full 15000 ms.
                bRestoreIG = true;
                SetIGState(ComponentState.OFF);
                DateTime oldTime = DateTime.Now;
                TimeSpan elapsed = DateTime.Now - oldTime;
                while (elapsed.TotalMilliseconds < 15000 && _IGState == ComponentState.ON)
                {
                    elapsed = DateTime.Now - oldTime;
                }
            }
            // The ZPFL command is sent whether or not the gauge has reported OFF. The returned
            // result reflects this send only.
            string v = "ZPFL" + nState.ToString();
            bool ret = HelperSetState(v);
            if (bRestoreIG)//restore Ig to ON
            {
                // The result of the restore command is not checked.
                SetIGState(ComponentState.ON);
            }
            return ret;
        }

        /// <summary>
        /// RGA state uses ZCRG? with 0 OFF, 1 ON and other codes TRANSITION.
        /// </summary>
        public override bool QueryRGAState(out ComponentState state)
        {
            int nState = 0;
            bool retval = HelperQueryState("ZCRG?", out nState);

            if (nState == 0)
            {
                _RGAState = ComponentState.OFF;
            }
            else if (nState == 1)
            {
                _RGAState = ComponentState.ON;
            }
            else
            {
                _RGAState = ComponentState.TRANSITION;
            }

            state = _RGAState;
            return retval;
        }

        /// <summary>
        /// Any state except OFF sends ZCRG1.
        /// </summary>
        public override bool SetRGAState(ComponentState state)
        {
            int nState = 0;

            if (state == ComponentState.OFF)
            {
                nState = 0;
            }
            else
            {
                nState = 1;
            }

            string v = "ZCRG" + nState.ToString();
            return HelperSetState(v);
        }

        /// <summary>
        /// Three queries are joined with &amp;&amp;, so one failure skips the rest and returns OFF
        /// without touching the cache. Both temperature readings at 255 mean NOT_INSTALLED;
        /// otherwise heater code 0 is OFF and 2 is ON. Any other code, such as 1, leaves the cached
        /// _SampleHeaterState as it was and still returns true.
        /// </summary>
        public override bool QueryHeaterState(out ComponentState state)
        {
            int nSampleTemperature = 0;
            int nCapillaryTemperature = 0;
            int nHeaterState = 0;
            bool retval = false;

            // For checksum framing, HelperQueryState strips the trailing "?", so these replies are
            // checked against "ZQTC" and "ZQTD". A non-integer temperature such as "23.5" makes
            // int.Parse fail, and the whole query returns false.
            retval = HelperQueryState("ZQTC?", out nSampleTemperature);
            retval = retval && HelperQueryState("ZQTD?", out nCapillaryTemperature);
            retval = retval && HelperQueryState("ZCHT?", out nHeaterState);

            if (retval == false)
            {
                state = ComponentState.OFF;
                return false;
            }

            if (nSampleTemperature == 255 && nCapillaryTemperature == 255)
            {
                _SampleHeaterState = ComponentState.NOT_INSTALLED;
            }
            else if (nHeaterState == 0)
            {
                _SampleHeaterState = ComponentState.OFF;
            }
            else if (nHeaterState == 2)
            {
                _SampleHeaterState = ComponentState.ON;
            }

            state = _SampleHeaterState;
            return true;
        }

        /// <summary>
        /// Only 0 and 2 are sent, the same codes QueryHeaterState reads. Any state other than OFF
        /// sends ZCHT2.
        /// </summary>
        public override bool SetHeaterState(ComponentState state)
        {
            int nState = 0;

            if (state == ComponentState.OFF)
            {
                nState = 0;
            }
            else
            {
                nState = 2;
            }

            string v = "ZCHT" + nState.ToString();
            return HelperSetState(v);
        }

        public override bool QueryAux1State(out ComponentState state)
        {
            // The auxiliary outputs are not available; both queries report OFF with false, and
            // both setters return false.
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

        /// <summary>
        /// A one-character reply is taken as a plain digit; a longer reply must be a valid checksum
        /// frame for "ZCCS". A non-zero value means checksum is on. The result is only returned,
        /// and this method does not change bCheckSum.
        /// </summary>
        public override bool QueryCheckSum(out bool bValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                bValue = false;
                return false;
            }

            string v;
            bool retval = m_connector.Query("ZCCS?", out v);
            bValue = false;
            try
            {
                if (retval)
                {
                    if (v.Length == 1)
                    {
                        // int.Parse throws on a non-digit character, and the catch turns that into
                        // false.
                        bValue = int.Parse(v) == 0 ? false : true;
                    }
                    else
                    {
                        int n;
                        if (ValidateCheckSumInteger("ZCCS", v, out n) == false)
                        {
                            bValue = false;
                            return false;
                        }
                        bValue = n == 0 ? false : true;
                    }
                }
            }
            catch (Exception ex)
            {
                bValue = false;
                retval = false;
            }

            return retval;
        }

        /// <summary>
        /// Sends through the connector directly rather than HelperSetState, so the Warning flag is
        /// not cleared. This method does not update bCheckSum either.
        /// </summary>
        public override bool SetCheckSum(bool bValue)
        {
            if (m_connector == null)
            {
                return false;
            }
            int v = bValue == true ? 1 : 0;
            string t = string.Format("ZCCS{0}", v);
            return m_connector.SendCommand(t);
        }

        public override bool SetBakingTime(int nValue)
        {
            // Setters in this group send the integer unchecked. Temperatures use "ZPTB" or "ZPTH",
            // then a zone index and a comma; for example, SetChamberBakingTemperature(150) sends
            // "ZPTB1,150".
            string v = "ZPBT" + nValue.ToString();
            return HelperSetState(v);
        }

        public override bool QueryBakingTime(out int nValue)
        {
            // HelperQueryInteger assigns nValue on every path (0 on failure), and the cached
            // _BakingTime changes only on success.
            if (HelperQueryInteger("ZPBT?", out nValue))
            {
                _BakingTime = nValue;
                return true;
            }
            return false;
        }

        public override bool SetElbowBakingTemperature(int nValue)
        {
            string v = "ZPTB0," + nValue.ToString();
            return HelperSetState(v);
        }

        public override bool QueryElbowBakingTemperature(out int nValue)
        {
            // Query commands put the zone index after the "?", as in "ZPTB?0" for the elbow. The
            // setters put it before the comma instead.
            if (HelperQueryInteger("ZPTB?0", out nValue))
            {
                _ElbowBakingTemperature = nValue;
                return true;
            }
            return false;
        }

        public override bool SetChamberBakingTemperature(int nValue)
        {
            string v = "ZPTB1," + nValue.ToString();
            return HelperSetState(v);
        }

        public override bool QueryChamberBakingTemperature(out int nValue)
        {
            nValue = 0;
            if (HelperQueryInteger("ZPTB?1", out nValue))
            {
                _ChamberBakingTemperature = nValue;
                return true;
            }
            return false;
        }

        public override bool SetElbowHeatingTemperature(int nValue)
        {
            // Heating zones in the four ZPTH pairs are 0 elbow, 1 chamber, 2 sample and 3
            // capillary.
            string v = "ZPTH0," + nValue.ToString();
            return HelperSetState(v);
        }

        public override bool QueryElbowHeatingTemperature(out int nValue)
        {
            nValue = 0;
            if (HelperQueryInteger("ZPTH?0", out nValue))
            {
                _ElbowHeatingTemperature = nValue;
                return true;
            }
            return false;
        }

        public override bool SetChamberHeatingTemperature(int nValue)
        {
            string v = "ZPTH1," + nValue.ToString();
            return HelperSetState(v);
        }

        public override bool QueryChamberHeatingTemperature(out int nValue)
        {
            nValue = 0;
            if (HelperQueryInteger("ZPTH?1", out nValue))
            {
                _ChamberHeatingTemperature = nValue;
                return true;
            }
            return false;
        }

        public override bool SetSampleHeatingTemperature(int nValue)
        {
            string v = "ZPTH2," + nValue.ToString();
            return HelperSetState(v);
        }

        public override bool QuerySampleHeatingTemperature(out int nValue)
        {
            nValue = 0;
            if (HelperQueryInteger("ZPTH?2", out nValue))
            {
                _SampleHeatingTemperature = nValue;
                return true;
            }
            return false;
        }

        public override bool SetCapillaryHeatingTemperature(int nValue)
        {
            string v = "ZPTH3," + nValue.ToString();
            return HelperSetState(v);
        }

        public override bool QueryCapillaryHeatingTemperature(out int nValue)
        {
            nValue = 0;
            if (HelperQueryInteger("ZPTH?3", out nValue))
            {
                _CapillaryHeatingTemperature = nValue;
                return true;
            }
            return false;
        }

        /********************
         * Pressure Gauge
         *********************/
        public override bool QueryBPConrolVoltage(out double fValue)
        {
            // Control voltages are not available on this model; every member in this group returns
            // false and sends nothing.
            fValue = 0.0;
            return false;
        }

        public override bool SetBPControlVoltage(double fValue)
        {
            return false;
        }

        public override bool QueryRPConrolVoltage(out double fValue)
        {
            fValue = 0.0;
            return false;
        }

        public override bool SetRPControlVoltage(double Value)
        {
            return false;
        }

        /********************
         * Communictions
         *********************/
        public override bool QueryRS232BaudRate(out int nValue)
        {
            // Serial baud rate query and set both return false.
            nValue = 0;
            return false;
        }

        public override bool SetRS232BaudRate(int nValue)
        {
            return false;
        }

        /// <summary>
        /// The reply is trimmed by HelperQueryString and must parse as an IPAddress. If not, str
        /// stays empty, the cached IP is unchanged and false is returned. The parsed object is used
        /// only as a format check.
        /// </summary>
        public override bool QueryIP(out string str)
        {
            string strValue = "";
            str = strValue;

            if (HelperQueryString("ZPIP?", out strValue) == false)
            {
                return false;
            }
            try
            {
                System.Net.IPAddress ip = System.Net.IPAddress.Parse(strValue);
                str = strValue;
                IP = strValue;
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        public override bool SetIP(string IP)
        {
            // Appends the text straight after the command with no separator and no format check.
            return HelperSetState("ZPIP" + IP);
        }

        /// <summary>
        /// Same IPAddress format check as QueryIP, applied to the ZPSM? reply.
        /// </summary>
        public override bool QuerySubnetMask(out string str)
        {
            string strValue = "";
            str = strValue;

            if (HelperQueryString("ZPSM?", out strValue) == false)
            {
                return false;
            }
            try
            {
                System.Net.IPAddress ip = System.Net.IPAddress.Parse(strValue);
                str = strValue;
                SubnetMask = strValue;
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        public override bool SetSubnetMask(string mask)
        {
            return HelperSetState("ZPSM" + mask);
        }

        /// <summary>
        /// Same IPAddress format check as QueryIP, applied to the ZPGW? reply.
        /// </summary>
        public override bool QueryGateway(out string str)
        {
            string strValue = "";
            str = strValue;

            if (HelperQueryString("ZPGW?", out strValue) == false)
            {
                return false;
            }
            try
            {
                System.Net.IPAddress ip = System.Net.IPAddress.Parse(strValue);
                str = strValue;
                Gateway = strValue;
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        public override bool SetGateway(string Gateway)
        {
            return HelperSetState("ZPGW" + Gateway);
        }

        /// <summary>
        /// Name and password replies are cached as trimmed text without any format check.
        /// </summary>
        public override bool QueryLoginName(out string str)
        {
            string strValue = "";
            str = strValue;

            if (HelperQueryString("ZPNM?", out strValue) == false)
            {
                return false;
            }

            str = strValue;
            LoginName = strValue;
            return true;
        }

        public override bool SetLoginName(string str)
        {
            // Name and password setters put "@" between the command and the value, unlike the
            // network setters.
            return HelperSetState("ZPNM@" + str);
        }

        public override bool QueryPassword(out string str)
        {
            string strValue = "";
            str = strValue;

            if (HelperQueryString("ZPPW?", out strValue) == false)
            {
                return false;
            }

            str = strValue;
            Password = strValue;
            return true;
        }

        public override bool SetPassword(string str)
        {
            return HelperSetState("ZPPW@" + str);
        }

        /// <summary>
        /// The reply is an index into the base PressureUnitTable. An index outside the table
        /// returns false with an empty string.
        /// </summary>
        public override bool QueryPressureUnits(out string str)
        {
            str = "";
            int nPos = 0;

            if (HelperQueryInteger("ZPPU?", out nPos) == false)
            {
                return false;
            }

            if (nPos < 0 || nPos >= PressureUnitTable.Length)
            {
                return false;
            }

            str = PressureUnitTable[nPos];
            PressureUnits = str;
            return true;
        }

        public override bool SetPressureUnits(string str)
        {
            int pos = 0;

            // Looks up the unit text in PressureUnitTable. Text that is not found falls back to
            // index 0 and sends ZPPU0.
            for (int i = 0; i < PressureUnitTable.Length; i++)
            {
                if (str == PressureUnitTable[i])
                {
                    pos = i;
                    break;
                }
            }

            return HelperSetState("ZPPU" + pos);
        }

        public override bool QuerySerialNumber(out string str)
        {
            string strValue = "";
            str = strValue;

            // The serial number reply is cached as trimmed text with no parsing.
            if (HelperQueryString("ZQSN?", out strValue) == false)
            {
                return false;
            }

            str = strValue;
            SerialNumber = strValue;
            return true;
        }

        /// <summary>
        /// Non-zero codes set Error, but codes 30 to 60 inclusive are treated as warnings instead.
        /// For example, 45 gives Error false and Warning true, while 61 gives Error true. A failed
        /// read leaves both flags as they were.
        /// </summary>
        public override bool QueryError(out int nVal)
        {
            nVal = 0;

            if (HelperQueryInteger("ZERR?", out nVal) == false)
            {
                ErrorMessage = "Failed to read error message";
                return false;
            }

            // No error

            if (nVal == 0)
            {
                Error = false;
                Warning = false;
            }
            else
            {
                Error = true;
                Warning = false;
            }

            // Warning

            if (nVal >= 30 && nVal <= 60)
            {
                Error = false;
                Warning = true;
            }

            return true;
        }

        /// <summary>
        /// Relies on the Error and Warning flags from a prior QueryError to choose which message
        /// field gets the text. Both fields are cleared first, so with both flags false (code 0)
        /// both stay empty.
        /// </summary>
        public override bool QueryErrorMessage(int nErr, out string str)
        {
            str = "";
            ErrorMessage = str;
            WarningMessage = str;

            // The code is appended to the command; for example, error 12 sends "ZEDS?12".
            if (HelperQueryString("ZEDS?" + nErr.ToString(), out str) == false)
            {
                ErrorMessage = "Failed to read error message";
                return false;
            }

            if (Error)
            {
                ErrorMessage = str;
                WarningMessage = "";
            }

            if (Warning)
            {
                ErrorMessage = "";
                WarningMessage = str;
            }

            return true;
        }

        /// <summary>
        /// Makes up to three attempts. Each attempt waits 1 s, and if the error code can be read it
        /// returns at once with the result of reading the message, without reconnecting. Otherwise
        /// it waits 10 s, disconnects and reconnects, stopping at the first successful Connect. The
        /// worst case blocks the calling thread for about 33 s plus I/O time.
        /// </summary>
        public override bool RecoverFromError()
        {
            int nLimit = 3;
            int nErr = 0;
            string str;
            bool retval = false;

            for (int i = 0; i < nLimit; i++)
            {
                //wait a while
                System.Threading.Thread.Sleep(1000);

                if (QueryError(out nErr))
                {
                    return QueryErrorMessage(nErr, out str);
                }

                // wait 10 seconds before reconnection
                System.Threading.Thread.Sleep(10000);
                //reconnect
                this.Disconnect();
                retval = this.Connect();

                if (retval == true)
                {
                    if (_errorLogger != null && _errorLogger.bLogging)
                    {
                        _errorLogger.WriteAndFlush("Reconnected successfully");
                    }
                    break;
                }
            }

            if (!retval && _errorLogger != null && _errorLogger.bLogging)
            {
                _errorLogger.WriteAndFlush("Cannot recover from errors, disconnecting ...");
            }

            return retval;
        }

        public override bool ClearErrorBuffer()
        {
            // ZECL is also sent on every successful Connect.
            return HelperSetState("ZECL");
        }

        /// <summary>
        /// PG gain is unsupported and returns false. The PG offset and CM gain/offset members below
        /// throw instead, so callers must not invoke them on this model.
        /// </summary>
        public override bool QueryPGGain(out double fValue)
        { fValue = 0.0;  return false; }

        public override bool SetPGGain(double fValue)
        { return false; }

        public override bool QueryPGOffset(out double fValue)
        { throw new Exception("The method or operation is not implemented."); }

        public override bool SetPGOffset(double fValue)
        { throw new Exception("The method or operation is not implemented."); }

        public override bool QueryCMGain(out double fValue)
        { throw new Exception("The method or operation is not implemented."); }

        public override bool SetCMGain(double fValue)
        { throw new Exception("The method or operation is not implemented."); }

        public override bool QueryCMOffset(out double fValue)
        { throw new Exception("The method or operation is not implemented."); }

        public override bool SetCMOffset(double fValue)
        { throw new Exception("The method or operation is not implemented."); }

        /// <summary>
        /// nState starts at -1, which the callers' else branches turn into their fallback state
        /// when the connector is missing or offline. With bCheckSum set, the command's last
        /// character is removed to form the frame prefix; for example, "ZCSV?" is checked against
        /// "ZCSV". A failed checksum sets nState to 0, while a plain int.Parse exception leaves it
        /// at -1.
        /// </summary>
        private bool HelperQueryState(string command, out int nState)
        {
            nState = -1;
            if (m_connector == null)
                return false;

            if (m_connector.bConnected == false) return false;

            bool retval;
            string v;

            retval = m_connector.Query(command, out v);

            if (retval)
            {
                try
                {
                    if (bCheckSum)
                    {
                        if (ValidateCheckSumInteger(command.Substring(0, command.Length - 1), v, out nState) == false)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        nState = int.Parse(v);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions become false, and nState keeps whatever value it had before the
                    // throw.
                    retval = false;
                }
            }
            return retval;
        }

        /// <summary>
        /// Every successful send clears the Warning flag and leaves Error alone. No read-back is
        /// done, so callers learn only whether the send succeeded.
        /// </summary>
        private bool HelperSetState(string command)
        {
            if (m_connector == null)
                return false;

            bool retval = m_connector.SendCommand(command);
            if (retval)
            {
                Warning = false;
            }

            return retval;
        }

        /// <summary>
        /// The framed reply has the command name, one separator, the value, one more character, and
        /// then three decimal digits. Those digits are the sum of all preceding character codes mod
        /// 256. For example, with a command of 4 characters and a reply of 12, nDataLength is 12 -
        /// 5 - 4 = 3, read from index 5.
        /// </summary>
        private bool ValidateCheckSumInteger(string command, string response, out int nValue)
        {
            int nLength = command.Length;
            string str;

            // The command must be a prefix of the reply; a shorter reply is rejected before
            // Substring could throw.
            if (response.Length < nLength)
            {
                nValue = 0;
                return false;
            }

            if ((command.CompareTo(response.Substring(0, nLength))) != 0)
            {
                nValue = 0;
                return false;
            }

            int nTotalLength = response.Length;
            // The last three characters are the decimal checksum. For example, character codes
            // summing to 600 give 600 % 256 = 88, so the reply must end in "088".
            string strCheckSum = response.Substring(nTotalLength - 3, 3);
            try
            {
                int nCheckSum = int.Parse(strCheckSum);

                int nCheckSumVerify = 0;
                str = response.Substring(0, nTotalLength - 3);

                for (int i = 0; i < str.Length; i++)
                {
                    nCheckSumVerify += str[i];
                }

                nCheckSumVerify %= 256;
                if (nCheckSumVerify != nCheckSum)
                {
                    nValue = 0;
                    return false;
                }

                int nDataLength = nTotalLength - 5 - nLength;
                // A non-numeric value field makes int.Parse throw, and the catch turns that into 0
                // and false.
                nValue = int.Parse(response.Substring(nLength + 1, nDataLength));
            }
            catch (Exception ex)
            {
                nValue = 0;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the same frame and checksum as ValidateCheckSumInteger but parses the value as a
        /// double. There is no length check before the prefix Substring, so a reply shorter than
        /// the command throws. Each caller here wraps this call in try/catch, which turns that into
        /// false.
        /// </summary>
        private bool ValidateCheckSumDouble(string command, string response, out double dValue)
        {
            int nLength = command.Length;
            string str;

            if ((command.CompareTo(response.Substring(0, nLength))) != 0)
            {
                dValue = 0.0;
                return false;
            }

            int nTotalLength = response.Length;
            string strCheckSum = response.Substring(nTotalLength - 3, 3);
            try
            {
                int nCheckSum = int.Parse(strCheckSum);

                int nCheckSumVerify = 0;
                str = response.Substring(0, nTotalLength - 3);
                for (int i = 0; i < str.Length; i++)
                {
                    nCheckSumVerify += str[i];
                }

                nCheckSumVerify %= 256;
                if (nCheckSumVerify != nCheckSum)
                {
                    dValue = 0.0;
                    return false;
                }

                int nDataLength = nTotalLength - 5 - nLength;
                dValue = double.Parse(response.Substring(nLength + 1, nDataLength));
            }
            catch (Exception ex)
            {
                dValue = 0.0;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike HelperQueryState, the reply is always parsed as a plain integer and no checksum
        /// frame is unwrapped, so a framed reply fails to parse and returns false.
        /// </summary>
        private bool HelperQueryInteger(string command, out int nValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                nValue = 0;
                return false;
            }
            string v;

            if (m_connector.Query(command, out v) == false)
            {
                nValue = 0;
                return false;
            }

            try
            {
                nValue = int.Parse(v);
                return true;
            }
            catch (Exception ex)
            {
                nValue = 0;
                return false;
            }
        }

        /// <summary>
        /// Returns the trimmed raw reply with no checksum handling or parsing; strValue is empty on
        /// every failure.
        /// </summary>
        private bool HelperQueryString(string command, out string strValue)
        {
            strValue = "";

            if (m_connector == null || m_connector.bConnected == false)
            {
                return false;
            }

            string v;

            if (m_connector.Query(command, out v) == false)
            {
                return false;
            }

            strValue = v.Trim();
            return true;
        }
        /// <summary>
        /// Depends on the state cached by QueryMultipleInlet. If that is NOT_INSTALLED, it returns
        /// NOT_INSTALLED with true and sends nothing. Otherwise it sends ZCBV?, the command
        /// QueryBVState also uses, mapping 0 to OFF, 1 to ON and other codes to TRANSITION.
        /// </summary>
        public override bool QueryMultiLineSV(out ComponentState state)
        {
            int nState = 0;
            if (_MultipleInletState == ComponentState.NOT_INSTALLED)
            {
                state = _MultipleInletState;
                return true;
            }
            bool retval = HelperQueryState("ZCBV?", out nState);
            if (nState == 0)
            {
                _MultiLineSVState = ComponentState.OFF;
            }
            else if (nState == 1)
            {
                _MultiLineSVState = ComponentState.ON;
            }
            else
            {
                _MultiLineSVState = ComponentState.TRANSITION;
            }
            state = _MultiLineSVState;
            return retval;
        }


        /// <summary>
        /// NOT_INSTALLED is treated like OFF, and any state other than ON sends ZCBV0. SetBVState
        /// sends the same command.
        /// </summary>
        public override bool SetMultiLineSV(ComponentState state)
        {
            int nState = 0;
            if (state == ComponentState.OFF||state == ComponentState.NOT_INSTALLED)
            {
                nState = 0;
            }
            else if (state == ComponentState.ON)
            {
                nState = 1;
            }
            string v = "ZCBV" + nState.ToString();
            return HelperSetState(v);
        }
        /// <summary>
        /// Not an override. It sends ZQAD?2 with the same parsing and 1e-6 scaling as
        /// QueryBypassLinePressure, storing the result in ExtCMPressure instead.
        /// </summary>
        public bool QueryEXTCMPressure(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0.0;
                return false;
            }

            string v;
            if (!m_connector.Query("ZQAD?2", out v))
            {
                fValue = 0.0;
                ExtCMPressure = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum)
                {
                    bParsed = ValidateCheckSumDouble("ZQAD", v, out fValue);
                }
                else
                {
                    fValue = double.Parse(v);
                    bParsed = true;
                }

                fValue *= 1.0e-6;
            }
            catch (Exception ex)
            {
                fValue = 0.0;
                bParsed = false;
            }

            ExtCMPressure = fValue;
            return bParsed;
        }
        

        /// <summary>
        /// Uses &amp;= rather than &amp;&amp;, so every query runs even after one fails, and the
        /// result is true only if all succeed. fValue is discarded; the readings remain in the
        /// properties each query caches.
        /// </summary>
        public override bool QueryAllPressure()
        {
            double fValue;
            bool retVal = QueryBypassLinePressure(out fValue);
            retVal &= QueryBackingLinePressure(out fValue);
            retVal &= QueryChamberPressure(out fValue);
            retVal &= QueryEXTCMPressure(out fValue);
            return retVal;
        }

        /// <summary>
        /// Includes QueryIGFilamentState, which returns false for filament codes other than 0 and
        /// 1, and QueryCurrentState, which also overwrites CurrentMode.
        /// </summary>
        public override bool QueryAllStates()
        {
            ComponentState state;
            CurrentModeType eCurType;
            bool retVal = QueryBypassPumpState(out state); 
            retVal &= QueryRoughingPumpState(out state);
            retVal &= QueryTPState(out state);
            retVal &= QueryRGAState(out state);
            retVal &= QueryIGState(out state);
            retVal &= QueryIGFilamentState(out state);
            retVal &= QueryCurrentState(out eCurType);
            return retVal;
        }

        /// <summary>
        /// Refreshes the heater, vent-valve and auto-vent caches; the heater query alone makes
        /// three device queries.
        /// </summary>
        public override bool QueryAllOptions()
        {
            ComponentState state;
            bool retVal = QueryHeaterState(out state);
            retVal &= QueryTurboPumpValveVent(out state);
            retVal &= QueryAutoVent(out state); 
            return retVal;
        }

        /// <summary>
        /// Runs all five temperature queries, each refreshing its own cached property.
        /// </summary>
        public override bool QueryAllTemperatures()
        {
            bool retVal;
            double temp;
            retVal=QueryTPTemperature(out temp);
            retVal&=QueryCapillaryTemperature(out temp);
            retVal&=QueryChamberTemperature(out temp);
            retVal&=QuerySampleLineTemperature(out temp);
            retVal&=QueryElbowTemperature(out temp);
            return retVal;
        }

        public override bool QueryAllPumps()
        {
            bool retVal;
            double current;
            // The current query runs before the speed query, and each stores its own property.
            retVal=QueryTPCurrent(out current);
            retVal&=QueryTPRPM(out current);
            return retVal;
        }

        public override bool QueryAllVoltages()
        {
            // Both voltage queries return false unconditionally on this model, so this method
            // always returns false.
            double voltage;
            bool retVal = QueryBPConrolVoltage(out voltage);
            retVal &= QueryRPConrolVoltage(out voltage);
            return retVal;
        }
    }
}
