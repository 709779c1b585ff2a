/*
 * Drives a process mass spectrometer through a connector by sending short text commands and
 * turning the replies into mode, component states, pressures, temperatures and settings cached in
 * fields inherited from CBaseUGAInstrument. Probe identifies the unit with its own connect and
 * disconnect cycle, and over Ethernet also learns whether another host holds it. InitConnection
 * then prepares the error log and hands it to the connector, and Connect and Disconnect open and
 * close the session. Most query methods check for a live connector, send a command ending in ?,
 * parse the reply plainly or, when bCheckSum is set, through a checksum check, and write the value
 * both to the out parameter and to a cached field. Set methods map a ComponentState or number to
 * command text and send it through HelperSetState, and the QueryAll methods batch queries so one
 * call refreshes a whole group of cached values.
 */
using System;
using System.Threading;
// ====================================================
using UGAUtilLib;
// ====================================================
namespace InstrumentLib 
{
	/// <summary>
	/// CUGAPMInstrument Class, for Process Mass Spectrometer
	///This class is designed to hide all the instrument detail from the upper level user
	///The classes CUGA100Instrument and CUGA200Instrument can only have one instant at one time
	///User can construct this class at first, and call static creator GetInstrument() to do the
	///real construction depend on the oder you called this GetInstrument
	///User can input the connector they used when constructing the objects, if no previous connector
	///available, user have to input it
	/// </summary>
	public class CUGAPMInstrument:CBaseUGAInstrument
	{
		#region PRIVATE members
		/// <summary>
		/// Cached state of the multi-line sample valve, written by QueryMultiLineSV when the
		/// multiple inlet option is present; the setter below only changes this local copy and
		/// sends nothing.
		/// </summary>
		protected ComponentState _MultiLineSVState;
		/// <summary>
		/// Raw integer last read by QueryEXTCM; it can become -1 when that query cannot reach the
		/// instrument, because HelperQueryState preloads -1 before querying.
		/// </summary>
		protected int _extCMValue;
		/// <summary>
		/// ON when QueryEXTCM read a positive value, NOT_INSTALLED for zero or for the -1 left by a
		/// failed query.
		/// </summary>
		protected ComponentState _ExtCMState;
		/// <summary>
		/// Cached result of QueryMSVOpenSafety: 0 maps to OFF, 1 to ON, and any other value,
		/// including the -1 of a failed query, to NOT_INSTALLED.
		/// </summary>
		protected ComponentState _MSVOpenSafetyState;
		/// <summary>
		/// Last value from QueryEXTCMPressure, already multiplied by 1e-6; reset to 0.0 when the
		/// query or the parse fails, but left as it was when the connector is missing or
		/// disconnected.
		/// </summary>
		protected double _ExtCMPressure;
        #endregion

		#region PROPERTIES
        /// <summary>
        /// These properties expose the protected fields with no validation; setting one changes
        /// only the local cache, and the next matching query overwrites it with what the instrument
        /// reports.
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
        #endregion

		#region CONSTRUCTOR
		/// <summary>
		///Do not use this constructor
		/// </summary>
		public CUGAPMInstrument() : base()
		{
		
			// Only local fields are set here and nothing is sent to the instrument; no connector
			// is assigned, so the connection methods depend on m_connector being supplied before
			// they are used.
			name         = "UGA PM";
			eInstrumentType = InstrumentType.UGA_PM;
            // SLEEP is just the starting local value of CurrentMode; the real mode is learned only
            // when QueryCurrentState reads ZMOD? from the instrument.
            CurrentMode = CurrentModeType.SLEEP;

			status       = "UGA PM Instrument is ON";
			WarningMessage  = "";
			ErrorMessage    = "";
			
		} // end of constructor
        #endregion
        #region Instrument Generic Functions
        /// <summary>
        /// QueryInstrumentInfo
        /// the derived class have chance to fill all the required information from the slave into the strInfo
        /// strInfo is in format
        ///InstrumentID:UGA100-20060201.02
        ///Connected at:time of connection
        /// </summary>
        /// <param name="strInfo"></param>
        /// <returns></returns>
        public override bool QueryInstrumentInfo(out string strInfo)
        {
            // Builds two CRLF-terminated lines from _id and ConnectionTime without contacting the
            // instrument, so the method cannot fail and returns true; InitConnection writes this
            // text as the error log header.
            strInfo = "InstrumentID:" + _id + "\r\n";
            strInfo = strInfo + "Connected at:" + ConnectionTime;
            strInfo += "\r\n";

            return true;
        }

		/// <summary>
		/// Probe(), here is a little weird, but we need to compatible with the existing instruments
		/// Try to find out what instrument is connected to the particular connector
		/// the derived class have chance to fill the name according to the connector passed in
		/// During this process, all the connections should be created and closed
		/// If you use the existing instrument's connection, this will get you and the poor instrument into trouble
		/// </summary>
		/// <returns>TRUE: if this instrument is connected </returns>
        public override bool Probe()
        {
            // Without a connector there is nothing to probe, and a DUMMY connector is rejected
            // too, so neither is reported as a connected instrument.
            if (m_connector == null)
            {
                return false;
            }

            if (m_connector.GetConnectorType() == ConnectorType.DUMMY)
            {
                return false;
            }

            bool bSuccess = false;
            int tried = 0;

            //try to check if the instrument is occupied by other PC
            string sName = "";
            // Only Ethernet connectors get the info request that tells whether another host holds
            // the unit; other connector types go straight to Connect and the ID query below.
            if (m_connector.GetConnectorType() == ConnectorType.ETHERNET)
            {
                // Cleared first so an occupied flag left from an earlier probe does not carry
                // over; it is set again below only if the reply names a host or the connection
                // attempt fails.
                m_connector.bOccupied = false;
                
                string sInfo = "";
                int iTimeOut = 500;
                // The info request is made once, before the loop, with a 500 timeout passed to
                // RequestInfo; the loop examines that single reply held in sInfo.
                bool bRet = m_connector.RequestInfo(ref sInfo, iTimeOut);
                

                bool bDone = false;
                tried = 0;
                while (bDone == false && tried < 2)
                {
                    ++tried;
                    if (bRet == true)
                    {
                        // A reply is accepted only when it has at least 20 characters and starts
                        // with UGA, which guarantees that every fixed offset read below, up to
                        // index 19, exists.
                        if ((sInfo.Length >= 20) && (sInfo.Substring(0, 3) == "UGA"))
                        {
                            // The first six characters carry the name; NUL characters are skipped,
                            // so a shorter name padded with zeros ends up without the padding.
                            string sHold = sInfo.Substring(0, 6);
                            for (int i = 0; i < sHold.Length; ++i)
                            {
                                if (sHold[i] != 0)
                                    sName += sHold[i];
                            }
                            bDone = true;

                            // Characters 6 to 9 are taken as the four bytes of a 32-bit serial
                            // number, most significant byte first.
                            char[] bytes = sInfo.ToCharArray();

                            byte[] byteArray = new byte[4];
                            byteArray[0] = Convert.ToByte(bytes[6]);
                            byteArray[1] = Convert.ToByte(bytes[7]);
                            byteArray[2] = Convert.ToByte(bytes[8]);
                            byteArray[3] = Convert.ToByte(bytes[9]);
                            // BitConverter reads in machine byte order, so on little-endian hosts
                            // the array is reversed to read the bytes big-endian: bytes 0, 0, 1, 2
                            // give the serial 258.
                            if (BitConverter.IsLittleEndian)
                                Array.Reverse(byteArray);

                            int serialNumber = BitConverter.ToInt32(byteArray, 0);
                            string sSerial = serialNumber.ToString();
                            // Characters 10 to 13 are four numbers of the holding host's address
                            // and characters 14 to 19 are the version text; all four host numbers
                            // at zero means no other host holds the unit.
                            int nHost1 = Convert.ToInt16(sInfo[10]);
                            int nHost2 = Convert.ToInt16(sInfo[11]);
                            int nHost3 = Convert.ToInt16(sInfo[12]);
                            int nHost4 = Convert.ToInt16(sInfo[13]);
                            string sVersion = sInfo.Substring(14, 6);
                            if (nHost1 == 0 &&
                                nHost2 == 0 &&
                                nHost3 == 0 &&
                                nHost4 == 0)
                            {
                                bSuccess = true;
                                // ID joins name, serial and version, so a name UGA and serial 258
                                // give UGA,S/N:258,V. followed by the six version characters.
                                ID = sName + ",S/N:" + sSerial + ",V." + sVersion;
                                name = sName;
                            }
                            else
                            {
                                ID = sName + ",S/N:" + sSerial + ",V." + sVersion;
                                // The four host numbers are joined with dots into status, and the
                                // connector receives the same text and bOccupied; bSuccess is
                                // still true because the unit itself was identified.
                                status = "Occupied by:" + nHost1.ToString() + "." + nHost2.ToString() + "." + nHost3.ToString() + "." + nHost4.ToString();
                                m_connector.strStatus = status;
                                name = sName;
                                bSuccess = true;

                                m_connector.bOccupied = true;
                            }
                        }
                        else
                        {
                            //if cannot identify the UGA
                            ID = "Unknown ID";
                            // A reply that is too short or lacks the UGA prefix leaves the unit
                            // unidentified, but the code still goes on to Connect and the ID query
                            // below.
                            name = "Unknown";
                            bSuccess = false;
                        }
                    }
                    else
                    {
                        //if the destination is unreachable
                        status = "Unreachable destination";
                        // The unreachable status is mirrored into the connector's strStatus so the
                        // connector reports the same text as the instrument.
                        m_connector.strStatus = status;

                        ID = "Unknown ID";
                        name = "Unknown";
                        bSuccess = false;
                    }
                } //while
            }

            //try to connect to the destination
            if (Connect() == false)
            {
                // After a failed connect Disconnect is still called to release anything partly
                // opened, and the connector is flagged occupied before Probe returns false.
                Disconnect();

                m_connector.bOccupied = true;

                return false;
            }


            // The ID query is tried at most twice; the loop stops early when the reply is empty or
            // when the query succeeds with a reply containing UGA, and a reply without UGA counts
            // as failure even if the query itself worked.
            bSuccess = false;
            bool bErrStr = false;
            string sID;
            tried = 0;
            do
            {
                bSuccess = QueryID(out sID);

                if (sID.Length == 0)
                {
                    bErrStr = true;
                }

                if (sID.Contains("UGA") == false)
                {
                    bSuccess = false;
                }
                ++tried;
            } while ((tried < 2) && (bErrStr == false) && (bSuccess == false));

            if (bSuccess == false)
            {
                // Both exits after a successful Connect go through Disconnect, so Probe leaves the
                // connector closed whether or not identification worked.
                Disconnect();

                status = "Unknown";
                return false;
            }

            //if the ID is correct
            name = "UGA";
            ID   = sID;
            bSuccess = true;
            Disconnect();

            return bSuccess;
        }

        /// <summary>
        /// derived class have chance to fill its requirement of starting connection
        /// requirements: the connection session must be started
        /// </summary>
        /// <returns>TRUE: connection started</returns>
        public override bool Connect()
        {
            if (m_connector == null)
                return false;

            // The connector receives a back-reference to this instrument before it connects, so it
            // is already linked when the session starts.
            m_connector.instrument = this;
            bool bRet = m_connector.Connect();
            if (bRet == true)
            {
                // A successful connect restarts the mode timer and sends ZECL through
                // ClearErrorBuffer to empty the instrument's error buffer; the result of that
                // clear does not affect the return value.
                BeginModeTime = DateTime.Now;
                ClearErrorBuffer();
            }
            return bRet;
        }//end of connect

        /// <summary>
        /// derived class have chance to fill its requirement of stopping the connection
        /// requirements: the connection session must be stoped
        /// </summary>
        /// <returns>TRUE: connection stops if successful</returns>
        public override bool Disconnect()
        {
            if (m_connector == null)
                return false;

            // Returns the connector's own result; CurrentMode, BeginModeTime and the cached states
            // are not changed by disconnecting.
            bool bRet = m_connector.Disconnect();

            return bRet;
        }//end of Disconnect

        /// <summary>
        /// This function checks if the connector of the instrument is connected
        /// </summary>
        /// <returns>TRUE if it is connected</returns>
        public override bool CheckOnLine()
        {
            try
            {
                // myLock is the same monitor that QueryID and the mode-change methods take, so
                // this null check waits while one of them is running.
                System.Threading.Monitor.Enter(myLock);
                if (m_connector == null)
                {
                    return false;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(myLock);
            }
            
            // Reports the connector's bConnected flag without sending any command, so it reflects
            // only what the connector last recorded.
            return m_connector.bConnected;

        }

        /// <summary>
        /// Another weird
        /// Query ID, to find out what the instrument is
        /// User has to avoid the conflict the between the this direct connection and the one generated by Probe ()
        /// </summary>
        /// <param name="str"> the ID string readback if the query is successful</param>
        /// <returns></returns>
        public override bool QueryID(out string str)
        {
            bool bRet = false;

            try
            {
                System.Threading.Monitor.Enter(myLock);
                // ZQID? is sent while holding myLock; there is no null check on m_connector here,
                // and Probe calls this only after its own connector checks and a successful
                // Connect.
                bRet = m_connector.Query("ZQID?", out str);
            }
            finally
            {
                System.Threading.Monitor.Exit(myLock);
            }
            return bRet;
        }
        #endregion

        #region Gerneric Instrument Control Functions (start,stop, etc.

        /// <summary>
        /// Open/Init a connection for this instrument
        /// Do all the preparation during that session
        /// </summary>
        public override void InitConnection()
        {
            // The base class setup runs first, then the info text is built so it can head the new
            // error log.
            base.InitConnection();

            string strInfo;
            QueryInstrumentInfo(out strInfo);

            // The log name is the current time in the current culture's format; slashes and colons
            // are not allowed in Windows file names, so they become underscores and dashes, and
            // spaces become underscores as well.
            string newLogFileName = DateTime.Now.ToString().Replace("/", "_");
            newLogFileName = newLogFileName.Trim().Replace(" ", "_").Replace(":", "-");

            // logDir is concatenated directly with errors\, so it has to end with a path
            // separator; each call to InitConnection names a new file err_<time>.txt.
            string strErrLogFile = CGlobalSettings.Instance.logDir + @"errors\" + "err_" + newLogFileName + ".txt";
            this.SetErrorLogFileName(strErrLogFile);

            //open the error log file
            bErrorLogging = CGlobalSettings.Instance.bErrorLogging;
            // The logging flag is copied from global settings on every InitConnection, so a change
            // in the settings takes effect at the next connection setup.
            _errorLogger.bLogging = bErrorLogging;
            // The header goes into the logger's buffer before FileName is assigned;
            // CleanConnection flushes the buffer before closing the logger.
            _errorLogger.WriteHeaderToBuffer(strInfo);
            _errorLogger.FileName = strErrLogFile;

            // The connector receives the same logger instance, so communication failures it
            // records end up in the same file as this instrument's messages.
            m_connector.errorLogger = _errorLogger;//the connector have to support the failure log


            //Some inits
            ConnectionTime = DateTime.Now;
            // ConnectionTime and BeginModeTime get the same instant, so the time spent in the
            // current mode is counted from the start of the connection.
            BeginModeTime = ConnectionTime;
            
        }//end of InitConnection

		/// <summary>
		/// Clean the connection for this instrument
		/// </summary>
		public override void CleanConnection()
		{
			//Close the failure log file

            _errorLogger.FlushBuffer();

			//Close the logFile
			_errorLogger.Close();
		}//end of Clean Connection
        

        /// <summary>
        /// Start the instrument, user this function will set mode START
        /// </summary>
        /// <returns></returns>
        public override bool Start()
        {
            try
            {
                System.Threading.Monitor.Enter(myLock);
                // CurrentMode is changed under myLock before ZMST is sent and stays START even if
                // SendCommand fails; QueryCurrentState can read back the mode the instrument
                // actually reports.
                CurrentMode = CurrentModeType.START;
            }
            finally
            {
                System.Threading.Monitor.Exit(myLock);
            }
            
            // BeginModeTime records when the latest mode change was requested, not when the
            // instrument confirmed it.
            BeginModeTime = DateTime.Now;

            // The return value is only the send result; m_connector is used without a null check,
            // so a connector must be present before changing mode.
            return m_connector.SendCommand("ZMST");
        }

        /// <summary>
        /// Wake the instrument, user this function will set mode START
        /// </summary>
        /// <returns></returns>
        public override bool Wake()
        {
            // Wake has no command of its own: it runs Start, which sets START and sends ZMST.
            return Start();
        }

        /// <summary>
        /// Turn on Bake
        /// </summary>
        /// <returns></returns>
        public override bool BakeOn()
        {
            try
            {
                System.Threading.Monitor.Enter(myLock);
                // Baking sets the local mode GOBAKE and sends ZMBK1; the earlier mode is not saved
                // anywhere.
                CurrentMode = CurrentModeType.GOBAKE;
            }
            finally
            {
                System.Threading.Monitor.Exit(myLock);
            }
            

            BeginModeTime = DateTime.Now;

            return m_connector.SendCommand("ZMBK1");

        }

        /// <summary>
        /// Turn off Bake
        /// </summary>
        /// <returns></returns>
        public override bool BakeOff()
        {
            try
            {
                System.Threading.Monitor.Enter(myLock);
                // Turning the bake off records READY locally and sends ZMBK0, whatever mode was
                // active before the bake started.
                CurrentMode = CurrentModeType.READY;
            }
            finally
            {
                System.Threading.Monitor.Exit(myLock);
            }
            
            BeginModeTime = DateTime.Now;

            return m_connector.SendCommand("ZMBK0");
        }


        /// <summary>
        /// Fore the instrument into stop mode
        /// </summary>
        /// <returns></returns>
        public override bool Stop()
        {
            try
            {
                System.Threading.Monitor.Enter(myLock);
                // Same pattern as Start: lock, set STOP, restart the mode timer, then send ZMSP
                // and return only the send result.
                CurrentMode = CurrentModeType.STOP;
            }
            finally
            {
                System.Threading.Monitor.Exit(myLock);
            }
            

            BeginModeTime = DateTime.Now;

            return m_connector.SendCommand("ZMSP");
        }

        /// <summary>
        /// Fore the instrument into sleep mode
        /// </summary>
        /// <returns></returns>
        public override bool Sleep()
        {

            try
            {
                System.Threading.Monitor.Enter(myLock);
                // Same pattern as Start with SLEEP and the ZMSL command; the local mode changes
                // even if the command is not delivered.
                CurrentMode = CurrentModeType.SLEEP;
            }
            finally
            {
                System.Threading.Monitor.Exit(myLock);
            }
            

            BeginModeTime = DateTime.Now;

            return m_connector.SendCommand("ZMSL");
        }


        /// <summary>
        /// SetCapLenMode - XPB don't have this function
        /// </summary>
        /// <returns></returns>
        public override bool SetCapLenMode()
        {
            // Not supported on this instrument: SetCapLenMode and SetBakeMode return false without
            // sending anything.
            return false;
        }

        /// <summary>
        /// SetBakeMode - XPB does not have this function
        /// </summary>
        /// <returns></returns>
        public override bool SetBakeMode()
        {
            return false;
        }

        /// <summary>
        /// Query the current status
        /// </summary>
        /// <param name="eType"></param>
        /// <returns></returns>
        public override bool QueryCurrentState(out CurrentModeType eType)
        {
            // With no live connection the cached CurrentMode is handed back with false, so callers
            // still receive the last known or last requested mode.
            if (m_connector == null || m_connector.bConnected == false)
            {
                eType = CurrentMode;
                return false;
            }

            string str;
            if (m_connector.Query("ZMOD?", out str) == false)
            {
                eType = CurrentMode;
                return false;
            }

            int nMode;
            // The reply must parse as a plain integer; otherwise the cached mode is returned with
            // false and CurrentMode is not changed.
            if (int.TryParse(str, out nMode) == false)
            {
                eType = CurrentMode;
                return false;
            }

            // The integer is cast straight to CurrentModeType with no range check and replaces the
            // cached mode, so a number with no named member is stored as it is.
            CurrentMode = (CurrentModeType)nMode;

            eType = CurrentMode;

            return true;
        }



        /// <summary>
        /// QueryCurrentFirmwareVersion
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public override bool QueryCurrentFirmwareVersion(out string str)
        {
            // Unsupported query: returns false with the out value set to the text Not implemented,
            // without contacting the instrument.
            str = "Not implemented";
            return false;
        }

        /// <summary>
        /// QueryIfHeaterOptionInstalled
        /// </summary>
        /// <param name="bInstalled"></param>
        /// <returns></returns>
        public override bool QueryIfHeaterOptionInstalled(out bool bInstalled)
        {
            // Unsupported queries here and below return false and set their out value to false, so
            // callers can ignore it.
            bInstalled = false;
            return false;
        }

        /// <summary>
        /// QueryCurrentPumpUp
        /// 
        /// </summary>
        /// <param name="bUp"></param>
        /// <returns></returns>
        public override bool QueryCurrentPumpUp(out bool bUp)
        {
            bUp = false;
            return false;
        }
        #endregion

        #region Special functions in this class

        /// <summary>
        /// Query the value of the bypass line pressure
        /// </summary>
        /// <param name="fValue">the value in Torr readback </param>
        /// <returns>TRUE: if success</returns>
        public override bool QueryBypassLinePressure(out double fValue)
        {
            // When disconnected the out value is 0.0 but BypassLinePressure keeps its previous
            // value; a failed query, by contrast, resets the cached value to 0.0.
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0.0;
                return false;
            }

            string strValue;
            if (m_connector.Query("ZQAD?2", out strValue) == false)
            {
                fValue = 0.0;
                BypassLinePressure = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                // With checksums on, ValidateCheckSumDouble checks the reply against the prefix
                // ZQAD and extracts the number; the ?2 suffix of the command is not part of the
                // compared prefix.
                if (bCheckSum == true)
                {
                    bParsed = this.ValidateCheckSumDouble("ZQAD", strValue, out fValue);
                }
                else
                {
                    fValue = Double.Parse(strValue);
                    bParsed = true;
                }
                // The instrument's number is scaled by 1e-6, so a reply of 2500000 gives 2.5; a
                // failed checksum leaves fValue at 0.0 and the product stays 0.0 with false
                // returned.
                fValue = fValue * 1e-6;
                
            }
            catch (System.Exception)
            {
                // Parse errors and any exception from the checksum substrings land here and give
                // 0.0 with false.
                fValue = 0.0;
                bParsed = false;
            }

            // The cache receives the same value as the caller, including the 0.0 written after a
            // parse or checksum failure.
            BypassLinePressure = fValue;

            return bParsed;
        }

        /// <summary>
        /// Query the value of the backing line pressure
        /// </summary>
        /// <param name="fValue">the value in Torr readback </param>
        /// <returns>TRUE: if success</returns>
        public override bool QueryBackingLinePressure(out double fValue)
        {
            // fValue is preset to 0.0, so the early return needs no assignment; the rest matches
            // QueryBypassLinePressure but uses the ZQAD?0 command and BackingLinePressure.
            fValue = 0.0;
            if (m_connector == null || m_connector.bConnected == false)
            {
                return false;
            }

            string strValue;
            if (m_connector.Query("ZQAD?0", out strValue) == false)
            {
                fValue = 0.0;
                BackingLinePressure = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum == true)
                {
                    bParsed = this.ValidateCheckSumDouble("ZQAD", strValue, out fValue);
                }
                else
                {
                    fValue = Double.Parse(strValue);
                    bParsed = true;
                }
                fValue = fValue * 1e-6;
            }
            catch (System.Exception)
            {
                fValue = 0.0;
                bParsed = false;
            }

            BackingLinePressure = fValue;

            return bParsed;
        }

        /// <summary>
        /// Query the value of the Chamber pressure
        /// </summary>
        /// <param name="fValue">the value in Torr readback </param>
        /// <returns>TRUE: if success</returns>
        public override bool QueryChamberPressure(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0.0;
                return false;
            }

            string str;
            // Same read as the other pressures with the ZQAD?3 command; a failed query resets
            // ChamberPressure to 0.0.
            if (m_connector.Query("ZQAD?3", out str) == false)
            {
                fValue = 0.0;
                ChamberPressure = fValue;
                return false;
            }

            
            bool bParsed;
            try
            {
                if (bCheckSum == true)
                {
                    bParsed = this.ValidateCheckSumDouble("ZQAD", str, out fValue);
                }
                else
                {
                    fValue = Double.Parse(str);
                    bParsed = true;
                }
                // Same 1e-6 scaling: a reply of 75000 becomes 0.075.
                fValue = fValue * 1e-6;
                
            }
            catch (System.Exception)
            {
                fValue = 0.0;
                bParsed = false;
            }
            ChamberPressure = fValue;
            
            return bParsed;
        }

        /// <summary>
        /// Query the Turbo pump rotation speed
        /// </summary>
        /// <param name="fValue"></param>
        /// <returns></returns>
        public override bool QueryTPRPM(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0;
                return false;
            }

            string str;
            // The ZQHZ? reply is parsed like the pressures but without the 1e-6 scaling.
            if (m_connector.Query("ZQHZ?", out str) == false)
            {
                fValue = 0;
                TPRPM = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum == true)
                {
                    bParsed = this.ValidateCheckSumDouble("ZQHZ", str, out fValue);
                }
                else
                {
                    fValue = Double.Parse(str);
                    bParsed = true;
                }
            }
            catch (System.Exception)
            {
                fValue =0;
                bParsed = false;
            }

            // Only the cached TPRPM is multiplied by 3/50: a reply of 1000 stores 60 there, while
            // the out parameter keeps 1000.
            TPRPM = fValue * 3 / 50;
            return bParsed;
        }

        /// <summary>
        /// Query the Turbo pump current drawn
        /// </summary>
        /// <param name="fValue"></param>
        /// <returns></returns>
        public override bool QueryTPCurrent(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0;
                return false;
            }

            string str;
            // ZQCU? is parsed the same way with no scaling, and the value goes unchanged to both
            // the out parameter and TPCurrent.
            if (m_connector.Query("ZQCU?", out str) == false)  
            {
                fValue = 0;
                TPCurrent = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum == true)
                {
                    bParsed = this.ValidateCheckSumDouble("ZQCU", str, out fValue);
                }
                else
                {
                    fValue =Double.Parse(str);
                    bParsed = true;
                }
            }
            catch (System.Exception)
            {
                fValue = 0;
                bParsed = false;
            }

            TPCurrent = fValue;
            return bParsed;
        }

        /// <summary>
        /// Query the Turbo pump temperature
        /// </summary>
        /// <param name="fValue"></param>
        /// <returns></returns>
        public override bool QueryTPTemperature(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0;
                return false;
            }

            string str;
            // Same read pattern as QueryTPCurrent with ZQTT?; the unscaled value is cached in
            // TPTemperature.
            if (m_connector.Query("ZQTT?", out str) == false)
            {
                fValue = 0;
                TPTemperature = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum == true)
                {
                    bParsed = this.ValidateCheckSumDouble("ZQTT", str, out fValue);
                }
                else
                {
                    fValue = Double.Parse(str);
                    bParsed = true;
                }
            }
            catch (System.Exception)
            {
                fValue = 0;
                bParsed = false;
            }

            TPTemperature = fValue;
            return bParsed;
        }

        /// <summary>
        /// Query the Capillary temperature
        /// </summary>
        /// <param name="fValue"></param>
        /// <returns></returns>
        public override bool QueryCapillaryTemperature(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0;
                return false;
            }

            string str;
            // Same read pattern with ZQTD?, cached in CapillaryTemperature; QueryHeaterState also
            // reads ZQTD? through HelperQueryState.
            if (m_connector.Query("ZQTD?", out str) == false)
            {
                fValue = 0;
                CapillaryTemperature = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum == true)
                {
                    bParsed = this.ValidateCheckSumDouble("ZQTD", str, out fValue);
                }
                else
                {
                    fValue = Double.Parse(str);
                    bParsed = true;
                }
            }
            catch (System.Exception)
            {
                fValue = 0;
                bParsed = false;
            }

            CapillaryTemperature = fValue;
            return bParsed;
        }

        /// <summary>
        /// Query the chamber temperature
        /// </summary>
        /// <param name="fValue"></param>
        /// <returns></returns>
        public override bool QueryChamberTemperature(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0;
                return false;
            }

            string str;
            // Same read pattern with ZQTB?, cached in ChamberTemperature.
            if (m_connector.Query("ZQTB?", out str) == false)
            {
                fValue = 0;
                ChamberTemperature = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum == true)
                {
                    bParsed = this.ValidateCheckSumDouble("ZQTB", str, out fValue);
                }
                else
                {
                    fValue = Double.Parse(str);
                    bParsed = true;
                }
            }
            catch (System.Exception)
            {
                fValue = 0;
                bParsed = false;
            }

            ChamberTemperature = fValue;
            return bParsed;
        }

        /// <summary>
        /// Query the sample line temperature
        /// </summary>
        /// <param name="fValue"></param>
        /// <returns></returns>
        public override bool QuerySampleLineTemperature(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0;
                return false;
            }

            string str;
            // Same read pattern with ZQTC?, cached in SampleLineTemperature; QueryHeaterState
            // reads ZQTC? too and treats 255 there, together with 255 from ZQTD?, as a missing
            // heater.
            if (m_connector.Query("ZQTC?", out str) == false)
            {
                fValue = 0;
                SampleLineTemperature = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum == true)
                {
                    bParsed = this.ValidateCheckSumDouble("ZQTC", str, out fValue);
                }
                else
                {
                    fValue = Double.Parse(str);
                    bParsed = true;
                }
            }
            catch (System.Exception)
            {
                fValue = 0;
                bParsed = false;
            }

            SampleLineTemperature = fValue;
            return bParsed;
        }

        /// <summary>
        /// Query the elbow temperature
        /// </summary>
        /// <param name="fValue"></param>
        /// <returns></returns>
        public override bool QueryElbowTemperature(out double fValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0;
                return false;
            }

            string str;
            // Same read pattern with ZQTA?, cached in ElbowTemperature.
            if (m_connector.Query("ZQTA?", out str) == false)
            {
                fValue = 0;
                ElbowTemperature = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum == true)
                {
                    bParsed = this.ValidateCheckSumDouble("ZQTA", str, out fValue);
                }
                else
                {
                    fValue = Double.Parse(str);
                    bParsed = true;
                }
            }
            catch (System.Exception)
            {
                fValue = 0;
                bParsed = false;
            }

            ElbowTemperature = fValue;
            return bParsed;
        }

        /// <summary>
        /// QueryDP1SetVoltage
        /// </summary>
        /// <param name="fValue"></param>
        /// <returns></returns>
        public override bool QueryDP1SetVoltage(out double fValue)
        {
            // Not supported: QueryDP1SetVoltage and QueryDP2SetVoltage return 0 with false and
            // send nothing.
            fValue = 0;
            return false;
        }

        /// <summary>
        /// QueryDP2SetVoltage
        /// </summary>
        /// <param name="fValue"></param>
        /// <returns></returns>
        public override bool QueryDP2SetVoltage(out double fValue)
        {
            fValue = 0;
            return false;
        }

        /// <summary>
        /// QueryAutoSampleValve
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool QueryAutoSampleValve(out ComponentState state)
        {
            int nState;
            // HelperQueryState leaves -1 when it cannot query, so a failed read falls into the
            // last branch, records NOT_INSTALLED and returns false.
            bool bSuccess = HelperQueryState("ZPAS?", out nState);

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

            // The out parameter always reflects the freshly written cache, even when bSuccess is
            // false.
            state = _AutoSampleValveState;
            return bSuccess;
        }

        /// <summary>
        /// Set the value of atuo sample valve
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool SetAutoSampleValve(ComponentState state)
        {
            // OFF sends ZPAS0, ON sends ZPAS1 and any other state sends ZPAS2;
            // QueryAutoSampleValve turns a reading of 2 into NOT_INSTALLED.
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
            string strCommand = "ZPAS" + nState.ToString();
            return HelperSetState(strCommand);

        }

        /// <summary>
        /// SetEXTCM
        /// </summary>
        /// <param name="nValue"></param>
        /// <returns></returns>
        public override bool SetEXTCM(int nValue)
        {
            // The integer is appended unchecked, so 5 sends ZPCR5; ExtCMValue and ExtCMState
            // change only when QueryEXTCM reads the value back.
            string strCommand = "ZPCR" + nValue.ToString();

            return HelperSetState(strCommand);
        }

        /// <summary>
        /// QueryEXTCM
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool QueryEXTCM(out ComponentState state)
        {
            int nState = 0;
            bool bSuccess = HelperQueryState("ZPCR?", out nState);

            // Any positive reading counts as ON and is kept in ExtCMValue; 0, or the -1 of a
            // failed query, means NOT_INSTALLED and is stored in ExtCMValue as it is.
            if (nState > 0)
            {
                _ExtCMState = ComponentState.ON;
            }
            else
            {
                _ExtCMState = ComponentState.NOT_INSTALLED;
            }
            ExtCMValue = nState;

            state = _ExtCMState;
            return bSuccess;
        }

        /// <summary>
        /// QueryMSVOpenSafety
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool QueryMSVOpenSafety(out ComponentState state)
        {
            int nState = 0;
            // ZCMC? is read with the usual 0 OFF, 1 ON, otherwise NOT_INSTALLED mapping.
            bool bSuccess = HelperQueryState("ZCMC?", out nState);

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
            return bSuccess;
        }

        /// <summary>
        /// QueryAutoVent
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool QueryAutoVent(out ComponentState state)
        {
            int nState;
            // ZPAV? uses the same three-way mapping as the auto sample valve, so a failed read
            // also ends as NOT_INSTALLED.
            bool bSuccess = HelperQueryState("ZPAV?", out nState);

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
            return bSuccess;
        }

        /// <summary>
        /// SetAutoVent
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool SetAutoVent(ComponentState state)
        {
            // OFF sends ZPAV0, ON sends ZPAV1 and any other state sends ZPAV2.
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
            string strCommand = "ZPAV" + nState.ToString();
            return HelperSetState(strCommand);

        }

        /// <summary>
        /// QueryMultipleInlet
        /// </summary>
        /// <param name="inlet"></param>
        /// <returns></returns>
        public override bool QueryMultipleInlet(out int inlet)
        {
            string str;
            bool bSuccess = false;
            
            int value = 0;
            try
            {
                // No connection check is made here; if m_connector is null the resulting exception
                // is caught below and gives inlet 0 with false.
                if (m_connector.Query("ZCMI?", out str) == false)
                {
                    value = 0;
                    nInlet = value;
                    inlet = value;
                    return false;
                }
                // With checksums on the reply must carry the ZCMI prefix; a failed check returns
                // false but still writes the 0 it produced into inlet and nInlet and into the
                // state mapping below.
                if (bCheckSum == true)
                {
                    bSuccess = this.ValidateCheckSumInteger("ZCMI", str, out value);
                }
                else
                {
                    value = int.Parse(str);
                    bSuccess = true;
                }
                inlet = value;
                nInlet = value;

                // The reply is one-based: below 1 means NOT_INSTALLED, 17 means UNDEFINED, and
                // inlet n maps to enum value 16 + n, so a reply of 3 stores value 19.
                if (nInlet < 1)
                {
                    _MultipleInletState = ComponentState.NOT_INSTALLED;
                }
                else
                {
                    if (nInlet == 17)
                    {
                        _MultipleInletState = ComponentState.UNDEFINED;
                    }
                    else
                    {
                        _MultipleInletState = (ComponentState)(17 + inlet - 1);
                    }
                }
            }
            catch (System.Exception)
            {
                // A parse failure zeroes both outputs but leaves _MultipleInletState at its
                // previous value.
                inlet = 0;
                nInlet = 0;
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// SetMultipleInlet
        /// </summary>
        /// <param name="inlet"></param>
        /// <returns></returns>
        public override bool SetMultipleInlet(int inlet)
        {
            // The argument is zero-based: inlet 2 sends ZCMI3 and caches enum value 19, the same
            // value QueryMultipleInlet stores for a reply of 3; the cache is written before
            // sending, so it changes even if the send fails.
            string strCommand = "ZCMI" + (inlet + 1).ToString();
            _MultipleInletState = (ComponentState)(17 + inlet);
            return HelperSetState(strCommand);
        }

        /// <summary>
        /// QueryTurboPumpValveVent
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool QueryTurboPumpValveVent(out ComponentState state)
        {
            int nState = 0;
            // ZCVV? uses the 0 OFF, 1 ON, otherwise NOT_INSTALLED mapping.
            bool bSuccess = HelperQueryState("ZCVV?", out nState);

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
            return bSuccess;
        }

        /// <summary>
        /// SetTurboPumpValveVent
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override  bool SetTurboPumpValveVent(ComponentState state)
        {
            // Only ON sends ZCVV1; OFF and every other state keep the initial 0 and send ZCVV0.
            int nState = 0;
            if (state == ComponentState.OFF)
            {
                nState = 0;
            }
            else if (state == ComponentState.ON)
            {
                nState = 1;
            }

            string strCommand = "ZCVV" + nState.ToString();
            return HelperSetState(strCommand);

        }

        /// <summary>
        /// QueryBypassPumpState
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool QueryBypassPumpState(out ComponentState state)
        {
            // Answered locally: the bypass pump is reported NOT_INSTALLED with success and nothing
            // is sent, so it never lowers the result of QueryAllStates.
            state = ComponentState.NOT_INSTALLED;
            _BypassPumpState = ComponentState.NOT_INSTALLED;
            return true;
        }

        /// <summary>
        /// SetBypassPumpState
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool SetBypassPumpState(ComponentState state)
        {
            // OFF sends ZCBP0; any other state, including IDLE, is sent as ZCBP1.
            int nState = 0;
            if (state == ComponentState.OFF)
            {
                nState = 0;
            }
            else
            {
                nState = 1;//IDLE force to ON
            }
            string strCommand = "ZCBP" + nState.ToString();
            return HelperSetState(strCommand);
        }

        /// <summary>
        /// QueryRoughingPumpState
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool QueryRoughingPumpState(out ComponentState state)
        {
            int nState = 0;
            // 0 maps to OFF, 1 to ON, 2 to IDLE, and anything else, including the -1 of a failed
            // query, to TRANSITION.
            bool bSuccess = HelperQueryState("ZCRP?", out nState);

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
            return bSuccess;
        }

        /// <summary>
        /// SetRoughingPumpState
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool SetRoughingPumpState(ComponentState state)
        {
            // Mirrors the query mapping: OFF sends 0, ON 1 and every other state 2, so TRANSITION
            // or NOT_INSTALLED passed in is sent as the idle value.
            int nState = 0;
            if (state == ComponentState.OFF)
            {
                nState = 0;
            }
            else if (state == ComponentState.ON)
            {
                nState = 1;
            }
            else  //RP_IDLE
            {
                nState = 2;
            }

            string strCommand = "ZCRP" + nState.ToString();
            return HelperSetState(strCommand);
        }

        /// <summary>
        /// QueryTPState
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool QueryTPState(out ComponentState state)
        {
            int nState = 0;
            // Same four-way mapping as the roughing pump, read with ZCTP?.
            bool bSuccess = HelperQueryState("ZCTP?", out nState);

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
            return bSuccess;
        }

        /// <summary>
        /// SetTPState
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool SetTPState(ComponentState state)
        {
            // OFF sends ZCTP0, ON ZCTP1 and every other state ZCTP2.
            int nState = 0;
            if (state == ComponentState.OFF)
            {
                nState = 0;
            }
            else if (state == ComponentState.ON)
            {
                nState = 1;
            }
            else //TP_IDLE
            {
                nState = 2;
            }

            string strCommand = "ZCTP" + nState.ToString();
            return HelperSetState(strCommand);
        }

        /// <summary>
        /// QueryBVState
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool QueryBVState(out ComponentState state)
        {
            int nState = 0;
            // Valves have no idle reading: 0 is OFF, 1 is ON and any other value, including -1, is
            // TRANSITION.
            bool bSuccess = HelperQueryState("ZCBV?", out nState);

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
            return bSuccess;
        }

        /// <summary>
        /// SetBVState
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool SetBVState(ComponentState state)
        {
            // OFF sends ZCBV0; IDLE or any other state is sent as ZCBV1.
            int nState = 0;
            if (state == ComponentState.OFF)
            {
                nState = 0;
            }
            else
            {
                nState = 1;//IDLE force to ON
            }
            string strCommand = "ZCBV" + nState.ToString();
            return HelperSetState(strCommand);
        }

        /// <summary>
        /// QuerySVState
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool QuerySVState(out ComponentState state)
        {
            int nState = 0;
            // Same mapping as the bypass valve, read with ZCSV?.
            bool bSuccess = HelperQueryState("ZCSV?", out nState);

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
            return bSuccess;
        }

        /// <summary>
        /// SetSVState
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool SetSVState(ComponentState state)
        {
            // OFF sends ZCSV0; every other state is sent as ZCSV1.
            int nState = 0;
            if (state == ComponentState.OFF)
            {
                nState = 0;
            }
            else
            {
                nState = 1;//IDLE force to ON
            }
            string strCommand = "ZCSV" + nState.ToString();
            return HelperSetState(strCommand);
        }

        /// <summary>
        /// QueryIGState
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool QueryIGState(out ComponentState state)
        {
            int nState = 0;
            // 2 maps to DEGAS and any other unknown value, including -1, to TRANSITION;
            // SetIGFilamentState checks this cached _IGState before switching filaments.
            bool bSuccess = HelperQueryState("ZCIG?", out nState);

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
            return bSuccess;
        }

        /// <summary>
        /// SetIGState
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool SetIGState(ComponentState state)
        {
            // OFF, ON and DEGAS map to 0, 1 and 2; any other state keeps the initial 0 and is sent
            // as ZCIG0.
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

            string strCommand = "ZCIG" + nState.ToString();
 
            return HelperSetState(strCommand);
        }

        /// <summary>
        /// QueryIGFilamentState
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool QueryIGFilamentState(out ComponentState state)
        {
            int nState;
            // HelperQueryInteger parses the reply directly and returns 0 on failure, so a failed
            // read still caches FILAMENT1 while returning false; values other than 0 or 1 leave
            // the cache unchanged and report failure.
            bool bSuccess = HelperQueryInteger("ZPFL?", out nState);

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
                bSuccess = false;
            }

            state = _IGFilamentState;
            return bSuccess;
        }

        /// <summary>
        /// SetIGFilamentState
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool SetIGFilamentState(ComponentState state)
        {
            int nState = 0;
            // Only FILAMENT1 and FILAMENT2 are accepted; any other state returns false before
            // anything is sent.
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
            // If the cached gauge state is ON, the gauge is switched off first and the method
            // waits up to 15000 ms while _IGState still reads ON, then sends the filament command.
            if (_IGState == ComponentState.ON)
            {
                bRestoreIG = true;
                SetIGState(ComponentState.OFF);
                DateTime beginTime = DateTime.Now;
                TimeSpan interval = DateTime.Now - beginTime;
                
                while ((interval.TotalMilliseconds < 15000)&&(_IGState == ComponentState.ON))
                    interval = DateTime.Now - beginTime;
            }

            string strCommand = "ZPFL" + nState.ToString();
            bool bRet = HelperSetState(strCommand);
            if (bRestoreIG)
            {
                // The gauge is switched back on whatever the filament command returned; only the
                // ZPFL result is returned, and the two SetIGState results are not reported.
                SetIGState(ComponentState.ON);
            }
            return bRet;
        }

        /// <summary>
        /// QueryRGAState
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool QueryRGAState(out ComponentState state)
        {
            int nState = 0;
            // Same three-way mapping as the valves, read with ZCRG?.
            bool bSuccess = HelperQueryState("ZCRG?", out nState);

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
            return bSuccess;
        }

        /// <summary>
        /// SetRGAState
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool SetRGAState(ComponentState state)
        {
            // OFF sends ZCRG0; every other state is sent as ZCRG1.
            int nState = 0;
            if (state == ComponentState.OFF)
            {
                nState = 0;
            }
            else
            {
                nState = 1;//IDLE force to ON
            }
            string strCommand = "ZCRG" + nState.ToString();
            return HelperSetState(strCommand);
        }

        /// <summary>
        /// QueryHeaterState
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool QueryHeaterState(out ComponentState state)
        {
            int nState_1;
            int nState_2 = 0;
            int nState_3 = 0;

            bool bSuccess = false;
            // All three reads have to succeed and && stops at the first failure; on failure OFF is
            // returned with false and _SampleHeaterState is not changed.
            bSuccess = this.HelperQueryState("ZQTC?", out nState_1);
            bSuccess = bSuccess && this.HelperQueryState("ZQTD?", out nState_2);
            bSuccess = bSuccess && this.HelperQueryState("ZCHT?", out nState_3);
            if (bSuccess == false)
            {
                state = ComponentState.OFF;
                return false;
            }

            // Both temperature readings at 255 mean NOT_INSTALLED; otherwise ZCHT? 0 gives OFF and
            // 2 gives ON, and any other value keeps the previous cached state. Readings 255 and 40
            // with ZCHT? at 2 yield ON.
            if (nState_1 == 255 && nState_2 == 255)
            {
                _SampleHeaterState = ComponentState.NOT_INSTALLED;
            }
            else if (nState_3 == 0)
            {
                _SampleHeaterState = ComponentState.OFF;
            }
            else if (nState_3 == 2)
            {
                _SampleHeaterState = ComponentState.ON;
            }

            state = _SampleHeaterState;
            // Once all three reads worked the method returns true even if the heater reading
            // matched none of the branches.
            return true;
        }

        /// <summary>
        /// SetHeaterState
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool SetHeaterState(ComponentState state)
        {
            // Any state other than OFF sends ZCHT2, the same value QueryHeaterState reads as ON.
            int nState = 0;
            if (state == ComponentState.OFF)
            {
                nState = 0;
            }
            else
            {
                nState = 2;
            }
            string strCommand = "ZCHT" + nState.ToString();
            return HelperSetState(strCommand);
        }

        /// <summary>
        /// QueryAux1State
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool QueryAux1State(out ComponentState state)
        {
            // Not supported: the two auxiliary outputs report OFF with false and their setters
            // return false without sending anything.
            state = ComponentState.OFF;
            return false;
        }

        /// <summary>
        /// SetAux1State
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool SetAux1State(ComponentState state)
        {
            return false;
        }

        /// <summary>
        /// QueryAux2State
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool QueryAux2State(out ComponentState state)
        {
            state = ComponentState.OFF;
            return false;
        }

        /// <summary>
        /// SetAux2State
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool SetAux2State(ComponentState state)
        {
            return false;
        }

        /// <summary>
        /// QueryCheckSum
        /// </summary>
        /// <param name="bValue"></param>
        /// <returns></returns>
        public override  bool QueryCheckSum(out bool bValue)
        {
            if (m_connector == null || m_connector.bConnected == false)
            {
                bValue = false;
                return false;
            }

            string str;
            // ZCCS? is read before the checksum mode is known, so both reply forms are accepted: a
            // single character is parsed as a plain digit and anything longer is validated with
            // the ZCCS prefix.
            bool bSuccess = m_connector.Query("ZCCS?", out str);

            bValue = false;
            try
            {
                if (bSuccess == true)
                {
                    // Any nonzero value means checksums are on: a one-character reply of 1 sets
                    // bValue true.
                    if (str.Length == 1)
                        bValue = int.Parse(str) == 0 ? false : true;
                    else
                    {
                        int ivalue;
                        if (this.ValidateCheckSumInteger("ZCCS", str, out ivalue))
                            bValue = ivalue == 0 ? false : true;
                        else
                        {
                            bValue = false;
                            // A reply that fails the checksum check returns false at once with
                            // bValue false.
                            return false;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                bValue = false;
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// SetCheckSum
        /// </summary>
        /// <param name="bValue"></param>
        /// <returns></returns>
        public override  bool SetCheckSum(bool bValue)
        {
            if (m_connector == null)
                return false;

            // true sends ZCCS1 and false ZCCS0; the local bCheckSum flag that the query methods
            // consult is not changed by this method.
            int value = bValue ? 1 : 0;
            string str = string.Format("ZCCS{0}", value);

            if (m_connector.SendCommand(str) == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// SetBakingTime
        /// </summary>
        /// <param name="nValue"></param>
        /// <returns></returns>
        public override bool SetBakingTime(int nValue)
        {
            // The number is appended unchecked, so 30 sends ZPBT30; _BakingTime changes only
            // through QueryBakingTime.
            string strCommand = "ZPBT" + nValue.ToString();
            return HelperSetState(strCommand);
        }

        /// <summary>
        /// QueryBakingTime
        /// </summary>
        /// <param name="nValue"></param>
        /// <returns></returns>
        public override bool QueryBakingTime(out int nValue)
        {
            // The cache is written only when the read succeeds; on failure nValue is 0 from
            // HelperQueryInteger but _BakingTime keeps its old value.
            if (HelperQueryInteger("ZPBT?", out nValue) == true)
            {
                _BakingTime = nValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// SetElbowBakingTemperature
        /// </summary>
        /// <param name="nValue"></param>
        /// <returns></returns>
        public override bool SetElbowBakingTemperature(int nValue)
        {
            // Baking setpoints use ZPTB with a selector before the comma, 0 for the elbow and 1
            // for the chamber: 120 for the elbow sends ZPTB0,120.
            string strCommand = "ZPTB0," + nValue.ToString();
            return HelperSetState(strCommand);
        }

        /// <summary>
        /// QueryElbowBakingTemperature
        /// </summary>
        /// <param name="nValue"></param>
        /// <returns></returns>
        public override bool QueryElbowBakingTemperature(out int nValue)
        {
            // ZPTB?0 reads the elbow baking setpoint back; _ElbowBakingTemperature changes only on
            // a successful read.
            if (HelperQueryInteger("ZPTB?0", out nValue) == true)
            {
                _ElbowBakingTemperature = nValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// SetChamberBakingTemperature
        /// </summary>
        /// <param name="nValue"></param>
        /// <returns></returns>
        public override bool SetChamberBakingTemperature(int nValue)
        {
            // Same command as the elbow setpoint with selector 1, so 150 sends ZPTB1,150.
            string strCommand = "ZPTB1," + nValue.ToString();
            return HelperSetState(strCommand);
        }

        /// <summary>
        /// QueryChamberBakingTemperature
        /// </summary>
        /// <param name="nValue"></param>
        /// <returns></returns>
        public override bool QueryChamberBakingTemperature(out int nValue)
        {
            nValue = 0;
            // The preset 0 is overwritten by HelperQueryInteger on every path; the cache changes
            // only on success.
            if (HelperQueryInteger("ZPTB?1", out nValue) == true)
            {
                _ChamberBakingTemperature = nValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// SetElbowHeatingTemperature
        /// </summary>
        /// <param name="nValue"></param>
        /// <returns></returns>
        public override bool SetElbowHeatingTemperature(int nValue)
        {
            // Heating setpoints use ZPTH with selector 0 for the elbow, 1 for the chamber, 2 for
            // the sample line and 3 for the capillary: 80 for the elbow sends ZPTH0,80.
            string strCommand = "ZPTH0," + nValue.ToString();
            return HelperSetState(strCommand);
        }

        /// <summary>
        /// QueryElbowHeatingTemperature
        /// </summary>
        /// <param name="nValue"></param>
        /// <returns></returns>
        public override bool QueryElbowHeatingTemperature(out int nValue)
        {
            nValue = 0;
            // ZPTH?0 reads the elbow heating setpoint; the cache is written only when the read
            // succeeds.
            if (HelperQueryInteger("ZPTH?0", out nValue) == true)
            {
                _ElbowHeatingTemperature = nValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// SetChamberHeatingTemperature
        /// </summary>
        /// <param name="nValue"></param>
        /// <returns></returns>
        public override bool SetChamberHeatingTemperature(int nValue)
        {
            string strCommand = "ZPTH1," + nValue.ToString();
            // Selector 1 addresses the chamber heating setpoint.
            return HelperSetState(strCommand);
        }

        /// <summary>
        /// QueryChamberHeatingTemperature
        /// </summary>
        /// <param name="nValue"></param>
        /// <returns></returns>
        public override bool QueryChamberHeatingTemperature(out int nValue)
        {
            nValue = 0;
            // ZPTH?1 reads the chamber heating setpoint back.
            if (HelperQueryInteger("ZPTH?1", out nValue) == true)
            {
                _ChamberHeatingTemperature = nValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// SetSampleHeatingTemperature
        /// </summary>
        /// <param name="nValue"></param>
        /// <returns></returns>
        public override bool SetSampleHeatingTemperature(int nValue)
        {
            string strCommand = "ZPTH2," + nValue.ToString();
            // Selector 2 addresses the sample heating setpoint.
            return HelperSetState(strCommand);
        }

        /// <summary>
        /// QuerySampleHeatingTemperature
        /// </summary>
        /// <param name="nValue"></param>
        /// <returns></returns>
        public override bool QuerySampleHeatingTemperature(out int nValue)
        {
            nValue = 0;
            // ZPTH?2 reads the sample heating setpoint back.
            if (HelperQueryInteger("ZPTH?2", out nValue) == true)
            {
                _SampleHeatingTemperature = nValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// SetCapillaryHeatingTemperature
        /// </summary>
        /// <param name="nValue"></param>
        /// <returns></returns>
        public override bool SetCapillaryHeatingTemperature(int nValue)
        {
            string strCommand = "ZPTH3," + nValue.ToString();
            // Selector 3 addresses the capillary heating setpoint.
            return HelperSetState(strCommand);
        }

        /// <summary>
        /// QueryCapillaryHeatingTemperature
        /// </summary>
        /// <param name="nValue"></param>
        /// <returns></returns>
        public override bool QueryCapillaryHeatingTemperature(out int nValue)
        {
            nValue = 0;
            // ZPTH?3 reads the capillary heating setpoint back.
            if (HelperQueryInteger("ZPTH?3", out nValue) == true)
            {
                _CapillaryHeatingTemperature = nValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// QueryBPConrolVoltage
        /// </summary>
        /// <param name="fValue"></param>
        /// <returns></returns>
        public override bool QueryBPConrolVoltage(out double fValue)
        {
            // Not supported: the control-voltage methods return false without contacting the
            // instrument, so QueryAllVoltages, which calls only the two control-voltage queries,
            // always returns false.
            fValue = 0;
            return false;
        }

        /// <summary>
        /// SetBPControlVoltage
        /// </summary>
        /// <param name="fValue"></param>
        /// <returns></returns>
        public override bool SetBPControlVoltage(double fValue)
        {
            return false;
        }


        /// <summary>
        /// QueryRPConrolVoltage
        /// </summary>
        /// <param name="fValue"></param>
        /// <returns></returns>
        public override bool QueryRPConrolVoltage(out double fValue)
        {
            fValue = 0;
            return false;
        }

        /// <summary>
        /// SetRPControlVoltage
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public override bool SetRPControlVoltage(double Value)
        {
            return false;
        }

        /// <summary>
        /// QueryRS232BaudRate
        /// </summary>
        /// <param name="nValue"></param>
        /// <returns></returns>
        public override bool QueryRS232BaudRate(out int nValue)
        {
            // Not supported: the RS232 baud rate methods return 0 or false and send nothing.
            nValue = 0;
            return false;
        }

        /// <summary>
        /// SetRS232BaudRate
        /// </summary>
        /// <param name="nValue"></param>
        /// <returns></returns>
        public override bool SetRS232BaudRate(int nValue)
        {
            return false;
        }

        /// <summary>
        /// QueryIP
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public override bool QueryIP(out string str)
        {
            string strValue = "";
            str = strValue;
            // The trimmed reply is kept only if IPAddress.Parse accepts it; the parsed object is
            // discarded. On any failure the out string stays empty and IP keeps its old value.
            if (HelperQueryString("ZPIP?", out strValue) == false)
            {
                return false;
            }
            try
            {
                System.Net.IPAddress ipAddress = System.Net.IPAddress.Parse(strValue);
                str = strValue;
                IP = strValue;
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// SetIP
        /// </summary>
        /// <param name="IP"></param>
        /// <returns></returns>
        public override bool SetIP(string IP)
        {
            // The address text is appended with no separator and is not checked before sending.
            string strCommand = "ZPIP" + IP;
            return HelperSetState(strCommand);
        }

        /// <summary>
        /// QuerySubnetMask
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public override bool QuerySubnetMask(out string str)
        {
            string strValue = "";
            str = strValue;
            // Same handling as QueryIP with ZPSM?, cached in SubnetMask only when the reply parses
            // as an address.
            if (HelperQueryString("ZPSM?", out strValue) == false)
            {
                return false;
            }
            try
            {
                System.Net.IPAddress ipAddress = System.Net.IPAddress.Parse(strValue);
                str = strValue;
                SubnetMask = strValue;
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// SetSubnetMask
        /// </summary>
        /// <param name="mask"></param>
        /// <returns></returns>
        public override bool SetSubnetMask(string mask)
        {
            // The mask text is appended directly after ZPSM without being checked.
            string strCommand = "ZPSM" + mask;
            return HelperSetState(strCommand);
        }

        /// <summary>
        /// QueryGateway
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public override bool QueryGateway(out string str)
        {
            string strValue = "";
            str = strValue;
            // Same handling as QueryIP with ZPGW?, cached in Gateway only when the reply parses as
            // an address.
            if (HelperQueryString("ZPGW?", out strValue) == false)
            {
                return false;
            }
            try
            {
                System.Net.IPAddress ipAddress = System.Net.IPAddress.Parse(strValue);
                str = strValue;
                Gateway = strValue;
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// SetGateway
        /// </summary>
        /// <param name="Gateway"></param>
        /// <returns></returns>
        public override bool SetGateway(string Gateway)
        {
            // The gateway text is appended directly after ZPGW; the parameter hides any member
            // named Gateway inside this method.
            string strCommand = "ZPGW" + Gateway;
            return HelperSetState(strCommand);
        }

        /// <summary>
        /// QueryLoginName
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public override bool QueryLoginName(out string str)
        {
            string strValue = "";
            str = strValue;
            // The login name is not checked: any trimmed reply is accepted and cached in
            // LoginName.
            if (HelperQueryString("ZPNM?", out strValue) == false)
            {
                return false;
            }

            str = strValue;
            LoginName = strValue;
            return true;
        }

        /// <summary>
        /// SetLoginName
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public override bool SetLoginName(string str)
        {
            // Login name and password commands put an @ between the command and the text, unlike
            // the address commands.
            string strCommand = "ZPNM@" + str;
            return HelperSetState(strCommand);
        }

        /// <summary>
        /// QueryPassword
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public override bool QueryPassword(out string str)
        {
            string strValue = "";
            str = strValue;
            // Same handling as QueryLoginName with ZPPW?, cached in Password.
            if (HelperQueryString("ZPPW?", out strValue) == false)
            {
                return false;
            }
            str = strValue;
            Password = strValue;
            return true;
        }

        /// <summary>
        /// SetPassword
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public override bool SetPassword(string str)
        {
            // The password text follows ZPPW@ unchanged.
            string strCommand = "ZPPW@" + str;
            return HelperSetState(strCommand);
        }

        /// <summary>
        /// QueryPressureUnits
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public override bool QueryPressureUnits(out string str)
        {
            str = "";
            int nValue = 0;
            // The reply is an index into PressureUnitTable; an index below 0 or past the table's
            // end returns false and leaves PressureUnits unchanged.
            if (HelperQueryInteger("ZPPU?", out nValue) == false)
            {
                return false;
            }
            if ((nValue < 0) || (nValue >= PressureUnitTable.Length))
            {
                return false;
            }

            str = PressureUnitTable[nValue];
            this.PressureUnits = str;
            return true;
        }

        /// <summary>
        /// SetPressureUnits
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public override bool SetPressureUnits(string str)
        {
            int nValue = 0;
            // The text has to match a table entry exactly; an unknown string keeps index 0 and
            // sends ZPPU0, selecting the first entry.
            for (int i = 0; i < PressureUnitTable.Length; ++i)
            {
                if (str == PressureUnitTable[i])
                {
                    nValue = i;
                    break;
                }
            }
            string strCommand = "ZPPU" + nValue;

            return HelperSetState(strCommand);
        }

        /// <summary>
        /// QuerySerialNumber
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public override bool QuerySerialNumber(out string str)
        {
            string strValue = "";
            str = strValue;
            // The trimmed ZQSN? reply is cached in SerialNumber without further checks.
            if (HelperQueryString("ZQSN?", out strValue) == false)
            {
                return false;
            }
            str = strValue;
            SerialNumber = strValue;
            return true;
            
        }

        /// <summary>
        /// QueryError
        /// </summary>
        /// <param name="nVal"></param>
        /// <returns></returns>
        public override bool QueryError(out int nVal)
        {
            nVal = 0;
            // On a read failure only ErrorMessage is set; Error and Warning keep their previous
            // values.
            if (HelperQueryInteger("ZERR?", out nVal) == false)
            {
                ErrorMessage = "Failed to read error message";
                return false;
            }

            // 0 clears both flags, 30 to 60 inclusive is a warning and any other nonzero code an
            // error: 45 sets Warning, 61 sets Error.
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

            // The range check runs after the error branch and overrides it, so a code in 30 to 60
            // first sets Error and is then turned into a warning.
            if (nVal >= 30 && nVal <= 60)
            {
                Error = false;
                Warning = true;
            }

            return true;
        }

        /// <summary>
        /// QueryErrorMessage
        /// </summary>
        /// <param name="nErr"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public override bool QueryErrorMessage(int nErr, out string str)
        {
            // Both messages are cleared before the read; the text then goes to ErrorMessage or
            // WarningMessage according to the flags left by the last QueryError, so QueryError has
            // to run first.
            str = "";
            ErrorMessage = str;
            WarningMessage = str;
            // The code is appended to ZEDS?, so code 12 sends ZEDS?12; on failure only
            // ErrorMessage is filled.
            if (HelperQueryString("ZEDS?" + nErr.ToString(), out str) == false)
            {
                ErrorMessage = "Failed to read error message";
                return false;
            }
            if (Error == true)
            {
                ErrorMessage = str;
                WarningMessage = "";
            }
            if (Warning == true)
            {
                ErrorMessage = "";
                WarningMessage = str;
            }

            return true;
        }

        /// <summary>
        /// RecoverFromError
        ///  if there is an error, try to query the error
        ///  if the there is a way to get rid of it, keep doing it
        ///  if the error can be get rid off, disconnect and then reconnect the instrument
        ///  should another sequence depends on this function, the key should be on the controlling level
        /// </summary>
        /// <returns></returns>
        public override bool RecoverFromError()
        {
            // Up to three rounds: each waits one second and asks for the error code, and if that
            // works the method returns the result of fetching the message without reconnecting.
            // Otherwise it waits ten more seconds and reconnects, stopping at the first successful
            // Connect; three failing rounds take at least 33 seconds.
            int retry = 3;
            int nErr;
            string str;
            bool bSuccess = false;
            for (int i = 0; i < retry; ++i)
            {
                Thread.Sleep(1000);
                if (QueryError(out nErr))
                {
                    return QueryErrorMessage(nErr, out str);
                }

                //more clear, disconnect and reconnect
                Thread.Sleep(10000);
                // Disconnect's result is ignored; on success Connect also sends ZECL, which clears
                // the instrument's error buffer.
                Disconnect();

                bSuccess = Connect();
                if (bSuccess == true)
                {
                    if (_errorLogger != null && _errorLogger.bLogging == true)
                    {
                        _errorLogger.WriteAndFlush("Reconnected successfully");
                    }
                    break;
                }
            }

            // The final log line is written only when all reconnect attempts failed and logging is
            // enabled.
            if (bSuccess == false)
            {
                if (_errorLogger != null && _errorLogger.bLogging == true)
                {
                    _errorLogger.WriteAndFlush("Cannot recover from errors, disconnecting ...");
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// ClearErrorBuffer
        /// </summary>
        /// <returns></returns>
        public override bool ClearErrorBuffer()
        {
            // ZECL goes through HelperSetState, so a successful send also clears the Warning flag.
            return HelperSetState("ZECL");
        }
        /// <summary>
        /// QueryPGGain
        /// </summary>
        /// <param name="fValue"></param>
        /// <returns></returns>
        public override bool QueryPGGain(out double fValue)
        {
            // Not supported: QueryPGGain and SetPGGain return false and send nothing.
            fValue = 0;
            return false;
        }

        /// <summary>
        /// SetPGGain
        /// </summary>
        /// <param name="fValue"></param>
        /// <returns></returns>
        public override bool SetPGGain(double fValue)
        {
            return false;
        }

        /// <summary>
        /// QueryPGOffset
        /// </summary>
        /// <param name="fValue"></param>
        /// <returns></returns>
        public override bool QueryPGOffset(out double fValue)
        {
            // The six PG offset and CM gain and offset methods throw instead of returning false,
            // so any call to them raises an exception for the caller to handle.
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// SetPGOffset
        /// </summary>
        /// <param name="fValue"></param>
        /// <returns></returns>
        public override bool SetPGOffset(double fValue)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// QueryCMGain
        /// </summary>
        /// <param name="fValue"></param>
        /// <returns></returns>
        public override bool QueryCMGain(out double fValue)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// SetCMGain
        /// </summary>
        /// <param name="fValue"></param>
        /// <returns></returns>
        public override bool SetCMGain(double fValue)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// QueryCMOffset
        /// </summary>
        /// <param name="fValue"></param>
        /// <returns></returns>
        public override bool QueryCMOffset(out double fValue)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// SetCMOffset
        /// </summary>
        /// <param name="fValue"></param>
        /// <returns></returns>
        public override bool SetCMOffset(double fValue)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// HelperQueryState
        /// </summary>
        /// <param name="command"></param>
        /// <param name="nState"></param>
        /// <returns></returns>
        private bool HelperQueryState(string command, out int nState)
        {
            // -1 means no reading and feeds the else branches of the callers' state mappings; it
            // stays when there is no connection, the query fails or an unchecked reply does not
            // parse.
            nState = -1;
            if (m_connector == null) 
                return false;

            if (m_connector.bConnected == false)
            {
                return false;
            }

            bool bSuccess;
            string strState;
            bSuccess = m_connector.Query(command, out strState);
            if (bSuccess == true)
            {
                try
                {
                    if (bCheckSum == true)
                    {
                        // The last character of the command, normally the ?, is dropped to get the
                        // prefix a checksummed reply must start with: ZCRP? is checked against
                        // ZCRP. A failed check returns false with nState 0.
                        if (this.ValidateCheckSumInteger(command.Substring(0, command.Length - 1), strState, out nState) == false)
                            return false;
                    }
                    else
                    {
                        // Without checksums the whole reply has to be an integer; int.Parse throws
                        // before assigning, so nState keeps -1 and bSuccess becomes false.
                        nState = int.Parse(strState);
                    }
                }
                catch (System.Exception)
                {
                    bSuccess = false;
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// HelperSetState
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private bool HelperSetState(string command)
        {
            if (m_connector == null)
                return false;

            // A successful send clears Warning, so a warning read by QueryError is dropped after
            // the next command that goes through here; a failed send leaves it.
            bool bSuccess = m_connector.SendCommand(command);

            if (bSuccess == true)
                Warning = false;

            return bSuccess;
        }


        /// <summary>
        /// ValidateCheckSumInteger
        /// </summary>
        /// <param name="command"></param>
        /// <param name="response"></param>
        /// <param name="nValue"></param>
        /// <returns></returns>
        private bool ValidateCheckSumInteger(string command, string response, out int nValue)
        {
            // A checksummed reply is the command prefix, one character, the data, one more
            // character and three decimal checksum digits; with a 4-character prefix and a
            // 12-character reply the data is characters 5 to 7 and the checksum characters 9 to
            // 11.
            int commandLength = command.Length;
            if (response.Length < commandLength)
            {
                nValue = 0;
                return false;
            }

            // The reply must start with exactly the prefix; a mismatch returns false with nValue 0
            // before anything is parsed.
            if (command.CompareTo(response.Substring(0, commandLength)) != 0)
            {
                nValue = 0;
                return false;
            }
            int responseLength = response.Length;

            string checkSumString = response.Substring(responseLength - 3, 3);

            try
            {
                // The checksum is the sum of the character codes of everything before the last
                // three characters, modulo 256, compared with those three digits read as a decimal
                // number: a sum of 300 must arrive as 044.
                int checkSum = int.Parse(checkSumString);

                int checksum_cal = 0;

                string tmpString = response.Substring(0, responseLength - 3);
                int i;
                for (i = 0; i < tmpString.Length; ++i)
                {
                    checksum_cal += tmpString[i];
                }
                checksum_cal = checksum_cal % 256;

                if (checksum_cal != checkSum)
                {
                    nValue = 0;
                    return false;
                }

                // dataLength is the total length minus the prefix and five framing characters: one
                // before the data, one after it and three checksum digits.
                int dataLength = responseLength - 5 - commandLength;

                nValue = int.Parse(response.Substring(commandLength+1, dataLength));
            }
            catch (System.Exception)
            {
                nValue = 0;
                return false;
            }

            return true;
        }


        /// <summary>
        /// ValidateCheckSumDouble
        /// </summary>
        /// <param name="command"></param>
        /// <param name="response"></param>
        /// <param name="dValue"></param>
        /// <returns></returns>
        private bool ValidateCheckSumDouble(string command, string response, out double dValue)
        {
            // Same framing and checksum rule as ValidateCheckSumInteger with a double parse of the
            // data; the prefix comparison runs before the try block, and every caller wraps this
            // call in its own try that turns exceptions into 0.0 and false.
            int commandLength = command.Length;
            if (command.CompareTo(response.Substring(0, commandLength)) != 0)
            {
                dValue = 0.0;

                return false;

            }
            int responseLength = response.Length;

            string checkSumString = response.Substring(responseLength - 3, 3);

            try
            {
                int checkSum = int.Parse(checkSumString);

                int checksum_cal = 0;

                string tmpString = response.Substring(0, responseLength - 3);
                int i;
                for (i = 0; i < tmpString.Length; ++i)
                {
                    checksum_cal += tmpString[i];
                }
                checksum_cal = checksum_cal % 256;

                if (checksum_cal != checkSum)
                {
                    dValue = 0.0;
                    return false;
                }

                int dataLength = responseLength - 5 - commandLength;

                // The data slice is parsed with the current culture, as Double.Parse is elsewhere
                // in this class.
                dValue = double.Parse(response.Substring(commandLength+1, dataLength));
            }
            catch (System.Exception)
            {
                dValue = 0.0;
                return false;
            }

            return true;
        }



        /// <summary>
        /// HelperQueryInteger
        /// </summary>
        /// <param name="command"></param>
        /// <param name="nValue"></param>
        /// <returns></returns>
        private bool HelperQueryInteger(string command, out int nValue)
        {
            // Parses the whole reply as an integer and has no checksum branch, unlike
            // HelperQueryState; any failure gives 0 with false.
            if (m_connector == null || m_connector.bConnected == false)
            {
                nValue = 0;
                return false;
            }

            string strValue;
            if (m_connector.Query(command, out strValue) == false)
            {
                nValue = 0;
                return false;
            }

            try
            {
                nValue = int.Parse(strValue);
                return true;
            }
            catch (System.Exception)
            {
                nValue = 0;
                return false;
            }
        }

        /// <summary>
        /// HelperQueryString
        /// </summary>
        /// <param name="command"></param>
        /// <param name="strValue"></param>
        /// <returns></returns>
        private bool HelperQueryString(string command, out string strValue)
        {
            // Returns the reply trimmed of surrounding whitespace, or an empty string with false
            // when there is no connection or the query fails.
            strValue = "";
            if (m_connector == null || m_connector.bConnected == false)
            {
                return false;
            }

            string response;
            if (m_connector.Query(command, out response) == false)
            {
                return false;
            }

            strValue = response.Trim();
            return true;
        }
        #endregion

        #region UGAPM special funtions
        /// <summary>
        /// QueryMultiLineSVState
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool QueryMultiLineSV(out ComponentState state)
        {
            // Relies on _MultipleInletState from QueryMultipleInlet or SetMultipleInlet: when that
            // is NOT_INSTALLED the method reports NOT_INSTALLED with success and sends nothing.
            if (_MultipleInletState == ComponentState.NOT_INSTALLED)
            {
                state = _MultipleInletState;
                return true;
            }

            int nState = 0;
            bool bSuccess = HelperQueryState("ZCBV?", out nState);

            // 0 maps to OFF, 1 to ON and anything else, including the -1 of a failed query, to
            // TRANSITION.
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
            return bSuccess;
        }

        /// <summary>
        /// SetMultiLineSV
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool SetMultiLineSV(ComponentState state)
        {
            int nState = 0;
            // OFF and NOT_INSTALLED send 0 and ON sends 1; any other state also keeps the initial
            // 0.
            if ((state == ComponentState.OFF)||(state == ComponentState.NOT_INSTALLED))
            {
                nState = 0;
            }
            else if (state == ComponentState.ON)
            {
                nState = 1;
            }
            string strCommand = "ZCBV" + nState.ToString();
            return HelperSetState(strCommand);
        }

        /// <summary>
        /// QueryEXTCMPressure
        /// </summary>
        /// <param name="fValue"></param>
        /// <returns></returns>
        public bool QueryEXTCMPressure(out double fValue)
        {
            // Not an override, so callers holding a base-class reference reach it only through
            // QueryAllPressure; connection checks match the other pressure reads.
            if (m_connector == null || m_connector.bConnected == false)
            {
                fValue = 0.0;
                return false;
            }

            string strValue;
            if (m_connector.Query("ZQAD?2", out strValue) == false)
            {
                fValue = 0.0;
                ExtCMPressure = fValue;
                return false;
            }

            bool bParsed;
            try
            {
                if (bCheckSum == true)
                {
                    bParsed = this.ValidateCheckSumDouble("ZQAD", strValue, out fValue);
                }
                else
                {
                    fValue = Double.Parse(strValue);
                    bParsed = true;
                }
                // Same 1e-6 scaling as the other pressures: a reply of 1200000 becomes 1.2.
                fValue = fValue * 1e-6;

            }
            catch (System.Exception)
            {
                fValue = 0.0;
                bParsed = false;
            }

            // The cached ExtCMPressure receives the same value as the caller, 0.0 after a parse or
            // checksum failure.
            ExtCMPressure = fValue;

            return bParsed;
        }

        #endregion
        #region Query status
        /// <summary>
        /// QueryAllPressure
        /// </summary>
        /// <returns></returns>
        public override bool QueryAllPressure()
        {
            double value;
            // Each query runs even after an earlier one fails, because &= does not short-circuit;
            // the result is true only if all four succeed, and each cache is updated as far as its
            // own query got.
            bool bSuccess = QueryBypassLinePressure(out value);
            bSuccess &= QueryBackingLinePressure(out value);
            bSuccess &= QueryChamberPressure(out value);
            bSuccess &= QueryEXTCMPressure(out value);

            return bSuccess;
        }

        /// <summary>
        /// QueryAllStates
        /// </summary>
        /// <returns></returns>
        public override bool QueryAllStates()
        {
            ComponentState state;
            CurrentModeType eType;
            // Nine reads in one pass; the bypass pump call is answered locally and always
            // succeeds, and the final mode query also refreshes CurrentMode.
            bool bSuccess = QueryBypassPumpState(out state);
            bSuccess &= QueryRoughingPumpState(out state);
            bSuccess &= QueryTPState(out state);
            bSuccess &= QueryBVState(out state);
            bSuccess &= QuerySVState(out state);

            bSuccess &= QueryRGAState(out state);
            bSuccess &= QueryIGState(out state);
            bSuccess &= QueryIGFilamentState(out state);
            bSuccess &= QueryCurrentState(out eType);

            return bSuccess;
        }

        /// <summary>
        /// QueryAllOptions
        /// </summary>
        /// <returns></returns>
        public override bool QueryAllOptions()
        {
            int nvalue;
            ComponentState state;
            // The multiple inlet is read first because QueryMultiLineSV checks the inlet state it
            // caches, so the later call sees a fresh value.
            bool bSuccess = QueryMultipleInlet(out nvalue);
            bSuccess &= QueryHeaterState(out state);
            bSuccess &= QueryTurboPumpValveVent(out state);
            bSuccess &= QueryAutoSampleValve(out state);
            bSuccess &= QueryAutoVent(out state);
            bSuccess &= QueryEXTCM(out state);
            bSuccess &= QueryMultiLineSV(out state);
            bSuccess &= QueryMSVOpenSafety(out state);

            return bSuccess;
        }

        /// <summary>
        /// QueryAllTemperatures
        /// </summary>
        /// <returns></returns>
        public override bool QueryAllTemperatures()
        {
            bool bSuccess;
            double value;

            // Refreshes the five cached temperatures; &= keeps every read running after a failure.
            bSuccess = QueryTPTemperature(out value);
            bSuccess &= QueryCapillaryTemperature(out value);
            bSuccess &= QueryChamberTemperature(out value);

            bSuccess &= QuerySampleLineTemperature(out value);
            bSuccess &= QueryElbowTemperature(out value);

            return bSuccess;
        }

        /// <summary>
        /// QueryAllPumps
        /// </summary>
        /// <returns></returns>
        public override bool QueryAllPumps()
        {
            bool bSuccess;
            double value;

            // Turbo pump current then speed, both always run; TPRPM is cached with its 3/50
            // scaling.
            bSuccess = QueryTPCurrent(out value);
            bSuccess &= QueryTPRPM(out value);


            return bSuccess;
        }

        /// <summary>
        /// QueryAllVoltages
        /// </summary>
        /// <returns></returns>
        public override bool QueryAllVoltages()
        {
            double value;
            // Both control-voltage queries return false without contacting the instrument, so this
            // method always returns false.
            bool bSuccess = QueryBPConrolVoltage(out value);
            bSuccess &= QueryRPConrolVoltage(out value);

            return bSuccess;
        }
        #endregion
    }
}
