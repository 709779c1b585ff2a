/*
 * Drives one gas-analyzer instrument through the inherited connector m_connector. It sends short
 * text commands and parses the replies into cached fields and properties of CBaseUGAInstrument.
 * Probe identifies the device: for Ethernet it first reads a fixed-layout info block, then it
 * connects, asks for the ID and disconnects again. InitConnection then sets up the error log, and
 * the command, query and setting methods work over the connector's session. When bCheckSum is set,
 * many replies carry a trailing checksum that the two ValidateCheckSum helpers check. Error state
 * flows from QueryError into QueryErrorMessage and RecoverFromError, and the Auto Query group
 * refreshes the cached values in batches.
 */
namespace InstrumentLib
{
    using System;

    /// <summary>
    /// Every public member overrides the base class. State shared between calls lives in inherited
    /// members such as m_connector, myLock, CurrentMode, BeginModeTime, Error, Warning and the
    /// underscore-prefixed state fields. The query methods overwrite those fields, and
    /// SetIGFilamentState reads _IGState.
    /// </summary>
    public class CUGAInstrument : CBaseUGAInstrument
    {
        /// <summary>
        /// Starts in SLEEP mode with instrument type UGA. Probe may later replace the type with a
        /// variant found in the ID reply, and it also overwrites the name and status set here.
        /// </summary>
        public CUGAInstrument()
        {

            name = "UGA";
            eInstrumentType = InstrumentType.UGA;
            CurrentMode = CurrentModeType.SLEEP;
            status = "UGA Instrument is ON";
            WarningMessage = @"";
            ErrorMessage = @"";

        }
        /// <summary>
        /// Query For All Instrument Information
        /// </summary>
        public override bool QueryInstrumentInfo(out string strInfo)
        {
            // Always returns true. The text is two CRLF-terminated lines holding _id and the
            // current ConnectionTime, and InitConnection writes it as the error-log header.
            strInfo = "InstrumentID:" + _id + "\r\n";
            strInfo += "Connected at:" + ConnectionTime + "\r\n";
            return true;
        }
        /// <summary>
        /// Returns true only when the ID reply contains "UGA". With no connector or a DUMMY
        /// connector it returns false without any I/O. Every return after Connect is preceded by
        /// Disconnect, so the session only lasts for detection. On failure, the flags left on
        /// m_connector (bOccupied, bUnreachable, strStatus, instrumentID, eInstrumentType) tell the
        /// caller why.
        /// </summary>
        public override bool Probe()
        {
            if (m_connector == null)
            {
                return false;
            }
            if (m_connector.GetConnectorType() == ConnectorType.DUMMY)
            {
                return false;
            }

            bool bRet = false;
            bool bFailtodetect = false;
            int nCount = 0;
            string strID = "";


            // Ethernet devices are screened with RequestInfo before any session is opened; other
            // connector types go straight to Connect below. bOccupied is cleared first so that a
            // mark from an earlier probe does not make Connect refuse, and it is set again only if
            // the info block names a host.
            if (m_connector.GetConnectorType() == ConnectorType.ETHERNET)
            {
                m_connector.bOccupied = false;

                string strResponds = "";
                int nStrSize = 500;
                // The reply is requested once with a limit of 500 characters. The loop below runs
                // at most two passes over this same strResponds and bRes, so a second pass takes
                // the same branch as the first.
                bool bRes = m_connector.RequestInfo(ref strResponds, nStrSize);

                //Verify UGA Responds & Parse Info
                bool bInfoGood = false;

                while (!bInfoGood && nCount < 2)
                {
                    nCount++;
                    if (bRes)
                    {
                        //ver 2.1 5/6/2013
                        if (strResponds.Length < 20 || strResponds.Substring(0, 3) != "UGA")
                        {
                            // The info block must have at least 20 characters and begin with
                            // "UGA". Anything else marks the device unknown but leaves
                            // bFailtodetect false, so Probe still goes on to Connect and QueryID.
                            ID = "Unknown ID";
                            name = "Unknown";
                            bRet = false;

                        }
                        else
                        {
                            // Characters 0 to 5 hold the model text, and any NUL characters in it
                            // are dropped. Characters 6 to 9 hold the serial number as four
                            // big-endian bytes, 10 to 13 the four parts of the host address
                            // currently using the device, and 14 to 19 the firmware text.
                            string tempstrs = strResponds.Substring(0, 6);
                            for (int n = 0; n < tempstrs.Length; n++)
                            {
                                if (tempstrs[n] != 0)
                                {
                                    strID += tempstrs[n];
                                }
                            }

                            bInfoGood = true;
                            // Here see the serial number in hex and compute it to give out a serial number
                            char[] chars = strResponds.ToCharArray();

                            // Each character becomes one byte, most significant first. Reversing
                            // on little-endian machines makes BitConverter read them big-endian on
                            // every platform. For example, character codes 0, 0, 1, 2 give 1*256 +
                            // 2 = 258, shown as "S/N:258".
                            byte[] snBytes = new byte[4];
                            snBytes[0] = Convert.ToByte(chars[6]);
                            snBytes[1] = Convert.ToByte(chars[7]);
                            snBytes[2] = Convert.ToByte(chars[8]);
                            snBytes[3] = Convert.ToByte(chars[9]);
                            if (BitConverter.IsLittleEndian)
                            {
                                Array.Reverse(snBytes);
                            }
                            Int32 tempsn = BitConverter.ToInt32(snBytes, 0);
                            string ssn = tempsn.ToString();



                            // Convert.ToInt16 of a char yields its character code, so each of
                            // these four characters becomes one number of the dotted host text.
                            Int16 nHost1 = Convert.ToInt16(strResponds[10]);
                            Int16 nHost2 = Convert.ToInt16(strResponds[11]);
                            Int16 nHost3 = Convert.ToInt16(strResponds[12]);
                            Int16 nHost4 = Convert.ToInt16(strResponds[13]);
                            string strFW = strResponds.Substring(14, 6);

                            // All-zero host parts mean no host is recorded. Non-zero parts set the
                            // status text and mark the connector occupied. Connect below then
                            // refuses, so Probe returns false even though the ID was read.
                            if (nHost1 == 0 && nHost2 == 0 && nHost3 == 0 && nHost4 == 0)
                            {
                                bRet = true;
                                ID = strID + ",S/N:" + ssn + "," + "V." + strFW;
                                name = strID;
                            }
                            else
                            {
                                ID = strID + ",S/N:" + ssn + "," + "V." + strFW;
                                status = "Used by:" + nHost1.ToString() + "." + nHost2.ToString() + "." + nHost3.ToString() + "." + nHost4.ToString();
                                m_connector.strStatus = status;
                                name = strID;
                                bRet = true;
                                m_connector.bOccupied = true;
                            }
                        }
                    }
                    else
                    {
                        // RequestInfo failed: the destination is marked unreachable and
                        // bFailtodetect is set. Probe then returns false before any Connect
                        // attempt.
                        status = "Unreachable destination";
                        m_connector.strStatus = status;
                        ID = "Unknown ID";
                        name = "Unknown";
                        bRet = false;//ver 2.1 5/6/2013
                        m_connector.bUnreachable = true;
                        bFailtodetect = true;
                    }
                }
            }
        
            if (bFailtodetect)
            {
                return (false);
            }

            // A failed Connect ends detection, including a refusal because bOccupied is already
            // set. bOccupied is set true here, so later Connect calls on this connector keep
            // refusing until Probe clears it again.
            if (!Connect())
            {
                Disconnect();
                m_connector.bOccupied = true;
                return(false);
                
            }

            // QueryID is tried at most twice; the loop stops early on a reply containing "UGA" or
            // on an empty reply. The variant checks run in order, so "UGA_LT" is tested before the
            // other patterns. A "UGA" reply that matches none of them keeps the current
            // eInstrumentType.
            bool bQr = false;
            bool bErrStr = false;
            nCount = 0;
            string strRes;
            do
            {
                bQr = QueryID(out strRes);
                if (strRes.Length == 0)
                {
                    bErrStr = true;
                }
                if (!strRes.Contains("UGA"))
                {
                    bQr = false;
                }
                else
                {
                    bQr = true;
                    if (strRes.Contains("UGA_LT"))
                    {
                        eInstrumentType = InstrumentType.UGA_LIGHT;
                    }
                    else if (strRes.Contains("UGAPM") || strRes.Contains("UGA_PM"))
                    {
                        eInstrumentType = InstrumentType.UGA_PM;
                    }
                    else if (strRes.Contains("UGA_HT"))
                    {
                        eInstrumentType = InstrumentType.UGA_HT;
                    }
                }
                nCount++;
            } while (!(bErrStr == true) && (bQr == false) && (nCount < 2));


            // An empty reply returns false without touching the connector. A non-empty reply
            // without "UGA" is recorded on the connector as an unknown instrument, with the reply
            // text as its ID.
            if (!bQr)
            {
                Disconnect();
                if (!bErrStr)
                {
                    m_connector.instrumentID = strRes;
                    m_connector.eInstrumentType = InstrumentType.UNKNOWN_INSTRUMENT;
                }
                return (false);
            }

            // On success the full ID reply replaces the ID built from the info block, and name is
            // set back to "UGA".
            name = "UGA";
            ID = strRes;
            bRet = true;

            Disconnect();
            return bRet;
        }

        /// <summary>
        /// Links the connector back to this instrument before the occupancy check, so the link is
        /// set even when Connect refuses. After a successful connect, the mode timer restarts and
        /// ClearErrorBuffer sends "ZECL". Only the connector's result is returned; the result of
        /// ClearErrorBuffer is not.
        /// </summary>
        public override bool Connect()
        {
            if (m_connector == null)
            {
                return false;
            }

            m_connector.instrument = this;

            if (m_connector.bOccupied == true)
            {
                return false;
            }

            bool bRet = m_connector.Connect();
            if (bRet == true)
            {
                BeginModeTime = DateTime.Now;
                ClearErrorBuffer();
            }
            return bRet;
        }

        public override bool Disconnect()
        {

            if (m_connector == null)
            {
                return false;
            }

            return m_connector.Disconnect();
        }

        /// <summary>
        /// Reports the connector's bConnected flag, or false when no connector is attached.
        /// </summary>
        public override bool CheckOnLine()
        {
            lock (myLock)
            {
                if (m_connector == null)
                {
                    return false;
                }
            }

            return m_connector.bConnected;
        }

        /// <summary>
        /// Sends "ZQID?" under myLock and returns the raw reply without parsing or checksum
        /// handling. Probe calls it only after Connect has succeeded.
        /// </summary>
        public override bool QueryID(out string str)
        {
            bool bRet;
            lock (myLock)
            {
                bRet = m_connector.Query("ZQID?", out str);
            }
            return bRet;
        }

        /// <summary>
        /// The header text comes from QueryInstrumentInfo before ConnectionTime is set at the end,
        /// so it carries the previous ConnectionTime. The connector receives the logger only after
        /// the logger's file name, logging flag and header are set.
        /// </summary>
        public override void InitConnection()
        {
            base.InitConnection();
            string strInfo;
            this.QueryInstrumentInfo(out strInfo);

            // Create File Error Logger at root of the Error Dir
            string err_name = DateTime.Now.ToString().Replace("/", "_");
            // The timestamp comes from DateTime.ToString in the current culture. Slashes and
            // spaces become underscores and colons become hyphens, giving
            // errors\err_<timestamp>.txt. The path is joined to logDir by plain concatenation, so
            // logDir's own trailing separator decides where the folder lands.
            err_name = err_name.Trim().Replace(" ", "_").Replace(":", "-");
            string filename = CGlobalSettings.Instance.logDir + "errors\\" + "err_" + err_name + ".txt";



            SetErrorLogFileName(filename);
            // The global logging switch is copied both to this instance and to the logger.
            // RecoverFromError checks the logger's bLogging before writing.
            bErrorLogging = CGlobalSettings.Instance.bErrorLogging;
            this._errorLogger.bLogging = bErrorLogging;
            this._errorLogger.WriteHeaderToBuffer(strInfo);
            this._errorLogger.FileName = filename;
            m_connector.errorLogger = this._errorLogger;

            ConnectionTime = DateTime.Now;//ver 1.3.1
            BeginModeTime = ConnectionTime;

        }

        /// <summary>
        /// Counterpart of InitConnection: buffered log text is flushed before the logger is closed.
        /// </summary>
        public override void CleanConnection()
        {
            this._errorLogger.FlushBuffer();
            this._errorLogger.Close();
        }

        #region UGA Instrument Command Interface

        /// <summary>
        /// Each mode command records the new CurrentMode under myLock and restarts BeginModeTime
        /// before sending. Both therefore change even when SendCommand then reports failure.
        /// </summary>
        public override bool Start()
        {
            

            lock (myLock)
            {
                CurrentMode = CurrentModeType.START;
            }

            BeginModeTime = DateTime.Now;
            return m_connector.SendCommand("ZMST");
        }

        /// <summary>
        /// Wake is identical to Start: same "ZMST" command and same START mode.
        /// </summary>
        public override bool Wake()
        {
            return (Start());
        }

        /// <summary>
        /// Records GOBAKE and sends "ZMBK1"; BakeOff sends "ZMBK0".
        /// </summary>
        public override bool BakeOn()
        {
            lock (myLock)
            {
                CurrentMode = CurrentModeType.GOBAKE;
            }
            BeginModeTime = DateTime.Now;
            return m_connector.SendCommand("ZMBK1");
        }

        /// <summary>
        /// Turning bake off records READY rather than a separate off mode. QueryCurrentState can
        /// later replace it with the mode the device reports.
        /// </summary>
        public override bool BakeOff()
        {
            lock (myLock)
            {
                CurrentMode = CurrentModeType.READY;
            }
            BeginModeTime = DateTime.Now;
            return m_connector.SendCommand("ZMBK0");
        }

        /// <summary>
        /// Records STOP and sends "ZMSP", following the same order as Start.
        /// </summary>
        public override bool Stop()
        {
            lock (myLock)
            {
                CurrentMode = CurrentModeType.STOP;
            }
            BeginModeTime = DateTime.Now;
            return m_connector.SendCommand("ZMSP");
        }

        /// <summary>
        /// Records SLEEP, the same mode the constructor starts in, and sends "ZMSL".
        /// </summary>
        public override bool Sleep()
        {
            lock (myLock)
            {
                CurrentMode = CurrentModeType.SLEEP;
            }
            BeginModeTime = DateTime.Now;
            return m_connector.SendCommand("ZMSL");

        }
        #endregion

        #region Query State Interface

        public override bool SetCapLenMode()
        {
            return false;
        }

        public override bool SetBakeMode()
        {
            return false;
        }
        /// <summary>
        /// On any failure the out value is the cached CurrentMode and the cache is left alone. A
        /// numeric reply is cast straight to CurrentModeType, so a reply of "3" becomes the member
        /// whose value is 3. A number with no matching member is stored as is.
        /// </summary>
        public override bool QueryCurrentState(out CurrentModeType eType)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                eType = CurrentMode;
                return false;
            }

            string strRes;

            if (!m_connector.Query("ZMOD?", out strRes))
            {
                eType = CurrentMode;
                return false;
            }

            int nMode;
            if (!int.TryParse(strRes, out nMode))
            {
                eType = CurrentMode;
                return false;
            }

            CurrentMode = (CurrentModeType)nMode;
            eType = CurrentMode;

            return true;
        }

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



        #region Sensors Interface

        /// <summary>
        /// The pressure queries share one pattern. They send "ZQAD?" plus a channel digit (2 here)
        /// and parse the reply through ValidateCheckSumDouble with echo "ZQAD" or as a plain
        /// double. The value is then scaled by 1e-6, so a raw 750000 becomes 0.75. The cached
        /// property is written on every path except the not-connected one, and receives 0 on
        /// failure.
        /// </summary>
        public override bool QueryBypassLinePressure(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0;
                return false;
            }
            string strRes;

            if (!m_connector.Query("ZQAD?2", out strRes))
            {
                fValue = 0;
                BypassLinePressure = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum)
                {
                    bParsed = ValidateCheckSumDouble("ZQAD", strRes, out fValue);
                }
                else
                {
                    fValue = double.Parse(strRes);
                    bParsed = true;
                }

                // Scaling runs after either parse path, inside the try. A checksum mismatch has
                // already set fValue to 0, so the stored result is 0 while bParsed is false.
                fValue = fValue * 1e-6;
            }
            catch (Exception)
            {
                fValue = 0;
                bParsed = false;
            }

            BypassLinePressure = fValue;
            return bParsed;
        }
        /// <summary>
        /// Channel 0 of the same "ZQAD?" command. fValue is zeroed up front, which covers the
        /// not-connected return.
        /// </summary>
        public override bool QueryBackingLinePressure(out double fValue)
        {
            fValue = 0;
            if (m_connector == null || m_connector.bConnected == false)
            {
                return false;
            }
            string strRes;

            if (!m_connector.Query("ZQAD?0", out strRes))
            {
                fValue = 0;
                BackingLinePressure = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum)
                {
                    bParsed = ValidateCheckSumDouble("ZQAD", strRes, out fValue);
                }
                else
                {
                    fValue = double.Parse(strRes);
                    bParsed = true;
                }

                fValue = fValue * 1e-6;
            }
            catch (Exception)
            {
                fValue = 0;
                bParsed = false;
            }

            BackingLinePressure = fValue;
            return bParsed;
        }

        /// <summary>
        /// Channel 3 of "ZQAD?". It is parsed and scaled exactly like QueryBypassLinePressure.
        /// </summary>
        public override bool QueryChamberPressure(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0;
                return false;
            }
            string strRes;

            if (!m_connector.Query("ZQAD?3", out strRes))
            {
                fValue = 0;
                ChamberPressure = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum)
                {
                    bParsed = ValidateCheckSumDouble("ZQAD", strRes, out fValue);
                }
                else
                {
                    fValue = double.Parse(strRes);
                    bParsed = true;
                }

                fValue = fValue * 1e-6;
            }
            catch (Exception)
            {
                fValue = 0;
                bParsed = false;
            }

            ChamberPressure = fValue;
            return bParsed;
        }

        /// <summary>
        /// The caller receives the raw parsed value in fValue, but TPRPM stores it multiplied by
        /// 3/50, so a raw 1000 gives TPRPM 60. After a failed query or parse, both are 0.
        /// </summary>
        public override bool QueryTPRPM(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0;
                return false;
            }
            string strRes;

            if (!m_connector.Query("ZQHZ?", out strRes))
            {
                fValue = 0;
                TPRPM = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum)
                {
                    bParsed = ValidateCheckSumDouble("ZQHZ", strRes, out fValue);
                }
                else
                {
                    fValue = double.Parse(strRes);
                    bParsed = true;
                }
            }
            catch (Exception)
            {
                fValue = 0;
                bParsed = false;
            }
            TPRPM = fValue * 3.0 / 50.0;
            return bParsed;
        }
        /// <summary>
        /// Unlike the pressures, the current and temperature queries keep the parsed value
        /// unscaled, in both the out value and the cached property. In checksum mode the expected
        /// echo is the command without "?".
        /// </summary>
        public override bool QueryTPCurrent(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0;
                return false;
            }
            string strRes;

            if (!m_connector.Query("ZQCU?", out strRes))
            {
                fValue = 0;
                TPCurrent = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum)
                {
                    bParsed = ValidateCheckSumDouble("ZQCU", strRes, out fValue);
                }
                else
                {
                    fValue = double.Parse(strRes);
                    bParsed = true;
                }
            }
            catch (Exception)
            {
                fValue = 0;
                bParsed = false;
            }
            TPCurrent = fValue;
            return bParsed;
        }
        /// <summary>
        /// Sends "ZQTT?" and is parsed like QueryTPCurrent, with echo "ZQTT".
        /// </summary>
        public override bool QueryTPTemperature(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0;
                return false;
            }
            string strRes;

            if (!m_connector.Query("ZQTT?", out strRes))
            {
                fValue = 0;
                TPTemperature = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum)
                {
                    bParsed = ValidateCheckSumDouble("ZQTT", strRes, out fValue);
                }
                else
                {
                    fValue = double.Parse(strRes);
                    bParsed = true;
                }
            }
            catch (Exception)
            {
                fValue = 0;
                bParsed = false;
            }
            TPTemperature = fValue;
            return bParsed;
        }

        /// <summary>
        /// "ZQTD?" is also sent by QueryHeaterState through HelperQueryState. There the reply is
        /// read as an integer, and 255 from both temperature commands marks the heater as absent.
        /// </summary>
        public override bool QueryCapillaryTemperature(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0;
                return false;
            }
            string strRes;

            if (!m_connector.Query("ZQTD?", out strRes))
            {
                fValue = 0;
                CapillaryTemperature = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum)
                {
                    bParsed = ValidateCheckSumDouble("ZQTD", strRes, out fValue);
                }
                else
                {
                    fValue = double.Parse(strRes);
                    bParsed = true;
                }
            }
            catch (Exception)
            {
                fValue = 0;
                bParsed = false;
            }
            CapillaryTemperature = fValue;
            return bParsed;
        }

        /// <summary>
        /// Sends "ZQTB?" with echo "ZQTB"; the result is cached in ChamberTemperature even when 0
        /// on failure.
        /// </summary>
        public override bool QueryChamberTemperature(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0;
                return false;
            }
            string strRes;

            if (!m_connector.Query("ZQTB?", out strRes))
            {
                fValue = 0;
                ChamberTemperature = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum)
                {
                    bParsed = ValidateCheckSumDouble("ZQTB", strRes, out fValue);
                }
                else
                {
                    fValue = double.Parse(strRes);
                    bParsed = true;
                }
            }
            catch (Exception)
            {
                fValue = 0;
                bParsed = false;
            }
            ChamberTemperature = fValue;
            return bParsed;
        }

        /// <summary>
        /// "ZQTC?" is the second temperature command that QueryHeaterState reads for its 255
        /// presence check.
        /// </summary>
        public override bool QuerySampleLineTemperature(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0;
                return false;
            }
            string strRes;

            if (!m_connector.Query("ZQTC?", out strRes))
            {
                fValue = 0;
                SampleLineTemperature = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum)
                {
                    bParsed = ValidateCheckSumDouble("ZQTC", strRes, out fValue);
                }
                else
                {
                    fValue = double.Parse(strRes);
                    bParsed = true;
                }
            }
            catch (Exception)
            {
                fValue = 0;
                bParsed = false;
            }
            SampleLineTemperature = fValue;
            return bParsed;
        }

        /// <summary>
        /// Sends "ZQTA?" with echo "ZQTA"; it is parsed like the other temperatures.
        /// </summary>
        public override bool QueryElbowTemperature(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0;
                return false;
            }
            string strRes;

            if (!m_connector.Query("ZQTA?", out strRes))
            {
                fValue = 0;
                ElbowTemperature = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum)
                {
                    bParsed = ValidateCheckSumDouble("ZQTA", strRes, out fValue);
                }
                else
                {
                    fValue = double.Parse(strRes);
                    bParsed = true;
                }
            }
            catch (Exception)
            {
                fValue = 0;
                bParsed = false;
            }
            ElbowTemperature = fValue;
            return bParsed;
        }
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

        #region Query Relay Interface

        /// <summary>
        /// HelperQueryState leaves nState at -1 when the connector is missing or disconnected, the
        /// query fails or the plain parse throws. Those cases fall into the last branch, so the
        /// cache becomes NOT_INSTALLED while false is returned. A checksum mismatch yields 0 and so
        /// records OFF.
        /// </summary>
        public override bool QueryAutoSampleValve(out ComponentState state)
        {
            int nState;
            bool bRet = HelperQueryState("ZPAS?", out nState);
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
            return bRet;
        }

        /// <summary>
        /// Maps OFF to 0, ON to 1 and every other state to 2, giving commands such as "ZPAS1". The
        /// cached _AutoSampleValveState is not changed here; only the query refreshes it.
        /// </summary>
        public override bool SetAutoSampleValve(ComponentState state)
        {
            int nVal = 0;
            if (state == ComponentState.OFF)
            {
                nVal = 0;
            }
            else if (state == ComponentState.ON)
            {
                nVal = 1;
            }
            else
            {
                nVal = 2;
            }
            string command = @"ZPAS" + nVal.ToString();

            return (HelperSetState(command));
        }

        /// <summary>
        /// Same three-way mapping as QueryAutoSampleValve on "ZPAV?", so -1 from a failed query
        /// becomes NOT_INSTALLED.
        /// </summary>
        public override bool QueryAutoVent(out ComponentState state)
        {
            int nState = 0;
            bool bRet = HelperQueryState("ZPAV?", out nState);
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
            return bRet;
        }

        /// <summary>
        /// Same mapping as SetAutoSampleValve, sending "ZPAV0", "ZPAV1" or "ZPAV2".
        /// </summary>
        public override bool SetAutoVent(ComponentState state)
        {
            int nVal = 0;
            if (state == ComponentState.OFF)
            {
                nVal = 0;
            }
            else if (state == ComponentState.ON)
            {
                nVal = 1;
            }
            else
            {
                nVal = 2;
            }
            string command = @"ZPAV" + nVal.ToString();

            return (HelperSetState(command));
        }

        /// <summary>
        /// A reply of 0 means no multi-inlet option. A reply n from 1 upward maps to
        /// MULTIPLE_INLET1 + (n - 1), so 3 gives the member two past MULTIPLE_INLET1. The local
        /// nInlet is copied into the field this.nInlet on every path.
        /// </summary>
        public override bool QueryMultipleInlet(out int inlet)
        {
            string strRes;
            bool bParsed = false;
            int nInlet = 0;

            try
            {
                if (!m_connector.Query("ZCMI?", out strRes))
                {

                    nInlet = 0;
                    this.nInlet = nInlet;
                    inlet = nInlet;

                    return false;
                }

                if (bCheckSum)
                {
                    // A checksum mismatch gives 0 here, so the code below records NOT_INSTALLED,
                    // and bParsed is false.
                    bParsed = ValidateCheckSumInteger("ZCMI", strRes, out nInlet);
                }
                else
                {
                    nInlet = int.Parse(strRes);
                    bParsed = true;
                }

                inlet = nInlet;
                
                this.nInlet = nInlet;//ver 0.0.0.5
                if (this.nInlet == 0)
                {
                    _MultipleInletState = ComponentState.NOT_INSTALLED;
                }
                else
                {
                    _MultipleInletState = (ComponentState)(ComponentState.MULTIPLE_INLET1 + (inlet - 1));
                }
            }
            catch (Exception)
            {
                // Any exception resets both the out value and the field to 0 and reports false.
                // _MultipleInletState keeps whatever it held before.
                inlet = 0;
                this.nInlet = 0;
                bParsed = false;
            }

            return bParsed;
        }

        /// <summary>
        /// The cached state is set from the argument before sending, whatever the send result.
        /// Below 1 is NOT_INSTALLED, above 16 is OFF, and 1 to 16 map onto MULTIPLE_INLET1 onward,
        /// so 16 gives MULTIPLE_INLET1 + 15. The raw number is sent even when it lies outside that
        /// range.
        /// </summary>
        public override bool SetMultipleInlet(int inlet)
        {
            string command = @"ZCMI" + inlet.ToString();
            if (inlet < 1)
            {
                _MultipleInletState = ComponentState.NOT_INSTALLED;
            }
            else if (inlet > 16)
            {
                _MultipleInletState = ComponentState.OFF;
            }
            else
            {
                _MultipleInletState = (ComponentState)(ComponentState.MULTIPLE_INLET1 + (inlet - 1));
            }
            return (HelperSetState(command));
        }

        /// <summary>
        /// Uses "ZCVV?" with the same 0/1/other mapping as the auto-sample valve.
        /// </summary>
        public override bool QueryTurboPumpValveVent(out ComponentState state)
        {
            int nState = 0;
            bool bRet = HelperQueryState("ZCVV?", out nState);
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
            return bRet;
        }

        public override bool SetTurboPumpValveVent(ComponentState state)
        {
            int nVal = 0;
            if (state == ComponentState.OFF)
            {
                nVal = 0;
            }
            else if (state == ComponentState.ON)
            {
                nVal = 1;
            }
            string command = @"ZCVV" + nVal.ToString();
            return (HelperSetState(command));
        }

        /// <summary>
        /// Only a reply of 1 counts as ON. Every other value, including -1 from a failed query, is
        /// recorded as OFF.
        /// </summary>
        public override bool QueryBypassPumpState(out ComponentState state)
        {//!!v3.9.1
            int nState = 0;
            bool bRet = HelperQueryState("ZCBP?", out nState);
            if (nState == 0)
            {
                _BypassPumpState = ComponentState.OFF;
            }
            else if (nState == 1)
            {
                _BypassPumpState = ComponentState.ON;
            }
            else
            {
                _BypassPumpState = ComponentState.OFF;
            }

            state = _BypassPumpState;
            return bRet;
        }

        /// <summary>
        /// Any state other than OFF sends 1.
        /// </summary>
        public override bool SetBypassPumpState(ComponentState state)
        {
            int nVal = 0;
            if (state == ComponentState.OFF)
            {
                nVal = 0;
            }
            else
            {
                nVal = 1;
            }
            string command = @"ZCBP" + nVal.ToString();
            return (HelperSetState(command));
        }

        /// <summary>
        /// Four-way mapping: 0 is OFF, 1 ON, 2 IDLE, and anything else, including -1 from a failed
        /// query, TRANSITION. SetRoughingPumpState sends 0 for OFF, 1 for ON and 2 for every other
        /// state.
        /// </summary>
        public override bool QueryRoughingPumpState(out ComponentState state)
        {//!!3.8.0
            int nState = 0;
            bool bRet = HelperQueryState("ZCRP?", out nState);
            if (nState == 0)
            {
                _RoughingPumpState = ComponentState.OFF;
            }
            else if (nState == 1)
            {
                _RoughingPumpState = ComponentState.ON;
            }
            else if (nState == 2)
            { 
                _RoughingPumpState = ComponentState.IDLE;
            }
            else
            {
                _RoughingPumpState = ComponentState.TRANSITION;
            }

            state = _RoughingPumpState;
            return bRet;
        }

        public override bool SetRoughingPumpState(ComponentState state)
        {
            int nVal = 0;
            if (state == ComponentState.OFF)
            {
                nVal = 0;
            }
            else if (state == ComponentState.ON)
            {
                nVal = 1;
            }
            else
            {
                nVal = 2;
            }
            string command = @"ZCRP" + nVal.ToString();
            return (HelperSetState(command));
        }

        /// <summary>
        /// Same four-way mapping as the roughing pump, on "ZCTP?".
        /// </summary>
        public override bool QueryTPState(out ComponentState state)
        {//!! 3.8.0
            int nState = 0;
            bool bRet = HelperQueryState("ZCTP?", out nState);
            if (nState == 0)
            {
                _TurboPumpState = ComponentState.OFF;
            }
            else if (nState == 1)
            {
                _TurboPumpState = ComponentState.ON;
            }
            else if (nState == 2)
            {
                _TurboPumpState = ComponentState.IDLE;
            }
            else
            {
                _TurboPumpState = ComponentState.TRANSITION;
            }

            state = _TurboPumpState;
            return bRet;
        }

        /// <summary>
        /// Inverse of QueryTPState for OFF and ON; IDLE, TRANSITION and any other state send 2.
        /// </summary>
        public override bool SetTPState(ComponentState state)
        {
            int nVal = 0;
            if (state == ComponentState.OFF)
            {
                nVal = 0;
            }
            else if (state == ComponentState.ON)
            {
                nVal = 1;
            }
            else
            { 
                nVal = 2;
            }
            string command = @"ZCTP" + nVal.ToString();
            return (HelperSetState(command));
        }

        /// <summary>
        /// Two valve positions plus TRANSITION for any other value, including a failed query's -1.
        /// The matching setter sends 1 for anything but OFF.
        /// </summary>
        public override bool QueryBVState(out ComponentState state)
        {
            int nState = 0;
            bool bRet = HelperQueryState("ZCBV?", out nState);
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
            return bRet;
        }

        public override bool SetBVState(ComponentState state)
        {
            int nVal = 0;
            if (state == ComponentState.OFF)
            {
                nVal = 0;
            }
            else
            {
                nVal = 1;
            }
            string command = @"ZCBV" + nVal.ToString();
            return (HelperSetState(command));
        }

        /// <summary>
        /// Same mapping as QueryBVState, on "ZCSV?".
        /// </summary>
        public override bool QuerySVState(out ComponentState state)
        {
            int nState = 0;
            bool bRet = HelperQueryState("ZCSV?", out nState);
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
            return bRet;
        }

        public override bool SetSVState(ComponentState state)
        {
            int nVal = 0;
            if (state == ComponentState.OFF)
            {
                nVal = 0;
            }
            else
            {
                nVal = 1;
            }
            string command = @"ZCSV" + nVal.ToString();
            return (HelperSetState(command));
        }

        /// <summary>
        /// 0 is OFF, 1 ON, 2 DEGAS, and anything else TRANSITION. SetIGFilamentState checks the
        /// _IGState cached here before switching filaments, so how fresh this cache is changes that
        /// method's path.
        /// </summary>
        public override bool QueryIGState(out ComponentState state)
        {
            int nState = 0;
            bool bRet = HelperQueryState("ZCIG?", out nState);
            if (nState == 0)
            {
                _IGState = ComponentState.OFF;
            }
            else if (nState == 1)
            {
                _IGState = ComponentState.ON;
            }
            else if (nState == 2)
            {
                _IGState = ComponentState.DEGAS;
            }
            else
            {
                _IGState = ComponentState.TRANSITION;
            }

            state = _IGState;
            return bRet;
        }

        public override bool SetIGState(ComponentState state)
        {
            int nVal = 0;
            if (state == ComponentState.OFF)
            {
                nVal = 0;
            }
            else if (state == ComponentState.ON)
            {
                nVal = 1;
            }
            else if (state == ComponentState.DEGAS)
            {
                nVal = 2;
            }
            string command = @"ZCIG" + nVal.ToString();
            return (HelperSetState(command));
        }

        /// <summary>
        /// Reads through HelperQueryInteger, which parses plainly and never applies checksum
        /// framing. A failed query yields 0, so the cache still becomes FILAMENT1 while false is
        /// returned. Replies other than 0 or 1 return false together with the previous cached
        /// filament.
        /// </summary>
        public override bool QueryIGFilamentState(out ComponentState state)
        {
            int nState;
            bool bRet = HelperQueryInteger("ZPFL?", out nState);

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
                bRet = false;
            }

            state = _IGFilamentState;
            return bRet;
        }

        /// <summary>
        /// Only FILAMENT1 (0) and FILAMENT2 (1) are accepted; any other state returns false before
        /// anything is sent.
        /// </summary>
        public override bool SetIGFilamentState(ComponentState state)
        {
            int nVal = 0;
            if (state == ComponentState.FILAMENT1)
            {
                nVal = 0;
            }
            else if (state == ComponentState.FILAMENT2)
            {
                nVal = 1;
            }
            else
            {
                return false;
            }

            //Save current high voltage state
            bool bRestoreIG = false;
             
            // When the cached gauge state is ON, the gauge is switched off first. The loop then
            // spins for at most 15000 ms and leaves as soon as the cached _IGState is no longer
            // ON.
            if (this._IGState == ComponentState.ON)
            {
                bRestoreIG = true;
                SetIGState(ComponentState.OFF);
                DateTime oldTime = DateTime.Now;
                TimeSpan elapsetime = DateTime.Now - oldTime;

                while (elapsetime.TotalMilliseconds < 15000)
                {
                    elapsetime = DateTime.Now - oldTime;
                    if (this._IGState == ComponentState.ON) { continue; }
                    else { break; }
                }

            }

            string command = @"ZPFL" + nVal.ToString();
            bool bRet = HelperSetState(command);

            // The gauge is switched back on whatever the "ZPFL" send returned. The method's result
            // reflects only that send, not the two SetIGState calls.
            if(bRestoreIG)
            {
                SetIGState(ComponentState.ON);
            }


            return bRet;
        }

        /// <summary>
        /// Same three-way mapping as the bypass and sample valves, on "ZCRG?".
        /// </summary>
        public override bool QueryRGAState(out ComponentState state)
        {
            int nState = 0;
            bool bRet = HelperQueryState("ZCRG?", out nState);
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
            return bRet;
        }

        public override bool SetRGAState(ComponentState state)
        {
            int nVal = 0;
            if (state == ComponentState.OFF)
            {
                nVal = 0;
            }
            else
            {
                nVal = 1;
            }
            string command = @"ZCRG" + nVal.ToString();
            return (HelperSetState(command));
        }

        /// <summary>
        /// The three queries run in order, and &amp;&amp; skips the rest after the first failure;
        /// any failure returns OFF without touching the cache. When both temperature replies equal
        /// 255, no heater is fitted. Otherwise "ZCHT?" gives 0 for OFF and 2 for ON. Any other
        /// value leaves _SampleHeaterState as it was while still returning true.
        /// </summary>
        public override bool QueryHeaterState(out ComponentState state)
        {//!!v3.9.1
            int nStateSample = 0;
            int nStateCapillary = 0;
            int nState = 0;
            bool bRet = false;

            bRet = HelperQueryState("ZQTC?", out nStateSample);
            bRet = bRet && HelperQueryState("ZQTD?", out nStateCapillary);
            bRet = bRet && HelperQueryState("ZCHT?", out nState);

            if (!bRet)
            {
                state = ComponentState.OFF;
                return false;
            }

            if (nStateSample == 255 && nStateCapillary == 255)
            {
                _SampleHeaterState = ComponentState.NOT_INSTALLED;
            }
            else if (nState == 0)
            {
                _SampleHeaterState = ComponentState.OFF;
            }
            else if (nState == 2)
            {
                _SampleHeaterState = ComponentState.ON;
            }

            state = _SampleHeaterState;
            return true;
        }

        /// <summary>
        /// Sends 0 for OFF and 2 for every other state, matching the 0 and 2 that QueryHeaterState
        /// reads back.
        /// </summary>
        public override bool SetHeaterState(ComponentState state)
        {
            int nVal = 0;
            if (state == ComponentState.OFF)
            {
                nVal = 0;
            }
            else
            {
                nVal = 2;
            }
            string command = @"ZCHT" + nVal.ToString();
            return (HelperSetState(command));
        }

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

        #region Query Setting Interface
        /// <summary>
        /// Works whether or not checksum mode is on. A one-character reply is parsed directly,
        /// while a longer one is treated as a checksum frame with echo "ZCCS". Any non-zero value
        /// means on. The result is only reported; bCheckSum itself is not changed here.
        /// </summary>
        public override bool QueryCheckSum(out bool bValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                bValue = false;
                return false;
            }
            string strRes;
            bool bRet = m_connector.Query("ZCCS?", out strRes);
            bValue = false;

            try
            {
                if (bRet)
                {
                    if (strRes.Length == 1)
                    {
                        int val = int.Parse(strRes);
                        bValue = (val == 0) ? false : true;
                    }
                    else
                    {
                        int val;
                        if (ValidateCheckSumInteger("ZCCS", strRes, out val))
                        {
                            bValue = (val == 0) ? false : true;
                        }
                        else
                        {
                            bValue = false;
                            return false;
                        }
                    }


                }
            }
            catch (Exception)
            {
                bValue = false;
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Sends "ZCCS1" or "ZCCS0" directly instead of through HelperSetState, so Warning is not
        /// cleared. bCheckSum, which decides how later replies are parsed, is left unchanged.
        /// </summary>
        public override bool SetCheckSum(bool bValue)
        {
            if (m_connector == null)
            {
                return false;
            }
            int nVal = (bValue) ? 1 : 0;

            string command = string.Format("ZCCS{0}", nVal);
            return (m_connector.SendCommand(command));
        }

        /// <summary>
        /// Setting commands go through HelperSetState, which returns the send result and clears
        /// Warning after a successful send.
        /// </summary>
        public override bool SetBakingTime(int nValue)
        {
            string command = @"ZPBT" + nValue.ToString();
            return (HelperSetState(command));
        }

        /// <summary>
        /// Integer settings are read with HelperQueryInteger, which parses plainly. The cached
        /// field is written only on success, while nValue is 0 on failure.
        /// </summary>
        public override bool QueryBakingTime(out int nValue)
        {
            nValue = 0;
            if (HelperQueryInteger("ZPBT?", out nValue))
            {
                _BakingTime = nValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Setpoints append a channel digit and a comma, so a value of 150 here is sent as
        /// "ZPTB0,150". The matching query puts the digit after the question mark instead, as
        /// "ZPTB?0".
        /// </summary>
        public override bool SetElbowBakingTemperature(int nValue)
        {
            string command = @"ZPTB0," + nValue.ToString();
            return (HelperSetState(command));
        }

        public override bool QueryElbowBakingTemperature(out int nValue)
        {
            nValue = 0;
            if (HelperQueryInteger("ZPTB?0", out nValue))
            {
                _ElbowBakingTemperature = nValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Channel 1 of "ZPTB", read back with "ZPTB?1".
        /// </summary>
        public override bool SetChamberBakingTemperature(int nValue)
        {
            string command = @"ZPTB1," + nValue.ToString();
            return (HelperSetState(command));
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

        /// <summary>
        /// The four heating setters and queries use "ZPTH" with channels 0 to 3; the channel digit
        /// is the only difference between them.
        /// </summary>
        public override bool SetElbowHeatingTemperature(int nValue)
        {
            string command = @"ZPTH0," + nValue.ToString();
            return (HelperSetState(command));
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
            string command = @"ZPTH1," + nValue.ToString();
            return (HelperSetState(command));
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
            string command = @"ZPTH2," + nValue.ToString();
            return (HelperSetState(command));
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
            string command = @"ZPTH3," + nValue.ToString();
            return (HelperSetState(command));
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
        /// HelperQueryString trims the reply, and the text must then parse as an IPAddress.
        /// Otherwise false is returned with str left empty and IP unchanged. The parse result
        /// serves only as a check: the text of the reply is what gets stored.
        /// </summary>
        public override bool QueryIP(out string str)
        {
            string strValue = "";
            str = strValue;
            if (!HelperQueryString("ZPIP?", out strValue))
            {
                return false;
            }
            try
            {
                System.Net.IPAddress a = System.Net.IPAddress.Parse(strValue);//if the ip is invalid, 
                //an exception will be thrown.      
                //v3.8.1
                str = strValue;
                IP = strValue;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The address text follows the command letters directly, while the login-name and password
        /// setters insert "@" between them.
        /// </summary>
        public override bool SetIP(string IP)
        {
            return (HelperSetState(@"ZPIP" + IP));
        }

        /// <summary>
        /// Checked the same way as QueryIP, using IPAddress.Parse, before SubnetMask is updated.
        /// </summary>
        public override bool QuerySubnetMask(out string str)
        {
            string strValue = "";
            str = strValue;
            if (!HelperQueryString("ZPSM?", out strValue))
            {
                // v3.8.1
                return false;
            }

            try
            {
                System.Net.IPAddress a = System.Net.IPAddress.Parse(strValue);//if the IP is invalid,
                //an exception will be thrown

                str = strValue;
                SubnetMask = strValue;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public override bool SetSubnetMask(string mask)
        {
            return (HelperSetState(@"ZPSM" + mask));
        }

        /// <summary>
        /// Checked the same way as QueryIP before Gateway is updated.
        /// </summary>
        public override bool QueryGateway(out string str)
        {
            string strValue = "";
            str = strValue;
            if (!HelperQueryString("ZPGW?", out strValue))
            {
                return false;
            }

            try
            {
                System.Net.IPAddress a = System.Net.IPAddress.Parse(strValue);   //if the ip is invalid,
                //an exception will be thrown.  
                // v3.8.1
                str = strValue;
                Gateway = strValue;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public override bool SetGateway(string Gateway)
        {
            return (HelperSetState(@"ZPGW" + Gateway));
        }

        /// <summary>
        /// Any trimmed reply is accepted without further checks and cached in LoginName.
        /// </summary>
        public override bool QueryLoginName(out string str)
        {
            string strValue = "";
            str = strValue;
            if (!HelperQueryString("ZPNM?", out strValue))
            {
                return false;
            }
            // v3.8.1
            str = strValue;
            LoginName = strValue;

            return true;
        }

        public override bool SetLoginName(string str)
        {
            return (HelperSetState(@"ZPNM@" + str));
        }

        /// <summary>
        /// Like QueryLoginName, any trimmed reply is accepted and cached in Password.
        /// </summary>
        public override bool QueryPassword(out string str)
        {
            string strValue = "";
            str = strValue;
            if (!HelperQueryString("ZPPW?", out strValue))
            {
                return false;
            }

            // v3.8.1
            str = strValue;
            Password = strValue;

            return true;
        }

        public override bool SetPassword(string str)
        {
            return (HelperSetState(@"ZPPW@" + str));
        }

        /// <summary>
        /// The reply is an index into PressureUnitTable. A negative index or one past the end
        /// returns false and leaves PressureUnits unchanged.
        /// </summary>
        public override bool QueryPressureUnits(out string str)
        {

            str = "";
            int nV = 0;

            if (!HelperQueryInteger("ZPPU?", out nV))
            {
                return false;
            }

            if (nV < 0 || nV >= PressureUnitTable.Length)
            {
                return false;
            }
            else
            {
                str = PressureUnitTable[nV];//v1.0.1
                PressureUnits = str;
            }
            return true;
        }

        /// <summary>
        /// Looks the text up in PressureUnitTable by exact string equality. Text that matches no
        /// entry falls back to index 0, so "ZPPU0" is sent.
        /// </summary>
        public override bool SetPressureUnits(string str)
        {
            int nV = 0;
            for (int i = 0; i < PressureUnitTable.Length; i++)
            {
                if (str == PressureUnitTable[i])
                {
                    nV = i;
                    break;
                }
            }
            return (HelperSetState(@"ZPPU" + nV));
        }

        /// <summary>
        /// Stores the trimmed reply text in SerialNumber. This is separate from the number Probe
        /// builds from bytes 6 to 9 of the Ethernet info block.
        /// </summary>
        public override bool QuerySerialNumber(out string str)
        {
            string strValue = "";
            str = strValue;
            if (!HelperQueryString("ZQSN?", out strValue))
            {
                return false;
            }

            str = strValue;
            SerialNumber = strValue;

            return true;
        }


        #endregion

        #region Error Handling
        /// <summary>
        /// Sets the shared Error and Warning flags that QueryErrorMessage reads. 0 clears both, 30
        /// to 60 counts as a warning only, and any other value as an error; for example 45 gives
        /// Warning, while 61 or -1 give Error. If the query fails, both flags keep their previous
        /// values.
        /// </summary>
        public override bool QueryError(out int nVal)
        {
            nVal = 0;

            if (!HelperQueryInteger("ZERR?", out nVal))
            {
                ErrorMessage = "Failed to read error message";
                return false;
            }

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
            if (nVal >= 30 && nVal <= 60)
            {
                Error = false;
                Warning = true;
            }

            return true;
        }

        /// <summary>
        /// Both message properties are cleared first. The trimmed description for code nErr, for
        /// example from "ZEDS?45", is then routed by the flags from the last QueryError, so
        /// QueryError must run first. If neither flag is set, the text reaches only the out value.
        /// </summary>
        public override bool QueryErrorMessage(int nErr, out string str)
        {
            str = "";
            ErrorMessage = str;
            WarningMessage = str;

            if (!HelperQueryString("ZEDS?" + nErr.ToString(), out str))
            {
                ErrorMessage = "Failed to read error message";
                return false;
            }

            // v1.0.1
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
        /// Makes up to three attempts. Each waits one second and asks for the error code. If that
        /// succeeds, the link counts as alive and the result of fetching the message is returned at
        /// once, without reconnecting. Otherwise it waits ten more seconds, disconnects and
        /// reconnects, stopping at the first successful Connect. The worst case blocks for about 33
        /// seconds.
        /// </summary>
        public override bool RecoverFromError()
        {
            int maxtries = 3;
            int nErrValue;
            string strErrMessage;
            bool bReconnected = false;
            for (int i = 0; i < maxtries; i++)
            {
                System.Threading.Thread.Sleep(1 * 1000);//sleep for 1 sec
                if (QueryError(out nErrValue))
                {   //Communications still work
                    return QueryErrorMessage(nErrValue, out strErrMessage);
                }
                else
                {
                    System.Threading.Thread.Sleep(10 * 1000);//sleep for 10 sec

                    Disconnect();
                    bReconnected = Connect();
                    if (bReconnected)
                    {
                        if (_errorLogger != null && _errorLogger.bLogging)
                        {
                            _errorLogger.WriteAndFlush("Reconnected successfully");
                        }
                        break;
                    }
                }

            }

            // This point is reached only after the loop ends or breaks. With bReconnected still
            // false, all three reconnect attempts failed.
            if (!bReconnected)
            {
                if (_errorLogger != null && _errorLogger.bLogging)
                {
                    _errorLogger.WriteAndFlush("Cannot recover from errors, disconnecting ...");
                }
            }
            return bReconnected;
        }

        /// <summary>
        /// Connect calls this after every successful connect, so each new session starts by sending
        /// "ZECL".
        /// </summary>
        public override bool ClearErrorBuffer()
        {
            return (HelperSetState(@"ZECL"));
        }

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

        #region  Private Methods

        /// <summary>
        /// nState starts at -1, so callers see -1 when the connector is missing or disconnected,
        /// the query fails or the plain parse throws. A checksum mismatch instead returns false
        /// with nState 0.
        /// </summary>
        private bool HelperQueryState(string command, out int nState)
        {
            nState = -1;

            if (m_connector == null)
            {
                return false;
            }

            if (m_connector.bConnected == false)
            {
                return false;
            }

            string strRes;
            bool bRet = m_connector.Query(command, out strRes);
            if (bRet == true)
            {
                try
                {
                    if (bCheckSum)
                    {
                        // The expected echo is the command minus its final character, so "ZCTP?"
                        // expects a reply starting "ZCTP".
                        if (!ValidateCheckSumInteger(command.Substring(0, command.Length - 1), strRes, out nState))
                        {
                            return false;
                        }

                    }
                    else
                    {
                        nState = int.Parse(strRes);
                    }
                }
                catch (Exception)
                {
                    bRet = false;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Clears Warning after any successful send, whatever the command. With no connector it
        /// returns false without sending.
        /// </summary>
        private bool HelperSetState(string command)
        {

            if (m_connector == null)
            {
                return false;
            }

            bool bRet = m_connector.SendCommand(command);
            if (bRet == true)
            {
                Warning = false;
            }
            return bRet;
        }

        /// <summary>
        /// A frame is the command echo, one character, the value, one more character and three
        /// checksum digits. The checksum is the sum of all character codes before the last three
        /// characters, modulo 256. In a frame such as "ZCTP,1,202", Z 90 + C 67 + T 84 + P 80 + ','
        /// 44 + '1' 49 + ',' 44 = 458, and 458 mod 256 = 202. The value is then the 10 - 5 - 4 = 1
        /// character at index 5, "1".
        /// </summary>
        private bool ValidateCheckSumInteger(string command, string response, out int nValue)
        {
            int nLength = command.Length;

            if (response.Length < nLength)
            {
                nValue = 0;
                return false;
            }
            // A reply whose first characters differ from the expected echo is rejected before the
            // checksum is computed.
            if (command.CompareTo(response.Substring(0, nLength)) != 0)
            {
                nValue = 0;
                return false;
            }

            int nTotalLength = response.Length;

            string strCheckSum = response.Substring(nTotalLength - 3, 3);
            try
            {
                int nCheckSum = int.Parse(strCheckSum);

                int nCheckSumVerify = 0;
                string str = response.Substring(0, nTotalLength - 3);
                for (int i = 0; i < str.Length; i++)
                {
                    nCheckSumVerify += str[i];
                }
                // Keeping only the sum modulo 256 puts the checksum in 0 to 255, which fits the
                // three digits.
                nCheckSumVerify = nCheckSumVerify % 256;

                if (nCheckSumVerify != nCheckSum)
                {
                    nValue = 0;
                    return false;
                }

                // The 5 counts the character after the echo plus the character and three digits at
                // the end. A frame too short for that gives a negative length, Substring throws,
                // and the catch turns this into false with value 0.
                int nDataLength = nTotalLength - 5 - nLength;
                nValue = int.Parse(response.Substring(nLength + 1, nDataLength));
            }
            catch (Exception)
            {
                nValue = 0;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Uses the same frame and checksum as ValidateCheckSumInteger, but the value is parsed as
        /// a double. The sensor queries pass the echo without the "?" and channel, e.g. "ZQAD" for
        /// "ZQAD?2".
        /// </summary>
        private bool ValidateCheckSumDouble(string command, string response, out double dValue)
        {
            int nLength = command.Length;
            if (command.CompareTo(response.Substring(0, nLength)) != 0)
            {
                dValue = 0;
                return false;
            }

            int nTotalLength = response.Length;
            string strCheckSum = response.Substring(nTotalLength - 3, 3);
            try
            {
                int nCheckSum = int.Parse(strCheckSum);

                int nCheckSumVerify = 0;
                string str = response.Substring(0, nTotalLength - 3);
                for (int i = 0; i < str.Length; i++)
                {
                    nCheckSumVerify += str[i];
                }
                nCheckSumVerify = nCheckSumVerify % 256;

                if (nCheckSumVerify != nCheckSum)
                {
                    dValue = 0;
                    return false;
                }

                int nDataLength = nTotalLength - 5 - nLength;
                dValue = double.Parse(response.Substring(nLength + 1, nDataLength));
            }
            catch (Exception)
            {
                dValue = 0;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike HelperQueryState, it never applies checksum framing and reports failure as 0
        /// rather than -1. It serves the settings, error-code and filament queries.
        /// </summary>
        private bool HelperQueryInteger(string command, out int nValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                nValue = 0;
                return false;
            }
            string strRes;
            if (!m_connector.Query(command, out strRes))
            {
                nValue = 0;
                return false;
            }
            try
            {
                nValue = int.Parse(strRes);
                return true;
            }
            catch (Exception)
            {
                nValue = 0;
                return false;
            }
        }

        /// <summary>
        /// Whitespace is trimmed from the reply, and strValue is empty on every failure.
        /// </summary>
        private bool HelperQueryString(string command, out string strValue)
        {
            strValue = "";
            if (m_connector == null || m_connector.bConnected == false)
            {
                return false;
            }
            string strRes;
            if (!m_connector.Query(command, out strRes))
            {
                return false;
            }
            strValue = strRes.Trim();
            return true;
        }
        #endregion

        #region Auto Query
        /// <summary>
        /// Uses &amp;= rather than &amp;&amp;, so every query runs and refreshes its cached
        /// property even after an earlier one fails. The result is true only if all of them
        /// succeeded.
        /// </summary>
        public override bool QueryAllPressure()
        {
            double fValue;
            bool bRet = QueryBypassLinePressure(out fValue);
            bRet &= QueryBackingLinePressure(out fValue);
            bRet &= QueryChamberPressure(out fValue);
            return bRet;
        }

        /// <summary>
        /// Also refreshes CurrentMode through QueryCurrentState. Because _IGState is refreshed here
        /// too, running this batch changes what SetIGFilamentState sees.
        /// </summary>
        public override bool QueryAllStates()
        {
            ComponentState state;
            CurrentModeType eType;

            bool bRet = QueryBypassPumpState(out state);
            bRet &= QueryRoughingPumpState(out state);
            bRet &= QueryTPState(out state);
            bRet &= QueryBVState(out state);
            bRet &= QuerySVState(out state);
            bRet &= QueryRGAState(out state);
            bRet &= QueryIGState(out state);
            bRet &= QueryIGFilamentState(out state);

            bRet &= QueryCurrentState(out eType);

            return bRet;
        }

        /// <summary>
        /// QueryHeaterState sends up to three queries itself, so one pass sends up to seven.
        /// </summary>
        public override bool QueryAllOptions()
        {
            int nInlet;
            ComponentState state;
            bool bRet = QueryMultipleInlet(out nInlet);
            bRet &= QueryHeaterState(out state);
            bRet &= QueryTurboPumpValveVent(out state);
            bRet &= QueryAutoSampleValve(out state);
            bRet &= QueryAutoVent(out state);
            return bRet;
        }

        /// <summary>
        /// Refreshes the five cached temperatures; every query runs even after a failure.
        /// </summary>
        public override bool QueryAllTemperatures()
        {
            bool bRet;
            double fValue;

            bRet = QueryTPTemperature(out fValue);
            bRet &= QueryCapillaryTemperature(out fValue);
            bRet &= QueryChamberTemperature(out fValue);
            bRet &= QuerySampleLineTemperature(out fValue);
            bRet &= QueryElbowTemperature(out fValue);
            return bRet;
        }

        /// <summary>
        /// Refreshes TPCurrent and TPRPM, the latter scaled by 3/50 inside QueryTPRPM.
        /// </summary>
        public override bool QueryAllPumps()
        {
            bool bRet;
            double fValue;
            bRet = QueryTPCurrent(out fValue);
            bRet &= QueryTPRPM(out fValue);
            return bRet;
        }

        /// <summary>
        /// Both control-voltage queries return false in this class, so this batch returns false.
        /// </summary>
        public override bool QueryAllVoltages()
        {
            double fValue;
            bool bRet = QueryBPConrolVoltage(out fValue);
            bRet &= QueryRPConrolVoltage(out fValue);
            return bRet;
        }
        #endregion


    }
}
