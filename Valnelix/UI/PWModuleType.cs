using Valnelix.Dal;

namespace Valnelix.UI {
	/// <summary>
	/// The values of PWModule.Type that choose a module's settings popup, as int constants so a
	/// switch on the type can use them. (The module types of the wire protocol are the enum
	/// Valnelix.IO.DataTypes.PWModuleType.)
	/// </summary>
	public static class PWModuleType {
		public const int P1METER = PWModule.TYPE_EMETER;
		public const int P1METER_USB = PWModule.TYPE_WMETER;
		public const int P1METER_TCP = PWModule.TYPE_GMETER;
		public const int MODBUSMETER = PWModule.TYPE_MODBUSMETER;
		public const int COMBINEDMETER = PWModule.TYPE_COMBIMETER;
	}
}
