/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
using System.Runtime.Remoting;

namespace Valnelix.Core.Remote {
	class RDBClient {

		public RDBClient() {
		}
	}

}
