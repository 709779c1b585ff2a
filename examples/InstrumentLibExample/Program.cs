using System;
using System.Threading;
using InstrumentLib;

// Drives an analyzer through the pool as an application does: with no arguments the virtual
// analyzer, else the unit at the given address, user and password.
class Program
{
	static CBaseUGAInstrument uga;

	static void Main(string[] args)
	{
		CInstrumentPool pool = CInstrumentPool.Instance;
		pool.bEnableDummy = args.Length == 0;
		if (args.Length == 3)
		{
			CLoginInfo login = new CLoginInfo();
			login.ipaddress = System.Net.IPAddress.Parse(args[0]);
			login.UserName = args[1];
			login.Password = args[2];
			login.bEnabled = true;
			pool.addressList.Add(login);
			pool.bEnabledTCP = true;
		}
		pool.Init();
		pool.Detect();
		foreach (CConnector conn in pool)
		{
			Console.WriteLine(conn.deviceName + ": " + conn.strStatus + ", " + (conn.instrument == null ? "no instrument" : conn.instrument.GetType().Name));
			uga = conn.instrument as CBaseUGAInstrument;
		}
		if (uga == null)
			return;
		Console.WriteLine("Connect: " + uga.Connect());
		Run("Start", uga.Start);
		Run("Stop", uga.Stop);
		Console.WriteLine("Disconnect: " + uga.Disconnect());
	}

	// The virtual analyzer switches its parts over about 20 seconds; the state is printed
	// every 2 seconds while the mode change runs.
	static void Run(string name, Func<bool> change)
	{
		Console.WriteLine(name + ":");
		Thread worker = new Thread(() => change());
		worker.Start();
		do
		{
			Print();
		} while (!worker.Join(2000));
		Print();
	}

	static void Print()
	{
		CurrentModeType mode;
		double bypass, backing, chamber;
		ComponentState bypassPump, backingPump, turbo, rga;
		uga.QueryDummyInfo();
		uga.QueryCurrentState(out mode);
		uga.QueryBypassLinePressure(out bypass);
		uga.QueryBackingLinePressure(out backing);
		uga.QueryChamberPressure(out chamber);
		uga.QueryBypassPumpState(out bypassPump);
		uga.QueryRoughingPumpState(out backingPump);
		uga.QueryTPState(out turbo);
		uga.QueryRGAState(out rga);
		Console.WriteLine("  mode {0}, pressures bypass {1:G3} backing {2:G3} chamber {3:G3}, bypass pump {4}, backing pump {5}, turbo {6}, RGA {7}",
			mode, bypass, backing, chamber, bypassPump, backingPump, turbo, rga);
	}
}
