// Stand-in for the server program that shares the analyzers with other programs over IPC. It
// is not that program: it registers an IpcChannel named on its command line, publishes
// "RemoteUGAObj", and hands each call to the InstrumentLib connector at that index of a pool
// holding the Ethernet analyzers given on its command line.
// Usage: UGARemoteServer channel address user password [address user password ...]
using System;
using System.Net;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using InstrumentLib;
using UGARemote;

class RemoteUGAObj : MarshalByRefObject, IMultiUGARemote
{
	static CConnector At(int ind)
	{
		return CInstrumentPool.Instance[ind];
	}

	public override object InitializeLifetimeService()
	{
		return null;
	}

	public bool ProbeUGA(int ind) { return CInstrumentProbe.ProbeUGA(At(ind)); }
	public bool CheckDeviceAvailability(int ind) { return At(ind).CheckDeviceAvailability(); }
	public bool IsConnectedToRGA(int ind) { return At(ind).bConnected; }
	public bool Connect(int ind) { return At(ind).Connect(); }
	public bool Disconnect(int ind) { return At(ind).Disconnect(); }
	public bool SendAsciiString(int ind, string AsciiSend) { return At(ind).SendCommand(AsciiSend); }
	public bool GetInBufferCount(int ind, out int nCount) { return At(ind).GetInBufferCount(out nCount); }
	public bool WaitAndGetInBufferCount(int ind, int nn, ref int nc, int dwMaxWaitTime) { return At(ind).WaitAndGetInBufferCount(nn, ref nc, dwMaxWaitTime); }
	public bool GetAsciiString(int ind, ref string AsciiRcv, int dwTimeOut) { return At(ind).Receive(ref AsciiRcv, dwTimeOut); }
	public int FlushInBuffer(int ind) { return At(ind).FlushInBuffer(); }
	public bool IsValid(int ind) { return At(ind).IsValid(); }
	public bool GetDsr(int ind) { return At(ind).GetDsr(); }
	public bool GetSinglePoint(int ind, ref int Current, int dwTimeOut) { return At(ind).GetSinglePoint(ref Current); }
	public int SendBunchTestCommands(int ind) { return 0; }
	public bool WaitLineDisconnection(int ind) { return At(ind).WaitLineDisconnection(); }
	public void ShakeMonitor(int ind) { At(ind).ShakeMonitor(); }

	public bool ReadBytes(int ind, int nChars, ref char[] arr)
	{
		byte[] bytes = new byte[nChars];
		if (!At(ind).ReadBytes(nChars, bytes))
			return false;
		for (int i = 0; i < nChars; i++)
			arr[i] = (char)bytes[i];
		return true;
	}

	public bool GetErrorMessage(int ind, ref string strMess)
	{
		strMess = At(ind).GetErrorMessage();
		return true;
	}
}

static class UGARemoteServer
{
	static void Main(string[] args)
	{
		CInstrumentPool pool = CInstrumentPool.Instance;
		for (int i = 1; i + 2 < args.Length; i += 3)
		{
			CLoginInfo login = new CLoginInfo();
			login.ipaddress = IPAddress.Parse(args[i]);
			login.UserName = args[i + 1];
			login.Password = args[i + 2];
			login.bEnabled = true;
			pool.addressList.Add(login);
		}
		pool.bEnabledTCP = true;
		pool.bEnableDummy = false;
		pool.Init();
		pool.Detect();
		ChannelServices.RegisterChannel(new IpcChannel(args[0]), false);
		RemotingServices.Marshal(new RemoteUGAObj(), "RemoteUGAObj");
		Console.WriteLine("ready");
		Thread.Sleep(Timeout.Infinite);
	}
}
