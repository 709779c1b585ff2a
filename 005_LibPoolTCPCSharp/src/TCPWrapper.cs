/*
 * Pairs a registry handle with the telnet connector it names.
 */
using InstrumentLib;

namespace LibPoolTCPCSharp
{
	public class TCPWrapper
	{
		public int handle;
		public CTelnetConnector connector;
	}
}
