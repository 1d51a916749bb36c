using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Queue
{
    /// <summary>
    /// Called by a send pool thread when a part of a request is done.
    /// </summary>
    internal delegate void ProcessNextPartCallbackDelegate(ISendableCommand pvSubject, bool pvMoreParts);
}
