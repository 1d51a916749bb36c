namespace Valnelix.IO.Network
{
    /// <summary>
    /// A battery powered wall switch.
    /// </summary>
    public class PWSleepySwitchInterface : PWSleepyEndDeviceInterface
    {
        internal PWSleepySwitchInterface(PWModuleInterface pvModule)
            : base(pvModule)
        {
        }
    }
}
