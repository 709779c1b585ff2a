using System;
using InstrumentLib;
using UGAUtilLib;
using UtilLib;
using System.Windows.Forms;
using WinApiLib;

namespace InstrumentLib
{
	/// <summary>
	/// CInstrument
	/// </summary>
	public class CInstrument
	{
		/// <summary>
		/// The connector is shared with subclasses through the Connector property.
		/// CBaseUGAInstrument.Connected reads and writes its bConnected flag directly, so the
		/// connector must be assigned before Connected is used.
		/// </summary>
		protected CConnector	m_connector;
		/// <summary>
		/// These back the lowercase name, status and eInstrumentType properties. status is the text
		/// GetCurrentStatus falls back to when neither Error nor Warning is set.
		/// </summary>
		protected string		_name;
		protected string		_status;
		protected InstrumentType _eInstrumentType;
		/// <summary>
		/// Written by the ID property and by QueryID. In this class QueryID overwrites it with
		/// null.
		/// </summary>
		protected string		_id;

		/// <summary>
		/// These are private, so subclasses reach the info string and connection time only through
		/// InstrumentInfo and ConnectionTime.
		/// </summary>
		private string			_instrumentInfo;
		private DateTime		_connectionTime;

		/// <summary>
		/// The message texts pair with the private _error and _warning flags. Flags and messages
		/// are set independently, so assigning a message alone does not change what
		/// GetCurrentStatus returns.
		/// </summary>
		protected string		_warningMessage;
		protected string		_errorMessage;
		private bool			_error;
		private bool			_warning;

		/// <summary>
		/// Gets an instrument information which is composed of Instrument Name, Version, Serial Number etc.
		/// </summary>
		public string InstrumentInfo
		{
			get
			{
				return _instrumentInfo;
			}

			set
			{
				_instrumentInfo = value;
			}
		}

		/// <summary>
		/// Gets an instrument information which is composed of Instrument Name, Version, Serial Number etc.
		/// </summary>
		public virtual bool QueryInstrumentInfo(out string strInfo)
		{
			// The base version has no device to read. It hands back an empty string (not null) and
			// returns false to show that nothing was read.
			strInfo = "";

			return false;
		}

		/// <summary>
		/// Gets the connection time of an instrument object.
		/// </summary>
		public DateTime ConnectionTime
		{
			get
			{
				return _connectionTime;
			}

			set
			{
				_connectionTime = value;
			}
		}

		/// <summary>
		/// Does nothing here. CBaseUGAInstrument overrides it to stamp ConnectionTime with the
		/// current local time.
		/// </summary>
		public virtual void InitConnection()
		{
		}

		/// <summary>
		/// Empty here and in CBaseUGAInstrument, so calling it has no effect unless a further
		/// subclass overrides it.
		/// </summary>
		public virtual void CleanConnection()
		{
		}

		public string WarningMessage
		{
			get
			{
				return _warningMessage;
			}

			set
			{
				_warningMessage = value;
			}
		}

		public string ErrorMessage
		{
			get
			{
				return _errorMessage;
			}

			set
			{
				_errorMessage = value;
			}
		}

		/// <summary>
		/// Picks one text by priority: error first, then warning, then the plain status. Example:
		/// with Error=true, Warning=true, ErrorMessage "E1" and WarningMessage "W1", the result is
		/// "E1". With Error=false and Warning=true it is "W1". Only the flag decides, so Error=true
		/// with a null ErrorMessage returns null rather than falling through to the warning.
		/// </summary>
		public string GetCurrentStatus()
		{
			if (Error)
			{
				return ErrorMessage;
			} 
			else if (Warning)
			{
				return WarningMessage;
			}
				 
			return status;
		}

		/// <summary>
		/// The default reports the instrument as offline. Only an override can report it as
		/// reachable.
		/// </summary>
		public virtual bool CheckOnLine()
		{
			return false;
		}

		public bool Error
		{
			get
			{
				return _error;
			}
			set
			{
				_error = value;
			}
		}

		public bool Warning
		{
			get
			{
				return _warning;
			}
			set
			{
				_warning = value;
			}
		}

		/// <summary>
		/// Base defaults: Init and Disconnect report success (true), while Probe and Connect report
		/// failure (false). An instrument class that does not override these can be disconnected
		/// but its Connect never succeeds.
		/// </summary>
		public virtual bool Init()
		{
			return true;
		}
		public virtual bool Probe()
		{
			return false;
		}
		public virtual bool Connect()
		{
			return false;
		}

		public virtual bool Disconnect()
		{
			return true;
		}
		/// <summary>
		/// Clears the stored ID before copying it out. A call on the base class therefore leaves ID
		/// null, hands back null and returns false, whatever ID held before.
		/// </summary>
		public virtual bool QueryID(out string str)
		{
			ID = null;
			str = ID;

			return false;
		}

		public string ID
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}

		public CConnector Connector
		{
			get
			{
				return m_connector;
			}
			set
			{
				m_connector = value;
			}
		}

		public string name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}
		public string status
		{
			get
			{
				return _status;
			}
			set
			{
				_status = value;
			}
		}
		public InstrumentType eInstrumentType
		{
			get
			{
				return _eInstrumentType;
			}
			set
			{
				_eInstrumentType = value;
			}
		}

		/// <summary>
		/// Succeeds in the base class without reading or changing any state.
		/// </summary>
		public virtual bool QueryDummyInfo()
		{
			return true;
		}
	}

	/// <summary>
	/// Base class for PELNONIX-UGA product (TSPIC)
	/// </summary>
	abstract public class CBaseUGAInstrument : CInstrument, IUGAInstrument
	{
		/// <summary>
		/// CurrentMode and BeginModeTime are only stored here; callers or subclasses set them.
		/// _currentMeasurementTime and _bStartMeasurement are also updated by QueryTimeStamp.
		/// </summary>
		private CurrentModeType _currentMode;
		private DateTime		_beginModeTime;
		private DateTime		_currentMeasurementTime;
		private bool			_bStartMeasurement;
		private bool			_bCheckSum;
		private int				_nInlet;
		/// <summary>
		/// Read through the virtual bSafeShutDown property, so a subclass may replace both of its
		/// accessors.
		/// </summary>
		protected bool			_bSafeShutDown;

		/// <summary>
		/// Error-log settings. The file name comes from SetErrorLogFileName and the on/off switch
		/// from bErrorLogging. This class only stores them.
		/// </summary>
		protected string _strDataLogFileName;
		protected string _strErrorLogFileName;
		protected bool	_bErrorLogging;

		public bool bErrorLogging
		{
			get { return _bErrorLogging;}
			set { _bErrorLogging = value;}
		}

		/// <summary>
		/// Created in the constructor, so it is non-null unless a subclass replaces it.
		/// </summary>
		protected CErrorLogger _errorLogger;

		/// <summary>
		/// Stores the new file name and sets the logger's bHeader back to false, the same value the
		/// constructor gives it. The null check covers a subclass that has set _errorLogger to
		/// null.
		/// </summary>
		public void SetErrorLogFileName(string strName)
		{
			_strErrorLogFileName = strName;
			if (_errorLogger != null)
			{
				_errorLogger.bHeader = false;
			}
		}

		/// <summary>
		/// Cached readings and settings exposed by the properties below. Within this class only the
		/// property setters and SetRoughingPumpState write them; none of the Query methods here
		/// does.
		/// </summary>
		protected string		_SerialNumber;
		protected string		_CurrentFirmwareVersion;
		protected bool			_bHeaterOptionInstalled;
		protected bool			bCurrentPumpUp;
		protected double		_BackingLinePressure;
		protected bool			_manualControl;
		protected bool			_systemBake;
		protected bool			_rga;
		protected double		_BypassLinePressure;
		protected double		_ChamberPressure;
		protected double		_TPRPM;
		protected double		_TPCurrent;
		protected double		_TPTemperature;
		protected double		_CapillaryTemperature;
		protected double		_ChamberTemperature;
		protected double		_SampleLineTemperature;
		protected double		_ElbowTemperature;
		protected int			_BakingTime;
		protected int			_ElbowBakingTemperature;
		protected int			_ChamberBakingTemperature;
		protected int			_ElbowHeatingTemperature;
		protected int			_ChamberHeatingTemperature;
		protected int			_SampleHeatingTemperature;
		protected int			_CapillaryHeatingTemperature;
		protected double		_DP1SetVoltage;
		protected double		_DP2SetVoltage;
		/// <summary>
		/// Each ComponentState field has a property of the same stem, except _RoughingPumpState,
		/// which is exposed as BackingPumpState.
		/// </summary>
		protected ComponentState			_BypassPumpState;
		protected ComponentState			_RoughingPumpState;
		protected ComponentState			_TurboPumpState;
		protected ComponentState			_BypassValveState;
		protected ComponentState			_SampleValveState;
		protected ComponentState			_IGState;
		protected ComponentState			_IGFilamentState;
		protected ComponentState			_RGAState;
		protected ComponentState			_SampleHeaterState;
		protected ComponentState			_Aux1State;
		protected ComponentState			_Aux2State;
		protected ComponentState			_AutoVentState;
		protected ComponentState			_AutoSampleValveState;
		protected ComponentState			_MultipleInletState;
		protected ComponentState			_TurboPumpValveVentState;
		/// <summary>
		/// These three are exposed through getters only, so outside code cannot change them; only
		/// this class and its subclasses can write the fields.
		/// </summary>
		protected double		_BPControlVoltage;
		protected double		_RPControlVoltage;
		protected int			_RGABaudRate;
		protected string		_IP;
		protected string		_SubnetMask;
		protected string		_Gateway;
		protected string		_LoginName;
		protected string		_Password;
		protected string		_PressureUnits;
		/// <summary>
		/// Gain and offset pairs, one pair each for the PG, CM, IG and TM entries. They are stored
		/// exactly as given, with no range check.
		/// </summary>
		protected double		_PGGain;
		protected double		_PGOffset;
		protected double		_CMGain;
		protected double		_CMOffset;
		protected double		_IGGain;
		protected double		_IGOffset;
		protected double		_TMGain;
		protected double		_TMOffset;

		/// <summary>
		/// Each instance gets its own error logger, with bHeader switched off from the start.
		/// </summary>
		public CBaseUGAInstrument()
		{
			_errorLogger = new CErrorLogger();	
			_errorLogger.bHeader = false;
		}

		public override void InitConnection()
		{
			// Uses local time (DateTime.Now), not UTC, so anything compared against ConnectionTime
			// must use the same clock.
			ConnectionTime = System.DateTime.Now;
		}

		public override void CleanConnection()
		{
		}
		
		/// <summary>
		/// The first call marks the measurement as started, and every call records the current
		/// local time. The if only skips rewriting a flag that is already true, and the method
		/// returns true in every case.
		/// </summary>
		public bool QueryTimeStamp()
		{
			if (!_bStartMeasurement)
			{
				_bStartMeasurement = true;
			}

			_currentMeasurementTime = System.DateTime.Now;

			return true;
		}

		/// <summary>
		/// A protected array of unit names for subclasses. Indexes run from 0 to 3; any other index
		/// throws IndexOutOfRangeException.
		/// </summary>
		protected string[] PressureUnitTable = {"Torr", "Pa", "mbar", "bar"};
		/// <summary>
		/// A lock object created per instance, so each instrument has its own and locking it does
		/// not block other instruments.
		/// </summary>
		protected object myLock = new object();

		public virtual bool bSafeShutDown
		{
			get { return _bSafeShutDown;}
			set { _bSafeShutDown = value;}
		}

		/// <summary>
		/// Start time of the current Mode (Idle, Cap, Bake)
		/// </summary>
		public DateTime BeginModeTime
		{
			get
			{
				return _beginModeTime;
			}

			set
			{
				_beginModeTime = value;
			}
		}

		/// <summary>
		/// Current Mode (Cap, Bake, Idle)
		/// </summary>
		public CurrentModeType CurrentMode
		{
			get
			{
				return _currentMode;
			}

			set
			{
				_currentMode = value;
			}
		}

		/// <summary>
		/// True when PELNONIX-UGA in Manual Control Mode, otherwise False.
		/// </summary>
		public bool ManualControl
		{
			get
			{
				return _manualControl;
			}

			set
			{
				_manualControl = value;
			}
		}

		/// <summary>
		/// True when in SystemBake Mode, otherwise False.
		/// </summary>
		public bool SystemBake
		{
			get
			{
				return _systemBake;
			}

			set
			{
				_systemBake = value;
			}
		}

		/// <summary>
		/// True when PELNONIX-UGA has RGA, otherwise False.
		/// </summary>
		public bool Rga
		{
			get
			{
				return _rga;
			}

			set
			{
				_rga = value;
			}
		}

		/// <summary>
		/// In PELNONIX-UGA, It indicates PELNONIX-UGA and Computer is Connected, otherwise not connected.
		/// </summary>
		public bool Connected
		{
			// The connection state lives in the connector, not in this object. Both accessors go
			// through m_connector, so they throw NullReferenceException while Connector is null,
			// and instruments sharing one connector see the same value.
			get
			{
				return m_connector.bConnected;
			}

			set
			{
				m_connector.bConnected = value;
			}
		}

		/// <summary>
		/// Mesured pressure at PELNONIX-UGA Backing Line Gauge
		/// </summary>
		public double BackingLinePressure
		{
			get
			{
				return _BackingLinePressure;
			}

			set
			{
				_BackingLinePressure = value;
			}
		}

///// <summary>
///// Mesured pressure at PELNONIX-UGA Bypass Line Gauge
///// </summary>
		public double BypassLinePressure
		{
			get
			{
				return _BypassLinePressure;
			}

			set
			{
				_BypassLinePressure = value;
			}
		}

///// <summary>
///// Mesured pressure at PELNONIX-UGA Cold Cathode Gauge
///// </summary>
		public double ChamberPressure
		{
			get
			{
				return _ChamberPressure;
			}

			set
			{
				_ChamberPressure = value;
			}
		}

///// <summary>
///// Turbo Pump RPM which is measured by Turbo Pump Controller.
///// </summary>
		public double TPRPM
		{
			get
			{
				return _TPRPM;
			}

			set
			{
				_TPRPM = value;
			}
		}

///// <summary>
///// Turbo Pump Current
///// </summary>
		public double TPCurrent
		{
			get
			{
				return _TPCurrent;
			}

			set
			{
				_TPCurrent = value;
			}
		}

///// <summary>
///// Turbo Pump Temperature
///// </summary>
		public double TPTemperature
		{
			get
			{
				return _TPTemperature;
			}

			set
			{
				_TPTemperature = value;
			}
		}

///// <summary>
///// Capillary Temperature
///// </summary>
		public double CapillaryTemperature
		{
			get
			{
				return _CapillaryTemperature;
			}

			set
			{
				_CapillaryTemperature = value;
			}
		}

///// <summary>
///// Chamber Temperature
///// </summary>
		public double ChamberTemperature
		{
			get
			{
				return _ChamberTemperature;
			}

			set
			{
				_ChamberTemperature = value;
			}
		}

///// <summary>
///// Sample Line Temperature
///// </summary>
		public double SampleLineTemperature
		{
			get
			{
				return _SampleLineTemperature;
			}

			set
			{
				_SampleLineTemperature = value;
			}
		}

///// <summary>
///// Elbow Temperature
///// </summary>
		public double ElbowTemperature
		{
			get
			{
				return _ElbowTemperature;
			}

			set
			{
				_ElbowTemperature = value;
			}
		}

///// <summary>
///// Baking Time of Bake Mode
///// </summary>
		public int BakingTime
		{
			get
			{
				return _BakingTime;
			}

			set
			{
				_BakingTime = value;
			}
		}

///// <summary>
///// Elbow Baking Temperature of Bake Mode
///// </summary>
		public int ElbowBakingTemperature
		{
			get
			{
				return _ElbowBakingTemperature;
			}

			set
			{
				_ElbowBakingTemperature = value;
			}
		}

///// <summary>
///// Chamber Baking Temperature of Bake Mode
///// </summary>
		public int ChamberBakingTemperature
		{
			get
			{
				return _ChamberBakingTemperature;
			}

			set
			{
				_ChamberBakingTemperature = value;
			}
		}

///// <summary>
///// Elbow Heating Temperature of Cap Mode
///// </summary>
		public int ElbowHeatingTemperature
		{
			get
			{
				return _ElbowHeatingTemperature;
			}

			set
			{
				_ElbowHeatingTemperature = value;
			}
		}

///// <summary>
///// Chamber Heating Temperature of Cap Mode
///// </summary>
		public int ChamberHeatingTemperature
		{
			get
			{
				return _ChamberHeatingTemperature;
			}

			set
			{
				_ChamberHeatingTemperature = value;
			}
		}

///// <summary>
///// Sample Heating Temperature of Cap Mode
///// </summary>
		public int SampleHeatingTemperature
		{
			get
			{
				return _SampleHeatingTemperature;
			}

			set
			{
				_SampleHeatingTemperature = value;
			}
		}

///// <summary>
///// Capillary Heating Temperature of Cap Mode
///// </summary>
		public int CapillaryHeatingTemperature
		{
			get
			{
				return _CapillaryHeatingTemperature;
			}

			set
			{
				_CapillaryHeatingTemperature = value;
			}
		}

///// <summary>
///// Bypass Backing Pump Set voltage.
///// </summary>
		public double DP1SetVoltage
		{
			get
			{
				return _DP1SetVoltage;
			}

			set
			{
				_DP1SetVoltage = value;
			}
		}

///// <summary>
///// Roughing Pump Set Voltage
///// </summary>
		public double DP2SetVoltage
		{
			get
			{
				return _DP2SetVoltage;
			}

			set
			{
				_DP2SetVoltage = value;
			}
		}

///// <summary>
///// Access ID
///// </summary>
		public string LoginName
		{
			get
			{
				return _LoginName;
			}

			set
			{
				_LoginName = value;
			}
		}

///// <summary>
///// Access Password
///// </summary>
		public string Password
		{
			get
			{
				return _Password;
			}

			set
			{
				_Password = value;
			}
		}

///// <summary>
///// Pressure Unit.
///// </summary>
		public string PressureUnits
		{
			get
			{
				return _PressureUnits;
			}

			set
			{
				_PressureUnits = value;
			}
		}

///// <summary>
///// Gain Value of Pirani Gauge 
///// </summary>
		public double PGGain
		{
			get
			{
				return _PGGain;
			}

			set
			{
				_PGGain = value;
			}
		}

///// <summary>
///// Offset Value of Pirani Gauge 
///// </summary>
		public double PGOffset
		{
			get
			{
				return _PGOffset;
			}

			set
			{
				_PGOffset = value;
			}
		}

///// <summary>
///// Gain Value of Capacitance Manometer 
///// </summary>
		public double CMGain
		{
			get
			{
				return _CMGain;
			}

			set
			{
				_CMGain = value;
			}
		}

///// <summary>
///// Offset Value of Capacitance Manometer 
///// </summary>
		public double CMOffset
		{
			get
			{
				return _CMOffset;
			}

			set
			{
				_CMOffset = value;
			}
		}

///// <summary>
///// Gain Value of Ion Gauge
///// </summary>
		public double IGGain
		{
			get
			{
				return _IGGain;
			}

			set
			{
				_IGGain = value;
			}
		}

///// <summary>
///// Offset Value of Ion Gauge
///// </summary>
		public double IGOffset
		{
			get
			{
				return _IGOffset;
			}

			set
			{
				_IGOffset = value;
			}
		}

///// <summary>
///// Gain Value of Turbo Molecular Pump
///// </summary>
		public double TMGain
		{
			get
			{
				return _TMGain;
			}

			set
			{
				_TMGain = value;
			}
		}

///// <summary>
///// Offset Value of Turbo Molecular Pump
///// </summary>
		public double TMOffset
		{
			get
			{
				return _TMOffset;
			}

			set
			{
				_TMOffset = value;
			}
		}

		/// <summary>
		/// The base mode commands throw Exception instead of returning false. A caller on a
		/// subclass without an override gets an exception, not a failed result.
		/// </summary>
		public virtual bool Start()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool Stop()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool Sleep()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool Wake()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// BakeOn and BakeOff put their own names in the exception text; the other stubs use a
		/// generic message.
		/// </summary>
		public virtual bool BakeOn()
		{
			throw new Exception("BakeOn: method or operation is not implemented.");
		}

		public virtual bool BakeOff()
		{
			throw new Exception("BakeOff: method or operation is not implemented.");
		}

		public virtual bool SetCapLenMode()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool SetBakeMode()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// The base version throws before assigning eType, so no value reaches the caller and
		/// CurrentMode is left unchanged.
		/// </summary>
		public virtual bool QueryCurrentState(out CurrentModeType eType)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QueryCurrentFirmwareVersion(out string str)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QueryIfHeaterOptionInstalled(out bool bInstalled)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
        /// Query the PELNONIX-UGA Pump is Up.
		/// </summary>
		/// <param name="bUp">Yes for pumps up.</param>
		/// <returns>true for Success else False.</returns>
		public virtual bool QueryCurrentPumpUp(out bool bUp)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Every single-reading query throws in the base class. None of them updates the cached
		/// pressure or temperature fields here.
		/// </summary>
		public virtual bool QueryBypassLinePressure(out double fValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QueryBackingLinePressure(out double fValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QueryChamberPressure(out double fValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QueryTPRPM(out double fValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QueryTPCurrent(out double fValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QueryTPTemperature(out double fValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QueryCapillaryTemperature(out double fValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QueryChamberTemperature(out double fValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QuerySampleLineTemperature(out double fValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QueryElbowTemperature(out double fValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// The bake and heating set points are passed as int, matching their int backing fields.
		/// Both the set and query methods throw in the base class, and the matching properties
		/// change only through their setters.
		/// </summary>
		public virtual bool SetBakingTime(int nValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QueryBakingTime(out int nValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool SetElbowBakingTemperature(int nValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QueryElbowBakingTemperature(out int nValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool SetChamberBakingTemperature(int nValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QueryChamberBakingTemperature(out int nValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool SetElbowHeatingTemperature(int nValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QueryElbowHeatingTemperature(out int nValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool SetChamberHeatingTemperature(int nValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QueryChamberHeatingTemperature(out int nValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool SetSampleHeatingTemperature(int nValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QuerySampleHeatingTemperature(out int nValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool SetCapillaryHeatingTemperature(int nValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QueryCapillaryHeatingTemperature(out int nValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// The DP1/DP2 voltage queries throw here, while the DP1SetVoltage and DP2SetVoltage
		/// properties simply store whatever is assigned.
		/// </summary>
		public virtual bool QueryDP1SetVoltage(out double fValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QueryDP2SetVoltage(out double fValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// The bulk queries throw in the base class, just like the single-value queries.
		/// </summary>
		public virtual bool QueryAllPressure()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QueryAllStates()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QueryAllOptions()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QueryAllTemperatures()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QueryAllPumps()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QueryAllVoltages()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// These properties only store a ComponentState. The matching Query/Set methods below do
		/// not read or update them in this class.
		/// </summary>
		public ComponentState AutoSampleValveState
		{
			get { return _AutoSampleValveState; }
			set { _AutoSampleValveState = value; }
		}
		
		public ComponentState AutoVentState
		{
			get { return _AutoVentState; }
			set { _AutoVentState = value; }
		}

		public ComponentState MultipleInletState
		{
			get { return _MultipleInletState; }
			set { _MultipleInletState = value; }
		}

		public ComponentState TurboPumpValveVentState
		{
			get { return _TurboPumpValveVentState; }
			set { _TurboPumpValveVentState = value; }
		}

		public ComponentState BypassPumpState
		{
			get { return _BypassPumpState; }
			set { _BypassPumpState = value; }
		}
		/// <summary>
		/// Reads and writes _RoughingPumpState, so it shows whatever SetRoughingPumpState last
		/// stored.
		/// </summary>
		public ComponentState BackingPumpState
		{
			get { return _RoughingPumpState; }
			set { _RoughingPumpState = value; }
		}
		public ComponentState TurboPumpState
		{
			get { return _TurboPumpState; }
			set { _TurboPumpState = value; }
		}
		public ComponentState BypassValveState
		{
			get { return _BypassValveState; }
			set { _BypassValveState = value; }
		}
		public ComponentState SampleValveState
		{
			get { return _SampleValveState; }
			set { _SampleValveState = value; }
		}
		public ComponentState IGState
		{
			get { return _IGState; }
			set { _IGState = value; }
		}
		public ComponentState IGFilamentState
		{
			get { return _IGFilamentState; }
			set { _IGFilamentState = value; }
		}
		public ComponentState RGAState
		{
			get { return _RGAState; }
			set { _RGAState = value; }
		}
		public ComponentState SampleHeaterState
		{
			get { return _SampleHeaterState; }
			set { _SampleHeaterState = value; }
		}
		public ComponentState Aux1State
		{
			get { return _Aux1State; }
			set { _Aux1State = value; }
		}
		public ComponentState Aux2State
		{
			get { return _Aux2State; }
			set { _Aux2State = value; }
		}
		public double BPControlVoltage
		{
			get { return _BPControlVoltage; }
		}
		public double RPControlVoltage
		{
			get { return _RPControlVoltage; }
		}
		public int RGABaudRate
		{
			get { return _RGABaudRate;}
		}
		/// <summary>
		/// The network settings are kept as plain strings with no format check; QueryIP/SetIP and
		/// the related methods do not touch them here.
		/// </summary>
		public string IP
		{
			get { return _IP; }
			set { _IP = value; }
		}
		public string SubnetMask
		{
			get { return _SubnetMask; }
			set { _SubnetMask = value; }
		}
		public string Gateway
		{
			get { return _Gateway; }
			set { _Gateway = value; }
		}

		public virtual bool QueryAutoVent(out ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetAutoVent(ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// This group differs from the throwing stubs. The queries return ComponentState.UNDEFINED
		/// with false, and the setters return false, so a caller on a subclass without an override
		/// sees false rather than an exception.
		/// </summary>
		public virtual bool QueryMultiLineSV(out ComponentState state)
		{
			state = ComponentState.UNDEFINED;
			return false;
		}

		public virtual bool QueryMSVOpenSafety(out ComponentState state)
		{
			state = ComponentState.UNDEFINED;
			return false;
		}

		/// <summary>
		/// Ignores nValue and reports failure.
		/// </summary>
		public virtual bool SetEXTCM(int nValue)
		{
			return false;
		}

		public virtual bool QueryEXTCM(out ComponentState state)
		{
			state = ComponentState.UNDEFINED;
			return false;
		}

		public virtual bool SetMultiLineSV(ComponentState state)
		{
			return false;
		}

		public virtual bool QueryAutoSampleValve(out ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetAutoSampleValve(ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		/// <summary>
		/// The inlet is an int, unlike the ComponentState methods around it. The nInlet property
		/// stores a value, but nothing in this class writes it.
		/// </summary>
		public virtual bool QueryMultipleInlet(out int nInlet)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetMultipleInlet(int nInlet)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QueryTurboPumpValveVent(out ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetTurboPumpValveVent(ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool QueryBypassPumpState(out ComponentState state)
		{			
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetBypassPumpState(ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool QueryRoughingPumpState(out ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		/// <summary>
		/// The only state setter with a working base body. It stores the state in
		/// _RoughingPumpState, makes no call on the connector, and returns true, so
		/// BackingPumpState reflects the new value at once.
		/// </summary>
		public virtual bool SetRoughingPumpState(ComponentState state)
		{
			_RoughingPumpState = state;
			return true;
		}
		public virtual bool QueryTPState(out ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetTPState(ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool QueryBVState(out ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetBVState(ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool QuerySVState(out ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetSVState(ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool QueryIGState(out ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetIGState(ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool QueryIGFilamentState(out ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetIGFilamentState(ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool QueryRGAState(out ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetRGAState(ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool QueryHeaterState(out ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetHeaterState(ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool QueryAux1State(out ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetAux1State(ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool QueryAux2State(out ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetAux2State(ComponentState state)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		/// <summary>
		/// QueryCheckSum and SetCheckSum throw here. The bCheckSum property is a separate stored
		/// flag that they do not touch in this class.
		/// </summary>
		public virtual bool QueryCheckSum(out bool bValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool SetCheckSum(bool bValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public bool bCheckSum
		{
			get
			{
				return _bCheckSum;
			}
			set
			{
				_bCheckSum = value;
			}
		}

		/// <summary>
		/// Set to true by QueryTimeStamp. A caller may reset it to false here, and the next
		/// QueryTimeStamp sets it again.
		/// </summary>
		public bool bStartMeasurement
		{
			get
			{
				return _bStartMeasurement;
			}
			set
			{
				_bStartMeasurement = value;
			}
		}

		/// <summary>
		/// Holds the local time of the latest QueryTimeStamp, unless it is overwritten through this
		/// setter.
		/// </summary>
		public DateTime CurrentMeasurementTime
		{
			get
			{
				return _currentMeasurementTime;
			}
			set
			{
				_currentMeasurementTime = value;
			}
		}

		public int nInlet
		{
			get
			{
				return _nInlet;
			}
			set
			{
				_nInlet = value;
			}
		}

		/// <summary>
		/// These voltage and RS-232 baud-rate methods throw in the base class. BPControlVoltage,
		/// RPControlVoltage and RGABaudRate have no public setter, so outside code has no way to
		/// change those values here.
		/// </summary>
		public virtual bool QueryBPConrolVoltage(out double fValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetBPControlVoltage(double fValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool QueryRPConrolVoltage(out double fValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetRPControlVoltage(double fValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool QueryRS232BaudRate(out int nValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetRS232BaudRate(int nValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool QueryIP(out string IP)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetIP(string IP)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool QuerySubnetMask(out string mask)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetSubnetMask(string mask)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool QueryGateway(out string Gateway)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetGateway(string Gateway)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// The login name and password are kept as plain strings in the fields above. Their query
		/// and set methods throw in the base class, so only the properties change them.
		/// </summary>
		public virtual bool QueryLoginName(out string str)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetLoginName(string str)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool QueryPassword(out string str)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetPassword(string str)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool QueryPressureUnits(out string str)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetPressureUnits(string str)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		/// <summary>
		/// The serial-number query throws here. The SerialNumber property stores whatever is
		/// assigned to it.
		/// </summary>
		public virtual bool QuerySerialNumber(out string str)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public string SerialNumber
		{
			get
			{
				return _SerialNumber;
			}
			set
			{
				_SerialNumber = value;
			}
		}

		/// <summary>
		/// QueryError hands out an int, and QueryErrorMessage takes an int code as nErr. Both throw
		/// in the base class.
		/// </summary>
		public virtual bool QueryError(out int nVal)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool QueryErrorMessage(int nErr, out string str)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Recover from the error status 
		/// </summary>
		public virtual bool RecoverFromError()
		{
			// Reports failure without clearing Error or Warning, so GetCurrentStatus keeps
			// returning the same text after this call.
			return false;
		}
		
		public virtual bool ClearErrorBuffer()
		{
			throw new Exception("The method or operation is not implemented.");
		}
		/// <summary>
		/// The gain and offset query/set pairs throw here. The PGGain, CMGain and related
		/// properties remain the only way to store these values in this class.
		/// </summary>
		public virtual bool QueryPGGain(out double fValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetPGGain(double fValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool QueryPGOffset(out double fValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetPGOffset(double fValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool QueryCMGain(out double fValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetCMGain(double fValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool QueryCMOffset(out double fValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public virtual bool SetCMOffset(double fValue)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	}
}
