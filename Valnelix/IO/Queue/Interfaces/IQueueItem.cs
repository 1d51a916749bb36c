namespace Valnelix.IO.Queue.Interfaces
{
    /// <summary>
    /// An item of a PWGenericQueue, found and removed by its handle.
    /// </summary>
    public interface IQueueItem
    {
        ulong GetHandle();
    }
}
