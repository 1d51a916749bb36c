using System;

namespace Valnelix.Util.PWEnum
{
	/// <summary>
	/// Meters read through a gateway, as PWModule.Type holds them: the central electricity meter
	/// (PWModule.TYPE_EMETER) and gas meter (TYPE_GMETER).
	/// </summary>
	public enum DeviceType
	{
		PWCentral = 1001,
		PWCentralGas = 1003,
	}
}
