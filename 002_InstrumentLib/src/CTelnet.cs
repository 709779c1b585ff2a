using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using UtilLib;

namespace UGAUtilLib
{
	/// <summary>
	/// Telnet session with the analyzer over TCP. A reader thread appends every received byte to
	/// the input buffer; the waits search that buffer, one character per byte, ignoring case, and
	/// give up after timeout seconds or when the line drops. Every message sent ends in CR LF.
	/// </summary>
	public class CTelnet
	{
		private TcpClient m_client;
		private NetworkStream m_stream;
		private List<byte> m_inBuffer = new List<byte>();
		private ManualResetEvent m_lineDownEvent = new ManualResetEvent(true);
		private AutoResetEvent m_shakeEvent = new AutoResetEvent(false);

		public string Address = "";
		public int PortNumber;
		// in seconds.
		public int timeout = 10;
		/// <summary>
		/// True after a Connect that opened a new session, false after one that found it open.
		/// </summary>
		public bool bFirstTime;
		/// <summary>
		/// Set by traffic either way; a keep-alive monitor clears it.
		/// </summary>
		public bool bActivity;
		public CErrorLogger errorLogger;
		public string StrStatus = "Disconnected";

		public bool Connect()
		{
			if (IsConnected())
			{
				bFirstTime = false;
				return true;
			}
			try
			{
				m_client = new TcpClient();
				m_client.Connect(Address, PortNumber);
				m_stream = m_client.GetStream();
			}
			catch (Exception e)
			{
				StrStatus = e.Message;
				m_client = null;
				return false;
			}
			Clear();
			m_lineDownEvent.Reset();
			Thread reader = new Thread(ReadLoop);
			reader.IsBackground = true;
			reader.Start(m_client);
			bFirstTime = true;
			StrStatus = "Connected";
			return true;
		}

		private void ReadLoop(object state)
		{
			TcpClient client = (TcpClient)state;
			NetworkStream stream = client.GetStream();
			byte[] data = new byte[4096];
			bool bLineDown = false;
			while (!bLineDown)
			{
				int n = 0;
				try
				{
					n = stream.Read(data, 0, data.Length);
					bLineDown = n == 0;
				}
				catch (Exception)
				{
					bLineDown = true;
				}
				lock (m_inBuffer)
				{
					// A session closed by Disconnect no longer feeds the buffer.
					if (stream != m_stream)
					{
						return;
					}
					for (int i = 0; i < n; i++)
					{
						m_inBuffer.Add(data[i]);
					}
					// The unit closed the line: our end of the socket is closed too.
					if (bLineDown)
					{
						client.Close();
						m_lineDownEvent.Set();
					}
					Monitor.PulseAll(m_inBuffer);
				}
				bActivity = n > 0;
			}
		}

		public void Disconnect()
		{
			if (m_client != null)
			{
				m_client.Close();
			}
			lock (m_inBuffer)
			{
				m_stream = null;
				m_lineDownEvent.Set();
				Monitor.PulseAll(m_inBuffer);
			}
			StrStatus = "Disconnected";
		}

		public bool IsConnected()
		{
			return m_client != null && !m_lineDownEvent.WaitOne(0, false);
		}

		public bool SendMessage(string message)
		{
			return SendMessage(message, true);
		}

		/// <summary>
		/// bMarkActivity false sends a line that does not count as traffic for the monitor.
		/// </summary>
		public bool SendMessage(string message, bool bMarkActivity)
		{
			if (!IsConnected())
			{
				return false;
			}
			message += "\r\n";
			byte[] bytes = new byte[message.Length];
			for (int i = 0; i < message.Length; i++)
			{
				bytes[i] = (byte)message[i];
			}
			try
			{
				m_stream.Write(bytes, 0, bytes.Length);
			}
			catch (Exception e)
			{
				Log("send " + message.Trim() + ": " + e.Message);
				return false;
			}
			if (bMarkActivity)
			{
				bActivity = true;
			}
			return true;
		}

		public bool SendAndWait(string command, string terminator, ref string reply)
		{
			return SendMessage(command) && WaitFor(terminator, ref reply, command) != 0;
		}

		/// <summary>
		/// Waits for text; reply gets what came before it. Returns 0 when it never came, logging
		/// which command was waiting.
		/// </summary>
		public int WaitFor(string text, ref string reply, string command)
		{
			if (WaitForAny(new string[] { text }, ref reply) < 0)
			{
				Log("timeout waiting for \"" + text.Trim() + "\" after " + command.Trim());
				return 0;
			}
			return 1;
		}

		/// <summary>
		/// Waits for any of the alternatives in patterns, split on separator, and returns the index
		/// of the one seen first in the input, or -1 when none came.
		/// </summary>
		public int WaitFor(string patterns, string separator, ref string reply)
		{
			return WaitForAny(patterns.Split(new string[] { separator }, StringSplitOptions.None), ref reply);
		}

		private int WaitForAny(string[] patterns, ref string reply)
		{
			DateTime end = DateTime.Now.AddSeconds(timeout);
			lock (m_inBuffer)
			{
				while (true)
				{
					string text = BufferText();
					int found = -1;
					int foundAt = text.Length;
					for (int i = 0; i < patterns.Length; i++)
					{
						int at = text.IndexOf(patterns[i], StringComparison.OrdinalIgnoreCase);
						if (at >= 0 && at < foundAt)
						{
							found = i;
							foundAt = at;
						}
					}
					if (found >= 0)
					{
						reply = text.Substring(0, foundAt).Trim('\r', '\n');
						m_inBuffer.RemoveRange(0, foundAt + patterns[found].Length);
						return found;
					}
					if (!WaitForData(end))
					{
						reply = text;
						return -1;
					}
				}
			}
		}

		/// <summary>
		/// Called under the buffer lock: false once the time is up or the line is down.
		/// </summary>
		private bool WaitForData(DateTime end)
		{
			TimeSpan left = end - DateTime.Now;
			if (left <= TimeSpan.Zero || !IsConnected())
			{
				return false;
			}
			Monitor.Wait(m_inBuffer, left);
			return true;
		}

		private string BufferText()
		{
			char[] chars = new char[m_inBuffer.Count];
			for (int i = 0; i < chars.Length; i++)
			{
				chars[i] = (char)m_inBuffer[i];
			}
			return new string(chars);
		}

		public void Clear()
		{
			lock (m_inBuffer)
			{
				m_inBuffer.Clear();
			}
		}

		public void FlushBuffer()
		{
			Clear();
		}

		public bool ReadBytes(int nSize, byte[] bt)
		{
			DateTime end = DateTime.Now.AddSeconds(timeout);
			lock (m_inBuffer)
			{
				while (m_inBuffer.Count < nSize)
				{
					if (!WaitForData(end))
					{
						return false;
					}
				}
				m_inBuffer.CopyTo(0, bt, 0, nSize);
				m_inBuffer.RemoveRange(0, nSize);
			}
			return true;
		}

		public bool GetInBufferCount(out int n)
		{
			lock (m_inBuffer)
			{
				n = m_inBuffer.Count;
			}
			return m_client != null;
		}

		/// <summary>
		/// Waits up to dwMaxWaitTime milliseconds for at least needed bytes; nc gets the count seen.
		/// </summary>
		public bool WaitAndGetInBufferCount(int needed, ref int nc, int dwMaxWaitTime)
		{
			DateTime end = DateTime.Now.AddMilliseconds(dwMaxWaitTime);
			lock (m_inBuffer)
			{
				while (m_inBuffer.Count < needed && WaitForData(end))
				{
				}
				nc = m_inBuffer.Count;
			}
			return nc >= needed;
		}

		/// <summary>
		/// Blocks until the line drops or ShakeMonitor wakes it.
		/// </summary>
		public bool WaitLineDisconnection()
		{
			WaitHandle.WaitAny(new WaitHandle[] { m_lineDownEvent, m_shakeEvent });
			return true;
		}

		public void ShakeMonitor()
		{
			m_shakeEvent.Set();
		}

		private void Log(string text)
		{
			if (errorLogger != null && errorLogger.bLogging)
			{
				errorLogger.WriteAndFlush(DateTime.Now.ToString() + ":  " + text + "\r\n");
			}
		}
	}
}
