/*
 * Holds one network address with its login name, password and enabled flag.
 */
using System.Net;

namespace InstrumentLib
{
    public class CLoginInfo
    {
        public IPAddress ipaddress;
        public string UserName;
        public string Password;
        public bool bEnabled;
    }
    
}
