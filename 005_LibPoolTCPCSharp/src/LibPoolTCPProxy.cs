/*
 * Keeps a process-wide table of telnet connectors keyed by small integer handles, and exposes
 * static functions that forward each call to the connector a handle names. Register builds a
 * connector through CConnectorFactory, fills in the device, port and credentials, and returns the
 * lowest free handle. UpdateRegistration swaps in a fresh connector under the same handle, and
 * Unregister removes the entry. Most other calls look the handle up through FindConnector under
 * the shared lock and then call the connector outside it. Register must run before any lookup,
 * because the list is created there.
 */
using System;
using System.Net.Sockets;
using System.Collections;
using System.Threading;
using InstrumentLib;


namespace LibPoolTCPCSharp
{
	public class LibPoolTCPProxy
	{
		/// <summary>
		/// Registry of TCPWrapper entries, created by the first Register call and kept in ascending
		/// handle order with each handle at least its index, so a gap left by Unregister shows up
		/// where an entry's handle exceeds its position.
		/// </summary>
		private static System.Collections.ArrayList m_list = null;
		/// <summary>
		/// Guards every read and change of m_list; the connector calls themselves run outside it.
		/// </summary>
		private static object lockObject = new object();

		// returns the TCP (socket) connection handle  (globally registered)
		public static int Register(string strDeviceName, int nPort, string strUser, string strPass, string strProxyID)
		{
			lock(lockObject) 
			{
				if(m_list == null)
				{
					m_list = new System.Collections.ArrayList();
				}

				int nHandle = -1;
				int num = 0;
				bool found = false;
				TCPWrapper newTws = null;

				// go thru the list and look for a spot where there is a place to stick another TWS in
				foreach(Object item in m_list)
				{
					TCPWrapper tws = (TCPWrapper)item;
					// The first entry whose handle is larger than its index marks a free handle;
					// e.g. with handles [0,1,3], at index 2 handle 3 > 2, so handle 2 is inserted
					// at index 2 and the list stays sorted.
					if(tws.handle != num && tws.handle > num)
					{
						// found a place to stick it in
						newTws = new TCPWrapper();
						newTws.handle = num;
						newTws.connector = CConnectorFactory.CreateTelnetConnector(ConnectorType.Telnet_MNS, strProxyID);
						newTws.connector.deviceName = strDeviceName;
						newTws.connector.PortNumber = nPort;

						nHandle = newTws.handle;
						
						newTws.connector.Passwd = strPass;
						newTws.connector.Username = strUser;								
	
						found = true;
						m_list.Insert(num, newTws);
						break;
					}
					num++;
				}

				// if we didn't find a space in between items, then stick it at the end
				if(!found)
				{
					newTws = new TCPWrapper();
					// No gap means the handles are 0..Count-1, so Count is the next free handle,
					// and num equals Count here, which appends the entry at the end.
					newTws.handle = m_list.Count;						
					nHandle = newTws.handle;
					newTws.connector = CConnectorFactory.CreateTelnetConnector(ConnectorType.Telnet_MNS, strProxyID);
					newTws.connector.deviceName = strDeviceName;
					newTws.connector.PortNumber = nPort;
					newTws.connector.Passwd = strPass;
					newTws.connector.Username = strUser;

					// this should just place it in the very end
					m_list.Insert(num, newTws);
				}

				return nHandle;
			}	
		}
		

		// this function updates a registration that was once setup
		public static bool UpdateRegistration(int handle, string strDeviceName, int nPort, string strUser, string strPass, string strProxyID)
		{
			bool success = false;

			lock(lockObject)
			{
				for(int i=0; i < m_list.Count; i++)
				{
					TCPWrapper tws = (TCPWrapper)m_list[i];
					if(tws.handle == handle)
					{
						// Replaces the connector with a new one rather than editing it, leaving
						// the handle and its list position unchanged; returns false if no entry
						// has the handle.
						tws.connector = CConnectorFactory.CreateTelnetConnector(ConnectorType.Telnet_MNS, strProxyID);
						tws.connector.deviceName = strDeviceName;
						tws.connector.PortNumber = nPort;
						tws.connector.Passwd = strPass;
						tws.connector.Username = strUser;

						success = true;
						break;
					}
				}
			}

			return success;
		}		
	
		// unregisters a connection via handle
		public static bool Unregister(int handle)
		{
			lock(lockObject)
			{
				int nIdx = -1;
				for(int i=0; i < m_list.Count; i++)
				{
					TCPWrapper tws = (TCPWrapper)m_list[i];
					if(tws.handle == handle)
					{
						nIdx = i;
						break;
					}
				}

				if(nIdx < 0)
				{
					return false;
				}

				// Removal leaves a hole in the handle sequence that the next Register reuses; e.g.
				// [0,1,2] minus 1 gives [0,2], and the next handle issued is 1.
				m_list.RemoveAt(nIdx);
			}

			return true;
		}		
	
		public static bool ProbeUGA(int handle)
		{
			//
			// we can only assume its online when using TCP
			//

			return true;
		}
		
		/// <summary>
		/// Always reports the device as available; neither argument is checked.
		/// </summary>
		public static bool CheckDeviceAvailability(int handle, string strDeviceName)
		{
			return true;
		}
	
		/// <summary>
		/// Linear search by handle under the lock; returns null for an unknown handle, which each
		/// caller below turns into false, 0 or an early return.
		/// </summary>
		protected static CTelnetConnector FindConnector(int handle)
		{
			CTelnetConnector con = null;

			lock(lockObject)
			{
				for(int i=0; i < m_list.Count; i++)
				{
					TCPWrapper tws = (TCPWrapper)m_list[i];
					if(tws.handle == handle)
					{
						con = tws.connector;
						break;
					}
				}
			}

			return con;
		}

		public static bool CheckOnline(int handle)
		{
			CTelnetConnector con = FindConnector(handle);
			if(con == null)
				return false;

			// Reports the connector's DSR state, the same value GetDsr returns.
			return con.GetDsr();
		}

		// tries to connect to the specified device
		public static bool Connect(int handle)
		{
			CTelnetConnector con = FindConnector(handle);
			if(con == null)
				return false;

			return con.Connect();
		}

		// tries to connect to the specified device without login info
		public static bool ConnectWithoutLogin(int handle)
		{
			CTelnetConnector con = FindConnector(handle);
			if(con == null)
				return false;

			return con.ConnectWithoutLogin();
		}
	
		// disconnects the socket connection
		public static bool Disconnect(int handle)
		{
			CTelnetConnector con = FindConnector(handle);
			if(con == null)
				return false;

			return con.Disconnect();
		}

		// sends the ascii command through tcp
		public static bool SendAsciiString(int handle, string AsciiSend)
		{
			CTelnetConnector con = FindConnector(handle);
			if(con == null)
				return false;

			return con.SendCommand(AsciiSend);
		}
 
		// get the count of stuff in input buffer
		public static bool GetInBufferCount(int handle, out int nCount)
		{
			// Set first so the out parameter holds 0 when the handle is unknown.
			nCount = 0;
			CTelnetConnector con = FindConnector(handle);
			if(con == null)
				return false;

			return con.GetInBufferCount(out nCount);
		}

		public static bool WaitAndGetInBufferCount(int handle,  int nn, ref int nc, int dwMaxWaitTime)
		{
			CTelnetConnector con = FindConnector(handle);
			if(con == null)
				return false;

			return con.WaitAndGetInBufferCount(nn, ref nc, dwMaxWaitTime);
		}

		public static bool IsAccessDenied(int handle)
		{
			CTelnetConnector con = FindConnector(handle);
			if(con == null)
				return false;

			return con.bAccessDenied;
		}
		
		// gets the status string	
		public static bool GetStatusString(int handle, ref string AsciiStr)
		{
			CTelnetConnector con = FindConnector(handle);
			if(con == null)
				return false;

			// Returns true once the handle is found, whatever the status text holds.
			AsciiStr = con.strStatus;
			return true;
		}

		// gets the ascii string	
		public static bool GetAsciiString(int handle, ref string AsciiRcv, int dwTimeOut)
		{
			CTelnetConnector con = FindConnector(handle);
			if(con == null)
				return false;
			
			return con.Receive(ref AsciiRcv, dwTimeOut);
		}
		
		// purges the input buffer
		public static int FlushInBuffer(int handle)
		{
			CTelnetConnector con = FindConnector(handle);
			if(con == null)
				return 0;

			return con.FlushInBuffer();
		}

		public static bool IsValid(int handle)
		{
			CTelnetConnector con = FindConnector(handle);
			if(con == null)
				return false;

			return con.IsValid();
		}

		public static bool GetDsr(int handle)
		{
			CTelnetConnector con = FindConnector(handle);
			if(con == null)
				return false;

			return con.GetDsr();
		}

		public static bool GetSinglePoint(int handle, ref int Current)
		{
			CTelnetConnector con = FindConnector(handle);
			if(con == null)
				return false;

			return con.GetSinglePoint(ref Current);
		}

		// function to emulate kill_n_50msec, we just sleep to fool the native code
		public static int Managed_KillN50msec(int handle, int N)
		{
			// Sleeps a single 50 ms regardless of N, ignores the handle and always returns 0.
			Thread.Sleep(50);

			return 0;
		}

		/// <summary>
		/// Sends nothing and always returns 0.
		/// </summary>
		public static int SendBunchTestCommands(int handle)
		{
			return 0;
		}

		/// <summary>
		/// Does nothing; handle and bDeep are ignored, as in Unlock.
		/// </summary>
		public static void Lock(int handle, bool bDeep)
		{
		}
	
		public static void Unlock(int handle, bool bDeep)
		{
		}

		public static bool WaitLineDisconnection(int handle)
		{
			CTelnetConnector con = FindConnector(handle);
			if(con == null)
				return false;

			return con.WaitLineDisconnection();
		}

		public static void ShakeMonitor(int handle)
		{
			CTelnetConnector con = FindConnector(handle);
			if(con == null)
				return;

			con.ShakeMonitor();
		}

		public static bool ReadBytes(int handle, int nChars, ref char[] arr)
		{
			CTelnetConnector con = FindConnector(handle);
			if(con == null)
				return false;

			// The caller's arr must hold at least nChars elements; each byte is widened to the
			// char with the same code, so 0x41 becomes 'A', and arr is left untouched if the read
			// fails.
			byte[] bytes = new byte[nChars];
			
			bool bRet = con.ReadBytes(nChars, bytes);
			if(bRet)
			{
				for(int i=0; i < nChars; i++)
				{
					arr[i] = (char)bytes[i];
				}
			}
			return bRet;
		}

		public static bool GetErrorMessage(int handle, ref String strMess)
		{
			CTelnetConnector con = FindConnector(handle);
			if(con == null)
				return false;

			// Returns true whenever the handle exists, whether or not an error message is present.
			strMess = con.GetErrorMessage();
			return true;
		}


		//
		// special functions for reading the ping info from the device
		//	
		public static bool RequestPingInfo(int handle, ref char[] arr, int nMax, ref int nOut, int dwTimeOut)
		{
			CTelnetConnector con = FindConnector(handle);
			if(con == null)
				return false;

			string str = "";
			bool bRet = con.RequestInfo(ref str, dwTimeOut);

			// A failed request or a null reply leaves arr and nOut unchanged.
			if(!bRet || str == null) return false;

			nOut = str.Length;
			// Truncates to the caller's capacity; e.g. a 10-character reply with nMax 4 gives nOut
			// 4 and copies only the first four chars, with no terminator added.
			if(nOut > nMax)
				nOut = nMax;

			for(int j=0; j < nOut; j++)
			{
				arr[j] = str[j];
			}

			return bRet;
		}
	}
}
