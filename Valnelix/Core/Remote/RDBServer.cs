/*
 * Empty class with only a default constructor and no state.
 */
using System.Runtime.Remoting;
using Valnelix.Util;
using Valnelix.Dal;

namespace Valnelix.Core.Remote
{
    class RDBServer
    {
        public RDBServer()
            : base()
        {
        }
    }
}
