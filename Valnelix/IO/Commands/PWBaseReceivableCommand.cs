using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands
{
    /// <summary>
    /// A reply built on its received frame; ParseData reads the frame's data.
    /// </summary>
    internal abstract class PWBaseReceivableCommand : IReceivableCommand
    {
        public IReceivedProtocol ReceivedProtocol { get; private set; }

        public PWNetworkInterface NetworkInterface { get; private set; }

        public string CommandNumber
        {
            get { return ReceivedProtocol.Command; }
        }

        public virtual PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }

        protected PWBaseReceivableCommand(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            NetworkInterface = pvNetworkInterface;
            ReceivedProtocol = pvReceivedProtocol;
        }

        public abstract void ParseData();

        /// <summary>
        /// Parses the frame's data into values of the template's types.
        /// </summary>
        protected object[] Parse(params object[] pvTemplate)
        {
            return PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, pvTemplate);
        }
    }
}
