using System;

namespace Valnelix.Core.Threads
{
    /// <summary>
    /// What a Smile P1 gateway tells of itself (its beacon): addresses, product, version and the
    /// root of its REST interface.
    /// </summary>
    internal class SmileInfo
    {
        public string Id;
        public string IP;
        public string LanIP;
        public string WLanIP;
        public string Product;
        public string Version;
        public string RestRoot;
        public DateTime Date;

        public SmileInfo(string id)
        {
            Id = id;
        }
    }
}
