using System;
using LibPoolIPCCSharp;

// Calls the IPC link as a native caller does, on analyzer 0 of the server whose channel is
// named on the command line (default UGAServer).
class Program
{
	static void Main(string[] args)
	{
		LibPoolIPCProxy.SetChannelName(args.Length > 0 ? args[0] : "UGAServer");
		Console.WriteLine("ProbeUGA: " + LibPoolIPCProxy.ProbeUGA(0));
		Console.WriteLine("Connect: " + LibPoolIPCProxy.Connect(0));
		Console.WriteLine("IsConnectedToRGA: " + LibPoolIPCProxy.IsConnectedToRGA(0));
		Console.WriteLine("SendAsciiString ZQID?: " + LibPoolIPCProxy.SendAsciiString(0, "ZQID?"));
		string answer = "";
		Console.WriteLine("GetAsciiString: " + LibPoolIPCProxy.GetAsciiString(0, ref answer, 2000) + " \"" + answer + "\"");
		int count;
		Console.WriteLine("GetInBufferCount: " + LibPoolIPCProxy.GetInBufferCount(0, out count) + ", " + count);
		string message = "";
		Console.WriteLine("GetErrorMessage: " + LibPoolIPCProxy.GetErrorMessage(0, ref message) + " \"" + message.Trim() + "\"");
		Console.WriteLine("Disconnect: " + LibPoolIPCProxy.Disconnect(0));
	}
}
