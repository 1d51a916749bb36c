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
using Xunit;

namespace Valnelix.Tests.Core
{
    /// <summary>
    /// A Circle of the stick stand-in, stored as the add-module wizard leaves it (calibration not
    /// yet read), read through PWCore when its network is opened again; and the stand-in's Scan.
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

        [Fact]
        public void AScanMetThroughTheStickIsStoredAsAScanAndItsMotionReachesTheScanLog()
        {
            PWNetwork netw = PWCore.OpenNetworks[0];
            InventoryScanThread.StartThread(netw);
            for (int i = 0; i < 300 && InventoryScanThread.IsThreadRunning(netw); i++) Thread.Sleep(100);
            PWModule scan = PWModule.GetByAddress(0x0012A1000000B206);
            Assert.True(scan.Id > 0);
            // A sleeping module answers while awake (every 5 s).
            Assert.True(PWCore.QueryInfoWait(scan, 8, 1));
            Assert.Equal(PWModule.TYPE_SCAN, PWModule.GetByAddress(0x0012A1000000B206).Type);

            // Its oldest log address, complete, read as the log thread reads it: its request, then
            // its result handler. The stand-in's Scan saw someone come and go twice there.
            Assert.True(scan.LogAddress >= 2);
            LogDataCommand cmd = RetreiveModuleLogThread.RequestLogData(scan, PWIO.GetInterface(scan), 0);
            Assert.True(cmd.Wait(16000) && cmd.IsSuccess);
            List<Hashtable> periods = PWDBObject.FetchList("SELECT [Minutes] FROM [Scan_Log] WHERE [ModuleID]=" + scan.Id + " AND [SwitchOffDate] IS NOT NULL");
            Assert.Equal(2, periods.Count);
            Assert.All(periods, p => Assert.Equal(30, Convert.ToInt32(p["Minutes"])));
        }
    }
}
