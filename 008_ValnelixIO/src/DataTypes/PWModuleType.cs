namespace Valnelix.IO.DataTypes
{
    /// <summary>
    /// Module type as the module reports it in its module info (one byte on the wire). The product
    /// names (Circle, Circleplus, Scan, ...) share the value of the device type they mean.
    /// </summary>
    public enum PWModuleType
    {
        MC = 0,
        NC = 1,
        Circleplus = 1,
        CirclePlus = 1,
        NR = 2,
        Circle = 2,
        SEDSwitch = 3,
        Sed = 3,
        SEDScan = 4,
        Scan = 4,
        SEDSense = 5,
        Sense = 5,
        NRSwitch = 6,
        CircleCG = 7,
        PanickeyFob = 8,
        SEDUnknown = 9,
        ThirdParty = 10,
        Unknown = 255
    }
}
