using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Results.Flash
{
    /// <summary>
    /// Power log records of a Circle read from its flash.
    /// </summary>
    public class PWCircleLogDataResult : PWAbstractReadLogResult<PWCircleLogDataFlashEntry>
    {
        protected override PWCircleLogDataFlashEntry ParseContent(PWLogDataFlashEntry pvEntry)
        {
            return new PWCircleLogDataFlashEntry(pvEntry.Module, pvEntry.FlashAddress, pvEntry.Data, pvEntry.YearMonthMinute, pvEntry.PreEswR07, 0);
        }
    }
}
