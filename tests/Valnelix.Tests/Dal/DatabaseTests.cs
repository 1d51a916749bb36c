using System;
using System.Collections;
using System.Collections.Generic;
using Valnelix.Dal;
using Valnelix.Util;
using Xunit;

namespace Valnelix.Tests.Dal
{
    [Collection("Database")]
    public class DatabaseTests
    {
        /// <summary>
        /// Yesterday at 10:00 sits on a whole hour, so the quarter-hour slots are plain offsets
        /// from it and all fall in Hour.Date.
        /// </summary>
        private static readonly DateTime Hour = DateTime.Today.AddDays(-1).AddHours(10);

        private static PWModule NewModule(string mac, int type)
        {
            PWModule mod = PWModule.Get(0);
            mod.MACAddress = mac;
            mod.Type = type;
            mod.Store();
            return mod;
        }

        private static PWAppliance NewAppliance(PWModule mod, string name)
        {
            PWAppliance appl = PWAppliance.Get(0);
            appl.Name = name;
            appl.Store();
            mod.AddAppliance(appl);
            return appl;
        }

        [Fact]
        public void ModuleWithItsGatewayIsStoredAndReadBack()
        {
            using (TestDatabase db = TestDatabase.FromTemplate())
            {
                PWModule mod = NewModule("000D6F0000A1B2C3", PWModule.TYPE_NC);
                mod.SetParameter(PWModule.METERING_VALUE, 12.5);
                mod.Store();
                PWGateway gw = PWGateway.GetBySerial("modbus", "SER-1");
                // An unknown serial gives a new gateway with Id 0.
                Assert.Equal(0, gw.Id);
                gw.Name = "Meter gateway";
                gw.Host = "127.0.0.1";
                gw.Port = 502;
                gw.Store();
                gw.AddModule(mod);
                Assert.Same(gw, mod.Gateway);
                int id = mod.Id;

                db.Reopen();
                PWModule back = PWModule.Get(id);
                // Reopening drops the objects read before, so the module is read anew.
                Assert.NotSame(mod, back);
                Assert.Equal("000D6F0000A1B2C3", back.MACAddress);
                Assert.Equal(PWModule.TYPE_NC, back.Type);
                // Parameters come back as text, so 12.5 must read back as "12.5".
                Assert.Equal("12.5", back.GetParameter(PWModule.METERING_VALUE, ""));
                Assert.Contains(back, PWModule.List);
                Assert.NotNull(back.Gateway);
                Assert.Equal("Meter gateway", back.Gateway.Name);
                Assert.Equal("SER-1", back.Gateway.Serial);
                Assert.Equal(502, back.Gateway.Port);
                // never seen since it was stored
                Assert.False(back.Gateway.Online);
                // After the reopen, a second lookup gives the same gateway instance that the
                // module holds.
                Assert.Same(back.Gateway, PWGateway.GetBySerial("modbus", "SER-1"));
            }
        }

        [Fact]
        public void MinuteLogIsReadBackSummedPerInterval()
        {
            using (TestDatabase db = TestDatabase.FromTemplate())
            {
                Assert.True(PWMinuteLog.AlterTable(15));
                // The minute log accepts an interval of 15 but not 7.
                Assert.False(PWMinuteLog.AlterTable(7));
                PWModule m1 = NewModule("000D6F0000A1B2C4", PWModule.TYPE_NC);
                PWModule m2 = NewModule("000D6F0000A1B2C5", PWModule.TYPE_NC);
                PWAppliance a1 = NewAppliance(m1, "Fridge");
                PWAppliance a2 = NewAppliance(m2, "Freezer");
                Assert.Equal(a1.Id, m1.ApplianceId);

                // A time 7 minutes into the hour still lands in the row of Hour, as the single row
                // below shows.
                PWMinuteLog l1 = PWMinuteLog.Get(m1.Id, Hour.AddMinutes(7), 15);
                Assert.True(l1.Set(0, 0.5));
                Assert.True(l1.Set(15, 0.25));
                // Offset 20 is refused, so its 9.0 never reaches the sums below.
                Assert.False(l1.Set(20, 9.0));
                l1.Store();
                PWMinuteLog l2 = PWMinuteLog.Get(m2.Id, Hour, 15);
                l2.Set(0, 0.3);
                l2.Store();
                // a later change of the same hour is an update of its row
                l2.Set(15, 0.1);
                l2.Store();

                List<Hashtable> rows = PWMinuteLog.GetData(new List<PWAppliance> { a1, a2 }, Hour.Date, Hour.Date, 0, 15);
                // Both modules share one hour row, and every slot holds the sum over the
                // appliances. m0 is 0.5 + 0.3 = 0.8, and m15 is 0.25 + 0.1 = 0.35.
                Hashtable row = Assert.Single(rows);
                Assert.Equal(Hour, (DateTime)row["ld"]);
                Assert.Equal(0.8, (double)row["m0"], 6);
                Assert.Equal(0.35, (double)row["m15"], 6);
                Assert.Equal(0.0, (double)row["m30"], 6);

                PWFormattedLogDataList f = PWMinuteLog.FormatDataPerInterval(rows, PWEnum.LogViewType.Statistics, PWEnum.LogDataType.ELECTRICITY, 15);
                // The total usage is 0.8 + 0.35 = 1.15.
                Assert.Equal(1.15, f.totalusage, 6);
                // The last slot starts 15 minutes before the next midnight.
                Assert.Equal(Hour.Date.AddDays(1), f.list[f.list.Count - 1].date.AddMinutes(15));
                // one slot per quarter of the day, each once
                Assert.Equal(96, f.list.Count);
                Assert.Equal(Hour.Date, f.list[0].date);
            }
        }

        private static void StoreReadings(PWModule mod)
        {
            // Readings at +0 and +5 share the first 15-minute slot, and +20 falls in the second.
            PWSenseLog.Get(mod, Hour, 20.0, 50.0).Store(mod);
            PWSenseLog.Get(mod, Hour.AddMinutes(5), 21.0, 52.0).Store(mod);
            PWSenseLog.Get(mod, Hour.AddMinutes(20), 22.0, 54.0).Store(mod);
            // newer than anything stored: read from the temporary table
            PWSenseLog.Get(mod, Hour.AddMinutes(50), 23.0, 56.0).StoreTemp(mod);
        }

        private static void AssertAverages(List<Hashtable> rows)
        {
            Assert.Equal(3, rows.Count);
            Assert.Equal(Hour, PWDBObjectDate(rows[0]["ld"]));
            // The first slot averages 20 and 21 to 20.5, and 50 and 52 to 51.
            Assert.Equal(20.5, (double)rows[0]["tem"]);
            Assert.Equal(51.0, (double)rows[0]["hum"]);
            Assert.Equal(Hour.AddMinutes(15), PWDBObjectDate(rows[1]["ld"]));
            Assert.Equal(22.0, (double)rows[1]["tem"]);
            Assert.Equal(Hour.AddMinutes(45), PWDBObjectDate(rows[2]["ld"]));
            Assert.Equal(56.0, (double)rows[2]["hum"]);
        }

        private static DateTime PWDBObjectDate(object o)
        {
            return Assert.IsType<DateTime>(o);
        }

        [Fact]
        public void SenseLogIsStoredAndReadBackAveragedPerInterval()
        {
            using (TestDatabase db = TestDatabase.FromTemplate())
            {
                Assert.True(PWDBObject.IsSqlite);
                PWModule mod = NewModule("000D6F0000A1B2C6", PWModule.TYPE_SENSE);
                StoreReadings(mod);

                db.Reopen();
                mod = PWModule.Get(mod.Id);
                AssertAverages(PWSenseLog.GetData(new List<PWModule> { mod }, Hour.Date, Hour.Date.AddDays(1), 15));
                // The log period is only the first and last stored reading, +0 and +20; the
                // reading at +50 is not counted.
                DateTime[] period = PWSenseLog.GetLogPeriod();
                Assert.Equal(Hour, period[0]);
                Assert.Equal(Hour.AddMinutes(20), period[1]);

                PWFormattedEnvironmentDataList f = PWSenseLog.FormatData(PWSenseLog.GetData(new List<PWModule> { mod }, Hour.Date, Hour.Date, 60),
                    Hour.Date, Hour.Date, PWEnum.LogPeriodType.Hour, PWEnum.LogViewType.Statistics, PWEnum.LogDataType.Climate);
                // The readings 20, 21 and 22 average to 21.0 in the one filled hour, so the
                // maximum is 21.0 as well.
                Assert.Equal(21.0, f.maxtemperature);
                // the empty hours of the day don't count in the average
                Assert.Equal(21.0, f.averagetemperature, 6);
            }
        }

        [Fact]
        public void AccessStandInOpensAndAnswersTheSameQuery()
        {
            using (TestDatabase db = TestDatabase.FromAccessStandIn())
            {
                // the Access dialect: #date# literals, DATEADD and DATEDIFF
                Assert.False(PWDBObject.IsSqlite);
                PWModule mod = NewModule("000D6F0000A1B2C7", PWModule.TYPE_SENSE);
                StoreReadings(mod);
                // The rows expected here are the same as on SQLite, so both dialects must form and
                // average the slots alike.
                AssertAverages(PWSenseLog.GetData(new List<PWModule> { mod }, Hour.Date, Hour.Date.AddDays(1), 15));
            }
        }
    }
}
