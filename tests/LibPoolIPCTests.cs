/*
 * Tests the IPC proxy through UGARemoteServer and DeviceStub, the failure values it gives when no
 * server is reachable, and how its named-mutex lock nests.
 */
using System.Threading;
using LibPoolIPCCSharp;
using Xunit;

public class LibPoolIPCTests
{
	[Fact]
	public void ServerHandsTheCallsToItsAnalyzer()
	{
		using (new StubProcess("DeviceStub.exe", "--user admin --password secret"))
		using (new StubProcess("UGARemoteServer.exe", "TestUGAServer 127.0.0.1 admin secret"))
		{
			LibPoolIPCProxy.SetChannelName("TestUGAServer");
			Assert.True(LibPoolIPCProxy.ProbeUGA(0));
			Assert.True(LibPoolIPCProxy.Connect(0));
			Assert.True(LibPoolIPCProxy.IsConnectedToRGA(0));
			Assert.True(LibPoolIPCProxy.SendAsciiString(0, "ZQID?"));
			string answer = "";
			Assert.True(LibPoolIPCProxy.GetAsciiString(0, ref answer, 2000));
			// UGA, serial 1 and version 1.00 are the stub's defaults.
			Assert.Equal("UGA,1,V.1.00", answer);
			int count;
			Assert.True(LibPoolIPCProxy.GetInBufferCount(0, out count));
			Assert.Equal(0, count);
			Assert.True(LibPoolIPCProxy.Disconnect(0));
			Assert.False(LibPoolIPCProxy.IsConnectedToRGA(0));
		}
	}

	[Fact]
	public void MissingServerGivesFailureValues()
	{
		string message = "";
		// The count starts at 5 so the check shows that the failed call still sets it to 0.
		int count = 5;
		LibPoolIPCProxy.SetChannelName("NoSuchServer");
		Assert.False(LibPoolIPCProxy.ProbeUGA(0));
		Assert.False(LibPoolIPCProxy.Connect(0));
		Assert.False(LibPoolIPCProxy.GetInBufferCount(0, out count));
		Assert.Equal(0, count);
		LibPoolIPCProxy.SetChannelName(null);
		Assert.False(LibPoolIPCProxy.ProbeUGA(0));
		Assert.False(LibPoolIPCProxy.GetErrorMessage(0, ref message));
		Assert.Contains("NullReferenceException", message);
	}

	[Fact]
	public void LockWaitsOnTheNamedMutexOnlyAtTheOutermostLevel()
	{
		LibPoolIPCProxy.Lock(1, false);
		using (Mutex mutex = new Mutex(false, "MUTEXIPCUGA1"))
		{
			LibPoolIPCProxy.Lock(0, false);
			LibPoolIPCProxy.Lock(0, false);
			Assert.False(TakenElsewhere(mutex));
			LibPoolIPCProxy.Unlock(0, false);
			Assert.False(TakenElsewhere(mutex));
			LibPoolIPCProxy.Unlock(0, false);
			// The named mutex stays held through both nested Lock calls and becomes free only
			// after the second Unlock.
			Assert.True(TakenElsewhere(mutex));
		}
		LibPoolIPCProxy.Unlock(1, false);
	}

	static bool TakenElsewhere(Mutex mutex)
	{
		bool taken = false;
		Thread other = new Thread(() =>
		{
			// The wait runs on another thread because a mutex the test thread already owns would
			// be granted to it again. The zero timeout keeps it from blocking, and releasing the
			// mutex restores its state.
			taken = mutex.WaitOne(0);
			if (taken)
				mutex.ReleaseMutex();
		});
		other.Start();
		other.Join();
		return taken;
	}
}
