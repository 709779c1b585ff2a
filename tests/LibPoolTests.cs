/*
 * Tests LibPoolProxy by its integer port numbers. An unknown number fails every call, leaves ref
 * arguments unchanged and sets the out count to 0. A failed Connect still creates an entry, which
 * stays until Disconnect removes it.
 */
using LibPoolCSharp;
using Xunit;

public class LibPoolTests
{
	[Fact]
	public void UnknownPortFailsEverywhere()
	{
		int count;
		int point = 7;
		string answer = "kept";
		Assert.False(LibPoolProxy.SendAsciiString(41, "ZQID?"));
		Assert.False(LibPoolProxy.GetAsciiString(41, ref answer, 100));
		Assert.Equal("kept", answer);
		Assert.False(LibPoolProxy.GetInBufferCount(41, out count));
		Assert.Equal(0, count);
		Assert.False(LibPoolProxy.GetSinglePoint(41, ref point));
		Assert.Equal(7, point);
		Assert.Equal(0, LibPoolProxy.FlushInBuffer(41));
		Assert.False(LibPoolProxy.GetDsr(41));
		Assert.False(LibPoolProxy.WaitLineDisconnection(41));
		Assert.False(LibPoolProxy.Disconnect(41));
	}

	[Fact]
	public void FailedConnectKeepsTheEntryUntilDisconnect()
	{
		int count;
		Assert.False(LibPoolProxy.Connect(42));
		// GetInBufferCount succeeds here only because the failed Connect left an entry.
		Assert.True(LibPoolProxy.GetInBufferCount(42, out count));
		Assert.True(LibPoolProxy.Disconnect(42));
		Assert.False(LibPoolProxy.GetInBufferCount(42, out count));
	}
}
