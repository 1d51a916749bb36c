// Part of the Modbus TCP meter stand-in: the state of one simulated meter (household load, solar production, energy counters).
using System;

namespace ModbusMeterStandIn
{
	/// <summary>
	/// A two-way meter between a household and the grid. The household draws a base load with a
	/// slow swing and random appliances switching on and off; solar panels produce along a slow
	/// curve. What the household draws beyond the production is imported, what the panels give
	/// beyond the load is exported, and the energy counters add up both over the time that passes
	/// between reads.
	/// </summary>
	public class SimulatedMeter
	{
		private readonly Random random;
		private readonly DateTime started = DateTime.UtcNow;
		private DateTime updated = DateTime.UtcNow;
		private double baseLoad;
		private double applianceLoad;
		private double peakProduction;
		private double importWh;
		private double exportWh;
		private double importW;
		private double exportW;

		public SimulatedMeter(byte unit)
		{
			random = new Random(Environment.TickCount ^ (unit << 16));
			baseLoad = 200 + random.NextDouble() * 300;
			peakProduction = 1000 + random.NextDouble() * 2000;
			importWh = (1000 + random.NextDouble() * 9000) * 1000;
			exportWh = random.NextDouble() * 3000 * 1000;
			Update();
		}

		/// <summary>
		/// Brings the state up to now and gives the eight holding registers.
		/// </summary>
		public ushort[] ReadRegisters()
		{
			lock (this)
			{
				Update();
				var registers = new ushort[Program.RegisterCount];
				Put(registers, 0, (uint)(importWh / 10));
				Put(registers, 2, (uint)Math.Round(importW));
				Put(registers, 4, (uint)(exportWh / 10));
				Put(registers, 6, (uint)Math.Round(exportW));
				return registers;
			}
		}

		private static void Put(ushort[] registers, int index, uint value)
		{
			registers[index] = (ushort)(value >> 16);
			registers[index + 1] = (ushort)value;
		}

		/// <summary>
		/// Adds the energy of the power held since the last update, then takes new power values.
		/// </summary>
		private void Update()
		{
			DateTime now = DateTime.UtcNow;
			double hours = (now - updated).TotalHours;
			updated = now;
			importWh += importW * hours;
			exportWh += exportW * hours;

			double seconds = (now - started).TotalSeconds;
			// An appliance (kettle, oven, washing machine) switches on or off now and then.
			if (random.NextDouble() < 0.2)
				applianceLoad = random.NextDouble() < 0.5 ? 0 : 500 + random.NextDouble() * 2000;
			double load = baseLoad * (1 + 0.3 * Math.Sin(2 * Math.PI * seconds / 120)) + applianceLoad + random.NextDouble() * 50;
			double production = Math.Max(0, peakProduction * Math.Sin(2 * Math.PI * seconds / 600)) * (0.8 + 0.2 * random.NextDouble());
			importW = Math.Max(0, load - production);
			exportW = Math.Max(0, production - load);
		}
	}
}
