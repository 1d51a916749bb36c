using System;
using System.Net;

namespace Valnelix.Net.PTE.Parser
{
	/// <summary>
	/// Valnelix.Net.Parser under the name PteParser's namespace (also called Parser) gives it.
	/// </summary>
	public class Parser : global::Valnelix.Net.Parser
	{
		public Parser(HttpListenerContext ctx, string sessionid, string root, string scriptpath)
			: base(ctx, sessionid, root, scriptpath)
		{
		}
	}
}
