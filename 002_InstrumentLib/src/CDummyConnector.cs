/*
 * Connector with no transport: connecting only creates the instrument for eInstrumentType and
 * marks the link connected.
 */
namespace InstrumentLib
{
	internal sealed class CDummyConnector : CConnector
	{
		public override bool CheckDeviceAvailability()
		{
			return true;
		}

		public CDummyConnector()
		{
			strStatus = "Unknown";
		}

		public override ConnectorType GetConnectorType()
		{
			return ConnectorType.DUMMY;
		}

		/// <summary>
		/// Fails only when the factory has no instrument for the type; an instrument set earlier is
		/// reused.
		/// </summary>
		public override bool Connect()
		{
			if (instrument == null)
			{
				instrument = CInstrumentFactory.CreateInstrument(this.eInstrumentType);
			}
			if (instrument == null)
			{
				return false;
			}
			strStatus = "Connected";
			bConnected = true;
			instrument.InitConnection();
			return true;
		}

		public override bool Disconnect()
		{
			strStatus = "Disconnected";
			bConnected = false;
			return true;
		}
	}
}
