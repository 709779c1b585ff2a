/*
 * Serial-port connector that buffers incoming bytes and hands them to blocking readers. The
 * DataReceived handler copies each burst from the SerialPort into m_buf under the writer lock and
 * sets DataReadyEvent. ReadString, ReadBytes, ReadByte and ReadAvailable check m_buf under the
 * same lock, reset the event when the buffer is empty and then wait on it outside the lock.
 * KillThreadEvent, set by ShakeMonitor and Disconnect, wakes any such wait early. Pin changes that
 * mean a lost line set PinChangedEvent, which WaitLineDisconnection reports.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using UGAUtilLib;
using UtilLib;

namespace InstrumentLib
{
	public sealed class CSerialConnector : CConnector
	{
		/// <summary>
		/// Set by the DataReceived handler after each copy and reset by readers whenever they find
		/// m_buf empty, so a set event means bytes may be waiting.
		/// </summary>
		private ManualResetEvent DataReadyEvent;

		private ManualResetEvent PinChangedEvent;

		private ManualResetEvent MonitorEvent;

		private AutoResetEvent KillThreadEvent;

		private ManualResetEvent ThreadKilledEvent;

		private bool bReaderRunning = false;

		private ReaderWriterLock rwLock;

		private WaitHandle[] waitHandles;

		private WaitHandle[] waitOtherHandles;

		private CSerialBuffer m_buf;

		private bool m_bKill;

		private string m_strError;

		/// <summary>
		/// Four bytes, the size GetSinglePoint reads for one Int32.
		/// </summary>
		private byte[] m_bufBytes;

		private byte[] m_bufData;

		private SerialPort m_port;

		public int BaudRate
		{
			get
			{
				return this.m_port.BaudRate;
			}
			set
			{
				this.m_port.BaudRate = value;
			}
		}

		/// <summary>
		/// Setting the name also sets PortName, which SerialPort accepts only while the port is
		/// closed.
		/// </summary>
		public override string deviceName
		{
			get
			{
				return this._deviceName;
			}
			set
			{
				this._deviceName = value;
				if (this.m_port != null)
				{
					this.m_port.PortName = this._deviceName;
				}
			}
		}

		public CSerialConnector()
		{
			this.m_port = new SerialPort();
			// Defaults: 28800 baud, 8 data bits, no parity, one stop bit, RTS handshaking, 3000 ms
			// read and write timeouts, and a carriage return as the line ending that Query also
			// uses as its terminator.
			this.m_port.BaudRate = 28800;
			this.m_port.Parity = Parity.None;
			this.m_port.DataBits = 8;
			this.m_port.StopBits = StopBits.One;
			this.m_port.ReadTimeout = 3000;
			this.m_port.WriteTimeout = 3000;
			this.m_port.Handshake = Handshake.RequestToSend;
			this.m_port.DtrEnable = true;
			this.m_port.RtsEnable = true;
			this.m_port.NewLine = "\r";
			this.m_port.ReadBufferSize = 32768;
			this.m_port.WriteBufferSize = 16384;
			this.DataReadyEvent = new ManualResetEvent(false);
			this.PinChangedEvent = new ManualResetEvent(false);
			this.MonitorEvent = new ManualResetEvent(false);
			this.KillThreadEvent = new AutoResetEvent(false);
			this.ThreadKilledEvent = new ManualResetEvent(false);
			this.m_buf = new CSerialBuffer();
			this.m_bufBytes = new byte[4];
			this.m_bufData = new byte[this.m_port.ReadBufferSize];
			// WaitLineDisconnection relies on this order of indices: 0 pin change, 1 kill, 2 data.
			this.waitHandles = new WaitHandle[]
			{
				this.PinChangedEvent,
				this.KillThreadEvent,
				this.DataReadyEvent
			};
			// Readers wait on kill or data; either one just ends the wait.
			this.waitOtherHandles = new WaitHandle[]
			{
				this.KillThreadEvent,
				this.DataReadyEvent
			};
			strStatus = "Unknown";
			this.rwLock = new ReaderWriterLock();
		}

		private void LockBuffer()
		{
			this.rwLock.AcquireWriterLock(-1);
		}

		private void UnlockBuffer()
		{
			this.rwLock.ReleaseWriterLock();
		}

		public override bool Query(string command, out string response)
		{
			response = "";
			bool result;
			try
			{
				if (this.m_port == null)
				{
					result = false;
				}
				else
				{
					// The command goes out with NewLine appended and the reply is read until that
					// same text, waiting up to 5000 ms whenever the buffer runs empty; zero bytes
					// read means false.
					string newLine = this.m_port.NewLine;
					if (!this.WriteLine(command))
					{
						result = false;
					}
					else if (this.ReadLine(ref response, newLine, 5000) == 0)
					{
						result = false;
					}
					else
					{
						result = true;
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				result = false;
			}
			return result;
		}

		public override bool CheckDeviceAvailability()
		{
			return true;
		}

		public override ConnectorType GetConnectorType()
		{
			return ConnectorType.RS232;
		}

		/// <summary>
		/// An instrument must be set before connecting; a second call while connected returns true
		/// without touching the port.
		/// </summary>
		public override bool Connect()
		{
			if (instrument == null)
			{
				strStatus = "Disconnected";
				bConnected = false;
				return false;
			}
			bool result;
			if (bConnected)
			{
				result = true;
			}
			else
			{
				try
				{
					this.m_port.Open();
					this.m_port.DataReceived += new SerialDataReceivedEventHandler(this.m_port_DataReceived);
					this.m_port.PinChanged += new SerialPinChangedEventHandler(this.m_port_PinChanged);
					this.bReaderRunning = true;
					bConnected = true;
					strStatus = "Connected";
					// InitConnection runs after the flags are set; if it throws, the catch below
					// closes the port and marks the link disconnected.
					instrument.InitConnection();
				}
				catch (Exception)
				{
					// A port opened before the failure is closed again and its handlers removed.
					this.Disconnect();
					bConnected = false;
					strStatus = "Disconnected";
				}
				result = bConnected;
			}
			return result;
		}

		public override bool Disconnect()
		{
			// Handlers are removed under the writer lock, so a DataReceived or PinChanged call
			// already inside its lock finishes first.
			this.LockBuffer();
			try
			{
				this.m_port.DataReceived -= new SerialDataReceivedEventHandler(this.m_port_DataReceived);
				this.m_port.PinChanged -= new SerialPinChangedEventHandler(this.m_port_PinChanged);
			}
			catch (Exception)
			{
			}
			this.UnlockBuffer();
			try
			{
				if (this.m_port.IsOpen)
				{
					this.m_port.Close();
				}
				this.LockBuffer();
				this.m_buf.Clear();
				this.UnlockBuffer();
				bConnected = false;
				bAvailable = true;
				strStatus = "Disconnected";
				// Wakes a reader or WaitLineDisconnection still blocked on this connector.
				this.KillThreadEvent.Set();
				this.bReaderRunning = false;
			}
			catch (Exception)
			{
				// If closing throws, the link is marked neither connected nor available, the
				// status becomes unknown and false is returned.
				bConnected = false;
				bAvailable = false;
				strStatus = "Not known";
				this.KillThreadEvent.Set();
				this.bReaderRunning = false;
				return false;
			}
			return true;
		}

		private static void ReadingFunc(object data)
		{
			if (data is CSerialConnector)
			{
				CSerialConnector connector = (CSerialConnector)data;
				connector.Go();
			}
		}

		public void Go()
		{
			this.bReaderRunning = false;
			do
			{
			}
			while (this.bReaderRunning);
		}

		public void m_port_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			// Events that arrive after Disconnect cleared bConnected are ignored.
			if (!bConnected)
			{
				return;
			}
			this.LockBuffer();
			try
			{
				// One read takes what BytesToRead reported; m_bufData is as large as the port's
				// read buffer.
				int bytesToRead = this.m_port.BytesToRead;
				int bytesRead = this.m_port.Read(this.m_bufData, 0, bytesToRead);
				for (int i = 0; i < bytesRead; i++)
				{
					this.m_buf.Add(this.m_bufData[i]);
				}
			}
			catch (Exception ex)
			{
				this.m_strError = ex.Message;
			}
			// Set even when the read threw, so a waiting reader wakes and finds whatever the
			// buffer holds.
			this.DataReadyEvent.Set();
			this.UnlockBuffer();
		}

		public void m_port_PinChanged(object sender, SerialPinChangedEventArgs e)
		{
			bool lineLost = false;
			if (!bConnected)
			{
				return;
			}
			this.LockBuffer();
			// A break or a carrier-detect change counts as a lost line; a DSR change counts only
			// when DSR has dropped.
			if (e.EventType == SerialPinChange.Break || e.EventType == SerialPinChange.CDChanged)
			{
				lineLost = true;
			}
			if (e.EventType == SerialPinChange.DsrChanged && !this.GetDsr())
			{
				lineLost = true;
			}
			if (lineLost)
			{
				this.PinChangedEvent.Set();
			}
			this.UnlockBuffer();
		}

		public override bool SendCommand(string command)
		{
			bool result = true;
			try
			{
				this.LockBuffer();
				this.m_port.WriteLine(command);
			}
			catch (Exception ex)
			{
				Console.Write("WRITING error");
				Console.WriteLine(ex.Message);
				result = false;
			}
			finally
			{
				this.UnlockBuffer();
			}
			// A write error is written to the console and reported as false.
			return result;
		}

		public override bool Receive(ref string rcv, int timeout)
		{
			bool result;
			// The line must end with a newline followed by a carriage return, in that order;
			// ReadLine returns 0 on failure or timeout.
			if (this.ReadLine(ref rcv, "\n\r", timeout) == 0)
			{
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		public override bool GetInBufferCount(out int n)
		{
			this.LockBuffer();
			// Counts only bytes already copied into m_buf, not those still held by the driver.
			n = this.m_buf.GetSize();
			this.UnlockBuffer();
			return true;
		}

		public override bool GetDsr()
		{
			bool dsrHolding;
			try
			{
				dsrHolding = this.m_port.DsrHolding;
			}
			catch (Exception)
			{
				dsrHolding = false;
			}
			return dsrHolding;
		}

		public override bool GetSinglePoint(ref int nPoint)
		{
			// Waits up to 2000 ms for data, then converts four bytes in the machine's byte order;
			// on a little-endian machine bytes 01 00 00 00 give 1.
			if (!this.ReadBytes(4, this.m_bufBytes, 2000))
			{
				return false;
			}
			nPoint = BitConverter.ToInt32(this.m_bufBytes, 0);
			return true;
		}

		public override bool WaitLineDisconnection()
		{
			// Blocks with no timeout until a pin change, a shake or disconnect, or new data.
			int signaled = WaitHandle.WaitAny(this.waitHandles);
			this.MonitorEvent.Set();
			this.LockBuffer();
			if (this.m_buf.IsEmpty())
			{
				this.DataReadyEvent.Reset();
			}
			this.UnlockBuffer();
			bool result;
			// True means the line was lost (index 0) or the wait was shaken (index 1); false means
			// data only arrived, so the caller can wait again.
			if (signaled == 0)
			{
				this.PinChangedEvent.Reset();
				this.MonitorEvent.Reset();
				result = true;
			}
			else if (signaled == 1)
			{
				this.KillThreadEvent.Reset();
				result = true;
			}
			else
			{
				this.MonitorEvent.Reset();
				result = false;
			}
			return result;
		}

		public override bool WaitAndGetInBufferCount(int needed, ref int nc, int dwMaxWaitTime)
		{
			if (this.m_port == null)
			{
				MessageBox.Show("Fatal Error");
				this._strErrorMessage = "Fatal error, m_Port is NULL";
				return false;
			}
			this.LockBuffer();
			nc = this.m_buf.GetSize();
			if (this.m_buf.IsEmpty())
			{
				this.DataReadyEvent.Reset();
			}
			this.UnlockBuffer();
			bool result = true;
			DateTime start = DateTime.Now;
			// Polls every millisecond until m_buf holds needed bytes; with needed 4, 2 bytes held
			// and a 2000 ms limit, it gives false after 2000 ms with "Time out: bytes needed=4
			// nCount=2".
			while (nc < needed)
			{
				Thread.Sleep(1);
				TimeSpan elapsed = DateTime.Now - start;
				if (elapsed.TotalMilliseconds >= dwMaxWaitTime)
				{
					result = false;
					this._strErrorMessage = "Time out: bytes needed=" + needed.ToString() + " nCount=" + nc.ToString();
					break;
				}
				this.LockBuffer();
				nc = this.m_buf.GetSize();
				this.UnlockBuffer();
			}
			return result;
		}

		private bool WriteLine(string str)
		{
			this.LockBuffer();
			bool result = true;
			try
			{
				this.m_port.WriteLine(str);
			}
			catch (Exception)
			{
				result = false;
			}
			this.UnlockBuffer();
			return result;
		}

		/// <summary>
		/// Same check-then-wait pattern as ReadString, but the wait has no timeout.
		/// </summary>
		private bool ReadByte(ref byte ch)
		{
			bool ok = true;
			bool mustWait = false;
			this.LockBuffer();
			if (this.m_buf.IsEmpty())
			{
				if (this.DataReadyEvent.WaitOne(0, false))
				{
					this.DataReadyEvent.Reset();
				}
				mustWait = true;
			}
			this.UnlockBuffer();
			if (mustWait)
			{
				WaitHandle.WaitAny(this.waitOtherHandles, -1, false);
			}
			if (this.m_bKill)
			{
				return false;
			}
			this.LockBuffer();
			ok = this.m_buf.ReadByte(ref ch);
			if (this.m_buf.IsEmpty())
			{
				this.DataReadyEvent.Reset();
			}
			this.UnlockBuffer();
			return ok;
		}

		public int ReadLine(ref string strRead, string term, int nTimeOut)
		{
			int result = 0;
			if (this.ReadString(2056, ref result, ref strRead, term, nTimeOut))
			{
				return result;
			}
			return 0;
		}

		public bool ReadString(int nMaxRead, ref int nActualRead, ref string strRead, string term, int nTimeOut)
		{
			bool ok = false;
			bool reading = true;
			byte ch = 0;
			strRead = "";
			int count = 0;
			int termLength = term.Length;
			int matched = 0;
			while (reading)
			{
				this.LockBuffer();
				bool mustWait = false;
				// The event is reset under the lock the handler also takes, so data added after
				// this check sets it again and the wait below cannot miss it.
				if (this.m_buf.IsEmpty())
				{
					if (this.DataReadyEvent.WaitOne(0, false))
					{
						this.DataReadyEvent.Reset();
					}
					mustWait = true;
				}
				this.UnlockBuffer();
				if (mustWait)
				{
					// No data for nTimeOut milliseconds ends the read with failure.
					int signaled = WaitHandle.WaitAny(this.waitOtherHandles, nTimeOut, false);
					if (WaitHandle.WaitTimeout == signaled)
					{
						return false;
					}
				}
				if (this.m_bKill)
				{
					this.m_bKill = false;
					return false;
				}
				this.LockBuffer();
				ok = this.m_buf.ReadByte(ref ch);
				this.UnlockBuffer();
				if (ok)
				{
					// The terminator is matched one character at a time; any other byte starts
					// the match again, so only its characters in a row end the line.
					if (ch == Convert.ToByte(term[matched]))
					{
						matched++;
					}
					else
					{
						// For term "\n\r", the bytes \n \n \r end the line: the second \n fails to
						// match \r but matches term[0], so matched stays 1, and \r then makes it
						// 2.
						matched = ch == Convert.ToByte(term[0]) ? 1 : 0;
					}
					// The terminator is kept in strRead; for term "\r", the bytes O K \r give
					// "OK\r" and a count of 3.
					strRead += Convert.ToChar(ch).ToString();
					count++;
					if (matched == termLength)
					{
						ok = true;
						reading = false;
					}
					// With nMaxRead 2056 from ReadLine, a 2057th byte without a full terminator
					// ends the read as a failure.
					if (count > nMaxRead)
					{
						ok = false;
						this.m_strError = "Command exceeds the buffer size";
						reading = false;
					}
				}
			}
			nActualRead = count;
			return ok;
		}

		public bool ReadBytes(int nSize, byte[] bt, int nTimeOut)
		{
			bool ok = true;
			bool mustWait = false;
			this.LockBuffer();
			if (this.m_buf.IsEmpty())
			{
				if (this.DataReadyEvent.WaitOne(0, false))
				{
					this.DataReadyEvent.Reset();
				}
				mustWait = true;
			}
			this.UnlockBuffer();
			if (mustWait)
			{
				// A timed-out wait is not itself a failure here; the result rests on whether
				// m_buf.ReadBytes returns nonzero.
				WaitHandle.WaitAny(this.waitOtherHandles, nTimeOut, false);
			}
			if (this.m_bKill)
			{
				this.m_bKill = false;
				return false;
			}
			this.LockBuffer();
			ok = (this.m_buf.ReadBytes(nSize, bt) != 0);
			if (this.m_buf.IsEmpty())
			{
				this.DataReadyEvent.Reset();
			}
			this.UnlockBuffer();
			return ok;
		}

		public bool ReadAvailable(ref string str, int nTimeOut)
		{
			bool mustWait = false;
			this.LockBuffer();
			int count = 0;
			if (this.m_buf.IsEmpty())
			{
				if (this.DataReadyEvent.WaitOne(0, false))
				{
					this.DataReadyEvent.Reset();
				}
				mustWait = true;
			}
			this.UnlockBuffer();
			if (mustWait)
			{
				WaitHandle.WaitAny(this.waitOtherHandles, nTimeOut, false);
			}
			if (this.m_bKill)
			{
				this.m_bKill = false;
				return false;
			}
			this.LockBuffer();
			count = this.m_buf.ReadAvailable(ref str);
			this.UnlockBuffer();
			// True only when at least one byte was taken from the buffer into str.
			if (count > 0)
			{
				return true;
			}
			return false;
		}

		public override int FlushInBuffer()
		{
			try
			{
				// Discards bytes still in the driver before emptying m_buf; errors are ignored and
				// 1 is returned every time.
				this.m_port.ReadExisting();
			}
			catch (Exception)
			{
			}
			this.LockBuffer();
			this.m_buf.Clear();
			this.UnlockBuffer();
			return 1;
		}

		public override void ShakeMonitor()
		{
			// Wakes a blocked reader, or WaitLineDisconnection, which reports it as index 1.
			this.KillThreadEvent.Set();
		}

		public override bool ReadBytes(int n, byte[] bt)
		{
			// The base overload gets a 10000 ms wait for data.
			return this.ReadBytes(n, bt, 10000);
		}
	}
}
