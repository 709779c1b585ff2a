/*
 * Drives the TCP link the way a native caller does: it registers the analyzer, connects, checks
 * access and status, sends one query and reads its answer, and asks for the ping info. It then
 * disconnects, updates the registration and drops it. Every later call works through the handle
 * that Register returns.
 */
using System;
using LibPoolTCPCSharp;

// Calls the TCP link as a native caller does, against the analyzer at the address, user and
// password given (default 127.0.0.1 admin admin).
class Program
{
	static void Main(string[] args)
	{
		string address = args.Length > 0 ? args[0] : "127.0.0.1";
		string user = args.Length > 1 ? args[1] : "admin";
		string password = args.Length > 2 ? args[2] : "admin";
		// Port 818 is the one DeviceStub's telnet session listens on.
		int handle = LibPoolTCPProxy.Register(address, 818, user, password, "");
		Console.WriteLine("Register: handle " + handle);
		Console.WriteLine("Connect: " + LibPoolTCPProxy.Connect(handle));
		Console.WriteLine("IsAccessDenied: " + LibPoolTCPProxy.IsAccessDenied(handle));
		string status = "";
		LibPoolTCPProxy.GetStatusString(handle, ref status);
		Console.WriteLine("GetStatusString: " + status);
		Console.WriteLine("SendAsciiString ZQID?: " + LibPoolTCPProxy.SendAsciiString(handle, "ZQID?"));
		int count;
		LibPoolTCPProxy.GetInBufferCount(handle, out count);
		string answer = "";
		bool received = LibPoolTCPProxy.GetAsciiString(handle, ref answer, 2000);
		Console.WriteLine("GetInBufferCount: " + count + ", GetAsciiString: " + received + " \"" + answer + "\"");
		char[] info = new char[64];
		int length = 0;
		bool pinged = LibPoolTCPProxy.RequestPingInfo(handle, ref info, info.Length, ref length, 1000);
		// The first six characters of the info block are the model name, zero-padded: a
		// three-letter UGA leaves three nulls that TrimEnd drops. Math.Min keeps a reply shorter
		// than six characters from reading past what arrived.
		Console.WriteLine("RequestPingInfo: " + pinged + ", " + length + " characters, name \"" + new string(info, 0, Math.Min(6, length)).TrimEnd('\0') + "\"");
		Console.WriteLine("Disconnect: " + LibPoolTCPProxy.Disconnect(handle));
		Console.WriteLine("UpdateRegistration: " + LibPoolTCPProxy.UpdateRegistration(handle, address, 818, user, password, ""));
		Console.WriteLine("Unregister: " + LibPoolTCPProxy.Unregister(handle));
		Console.WriteLine("Connect after Unregister: " + LibPoolTCPProxy.Connect(handle));
	}
}
