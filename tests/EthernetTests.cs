/*
 * Runs the connector pool and the telnet driver against DeviceStub on the loopback address. It
 * covers each model's detection and basic commands, two threads sharing one link, and the refused,
 * occupied and unreachable outcomes of detection. Detect reconfigures the shared pool singleton
 * for a single loopback login each time, so these tests depend on running one at a time.
 */
using System;
using System.Net;
using System.Threading;
using InstrumentLib;
using Xunit;

public class EthernetTests
{
	static CConnector Detect(string password)
	{
		CInstrumentPool pool = CInstrumentPool.Instance;
		CLoginInfo login = new CLoginInfo();
		login.ipaddress = IPAddress.Loopback;
		login.UserName = "admin";
		login.Password = password;
		login.bEnabled = true;
		// Clearing drops logins that earlier tests left in the singleton pool.
		pool.addressList.Clear();
		pool.addressList.Add(login);
		pool.bEnabledTCP = true;
		pool.bEnableDummy = false;
		pool.Init();
		pool.Detect();
		foreach (CConnector conn in pool)
		{
			if (conn.deviceName == "127.0.0.1")
				return conn;
		}
		// Null when detection produced no connector for the loopback address.
		return null;
	}

	[Theory]
	[InlineData("UGA", typeof(CUGAInstrument))]
	[InlineData("UGA_LT", typeof(CUGALightInstrument))]
	[InlineData("UGAPM", typeof(CUGAPMInstrument))]
	[InlineData("UGA_HT", typeof(CUGAHTInstrument))]
	public void PoolDetectsAndDrivesEachModel(string model, Type driver)
	{
		using (new StubProcess("DeviceStub.exe", "--model " + model + " --user admin --password secret"))
		{
			CConnector conn = Detect("secret");
			Assert.IsType(driver, conn.instrument);
			CBaseUGAInstrument uga = (CBaseUGAInstrument)conn.instrument;
			Assert.True(uga.Connect());
			Assert.StartsWith(model + ",", uga.ID);
			// From here the queries run with checksums on; in the stub this frames most query
			// answers as code, value and a three-digit sum.
			Assert.True(uga.SetCheckSum(true));
			uga.bCheckSum = true;
			double value;
			Assert.True(uga.QueryBackingLinePressure(out value));
			Assert.Equal(2.5, value, 6);
			Assert.True(uga.QueryChamberPressure(out value));
			Assert.Equal(0.001, uga.ChamberPressure, 9);
			Assert.True(uga.QueryTPRPM(out value));
			Assert.Equal(1000, value);
			ComponentState state;
			Assert.True(uga.SetTPState(ComponentState.ON));
			Assert.True(uga.QueryTPState(out state));
			Assert.Equal(ComponentState.ON, state);
			CurrentModeType mode;
			Assert.True(uga.Start());
			Assert.True(uga.QueryCurrentState(out mode));
			Assert.Equal(CurrentModeType.READY, mode);
			Assert.True(uga.Disconnect());
			Assert.False(conn.bConnected);
		}
	}

	[Fact]
	public void QueriesFromTwoThreadsGetTheirOwnReplies()
	{
		using (new StubProcess("DeviceStub.exe", "--user admin --password secret"))
		{
			CTelnetConnector link = new CTelnetConnector();
			link.deviceName = "127.0.0.1";
			link.PortNumber = 818;
			link.Username = "admin";
			link.Passwd = "secret";
			Assert.True(link.Connect());
			CUGAInstrument uga = new CUGAInstrument();
			uga.Connector = link;
			bool mixed = false;
			// Both threads stop after 30 queries, or as soon as the shared flag records a failed
			// query or a value belonging to the other query (chamber 0.001, backing 2.5).
			Thread other = new Thread(() =>
			{
				double chamber;
				for (int i = 0; i < 30 && !mixed; i++)
					mixed = !uga.QueryChamberPressure(out chamber) || chamber != 0.001;
			});
			other.Start();
			double backing;
			for (int i = 0; i < 30 && !mixed; i++)
				mixed = !uga.QueryBackingLinePressure(out backing) || backing != 2.5;
			// Join comes before Disconnect so the other thread's queries never meet a closed line.
			other.Join();
			link.Disconnect();
			Assert.False(mixed);
		}
	}

	[Fact]
	public void WrongPasswordIsDenied()
	{
		using (new StubProcess("DeviceStub.exe", "--user admin --password secret"))
		{
			CConnector conn = Detect("wrong");
			Assert.Null(conn.instrument);
			Assert.True(conn.bAccessDenied);
			Assert.Equal("access denied", conn.strStatus);
		}
	}

	[Fact]
	public void UnitUsedByAnotherHostIsOccupied()
	{
		using (new StubProcess("DeviceStub.exe", "--user admin --password secret --host 10.1.2.3"))
		{
			CConnector conn = Detect("secret");
			Assert.Null(conn.instrument);
			Assert.True(conn.bOccupied);
			Assert.Equal("Used by:10.1.2.3", conn.strStatus);
		}
	}

	[Fact]
	public void NoUnitIsUnreachable()
	{
		// No stub runs here, so nothing answers on the loopback port.
		CConnector conn = Detect("secret");
		Assert.Null(conn.instrument);
		Assert.True(conn.bUnreachable);
		Assert.Equal("Unreachable destination", conn.strStatus);
	}
}
