using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using Valnelix.IO.Data;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Results;

namespace Valnelix.IO.Network
{
    /// <summary>
    /// The registry of open networks (one per stick), the storage engine they load and save
    /// through, and the log all of them write to.
    /// </summary>
    public class PWNetworks
    {
        private static PWNetworks _instance = new PWNetworks();

        private List<PWNetworkInterface> _networkList = new List<PWNetworkInterface>();

        public static PWNetworks Instance
        {
            get { return _instance; }
        }

        public IPWStorageEngine Storage { get; set; }

        /// <summary>
        /// The open networks; lock the list while walking it.
        /// </summary>
        public IList<PWNetworkInterface> NetworkList
        {
            get { return _networkList; }
        }

        public event EventHandler<PWLogMessageEventArgs> LogMessage;

        /// <summary>
        /// Raised when a sleeping module of any network announces that it is awake.
        /// </summary>
        public event EventHandler<PWAnnounceAwakeEventArgs> AnnounceAwake;

        private PWNetworks()
        {
        }

        /// <summary>
        /// Opens the port and asks the stick on it for its stack status. Returns the network (its
        /// MacId the stick's mac) or null when the port cannot be opened or no stick answers.
        /// An open network on the same port is returned as it is.
        /// </summary>
        public PWNetworkInterface OpenPWNetworkInterface(string pvPort, PWSendingMode pvSendingMode)
        {
            lock (_networkList)
            {
                foreach (PWNetworkInterface network in _networkList)
                {
                    if (network.PortName == pvPort)
                        return network;
                }
            }

            PWNetworkInterface net;
            try
            {
                net = new PWNetworkInterface(pvPort, new PWSimpleVersion(2, 0));
            }
            catch (Exception e)
            {
                AddLogMessage(this, "Cannot open port " + pvPort + ": " + e.Message, PWMessageType.IOWarning);
                return null;
            }

            PWStackStatusResult status = RequestStackStatus(net);
            if (status == null)
            {
                AddLogMessage(net, "No stick answered on port " + pvPort, PWMessageType.IOWarning);
                net.Dispose();
                return null;
            }

            if (pvSendingMode != net.SendingMode)
                net.SetSendingMode(pvSendingMode);
            Register(net);
            return net;
        }

        /// <summary>
        /// Opens the network of a located port. A known network with the stick's mac moves to the
        /// port.
        /// </summary>
        public PWNetworkInterface AddPWNetworkInterface(PWPort pvPort, PWSendingMode pvSendingMode)
        {
            PWNetworkInterface net = pvPort.StackStatus != null ? GetNetworkByMacId(pvPort.StackStatus.MCMacId) : null;
            if (net != null)
            {
                net.SetNewPort(pvPort);
                return net;
            }
            net = new PWNetworkInterface(pvPort, pvSendingMode);
            Register(net);
            return net;
        }

        public void RemovePWNetworkInterface(PWNetworkInterface pvNetwork)
        {
            lock (_networkList)
            {
                _networkList.Remove(pvNetwork);
            }
            pvNetwork.AnnounceAwake -= Network_AnnounceAwake;
        }

        public PWNetworkInterface GetNetworkByMacId(ulong pvMacId)
        {
            lock (_networkList)
            {
                foreach (PWNetworkInterface network in _networkList)
                {
                    if (network.MacId == pvMacId)
                        return network;
                }
            }
            return null;
        }

        public void AddLogMessage(object pvSender, string pvMessage, PWMessageType pvType)
        {
            EventHandler<PWLogMessageEventArgs> handler = LogMessage;
            if (handler != null)
            {
                try
                {
                    handler(pvSender, new PWLogMessageEventArgs(pvMessage, pvType));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Looks for sticks on the port given, or on every serial port not in use, in the
        /// background. The handler gets Success with a PWLocateMCResult of the ports that
        /// answered. Returns handle 0.
        /// </summary>
        public ulong SystemLocateFreeMCsRequest(object pvTag, PWCommandResultHandler pvHandler, string pvPort)
        {
            Thread thread = new Thread(delegate()
            {
                List<PWPort> ports = new List<PWPort>();
                foreach (string port in pvPort != null ? new string[] { pvPort } : SerialPort.GetPortNames())
                {
                    if (IsPortInUse(port))
                        continue;
                    PWNetworkInterface net;
                    try
                    {
                        net = new PWNetworkInterface(port, new PWSimpleVersion(2, 0));
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    PWStackStatusResult status = RequestStackStatus(net);
                    net.Dispose();
                    if (status != null)
                        ports.Add(new PWPort(port, status));
                }
                if (pvHandler != null)
                    pvHandler(this, 0, new PWCommandResultEventArgs(pvTag, 0, 1, 0, PWCommandState.Success, new PWLocateMCResult(ports), null));
            });
            thread.Name = "Locate MC";
            thread.IsBackground = true;
            thread.Start();
            return 0;
        }

        private bool IsPortInUse(string pvPort)
        {
            lock (_networkList)
            {
                foreach (PWNetworkInterface network in _networkList)
                {
                    if (network.PortName == pvPort && network.IsPortOpen)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends a stack status request and waits for its result; null on timeout or error.
        /// </summary>
        private static PWStackStatusResult RequestStackStatus(PWNetworkInterface pvNet)
        {
            PWStackStatusResult result = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                pvNet.SendStackStatusRequest(null, delegate(object sender, ulong handle, PWCommandResultEventArgs e)
                {
                    if (e.CommandState == PWCommandState.Success)
                        result = e.CommandResult as PWStackStatusResult;
                    if (e.CommandState == PWCommandState.Success || e.CommandState == PWCommandState.Timeout
                        || e.CommandState == PWCommandState.Error || e.CommandState == PWCommandState.Canceled
                        || e.CommandState == PWCommandState.ErrorQueuing)
                        done.Set();
                }, PWRequestPriority.Immediately);
                PWModuleSettings settings = pvNet.Settings(PWModuleType.MC);
                done.WaitOne(settings.WaitForAckTimeout + settings.SendTimeout + 1000, false);
            }
            return result;
        }

        private void Register(PWNetworkInterface pvNetwork)
        {
            lock (_networkList)
            {
                if (!_networkList.Contains(pvNetwork))
                    _networkList.Add(pvNetwork);
            }
            pvNetwork.AnnounceAwake -= Network_AnnounceAwake;
            pvNetwork.AnnounceAwake += Network_AnnounceAwake;
        }

        private void Network_AnnounceAwake(object sender, PWAnnounceAwakeEventArgs e)
        {
            EventHandler<PWAnnounceAwakeEventArgs> handler = AnnounceAwake;
            if (handler == null)
                return;
            // A listener that fails doesn't keep the others from hearing of the awake module.
            foreach (EventHandler<PWAnnounceAwakeEventArgs> h in handler.GetInvocationList())
            {
                try
                {
                    h(sender, e);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
