namespace Valnelix.ExternalDevices
{
    /// <summary>
    /// Unit of a parsed reading. Power and Energy are other names of kW and kWh; they are declared
    /// after them so that ToString gives the unit.
    /// </summary>
    public enum DataType
    {
        kW,
        kWh,
        Error,
        Power = kW,
        Energy = kWh
    }
}
