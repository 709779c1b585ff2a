/*
 * Telnet connector that keeps the session alive with a background thread once logged in. Connect
 * runs the same steps as CTelnetConnector.Connect and then starts MonitorThread, which every 12
 * seconds sends a bare line ending unless the telnet session has flagged activity. Disconnect
 * signals and joins that thread before the close exchange.
 */
using System;
using System.Threading;
using UGAUtilLib;
using UtilLib;

namespace InstrumentLib
{
	public class CProxyUGATelnetConnector : CTelnetConnector
	{
		private Thread m_MonitorThread;

		/// <summary>
		/// Starts signaled, so no monitor runs until Connect resets it.
		/// </summary>
		private ManualResetEvent m_monitorKilledEvent = new ManualResetEvent(true);

		public CProxyUGATelnetConnector()
		{
			this.m_telnet = new CTelnet();
			this.rwLock = new ReaderWriterLock();
			this.m_bufBytes = new byte[4];
			strStatus = "Unknown";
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
				if (result && this.m_telnet.bFirstTime)
				{
					result = this.Login();
					this.m_telnet.errorLogger = errorLogger;
				}
			}
			catch (Exception)
			{
				return false;
			}
			if (!result)
			{
				bOccupied = true;
				strStatus = "Not able to access";
			}
			if (result)
			{
				// Reset first, or the new thread would see the signaled event and return at once.
				this.m_monitorKilledEvent.Reset();
				this.m_MonitorThread = new Thread(new ThreadStart(this.MonitorThread));
				this.m_MonitorThread.Start();
			}
			return result;
		}

		public void MonitorThread()
		{
			bool running = true;
			while (running)
			{
				// True means Disconnect set the event; a timeout after 12000 ms means it is time
				// to check for activity.
				if (this.m_monitorKilledEvent.WaitOne(12000, false))
				{
					return;
				}
				if (this.m_telnet.bActivity)
				{
					this.m_telnet.bActivity = false;
				}
				else
				{
					this.rwLock.AcquireReaderLock(-1);
					if (this.m_telnet.IsConnected())
					{
						this.m_telnet.SendMessage("\r\n");
						this.m_telnet.bActivity = false;
					}
					else
					{
						// A dropped session ends the loop after the reader lock is released.
						running = false;
					}
					this.rwLock.ReleaseReaderLock();
				}
			}
		}

		public override bool Disconnect()
		{
			if (this.m_telnet.IsConnected())
			{
				// The monitor is stopped before the close exchange, so no keep-alive line can come
				// between ZCLS and its bye. A login that failed never started a monitor.
				this.m_monitorKilledEvent.Set();
				if (this.m_MonitorThread != null)
				{
					this.m_MonitorThread.Join();
				}
				this.rwLock.AcquireReaderLock(-1);
				bConnected = false;
				bAvailable = true;
				strStatus = "Disconnected";
				string closeCommand = "ZCLS\r\n";
				this.m_telnet.SendMessage(closeCommand);
				string reply = "";
				this.m_telnet.WaitFor("bye\r\n", ref reply, closeCommand);
				this.m_telnet.Disconnect();
				this.rwLock.ReleaseReaderLock();
			}
			return true;
		}
	}
}
