using System;
using System.Net;
using System.Net.Sockets;

namespace UGAUtilLib
{
	/// <summary>
	/// Asks a unit for its info block over UDP: name (6 characters), serial number (4 bytes, most
	/// significant first), the host using it (4 bytes, all zero when free) and firmware version (6
	/// characters). The answer keeps one character per byte.
	/// </summary>
	public class CUGAPing
	{
		public const int PING_PORT = 818;

		// in milliseconds.
		public int timeout = 1000;

		private UdpClient m_client;
		private string m_answer = "";

		public bool InitSocketLib()
		{
			m_client = new UdpClient(AddressFamily.InterNetwork);
			m_client.Client.ReceiveTimeout = timeout;
			return true;
		}

		/// <summary>
		/// Sends the request and waits for the answer; false when the unit can't be reached or
		/// does not answer in time.
		/// </summary>
		public bool SendRequest(string host, string text)
		{
			m_answer = "";
			byte[] request = new byte[text.Length];
			for (int i = 0; i < text.Length; i++)
			{
				request[i] = (byte)text[i];
			}
			try
			{
				m_client.Send(request, request.Length, host, PING_PORT);
				IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
				byte[] answer = m_client.Receive(ref remote);
				char[] chars = new char[answer.Length];
				for (int i = 0; i < answer.Length; i++)
				{
					chars[i] = (char)answer[i];
				}
				m_answer = new string(chars);
			}
			catch (SocketException)
			{
				return false;
			}
			return true;
		}

		public string GetAnswer()
		{
			return m_answer;
		}

		public void ReleaseSocketLib()
		{
			m_client.Close();
		}
	}
}
