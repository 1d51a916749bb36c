/*
 * Public static entry point for request control. A status lookup by command handle goes to
 * PWNetworkInterface. Cancelling one request, all requests, or all requests of one network
 * interface goes to PWRequestQueue. Each result is returned unchanged.
 */
using System;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Queue
{
    public static class PWRequestQueueManager
    {
        public static PWCommandResultEventArgs GetRequestStatus(UInt64 commandHandle)
        {
            return PWNetworkInterface.GetRequestStatus(commandHandle);
        }

        public static Boolean CancelRequest(UInt64 commandHandle)
        {
            return PWRequestQueue.CancelRequest(commandHandle);
        }
        public static Boolean CancelAll()
        {
            return PWRequestQueue.CancelAll();
        }
        public static Boolean CancelAll(PWNetworkInterface networkInterface)
        {
            return PWRequestQueue.CancelAll(networkInterface);
        }
    }
}
