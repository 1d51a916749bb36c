using System.Collections.Generic;

namespace Valnelix.IO.Results.Flash
{
    /// <summary>
    /// A flash result holding the parsed records of type T.
    /// </summary>
    public abstract class PWReadFlashResult<T> : PWReadFlashResult where T : PWFlashEntry
    {
        private List<T> _LogData = new List<T>();

        public IList<T> LogData
        {
            get { return _LogData; }
        }

        protected void AddEntry(T[] pvEntries)
        {
            _LogData.AddRange(pvEntries);
        }
    }
}
