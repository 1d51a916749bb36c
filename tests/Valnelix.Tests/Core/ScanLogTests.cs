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
    /// The Scan of the stick stand-in, met through the stick as the update wizard's inventory
    /// meets it, stored with the type its module info gives, and its log read by the log thread.
    /// </summary>
    [Collection("Database")]
    public class ScanLogTests : IDisposable
    {
        private readonly CoreFolder _folder = new CoreFolder();
        private readonly Process _standIn;
        private readonly string _portName;

        public ScanLogTests()
        {
            _standIn = Valnelix.Tests.Stick.StickFixture.StartStandIn(out _portName);
            _folder.OpenNewDatabase("EnergyManagerData.db3");
        }

        public void Dispose()
        {
            PWSettings.ComPortNames.Remove(_portName);
            _folder.Dispose();
            if (!_standIn.HasExited) _standIn.Kill();
            _standIn.Dispose();
        }

        [Fact]
        public void AScanMetThroughTheStickIsStoredAsAScanAndItsMotionReachesTheScanLog()
        {
            PWCore.OpenAllNetworks();
            PWNetwork netw = PWCore.OpenNetworks[0];
            Assert.True(PWCore.QueryInfoWait(netw.MC, 3, 1));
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
