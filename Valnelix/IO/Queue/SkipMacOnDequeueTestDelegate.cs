namespace Valnelix.IO.Queue
{
    /// <summary>
    /// True when a request to this module must stay queued for now.
    /// </summary>
    internal delegate bool SkipMacOnDequeueTestDelegate(ulong pvMac);
}
