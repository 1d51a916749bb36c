/*
 * Serial interface over TCP with no behaviour of its own; everything comes from
 * PWAbstractSerialInterface, given the port identifier and the network interface.
 */
using System;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Communication
{
    internal class PWSerialTcpInterface : PWAbstractSerialInterface
    {
        internal PWSerialTcpInterface(String pvPortIdentifier, PWNetworkInterface pvNetworkInterface)
            : base(pvPortIdentifier, pvNetworkInterface)
        {
        }
    }
}
