using System;
using System.Collections.Generic;
using System.Threading;
using Valnelix.Core.Gateways;
using Valnelix.Dal;
using Valnelix.Debug;
using Valnelix.ExternalDevices;
using Valnelix.ExternalDevices.Protocols.ModBus;
using Valnelix.ExternalDevices.Systems.Modbus;
using Valnelix.Util;

namespace Valnelix.Core.Threads
{
    /// <summary>
    /// One polling thread per Ethernet module (gateway of type "modbus"): reads the usage and
    /// production of each of its Modbus meters every minute and keeps them as the meter's
    /// readings (PWCustomMeter); the module is seen when its meter answers.
    /// </summary>
    internal class ModbusGatewayThread : PWThread
    {
        private const int POLLINTERVAL = 60000;

        /// <summary>
        /// Keyed by gateway Id: at most one live polling thread per gateway.
        /// </summary>
        private static Dictionary<int, ModbusGatewayThread> _instances = new Dictionary<int, ModbusGatewayThread>();

        public static void StartThread(PWGateway gw)
        {
            lock (_instances)
            {
                ModbusGatewayThread thrd;
                // An entry whose thread has died is replaced by a new thread.
                if (_instances.TryGetValue(gw.Id, out thrd) && thrd.IsAlive) return;
                _instances[gw.Id] = thrd = new ModbusGatewayThread();
                thrd.Start(gw.Id);
            }
        }

        public static void StopThreads()
        {
            List<ModbusGatewayThread> l;
            lock (_instances)
            {
                // Copied and cleared under the lock, then stopped outside it, so stopping never
                // holds the lock.
                l = new List<ModbusGatewayThread>(_instances.Values);
                _instances.Clear();
            }
            foreach (ModbusGatewayThread thrd in l) thrd.Stop();
        }

        protected override void _ParameterizedThread(object data)
        {
            _thread.Priority = ThreadPriority.Lowest;
            PWGateway gw = PWGateway.Get((int)data);
            // The loop also ends when the gateway is deleted or no longer found (Id 0).
            while (!_stopThread && gw.Id > 0 && !gw.IsDeleted)
            {
                try
                {
                    Poll(gw);
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    PWCore.dbgWrite("ModbusGatewayThread {0}: {1}", gw.Name, ex.Message);
                }
                // Waits even after a failed poll, so a gateway that keeps failing is retried once
                // a minute.
                Wait(POLLINTERVAL);
            }
        }

        /// <summary>Reads the four values of every meter of the gateway in one connection.</summary>
        private void Poll(PWGateway gw)
        {
            // Maps each request's meter back to its module. Modules whose meters compare equal
            // keep only the last one.
            Dictionary<ModbusMeter, PWModule> meters = new Dictionary<ModbusMeter, PWModule>();
            foreach (PWModule mod in gw.Modules)
            {
                Meters.ModbusMeter mm = Meters.ModbusMeter.Get(mod);
                meters[new ModbusMeter(mod.UUId, mm.BusAddress, mm.Settings as ModBusSettings)] = mod;
            }
            if (meters.Count == 0) return;
            int replies = 0;
            ModbusDevice device = new ModbusDevice(gw.UUId, gw.Host, gw.Port);
            device.ResponseParsed += delegate(object sender, ExternalDeviceResponseParsedEventArgs e)
            {
                PWModule mod;
                ModbusMeter meter = e.Response.Tag as ModbusMeter;
                // Replies without a known meter, or error replies, are not stored, but they still
                // count as replies below.
                if (meter != null && meters.TryGetValue(meter, out mod) && e.Response.DataType != DataType.Error)
                {
                    PWCustomMeter cm = PWCustomMeter.CheckMeter(mod, DateTime.Now);
                    double value = Convert.ToDouble(e.Response.Value);
                    bool export = (e.Response.DirectionType & DirectionType.Export) != 0;
                    if (e.Response.DataType == DataType.kWh)
                    {
                        if (export) cm.TotalProduction = value;
                        else cm.TotalUsage = value;
                    }
                    else if (export) cm.CurrentProduction = value;
                    else cm.CurrentUsage = value;
                    PWCore.dbgWrite("ModbusGatewayThread {0}: {1} {2} {3} {4}", gw.Name, mod.Name, e.Response.DirectionType, value, e.Response.DataType);
                    gw.LastSeenDate = mod.LastSeenDate;
                }
                // Interlocked because replies may arrive on another thread while the loop below
                // reads the count.
                Interlocked.Increment(ref replies);
            };
            device.ConnectTcp();
            try
            {
                foreach (ModbusMeter meter in meters.Keys)
                {
                    device.ReadEnergyUsage(meter);
                    device.ReadPowerUsage(meter);
                    device.ReadEnergyProduction(meter);
                    device.ReadPowerProduction(meter);
                }
                // Each meter gets four reads, so e.g. 3 meters wait for 12 replies. The wait gives
                // up after 100 × 100 ms = 10 s or on stop.
                for (int i = 0; i < 100 && replies < meters.Count * 4 && !_stopThread; i++) Thread.Sleep(100);
            }
            finally
            {
                // In finally, so the connection is closed even when a read throws.
                device.Disconnect();
            }
            foreach (PWModule mod in meters.Values)
            {
                // Find creates no meter. Meters without a positive usage total are skipped.
                // Example: usage 1200 and production 300 give a net reading of 900.
                PWCustomMeter cm = PWCustomMeter.Find(mod);
                // The net reading, as the P1 gateway's: the hour's growth goes into the appliance's log,
                // added to what it held (a restart within the hour).
                if (cm != null && cm.TotalUsage > 0) PWCustomMeter.CheckMeterUsage(mod, DateTime.Now, cm.TotalUsage - cm.TotalProduction, PWEnum.LogDataType.ElectricityUsage, true);
            }
        }
    }
}
