using System.IO;

namespace UGAUtilLib
{
	/// <summary>
	/// Appends text to the file FileName, only while bLogging is on. The file is opened on the
	/// first write, with its folder created if missing, and stays open until Close or a new
	/// FileName.
	/// </summary>
	public class CLogger
	{
		private StreamWriter m_writer;
		private string _fileName = "";

		public bool bLogging;

		public string FileName
		{
			get
			{
				return _fileName;
			}
			set
			{
				Close();
				_fileName = value;
			}
		}

		protected void Write(string text)
		{
			if (!bLogging || _fileName.Length == 0)
			{
				return;
			}
			if (m_writer == null)
			{
				string dir = Path.GetDirectoryName(Path.GetFullPath(_fileName));
				Directory.CreateDirectory(dir);
				m_writer = new StreamWriter(_fileName, true);
			}
			m_writer.Write(text);
			m_writer.Flush();
		}

		public void Close()
		{
			if (m_writer != null)
			{
				m_writer.Close();
				m_writer = null;
			}
		}
	}
}
