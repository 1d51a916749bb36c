/*
 * Holds one parsed meter-bus data block: header, records and a flag that AbbDevice reads to
 * request the following frame.
 */
using System.Collections.Generic;

namespace Valnelix.ExternalDevices.Protocols.MeterBus
{
    public class DataFrame
    {
        public DataHeader Header
        {
            get;
            set;
        }

        public List<DataRecord> Records
        {
            get;
            set;
        }

        public bool HasNextFrame
        {
            get;
            set;
        }

        public DataFrame()
        {

        }
    }
}
