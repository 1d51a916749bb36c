using System;

namespace Valnelix.Util.PWEnum
{
	/// <summary>
	/// Kind of logged data. The low byte (DATAGROUPMASK) holds the quantity, the higher bits are
	/// flags for production, the peak tariff and presumed values. Stored as TariffType in the
	/// database, where 1 is normal electricity usage.
	/// </summary>
	[Flags]
	public enum LogDataType
	{
		None = 0,
		Electricity = 0x01,
		ELECTRICITY = Electricity,
		ElectricityUsage = Electricity,
		Energy = Electricity,
		Normal = Electricity,
		Use = Electricity,
		Gas = 0x02,
		GasUsage = Gas,
		Volume = Gas,
		Temperature = 0x03,
		Humidity = 0x04,
		Climate = 0x05,
		Climate1 = 0x06,
		Environment = 0x07,
		Occupation = 0x08,
		OnOff = 0x09,
		Gantt = 0x0A,
		ID = 0x0B,
		Minutes = 0x0C,
		DATAGROUPMASK = 0xFF,
		Produced = 0x100,
		Reverse = Produced,
		ElectricityProduction = Electricity | Produced,
		GasProduction = Gas | Produced,
		__TARIFF1 = 0x200,
		Presumption = 0x400,
	}
}
