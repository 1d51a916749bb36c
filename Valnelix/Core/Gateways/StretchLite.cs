using System;

using Valnelix.Dal;

namespace Valnelix.Core.Gateways {

	/// <summary>
	/// A Stretch-lite gateway: a stick on the serial device of a host on the network. Its connection
	/// string is "host=ip|device" (the device the one a gateway has when none is named, as Port takes
	/// it), its network the one whose stick (MC) mac the gateway keeps.
	/// </summary>
	public class StretchLite {

		public PWGateway Gateway;

		private StretchLite(PWGateway gw) {
			Gateway = gw;
		}

		/// <summary>
		/// The gateway's handler, kept in its RuntimeInfo.
		/// </summary>
		public static StretchLite Get(PWGateway gw) {
			StretchLite sl = gw.RuntimeInfo as StretchLite;
			if (sl == null) {
				sl = new StretchLite(gw);
				gw.RuntimeInfo = sl;
			}
			return sl;
		}

		public string ConnectionString {
			get { return string.Format("{0}={1}|{2}", Gateway.Name, Gateway.Host, "ttyU0"); }
		}

		/// <summary>
		/// Null when no network of the database has the gateway's stick.
		/// </summary>
		public PWNetwork Network {
			get {
				PWNetwork nw = PWNetwork.GetByAddress(Gateway.GetParameter("mcmc", ""));
				return nw.Id > 0 ? nw : null;
			}
		}
	}
}
