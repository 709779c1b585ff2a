/*
 * Declares the instrument library's shared types: enumerations for component states, instrument
 * modes, connectors, controls, instrument kinds and pressure units, a progress-reporting callback
 * and the internal command set for a UGA instrument. The instrument interface reads and writes
 * individual components with ComponentState and reads the overall mode as CurrentModeType.
 * Connector choice by ConnectorType is handled in CConnectorFactory. Every instrument call reports
 * success as a bool and hands data back through out parameters, so callers check the bool before
 * using the out value.
 */
namespace InstrumentLib
{
    /// <summary>
    /// Used by both the Query and Set methods of IUGAInstrument; NOT_INSTALLED and LAST sit apart
    /// from the contiguous block, so a range test such as value &lt;= DEGAS leaves them out.
    /// </summary>
    public enum ComponentState
    {
        OFF = 0,
        ON = 1,
        IDLE = 2,
        STARTING = 3,
        ON_WAIT = 4,
        ON_WAIT2 = 5,
        STOPPING = 6,
        OFF_WAIT = 7,
        IDLING = 8,
        ILDE_WAIT = 9,
        IDLE_WAIT2 = 10,
        INDIVIDUAL = 11,
        ERROR = 12,
        WARNING = 13,
        INIT = 14,
        UNDEFINED = 15,
        /// <summary>
        /// The values run without gaps from 0 to 0x23.
        /// </summary>
        TRANSITION = 0x10,
        /// <summary>
        /// Sixteen inlet values fill 0x11 to 0x20, so inlet n is MULTIPLE_INLET1 + (n - 1); for
        /// example inlet 5 is 0x11 + 4 = 0x15.
        /// </summary>
        MULTIPLE_INLET1 = 0x11,
        MULTIPLE_INLET2 = 0x12,
        MULTIPLE_INLET3 = 0x13,
        MULTIPLE_INLET4 = 0x14,
        MULTIPLE_INLET5 = 0x15,
        MULTIPLE_INLET6 = 0x16,
        MULTIPLE_INLET7 = 0x17,
        MULTIPLE_INLET8 = 0x18,
        MULTIPLE_INLET9 = 0x19,
        MULTIPLE_INLET10 = 0x1a,
        MULTIPLE_INLET11 = 0x1b,
        MULTIPLE_INLET12 = 0x1c,
        MULTIPLE_INLET13 = 0x1d,
        MULTIPLE_INLET14 = 0x1e,
        MULTIPLE_INLET15 = 0x1f,
        MULTIPLE_INLET16 = 0x20,
        FILAMENT1 = 0x21,
        FILAMENT2 = 0x22,
        DEGAS = 0x23,
        NOT_INSTALLED = 100,
        LAST = 0x65
    }

    /// <summary>
    /// An int cast to this type compiles even when it matches no member, and such a value falls to
    /// the default branch of CreateTelnetConnector and yields null.
    /// </summary>
    public enum ConnectorType
    {
        NONE = 0,
        DUMMY = 1,
        RS232 = 2,
        ETHERNET = 3,
        USB = 4,
        Telnet_MNS = 5
    }

    /// <summary>
    /// Shares the numbers 2 to 5 with InstrumentType's UGA to UGA_HT, but 1 is UGA_BASE here and
    /// RGA there, so a plain numeric cast between the two enums turns UGA_BASE into RGA.
    /// </summary>
    public enum ControlType
    {
        NONE = 0,
        UGA_BASE = 1,
        UGA = 2,
        UGA_LIGHT = 3,
        UGA_PM = 4,
        UGA_HT = 5
    }

    /// <summary>
    /// Overall instrument mode as returned by QueryCurrentState.
    /// </summary>
    public enum CurrentModeType
    {
        INIT = 0,
        STOP = 1,
        ERROR = 2,
        START = 3,
        /// <summary>
        /// GOWAKE is an alias of START with the value 3, so a switch can list only one of the two,
        /// and ToString on 3 may print either name.
        /// </summary>
        GOWAKE = 3,
        GOSTOP = 4,
        PUMP_DOWN = 5,
        READY = 6,
        GOSLEEP = 7,
        SLEEP = 8,
        /// <summary>
        /// IDLE is an alias of SLEEP with the value 8, unrelated to ComponentState.IDLE, which is
        /// 2.
        /// </summary>
        IDLE = 8,
        SCAN = 9,
        LEAKTST = 10,
        GOBAKE = 11,
        BAKE = 12,
        INDIVIDUAL = 13
    }

    /// <summary>
    /// Only IsAborting returns a value; every other member is void, so the abort flag is the one
    /// thing an implementation passes back to the code reporting progress.
    /// </summary>
    public interface IProgressCallback
    {
        void AckAbort();
        void Begin(int minimum, int maximum);
        void Begin();
        void End();
        void Increment(int val);
        void SetRange(int minimum, int maximum);
        void SetText(string text);
        void StepTo(int val);

        bool IsAborting { get; }
    }

    /// <summary>
    /// Internal, so visible only inside this assembly; implementers of the Query methods must
    /// assign the out argument on every return path, so a value is present even when false is
    /// returned and only the bool tells whether it is valid.
    /// </summary>
    internal interface IUGAInstrument
    {
        bool ClearErrorBuffer();
        bool QueryAux1State(out ComponentState state);
        bool QueryAux2State(out ComponentState state);
        bool QueryBackingLinePressure(out double fValue);
        bool QueryBPConrolVoltage(out double fValue);
        bool QueryBVState(out ComponentState state);
        bool QueryBypassLinePressure(out double fValue);
        bool QueryBypassPumpState(out ComponentState state);
        bool QueryCapillaryTemperature(out double fValue);
        bool QueryChamberPressure(out double fValue);
        bool QueryChamberTemperature(out double fValue);
        bool QueryCMGain(out double fValue);
        bool QueryCMOffset(out double fValue);
        bool QueryCurrentFirmwareVersion(out string str);
        bool QueryCurrentPumpUp(out bool bUp);
        bool QueryCurrentState(out CurrentModeType eType);
        bool QueryDP1SetVoltage(out double fValue);
        bool QueryDP2SetVoltage(out double fValue);
        bool QueryElbowTemperature(out double fValue);
        bool QueryError(out int nVal);
        bool QueryErrorMessage(int nErr, out string str);
        bool QueryGateway(out string str);
        bool QueryHeaterState(out ComponentState state);
        bool QueryIGFilamentState(out ComponentState state);
        bool QueryIGState(out ComponentState state);
        bool QueryIfHeaterOptionInstalled(out bool bInstalled);
        bool QueryIP(out string str);
        bool QueryLoginName(out string str);
        bool QueryPassword(out string str);
        bool QueryPGGain(out double fValue);
        bool QueryPGOffset(out double fValue);
        /// <summary>
        /// Pressure units travel as a string here and in SetPressureUnits, not as the
        /// PRESSURE_UNITS enum.
        /// </summary>
        bool QueryPressureUnits(out string str);
        bool QueryRGAState(out ComponentState state);
        bool QueryRoughingPumpState(out ComponentState state);
        bool QueryRPConrolVoltage(out double fValue);
        bool QueryRS232BaudRate(out int nValue);
        bool QuerySampleLineTemperature(out double fValue);
        bool QuerySerialNumber(out string str);
        bool QuerySubnetMask(out string str);
        bool QuerySVState(out ComponentState state);
        bool QueryTPCurrent(out double fValue);
        bool QueryTPRPM(out double fValue);
        bool QueryTPState(out ComponentState state);
        bool QueryTPTemperature(out double fValue);
        bool RecoverFromError();
        bool SetAux1State(ComponentState state);
        bool SetAux2State(ComponentState state);
        bool SetBakeMode();
        bool SetBPControlVoltage(double fValue);
        bool SetBVState(ComponentState state);
        bool SetBypassPumpState(ComponentState state);
        bool SetCapLenMode();
        bool SetCMGain(double fValue);
        bool SetCMOffset(double fValue);
        bool SetGateway(string str);
        bool SetHeaterState(ComponentState state);
        bool SetIGFilamentState(ComponentState state);
        bool SetIGState(ComponentState state);
        bool SetIP(string str);
        bool SetLoginName(string str);
        bool SetPassword(string str);
        bool SetPGGain(double fValue);
        bool SetPGOffset(double fValue);
        bool SetPressureUnits(string str);
        bool SetRGAState(ComponentState state);
        bool SetRoughingPumpState(ComponentState state);
        bool SetRPControlVoltage(double fValue);
        bool SetRS232BaudRate(int nValue);
        bool SetSubnetMask(string str);
        bool SetSVState(ComponentState state);
        bool SetTPState(ComponentState state);
        bool Sleep();
        bool Start();
        bool Stop();
    }

    public enum InstrumentType
    {
        NONE = 0,
        RGA = 1,
        UGA = 2,
        UGA_LIGHT = 3,
        UGA_PM = 4,
        UGA_HT = 5,
        DUMMY_RGA = 6,
        DUMMY_UGA = 7,
        UNKNOWN_INSTRUMENT = 8
    }

    /// <summary>
    /// Members take implicit values 0 to 5 in declaration order, so TORR is 0 and is also the value
    /// of an unassigned field of this type.
    /// </summary>
    public enum PRESSURE_UNITS
    {
        TORR,
        PASCAL,
        BAR,
        MBAR,
        ATM,
        USERDEFINED
    }
}
