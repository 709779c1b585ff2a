using System.Text;
using UGAUtilLib;

namespace UtilLib
{
	/// <summary>
	/// Error log of one connection. Lines are collected in a buffer and reach the file on
	/// FlushBuffer. The header (the instrument info) goes in once per file: bHeader tells that it
	/// has been written, and a new file name clears it.
	/// </summary>
	public class CErrorLogger : CLogger
	{
		private StringBuilder m_buffer = new StringBuilder();

		public bool bHeader;

		public void WriteHeaderToBuffer(string header)
		{
			if (bHeader)
			{
				return;
			}
			lock (m_buffer)
			{
				m_buffer.Append(header);
			}
			bHeader = true;
		}

		public void WriteToBuffer(string text)
		{
			lock (m_buffer)
			{
				m_buffer.Append(text);
			}
		}

		public void FlushBuffer()
		{
			lock (m_buffer)
			{
				Write(m_buffer.ToString());
				m_buffer.Length = 0;
			}
		}

		public void WriteAndFlush(string text)
		{
			WriteToBuffer(text);
			FlushBuffer();
		}
	}
}
