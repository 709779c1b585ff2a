namespace UGARemote
{
	/// <summary>
	/// The analyzers a server shares over IPC, published as "RemoteUGAObj". Each call names the
	/// analyzer by its index in the server's pool.
	/// </summary>
	public interface IMultiUGARemote
	{
		bool ProbeUGA(int ind);
		bool CheckDeviceAvailability(int ind);
		bool IsConnectedToRGA(int ind);
		bool Connect(int ind);
		bool Disconnect(int ind);
		bool SendAsciiString(int ind, string AsciiSend);
		bool GetInBufferCount(int ind, out int nCount);
		bool WaitAndGetInBufferCount(int ind, int nn, ref int nc, int dwMaxWaitTime);
		bool GetAsciiString(int ind, ref string AsciiRcv, int dwTimeOut);
		int FlushInBuffer(int ind);
		bool IsValid(int ind);
		bool GetDsr(int ind);
		bool GetSinglePoint(int ind, ref int Current, int dwTimeOut);
		int SendBunchTestCommands(int ind);
		bool WaitLineDisconnection(int ind);
		void ShakeMonitor(int ind);
		bool ReadBytes(int ind, int nChars, ref char[] arr);
		bool GetErrorMessage(int ind, ref string strMess);
	}
}
