using System;

namespace Valnelix.ExternalDevices.Protocols.ModBus
{
    /// <summary>
    /// A Modbus meter type: where its four readings are (holding register and number of
    /// registers), how the register bytes are read (DataType, null while the reading is not set)
    /// and the multiplier that turns them into kW or kWh.
    /// </summary>
    public class ModBusSettings : MeterSettings
    {
        /// <summary>
        /// Gets or sets the GUID.
        /// </summary>
        public string Guid { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this type is read only (shipped with the program).
        /// </summary>
        public bool ReadOnly { get; set; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the brand.
        /// </summary>
        public string Brand { get; set; }
        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        public string Model { get; set; }
        /// <summary>
        /// Gets or sets the remarks.
        /// </summary>
        public string Remarks { get; set; }

        public ushort PowerUsageRegister { get; set; }
        public ushort PowerUsageLength { get; set; }
        public double PowerUsageMultiplier { get; set; }
        public Type PowerUsageDataType { get; set; }

        public ushort EnergyUsageRegister { get; set; }
        public ushort EnergyUsageLength { get; set; }
        public double EnergyUsageMultiplier { get; set; }
        public Type EnergyUsageDataType { get; set; }

        public ushort PowerProductionRegister { get; set; }
        public ushort PowerProductionLength { get; set; }
        public double PowerProductionMultiplier { get; set; }
        public Type PowerProductionDataType { get; set; }

        public ushort EnergyProductionRegister { get; set; }
        public ushort EnergyProductionLength { get; set; }
        public double EnergyProductionMultiplier { get; set; }
        public Type EnergyProductionDataType { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModBusSettings"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public ModBusSettings(string name)
        {
            Name = name;
            Model = "";
        }

        public void SetPowerUsage(ushort register, ushort length, double multiplier, Type dataType)
        {
            PowerUsageRegister = register;
            PowerUsageLength = length;
            PowerUsageMultiplier = multiplier;
            PowerUsageDataType = dataType;
        }

        public void SetEnergyUsage(ushort register, ushort length, double multiplier, Type dataType)
        {
            EnergyUsageRegister = register;
            EnergyUsageLength = length;
            EnergyUsageMultiplier = multiplier;
            EnergyUsageDataType = dataType;
        }

        public void SetPowerProduction(ushort register, ushort length, double multiplier, Type dataType)
        {
            PowerProductionRegister = register;
            PowerProductionLength = length;
            PowerProductionMultiplier = multiplier;
            PowerProductionDataType = dataType;
        }

        public void SetEnergyProduction(ushort register, ushort length, double multiplier, Type dataType)
        {
            EnergyProductionRegister = register;
            EnergyProductionLength = length;
            EnergyProductionMultiplier = multiplier;
            EnergyProductionDataType = dataType;
        }

        /// <summary>
        /// The name, as the type lists show it.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
