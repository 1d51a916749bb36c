namespace Valnelix.IO.Network
{
    /// <summary>
    /// A mains powered switch: a router with a relay.
    /// </summary>
    public class PWPoweredSwitchInterface : PWNRInterface
    {
        internal PWPoweredSwitchInterface(PWModuleInterface pvModule)
            : base(pvModule)
        {
        }
    }
}
