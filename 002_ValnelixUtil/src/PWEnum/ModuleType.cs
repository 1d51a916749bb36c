using System;

namespace Valnelix.Util.PWEnum
{
	/// <summary>
	/// Kinds of modules that PWModule.Type does not hold as constants: the modules of a gateway.
	/// </summary>
	public enum ModuleType
	{
		Gateway = 1010,
	}
}
