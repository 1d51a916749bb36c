using System;
using System.Collections;
using System.Collections.Generic;
using Valnelix.Dal;
using Valnelix.Util;
using Xunit;

namespace Valnelix.Tests.Dal
{
    /// <summary>
    /// Tests in this collection never run in parallel, because each one replaces the static
    /// database that the Pw classes share.
    /// </summary>
    [Collection("Database")]
    public class EnergyLogTests
    {
        /// <summary>
        /// A negative kWh value marks the entry as production. The entry is flagged valid so that
        /// ProcessEntries takes it into account.
        /// </summary>
        private static PWPowerModuleLog.PowerLogEntry Entry(int index, DateTime date, double kwh)
        {
            PWPowerModuleLog.PowerLogEntry e = new PWPowerModuleLog.PowerLogEntry();
            e.index = index;
            e.logDate = date;
            e.usagekWh = kwh;
            e.isProduction = kwh < 0;
            e.valid = true;
            return e;
        }

        [Fact]
        public void PowerLogEntriesBecomeHourlyUsageWithPeakCosts()
        {
            using (TestDatabase db = TestDatabase.FromTemplate())
            {
                PWTariff tariff = PWTariff.Get(0);
                tariff.Name = "Electricity";
                tariff["TariffType"] = (int)PWEnum.LogDataType.Electricity;
                tariff["StartDate"] = new DateTime(2000, 1, 1);
                tariff["Tariff"] = 0.2;
                tariff["PeakTariff"] = 0.3;
                tariff["FirstPeakHour"] = 8;
                tariff["LastPeakHour"] = 19;
                tariff["PeakDays"] = "1234567";
                tariff.Store();

                PWModule mod = PWModule.Get(0);
                mod.MACAddress = "000D6F0000C00001";
                mod.Type = PWModule.TYPE_NC;
                mod.Store();
                PWAppliance appl = PWAppliance.Get(0);
                appl.Name = "Heater";
                appl.Store();
                mod.AddAppliance(appl);

                // The readings fall on yesterday, so the whole day lies in the past.
                DateTime day = DateTime.Today.AddDays(-1);
                List<PWModuleLog.LogEntry> entries = new List<PWModuleLog.LogEntry> {
                    Entry(40, day.AddHours(3), 0.5), Entry(41, day.AddHours(10), 1.0), Entry(42, day.AddHours(11), -0.2) };
                // This entry is ignored, so its 9.0 kWh must not show up at hour 12 (see "hu12"
                // below).
                PWPowerModuleLog.PowerLogEntry bad = Entry(43, day.AddHours(12), 9.0);
                bad.SetIgnore();
                entries.Add(bad);
                // ProcessedEntryCount is static and carries over from earlier tests, so only its
                // growth is checked.
                int count = PWModuleLog.ProcessedEntryCount;
                mod.ProcessEntries(entries, 10, true);
                // read again: the same hours, not twice the energy
                mod.ProcessEntries(entries, 10, true);
                // Two reads of the same entries raise the counter by 2 in total.
                Assert.Equal(count + 2, PWModuleLog.ProcessedEntryCount);

                List<Hashtable> days = PWApplianceLog.GetData(new List<PWAppliance> { appl }, day, day, (int)PWEnum.LogDataType.Electricity);
                Hashtable d = Assert.Single(days);
                Assert.Equal(0.5, (double)d["u"], 6);
                Assert.Equal(1.0, (double)d["up"], 6);
                Assert.Equal(0.2, (double)d["pp"], 6);
                Assert.Equal(0.0, (double)d["hu12"], 6);

                PWFormattedLogDataList f = PWApplianceLog.FormatData(days, PWEnum.LogPeriodType.Day, PWEnum.LogViewType.Statistics, PWEnum.LogDataType.Electricity);
                PWFormattedLogData item = Assert.Single(f.list);
                Assert.Equal(day, item.date);
                // Off-peak costs are 0.5 × 0.2 = 0.1, peak costs are 1.0 × 0.3 = 0.3, and the 0.2
                // produced at peak earns 0.2 × 0.3 = 0.06.
                Assert.Equal(0.5 * 0.2, f.totalcosts, 6);
                Assert.Equal(1.0 * 0.3, f.totalpeakcosts, 6);
                Assert.Equal(0.2 * 0.3, f.totalpeakrevenue, 6);
                // The same single day split by hour gives 24 rows.
                Assert.Equal(24, PWApplianceLog.FormatData(days, PWEnum.LogPeriodType.Hour, PWEnum.LogViewType.Statistics, PWEnum.LogDataType.Electricity).list.Count);

                // The total only counts from the reset date on.
                appl["TotalResetDate"] = day;
                PWApplianceLog.CalcApplianceTotal(appl);
                // 0.5 + 1.0 - 0.2 = 1.3. Production subtracts, and the ignored 9.0 is left out.
                Assert.Equal(1.3, appl.TotalUsage, 6);

                // the raw entries are kept per log address until the module's log is cleared
                Assert.Equal(4, PWDBObject.FetchIntList("SELECT [LogAddress] FROM [Module_Data_Buffer]").Count);
                mod.ClearLog();
                Assert.Empty(PWDBObject.FetchIntList("SELECT [LogAddress] FROM [Module_Data_Buffer]"));
            }
        }

        /// <summary>
        /// valueA carries the action: 1 is on and 0 is off.
        /// </summary>
        private static PWSensorModuleLog.SensorLogEntry Scan(int index, DateTime date, int action)
        {
            PWSensorModuleLog.SensorLogEntry e = new PWSensorModuleLog.SensorLogEntry();
            e.index = index;
            e.logDate = date;
            e.valueA = action;
            e.valid = true;
            return e;
        }

        [Fact]
        public void ScanEntriesBecomeOccupationPeriodsOfTheRoom()
        {
            using (TestDatabase db = TestDatabase.FromTemplate())
            {
                PWModule mod = PWModule.Get(0);
                mod.MACAddress = "000D6F0000C00002";
                mod.Type = PWModule.TYPE_SCAN;
                mod.Store();
                PWRoom room = PWRoom.Get(0);
                room.Name = "Hall";
                room.Store();
                room.AddModule(mod);

                DateTime day = DateTime.Today.AddDays(-1);
                // On at 10:00 and off at 10:30 gives the first period of 30 minutes.
                mod.ProcessEntries(new List<PWModuleLog.LogEntry> { Scan(8, day.AddHours(10), 1), Scan(9, day.AddHours(10.5), 0) }, 2, true);
                // an off entry read before its on entry closes the period later
                mod.ProcessEntries(new List<PWModuleLog.LogEntry> { Scan(13, day.AddHours(12.5), 0) }, 3, true);
                // The 20:00 on entry has no off entry after it.
                mod.ProcessEntries(new List<PWModuleLog.LogEntry> { Scan(12, day.AddHours(12), 1), Scan(16, day.AddHours(20), 1) }, 3, true);

                List<PWRoom> rooms = new List<PWRoom> { room };
                PWFormattedOnOffDataList onoff = PWScanLog.FormatOnOffData(PWScanLog.GetOnOffData(rooms, day, day), day, day,
                    PWEnum.LogPeriodType.Hour, PWEnum.LogViewType.Gantt, PWEnum.LogDataType.OnOff);
                List<PWFormattedOnOffData> periods = onoff.list["Hall"];
                Assert.Equal(3, periods.Count);
                Assert.Equal(30, periods[0].minutes);
                Assert.Equal(day.AddHours(12.5), periods[1].offdate);
                // The period left open from 20:00 is the special one.
                Assert.Equal(1, periods[2].special);

                List<System.Collections.Hashtable> slots = PWScanLog.GetMinutesData(rooms, day, day, 60);
                Assert.Equal(24, slots.Count);
                // The 60-minute slots give 24 per day. Slot 10 holds the 30 minutes from 10:00 to
                // 10:30.
                Assert.Equal(30, (int)slots[10]["min"]);
                PWFormattedMinutesDataList occupation = PWScanLog.FormatMinutesData(slots, day, day, PWEnum.LogPeriodType.Day, PWEnum.LogViewType.OccupationChart, PWEnum.LogDataType.Occupation);
                PWFormattedMinutesData d = Assert.Single(occupation.list);
                // 30 + 30 + 240 minutes (20:00 to midnight) = 300 of 1440, which is about 20.83 %.
                Assert.Equal((30 + 30 + 4 * 60) * 100.0 / 1440, d.occupation, 6);
            }
        }

        [Fact]
        public void QuarterHourMeterEntriesGoToTheMinuteLogAndTheirHour()
        {
            using (TestDatabase db = TestDatabase.FromTemplate())
            {
                PWModule mod = PWModule.Get(0);
                mod.MACAddress = "P_1234_1";
                mod.Type = PWModule.TYPE_PULSEMETER;
                // A 15-minute interval sends the entries to the 15-minute minute log as well as to
                // the hourly log.
                mod.LogInterval = 15;
                mod.Store();
                PWAppliance appl = PWAppliance.Get(0);
                appl.Name = "Boiler";
                appl.Store();
                mod.AddAppliance(appl);

                DateTime hour = DateTime.Today.AddDays(-1).AddHours(10);
                mod.ProcessEntries(new List<PWModuleLog.LogEntry> { Entry(4, hour, 0.1), Entry(5, hour.AddMinutes(15), 0.2), Entry(6, hour.AddMinutes(30), 0.3) }, 1, true);

                Hashtable slots = Assert.Single(PWMinuteLog.GetData(new List<PWAppliance> { appl }, hour.Date, hour.Date, 0, 15));
                // The day comes back as one row, and its "m15" value is the 0.2 of the entry
                // logged at 10:15.
                Assert.Equal(0.2, (double)slots["m15"], 6);
                Hashtable day = Assert.Single(PWApplianceLog.GetData(new List<PWAppliance> { appl }, hour.Date, hour.Date, (int)PWEnum.LogDataType.Electricity));
                // The hour sums its quarters: 0.1 + 0.2 + 0.3 = 0.6.
                Assert.Equal(0.6, (double)day["hu10"], 6);
            }
        }
    }
}
