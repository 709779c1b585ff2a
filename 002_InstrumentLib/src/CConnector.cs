/*
 * Base class for instrument links: it holds the status flags, names and the CInstrument shared by
 * every connector, and gives each transport method a default that subclasses override. The boolean
 * flags are read and written under lock(this), the same monitor that CTelnetConnector.Connect
 * takes, while the strings and references are not locked. By default Connect, Disconnect,
 * CheckDeviceAvailability and WaitLineDisconnection report success, while the data methods report
 * failure and hand back empty or zero output. So a connector that overrides none of them can be
 * connected but moves no data.
 */
using UGAUtilLib;
using UtilLib;

namespace InstrumentLib
{
	public abstract class CConnector
	{
		/// <summary>
		/// Protected so subclasses set the text directly; GetErrorMessage and strErrorMessage both
		/// return it.
		/// </summary>
		protected string _strErrorMessage = "";

		private string _strStatus = "";

		private bool _bAvailable;

		private bool _bConnected;

		private bool _bConnectedViaProxy;

		private bool _bEnabled = true;

		private string _instrumentID;

		private bool _bOccupied;

		private bool _bUnreachable;

		/// <summary>
		/// Set from outside; the telnet connectors check it for null before each log write and pass
		/// it to their telnet session after login.
		/// </summary>
		private CErrorLogger _errorLogger;

		private bool _bAccessDenied;

		protected InstrumentType _eInstrumentType;

		protected string _deviceName;

		private CInstrument _instrument;

		public CErrorLogger errorLogger
		{
			get
			{
				return this._errorLogger;
			}
			set
			{
				this._errorLogger = value;
			}
		}

		public string strErrorMessage
		{
			get
			{
				return this._strErrorMessage;
			}
			set
			{
				this._strErrorMessage = value;
			}
		}

		public string strStatus
		{
			get
			{
				return this._strStatus;
			}
			set
			{
				this._strStatus = value;
			}
		}

		public bool bAvailable
		{
			get
			{
				lock (this)
				{
					return this._bAvailable;
				}
			}
			set
			{
				lock (this)
				{
					this._bAvailable = value;
				}
			}
		}

		public bool bUnreachable
		{
			get
			{
				lock (this)
				{
					return this._bUnreachable;
				}
			}
			set
			{
				lock (this)
				{
					this._bUnreachable = value;
				}
			}
		}

		/// <summary>
		/// Virtual, so a subclass may compute the connection state; the base keeps it under the
		/// same lock as the other flags.
		/// </summary>
		public virtual bool bConnected
		{
			get
			{
				lock (this)
				{
					return this._bConnected;
				}
			}
			set
			{
				lock (this)
				{
					this._bConnected = value;
				}
			}
		}

		public bool bConnectedViaProxy
		{
			get
			{
				lock (this)
				{
					return this._bConnectedViaProxy;
				}
			}
			set
			{
				lock (this)
				{
					this._bConnectedViaProxy = value;
				}
			}
		}

		public bool bOccupied
		{
			get
			{
				lock (this)
				{
					return this._bOccupied;
				}
			}
			set
			{
				lock (this)
				{
					this._bOccupied = value;
				}
			}
		}

		public bool bAccessDenied
		{
			get
			{
				lock (this)
				{
					return this._bAccessDenied;
				}
			}
			set
			{
				lock (this)
				{
					this._bAccessDenied = value;
				}
			}
		}

		public bool bEnabled
		{
			get
			{
				lock (this)
				{
					return this._bEnabled;
				}
			}
			set
			{
				lock (this)
				{
					this._bEnabled = value;
				}
			}
		}

		/// <summary>
		/// Virtual because the serial and telnet connectors also pass the name on to their port
		/// name or telnet address when it is set.
		/// </summary>
		public virtual string deviceName
		{
			get
			{
				return this._deviceName;
			}
			set
			{
				this._deviceName = value;
			}
		}

		public CInstrument instrument
		{
			get
			{
				return this._instrument;
			}
			set
			{
				this._instrument = value;
			}
		}

		public string instrumentID
		{
			get
			{
				return this._instrumentID;
			}
			set
			{
				this._instrumentID = value;
			}
		}

		public InstrumentType eInstrumentType
		{
			get
			{
				return this._eInstrumentType;
			}
			set
			{
				this._eInstrumentType = value;
			}
		}

		public virtual bool Connect()
		{
			return true;
		}

		public virtual bool CheckDeviceAvailability()
		{
			return true;
		}

		/// <summary>
		/// NONE is returned only when a subclass does not override this; the subclasses shown
		/// return DUMMY, RS232 or ETHERNET.
		/// </summary>
		public virtual ConnectorType GetConnectorType()
		{
			return ConnectorType.NONE;
		}

		public virtual bool Disconnect()
		{
			return true;
		}

		public virtual bool Query(string command, out string response)
		{
			response = "";
			return false;
		}

		public virtual bool SendCommand(string command)
		{
			return false;
		}

		public virtual bool GetInBufferCount(out int n)
		{
			n = 0;
			return false;
		}

		public virtual bool Receive(ref string rcv, int timeout)
		{
			rcv = "";
			return false;
		}

		public virtual bool WaitAndGetInBufferCount(int nn, ref int nc, int dwMaxWaitTime)
		{
			nc = 0;
			return false;
		}

		public virtual bool IsValid()
		{
			return false;
		}

		public virtual bool GetDsr()
		{
			return false;
		}

		public virtual bool GetSinglePoint(ref int point)
		{
			point = 0;
			return false;
		}

		public virtual int FlushInBuffer()
		{
			return 0;
		}

		public virtual bool WaitLineDisconnection()
		{
			return true;
		}

		public virtual void ShakeMonitor()
		{
		}

		public virtual bool ReadBytes(int n, byte[] bt)
		{
			return false;
		}

		public virtual string GetErrorMessage()
		{
			return this._strErrorMessage;
		}

		public virtual bool RequestInfo(ref string strInfo, int nTime)
		{
			return false;
		}
	}
}
