/*
 * Drives a UGA instrument over a telnet session: it connects, logs in, sends commands, reads
 * replies and disconnects. The ReaderWriterLock serializes whole exchanges, so one request and its
 * reply are not interleaved with another thread's traffic. Connect opens the socket and, on a
 * first-time connection, runs Login and the instrument's setup calls. The flags bConnected,
 * bAccessDenied, bOccupied and strStatus record the outcome for callers. RequestInfo does not use
 * the telnet session; it queries the device by name through a separate ping helper.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using UGAUtilLib;
using UtilLib;

namespace InstrumentLib
{
	/// <summary>
	/// Summary description for CTelnetUGAConnector.
	/// </summary>
	public class CTelnetUGAConnector:CConnector
	{
		/// <summary>
		/// Guards each telnet exchange in Query, Connect, Disconnect and SendCommand; it is
		/// acquired with a timeout of -1, so callers wait indefinitely for it.
		/// </summary>
		private ReaderWriterLock rwLock;
		private CTelnet m_telnet;
		/// <summary>
		/// Four-byte scratch buffer that GetSinglePoint reuses on every call instead of allocating
		/// a new one.
		/// </summary>
		byte[] m_bufBytes;
		// UserName
		private string _username;
		public string Username
		{
			set{_username = value;}
			get{return _username;}
		}
		private int _PortNumber;
		public int PortNumber
		{
			get
			{
				return _PortNumber;
			}
			set
			{
				_PortNumber = value;
			}
		}
		// password
		private string _passwd;
		public string Passwd
		{
			set{_passwd = value;}
			get{return _passwd;}
		}

		/// <summary>
		/// Reports the live socket state from the telnet object under a lock on this, rather than a
		/// stored flag.
		/// </summary>
		public override bool bConnected
		{
			get
			{
				lock(this)
				{
					return m_telnet.IsConnected();
				}
			}
		}
		public override string deviceName
		{
			set
			{ 
				// The address is forwarded at once, so the next Connect targets the new device
				// name.
				_deviceName = value;
				if (m_telnet !=null)
					m_telnet.Address=_deviceName;
			}
			get{return _deviceName;}
		}


		public CTelnetUGAConnector():base()
		{
			m_telnet = new CTelnet();
			rwLock = new ReaderWriterLock();
			m_bufBytes = new byte[4];
			strStatus = "Unknown";
			this.PortNumber = 818;			// 초기값 UGA 연결 Port
		}

		public  override bool Query(string command, out string response)
		{
			try
			{
				rwLock.AcquireWriterLock(-1);

				if(m_telnet == null || !m_telnet.IsConnected())
				{
					response = "";
					return false;
				}

				
				string strRes = "";

				// Drops leftover input so the text read back belongs only to this command;
				// SendAndWait then reads until a newline.
				m_telnet.Clear();
				m_telnet.SendAndWait(command, "\n", ref strRes);
				response = strRes;
				if(errorLogger!= null && errorLogger.bLogging)
					errorLogger.WriteToBuffer(DateTime.Now.ToString() + ":  " + command + "  resp:" + strRes + "\r\n");
			}
			catch(	Exception e)
			{
				response = "";
				if(errorLogger !=null && errorLogger.bLogging)
					errorLogger.WriteAndFlush(e.Message + "\r\n");
				return false;
			}
			finally
			{
				rwLock.ReleaseReaderLock();
			}
			return true;
		}

		public override bool CheckDeviceAvailability()
		{
			// dummy operation
			return true;
		}

		public override ConnectorType GetConnectorType()
		{
			return ConnectorType.ETHERNET;
		}

		public override bool Connect()
		{
			// Without an instrument there is nothing to log in to or initialise, so the connector
			// reports itself disconnected.
			if (instrument==null)
			{
				strStatus = "Disconnected";
				bConnected = false;
				return false;
			}
			if (m_telnet==null)
				return false;

			rwLock.AcquireWriterLock(-1);
			bool bRet;
			try
			{
				// The port is copied on every Connect, so changing PortNumber after construction
				// takes effect on the next connect.
				m_telnet.PortNumber = this.PortNumber;
				bRet = m_telnet.Connect();

				// Login and instrument setup run only when the socket opened and the telnet
				// reports bFirstTime; otherwise the bare connect result is returned.
				if (bRet && m_telnet.bFirstTime)
				{
					// Cleared before Login so a denial left from an earlier attempt cannot
					// suppress the "Not able to access" status below.
					bAccessDenied = false;
					bRet = Login();
					if(bRet )
					{
						string strInfo = "";
						instrument.QueryInstrumentInfo(out strInfo);
					}

					// InitConnection runs even when Login failed; only the info query depends on a
					// successful login.
					instrument.InitConnection();
					m_telnet.errorLogger = errorLogger;
				}				
			}

			catch(Exception )
			{
				bConnected = false;
				bRet = false;
			}
			finally
			{
				rwLock.ReleaseWriterLock();
			}
			// A failure that was not a credential denial marks the device as occupied.
			if (!bRet && !bAccessDenied)
			{
				bOccupied = true;
				strStatus = "Not able to access";
			}
			
			return bRet;
		}

		public override bool Disconnect()
		{
			int ret=0;
			if (bConnected)
			{
				rwLock.AcquireWriterLock(-1);
				try
				{
					// State flags are reset before the close handshake, so the connector reads as
					// disconnected even if the handshake throws.
					bConnected = false;
					bAvailable = true;
					strStatus = "Disconnected";
					string command = "ZCLS\r\n";
					m_telnet.SendMessage(command);
					if(errorLogger!= null && errorLogger.bLogging)
						errorLogger.WriteToBuffer(DateTime.Now.ToString() + ":  " + command+ "\r\n");

					string strRes="";
					ret = m_telnet.WaitFor("bye", ref strRes, command);
					if(errorLogger!= null && errorLogger.bLogging)
						errorLogger.WriteToBuffer(DateTime.Now.ToString() + ":response  " + strRes+ "\r\n");

					m_telnet.Disconnect();
					if (instrument!=null)
					{
						instrument.CleanConnection();
					}
				}
				finally
				{
					rwLock.ReleaseWriterLock();
				}
				// The socket is already closed at this point; a zero from WaitFor, meaning "bye"
				// was not seen, only changes the return value.
				if (ret==0)
					return false;
			}
			return true;
		}

		public override bool SendCommand(string command)
		{
			bool bRet = false;

			rwLock.AcquireWriterLock(-1);
			try
			{
				bRet = m_telnet.SendMessage(command);
				if(errorLogger!= null && errorLogger.bLogging)
					errorLogger.WriteToBuffer(DateTime.Now.ToString() + ":  " + command+ "\r\n");
			}
			finally
			{
				rwLock.ReleaseWriterLock();
			}

			if(!bRet)
			{
				if(errorLogger!= null && errorLogger.bLogging)
					errorLogger.FlushBuffer();
			}
			return bRet;
		}

		public override bool Receive(ref String rcv, int timeout)
		{
			int savedTimeout=m_telnet.timeout;
			// Timeouts above 1000 are scaled down and rounded up by one, e.g. 5000 becomes 5 + 1 =
			// 6; values of 1000 or less pass unchanged.
			if(timeout >1000)
			{
				timeout = timeout /1000;
				timeout +=1;
			}
			m_telnet.timeout= timeout;
            			
			bool bResult;
			if(m_telnet.WaitFor("\n\r", ref rcv, "unknown") == 0) 	bResult=false; 
			else bResult = true;				
			// The session's own timeout is restored so later calls are unaffected by this read.
			m_telnet.timeout= savedTimeout;
			return bResult;
		}

		public override bool GetSinglePoint(ref int nPoint)
		{
			
			if (!this.ReadBytes(4, m_bufBytes))
                return false;

			// BitConverter reads the four bytes in the machine's byte order.
			nPoint = BitConverter.ToInt32(m_bufBytes, 0);
			return true;
		}

		public override bool ReadBytes(int nSize, byte[] bt)
		{
			return m_telnet.ReadBytes(nSize, bt);
		}

		public override bool GetDsr()
		{
			return true;
		}

		public override bool WaitLineDisconnection()
		{
			bool bRet=true;
			if(m_telnet!=null & m_telnet.IsConnected())
			{
				bRet = m_telnet.WaitLineDisconnection();
			}
			return bRet;
		}

		public override bool GetInBufferCount(out int n)
		{
			return m_telnet.GetInBufferCount(out n);
		}

		public override int FlushInBuffer()
		{
			m_telnet.FlushBuffer();
			// Always reports 1; the telnet flush returns nothing to pass on.
			return 1;
		}

		public override bool WaitAndGetInBufferCount(int needed, ref int nc, int dwMaxWaitTime)
		{
			return m_telnet.WaitAndGetInBufferCount(needed, ref nc, dwMaxWaitTime);
		}

		public override void ShakeMonitor()
		{
			m_telnet.ShakeMonitor();
		}

		/// <summary>
		/// Waits for the login prompt, sends Username and Passwd, then matches the reply; it sets
		/// bConnected and strStatus itself, and Connect calls it under the writer lock.
		/// </summary>
		public bool Login()
		{
			string strRes = "";
			// request username.
			m_telnet.WaitFor(":", ref strRes, "login");
			m_telnet.SendAndWait(Username, ":", ref strRes);
			// request password
			m_telnet.SendAndWait(Passwd, "\r\n", ref strRes);
			// monitor response
			int savedTimeout = m_telnet.timeout;
			string prompt = "@";
			string strPattern = "SRS@NAME:@Bye";
			//if wait for login ends unsuccessful.
			int ret = m_telnet.WaitFor(strPattern, prompt, ref strRes);
			Thread.Sleep(10);
			// A result of 1 or 2 counts as access denied, and 2 returns at once; any other nonzero
			// result is a general failure, and only 0 counts as authenticated.
			if (ret == 1 || ret == 2)
			{
				bConnected = false;
				bAccessDenied = true;
				_strErrorMessage = "access denied (username, password required)";
				strStatus = "access denied";
				if(ret == 2) //already connected
					return false;
				
				// just try refreshing
				Thread.Sleep(10);
				// Up to four empty sends, stopping early when the denial pattern yields 1; the
				// method returns false whatever the loop finds.
				for(int i=0; i<4; i++)
				{
					m_telnet.SendMessage("",false);
					//connection denied response
					strPattern = "UGA@Bye@Name:@Password:";
					ret = m_telnet.WaitFor(strPattern, prompt, ref strRes);
					if (ret == 1)
						break;
					Thread.Sleep(10);
					
				}
				//clean up stack
				m_telnet.Clear();
				bConnected = false;				
				return false;
			}
			else if(ret!=0)
			{
				//error occurred
				_strErrorMessage = "failed to connect";
				m_telnet.Clear();
				if(instrument!= null)
					instrument.status = _strErrorMessage;
				bConnected = false;
				return false;
			}
			// authentication passed
			bConnected = true;
			strStatus = "Connected";
			// reset time out value
			m_telnet.timeout = savedTimeout;
			return true;
		}

		// Name@
		//Connection denied.
		//Bye

		public override bool RequestInfo(ref string strInfo, int nTimeOut)
		{
			// Works outside the telnet session and its lock, using a ping helper addressed by
			// deviceName; strInfo is empty unless the request succeeded.
			CUGAPing ping = new CUGAPing();
			bool ret = false;
			try
			{
				bool bInit = ping.InitSocketLib();
				if (bInit)
				{
					ret = ping.SendRequest(deviceName, "123456789_123456789_1234567");
				}

				if (ret)
					strInfo = ping.GetAnswer();
				else
					strInfo = "";
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message);
				ret = false;
			}
			finally
			{
				// The socket library is released in finally, even when InitSocketLib failed or an
				// exception was shown.
				ping.ReleaseSocketLib();
			}
			return ret;
		}
	}
}
