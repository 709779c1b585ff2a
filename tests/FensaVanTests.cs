/*
 * Tests the SICP search and setup of network adapters, and the search and setup forms. The device
 * side is played by DeviceStub, or by a UDP socket the test opens itself. Search and SetAndListen
 * both use the CRemoteNICSetup singleton, so the cards one search finds are the ones the later set
 * calls change. Each pairs Activate with Deactivate around a broadcast and a listen. Form controls
 * are reached through their private fields.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using FensaVan;
using InstrumentLib;
using Xunit;

public class FensaVanTests
{
	const string Adapters =
		" --adapter REA-SETUP,1001,00-11-22-33-44-01,10.9.9.9,255.0.0.0,10.0.0.1,2,1.02" +
		" --adapter REA-LOCAL,1002,00-11-22-33-44-02,127.0.0.1,255.0.0.0,127.0.0.1,0,1.03";

	static CRemoteNICSetup Search()
	{
		CRemoteNICSetup.SicpAddress = IPAddress.Loopback;
		CRemoteNICSetup setup = CRemoteNICSetup.GetInstance();
		setup.setTimeout(1);
		Assert.True(setup.Activate());
		Assert.True(setup.Broadcast());
		Assert.True(setup.Listen(n => { }));
		setup.Deactivate();
		return setup;
	}

	static CRemoteNIC SetAndListen(CRemoteNIC card)
	{
		CRemoteNICSetup setup = CRemoteNICSetup.GetInstance();
		// The stub answers a set packet only from the adapter whose MAC the packet carries.
		card.setSQN(CRemoteNICSetup.SICP_SEQ_SET);
		CRemoteNIC answer = null;
		Assert.True(setup.Activate());
		Assert.True(setup.BroadcastCard(card, false));
		Assert.True(setup.ListenOneCard(ref answer));
		setup.Deactivate();
		return answer;
	}

	[Fact]
	public void SearchListsTheAdaptersWithTheirStatus()
	{
		using (new StubProcess("DeviceStub.exe", "--user admin --password admin" + Adapters))
		{
			CRemoteNICSetup setup = Search();
			// The stub answers a search call with each adapter in the order given, so card 0 is
			// REA-SETUP.
			Assert.Equal(2, setup.getCardCount());
			CRemoteNIC card = setup.getCard(0);
			Assert.Equal("REA-SETUP", card.getDeviceName().TrimEnd('\0'));
			Assert.Equal(1001u, card.getSN());
			Assert.Equal("00-11-22-33-44-01", card.getStringMAC());
			Assert.Equal("10.9.9.9", card.getStringIP());
			Assert.Equal("255.0.0.0", card.getStringSubnetMask());
			Assert.Equal("10.0.0.1", card.getStringGateway());
			Assert.Equal("1.02  ", card.getStringFirmwareVersion());
			Assert.Equal("Ready for Setup", setup.getStatusString(card));
			Assert.Equal("Out of Subnet", setup.getStatusString(setup.getCard(1)));
		}
	}

	[Fact]
	public void OnlyRemoteEnabledSicpRepliesAreListed()
	{
		CRemoteNICSetup.SicpAddress = IPAddress.Loopback;
		CRemoteNICSetup setup = CRemoteNICSetup.GetInstance();
		setup.setTimeout(1);
		// The test binds the SICP port on loopback itself and plays the device.
		using (UdpClient device = new UdpClient(new IPEndPoint(IPAddress.Loopback, CRemoteNICSetup.SICP_PORT)))
		{
			setup.Activate();
			setup.Broadcast();
			// A second Broadcast on the already active setup must succeed within 5 seconds.
			Task<bool> again = Task.Run(() => setup.Broadcast());
			Assert.True(again.Wait(5000) && again.Result);
			IPEndPoint host = new IPEndPoint(IPAddress.Any, 0);
			device.Receive(ref host);
			// Three 100-byte replies: the SRS tag with 1 in the two bytes at offset 4, a wrong
			// tag, and SRS with 2 there. Only the first is expected in the list.
			foreach (string reply in new string[] { "SRS\0\0\x01", "XYZ\0\0\x01", "SRS\0\0\x02" })
				Reply(device, host, reply);
			setup.Listen(n => { });
			Reply(device, host, "XYZ\0\0\x01");
			CRemoteNIC answer = null;
			setup.ListenOneCard(ref answer);
			setup.Deactivate();
			Assert.Null(answer);
		}
		Assert.Equal(1, setup.getCardCount());
	}

	static void Reply(UdpClient device, IPEndPoint host, string start)
	{
		byte[] packet = new byte[100];
		for (int i = 0; i < start.Length; i++)
			packet[i] = (byte)start[i];
		device.Send(packet, packet.Length, host);
	}

	[Fact]
	public void ButtonsFollowTheSelectedAdaptersStatus()
	{
		using (new StubProcess("DeviceStub.exe", "--user admin --password admin" + Adapters))
		using (SearchForm form = new SearchForm())
		{
			CRemoteNICSetup.SicpAddress = IPAddress.Loopback;
			form.Show();
			Control(form, "timeout").Text = "1";
			((Button)Control(form, "searchButton")).PerformClick();
			DateTime end = DateTime.Now.AddSeconds(10);
			// Pumps the form's events for up to 10 seconds, until the search button is enabled
			// again and the search has finished.
			while (!Control(form, "searchButton").Enabled && DateTime.Now < end)
				Application.DoEvents();
			ListView list = (ListView)Control(form, "nicList");
			Assert.Equal(2, list.Items.Count);
			Assert.True(list.Items[0].Selected);
			// The order is edit, modify, test: a Ready for Setup adapter allows only edit, and the
			// other adapter allows modify and test.
			Assert.Equal(new bool[] { true, false, false }, Buttons(form));
			list.Items[0].Selected = false;
			list.Items[1].Selected = true;
			Application.DoEvents();
			Assert.Equal(new bool[] { false, true, true }, Buttons(form));
		}
	}

	[Fact]
	public void SetupDialogShowsTheCardInItsIPFields()
	{
		CRemoteNIC card = new CRemoteNIC(new SicpParameters());
		card.setStringIP("10.1.2.3");
		card.setStringSubnetMask("255.255.0.0");
		using (SetupInfo dialog = new SetupInfo())
		{
			dialog.card = card;
			dialog.Show();
			Assert.Equal("10.1.2.3", Control(dialog, "ipText").Text);
			Assert.Equal("255.255.0.0", Control(dialog, "maskText").Text);
		}
	}

	static bool[] Buttons(SearchForm form)
	{
		return new bool[] { Control(form, "editButton").Enabled, Control(form, "modifyButton").Enabled, Control(form, "testButton").Enabled };
	}

	static Control Control(Form form, string name)
	{
		// Names must match the forms' private fields; for a missing name GetField gives null and
		// GetValue throws.
		return (Control)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
	}

	[Fact]
	public void SetChangesTheAddressOnlyInConfigMode()
	{
		using (new StubProcess("DeviceStub.exe", "--user admin --password admin" + Adapters))
		{
			CRemoteNICSetup setup = Search();
			CRemoteNIC ready = setup.getCard(0);
			ready.setStringIP("10.9.9.10");
			CRemoteNIC answer = SetAndListen(ready);
			// For the config-enabled adapter the stub copies the new IP and adds the success bit
			// 0x80 to status 2.
			Assert.Equal("Ready for Setup|IP change successful", setup.getStatusString(answer));
			Assert.Equal("10.9.9.10", answer.getStringIP());
			CRemoteNIC available = setup.getCard(1);
			available.setStringIP("127.0.0.2");
			answer = SetAndListen(available);
			// Status 0 lacks the config bit, so the changed IP is refused with 0x100 and the reply
			// keeps 127.0.0.1.
			Assert.Equal("IP change failed", setup.getStatusString(answer));
			Assert.Equal("127.0.0.1", answer.getStringIP());
			Search();
			Assert.Equal("10.9.9.10", setup.getCard(0).getStringIP());
		}
	}

	[Fact]
	public void ModifiedLoginIsTheOneTheTestConsoleNeeds()
	{
		using (new StubProcess("DeviceStub.exe", "--user admin --password admin" + Adapters))
		{
			CRemoteNIC card = Search().getCard(1);
			card.setDeviceName("REA-TEST");
			// Option bytes 4 to 35 land at packet offsets 64 and 80, the user and password fields,
			// each 16 bytes and null-padded. The first four option bytes are not the 1,1,1,0xff
			// reset pattern, so the stub stores this login.
			string login = "op".PadRight(16, '\0') + "pw1".PadRight(16, '\0');
			for (int i = 0; i < login.Length; i++)
				card.setOptionByte((byte)login[i], 4 + i);
			Assert.Equal("REA-TEST", SetAndListen(card).getDeviceName().TrimEnd('\0'));
			CTelnetConnector session = Login(card, "pw1");
			Assert.True(session.bConnected);
			session.Disconnect();
			CTelnetConnector refused = Login(card, "admin");
			Assert.False(refused.bConnected);
			Assert.True(refused.bAccessDenied);
			Assert.Equal("access denied (username, password required)", refused.GetErrorMessage());
		}
	}

	static CTelnetConnector Login(CRemoteNIC card, string password)
	{
		CTelnetConnector connector = new CTelnetConnector();
		connector.deviceName = card.getStringIP();
		connector.PortNumber = 818;
		connector.Username = "op";
		connector.Passwd = password;
		connector.Connect();
		return connector;
	}
}
