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
        NRSwitch = 4,
        SEDSense = 5,
        Sense = 5,
        SEDScan = 6,
        Scan = 6,
        CircleCG = 7,
        PanickeyFob = 8,
        SEDUnknown = 9,
        ThirdParty = 10,
        // Names of the update wizard's pages (017): the coordinator kinds and the SEDs by their
        // values; the other router kinds, which no stick here reports, by values of their own.
        CIRCLE = 0,
        RedNodeNET = 0,
        STEALTH = 1,
        ROUTER = 2,
        SWITCH = 3,
        NS = 4,
        SENSE = 5,
        SCAN = 6,
        STEAL = 11,
        NE_USB = 12,
        RedNode = 13,
        RedNodeSWITCH = 14,
        DarkNode = 15,
        DarkNodeSWITCH = 16,
        Unknown = 255
    }
}
