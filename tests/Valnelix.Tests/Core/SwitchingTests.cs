using System;
using System.Collections.Generic;
using System.Threading;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.Tests.IO;
using Xunit;

namespace Valnelix.Tests.Core
{
    /// <summary>
    /// PWCore opens the network on the stick of a tcp:// port name (a loopback stick in the test)
    /// and switches appliances through the IO stack.
    /// </summary>
    [Collection("Database")]
    public class SwitchingTests : IDisposable
    {
        private const string McMac = "000D6F0000000001";
        private const string NcMac = "000D6F0000000002";
        private const string Firmware = "51A93980";

        private readonly LoopbackStick _stick = new LoopbackStick();
        private readonly CoreFolder _folder = new CoreFolder();

        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets its own stick and database.
        /// Dispose runs after each test.
        /// </summary>
        public SwitchingTests()
        {
            _stick.Answer = Answer;
            _folder.OpenNewDatabase("EnergyManagerData.db3");
            // OpenAllNetworks looks for sticks on the port names in this list.
            PWSettings.ComPortNames.Add(_stick.PortName);
        }

        public void Dispose()
        {
            // Cleared first so later tests don't try the port of the stick disposed below.
            PWSettings.ComPortNames.Clear();
            _folder.Dispose();
            _stick.Dispose();
        }

        /// <summary>
        /// Each reply frame carries the request's handle after the ack. A code not listed gets no
        /// reply at all, not even the ack.
        /// </summary>
        private static IEnumerable<string> Answer(string code, string data, ushort handle)
        {
            string ack = LoopbackStick.Ack(handle, "00C1");
            switch (code)
            {
                case "000A":
                    return new[] { ack, LoopbackStick.Frame("0011", handle, McMac + "0200" + "0205" + "01" + "010D6F0000000002" + "1234") };
                case "0023":
                    string type = data.Substring(0, 16) == NcMac ? "01" : "02";
                    return new[] { ack, LoopbackStick.Frame("0024", handle, data.Substring(0, 16) + "180C0100" + "00044000" + "01" + "85" + "6000000001AB" + Firmware + type) };
                case "000D":
                    return new[] { ack, LoopbackStick.Frame("000E", handle, data.Substring(0, 16) + "4B4B0010") };
                case "0017":
                    // The request data is echoed as the reply, so the relay state in the reply is
                    // the one requested.
                    return new[] { ack, LoopbackStick.Frame("001A", handle, data) };
                case "0026":
                    // gain A 1.0, gain B, offsets 0.
                    return new[] { ack, LoopbackStick.Frame("0027", handle, data + "3F800000" + "00000000" + "00000000" + "00000000") };
                case "0012":
                    return new[] { ack, LoopbackStick.Frame("0013", handle, data + "001C" + "00E0" + "00000010" + "00000000" + "0000") };
                case "0048":
                    // Four records of an hour each: 2024-12 minute 256, 300 pulses.
                    string record = "180C0100" + "0000012C";
                    return new[] { ack, LoopbackStick.Frame("0049", handle, data + record + record + record + record) };
            }
            return new string[0];
        }

        /// <summary>
        /// Waits up to 100 × 100 ms = 10 s for a sent frame with this code and data. It returns
        /// null on timeout, so Assert.NotNull reports the failure.
        /// </summary>
        private string WaitForFrame(string start)
        {
            for (int i = 0; i < 100; i++)
            {
                // The stick adds frames from its own thread.
                lock (_stick.Frames)
                {
                    string found = _stick.Frames.Find(f => f.StartsWith(LoopbackStick.Header + start));
                    if (found != null) return found;
                }
                Thread.Sleep(100);
            }
            return null;
        }

        private PWAppliance ApplianceOnTheNC(PWNetwork netw)
        {
            // The coordinator is stored when the network is opened.
            PWModule nc = netw.NC;
            Assert.Equal(NcMac, nc.MACAddress);
            PWAppliance appl = PWAppliance.Get(0);
            appl.Name = "Lamp";
            appl.Store();
            nc.AddAppliance(appl);
            return appl;
        }

        [Fact]
        public void ModuleFollowsTheScheduleOfItsAppliance()
        {
            PWCore.OpenAllNetworks();
            PWAppliance appl = ApplianceOnTheNC(PWCore.OpenNetworks[0]);
            PWSchedule sched = PWSchedule.Get(0);
            sched.Name = "Always off";
            // 0 is off in every quarter hour of the week.
            sched.ScheduleValues = new int[7 * 96];
            sched.Store();
            PWScheduleItem.Set(appl, sched.Id, 1);

            PWCore.StartThreads();
            // The all-zero schedule must make the thread send the off request, ending "00", to the
            // module.
            Assert.NotNull(WaitForFrame("0017" + NcMac + "00"));
            PWCore.StopThreads();
        }

        [Fact]
        public void LogOfTheModuleIsRetrievedAndStored()
        {
            PWCore.OpenAllNetworks();
            PWAppliance appl = ApplianceOnTheNC(PWCore.OpenNetworks[0]);
            PWModule nc = appl.Module;
            // The info gives the protocol and the current log address (the first one), the power
            // its calibration.
            Assert.True(PWCore.QueryInfoWait(nc.Network.MC, 3, 1));
            Assert.True(PWCore.QueryInfoWait(nc, 3, 1));
            Assert.Equal(0, nc.LogAddress);
            PWCore.QueryPowerInfo(nc, 3000);
            Assert.Equal(101, nc.PowerUsage);

            PWCore.StartThreads();
            try
            {
                // The core threads ask the stick for the module's log.
                Assert.NotNull(WaitForFrame("0048" + NcMac));
                int rows = 0;
                // Polls the buffer table for up to 5 s, because the log is stored from a thread.
                for (int i = 0; i < 50 && rows == 0; i++)
                {
                    System.Threading.Thread.Sleep(100);
                    rows = Convert.ToInt32(PWDBObject.FetchRow("SELECT COUNT(*) AS [n] FROM [Module_Data_Buffer] WHERE [ModuleID]=" + nc.Id)["n"]);
                }
                Assert.True(rows > 0);
            }
            finally
            {
                PWCore.StopThreads();
            }
        }

        [Fact]
        public void ApplianceIsSwitchedThroughTheStick()
        {
            PWCore.OpenAllNetworks();
            Assert.Single(PWCore.OpenNetworks);
            PWNetwork netw = PWCore.OpenNetworks[0];
            // The new stick is stored as the coordinator of a new network.
            Assert.True(netw.Id > 0);
            Assert.Equal(McMac, netw.MACAddress);
            Assert.Equal(_stick.PortName, PWCore.GetPortName(netw));
            Assert.True(PWCore.IsStackUp(netw));

            PWAppliance appl = ApplianceOnTheNC(netw);

            // SwitchAppliance returns once the request is sent; the relay state follows only when
            // the reply comes in, so it is polled.
            Assert.True(PWCore.SwitchAppliance(appl, false));
            Assert.NotNull(WaitForFrame("0017" + NcMac + "00"));
            // The module's relay follows the reply.
            for (int i = 0; i < 50 && appl.Module.RelayClosed; i++) Thread.Sleep(100);
            Assert.False(appl.Module.RelayClosed);
            Assert.True(PWCore.SwitchAppliance(appl, true));
            Assert.NotNull(WaitForFrame("0017" + NcMac + "01"));

            // An appliance that must not be switched off is left on; one without module can't be reached.
            appl.DoNotSwitchOff = true;
            Assert.False(PWCore.SwitchAppliance(appl, false));
            PWAppliance loose = PWAppliance.Get(0);
            loose.Name = "Loose";
            loose.Store();
            Assert.False(PWCore.SwitchAppliance(loose, true));

            // Closing removes the network from OpenNetworks.
            PWCore.CloseNetwork(netw);
            Assert.Empty(PWCore.OpenNetworks);
            Assert.False(PWCore.IsNetworkOpen(netw));
        }
    }
}
