using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.V40
{
    /// <summary>
    /// Node table of the coordinator: its mac; answered by one reply per node, each with the number of nodes (no nodes: one reply with count 0).
    /// </summary>
    internal class PWPopulateModulesRequestV1_0 : PWBaseSendableCommand, IPopulateModulesRequest
    {
        protected override string Command
        {
            get { return "0018"; }
        }

        public override PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }

        private Results.PWPopulateCommandResult _result = new Results.PWPopulateCommandResult();
        private ushort _partCount = 1;

        public override ushort PartCount
        {
            get { return _partCount; }
        }

        public override Type ReplyType
        {
            get { return typeof(PWPopulateModulesReplyV1_0); }
        }

        protected override IPWCommandFilterItem[] FilterItems
        {
            get { return new IPWCommandFilterItem[] { new PWCommandFilterItem<IPopulateModulesReply>(ReplyReceived) }; }
        }

        private void ReplyReceived(IPopulateModulesReply pvReply)
        {
            if (pvReply.Count > 0)
            {
                _partCount = pvReply.Count;
                PartIndex = pvReply.Index;
                _result.ModuleTable[pvReply.Index] = pvReply.MacId;
                RequestProtocol.NetworkInterface.AddModuleByMacId(pvReply.MacId);
                RequestProtocol.ResetTimeToWait(SendTimeout);
            }
            if (_result.ModuleTable.Count >= pvReply.Count)
            {
                CommandResult = _result;
                RequestProtocol.CommandState = PWCommandState.Success;
            }
        }
    }
}
