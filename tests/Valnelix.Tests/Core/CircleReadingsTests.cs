using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Valnelix.Core;
using Valnelix.Core.Commands;
using Valnelix.Core.Threads;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.Util;
using Valnelix.Util.PWEnum;
using Xunit;

namespace Valnelix.Tests.Core
{
    /// <summary>
    /// A Circle of the stick stand-in, stored as the add-module wizard leaves it (calibration not
    /// yet read), read through PWCore when its network is opened again; and the stand-in's Scan and Sense.
    /// </summary>
    [Collection("Database")]
    public class CircleReadingsTests : IDisposable
    {
        private readonly CoreFolder _folder = new CoreFolder();
        private readonly Process _standIn;
        private readonly string _portName;
        private readonly PWModule _circle;

        public CircleReadingsTests()
        {
            _standIn = Valnelix.Tests.Stick.StickFixture.StartStandIn(out _portName);
            _folder.OpenNewDatabase("EnergyManagerData.db3");

            PWCore.OpenAllNetworks();
            PWNetwork netw = PWCore.OpenNetworks[0];
            _circle = PWIO.GetModule(0x0012A1000000B202);
            _circle.Type = PWModule.TYPE_NR;
            _circle.Store();
            netw.AddModule(_circle);
            PWAppliance appl = PWAppliance.Get(0);
            appl.Name = "Fridge";
            appl.Store();
            _circle.AddAppliance(appl);
            Assert.True(PWCore.QueryInfoWait(netw.MC, 3, 1));
            Assert.True(PWCore.QueryInfoWait(_circle, 3, 1));
            PWCore.CloseNetwork(netw);
            PWCore.OpenAllNetworks();
        }

        public void Dispose()
        {
            PWSettings.ComPortNames.Remove(_portName);
            _folder.Dispose();
            if (!_standIn.HasExited) _standIn.Kill();
            _standIn.Dispose();
        }

        [Fact]
        public void PowerComesFromThePulsesAndTheCalibrationOfTheModule()
        {
            PWCore.QueryPowerInfo(_circle, 5000);
            // 61.5 pulses a second, gain A 1.002, gain B -3.6e-6, offsets 1.1 and 0.4: 227.2 W.
            Assert.Equal(227, _circle.PowerUsage);
            // The calibration is kept with the module.
            Assert.Equal(1.002, PWModule.GetByAddress(0x0012A1000000B202).GainA, 4);
        }

        [Fact]
        public void LogThreadStoresTheKWhUpToTheNewestAddress()
        {
            // The newest full address: the stand-in's log holds 48 hours, four to an address.
            int address = _circle.LogAddress - 1;
            Assert.Equal(11, address);
            PWCore.StartThreads();
            try
            {
                double kWh = 0;
                for (int i = 0; i < 300 && kWh == 0; i++)
                {
                    Thread.Sleep(100);
                    System.Collections.Hashtable row = PWDBObject.FetchRow("SELECT SUM([Usage]) AS [u] FROM [Module_Data_Buffer] WHERE [Valid]<>0 AND [LogAddress]=" + address + " AND [ModuleID]=" + _circle.Id);
                    if (row != null) kWh = Convert.ToDouble(row["u"]);
                }
                // About 61.5 pulses a second, more or less by the time of day, over four hours.
                Assert.InRange(kWh, 0.1, 1.5);
            }
            finally
            {
                PWCore.StopThreads();
            }
        }

        /// <summary>A sleeping module of the stand-in, stored by the inventory and asked for its info (it answers while awake, every 4 or 5 s); then its oldest log address, complete, read as the log thread reads it: its request, then its result handler.</summary>
        private PWModule MeetAndReadOldestLogAddress(ulong mac)
        {
            PWNetwork netw = PWCore.OpenNetworks[0];
            InventoryScanThread.StartThread(netw);
            for (int i = 0; i < 300 && InventoryScanThread.IsThreadRunning(netw); i++) Thread.Sleep(100);
            PWModule mod = PWModule.GetByAddress(mac);
            Assert.True(mod.Id > 0);
            Assert.True(PWCore.QueryInfoWait(mod, 8, 1));
            mod = PWModule.GetByAddress(mac);
            Assert.True(mod.LogAddress >= 2);
            LogDataCommand cmd = RetreiveModuleLogThread.RequestLogData(mod, PWIO.GetInterface(mod), 0);
            Assert.True(cmd.Wait(16000) && cmd.IsSuccess);
            return mod;
        }

        [Fact]
        public void AScanMetThroughTheStickIsStoredAsAScanAndItsMotionReachesTheScanLog()
        {
            PWModule scan = MeetAndReadOldestLogAddress(0x0012A1000000B206);
            Assert.Equal(PWModule.TYPE_SCAN, scan.Type);
            // The stand-in's Scan saw someone come and go twice there.
            List<Hashtable> periods = PWDBObject.FetchList("SELECT [Minutes] FROM [Scan_Log] WHERE [ModuleID]=" + scan.Id + " AND [SwitchOffDate] IS NOT NULL");
            Assert.Equal(2, periods.Count);
            Assert.All(periods, p => Assert.Equal(30, Convert.ToInt32(p["Minutes"])));
        }

        [Fact]
        public void ASensesHourlyClimateReachesTheSenseLog()
        {
            PWModule sense = MeetAndReadOldestLogAddress(0x0012A1000000B205);
            Assert.Equal(PWModule.TYPE_SENSE, sense.Type);
            // Four hours, each as the stand-in logged it (by the hour of its UTC clock).
            List<Hashtable> rows = PWDBObject.FetchList("SELECT [LogDate],[Temperature],[Humidity] FROM [Sense_Log] WHERE [ModuleID]=" + sense.Id);
            Assert.Equal(4, rows.Count);
            DateTime from = DateTime.MaxValue, until = DateTime.MinValue;
            double highest = 0;
            foreach (Hashtable r in rows)
            {
                DateTime d = (DateTime)r["LogDate"];
                double h = d.TimeOfDay.TotalHours;
                double temperature = 20 + 3 * Math.Sin((h - 9) * Math.PI / 12), humidity = 50 - 10 * Math.Sin((h - 9) * Math.PI / 12);
                Assert.InRange(Convert.ToDouble(r["Temperature"]), temperature - 0.01, temperature + 0.01);
                Assert.InRange(Convert.ToDouble(r["Humidity"]), humidity - 0.01, humidity + 0.01);
                if (d < from) from = d;
                if (d.AddHours(1) > until) until = d.AddHours(1);
                highest = Math.Max(highest, Math.Round(Convert.ToDouble(r["Humidity"]), 1));
            }

            // As the Reports' climate chart gets them: per hour, labelled by the hour, its humidity
            // scale set by the highest reading.
            PWFormattedEnvironmentDataList data = PWSenseLog.FormatData(PWSenseLog.GetData(new List<PWModule> { sense }, from, until, 60),
                from, until, LogPeriodType.Hour, LogViewType.ClimateChart, LogDataType.Temperature | LogDataType.Humidity);
            Assert.Equal(LogPeriodType.Hour, data.resolution);
            Assert.Equal(highest, data.maxhumidity, 1);
        }
    }
}
