namespace Valnelix.ExternalDevices
{
    /// <summary>
    /// Base of the settings of an external meter; each protocol derives its own.
    /// </summary>
    public class MeterSettings
    {
        public MeterSettings()
        {

        }
    }
}
