using System.Collections.Generic;

namespace Valnelix.IO.Results
{
    /// <summary>
    /// The ports on which a free stick was found.
    /// </summary>
    public class PWLocateMCResult : PWCommandResult
    {
        public IList<PWPort> Ports { get; private set; }

        internal PWLocateMCResult(IList<PWPort> pvPorts)
        {
            Ports = pvPorts;
        }
    }
}
