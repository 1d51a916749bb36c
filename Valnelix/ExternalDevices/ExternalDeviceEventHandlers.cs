namespace Valnelix.ExternalDevices
{
    /// <summary>
    /// Raw and text logging share one event-args type.
    /// </summary>
    public delegate void ExternalDeviceRawDataLoggedEventHandler(object sender, ExternalDeviceDataLoggedEventArgs e);

    public delegate void ExternalDeviceTextDataLoggedEventHandler(object sender, ExternalDeviceDataLoggedEventArgs e);

    public delegate void ExternalDeviceResponseParsedEventHandler(object sender, ExternalDeviceResponseParsedEventArgs e);
}
