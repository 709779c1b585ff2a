/*
 * Tests a connector for an instrument of a given type and records the outcome on the connector.
 * Probe asks the factory for an instrument of the requested type, attaches the connector and calls
 * the instrument's own Probe. On success, if the probe reports a different type, the factory
 * builds an instrument of that type, which takes over the connector, ID and status before being
 * stored on the connector. On failure the connector loses its instrument, and its type becomes
 * NONE unless it was UNKNOWN_INSTRUMENT.
 */
using System.Diagnostics;
using UtilLib;

namespace InstrumentLib
{
    public class CInstrumentProbe
    {
        public static bool ProbeRGA(CConnector c)
        {
            return Probe(c, InstrumentType.RGA);
        }

        public static bool ProbeUGA(CConnector c)
        {
            return Probe(c, InstrumentType.UGA);
        }
		
        public static bool ProbeDummyRGA(CConnector c)
        {
            return Probe(c, InstrumentType.DUMMY_RGA);
        }

        public static bool ProbeDummyUGA(CConnector c)
        {
            return Probe(c, InstrumentType.DUMMY_UGA);
        }

        static bool Probe(CConnector c, InstrumentType eType)
        {
            CInstrument instrument = CInstrumentFactory.CreateInstrument(eType);
            CInstrument newInstrument = null;
            if (instrument == null)
            {
                // Debug.Fail reports only in debug builds. In every build the method returns false
                // here without changing the connector.
                Debug.Fail("Failed to create instrument type " + eType);
                return false;
            }
            instrument.Connector = c;

            // Reset the connector occupied flag.
            c.bOccupied = false;
            bool result = instrument.Probe();

            // Replace the old instrument object with new one, if needed.
            if (result)
            {
                if (instrument.eInstrumentType != eType)
                {
                    newInstrument = CInstrumentFactory.CreateInstrument(instrument.eInstrumentType);
                    newInstrument.Connector = instrument.Connector;
                    newInstrument.ID = instrument.ID;
                    newInstrument.status = instrument.status;
                    instrument = newInstrument;
                }
                c.eInstrumentType = instrument.eInstrumentType;
                c.instrument = instrument;
            }
            else
            {
                if (c.eInstrumentType != InstrumentType.UNKNOWN_INSTRUMENT)
                    c.eInstrumentType = InstrumentType.NONE;
                c.instrument = null;
            }

            return result;
        }
    }
}
