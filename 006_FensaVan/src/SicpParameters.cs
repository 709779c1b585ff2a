using System.Runtime.InteropServices;

namespace FensaVan
{
	/// <summary>
	/// One SICP packet as it goes on the wire, multi-byte fields in network byte order. The
	/// 10-byte CALL request is its start; a device's reply holds all 100 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public unsafe struct SicpParameters
	{
		public fixed byte tag[4];
		public ushort ClassID;
		public ushort Device;
		public ushort SQN;
		public ushort Status;
		public uint SN;
		public fixed byte MAC[6];
		public fixed byte IP[4];
		public fixed byte SM[4];
		public fixed byte GW[4];
		public fixed byte DS[4];
		public fixed byte Name[16];
		public fixed byte FirmwareVersion[6];
		// The first four bytes ask for a login reset; the user name (16 bytes) and password (16
		// bytes) follow.
		public fixed byte option[40];
	}
}
