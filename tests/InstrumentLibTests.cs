/*
 * Tests the pool's virtual analyzer, the driver's error log and the cap on experiment data. The
 * assembly attribute makes all test classes run one at a time, since they share the pool
 * singleton, the global settings and the stubs' fixed ports.
 */
using System;
using System.IO;
using System.Threading;
using InstrumentLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class InstrumentLibTests
{
	[Fact]
	public void PoolFindsAndRunsTheVirtualAnalyzer()
	{
		CInstrumentPool pool = CInstrumentPool.Instance;
		pool.bEnableDummy = true;
		pool.Init();
		pool.Detect();
		CConnector conn = null;
		foreach (CConnector c in pool)
		{
			if (c.deviceName == ":COM1_VIRT") conn = c;
		}
		Assert.NotNull(conn);
		CUGADummyInstrument uga = Assert.IsType<CUGADummyInstrument>(conn.instrument);
		Assert.True(uga.Connect());
		Assert.True(conn.bConnected);
		Assert.True(uga.Wake());
		CurrentModeType mode;
		uga.QueryCurrentState(out mode);
		Assert.Equal(CurrentModeType.READY, mode);
		uga.QueryDummyInfo();
		uga.SetBypassPumpState(ComponentState.ON);
		// The bypass pressure is read after a 300 ms pause and a second QueryDummyInfo, and only
		// has to fall between 1e-4 and 759.
		Thread.Sleep(300);
		uga.QueryDummyInfo();
		double p;
		uga.QueryBypassLinePressure(out p);
		Assert.InRange(p, 1e-4, 759.0);
	}

	[Fact]
	public void DriverConnectionWritesItsErrorLog()
	{
		string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + "/";
		CGlobalSettings.Instance.logDir = dir;
		CGlobalSettings.Instance.bErrorLogging = true;
		try
		{
			CUGAInstrument uga = new CUGAInstrument();
			uga.ID = "UGA_TEST";
			uga.Connector = new CTelnetConnector();
			uga.InitConnection();
			uga.Connector.errorLogger.WriteToBuffer("ZQID? failed\r\n");
			uga.CleanConnection();
		}
		finally
		{
			// Logging is switched off even on failure, so later tests write no logs.
			CGlobalSettings.Instance.bErrorLogging = false;
		}
		string[] files = Directory.GetFiles(Path.Combine(dir, "errors"));
		string text = File.ReadAllText(Assert.Single(files));
		Assert.StartsWith("InstrumentID:UGA_TEST", text);
		Assert.EndsWith("ZQID? failed\r\n", text);
	}

	[Fact]
	public void ExperimentDataDropsTheOldestPointAtItsCap()
	{
		CExperimentData data = new CExperimentData();
		// With a cap of 3 and points 1 to 4, the fourth add drops 1 and leaves 2, 3, 4.
		data.Maxsize = 3;
		for (int i = 1; i <= 4; i++)
			data.AddChamberPressurePoint(i);
		Assert.Equal(new double[] { 2, 3, 4 }, data.ChamberPressureList);
	}
}
