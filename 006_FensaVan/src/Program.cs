using System;
using System.Net;
using System.Windows.Forms;

namespace FensaVan
{
	static class Program
	{
		/// <summary>
		/// An address on the command line replaces the broadcast address of the SICP requests.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			if (args.Length > 0)
			{
				CRemoteNICSetup.SicpAddress = IPAddress.Parse(args[0]);
			}
			Application.EnableVisualStyles();
			Application.Run(new SearchForm());
		}
	}
}
