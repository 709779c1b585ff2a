/*
 * Finds remote devices on the local network and sends them configuration over UDP port 818, with
 * one shared instance reached through GetInstance. On creation it records the IPv4 addresses,
 * masks and gateways of each up interface in m_networkInfoList, plus a text summary. Callers
 * Activate first to open a broadcast-enabled socket, then Broadcast the discovery request and
 * Listen, which adds each reply accepted by PopulateCard to m_cardList until the timeout passes.
 * Chosen cards are edited through CRemoteNIC and sent back with BroadcastCard,
 * BroadcastCardForDHCP or StartDHCP, each turning the card's record into bytes with
 * ReadBytesFromStruct; Deactivate closes the socket. Errors are shown in a message box and
 * reported as false.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;
using System.Threading;
using System.Net.Sockets;
using System.Net.NetworkInformation;


using System.Runtime.InteropServices;


namespace FensaVan
{
	/// <summary>
	/// Finds and configures remote network devices over SICP broadcasts.
	/// </summary>
	public class CRemoteNICSetup
	{
		/// <summary>
		/// Status values are bit flags the device can combine; AVAILABLE is 0, not a bit, so it
		/// matches only when no other flag is set.
		/// </summary>
		public const ushort DEVICE_STATUS_AVAILABLE			=0x0000;		//Available
		public const ushort DEVICE_STATUS_CONNECTED			=0x0001;		//Device Connected
		public const ushort DEVICE_STATUS_CONFIG_ENABLED	=0x0002;		//Configuration Enabled (frozen)
		public const ushort DEVICE_STATUS_DHCP_RUNNING		=0x0004;		//DHCP Excuted
		public const ushort DEVICE_STATUS_DHCP_SUCCESS		=0x0008;		//DHCP Success (IP is available)
		public const ushort DEVICE_STATUS_DHCP_FAILED		=0x0010;		//DHCP Failed
		public const ushort DEVICE_STATUS_IP_CONFLICT		=0x0020;		//IP address check (IP conflict detected)
		public const ushort DEVICE_STATUS_INVALID_LENGTH	=0x0040;		//Invalid packet length received
		public const ushort DEVICE_STATUS_SICP_SUCCESS		=0x0080;		//Set IP command success (IP changed sucessfully)
		public const ushort DEVICE_STATUS_SICP_FAILED		=0x0100;		//Set IP command failed (IP change failed - IP conflict or length error)

		/// <summary>
		/// Byte count of an IPv4 address, used as the loop bound for every address field in
		/// CRemoteNIC.
		/// </summary>
		public const int IPV4_LENGTH						=4;


		public const int SICP_PORT = 818;

		/// <summary>
		/// Where the SICP requests go: the broadcast address unless the start names another.
		/// </summary>
		public static IPAddress SicpAddress = IPAddress.Broadcast;

		// SICP sequence ID
		public const ushort SICP_SEQ_CALL  = 1;				// request network equiment to send its info
		public const ushort SICP_SEQ_REPLY = 2;				// reply an SICP_SEQ_CALL request from other host
		public const ushort SICP_SEQ_SET   = 3;				// set network configuration
		public const ushort SICP_SEQ_DHCP  = 4;				// start DHCP on network equiment

		/// <summary>
		/// Null until Activate succeeds; the send and listen methods and Deactivate all use it
		/// without a null check, so Activate must come first.
		/// </summary>
		private Socket m_socket = null;

		/// <summary>
		/// Created by the first AddCard; getCardCount, getCard, SetCard and RemoveCard treat null
		/// as an empty list.
		/// </summary>
		private List<CRemoteNIC>  m_cardList = null;

		/// <summary>
		/// The single shared instance, created on the first GetInstance call.
		/// </summary>
		private static CRemoteNICSetup m_instance;
		private string m_strNetInfo;
		public string getStringNetInfo()
		{
			return m_strNetInfo;
		}

		// in seconds.
		private int m_timeout = 5;

		/// <summary>
		/// One entry per up interface that has IPv4 properties; localIPList and localSubnetList are
		/// filled in pairs, so index j in one matches index j in the other, which CheckSubnet
		/// relies on.
		/// </summary>
		public List<NetworkInterfaceInfo> m_networkInfoList = new List<NetworkInterfaceInfo>();

		/// <summary>
		/// Private so instances come only from GetInstance; the local network snapshot is taken
		/// here once and not refreshed later.
		/// </summary>
		private CRemoteNICSetup()
		{
			GetLocalNetInfo();
		}



		/// <summary>
		/// For two interfaces the summary reads "IP:a\r\nSubnet:m\r\nGateway:g\r\nIP:..."; each IP
		/// and mask ends with a line break, the last gateway of an entry does not. On an exception
		/// the message is shown and false returned, which the constructor ignores.
		/// </summary>
		private bool GetLocalNetInfo()
		{
			string strShow;
			try
			{
				m_strNetInfo="";
				foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
				{
					if (n.OperationalStatus == OperationalStatus.Up)
					{
						IPInterfaceProperties ipProps = n.GetIPProperties(); 
						// Skips interfaces without IPv4 properties, so IPv6-only interfaces never
						// get an entry.
						if (ipProps.GetIPv4Properties() == null)
							continue;

						NetworkInterfaceInfo newInfo = new NetworkInterfaceInfo();

						foreach(UnicastIPAddressInformation ip in n.GetIPProperties().UnicastAddresses)
						{
							if(ip.Address.AddressFamily == AddressFamily.InterNetwork)
							{
								newInfo.localIPList.Add(ip.Address);
								newInfo.localSubnetList.Add(ip.IPv4Mask);
							}
						}

						// local gateways
						foreach(GatewayIPAddressInformation  g in ipProps.GatewayAddresses)
						{  
							if(g.Address != null)
							{
								newInfo.localGatewayList.Add(g.Address);
							}
						}

						m_networkInfoList.Add(newInfo);
					}
				}
                
				m_strNetInfo="";
				for(int i=0; i<m_networkInfoList.Count; i++)
				{
					// The line break goes only between entries, never before the first.
					if(i>0)
						strShow="\r\n";
					else
						strShow="";

					strShow+="IP:";
					for(int j=0; j<m_networkInfoList[i].localIPList.Count; j++)
					{
						strShow+=m_networkInfoList[i].localIPList[j]+"\r\n";
					}
					m_strNetInfo+=strShow;

					strShow="Subnet:";
					for(int j=0; j<m_networkInfoList[i].localSubnetList.Count; j++)
					{
						strShow+=m_networkInfoList[i].localSubnetList[j]+"\r\n";
					}
					m_strNetInfo+=strShow;

					strShow="Gateway:";
					for(int j=0; j<m_networkInfoList[i].localGatewayList.Count; j++)
					{
						strShow+=m_networkInfoList[i].localGatewayList[j];
						if(j<m_networkInfoList[i].localGatewayList.Count-1)
							strShow+="\r\n";
					}
					m_strNetInfo+=strShow;
				}
				
			} 
			catch (Exception e) 
			{
				MessageBox.Show(e.Message);
				return false;
			}
			
			return true;
		}


		public static CRemoteNICSetup GetInstance()
		{
			if(m_instance==null)
				m_instance=new CRemoteNICSetup();

			return m_instance;
		}

		public int getCardCount()
		{
			if (m_cardList == null)
			{
				return 0;
			}
			return m_cardList.Count;
		}

		public CRemoteNIC getCard(int i)
		{
			if (m_cardList == null ||
				i<0 || 
				i >= m_cardList.Count )
			{
				return null;
			}
			return m_cardList[i];
		}

		public bool SetCard(CRemoteNIC card, int i)
		{
			if (m_cardList == null || i < 0 || i >= m_cardList.Count)
				return false;

			m_cardList[i] = card;
			return true;
		}

		/// <summary>
		/// Value in seconds; Listen and ListenOneCard compare elapsed milliseconds with m_timeout *
		/// 1000.
		/// </summary>
		public void setTimeout(int timeout)
		{
			m_timeout = timeout;
		}

		/// <summary>
		/// Opens an IPv4 UDP socket and enables the Broadcast option, without which sends to the
		/// broadcast address are refused.
		/// </summary>
		public bool Activate()
		{
			try 
			{
				m_socket = new Socket(
					AddressFamily.InterNetwork,
					SocketType.Dgram,
					ProtocolType.Udp);
				
				m_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
			} 
			catch (Exception e) 
			{
				MessageBox.Show(e.Message);
				return false;
			}
			return true;
		}

		public void Deactivate()
		{
			m_socket.Close();
		}


		/// <summary>
		/// Sends the fixed discovery request once per interface entry, so a host with two up
		/// interfaces sends it twice; each send leaves from the single address the socket was first
		/// bound to.
		/// </summary>
		public bool Broadcast()
		{
			try {
				IPEndPoint endpoint = new IPEndPoint(
					SicpAddress, SICP_PORT);

				byte[] data = new byte[10] { 
											   0x53, // 'S'
											   0x52, // 'R'
											   0x53, // 'S'
											   0x00, 
											   0x00, 
											   0x01,
											   0x00,
											   0x04,
											   0x00,
											   0x01,
										   };
				for (int i = 0; i < m_networkInfoList.Count; i++)
				{
					for (int j = 0; j < m_networkInfoList[i].localIPList.Count; j++)
					{
						// Binds the socket to a local address so the send leaves through that
						// interface. A socket can be bound only once, so the first address is kept
						// and the replies come back to it.
						if (!m_socket.IsBound)
							m_socket.Bind(
								new IPEndPoint(m_networkInfoList[i].localIPList[j], 0));
					}

					m_socket.SendTo(data, data.Length, SocketFlags.None, endpoint);
				}

				return true;

			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
				return false;
			}
		}

		/// <summary>
		/// Sends the card's whole record as it stands, so earlier CRemoteNIC setter calls are what
		/// the device receives. With bResetPassword the four bytes are written into the card's own
		/// first option bytes and stay there for any later send.
		/// </summary>
		public bool BroadcastCard(CRemoteNIC card, bool bResetPassword)
		{
			try {
				IPEndPoint endpoint = new IPEndPoint(
					SicpAddress, SICP_PORT);

                if (bResetPassword)
                {
                    // reset the password.
                    byte[] bt = { 
					            0x01, 
					            0x01,
                                0x01,
                                0xff,
					        };
                    for (int i = 0; i < bt.Length; i++)
                        card.setOptionByte(bt[i], i);
                }

				byte[] buffer = ReadBytesFromStruct(card.getDataStruct()) ;
				m_socket.SendTo(buffer, buffer.Length, SocketFlags.None, endpoint);
				return true;

			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
				return false;
			}
		}

		/// <summary>
		/// Sets the sequence to SET on the card, then sends the card's struct.
		/// </summary>
		public bool BroadcastCardForDHCP(CRemoteNIC card)
		{
			try {
				IPEndPoint endpoint = new IPEndPoint(
					SicpAddress, SICP_PORT);
				
				// Changes the card's own sequence field, so it is still SET after this call
				// returns.
				card.setSQN(SICP_SEQ_SET);
				byte[] buffer = ReadBytesFromStruct(card.getDataStruct());
				m_socket.SendTo(buffer, buffer.Length, SocketFlags.None, endpoint);
				return true;

			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
				return false;
			}
		}

		public bool StartDHCP(CRemoteNIC card)
		{
			try {
				IPEndPoint endpoint = new IPEndPoint(
					SicpAddress, SICP_PORT);

                // Changes the card's own sequence field to DHCP, which also stays after this call.
                card.setSQN(SICP_SEQ_DHCP);
                byte[] buffer = ReadBytesFromStruct(card.getDataStruct());
				m_socket.SendTo(buffer, buffer.Length, SocketFlags.None, endpoint);

				return true;

			} 
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
				return false;
			}
		}

		/// <summary>
		/// Waits for the first reply PopulateCard accepts and stores it in card; on timeout it
		/// still returns true with card unchanged, so callers tell success by whether card was
		/// replaced, and false means an exception.
		/// </summary>
		public bool ListenOneCard(ref CRemoteNIC card) 
		{
			try 
			{
				IPEndPoint endpoint = new IPEndPoint(IPAddress.Any, 0);
				EndPoint remote = endpoint;
				byte[] buffer = new byte[1024];
				bool bTimeOut = false;
				
				DateTime startTime = DateTime.Now;
				while (true)
				{
					TimeSpan span = DateTime.Now - startTime;
					if (span.TotalMilliseconds > m_timeout * 1000)
						bTimeOut = true;

					// Poll waits at most 1000 microseconds; with no data the loop sleeps 500 ms,
					// so it can run about half a second past the timeout, and it ends on timeout
					// only during a pass with nothing pending.
					if (!m_socket.Poll(1000, SelectMode.SelectRead))
					{
						if (bTimeOut)
							break;

						Thread.Sleep(500);
						continue;
					}

					int nSize = m_socket.ReceiveFrom(buffer, ref remote);
					if (PopulateCard(buffer, nSize, ref card))
					{
						break;
					}
				}

				return true;
			}
			catch (Exception e) 
			{
				MessageBox.Show(e.Message);
				return false;
			}
		}

		/// <summary>
		/// Empties the list but keeps the object, so a null list stays null.
		/// </summary>
		private void ClearCards()
		{
			if (m_cardList == null)
				return;

			m_cardList.Clear();
		}


        /// <summary>
        /// use this to listen the broadcast.
        /// </summary>
		public bool Listen(UpdateStatusDelegate updateFunc)
		{
			// Clears m_cardList, then adds every accepted reply in arrival order with no duplicate
			// check, so a device answering twice appears twice; updateFunc is called on each pass
			// of the loop.
			try 
			{
				CRemoteNIC Card=null;

				IPEndPoint endpoint = new IPEndPoint(IPAddress.Any, 0);
				EndPoint remote = endpoint;
				byte[] buffer = new byte[1024];
				bool bTimeOut = false;
				
				DateTime startTime = DateTime.Now;
				TimeSpan span;
				int sec=0;
				ClearCards();

				while (true)
				{
					span = DateTime.Now - startTime;
					if (span.TotalMilliseconds > m_timeout * 1000)
						bTimeOut = true;
		
					// Rounds elapsed time to whole seconds, e.g. 2.6 s gives (int)(2.6 + 0.5) = 3.
					sec=(int)(span.TotalMilliseconds/1000.0+0.5);
					updateFunc(sec);

					if (!m_socket.Poll(1000, SelectMode.SelectRead))
					{
						if (bTimeOut)
							break;

						Thread.Sleep(500);
						continue;
					}

					int nSize = m_socket.ReceiveFrom(buffer, ref remote);

					// no one left.
					if (nSize == 0)
						break;
					
					if (PopulateCard(buffer, nSize, ref Card))
					{
						AddCard(Card);
					}
				}

				// After the short pause the callback gets 0.
				Thread.Sleep(100);
				updateFunc(0);
				return true;
			}
			catch (Exception e) 
			{
				MessageBox.Show(e.Message);
				return false;
			}
		}

        /// <summary>
        /// general function.  change byte array into the type t.
        /// </summary>
		public object ReadStructFromBytes(byte[] buffer, Type t)
		{
			// Pins the buffer so the garbage collector cannot move it while PtrToStructure reads
			// from its address; the buffer must hold at least Marshal.SizeOf(t) bytes.
			GCHandle g = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			object ret = Marshal.PtrToStructure(g.AddrOfPinnedObject(), t);
			g.Free();
			return ret;
		}

        /// <summary>
        /// general function. change the type struct into the byte array.
        /// </summary>
		public byte[] ReadBytesFromStruct(object obj)
		{
			// Copies the struct into unmanaged memory of its marshalled size, then into a managed
			// array, and frees the memory; the array is the record's marshalled layout, which is
			// what goes on the wire.
			int nSize = Marshal.SizeOf(obj);
			byte[] buffer = new byte[nSize];
			IntPtr ptr = Marshal.AllocHGlobal(nSize);

			Marshal.StructureToPtr(obj, ptr, true);
			Marshal.Copy(ptr, buffer, 0, nSize);
			Marshal.FreeHGlobal(ptr);

			return buffer;
		}

        /// <summary>
        /// change the byte array into the CRemoteNIC using ReadStructFromBytes().
        /// </summary>
		private bool	PopulateCard(byte[] data, int nSize, ref CRemoteNIC card)
		{
            // not enough length.
			if (nSize < 100)
				return false;

			// Rejects replies under 100 bytes, then accepts only a record whose first three tag
			// bytes read "SRS" and whose class ID, after the byte swap, is 1; card is replaced
			// only when it returns true.
			bool bValidSicpTag = false;
			SicpParameters prm = (SicpParameters) ReadStructFromBytes(data, typeof(SicpParameters));
			CRemoteNIC newCard = new CRemoteNIC(prm);

            // check the SICP tag of the device.
			List<byte> list = new List<byte>();
			if (newCard.getTag(ref list))
			{
				string strTag = "";
				// Stops one short of the list's end, so the fourth tag byte takes no part in the
				// comparison.
				for (int i = 0; i < list.Count-1; i++)
				{
					strTag += (char)list[i];
				}

				if (strTag.CompareTo("SRS") == 0)
				{
					bValidSicpTag = true;
				}
			}

            // make sure it is a remote-enabled device.
			if (bValidSicpTag && newCard.getClassID() != 1)
			{
				bValidSicpTag = false;
			}

			//if the card has no tag, it must be a unknown machine; the caller's card stays as it was.
			if (!bValidSicpTag)
				return false;

			card = newCard;
			return true;
		}

		/// <summary>
		/// Creates the list on first use; no duplicate check.
		/// </summary>
		public void AddCard(CRemoteNIC Card)
		{
			if (m_cardList == null)
			{
				m_cardList = new List<CRemoteNIC>();
			}

			m_cardList.Add(Card);
		}

		/// <summary>
		/// Removing shifts every later card down one index.
		/// </summary>
		public bool RemoveCard(int index)
		{
			if (m_cardList == null ||
				index >= m_cardList.Count ||
				index < 0)
			{
				return false;
			}

			m_cardList.RemoveAt(index);
			return true;
		}

        /// <summary>
        /// builds a readable status text for the card.
        /// </summary>
		public string getStatusString(CRemoteNIC card)
		{
			// Joins one text per set flag with "|" in a fixed order, e.g. status 0x0003 gives
			// "Occupied|Ready for Setup". Status 0 gives "Available", or "Out of Subnet" when the
			// card's network matches that of no local address.
			string ret="";

			ushort s = card.getStatus();
			if ( (s&CRemoteNICSetup.DEVICE_STATUS_CONNECTED)== CRemoteNICSetup.DEVICE_STATUS_CONNECTED)
			{
				ret="Occupied";
			}

			if ((s&CRemoteNICSetup.DEVICE_STATUS_CONFIG_ENABLED)==CRemoteNICSetup.DEVICE_STATUS_CONFIG_ENABLED)
			{
				if(ret.Length>0)
					ret+="|";

				ret+="Ready for Setup";
			}

            if ((s & CRemoteNICSetup.DEVICE_STATUS_DHCP_RUNNING) == CRemoteNICSetup.DEVICE_STATUS_DHCP_RUNNING)
			{
				if(ret.Length>0)
					ret+="|";

				ret+="DHCP running";
			}

			if ((s & CRemoteNICSetup.DEVICE_STATUS_DHCP_SUCCESS) == CRemoteNICSetup.DEVICE_STATUS_DHCP_SUCCESS)
			{
				if(ret.Length>0)
					ret+="|";

				ret+="DHCP success";
			}

			if (s == CRemoteNICSetup.DEVICE_STATUS_AVAILABLE)
			{
				ret="Available";
				// The card's IP and mask go through their dotted strings to become IPAddress
				// values for the comparison.
				if(!CheckSubnet(this,IPAddress.Parse(card.getStringIP()),IPAddress.Parse(card.getStringSubnetMask())))
				{
					ret="Out of Subnet";
				}
			}

			if ((s&CRemoteNICSetup.DEVICE_STATUS_DHCP_FAILED) == CRemoteNICSetup.DEVICE_STATUS_DHCP_FAILED)
			{
				if(ret.Length>0)
					ret+="|";
				ret+="DHCP failed";
			}

			if ((s&CRemoteNICSetup.DEVICE_STATUS_IP_CONFLICT) == CRemoteNICSetup.DEVICE_STATUS_IP_CONFLICT)
			{
				if(ret.Length>0)
					ret+="|";

				ret+="IP conflict";
			}
			
			if ((s&CRemoteNICSetup.DEVICE_STATUS_INVALID_LENGTH) == CRemoteNICSetup.DEVICE_STATUS_INVALID_LENGTH)
			{
				if(ret.Length>0)
					ret+="|";

				ret+="Invalid packet received";
			}


            if ((s & CRemoteNICSetup.DEVICE_STATUS_SICP_SUCCESS) == CRemoteNICSetup.DEVICE_STATUS_SICP_SUCCESS)
			{
				if(ret.Length>0)
					ret+="|";

				ret+="IP change successful";
			}


            if ((s & CRemoteNICSetup.DEVICE_STATUS_SICP_FAILED) == CRemoteNICSetup.DEVICE_STATUS_SICP_FAILED)
			{
				if(ret.Length>0)
					ret+="|";

				ret+="IP change failed";
			}


			return ret;
		}
		////////////////////////////////////
		public static bool CheckSubnet(CRemoteNICSetup setup, IPAddress CardIP, IPAddress CardSubnetMask)
		{
			// Returns true as soon as any local address and mask pair matches; false when setup is
			// null or no local address is recorded.
			if (setup == null)
				return false;

			bool bRet = false;
			for (int i = 0; i < setup.m_networkInfoList.Count; i++)
			{
				for (int j = 0; j < setup.m_networkInfoList[i].localIPList.Count; j++)
				{
					bRet = CheckSubnet(setup.m_networkInfoList[i].localIPList[j],
										setup.m_networkInfoList[i].localSubnetList[j],
										CardIP,
										CardSubnetMask);
					if (bRet)
						break;
				}
				if (bRet)
					break;
			}
			
			return bRet;

		}



		public static bool CheckSubnet(IPAddress localIP, 
										IPAddress localSubnetMask, 
										IPAddress CardIP, 
										IPAddress CardSubnetMask)
		{
			byte[] localAddr = localIP.GetAddressBytes();
			byte[] localSubnet = localSubnetMask.GetAddressBytes();
			byte[] cardAddr = CardIP.GetAddressBytes();
			byte[] cardSubnet = CardSubnetMask.GetAddressBytes();

			// The byte count comes from the local address, so all four inputs must have at least
			// that many bytes; for IPv4 it is 4.
			int nBytes = localAddr.Length;


			UInt32 local32 = 0, localSub32 = 0, card32 = 0, cardSub32 = 0;
			for (int i = 0; i < nBytes; i++)
			{
				UInt32 tmp = localAddr[nBytes - 1 - i];
				local32 = local32 | (tmp << i * 8);

				tmp = localSubnet[nBytes - 1 - i];
				localSub32 = localSub32 | (tmp << i * 8);

				tmp = cardAddr[nBytes - 1 - i];
				card32 = card32 | (tmp << i * 8);

				tmp = cardSubnet[nBytes - 1 - i];
				cardSub32 = cardSub32 | (tmp << i * 8);
			}

			UInt32 localNet = local32 & localSub32, remoteNet = card32 & cardSub32;

			return (localNet == remoteNet);
		}
	}
}
