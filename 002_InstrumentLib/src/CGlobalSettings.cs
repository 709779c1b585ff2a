/*
 * Keeps one shared, lazily created set of application-wide options: enable flags for each
 * connector kind, graph and dock view toggles, sampling and logging intervals, log and RGA
 * folders, and version values. Every caller gets the same object through Instance, so a value set
 * in one place is seen by all readers. Fields hold plain values with no change notification, and
 * only LoggingInterval checks what it is given.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;

namespace InstrumentLib
{
    public class CGlobalSettings
    {
        /// <summary>
        /// Created empty by the constructor, so it is not null on the shared instance unless a
        /// caller replaces it.
        /// </summary>
        public List<CLoginInfo> addressList;
        /// <summary>
        /// Not created by the constructor; it stays null until a caller assigns a list.
        /// </summary>
        public List<CConnector> m_connectorList;

        public System.UInt16 BaudType;

        private string _strSoftwareVersion = "2.109.003";
        public PRESSURE_UNITS PressureUnits;

        public bool bPressureGraph;
        public bool bBypassPressureGraph;
        public bool bRoughingLinePressureGraph;
        public bool bChamberPressureGraph;
        public bool bTemperatureGraph;
        public bool bTurboPumpTemperatureGraph;
        public bool bCapillaryTemperatureGraph;
        public bool bChamberTemperatureGraph;
        public bool bSampleLineTemperatureGraph;
        public bool bElbowTemperatureGraph;
        public bool bDockViewPressure;
        public bool bDockViewTemperature;
        private bool _bCheckSum = true;

        public bool bEnableDummy
        {
            get { return _bEnableDummy; }
            set { _bEnableDummy = value; }
        }

        public bool bEnableRGADocking
        {
            get { return _bEnableRGADocking; }
            set { _bEnableRGADocking = value; }
        }

        public bool bEnableSerial
        {
            get { return _bEnableSerial; }
            set { _bEnableSerial = value; }
        }

        public bool bEnableTCP
        {
            get { return _bEnableTCP; }
            set { _bEnableTCP = value; }
        }

        public bool bCheckSum
        {
            get { return _bCheckSum; }
            set { _bCheckSum = value; }
        }
        
        /// <summary>
        /// Serial and dummy connectors start enabled and TCP starts disabled, since a bool field
        /// with no initializer is false.
        /// </summary>
        private bool _bEnableSerial = true;
        private bool _bEnableDummy = true;
        private bool _bEnableTCP ;
        private System.UInt16 _temperatureGraphInterval = 5;
        private System.UInt16 _pressureGraphInterval = 5;
        private System.UInt16 _loggingInterval = 10;
        private bool _bEnableRGADocking;
        

        public System.UInt16 TemperatureGraphInterval
        {
            get { return _temperatureGraphInterval; }
            set { _temperatureGraphInterval = value; }
        }
        public System.UInt16 PressureGraphInterval
        {
            get { return _pressureGraphInterval; }
            set { _pressureGraphInterval = value; }
        }
        public System.UInt16 LoggingInterval
        {
            get { return _loggingInterval; }
            // Values below 1 are raised to 1, so a zero interval can never be stored: setting 0
            // stores 1, setting 15 stores 15.
            set { if (value < 1) value = 1; _loggingInterval = value; }
        }

        private string _rgaDir;
        public string rgaDir
        {
            get { return _rgaDir; }
            set { _rgaDir = value; }
        }

        private string _logDir = "";
        public string logDir
        {
            get { return _logDir; }
            set { _logDir = value; }
        }

        private bool _bMessageLogging;
        public bool bMessageLogging
        {
            get { return _bMessageLogging; }
            set { _bMessageLogging = value; }
        }

        private bool _bDataLogging = true;
        public bool bDataLogging
        {
            get { return _bDataLogging; }
            set { _bDataLogging = value; }
        }

        private bool _bErrorLogging;
        public bool bErrorLogging
        {
            get { return _bErrorLogging; }
            set { _bErrorLogging = value; }
        }

        

        // singleton construction
        private static CGlobalSettings _instance = null;
        private static readonly object padlock = new object();
        /// <summary>
        /// Private, so Instance is the only way to get an object; ScanCheck starts false and the
        /// address list starts empty.
        /// </summary>
        private CGlobalSettings()
        {
            ScanCheck = false;
            addressList = new List<CLoginInfo>();
        }
        /// <summary>
        /// Access is serialized by padlock, so two threads asking at once still get one object;
        /// every call takes the lock, even after the object exists.
        /// </summary>
        public static CGlobalSettings Instance
        {
            get
            {
                lock (padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new CGlobalSettings();
                    }
                    return _instance;
                }
            }
        }
        // end of singleton construction

        private bool _ScanCheck;
        public bool ScanCheck
        {
            get { return _ScanCheck; }
            set { _ScanCheck = value; }
        }

        private int _versionNumber;
        /// <summary>
        /// Holds only what a caller stores; it starts at 0 and is not derived from SoftwareVersion
        /// here.
        /// </summary>
        public int VersionNumber
        {
            get { return _versionNumber; }
            set { _versionNumber = value; }
        }
        
        /// <summary>
        /// Starts from the value in _strSoftwareVersion and, unlike a constant, can be overwritten
        /// at run time.
        /// </summary>
        public string SoftwareVersion
        {
            get { return _strSoftwareVersion; }
            set { _strSoftwareVersion = value; }
        }
    }

}
