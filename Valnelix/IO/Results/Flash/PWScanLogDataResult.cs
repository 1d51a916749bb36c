using System;
using Valnelix.IO.Commands;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.Scan;

namespace Valnelix.IO.Results.Flash
{
    /// <summary>
    /// Scan log records: the logged action and the light level.
    /// </summary>
    public class PWScanLogDataResult : PWAbstractReadLogResult<PWScanLogDataFlashEntry>
    {
        protected override PWScanLogDataFlashEntry ParseContent(PWLogDataFlashEntry pvEntry)
        {
            // These are two UInt16 templates. ParseData fills them from the entry data in order:
            // the logged action first, then the light level.
            object[] data = new object[] { (UInt16)0, (UInt16)0 };
            data = PWCommandFactory.Instance.ParseData(pvEntry.Data, data);
            return new PWScanLogDataFlashEntry(pvEntry.Module, pvEntry.FlashAddress, pvEntry.Data, pvEntry.YearMonthMinute, pvEntry.PreEswR07,
                                               (PWScanLoggedAction)(UInt16)data[0], (UInt16)data[1]);
        }
    }
}
