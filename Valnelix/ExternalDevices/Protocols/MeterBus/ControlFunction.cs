namespace Valnelix.ExternalDevices.Protocols.MeterBus
{
    /// <summary>
    /// Control field (C) of a meter-bus frame. The 2A/2B pairs differ in the frame count bit.
    /// </summary>
    public enum ControlFunction : byte
    {
        SendInitialize = 0x40,
        SendUserDataA = 0x53,
        ReqUserData2A = 0x5B,
        ReqUserData2B = 0x7B,
        RspUserData = 0x08
    }
}
