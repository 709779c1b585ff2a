/*
 * Telnet connector that reaches the instrument through a CTelnet session at deviceName and
 * PortNumber. Connect opens the session and, the first time, logs in with Username and Passwd.
 * Query, SendCommand, Receive and the buffer methods then pass through to the session, with rwLock
 * keeping Query apart from other traffic. Disconnect sends ZCLS and waits for bye before closing.
 * RequestInfo asks for device information through a separate CUGAPing request.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using UGAUtilLib;
using UtilLib;

namespace InstrumentLib
{
	/// <summary>
	/// Telnet link. Query takes the writer lock, so one exchange of command and reply runs at a
	/// time; SendCommand and Disconnect take a reader lock, which only keeps out a Query.
	/// </summary>
	public class CTelnetConnector : CConnector
	{
		protected ReaderWriterLock rwLock;

		protected CTelnet m_telnet;

		protected byte[] m_bufBytes;

		protected string _username;

		protected int _PortNumber;

		protected string _passwd;

		public string Username
		{
			get
			{
				return this._username;
			}
			set
			{
				this._username = value;
			}
		}

		public int PortNumber
		{
			get
			{
				return this._PortNumber;
			}
			set
			{
				this._PortNumber = value;
			}
		}

		public string Passwd
		{
			get
			{
				return this._passwd;
			}
			set
			{
				this._passwd = value;
			}
		}

		public override string deviceName
		{
			get
			{
				return this._deviceName;
			}
			set
			{
				this._deviceName = value;
				// Setting the name also sets the session address, which Connect then uses.
				if (this.m_telnet != null)
				{
					this.m_telnet.Address = this._deviceName;
				}
			}
		}

		public CTelnetConnector()
		{
			this.m_telnet = new CTelnet();
			this.rwLock = new ReaderWriterLock();
			this.m_bufBytes = new byte[4];
			strStatus = "Unknown";
		}

		public override bool Query(string command, out string response)
		{
			if (this.m_telnet == null || !this.m_telnet.IsConnected())
			{
				response = "";
				return false;
			}
			try
			{
				this.rwLock.AcquireWriterLock(-1);
				response = "";
				// Pending input is cleared first so that the reply read up to the next newline
				// belongs to this command.
				this.m_telnet.Clear();
				this.m_telnet.SendAndWait(command, "\n", ref response);
				if (errorLogger != null && errorLogger.bLogging)
				{
					errorLogger.WriteToBuffer(DateTime.Now.ToString() + ":  " + command + "  resp:" + response + "\r\n");
				}
			}
			catch (Exception ex)
			{
				response = "";
				if (errorLogger != null && errorLogger.bLogging)
				{
					errorLogger.WriteAndFlush(ex.Message + "\r\n");
				}
				return false;
			}
			finally
			{
				this.rwLock.ReleaseWriterLock();
			}
			return true;
		}

		public override bool CheckDeviceAvailability()
		{
			return true;
		}

		public override ConnectorType GetConnectorType()
		{
			return ConnectorType.ETHERNET;
		}

		public override bool Connect()
		{
			lock (this)
			{
				if (this.m_telnet == null)
				{
					return false;
				}
			}
			bool result;
			try
			{
				this.m_telnet.PortNumber = this.PortNumber;
				result = this.m_telnet.Connect();
				// Login runs only when the session reports bFirstTime; the logger is handed to the
				// session after it.
				if (result && this.m_telnet.bFirstTime)
				{
					result = this.Login();
					this.m_telnet.errorLogger = errorLogger;
				}
			}
			catch (Exception ex)
			{
				// An exception gives its message as the status and leaves bOccupied untouched.
				strStatus = ex.Message;
				return false;
			}
			if (!result)
			{
				bOccupied = true;
				// After a refused login, the status Login set is kept rather than the session's.
				if (!bAccessDenied)
				{
					strStatus = this.m_telnet.StrStatus;
				}
			}
			return result;
		}

		/// <summary>
		/// Opens the telnet session as Connect does, but leaves the login to the caller.
		/// </summary>
		public bool ConnectWithoutLogin()
		{
			this.m_telnet.PortNumber = this.PortNumber;
			bool result = this.m_telnet.Connect();
			bConnected = result;
			strStatus = result ? "Connected" : this.m_telnet.StrStatus;
			return result;
		}

		public override bool Disconnect()
		{
			// Only a connected link runs the close exchange; otherwise nothing is sent and true is
			// still returned.
			if (bConnected)
			{
				this.rwLock.AcquireReaderLock(-1);
				try
				{
					bConnected = false;
					bAvailable = true;
					strStatus = "Disconnected";
					string closeCommand = "ZCLS\r\n";
					this.m_telnet.SendMessage(closeCommand);
					string reply = "";
					this.m_telnet.WaitFor("bye\r\n", ref reply, closeCommand);
					// The session is closed only after the wait for bye has returned.
					this.m_telnet.Disconnect();
				}
				finally
				{
					this.rwLock.ReleaseReaderLock();
				}
			}
			return true;
		}

		public override bool SendCommand(string command)
		{
			bool result = false;
			this.rwLock.AcquireReaderLock(-1);
			try
			{
				result = this.m_telnet.SendMessage(command);
				if (errorLogger != null && errorLogger.bLogging)
				{
					errorLogger.WriteToBuffer(DateTime.Now.ToString() + ":  " + command + "\r\n");
				}
			}
			finally
			{
				this.rwLock.ReleaseReaderLock();
			}
			// A failed send also flushes the logger's buffer.
			if (!result)
			{
				if (errorLogger != null && errorLogger.bLogging)
				{
					errorLogger.FlushBuffer();
				}
			}
			return result;
		}

		public override bool Receive(ref string rcv, int timeout)
		{
			int savedTimeout = this.m_telnet.timeout;
			// Timeouts above 1000 are divided by 1000 and raised by one, so 5000 becomes 6 and
			// 1500 becomes 2; values up to 1000 pass unchanged, and the session's own timeout is
			// restored after the wait.
			if (timeout > 1000)
			{
				timeout /= 1000;
				timeout++;
			}
			this.m_telnet.timeout = timeout;
			bool result;
			if (this.m_telnet.WaitFor("\n\r", ref rcv, "unknown") == 0)
			{
				result = false;
			}
			else
			{
				result = true;
			}
			this.m_telnet.timeout = savedTimeout;
			return result;
		}

		public override bool GetSinglePoint(ref int nPoint)
		{
			// Four bytes from the session become one Int32 in the machine's byte order.
			if (!this.ReadBytes(4, this.m_bufBytes))
			{
				return false;
			}
			nPoint = BitConverter.ToInt32(this.m_bufBytes, 0);
			return true;
		}

		public override bool ReadBytes(int nSize, byte[] bt)
		{
			return this.m_telnet.ReadBytes(nSize, bt);
		}

		public override bool GetDsr()
		{
			// Plays the part of the serial connector's DSR line: true while the session is
			// connected.
			return this.m_telnet != null && this.m_telnet.IsConnected();
		}

		public override bool WaitLineDisconnection()
		{
			bool result = true;
			// An already closed session counts as a lost line; otherwise the session's own wait
			// decides.
			if (this.m_telnet != null & !this.m_telnet.IsConnected())
			{
				return true;
			}
			if (this.m_telnet != null & this.m_telnet.IsConnected())
			{
				result = this.m_telnet.WaitLineDisconnection();
			}
			return result;
		}

		public override bool GetInBufferCount(out int n)
		{
			return this.m_telnet.GetInBufferCount(out n);
		}

		public override int FlushInBuffer()
		{
			this.m_telnet.FlushBuffer();
			return 1;
		}

		public override bool WaitAndGetInBufferCount(int needed, ref int nc, int dwMaxWaitTime)
		{
			return this.m_telnet.WaitAndGetInBufferCount(needed, ref nc, dwMaxWaitTime);
		}

		public override void ShakeMonitor()
		{
			this.m_telnet.ShakeMonitor();
		}

		public bool Login()
		{
			string reply = "";
			// Reads up to the first colon of the prompt, sends the username and waits for the next
			// colon, then sends the password and reads to the line end.
			this.m_telnet.WaitFor(":", ref reply, "login");
			this.m_telnet.SendAndWait(this._username, ":", ref reply);
			this.m_telnet.SendAndWait(this._passwd, "\r\n", ref reply);
			int savedTimeout = this.m_telnet.timeout;
			string separator = "@";
			string expected = "SRS@NAME:@Bye";
			// WaitFor gets three texts separated by @; a result of 0 is success, 1 or 2 is refused
			// access, and anything else a failed connection.
			int match = this.m_telnet.WaitFor(expected, separator, ref reply);
			if (match == 1 || match == 2)
			{
				bConnected = false;
				this._strErrorMessage = "access denied (username, password required)";
				strStatus = "Not able to access";
				bAccessDenied = true;
				if (match == 2)
				{
					return false;
				}
				// For result 1 the session gets five empty messages 10 ms apart and is then waited
				// on for Bye before its input is cleared.
				for (int i = 0; i < 5; i++)
				{
					this.m_telnet.SendMessage("", false);
					Thread.Sleep(10);
				}
				expected = "Bye";
				match = this.m_telnet.WaitFor(expected, separator, ref reply);
				Thread.Sleep(10);
				this.m_telnet.Clear();
				bConnected = false;
				return false;
			}
			else
			{
				if (match != 0)
				{
					this._strErrorMessage = "failed to connect";
					this.m_telnet.Clear();
					bConnected = false;
					return false;
				}
				bConnected = true;
				bAccessDenied = false;
				strStatus = "Connected";
				this.m_telnet.timeout = savedTimeout;
				return true;
			}
		}

		public override bool RequestInfo(ref string strInfo, int nTimeOut)
		{
			// A separate CUGAPing request to deviceName returns its answer in strInfo; the socket
			// library is released even when the request throws, and an exception is shown in a
			// message box.
			CUGAPing ping = new CUGAPing();
			bool result = false;
			try
			{
				ping.InitSocketLib();
				result = ping.SendRequest(this.deviceName, "123456789_123456789_1234567");
				strInfo = ping.GetAnswer();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
				result = false;
			}
			finally
			{
				ping.ReleaseSocketLib();
			}
			return result;
		}
	}
}
