/*
 * Scans serial ports for devices, opens them as network interfaces and keeps the resulting
 * networks in the shared FoundMCs list. StartThread creates at most one live instance, tracked in
 * _instance, whose thread walks the given ports (or the working port list when empty) plus the
 * ports of every already-open interface. For each port ScanPort either refreshes the health
 * figures of an already-open network, closing it when its MC stops answering, or registers a new
 * interface in PWIO.OpenNetworkInterfaces, hooks its join events and resolves and queries its MC
 * module. Networks then get an optional FindNC pass, and new ones are added to FoundMCs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Valnelix.Dal;
using Valnelix.Util;
using Valnelix.IO.Network;
using Valnelix.Core.Commands;
using Valnelix.IO;
using Valnelix.IO.Remote;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.Settings;

namespace Valnelix.Core.Threads
{
    public class ScanPortsThread : PWThread
    {
        private static ScanPortsThread _instance = null;

        /// <summary>
        /// Grows across scans and is not cleared here; additions and FirstActiveMC lock the list
        /// itself.
        /// </summary>
        public static List<PWNetwork> FoundMCs = new List<PWNetwork>();

        /// <summary>
        /// Returns the first network in discovery order whose Active flag is set, or null when none
        /// is.
        /// </summary>
        public static PWNetwork FirstActiveMC
        {
            get
            {
                lock (FoundMCs)
                {
                    foreach (PWNetwork netw in FoundMCs)
                    {
                        if (netw.Active)
                        {
                            return netw;
                        }
                    }
                    return null;
                }
            }
        }

        public static int MCCount
        {
            get { return FoundMCs.Count; }
        }

        /// <summary>
        /// When true, the scan skips FindNC for every network, new or already found.
        /// </summary>
        public static bool SkipNC
        {
            get;
            set;
        }

        /// <summary>
        /// Any exception while checking the instance counts as not running.
        /// </summary>
        public static bool IsRunning
        {
            get
            {
                try
                {
                    return _instance != null && _instance.IsAlive;
                }
                catch (Exception )
                {
                }
                return false;
            }
        }

        /// <summary>
        /// When a scan is already running the call does nothing and the given ports are not
        /// scanned.
        /// </summary>
        public static void StartThread(List<string> ports)
        {
            if (!IsRunning)
            {
                new ScanPortsThread(ports);
            }
        }

        public static void StopThread()
        {
            if (IsRunning)
            {
                _instance.Stop();
            }
            // Cleared even when no thread was alive, so the next StartThread always creates a new
            // instance.
            _instance = null;
        }

        public ScanPortsThread(List<string> ports)
            : base()
        {
            _instance = this;
            // The list is wrapped in a one-element array, which is the only shape
            // _ParameterizedThread accepts.
            Start(new object[] { ports });
        }

        /// <summary>
        /// Returns null unless the network has an interface whose stack is up and which reports an
        /// NC module; otherwise stores that module as the network's NC, sets its protocol and
        /// queries it.
        /// </summary>
        internal static PWModule FindNC(PWNetwork netw)
        {
            PWNetworkInterface ionetw = PWIO.GetInterface(netw);
            if (ionetw == null || !ionetw.StackIsUp || ionetw.NCModule == null)
            {
                return null;
            }
            PWModule nc = PWIO.GetModule(ionetw.NCModule);
            // Stored before being assigned to the network and queried, so the network refers to a
            // saved module record.
            nc.Store();
            netw.NC = nc;

            PWCore.SwitchProtocol(nc);

            if (!QueryNodeThread.QueryNodeDirect(nc, 5, 3))
            {
                PWCore.SwitchProtocol(nc.Network, -2);  // No answer from the NC: fall back to protocol version 2
            }
            // After the protocol fallback, a second query runs only if the module is not already
            // Online; join and clock handling run only once it answers.
            if (nc.Online || QueryNodeThread.QueryNodeDirect(nc, 5, 3))
            {
                PWIO.SendAllowModulesToJoinRequest(netw, false);
                QueryNodeThread.CheckClockAndSchedule(nc, ionetw.NCModule, 5, 0); // check clock nc
            }
            // Runs whether or not the NC answered, using the current time.
            PWIO.UpdateModule(nc, DateTime.Now);

            return nc;
        }

        /// <summary>
        /// Returns the existing interface for the port if one is open; otherwise opens a new one in
        /// Async mode. Both happen under the NetworkList lock.
        /// </summary>
        public static PWNetworkInterface AddPWNetworkInterface(string portname)
        {
            PWNetworkInterface ionetw;
            string fullportname = PWSerialSSHInterface.GetPortName(portname);

            lock (PWNetworks.Instance.NetworkList)
            {
                // Iterates a copy because interfaces with no port name are removed from
                // NetworkList inside the loop; closing errors on them are ignored.
                foreach (PWNetworkInterface iface in new List<PWNetworkInterface>(PWNetworks.Instance.NetworkList))
                {
                    if (iface.PortName == null)
                    {
                        try
                        {
                            iface.CloseSerialPort();
                        }
                        catch (Exception)
                        {
                        }
                        PWIO.OpenNetworkInterfaces.Remove(iface);
                        PWNetworks.Instance.RemovePWNetworkInterface(iface);
                    }
                    else if (iface.PortName == fullportname) return iface;
                }
                // Check available valnelix network devices, and open serial port to device
                ionetw = PWNetworks.Instance.OpenPWNetworkInterface(portname, PWSendingMode.Async);
            }
            return ionetw;
        }

        /* Application Level Event Handling */
        internal static void onEvent(object Sender, ulong CommandHandle, PWCommandResultEventArgs e)
        {
            // For a finished locate result, tries to open every reported port; each success
            // overwrites cmd.IONetwork, so it ends holding the last port that opened, and failures
            // are ignored.
            ApiCommand cmd = (ApiCommand)e.Tag;
            if (e.CommandState == PWCommandState.Finished &&
                e.CommandResult is PWLocateMCResult)
            {
                IList<PWPort> list = ((PWLocateMCResult)e.CommandResult).Ports;
                foreach (PWPort port in list)
                {
                    // Open serial port and join network
                    try
                    {
                        cmd.IONetwork = PWNetworks.Instance.AddPWNetworkInterface(port, PWSendingMode.Async);
                    }
                    catch (Exception )
                    {
                    }
                }
            }
            // The command is signalled for every state, not only after a finished locate result.
            if (cmd != null)
            {
                cmd.Set();
            }
        }

        /// <summary>
        /// Returns the network on the port, or null when the port cannot be opened, its MC stopped
        /// answering, it is a new network while allownew is false or only one network is allowed,
        /// or any exception occurs.
        /// </summary>
        public static PWNetwork ScanPort(string portname, bool allownew)
        {
            try
            {
                // A name such as "COM3:12" is replaced by the first configured name containing
                // both "COM3:" and "|12"; names without a colon are kept as given.
                if (PWSettings.ComPortNames.Count > 0)
                {
                    string[] pout = portname.Split(':');
                    if (pout.Length > 1)
                    {
                        string pname = pout[0] + ":";
                        string pserial = "|" + pout[1];
                        foreach (string mport in PWSettings.ComPortNames)
                        {
                            if (mport.Contains(pname) && mport.Contains(pserial))
                            {
                                portname = mport;
                                break;
                            }
                        }
                    }
                }

                // Check available valnelix network devices, and open serial port to device
                PWNetworkInterface ionetw = null;
                try
                {
                    ionetw = AddPWNetworkInterface(portname);
                }
                catch (Exception )
                {
                    PWCore.dbgWrite("Could not add port '{0}'.", portname);
                }
                if (ionetw == null)
                {
                    return null;
                }

                // Get network
                PWNetwork network = PWIO.GetNetwork(ionetw);
                network.FullPortName = portname;
                network.Type = "pwzigbee";

                // An interface already in OpenNetworkInterfaces comes from an earlier scan; its
                // network is only health-checked here, not registered again.
                bool openport = PWIO.OpenNetworkInterfaces.Contains(ionetw);
                if (openport)
                {
                    int ecount = 0;
                    int ocount = 0;
                    if (network.IsUpdatingFirmware)
                    {
                        PWCore.dbgWrite("Found used MC on: {0}, is updating. Skipped...", portname);
                        return network;
                    }
                    PWCore.dbgWrite("Found used MC on: {0}", portname);
                    foreach (PWModule mod in network.Modules)
                    {
                        // Counts only modules expected to be reachable, skipping those outside the
                        // network, with negative type, with an appliance outside the network, or
                        // marked IsSED.
                        if (mod.NotInNetWork || mod.Type < 0 || (mod.Appliance != null && mod.Appliance.NotInNetwork) || mod.IsSED)
                        {
                        }
                        else
                        {
                            ++ecount;
                            if (mod.Online)
                            {
                                ++ocount;
                            }
                        }
                    }
                    network.OnlineCount = ocount;
                    network.OnlineExpected = ecount;
                    // Example: 7 online of 8 expected gives 87.5, which Math.Round's
                    // round-half-to-even turns into 88.
                    network.Quality = (int)Math.Round(ocount / (double)ecount * 100);

                    // An MC seen in the last 60 seconds, or one whose network has an OTA thread
                    // running, is kept without querying it.
                    if (network.MC.LastSeenSeconds < 60 || OTAThread.IsThreadRunning(network))
                    {
                        return network;
                    }

                    // Otherwise the MC is queried directly and kept if it delivered info within
                    // the last 120 seconds.
                    QueryNodeThread.QueryNodeDirect(network.MC, 3, 2);
                    if (network.MC.LastInfoSeconds < 120)
                    {
                        return network;
                    }
                    PWCore.dbgWrite("Connection lost? Forcing close on: {0}", portname);
                    // Closes the network and pauses five seconds before returning null, so this
                    // port yields no network in the current scan.
                    PWIO.CloseNetwork(network);
                    Thread.Sleep(5000);
                    return null;
                }
                else
                {
                    // Without the multiple-networks feature, a new port is ignored once any
                    // interface is open.
                    if (!PWApplication.F_MultipleNetworks && PWIO.OpenNetworkInterfaces.Count > 0)
                    {
                        return null;
                    }
                    PWCore.dbgWrite("Found MC on: {0}", portname);
                }

                lock (PWIO.OpenNetworkInterfaces)
                {
                    // Registered before the event hooks and checks below, so an unknown network
                    // refused when allownew is false stays in the open list.
                    PWIO.OpenNetworkInterfaces.Add(ionetw);
                }

                ionetw.AutoAllowKnownModulesToJoin = false;

                // Removing the handler before adding it keeps RequestJoinPermission from being
                // hooked twice on the same interface.
                ionetw.RequestJoinPermission -= PWIO.ionetw_OnRequestJoinPermission;
                ionetw.RequestJoinPermission += new System.EventHandler<PWRequestJoinPermissionEventArgs>(PWIO.ionetw_OnRequestJoinPermission);
                ionetw.ModuleJoinedNetwork += new System.EventHandler<PWModuleJoinedNetworkEventArgs>(PWIO.ionetw_ModuleJoinedNetwork);

                network.ErrorCount = 0;

                // Is this an unknown PC or not
                bool unknown = network.Id == 0;

                if (unknown)
                {
                    PWCore.dbgWrite("Unknown network '{0}' on {1}", PWHexEncoding.UInt64ToHexString(ionetw.MacId), portname);

                    // Rejected unknown networks keep the name and counters they had, since the
                    // reset below is not reached.
                    if (!allownew)
                    {
                        return null;
                    }
                    // Named as the scripts name a network made for an MC: the last digits of its MAC.
                    network.Name = PWHexEncoding.UInt64ToHexString(ionetw.MacId).Substring(10);
                }
                // Health figures start at zero for a newly registered network; only a later scan
                // through the open-port branch fills them in.
                network.OnlineCount = 0;
                network.OnlineExpected = 0;
                network.Quality = 0;

                // check if current module is the MC
                PWModule mod2 = network.MC;

                // A stored MC whose MAC differs from the device on this port is marked deleted,
                // with FirstSeenLogAddress -1, saved and removed before the port's own module is
                // fetched.
                if (mod2.Id > 0 && mod2.MACId != ionetw.MacId)
                {
                    mod2.Status = PWModuleState.Deleted;
                    mod2.FirstSeenLogAddress = -1;
                    mod2.Store();
                    network.RemoveModule(mod2);
                }

                // get the mc module (the record is created if MAC ID not exists)
                mod2 = PWIO.GetModule(ionetw.MacId);
                network.MC = mod2;
                // Active mirrors the port state; a closed port leaves the network inactive and
                // returns null.
                network.Active = ionetw.IsPortOpen;

                if (!ionetw.IsPortOpen)
                {
                    PWCore.dbgWrite("Port '{0}' of '{1}'", ionetw.PortName, network.Name);
                    return null;
                }

                network.PortName = ionetw.PortName;

                // Set right sendingmode for this version
                PWCore.SwitchProtocol(network, -mod2.ProtocolMajorVersionNumber);

                // Query MC info (And update begin HB)
                QueryNodeThread.QueryNodeDirect(mod2, 3, 3);
                // Stored after the query so any data the query refreshed is saved.
                mod2.Store();

                PWIO.UpdateModule(mod2, DateTime.Now);

                if (unknown)
                {
                    PWCore.dbgWrite("Unknown network '{0}'", network.Name);
                }
                else
                {
                    PWCore.dbgWrite("Known network '{0}' (MC[hash={1}] status={2})", network.Name, mod2.GetHashCode(), (mod2.Online ? "Online" : "Offline"));
                }

                // Read after QueryNodeDirect, so the sending mode follows the version the MC
                // reported in that query.
                if (network.MC.ProtocolMajorVersionNumber > 1)    // Set asynchrone mode for version 2
                {
                    ionetw.SetSendingMode(PWSendingMode.Async);
                }
                return network;
            }
            catch (Exception )
            {
                return null;
            }
        }

        /// <summary>
        /// Expects exactly one argument, the port list; any other shape ends the thread without
        /// scanning or touching DoBusy.
        /// </summary>
        protected override void _ParameterizedThread(object data)
        {
            if (!(data is object[]) || ((object[])data).Length != 1) return;
            List<string> portlist = (List<string>)((object[])data)[0];
            if (portlist.Count == 0)
            {
                portlist = VcpInfo.GetWorkingPortNames();
            }
            try
            {
                PWNetwork network;
                PWNetworkInterface ionetw;

	            // Adds the ports of already-open interfaces, so networks found earlier are
	            // health-checked on every scan.
	            lock (PWIO.OpenNetworkInterfaces)
                {
                    foreach (PWNetworkInterface iface in PWIO.OpenNetworkInterfaces)
                    {
                        if (!portlist.Contains(iface.PortName))
                        {
                            portlist.Add(iface.PortName);
                        }
                    }
                }
                PWCore.dbgWrite("Starting Scan Ports Thread");
                // Raised for the whole scan and lowered in finally, so it balances even when the
                // scan fails.
                PWCore.DoBusy++;
                foreach (string portname in portlist)
                {
                    try
                    {
                        // P1 ports are never scanned here.
                        if (PWSettings.P1PortNames.Contains(portname))
                        {
                            continue;
                        }
                        network = ScanPort(portname, true);
                        if (network == null)
                        {
                            continue;
                        }
                        // A network found in an earlier scan only gets its NC lookup repeated and
                        // is not added again.
                        if (FoundMCs.Contains(network))
                        {
                            if (!SkipNC)
                            {
                                FindNC(network);
                            }
                            continue;
                        }

                        ionetw = PWIO.GetInterface(network);
                        if (ionetw == null) continue;

                        // New networks get an NC lookup only while their stack is up and SkipNC is
                        // off, but are added to FoundMCs either way.
                        if (ionetw.StackIsUp && !SkipNC)
                        {
                            FindNC(network);
                        }

                        lock (FoundMCs)
                        {
                            FoundMCs.Add(network);
                        }
                        // In single-network mode the scan ends after the first new network.
                        if (!PWApplication.F_MultipleNetworks) break;
                    }
                    catch (Exception err)
                    {
                        // Errors during a stop request end the port loop; other errors are logged
                        // and the next port is tried.
                        if (!_stopThread)
                        {
                            PWCore.dbgWrite(string.Format("ScanPortsThread: {0}", err.Message));
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                if (FoundMCs.Count > 0)
                {
                    PWCore.dbgWrite("Active: {0} Networks", PWIO.OpenNetworkInterfaces.Count);
                }
            }
            catch (Exception err)
            {
                if (!_stopThread)
                {
                    PWCore.dbgWrite(string.Format("ScanPortsThread: {0}", err.Message));
                }
            }
            finally
            {
                // Cleared so a later StartThread can start a new scan.
                _instance = null;
                PWCore.DoBusy--;
                PWCore.dbgWrite("Ending Scan Ports Thread");
            }
        }
    }
}
