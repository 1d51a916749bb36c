/*
 * Event data for a sense report: the reporting sense interface and the parsed report result, set
 * once by an internal constructor and read-only afterwards.
 */
using System;
using Valnelix.IO.Network;
using Valnelix.IO.Results;

namespace Valnelix.IO.DataTypes.EventArguments
{
    public class PWSenseReportEventArgs: EventArgs
    {
        internal PWSenseReportEventArgs(PWSenseInterface pvSense, PWSenseReportResult pvResult)
        {
            this.Result = pvResult;
            this.Sense = pvSense;
        }

        public PWSenseInterface Sense { get; private set;}
        public PWSenseReportResult Result { get; private set; }
    }
}
