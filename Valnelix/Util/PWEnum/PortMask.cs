using System;

namespace Valnelix.Util.PWEnum
{
	/// <summary>
	/// Relay ports of a module, one bit a port.
	/// </summary>
	[Flags]
	public enum PortMask
	{
		None = 0,
		Port1 = 0x01,
		Port2 = 0x02,
		Port3 = 0x04,
		Port4 = 0x08,
		All = 0x0F,
	}
}
