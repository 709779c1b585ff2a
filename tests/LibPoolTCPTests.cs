/*
 * Tests LibPoolTCPProxy through the handles that Register returns. One handle runs a whole session
 * against a process started by StubProcess: login, an ASCII query and reply, ping info,
 * disconnect, status and a reconnect without login. Other tests check that a wrong password fails
 * Connect and sets the access-denied flag, and that Disconnect still succeeds after an in-test
 * listener refuses the link. A final test checks that a freed handle fails every call and that its
 * number is given out again.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LibPoolTCPCSharp;
using Xunit;

public class LibPoolTCPTests
{
	[Fact]
	public void RegisteredHandleRunsASession()
	{
		// The StubProcess constructor blocks until the child prints "ready", so Connect below
		// finds a listening port.
		using (new StubProcess("DeviceStub.exe", "--model UGA_HT --user admin --password secret"))
		{
			int handle = LibPoolTCPProxy.Register("127.0.0.1", 818, "admin", "secret", "");
			try
			{
				Assert.True(LibPoolTCPProxy.Connect(handle));
				Assert.False(LibPoolTCPProxy.IsAccessDenied(handle));
				Assert.True(LibPoolTCPProxy.SendAsciiString(handle, "ZQID?"));
				string answer = "";
				Assert.True(LibPoolTCPProxy.GetAsciiString(handle, ref answer, 2000));
				Assert.Equal("UGA_HT,1,V.1.00", answer);
				char[] info = new char[32];
				int length = 0;
				// The reported length is 20 even though the buffer holds 32 chars, and only its
				// first six chars are compared.
				Assert.True(LibPoolTCPProxy.RequestPingInfo(handle, ref info, info.Length, ref length, 1000));
				Assert.Equal(20, length);
				Assert.Equal("UGA_HT", new string(info, 0, 6));
				Assert.True(LibPoolTCPProxy.Disconnect(handle));
				string status = "";
				Assert.True(LibPoolTCPProxy.GetStatusString(handle, ref status));
				Assert.Equal("Disconnected", status);
				// The same handle reconnects after Disconnect without registering again.
				Assert.True(LibPoolTCPProxy.ConnectWithoutLogin(handle));
				int count = 0;
				// This waits up to 2000 and expects exactly 5 bytes queued when it returns.
				Assert.True(LibPoolTCPProxy.WaitAndGetInBufferCount(handle, 5, ref count, 2000));
				Assert.Equal(5, count);
			}
			finally
			{
				// The finally block frees the handle even when an assertion throws.
				LibPoolTCPProxy.Unregister(handle);
			}
		}
	}

	[Fact]
	public void WrongPasswordIsDenied()
	{
		using (new StubProcess("DeviceStub.exe", "--user admin --password secret"))
		{
			int handle = LibPoolTCPProxy.Register("127.0.0.1", 818, "admin", "wrong", "");
			Assert.False(LibPoolTCPProxy.Connect(handle));
			Assert.True(LibPoolTCPProxy.IsAccessDenied(handle));
			LibPoolTCPProxy.Unregister(handle);
		}
	}

	[Fact]
	public void ProxiedLinkRefusedWithByeStillDisconnects()
	{
		TcpListener unit = new TcpListener(IPAddress.Loopback, 0);
		unit.Start();
		// The server thread accepts one client and sends the prompts and "Bye" with no line ending
		// after it. It then reads lines until "ZCLS" or the end of the stream, and replies "bye".
		Thread serve = new Thread(() =>
		{
			using (TcpClient client = unit.AcceptTcpClient())
			{
				NetworkStream stream = client.GetStream();
				StreamReader reader = new StreamReader(stream);
				Send(stream, "Name:\r\nPassword:\r\nBye");
				string line;
				while ((line = reader.ReadLine()) != null && line != "ZCLS")
				{
				}
				Send(stream, "bye\r\n");
			}
		});
		serve.Start();
		// Port 0 above let the OS pick a free port, which is read back here.
		int handle = LibPoolTCPProxy.Register("127.0.0.1", ((IPEndPoint)unit.LocalEndpoint).Port, "admin", "secret", "proxy");
		Assert.False(LibPoolTCPProxy.Connect(handle));
		Assert.True(LibPoolTCPProxy.Disconnect(handle));
		LibPoolTCPProxy.Unregister(handle);
		// The thread ends only after it reads "ZCLS" or the client closes, so Join waits for that
		// exchange.
		serve.Join();
		unit.Stop();
	}

	static void Send(NetworkStream stream, string text)
	{
		byte[] bytes = Encoding.ASCII.GetBytes(text);
		stream.Write(bytes, 0, bytes.Length);
	}

	[Fact]
	public void UnregisteredHandleIsUnknownAndReused()
	{
		int first = LibPoolTCPProxy.Register("127.0.0.1", 818, "admin", "secret", "");
		int second = LibPoolTCPProxy.Register("127.0.0.1", 818, "admin", "secret", "");
		Assert.True(LibPoolTCPProxy.Unregister(first));
		Assert.False(LibPoolTCPProxy.Unregister(first));
		Assert.False(LibPoolTCPProxy.Connect(first));
		int count;
		Assert.False(LibPoolTCPProxy.GetInBufferCount(first, out count));
		Assert.Equal(0, LibPoolTCPProxy.FlushInBuffer(first));
		// While the second handle stays registered, the freed number is handed out first.
		Assert.Equal(first, LibPoolTCPProxy.Register("127.0.0.1", 818, "admin", "secret", ""));
		LibPoolTCPProxy.Unregister(first);
		LibPoolTCPProxy.Unregister(second);
	}
}
