/*
 * Keeps one shared list of connectors for serial ports, Telnet addresses and a dummy connector,
 * brings it in line with the pool's enable flags, and probes each connector for an instrument.
 * Init must run first, since it creates the list that every Update, Add, Remove and Detect method
 * walks. Detect reconciles TCP, serial and dummy entries in that order, then tests new or empty
 * connectors for a device and asks existing instruments whether they are still online. Disabling
 * serial or TCP drops only idle connectors of that kind, so live links stay listed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.IO.Ports;

namespace InstrumentLib
{
	public class CInstrumentPool : IEnumerable
	{
        ManualResetEvent DetectEvent = new ManualResetEvent(false);
		/// <summary>
		/// Holds CConnector objects; it stays null until Init, and GetEnumerator covers that case.
		/// </summary>
		private ArrayList m_ConnectorList;

        /// <summary>
        /// When TCP is on, each enabled entry becomes one Telnet connector named by its IP address.
        /// </summary>
        public List<CLoginInfo> addressList = new List<CLoginInfo>();

        bool _bEnabledTCP = false;
        public bool bEnabledTCP 
        {
            get { return _bEnabledTCP; }
            set { _bEnabledTCP = value; }
        }

        /// <summary>
        /// The pool keeps its own copies of the enable flags and baud choice, set through the
        /// properties; they take effect at the next Init, Update or Detect call.
        /// </summary>
        bool _bEnableSerial;
        bool _bEnableDummy;
        ushort _BaudType; 
        
        /// <summary>
        /// Casts the stored item to CConnector; a position outside 0 to Count-1 throws from
        /// ArrayList.
        /// </summary>
        public CConnector this[int pos]
		{
            get { return (CConnector)m_ConnectorList[pos]; }
            set { m_ConnectorList[pos] = value; }
		}

        public bool bEnableDummy
        {
            get { return _bEnableDummy; }
            set { _bEnableDummy  = value; }
        }


        public bool bEnableSerial
        {
            get { return _bEnableSerial; }
            set { _bEnableSerial = value; }
        }

        public ushort BaudType
        {
            get { return _BaudType; }
            set { _BaudType = value; }
        }

        string _ipAddress;
        public string IPAddress 
        {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }

        public IEnumerator GetEnumerator()
		{
            // Before Init there is no list, so a foreach over the pool runs zero times.
            if (m_ConnectorList == null)
                return new ArrayList().GetEnumerator();
            return m_ConnectorList.GetEnumerator();
        }

        #region singleton construction
        private static CInstrumentPool _instance = null;
        private static readonly object padlock = new object();
        private CInstrumentPool()
		{
		}
        public static CInstrumentPool Instance
        {
            get
            {
                lock (padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new CInstrumentPool();
                    }
                    return _instance;
                }
            }
        }
        #endregion

        /// <summary>
        /// Creates the list only once, so calling Init again keeps existing connectors and just
        /// reconciles dummy and serial entries; TCP entries are left to UpdateInternetConnectors or
        /// Detect.
        /// </summary>
        public void Init()
        {
            if (m_ConnectorList == null)
            {
                m_ConnectorList = new ArrayList();
            }

            UpdateDummyConnectors();
            UpdateSerialConnectors();            
        }

        public void UpdateSerialConnectors()
        {
            if (_bEnableSerial)
            {
                AddSerialConnectors();
            }
            else
            {
                RemoveSerialConnectors();
            }
        }

        public void UpdateDummyConnectors()
        {
            if (_bEnableDummy)
            {
                AddDummyConnectors(1);
            }
            else
            {
                RemoveDummyConnectors();
            }
        }

        public void UpdateInternetConnectors()
        {
            if (bEnabledTCP)
            {
                AddInternetConnectors();
            }
            else
            {
                RemoveInternetConnectors();
            }
        }

        /// <summary>
        /// Fills the given list with port numbers as boxed ints, e.g. COM3 and COM12 give 3 and 12;
        /// the list is cleared first, so earlier content is lost even when no port is found.
        /// </summary>
        public static void EnumerateSerialPorts(ArrayList ListPort)
        {
            int iPortNo;

            ListPort.Clear();
            foreach (string strPort in SerialPort.GetPortNames())
            {
                // Only names of the form COM followed by a number are kept. Anything else is
                // skipped, and so is a name whose text after "COM" is not an Int16 number.
                if (strPort.Length < 3)
                    continue;
                if (strPort.Substring(0, 3).CompareTo("COM") != 0)
                    continue;
                short portNo;
                if (!Int16.TryParse(strPort.Substring(3), out portNo))
                    continue;
                iPortNo = portNo; 
                ListPort.Add(iPortNo);
            }
        }

        /// <summary>
        /// Adds dummy connectors named :COM1_VIRT up to :COM{nNumber}_VIRT, skipping any name
        /// already present, so repeated calls with the same count add nothing; both callers pass 1,
        /// so only :COM1_VIRT is created.
        /// </summary>
        private void AddDummyConnectors(int nNumber)
        {
            String devName;
            bool bFound = false;
            CConnector connector = null;

            for (int i = 1; i < nNumber + 1; i++)
            {
                bFound = false;
                devName = ":COM" + i.ToString() + "_VIRT";
                foreach (CConnector conn in m_ConnectorList)
                {
                    if (conn.deviceName.CompareTo(devName) == 0)
                    {
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                {
                    connector = new CDummyConnector();
                    connector.instrument = null;
                    connector.bAvailable = false;
                    connector.bConnected = false;
                    m_ConnectorList.Add(connector);
                    connector.deviceName = devName;
                }
            }
        }

        /// <summary>
        /// Always returns true; what was found is read afterwards from each connector's bAvailable,
        /// bConnected, strStatus and instrument.
        /// </summary>
        public bool Detect()
        {
            DetectWork();
            return true;
        }

        private void DetectWork()
        {          
            if (_bEnabledTCP)
            {
                AddInternetConnectors();
            }
            else
            {
                RemoveInternetConnectors();
            }

            if (bEnableSerial)
            {
                AddSerialConnectors();
            }
            else
            {
                RemoveSerialConnectors();
            }

            if (bEnableDummy)
            {
                AddDummyConnectors(1);
            }
            else
            {
                RemoveDummyConnectors();
            }

            // An empty list, e.g. with every kind disabled, ends the pass before any probing.
            int count = m_ConnectorList.Count;
            if (count < 1)
                return;

            foreach (CConnector conn in m_ConnectorList)
            {
                if (conn.instrument == null) // not probed, or probed no instrument found
                {
                    // Status is reset to Unknown and bConnected to false before probing, so a
                    // connector with no device shows as unavailable and not connected.
                    bool bAvailable = conn.CheckDeviceAvailability();
                    conn.bAvailable = bAvailable;
                    conn.bConnected = false;
                    conn.strStatus = "Unknown";
                    if (bAvailable) // there is some instrument connected
                    {
                        if (!ProbeConnectorForInstruments(conn))
                            conn.instrument = null;
                    }
                }
                else // already probed, instrument found
                {
                    // An instrument that answers keeps its connector and passes its status on,
                    // with no new probe.
                    bool check = conn.instrument.CheckOnLine();
                    if (check == true) // instrument is probed and it is online
                    {
                        conn.bAvailable = true;
                        conn.bConnected = true;
                        conn.strStatus = conn.instrument.status;
                    }
                    else
                    {
                        // For an offline instrument, the link is closed and the instrument dropped
                        // if the device itself is gone; either way the connector is probed again,
                        // and because bConnected is now false ProbeConnectorForInstruments
                        // discards any remaining instrument first.
                        conn.bConnected = false;
                        if (!conn.CheckDeviceAvailability())
                        {
                            conn.Disconnect();
                            conn.instrument = null;
                        }

                        if (!ProbeConnectorForInstruments(conn))
                            conn.instrument = null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true at once for a connector that has an instrument and is connected; otherwise
        /// a leftover instrument is dropped and a UGA probe is tried, and only if that fails on a
        /// connector that is not occupied is a dummy UGA probe tried. On false the callers clear
        /// conn.instrument.
        /// </summary>
        private bool ProbeConnectorForInstruments(CConnector conn)
        {
            bool bFound;

            if ((conn.instrument != null) && conn.bConnected)
                return true;

            if ((conn.instrument != null) && (!conn.bConnected))
                conn.instrument = null;
                    
            bFound = CInstrumentProbe.ProbeUGA(conn);

            if (!bFound && !conn.bOccupied)
                bFound = CInstrumentProbe.ProbeDummyUGA(conn);
            return bFound;
        }

        /// <summary>
        /// Baud comes from BaudType: 0 gives 28800 and any other value 38400. For each listed port
        /// a missing connector is added with that baud, and existing RS232 connectors with another
        /// baud are retuned; a connected one is disconnected, changed and connected again.
        /// </summary>
        private void AddSerialConnectors()
        {
            ArrayList ListPort = new ArrayList();
            EnumerateSerialPorts(ListPort);
            int count = ListPort.Count;
            bool bFound;
            CSerialConnector connector = null;
            int nBaudRate;
            if ( BaudType == 0 ) // low speed
                nBaudRate = 28800;
            else // high speed
                nBaudRate = 38400;

            for (int i = 0; i < count; i++)
            {
                String devName = "COM" + ListPort[i].ToString();
                
                // if already there
                bFound = false;
                // This sweep runs once per listed port and does not stop at a name match, so the
                // baud check covers every RS232 connector; only the first pass changes anything,
                // and with no COM ports listed no connector is retuned.
                foreach (CConnector conn in m_ConnectorList)
                {
                    if (conn.deviceName.CompareTo(devName) == 0)
                    {
                        bFound = true;
                    }

                    if (conn.GetConnectorType() == ConnectorType.RS232)
                    {
                        if (((CSerialConnector)conn ).BaudRate != nBaudRate)
                        {
                            if (conn.bConnected == true)
                            {
                                conn.Disconnect();
                                ((CSerialConnector)conn).BaudRate = nBaudRate;
                                conn.Connect();
                            }
                            else
                            {
                                ((CSerialConnector)conn).BaudRate = nBaudRate;
                            }

                        }
                    }
                }

                // if not there yet
                if (!bFound)
                {
                    // New connectors get the port's name and baud and are marked unavailable and
                    // unconnected until Detect probes them.
                    connector = new CSerialConnector();

                    connector.BaudRate = nBaudRate;
                    connector.bAvailable = false;
                    connector.bConnected = false;
                    m_ConnectorList.Add(connector);
                    connector.deviceName = devName;
                }
            }
        }

        /// <summary>
        /// Only RS232 connectors that are not connected are removed, so a live serial link stays
        /// listed after serial is disabled. Removals are collected first and applied after the
        /// loop, since changing an ArrayList during its foreach throws InvalidOperationException.
        /// </summary>
        private void RemoveSerialConnectors()
        {
            ArrayList conns = new ArrayList();

            foreach (CConnector conn in m_ConnectorList)
            {
                if (conn.GetConnectorType() == ConnectorType.RS232)
                {
                    if (!conn.bConnected)
                        conns.Add(conn);
                }
            }

            foreach (CConnector conn in conns)
            {
                m_ConnectorList.Remove(conn);
            }
        }

        /// <summary>
        /// Idle Ethernet connectors are cleared first and rebuilt from addressList, so changed
        /// credentials or disabled entries take effect; a connected one is kept and, being matched
        /// by its IP string, is not added twice.
        /// </summary>
        private void AddInternetConnectors()
        {
            RemoveInternetConnectors();
            bool bFound;
            String devName;
            CTelnetUGAConnector connector;

            foreach (CLoginInfo loginInfo in addressList)
            {
                bFound = false;
                // if already there
                foreach (CConnector conn in m_ConnectorList)
                {
                    // Each addressList entry needs a non-null ipaddress, since ToString is called
                    // on it here for every entry, enabled or not.
                    if (conn.GetConnectorType() == ConnectorType.ETHERNET &&
                        conn.deviceName == loginInfo.ipaddress.ToString())
                    {
                        bFound = true;
                    }
                }

                if (loginInfo.bEnabled && !bFound)
                {
                    devName = loginInfo.ipaddress.ToString();
                    connector = new CTelnetUGAConnector();
                    connector.instrument = null;
                    connector.bAvailable = false;
                    connector.bConnected = false;
                    connector.Username = loginInfo.UserName;
                    connector.Passwd = loginInfo.Password;
                    // Every Telnet connector uses port 818 whatever the entry, as CLoginInfo
                    // carries no port.
                    connector.PortNumber = 818;
                    m_ConnectorList.Add(connector);
                    connector.deviceName = devName;
                }
            }
        }

        private void RemoveInternetConnectors()
        {
            ArrayList conns = new ArrayList();

            foreach (CConnector conn in m_ConnectorList)
            {
                if (conn.GetConnectorType() == ConnectorType.ETHERNET)
                {
                    if (!conn.bConnected)
                        conns.Add(conn);
                }
            }

            foreach (CConnector conn in conns)
            {
                m_ConnectorList.Remove(conn);
            }
        }

        /// <summary>
        /// Unlike the serial and TCP removers, this drops every dummy connector, connected or not.
        /// </summary>
        private void RemoveDummyConnectors()
        {
            ArrayList conns = new ArrayList();

            foreach (CConnector conn in m_ConnectorList)
            {
                if (conn.GetConnectorType() == ConnectorType.DUMMY)
                {
                    conns.Add(conn);
                }
            }

            foreach (CConnector conn in conns)
            {
                m_ConnectorList.Remove(conn);
            }

        }
    }
}
