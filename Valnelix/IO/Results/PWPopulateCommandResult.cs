using System.Collections.Generic;

namespace Valnelix.IO.Results
{
    /// <summary>
    /// The coordinator's node table: slot index to module mac.
    /// </summary>
    public class PWPopulateCommandResult : PWCommandResult
    {
        public IDictionary<int, ulong> ModuleTable { get; private set; }

        internal PWPopulateCommandResult()
        {
            ModuleTable = new SortedDictionary<int, ulong>();
        }
    }
}
