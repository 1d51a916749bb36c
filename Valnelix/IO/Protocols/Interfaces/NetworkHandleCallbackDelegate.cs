namespace Valnelix.IO.Protocols.Interfaces
{
    /// <summary>
    /// Called when the stick has acknowledged a request (and so given it a network handle).
    /// </summary>
    public delegate void NetworkHandleCallbackDelegate();
}
