using System;
using System.Collections.Generic;
using Valnelix.Dal;
using Valnelix.IO;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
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
        public static List<PWNetworkInterface> OpenNetworkInterfaces = new List<PWNetworkInterface>();

        /// <summary>
        /// Opens the stick on a port and gives its network, made in the database when the stick is
        /// new; null when no stick answers.
        /// </summary>
        public static PWNetwork OpenNetwork(string port)
        {
            PWNetworkInterface ionetw = PWNetworks.Instance.OpenPWNetworkInterface(port, PWSendingMode.Async);
            if (ionetw == null) return null;
            lock (OpenNetworkInterfaces)
            {
                if (!OpenNetworkInterfaces.Contains(ionetw)) OpenNetworkInterfaces.Add(ionetw);
            }
            PWNetwork netw = GetNetwork(ionetw);
            if (netw.Id == 0)
            {
                // A new stick: its network, with the stick as its coordinator.
                netw.Name = PWClassObject.FindNextName(typeof(PWNetwork), "Network");
                netw.Store();
                PWModule mc = PWModule.GetByAddress(ionetw.MacId);
                if (mc.Id == 0)
                {
                    mc.MACAddress = PWHexEncoding.UInt64ToHexString(ionetw.MacId);
                    mc.Type = PWModule.TYPE_MC;
                    mc.Store();
                }
                netw.AddModule(mc);
                netw.Refresh();
            }
            netw.PortName = port;
            netw.Store();
            return netw;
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
            if (ionetw.MacId == mod.MACId) return ionetw;
            return ionetw.GetModuleByMacId(mod.MACId) ?? ionetw.AddModuleByMacId(mod.MACId);
        }

        public static PWModule GetModule(PWModuleInterface iomod)
        {
            return GetModule(iomod.MacId);
        }

        public static PWModule GetModule(ulong macId)
        {
            return PWModule.GetByAddress(macId);
        }

        public static void CloseNetwork(PWNetwork netw)
        {
            PWNetworkInterface ionetw = GetInterface(netw);
            if (ionetw == null) return;
            lock (OpenNetworkInterfaces)
            {
                OpenNetworkInterfaces.Remove(ionetw);
            }
            PWNetworks.Instance.RemovePWNetworkInterface(ionetw);
        }

        public static void dbgWrite(string msg)
        {
            PWCore.dbgWrite("{0}", msg);
        }
    }
}
