/*
 * Collects PWPublicNetworkInfo entries through AddInfo, which skips null. NetworkInfo returns a
 * new array copy on each read, so callers cannot change the internal list.
 */
using System.Collections.Generic;
using System.Linq;
using Valnelix.IO.Results.Flash;


namespace Valnelix.IO.Results
{
    /// <summary>
    /// Response on PWGetPublicNetworkInfoRequest
    /// </summary>
    public class PWPublicNetworkInfoResult : PWCommandResult
    {
        /// <summary>
        /// The retrieved network infos
        /// </summary>
        public IList<PWPublicNetworkInfo> NetworkInfo
        {
            get { return this._Result.ToArray(); }
        }

        internal void AddInfo(PWPublicNetworkInfo pvNfo)
        {
            if (pvNfo == null)
                return;
            this._Result.Add(pvNfo);
        }

        private List<PWPublicNetworkInfo> _Result = new List<PWPublicNetworkInfo>();

        internal PWPublicNetworkInfoResult()
        {
        }
    }
}
