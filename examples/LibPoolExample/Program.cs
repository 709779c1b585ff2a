using System;
using LibPoolCSharp;

// Calls the serial link as a native caller does, on the COM port number given (default 1).
class Program
{
	static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 1;
		Console.WriteLine("CheckDeviceAvailability: " + LibPoolProxy.CheckDeviceAvailability(port));
		Console.WriteLine("Connect COM" + port + ": " + LibPoolProxy.Connect(port));
		Console.WriteLine("SendAsciiString ZQID?: " + LibPoolProxy.SendAsciiString(port, "ZQID?"));
		string answer = "";
		Console.WriteLine("GetAsciiString: " + LibPoolProxy.GetAsciiString(port, ref answer, 2000) + " \"" + answer + "\"");
		int count;
		Console.WriteLine("GetInBufferCount: " + LibPoolProxy.GetInBufferCount(port, out count) + ", " + count);
		Console.WriteLine("Disconnect: " + LibPoolProxy.Disconnect(port));
	}
}
