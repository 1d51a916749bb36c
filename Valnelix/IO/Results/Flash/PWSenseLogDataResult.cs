using System;

using Valnelix.IO;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Commands;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Results.Flash
{
    /// <summary>
    /// Log result for a Valnelix Sense module
    /// </summary>
    public class PWSenseLogDataResult : PWAbstractReadLogResult<PWSenseLogDataFlashEntry>
    {
        /// <summary>
        /// Parses the two 16 bit values of the logged content
        /// </summary>
        /// <param name="pvEntry">Log entry holding the timestamp and the raw logged content</param>
        /// <returns>The parsed Sense log entry</returns>
        protected override PWSenseLogDataFlashEntry ParseContent(PWLogDataFlashEntry pvEntry)
        {
            object[] data;
            data = new object[]
                    {
                        (UInt16)0,
                        (UInt16)0,
                    };
            // The logged content is read as two consecutive 16 bit values, which become the two
            // values of the Sense entry.
            data = PWCommandFactory.Instance.ParseData(pvEntry.Data, data);
            // The module, address, raw content, timestamp and layout flag are copied from the
            // generic entry so the Sense entry keeps the same record identity.
            return new PWSenseLogDataFlashEntry(pvEntry.Module, pvEntry.FlashAddress, pvEntry.Data, pvEntry.YearMonthMinute, pvEntry.PreEswR07,
                                                (UInt16)data[0], (UInt16)data[1]);
        }
    }
}
