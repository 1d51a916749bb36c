using System;
using System.Threading;
using Valnelix.Core;
using Valnelix.Core.Gateways;
using Valnelix.Dal;
using Valnelix.ExternalDevices.Helpers;
using Valnelix.Settings;
using Xunit;

namespace Valnelix.Tests.Meters
{
    /// <summary>
    /// The polling thread that PWCore starts for each Ethernet module: it reads the Modbus meters
    /// of the module from the meter stand-in.
    /// </summary>
    [Collection("Database")]
    public class ModbusGatewayThreadTests : IDisposable
    {
        private readonly ExternalDevices.ModbusMeterStandIn _standIn = new ExternalDevices.ModbusMeterStandIn(1, 2);
        private readonly MeterFolder _f = new MeterFolder();
        /// <summary>
        /// The setting is static and shared by the whole collection, so its value is kept here and
        /// restored in Dispose.
        /// </summary>
        private readonly bool _doNotSendData = PWSettings.DoNotSendData;

        public ModbusGatewayThreadTests()
        {
            PWSettings.DoNotSendData = true;
        }

        public void Dispose()
        {
            PWCore.StopThreads();
            PWSettings.DoNotSendData = _doNotSendData;
            _f.Dispose();
            _standIn.Dispose();
        }

        /// <summary>
        /// Fails through the assert once 30 s have passed without the condition.
        /// </summary>
        private static void WaitFor(Func<bool> done)
        {
            DateTime until = DateTime.Now.AddSeconds(30);
            while (!done())
            {
                Assert.True(DateTime.Now < until, "timed out");
                Thread.Sleep(100);
            }
        }

        /// <summary>An Ethernet module with the stand-in's two meters, the first on a Kitchen.</summary>
        private ModbusGateway Gateway(PWCustomMeter[] meters, out PWAppliance kitchen)
        {
            EthernetDevice eth = new EthernetDevice("StandIn@127.0.0.1") { Host = "127.0.0.1", Port = _standIn.Port };
            ModbusGateway gw = PWCore.AddGateway("test", eth);
            // Bus addresses 1 and 2 index the meters array directly, so slot 0 stays unused.
            for (byte unit = 1; unit <= 2; unit++)
            {
                ModBusDevice device = new ModBusDevice("Meter_0" + unit) { ModBusAddress = unit, Model = MeterFolder.StandInTypeName, ModelGuid = MeterFolder.StandInTypeGuid };
                meters[unit] = PWCore.AddMeter("test", device);
                gw.Gateway.AddModule(meters[unit].Module);
            }
            gw.Gateway.Store();
            kitchen = PWAppliance.Get(0);
            kitchen.Name = "Kitchen";
            kitchen.Store();
            meters[1].Module.AddAppliance(kitchen);
            return gw;
        }

        [Fact]
        public void ThePollingThreadReadsTheMetersOfAnEthernetModule()
        {
            // Three slots so that meters can be indexed by bus address 1 and 2.
            PWCustomMeter[] meters = new PWCustomMeter[3];
            PWAppliance kitchen;
            ModbusGateway gw = Gateway(meters, out kitchen);
            PWCore.StartThreads();
            WaitFor(() => meters[1].TotalUsage > 0 && meters[2].TotalUsage > 0 && meters[2].TotalProduction > 0);
            for (int unit = 1; unit <= 2; unit++)
            {
                // The stand-in's meters start at 1000 to 10000 kWh with a load of some kW.
                Assert.InRange(meters[unit].TotalUsage, 1000, 20000);
                Assert.InRange(meters[unit].CurrentUsage, 0, 10);
                Assert.True(meters[unit].Module.LastSeenSeconds < 60);
            }
            // Different totals show that each unit was read on its own.
            Assert.NotEqual(meters[1].TotalUsage, meters[2].TotalUsage);
            Assert.True(gw.Gateway.LastSeenSeconds < 60);
            // The hour's usage goes into the log of the meter's appliance.
            WaitFor(() => PWApplianceLog.GetData(new[] { kitchen }, DateTime.Today, DateTime.Today, kitchen.TariffType).Count == 1);
        }

        [Fact]
        public void ARestartWithinTheHourGoesOnFromWhatTheHourHad()
        {
            PWCustomMeter[] meters = new PWCustomMeter[3];
            PWAppliance kitchen;
            Gateway(meters, out kitchen);
            DateTime now = DateTime.Now;
            // what the run before the restart logged for this hour
            PWApplianceLog.SetHourUsage(kitchen, now, 0.07, false);
            PWCore.StartThreads();
            WaitFor(() => meters[1].TotalUsage > 0);
            PWCore.StopThreads();
            // The first reading after the restart only sets a start; the hour keeps the 0.07 it
            // had.
            Assert.Equal(0.07, PWApplianceLog.Get(now, kitchen.Id, kitchen.TariffType).GetHour(now.Hour), 6);
            // the next readings: 0.02 kWh more, then 0.2 kWh produced; one value for the hour
            double reading = meters[1].TotalUsage - meters[1].TotalProduction;
            PWCustomMeter.CheckMeterUsage(meters[1].Module, now, reading + 0.02, PWEnum.LogDataType.ElectricityUsage, true);
            Assert.Equal(0.09, PWApplianceLog.Get(now, kitchen.Id, kitchen.TariffType).GetHour(now.Hour), 6);
            PWCustomMeter.CheckMeterUsage(meters[1].Module, now, reading - 0.18, PWEnum.LogDataType.ElectricityUsage, true);
            Assert.Equal(0, PWApplianceLog.Get(now, kitchen.Id, kitchen.TariffType).GetHour(now.Hour));
            Assert.Equal(0.11, PWApplianceLog.Get(now, kitchen.Id, kitchen.TariffType | (int)PWEnum.LogDataType.Produced).GetHour(now.Hour), 6);
        }

        [Fact]
        public void AnHourThatGoesBelowItsStartAndBackHoldsItsNetGrowthAlone()
        {
            PWCustomMeter[] meters = new PWCustomMeter[3];
            PWAppliance kitchen;
            Gateway(meters, out kitchen);
            DateTime hour = DateTime.Today.AddHours(7);
            // below the hour's start, back to it, a restart, above it
            PWCustomMeter.CheckMeterUsage(meters[1].Module, hour.AddMinutes(5), 100.00, PWEnum.LogDataType.ElectricityUsage, true);
            PWCustomMeter.CheckMeterUsage(meters[1].Module, hour.AddMinutes(15), 99.75, PWEnum.LogDataType.ElectricityUsage, true);
            PWCustomMeter.CheckMeterUsage(meters[1].Module, hour.AddMinutes(25), 100.00, PWEnum.LogDataType.ElectricityUsage, true);
            // Clearing the in-memory meter states acts as a restart: only the log still holds the
            // hour.
            lock (PWCustomMeter._meters) PWCustomMeter._meters.Clear();
            PWCustomMeter.CheckMeterUsage(meters[1].Module, hour.AddMinutes(35), 100.00, PWEnum.LogDataType.ElectricityUsage, true);
            PWCustomMeter.CheckMeterUsage(meters[1].Module, hour.AddMinutes(45), 100.50, PWEnum.LogDataType.ElectricityUsage, true);
            Assert.Equal(0.5, PWApplianceLog.Get(hour, kitchen.Id, kitchen.TariffType).GetHour(7), 6);
            // The dip below the start is not counted as production.
            Assert.Equal(0, PWApplianceLog.Get(hour, kitchen.Id, kitchen.TariffType | (int)PWEnum.LogDataType.Produced).GetHour(7));
        }
    }
}
