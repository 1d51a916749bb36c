using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Network;

namespace Valnelix.IO.Protocols.Interfaces
{
    /// <summary>
    /// A reply or unsolicited message of the device, built on its received frame.
    /// </summary>
    public interface IReceivableCommand : ICommand, IPluginVersion
    {
        IReceivedProtocol ReceivedProtocol { get; }
        PWNetworkInterface NetworkInterface { get; }
    }
}
