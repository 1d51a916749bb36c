using System;

namespace Valnelix.Util.PWEnum
{
	/// <summary>
	/// Kinds of modules by PWModule.Type: the modules of a gateway are its sub meters (the Modbus
	/// meters of an Ethernet module, PWModule.TYPE_SUBMETER).
	/// </summary>
	public enum ModuleType
	{
		Gateway = 1004,
	}
}
