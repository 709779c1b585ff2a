/*
 * Simulates a UGA mass-spectrometer instrument in software by overriding every operation of
 * CBaseUGAInstrument without touching real hardware. Mode commands (Start, Stop, Sleep, Wake,
 * BakeOn, BakeOff) set CurrentMode and BeginModeTime, then forward to a CVirtualExperiment that
 * holds a back-reference to this instrument. QueryDummyInfo steps that model by calling its
 * Update. Most component and setting operations just store a value in an inherited field and
 * return it on the matching query, so a read gives the last value set or what Init left there.
 * Connection calls go through the inherited m_connector, and status and CurrentMode are written
 * under myLock on some paths only.
 */
using System;
using System.Linq;

namespace InstrumentLib
{
     /// <summary>
     /// This is a software-simulated MS. 
     /// An internal dynamic model is built to simulator real MS behavior.
     /// </summary>
    public class CUGADummyInstrument:CBaseUGAInstrument
    {
        /// <summary>
        /// The simulation model behind the mode commands; it is created once in the constructor and
        /// is never replaced or null afterwards.
        /// </summary>
        CVirtualExperiment experiment;
        
        /// <summary>
        /// Identity fields are set first, then the experiment is created and linked back through
        /// Instrument, so the model can reach this instance before any mode command runs.
        /// </summary>
        public CUGADummyInstrument()
        {
            name = "UGA";
            ID = "UGA_VIRTUAL1.0";
            eInstrumentType = InstrumentType.DUMMY_UGA;
            experiment = new CVirtualExperiment();
            experiment.Instrument = this;
            // The instrument starts in SLEEP; a Start or Wake call is needed to reach READY.
            CurrentMode = CurrentModeType.SLEEP;
            // Init returns every component to OFF and zeroes both control voltages, so a fresh
            // instance matches the state Init produces later.
            Init();
        }

        public override bool QueryInstrumentInfo(out string strInfo)
        {
            // For example, with _id "UGA_VIRTUAL1.0" the text reads
            // "InstrumentID:UGA_VIRTUAL1.0\r\nTimeStamp:" followed by ConnectionTime converted to
            // a string and a final "\r\n"; it always succeeds.
            strInfo = "InstrumentID:" + _id + "\r\n" + "TimeStamp:" + this.ConnectionTime + "\r\n";
            return true;
        }

        /// <summary>
        /// Setting true stores the flag and immediately runs experiment.SafeShutDown; setting false
        /// only stores it. Setting true again runs SafeShutDown again, because nothing checks the
        /// previous value.
        /// </summary>
        public override bool bSafeShutDown
        {
            get
            {
                return _bSafeShutDown;
            }
            set
            {
                _bSafeShutDown = value;
                if (_bSafeShutDown)
                {
                    experiment.SafeShutDown();
                }
            }
        }

        /// <summary>
        /// Resets control voltages to 0.0, every component state to OFF, clears the Error and
        /// Warning flags and sets status to "OFF". CurrentMode, pressures, temperatures and network
        /// settings are left as they were. Always returns true.
        /// </summary>
        public override bool Init()
        {
            _BPControlVoltage = 0.0;
            _RPControlVoltage = 0.0;
            _BypassPumpState = ComponentState.OFF;
            _RoughingPumpState = ComponentState.OFF;
            _TurboPumpState = ComponentState.OFF;
            _BypassValveState = ComponentState.OFF;
            _SampleValveState = ComponentState.OFF;
            _IGState = ComponentState.OFF;
            _RGAState = ComponentState.OFF;
            _SampleHeaterState = ComponentState.OFF;

            _Aux1State = ComponentState.OFF;
            _Aux2State = ComponentState.OFF;

            Error = false;
            Warning = false;

            status = "OFF";
            return true;
        }

        /// <summary>
        /// bConnected is set to true before m_connector.Connect is called, so CheckOnLine reports
        /// online whatever Connect returns. Only the status write is inside the lock.
        /// </summary>
        public override bool Connect()
        {
            lock (myLock)
            {
                status = "Connected";
            }
            m_connector.bConnected = true;
            return m_connector.Connect();
        }

        /// <summary>
        /// The result is whatever m_connector.Disconnect returns; this method itself does not
        /// change bConnected.
        /// </summary>
        public override bool Disconnect()
        {
            lock (myLock)
            {
                status = "Disconnected";
            }
            return m_connector.Disconnect();
        }

        /// <summary>
        /// Succeeds only when a connector exists and its deviceName contains ":COM" as an exact,
        /// case-sensitive substring. For example, "DUMMY:COM3" gives true, while "COM3" gives false
        /// because it has no colon.
        /// </summary>
        public override bool Probe()
        {
            lock (myLock)
            {
                if (m_connector == null) return false;
            }

            if (m_connector.deviceName.Contains(":COM")) return true;
            else return false;
        }

        /// <summary>
        /// Online status is just the connector's bConnected flag, which Connect sets to true. It
        /// returns false when no connector is assigned.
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
        /// The mode is START while experiment.Start runs and becomes READY only if it succeeds. If
        /// it fails, the instrument stays in START, yet the method still returns true.
        /// </summary>
        public override bool Start()
        {
            lock (myLock)
            {
                CurrentMode = CurrentModeType.START;
            }
            BeginModeTime = DateTime.Now;
            if (experiment.Start())
            {
                CurrentMode = CurrentModeType.READY;
            }
            return true;
        }

        /// <summary>
        /// Unlike the other mode commands, the lock here covers BeginModeTime rather than
        /// CurrentMode. The mode changes to SLEEP only if experiment.Stop succeeds and is otherwise
        /// unchanged. The method always returns true.
        /// </summary>
        public override bool Stop()
        {
            lock (myLock)
            {
                BeginModeTime = DateTime.Now;
            }
            if (experiment.Stop())
            {
                CurrentMode = CurrentModeType.SLEEP;
            }            
            return true;
        }

        /// <summary>
        /// The mode reads GOSLEEP while experiment.Sleep runs and is then set to SLEEP
        /// unconditionally, so callers polling QueryCurrentState may briefly see GOSLEEP.
        /// </summary>
        public override bool Sleep()
        {
            lock (myLock)
            {
                CurrentMode = CurrentModeType.GOSLEEP;
            }
            BeginModeTime = DateTime.Now;
            experiment.Sleep();
            CurrentMode = CurrentModeType.SLEEP;
            return true;
        }

        /// <summary>
        /// This mirrors Sleep: START while experiment.Wake runs, then READY unconditionally.
        /// </summary>
        public override bool Wake()
        {
            lock (myLock)
            {
                CurrentMode = CurrentModeType.START;
            }
            BeginModeTime = DateTime.Now;
            experiment.Wake();
            CurrentMode = CurrentModeType.READY;
            return true;
        }

        /// <summary>
        /// The mode stays BAKE after this call; only BakeOff or another mode command moves it on.
        /// </summary>
        public override bool BakeOn()
        {
            lock (myLock)
            {
                CurrentMode = CurrentModeType.BAKE;
            }
            BeginModeTime = DateTime.Now;
            experiment.BakeOn();
            return true;
        }

        /// <summary>
        /// READY is written both before and after experiment.BakeOff, so the mode is READY
        /// throughout the call.
        /// </summary>
        public override bool BakeOff()
        {
            lock (myLock)
            {
                CurrentMode = CurrentModeType.READY;
            }
            BeginModeTime = DateTime.Now;
            experiment.BakeOff();
            CurrentMode = CurrentModeType.READY;
            return true;
        }

        /// <summary>
        /// Only changes the mode label. It neither resets BeginModeTime nor calls the experiment,
        /// so the model does not start baking.
        /// </summary>
        public override bool SetBakeMode()
        {
            lock (myLock)
            {
                CurrentMode = CurrentModeType.BAKE;
            }
            return true;
        }

        /// <summary>
        /// Reads CurrentMode under the same lock the mode commands use for their first write.
        /// </summary>
        public override bool QueryCurrentState(out CurrentModeType eType)
        {
            lock (myLock)
            {
                eType = CurrentMode;
            }
            return true;
        }

        /// <summary>
        /// Each call advances the simulation by one experiment.Update, so the model changes only as
        /// often as this is polled.
        /// </summary>
        public override bool QueryDummyInfo()
        {
            experiment.Update();
            return true;
        }


        public override bool QueryCurrentFirmwareVersion(out string str)
        {
            str = "Virtual Firmware 1.0";
            return true;
        }

        public override bool QueryIfHeaterOptionInstalled(out bool bInstalled)
        {
            bInstalled = false;
            return true;
        }

        public override bool QueryCurrentPumpUp(out bool bUp)
        {
            bUp = false; 
            return true;
        }

        /// <summary>
        /// The three pressure queries return stored fields that this class never assigns, so their
        /// values depend on whatever else writes them.
        /// </summary>
        public override bool QueryBypassLinePressure(out double fValue)
        {
            fValue = _BypassLinePressure;
            return true;
        }

        public override bool QueryBackingLinePressure(out double fValue)
        {
            fValue = _BackingLinePressure;
            return true;
        }

        public override bool QueryChamberPressure(out double fValue)
        {
            fValue = _ChamberPressure;
            return true;
        }

        /// <summary>
        /// Turbo pump, temperature and DP voltage readings are fixed at 0.0 and always reported as
        /// successful.
        /// </summary>
        public override bool QueryTPRPM(out double fValue)
        {
            fValue = 0.0;
            return true;
        }

        public override bool QueryTPCurrent(out double fValue)
        {
            fValue = 0.0;
            return true;
        }
        
        public override bool QueryTPTemperature(out double fValue)
        {
            fValue = 0.0;
            return true;
        }

        public override bool QueryCapillaryTemperature(out double fValue)
        {
            fValue = 0.0;
            return true;
        }

        public override bool QueryChamberTemperature(out double fValue)
        {
            fValue = 0.0;
            return true;
        }

        public override bool QuerySampleLineTemperature(out double fValue)
        {
            fValue = 0.0;
            return true;
        }

        public override bool QueryElbowTemperature(out double fValue)
        {
            fValue = 0.0;
            return true;
        }

        public override bool QueryDP1SetVoltage(out double fValue)
        {
            fValue = 0.0;
            return true;
        }

        public override bool QueryDP2SetVoltage(out double fValue)
        {
            fValue = 0.0;
            return true;
        }

        /// <summary>
        /// Each component Set/Query pair stores and returns the state as given, with no validation
        /// and no call into the experiment; any ComponentState value is accepted.
        /// </summary>
        public override bool QueryBypassPumpState(out ComponentState state)
        {
            state = _BypassPumpState;
            return true;
        }

        public override bool SetBypassPumpState(ComponentState state)
        {
            _BypassPumpState = state;
            return true;
        }

        public override bool QueryRoughingPumpState(out ComponentState state)
        {
            state = _RoughingPumpState;
            return true;
        }

        public override bool SetRoughingPumpState(ComponentState state)
        {
            _RoughingPumpState = state;
            return true;
        }

        public override bool QueryTPState(out ComponentState state)
        {
            state = _TurboPumpState;
            return true;
        }

        public override bool SetTPState(ComponentState state)
        {
            _TurboPumpState = state;
            return true;
        }

        public override bool QueryBVState(out ComponentState state)
        {
            state = _BypassValveState;
            return true;
        }

        public override bool SetBVState(ComponentState state)
        {
            _BypassValveState = state;
            return true;
        }

        public override bool QuerySVState(out ComponentState state)
        {
            state = _SampleValveState;
            return true;
        }

        public override bool SetSVState(ComponentState state)
        {
            _SampleValveState = state;
            return true;
        }

        public override bool QueryIGState(out ComponentState state)
        {
            state = _IGState;
            return true;
        }
        
        public override bool SetIGState(ComponentState state)
        {
            _IGState = state;
            return true;
        }

        public override bool QueryRGAState(out ComponentState state)
        {
            state = _RGAState;
            return true;
        }

        public override bool SetRGAState(ComponentState state)
        {
            _RGAState = state;
            return true;
        }

        public override bool QueryHeaterState(out ComponentState state)
        {
            state = _SampleHeaterState;
            return true;
        }

        public override bool SetHeaterState(ComponentState state)
        {
            _SampleHeaterState = state;
            return true;
        }

        public override bool QueryAux1State(out ComponentState state)
        {
            state = _Aux1State;
            return true;
        }
        
        public override bool SetAux1State(ComponentState state)
        {
            _Aux1State = state;
            return true;
        }

        public override bool QueryAux2State(out ComponentState state)
        {
            state = _Aux2State;
            return true;
        }

        public override bool SetAux2State(ComponentState state)
        {
            _Aux2State = state;
            return true;
        }

        /// <summary>
        /// The checksum flag and inlet count are stored as given; SetMultipleInlet accepts any int,
        /// including zero or negative values.
        /// </summary>
        public override bool QueryCheckSum(out bool bValue)
        {
            bValue = bCheckSum;
            return true;
        }

        public override bool SetCheckSum(bool bValue)
        {
            bCheckSum = bValue;
            return true;
        }

        public override bool QueryMultipleInlet(out int _nIn)
        {
            _nIn = nInlet;
            return true;
        }

        public override bool SetMultipleInlet(int _nIn)
        {
            nInlet = _nIn;
            return true;
        }

        /// <summary>
        /// Auto vent, auto sample valve and turbo pump vent are reported as unsupported: queries
        /// return OFF with false, and setters ignore their argument and return false.
        /// </summary>
        public override bool QueryAutoVent(out ComponentState state)
        {
            state = ComponentState.OFF;
            return false;
        }

        public override bool SetAutoVent(ComponentState state)
        {
            return false;
        }

        public override bool QueryAutoSampleValve(out ComponentState state)
        {
            state = ComponentState.OFF;
            return false;
        }

        public override bool SetAutoSampleValve(ComponentState state)
        {
            return false;
        }

        public override bool QueryTurboPumpValveVent(out ComponentState state)
        {
            state = ComponentState.OFF;
            return false;
        }

        public override bool SetTurboPumpValveVent(ComponentState state)
        {
            return false;
        }

        /// <summary>
        /// Always reports error code 0, and QueryErrorMessage returns an empty string for any code.
        /// </summary>
        public override bool QueryError(out int nVal)
        {
            nVal = 0;
            return true;
        }

        public override bool QueryErrorMessage(int nErr, out string str)
        {
            str = "";
            return true;
        }

        /// <summary>
        /// Baking and heating times and temperatures are stored and returned unchanged, with no
        /// range check; nothing in this class passes them to the experiment.
        /// </summary>
        public override bool SetBakingTime(int nValue)
        {
            _BakingTime = nValue;
            return true;
        }

        public override bool QueryBakingTime(out int nValue)
        {
            nValue = _BakingTime;
            return true;
        }

        public override bool SetElbowBakingTemperature(int nValue)
        {
            _ElbowBakingTemperature = nValue;
            return true;
        }

        public override bool QueryElbowBakingTemperature(out int nValue)
        {
            nValue = _ElbowBakingTemperature;
            return true;
        }

        public override bool SetChamberBakingTemperature(int nValue)
        {
            _ChamberBakingTemperature = nValue;
            return true;
        }

        public override bool QueryChamberBakingTemperature(out int nValue)
        {
            nValue = _ChamberBakingTemperature;
            return true;
        }

        public override bool SetElbowHeatingTemperature(int nValue)
        {
            _ElbowHeatingTemperature = nValue;
            return true;
        }

        public override bool QueryElbowHeatingTemperature(out int nValue)
        {
            nValue = _ElbowHeatingTemperature;
            return true;
        }

        public override bool SetChamberHeatingTemperature(int nValue)
        {
            _ChamberHeatingTemperature = nValue;
            return true;
        }

        public override bool QueryChamberHeatingTemperature(out int nValue)
        {
            nValue = _ChamberHeatingTemperature;
            return true;
        }

        public override bool SetSampleHeatingTemperature(int nValue)
        {
            _SampleHeatingTemperature = nValue;
            return true;
        }

        public override bool QuerySampleHeatingTemperature(out int nValue)
        {
            nValue = _SampleHeatingTemperature;
            return true;
        }

        public override bool SetCapillaryHeatingTemperature(int nValue)
        {
            _CapillaryHeatingTemperature = nValue;
            return true;
        }

        public override bool QueryCapillaryHeatingTemperature(out int nValue)
        {
            nValue = _CapillaryHeatingTemperature;
            return true;
        }
        
        /// <summary>
        /// The ion gauge filament is unsupported: the query gives OFF with false, and the setter
        /// ignores its argument and returns false.
        /// </summary>
        public override bool QueryIGFilamentState(out ComponentState state)
        {
            state = ComponentState.OFF;
            return false; 
        }

        public override bool SetIGFilamentState(ComponentState state)
        {
            return false;
        }

        /// <summary>
        /// Control voltages are stored as given and are reset to 0.0 by Init.
        /// </summary>
        public override bool QueryBPConrolVoltage(out double fValue)
        {
            fValue = _BPControlVoltage;
            return true;
        }

        public override bool SetBPControlVoltage(double fValue)
        {
            _BPControlVoltage = fValue;
            return true;
        }

        public override bool QueryRPConrolVoltage(out double fValue)
        {
            fValue = _RPControlVoltage;
            return true;
        }

        public override bool SetRPControlVoltage(double fValue)
        {
            _RPControlVoltage = fValue;
            return true;
        }

        /// <summary>
        /// The baud rate is stored in _RGABaudRate without checking it against any list of valid
        /// rates.
        /// </summary>
        public override bool QueryRS232BaudRate(out int nValue)
        {
            nValue = _RGABaudRate;
            return true;
        }

        public override bool SetRS232BaudRate(int nValue)
        {
            _RGABaudRate = nValue;
            return true;
        }

        /// <summary>
        /// Network settings are stored as plain strings with no format check, so any string,
        /// including null, is accepted and returned.
        /// </summary>
        public override bool QueryIP(out string str)
        {
            str = _IP;
            return true;
        }

        public override bool SetIP(string str)
        {
            _IP = str;
            return true;
        }

        public override bool QuerySubnetMask(out string str)
        {
            str = _SubnetMask;
            return true;
        }

        public override bool SetSubnetMask(string str)
        {
            _SubnetMask = str;
            return true;
        }

        public override bool QueryGateway(out string str)
        {
            str = _Gateway;
            return true;
        }

        public override bool SetGateway(string str)
        {
            _Gateway = str;
            return true;
        }
        
        /// <summary>
        /// Clears only the message texts; the Error and Warning flags stay set until Init clears
        /// them.
        /// </summary>
        public override bool ClearErrorBuffer()
        {
            ErrorMessage = "";
            WarningMessage = "";

            return true;
        }

        /// <summary>
        /// Gain and offset calibration values for PG and CM are stored and returned unchanged; this
        /// class does not use them.
        /// </summary>
        public override bool QueryPGGain(out double fValue)
        {
            fValue = _PGGain;
            return true;
        }

        public override bool SetPGGain(double fValue)
        {
            _PGGain = fValue;
            return true;
        }

        public override bool QueryPGOffset(out double fValue)
        {
            fValue = _PGOffset;
            return true;
        }

        public override bool SetPGOffset(double fValue)
        {
            _PGOffset = fValue;
            return true;
        }

        public override bool QueryCMGain(out double fValue)
        {
            fValue = _CMGain;
            return true;
        }

        public override bool SetCMGain(double fValue)
        {
            _CMGain = fValue;
            return true;
        }

        public override bool QueryCMOffset(out double fValue)
        {
            fValue = _CMOffset;
            return true;
        }

        public override bool SetCMOffset(double fValue)
        {
            _CMOffset = fValue;
            return true;
        }

        /// <summary>
        /// Sets status to "ON" without taking myLock, unlike Connect and Disconnect.
        /// CleanConnection below does nothing.
        /// </summary>
        public override void InitConnection()
        {
            status = "ON";
        }

        public override void CleanConnection()
        {
        }

    }
}
