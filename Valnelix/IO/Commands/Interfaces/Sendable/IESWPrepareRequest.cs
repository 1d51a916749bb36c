using System;
using System.IO;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Erases the stick's image flash and sends it a firmware image (XMODEM).
    /// </summary>
    public interface IESWPrepareRequest : ISendableCommand
    {
        Stream Image { get; }
        Type SendRequestType { get; }
        Type SendReplyType { get; }
    }
}
