/*
 * Checks a log block number, converts it to a flash address and queues a read-flash request for it
 * on the module's network interface. The short overload fills in the default constraints and calls
 * the full one. The full overload rejects block numbers outside the flash window and creates an
 * IReadFlashRequest through the command factory. It sets the default and extra parameters,
 * enqueues the request and returns its handle.
 */
using System;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Network;
using Valnelix.IO.Commands;
using Valnelix.IO.Queue.Interfaces;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Base;
using Valnelix.IO.Commands.V10;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Results.Flash
{
    internal static class PWReadLogdataImplementation
    {
        internal static ulong SendReadDefaultLogRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, UInt16 blockNumber, PWModuleInterface module, Type resultType)
        {
            // Default window: partCount 1, PowerLogFlash.LogStartAddress as the lowest address and
            // 471032 as the highest.
            return SendReadDefaultLogRequest(tag, resultHandler, priority, blockNumber, module, resultType, 1, PowerLogFlash.LogStartAddress, 471032);
        }
        internal static ulong SendReadDefaultLogRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, UInt16 blockNumber, PWModuleInterface module, Type resultType, UInt16 partCount, UInt32 minFlashConstraint, UInt32 maxFlashConstraint)
        {
            // Runs before any range check, so it gets to act even when the block number is out of
            // range.
            module.NetworkInterface.ThrowCommandCheck(true, false);
            // Each block (log address) spans 32 bytes of flash, so block 2 with the default minimum
            // 278528 gives 278528 + 64 = 278592.
            UInt32 ctr = (uint)(minFlashConstraint + (blockNumber * 32));
            // With the defaults, the highest accepted block is (471032 - 278528) / 32 = 6015;
            // anything above it fails this check.
            if (ctr < minFlashConstraint | ctr > maxFlashConstraint)
            {
                // The largest valid block is reported as (max - min) / 32, with integer division.
                module.NetworkInterface.LogMessage("The blocknumbermust be between 0 and " + (int)((maxFlashConstraint - minFlashConstraint) / 32), PWMessageType.IOException);
                throw new ArgumentOutOfRangeException("The blocknumbermust be between 0 and " + (int)((maxFlashConstraint - minFlashConstraint) / 32));
            }
            ISendableCommand cmd = PWCommandFactory.Instance.CreateSendableCommand<IReadFlashRequest>(module);
            cmd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            // The computed flash address is passed as the first extra parameter, followed by 1 and
            // the expected result type.
            cmd.SetExtraParameters(ctr, 1, resultType);
            cmd.RequestProtocol.Enqueue(module.NetworkInterface);

            // The handle lets the caller match results arriving through resultHandler to this
            // request.
            return cmd.CommandHandle;
        }
    }
}
