namespace Valnelix.ExternalDevices.Manufacturer.Abb
{
    /// <summary>
    /// Kind of load profile data to request: the meter's own channel number, sent as one byte
    /// (callers cast it from that number).
    /// </summary>
    public enum RequestData : byte
    {
    }
}
