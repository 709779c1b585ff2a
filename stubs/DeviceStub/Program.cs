// Stand-in for the devices on the network, for runs and tests on this machine. It is not their
// firmware: it listens on 127.0.0.1 only and plays
// - the gas analyzer's telnet session on TCP port 818: login prompts, then each command line
//   answered from a table of values that the set commands change (answers end in LF CR);
//   three refused logins close the line;
// - the analyzer's info block on UDP port 818, asked for by CUGAPing;
// - the network adapters' SICP replies on UDP port 818, as FensaVan searches and sets them up.
// Options: --model UGA|UGA_LT|UGAPM|UGA_HT  --user U  --password P  --serial N  --version V
//          --host a.b.c.d (the host using the analyzer; 0.0.0.0 when free)
//          --adapter name,sn,mac,ip,mask,gateway,status,firmware (once per adapter)
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

static class DeviceStub
{
	const int Port = 818;
	// SICP packet: tag 0, ClassID 4, Device 6, SQN 8, Status 10, SN 12, MAC 16, IP 22, mask 26,
	// gateway 30, DNS 34, name 38 (16 bytes), firmware 54 (6), option 60 (40): reset flag at 0,
	// user at 4 and password at 20 (16 bytes each).
	const int SQN = 8, STATUS = 10, MAC = 16, IP = 22, NAME = 38, OPTION = 60, USER = 64, PASS = 80;
	const ushort CALL = 1, REPLY = 2, SET = 3, DHCP = 4;
	const ushort CONFIG_ENABLED = 0x02, DHCP_FAILED = 0x10, SICP_SUCCESS = 0x80, SICP_FAILED = 0x100;

	static string model = "UGA", user = "admin", password = "admin", version = "1.00";
	static uint serial = 1;
	static byte[] host = new byte[4];
	static List<byte[]> adapters = new List<byte[]>();
	static Dictionary<string, string> table = new Dictionary<string, string>();
	static bool checksum;
	static object padlock = new object();

	static void Main(string[] args)
	{
		List<string> adapterArgs = new List<string>();
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			string v = args[i + 1];
			switch (args[i])
			{
				case "--model": model = v; break;
				case "--user": user = v; break;
				case "--password": password = v; break;
				case "--serial": serial = uint.Parse(v); break;
				case "--version": version = v; break;
				case "--host": host = IPAddress.Parse(v).GetAddressBytes(); break;
				case "--adapter": adapterArgs.Add(v); break;
				default: Console.Error.WriteLine("unknown option " + args[i]); return;
			}
		}
		foreach (string a in adapterArgs)
			adapters.Add(NewAdapter(a.Split(',')));
		string[] values = {
			"ZQID?", model + "," + serial + ",V." + version, "ZQSN?", serial.ToString(), "ZMOD?", "8",
			"ZPNM?", user, "ZPPW?", password, "ZQAD?0", "2500000", "ZQAD?2", "100000", "ZQAD?3", "1000",
			"ZQHZ?", "1000", "ZQCU?", "2", "ZQTT?", "35", "ZQTD?", "80", "ZQTB?", "60", "ZQTC?", "70",
			"ZQTA?", "90", "ZPIP?", "127.0.0.1", "ZPSM?", "255.0.0.0", "ZPGW?", "127.0.0.1", "ZCCS?", "0" };
		for (int i = 0; i < values.Length; i += 2)
			table[values[i]] = values[i + 1];

		TcpListener listener = new TcpListener(IPAddress.Loopback, Port);
		// A stand-in started right after another one may find the port's closed sessions
		// still waiting out their time.
		listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
		listener.Start();
		UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port));
		new Thread(() => UdpLoop(udp)).Start();
		Console.WriteLine("ready");
		while (true)
		{
			TcpClient client = listener.AcceptTcpClient();
			Thread session = new Thread(() => Session(client));
			session.IsBackground = true;
			session.Start();
		}
	}

	static byte[] NewAdapter(string[] f)
	{
		byte[] p = new byte[100];
		Put(p, 0, Encoding.ASCII.GetBytes("SRS"));
		PutShort(p, 4, 1);
		PutShort(p, 6, 4);
		PutShort(p, STATUS, ushort.Parse(f[6]));
		Put(p, 12, BigEndian(uint.Parse(f[1])));
		string[] mac = f[2].Split('-');
		for (int i = 0; i < 6; i++)
			p[MAC + i] = Convert.ToByte(mac[i], 16);
		for (int i = 0; i < 3; i++)
			Put(p, IP + 4 * i, IPAddress.Parse(f[3 + i]).GetAddressBytes());
		Put(p, NAME, Encoding.ASCII.GetBytes(f[0]));
		Put(p, 54, Encoding.ASCII.GetBytes(f[7].PadRight(6)));
		SetLogin(p, user, password);
		return p;
	}

	static void SetLogin(byte[] p, string u, string pw)
	{
		Array.Clear(p, USER, 32);
		Put(p, USER, Encoding.ASCII.GetBytes(u));
		Put(p, PASS, Encoding.ASCII.GetBytes(pw));
	}

	static string Text(byte[] p, int at, int n)
	{
		return Encoding.ASCII.GetString(p, at, n).TrimEnd('\0');
	}

	static void Put(byte[] p, int at, byte[] bytes)
	{
		Array.Copy(bytes, 0, p, at, Math.Min(bytes.Length, 16));
	}

	static void PutShort(byte[] p, int at, ushort v)
	{
		p[at] = (byte)(v >> 8);
		p[at + 1] = (byte)v;
	}

	static ushort GetShort(byte[] p, int at)
	{
		return (ushort)(p[at] << 8 | p[at + 1]);
	}

	static byte[] BigEndian(uint v)
	{
		return new byte[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
	}

	static bool Same(byte[] a, byte[] b, int at, int n)
	{
		for (int i = at; i < at + n; i++)
			if (a[i] != b[i])
				return false;
		return true;
	}

	static void UdpLoop(UdpClient udp)
	{
		while (true)
		{
			IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
			byte[] request;
			try
			{
				request = udp.Receive(ref from);
			}
			catch (SocketException)
			{
				continue;
			}
			lock (padlock)
			{
				if (request.Length >= 10 && Encoding.ASCII.GetString(request, 0, 3) == "SRS")
					Sicp(udp, from, request);
				else
					SendInfo(udp, from);
			}
		}
	}

	// The info block: name (6), serial number (4, most significant first), host using it (4),
	// firmware version (6).
	static void SendInfo(UdpClient udp, IPEndPoint to)
	{
		byte[] info = new byte[20];
		Put(info, 0, Encoding.ASCII.GetBytes(model));
		Put(info, 6, BigEndian(serial));
		Put(info, 10, host);
		Put(info, 14, Encoding.ASCII.GetBytes(version.PadRight(6)));
		udp.Send(info, info.Length, to);
	}

	static void Sicp(UdpClient udp, IPEndPoint from, byte[] request)
	{
		ushort sqn = GetShort(request, SQN);
		foreach (byte[] adapter in adapters)
		{
			ushort status = GetShort(adapter, STATUS);
			if (sqn == CALL)
			{
				Reply(udp, from, adapter, status);
			}
			else if (request.Length >= 100 && Same(adapter, request, MAC, 6))
			{
				if (sqn == SET)
				{
					Array.Copy(request, NAME, adapter, NAME, 16);
					if (request[OPTION] == 1 && request[OPTION + 1] == 1 && request[OPTION + 2] == 1 && request[OPTION + 3] == 0xff)
						SetLogin(adapter, user, password);
					else
						Array.Copy(request, USER, adapter, USER, 32);
					bool addressChanged = !Same(adapter, request, IP, 16);
					if (addressChanged && (status & CONFIG_ENABLED) == 0)
					{
						status |= SICP_FAILED;
					}
					else
					{
						Array.Copy(request, IP, adapter, IP, 16);
						status |= SICP_SUCCESS;
					}
				}
				else if (sqn == DHCP)
				{
					status |= DHCP_FAILED;
				}
				Reply(udp, from, adapter, status);
			}
		}
	}

	static void Reply(UdpClient udp, IPEndPoint to, byte[] adapter, ushort status)
	{
		byte[] reply = (byte[])adapter.Clone();
		PutShort(reply, SQN, REPLY);
		PutShort(reply, STATUS, status);
		udp.Send(reply, reply.Length, to);
	}

	static void Send(NetworkStream s, string text)
	{
		byte[] bytes = Encoding.ASCII.GetBytes(text);
		s.Write(bytes, 0, bytes.Length);
	}

	static string ReadLine(NetworkStream s)
	{
		StringBuilder line = new StringBuilder();
		int b;
		while ((b = s.ReadByte()) != '\n')
		{
			if (b < 0)
				return null;
			if (b != '\r')
				line.Append((char)b);
		}
		return line.ToString();
	}

	// The login is the one of the adapter whose IP the client reached, else the analyzer's own.
	static bool LoginMatches(IPAddress local, string u, string pw)
	{
		lock (padlock)
		{
			foreach (byte[] adapter in adapters)
				if (local.Equals(new IPAddress(new byte[] { adapter[IP], adapter[IP + 1], adapter[IP + 2], adapter[IP + 3] })))
					return u == Text(adapter, USER, 16) && pw == Text(adapter, PASS, 16);
			return u == table["ZPNM?"] && pw == table["ZPPW?"];
		}
	}

	static void Session(TcpClient client)
	{
		using (client)
		{
			try
			{
				NetworkStream s = client.GetStream();
				IPAddress local = ((IPEndPoint)client.Client.LocalEndPoint).Address;
				Send(s, "Name:");
				for (int tries = 1; ; tries++)
				{
					string u = ReadLine(s);
					if (u == null)
						return;
					Send(s, "\r\nPassword:");
					string pw = ReadLine(s);
					if (pw == null)
						return;
					if (LoginMatches(local, u, pw))
						break;
					// The third refusal closes the line without a last "Bye": the connectors'
					// drains end on the closed line, which is then closed for their Disconnect too.
					if (tries == 3)
					{
						Send(s, "\r\nConnection denied.\n\r");
						return;
					}
					Send(s, "\r\nConnection denied.\n\rName:");
				}
				// The login ends on "SRS" with nothing after it, so the first answer read is the
				// first command's.
				Send(s, "\r\nWelcome to SRS");
				string line;
				while ((line = ReadLine(s)) != null)
				{
					if (line == "ZCLS")
					{
						Send(s, "bye\r\n");
						return;
					}
					string answer;
					lock (padlock)
					{
						answer = Answer(line);
					}
					if (answer != null)
						Send(s, answer + "\n\r");
				}
			}
			catch (Exception)
			{
			}
		}
	}

	// A query ("...?...") is answered from the table; a set command stores its value under the
	// query that reads it back and gets no answer.
	static string Answer(string line)
	{
		if (line.Length < 4)
			return null;
		string code = line.Substring(0, 4);
		if (line.Contains("?"))
		{
			string value;
			if (!table.TryGetValue(line, out value))
				value = "0";
			bool framed = (code.StartsWith("ZQ") && code != "ZQID" && code != "ZQSN") || code.StartsWith("ZC") || code == "ZPAS" || code == "ZPAV";
			if (!checksum || !framed)
				return value;
			// The drivers' checked frame: command, data, then the sum of all characters before
			// the checksum modulo 256 in three digits.
			string frame = code + "," + value + ",";
			int sum = 0;
			foreach (char c in frame)
				sum += c;
			return frame + (sum % 256).ToString("D3");
		}
		string[] modes = { "ZMST", "6", "ZMSP", "1", "ZMSL", "8", "ZMBK1", "12", "ZMBK0", "6" };
		for (int i = 0; i < modes.Length; i += 2)
			if (line == modes[i])
				table["ZMOD?"] = modes[i + 1];
		string rest = line.Substring(4);
		if (rest.StartsWith("@"))
			table[code + "?"] = rest.Substring(1);
		else if (rest.Contains(","))
			table[code + "?" + rest.Split(',')[0]] = rest.Split(',')[1];
		else if (rest.Length > 0)
			table[code + "?"] = rest;
		if (code == "ZCCS")
			checksum = rest == "1";
		return null;
	}
}
