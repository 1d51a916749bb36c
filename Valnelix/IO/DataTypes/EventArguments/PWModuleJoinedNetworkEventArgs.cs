using System;
using Valnelix.IO.Network;

namespace Valnelix.IO.DataTypes.EventArguments
{
    /// <summary>
    /// Carries the module that has joined the network.
    /// </summary>
    public class PWModuleJoinedNetworkEventArgs : EventArgs
    {
        public PWModuleInterface Module { get; private set; }

        internal PWModuleJoinedNetworkEventArgs(PWModuleInterface pvModule)
        {
            Module = pvModule;
        }
    }
}
