using System;
using Valnelix.IO.Network;

namespace Valnelix.IO.DataTypes.EventArguments
{
    /// <summary>
    /// A module asks to join; a handler sets AllowNodeToJoin to let it in.
    /// </summary>
    public class PWRequestJoinPermissionEventArgs : EventArgs
    {
        public PWNetworkInterface Network { get; private set; }
        public ulong MacId { get; private set; }
        public bool AllowNodeToJoin { get; set; }

        internal PWRequestJoinPermissionEventArgs(PWNetworkInterface pvNetwork, ulong pvMacId)
        {
            Network = pvNetwork;
            MacId = pvMacId;
        }
    }
}
