namespace Valnelix.Dal
{
    /// <summary>
    /// A Stretch gateway: a gateway record, as the lists and popups of the UI name it.
    /// </summary>
    public class PWStretch : PWGateway
    {
    }
}
