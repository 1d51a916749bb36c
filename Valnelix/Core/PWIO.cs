using System;
using System.Collections.Generic;
using Valnelix.Dal;
using Valnelix.IO;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Network;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using Valnelix.Settings;
using Valnelix.Util;

namespace Valnelix.Core
{
    /// <summary>
    /// Joins the database objects (PWNetwork, PWModule) to the interfaces of the IO stack
    /// (PWNetworkInterface, PWModuleInterface) by the mac of the stick and of the modules.
    /// </summary>
    public static class PWIO
    {
        /// <summary>
        /// Read and changed under a lock on the list itself.
        /// </summary>
        public static List<PWNetworkInterface> OpenNetworkInterfaces = new List<PWNetworkInterface>();

        public delegate void SEDAwakeHandler(PWModule mod, PWWakeupReason reason);

        /// <summary>A sleeping module of an open network announced that it is awake.</summary>
        public static event SEDAwakeHandler onSEDAwake;

        static PWIO()
        {
            PWNetworks.Instance.AnnounceAwake += Networks_AnnounceAwake;
        }

        private static void Networks_AnnounceAwake(object sender, PWAnnounceAwakeEventArgs e)
        {
            SEDAwakeHandler h = onSEDAwake;
            // With no subscriber, nothing is done, not even the last-seen update.
            if (h == null) return;
            PWModule mod = GetModule(e.Module.Module.MacId);
            // Modules that are not in the database are not announced.
            if (mod.Id == 0) return;
            // A module that announces itself awake is heard from.
            UpdateModule(mod, DateTime.Now);
            h(mod, e.Reason);
        }

        public static PWNetwork GetNetwork(PWNetworkInterface ionetw)
        {
            return PWNetwork.GetByAddress(PWHexEncoding.UInt64ToHexString(ionetw.MacId));
        }

        public static PWNetworkInterface GetInterface(PWNetwork netw)
        {
            if (netw == null) return null;
            lock (OpenNetworkInterfaces)
            {
                foreach (PWNetworkInterface ionetw in OpenNetworkInterfaces)
                {
                    if (ionetw.MacId == netw.MACId) return ionetw;
                }
            }
            return null;
        }

        public static PWModuleInterface GetInterface(PWModule mod)
        {
            PWNetworkInterface ionetw = GetInterface(mod.Network);
            if (ionetw == null) return null;
            // The stick's own mac gives the network interface itself as the module interface.
            if (ionetw.MacId == mod.MACId) return ionetw;
            // A module that the interface does not know yet is added to it.
            return ionetw.GetModuleByMacId(mod.MACId) ?? ionetw.AddModuleByMacId(mod.MACId);
        }

        public static PWModule GetModule(PWModuleInterface iomod)
        {
            return GetModule(iomod.MacId);
        }

        /// <summary>The module with the mac; a new one (Id 0) with that mac when it isn't known.</summary>
        public static PWModule GetModule(ulong macId)
        {
            PWModule mod = PWModule.GetByAddress(macId);
            // An unknown module gets its mac as hex here, but it is not stored.
            if (mod.Id == 0) mod.MACAddress = PWHexEncoding.UInt64ToHexString(macId);
            return mod;
        }

        public static void CloseNetwork(PWNetwork netw)
        {
            PWNetworkInterface ionetw = GetInterface(netw);
            if (ionetw == null) return;
            lock (OpenNetworkInterfaces)
            {
                // Taken off the list before disposal, so lookups no longer find the interface.
                OpenNetworkInterfaces.Remove(ionetw);
            }
            PWNetworks.Instance.RemovePWNetworkInterface(ionetw);
            ionetw.Dispose();
        }

        #region joining
        /// <summary>
        /// Keyed by network mac. A missing entry reads as false.
        /// </summary>
        private static Dictionary<ulong, bool> _allowJoin = new Dictionary<ulong, bool>();

        /// <summary>
        /// Lets new modules join the network (or no longer); modules of the database may always
        /// join again.
        /// </summary>
        public static void SendAllowModulesToJoinRequest(PWNetwork netw, bool allow)
        {
            lock (_allowJoin)
            {
                // Stored even when no interface is open, because the join handler reads it later.
                _allowJoin[netw.MACId] = allow;
            }
            PWNetworkInterface ionetw = GetInterface(netw);
            // The request goes out only when the coordinator module is a PWNCInterface.
            PWNCInterface nc = ionetw == null || ionetw.NCModule == null ? null : ionetw.NCModule.Specialized as PWNCInterface;
            if (nc != null) nc.SendAllowModulesToJoinRequest(null, null, PWRequestPriority.High, allow);
        }

        public static void ionetw_OnRequestJoinPermission(object sender, PWRequestJoinPermissionEventArgs e)
        {
            bool allow;
            lock (_allowJoin)
            {
                _allowJoin.TryGetValue(e.Network.MacId, out allow);
            }
            PWModule mod = GetModule(e.MacId);
            PWNetwork netw = GetNetwork(e.Network);
            // Stored, not deleted modules may always join. New ones need allow, and also one of
            // these: the network is not in the database, the accept thread is not running for it,
            // or that thread allows the mac.
            e.AllowNodeToJoin = allow && (netw.Id == 0 || !Threads.AcceptModulesThread.IsThreadRunning(netw) || Threads.AcceptModulesThread.IsAllowed(netw, mod.MACAddress))
                || (mod.Id > 0 && !mod.IsDeleted);
        }

        /// <summary>A module joined: it is stored as a module of the network.</summary>
        public static void ionetw_ModuleJoinedNetwork(object sender, PWModuleJoinedNetworkEventArgs e)
        {
            PWNetworkInterface ionetw = sender as PWNetworkInterface;
            // When the sender is not a network interface, the module is stored without a network.
            AddModule(ionetw == null ? null : GetNetwork(ionetw), e.Module);
        }

        /// <summary>A module of the network (one that joined, or a member that answered) is stored as a module of the network.</summary>
        public static void AddModule(PWNetwork netw, PWModuleInterface iomod)
        {
            PWModule mod = GetModule(iomod.MacId);
            // The type is set only for new modules; Unknown becomes TYPE_UNKNOWN.
            if (mod.Id == 0) mod.Type = iomod.ModuleType == PWModuleType.Unknown ? PWModule.TYPE_UNKNOWN : (int)iomod.ModuleType;
            mod.Store();
            // The module is moved only when it has no network or a different one.
            if (netw != null && netw.Id > 0 && (mod.Network == null || mod.Network.Id != netw.Id)) netw.AddModule(mod);
            UpdateModule(mod, DateTime.Now);
        }
        #endregion

        #region network requests
        /// <summary>Asks the stick whether the network's stack is up.</summary>
        public static bool CheckStackStatus(PWNetwork netw)
        {
            PWNetworkInterface ionetw = GetInterface(netw);
            if (ionetw == null) return false;
            Commands.ApiCommand cmd = new Commands.ApiCommand(Commands.ApiCommand.APICOMMAND.STACK_STATUS, netw.MC);
            try
            {
                cmd.ApiHandle = ionetw.SendStackStatusRequest(cmd, Commands.ApiCommand.ApiResultHandler, PWRequestPriority.High);
            }
            catch (Exception)
            {
                // A failed send counts as the stack not being up.
                return false;
            }
            // Waits at most 5 s. A timeout leaves IsSuccess false.
            cmd.Wait(5000);
            PWStackStatusResult status = cmd.Result as PWStackStatusResult;
            return cmd.IsSuccess && status != null && status.StackIsUp;
        }

        public static void GetPublicNetworkInfoRequest(PWNetwork netw)
        {
            PWNetworkInterface ionetw = GetInterface(netw);
            if (ionetw == null) return;
            Commands.ApiCommand cmd = new Commands.ApiCommand(Commands.ApiCommand.APICOMMAND.NETWORK_INFO, netw.MC);
            try
            {
                cmd.ApiHandle = ionetw.SendPublicNetworkInfoRequest(cmd, Commands.ApiCommand.ApiResultHandler, PWRequestPriority.High);
            }
            catch (Exception)
            {
                return;
            }
            // Returns after at most 5 s, whether or not a reply came.
            cmd.Wait(5000);
        }
        #endregion

        /// <summary>The module was heard from at date.</summary>
        public static void UpdateModule(PWModule mod, DateTime date)
        {
            // LastSeenDate only moves forward.
            if (date > mod.LastSeenDate) mod.LastSeenDate = date;
            // FirstSeenDate is set once, while it is still at or before the epoch.
            if (mod.FirstSeenDate <= Constant.VALNELIX_EPOCH) mod.FirstSeenDate = date;
            bool online = mod.Online;
        }

        public static void dbgWrite(string msg)
        {
            PWCore.dbgWrite("{0}", msg);
        }
    }
}
