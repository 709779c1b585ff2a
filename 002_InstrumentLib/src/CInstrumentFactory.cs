/*
 * Maps an InstrumentType to a new CInstrument subclass; a type with no case, other than DUMMY_UGA,
 * yields null, which makes CDummyConnector.Connect fail.
 */
namespace InstrumentLib
{
	internal class CInstrumentFactory
	{
		public static CInstrument CreateInstrument(InstrumentType etype)
		{
			switch (etype)
			{
			case InstrumentType.UGA:
				return new CUGAInstrument();
			case InstrumentType.UGA_LIGHT:
				return new CUGALightInstrument();
			case InstrumentType.UGA_PM:
				return new CUGAPMInstrument();
			case InstrumentType.UGA_HT:
				return new CUGAHTInstrument();
			default:
				if (etype != InstrumentType.DUMMY_UGA)
				{
					return null;
				}
				return new CUGADummyInstrument();
			}
		}
	}
}
