using System.Collections.Generic;
using System.Net;

namespace FensaVan
{
	/// <summary>
	/// Called by the search with the seconds elapsed, and with 0 at its end.
	/// </summary>
	public delegate void UpdateStatusDelegate(int nProgress);

	/// <summary>
	/// The IPv4 addresses of one local interface: addresses and masks pairwise, and gateways.
	/// </summary>
	public class NetworkInterfaceInfo
	{
		public List<IPAddress> localIPList = new List<IPAddress>();
		public List<IPAddress> localSubnetList = new List<IPAddress>();
		public List<IPAddress> localGatewayList = new List<IPAddress>();
	}
}
