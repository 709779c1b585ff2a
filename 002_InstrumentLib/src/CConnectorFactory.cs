namespace InstrumentLib
{
    public class CConnectorFactory
    {
        /// <summary>
        /// Only ETHERNET and Telnet_MNS yield a connector; every other type returns null. An empty name gives a
        /// direct connector, any other name a proxied one. A null name throws.
        /// </summary>
        public static CTelnetConnector CreateTelnetConnector(ConnectorType nType, string strName)
        {
            switch (nType)
            {
                case ConnectorType.ETHERNET:
                case ConnectorType.Telnet_MNS:
                    if (strName.Length == 0)
                    {
                        return new CTelnetConnector();
                    }
                    return new CProxyUGATelnetConnector();

                default:
                    return null;
            }
        }
    }
}
