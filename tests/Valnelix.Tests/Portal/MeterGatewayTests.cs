using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Xml;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.IO.Remote;
using Valnelix.Net;
using Valnelix.Settings;
using Valnelix.Tests.Core;
using Valnelix.Util.PWEnum;
using Xunit;

namespace Valnelix.Tests.Portal
{
    /// <summary>
    /// The meter threads that PWCore starts for the Smile P1 gateways and the pulse loggers of the
    /// settings, reading the stand-ins of those devices.
    /// </summary>
    [Collection("Database")]
    public class MeterGatewayTests : IDisposable
    {
        /// <summary>
        /// Tests in the "Database" collection never run in parallel. That allows these process-wide
        /// statics to be changed here and put back in Dispose.
        /// </summary>
        private readonly CoreFolder _f = new CoreFolder();
        private readonly bool _doNotSendData = PWSettings.DoNotSendData;
        private readonly string _multicastAddress = PWFPAnnounce.MulticastAddress;
        private readonly int _multicastPort = PWFPAnnounce.MulticastPort;

        public MeterGatewayTests()
        {
            _f.OpenNewDatabase("EnergyManagerData.db3");
            // No portal here: the upload thread stays off.
            PWSettings.DoNotSendData = true;
        }

        public void Dispose()
        {
            // Threads are stopped first, so none touches the settings or the database while they
            // are reset and deleted.
            PWCore.StopModBusThreads();
            PWCore.StopThreads();
            PWSettings.SmileNames.Clear();
            PWSettings.PwfpPortNames.Clear();
            PWSettings.DoNotSendData = _doNotSendData;
            PWFPAnnounce.MulticastAddress = _multicastAddress;
            PWFPAnnounce.MulticastPort = _multicastPort;
            _f.Dispose();
        }

        private static XmlDocument Get(string url)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Http.GetRequest(url, true));
            return doc;
        }

        private static void WaitFor(Func<bool> done)
        {
            // Polls every 250 ms and fails the test after 60 seconds.
            DateTime until = DateTime.Now.AddSeconds(60);
            while (!done())
            {
                Assert.True(DateTime.Now < until, "timed out");
                Thread.Sleep(250);
            }
        }

        private static double Total(XmlDocument modules, string type)
        {
            double total = 0;
            // Measurements are in Wh and are turned into kWh. Parsing is invariant because XML
            // numbers use ".".
            foreach (XmlNode m in modules.SelectNodes("/modules/module/cumulative_logs/cumulative_log[type='" + type + "']/period/measurement"))
                total += double.Parse(m.InnerText, CultureInfo.InvariantCulture) / 1000;
            return total;
        }

        [Fact]
        public void SmileThreadReadsTheMeterOfTheGateway()
        {
            // "0" gives the party a free port.
            using (ServersStandIn smile = new ServersStandIn("smile", "0", "SMILE0042"))
            {
                PWGateway gw = PWGateway.GetBySerial("smilep1", "SMILE0042");
                gw.Name = "P1 gateway";
                gw.Host = "127.0.0.1:" + smile.Port("smile");
                gw.Store();
                string rest = smile.Url("smile") + "/core/smartmeter/modules";
                // Read before the threads start, so these totals are a lower bound for what the
                // meter gets.
                XmlDocument before = Get(rest);
                string electricity = ((XmlElement)before.SelectSingleNode("/modules/module[cumulative_logs/cumulative_log/type='electricity_consumed']")).GetAttribute("id");
                string gas = ((XmlElement)before.SelectSingleNode("/modules/module[cumulative_logs/cumulative_log/type='gas_consumed']")).GetAttribute("id");

                PWSettings.SmileNames.Add("SMILE0042");
                PWCore.StartThreads();
                PWModule emeter = null;
                // The telegram is the last value the thread gives the meter.
                WaitFor(() => (emeter = PWModule.GetByUuid(electricity)).Id > 0 && PWCustomMeter.Find(emeter) != null && PWCustomMeter.Find(emeter).LastTelegram != null);
                XmlDocument after = Get(rest);

                // The meter's serial comes from its telegram, the totals from the gateway's counters.
                Assert.StartsWith("E_", emeter.MACAddress);
                Assert.Equal(DeviceType.PWCentral, (DeviceType)emeter.Type);
                PWCustomMeter meter = PWCustomMeter.Find(emeter);
                // (kWh, to within the rounding of Wh to kWh)
                Assert.InRange(meter.TotalUsage, Total(before, "electricity_consumed") - 1e-6, Total(after, "electricity_consumed") + 1e-6);
                Assert.InRange(meter.TotalProduction, Total(before, "electricity_produced") - 1e-6, Total(after, "electricity_produced") + 1e-6);
                Assert.Contains("0-0:96.1.1(", meter.LastTelegram);
                // Storing and reading again finds the same gateway row, not a second one.
                Assert.Equal(PWGateway.GetBySerial("smilep1", "SMILE0042").Id, gw.Id);
                Assert.Equal("pwcentral", emeter.Appliance.Type);

                PWModule gmeter = PWModule.GetByUuid(gas);
                WaitFor(() => gmeter.MACAddress.StartsWith("G_"));
                Assert.Equal(DeviceType.PWCentralGas, (DeviceType)gmeter.Type);
                // The hourly counters of the last day are read into the log.
                WaitFor(() => emeter.LastRecievedLogDate >= DateTime.Now.AddHours(-1).AddMinutes(-1));
            }
        }

        [Fact]
        public void SmileThreadLogsWhatTheCountersGrewBetweenHourlyReadings()
        {
            PWModule meter = PWModule.GetByUuid(new string('A', 32));
            meter.Store();
            PWAppliance p1 = PWAppliance.Get(0);
            p1.Name = "P1";
            p1.Store();
            meter.AddAppliance(p1);
            // The thread's hourly readings (kWh, tariffs summed): net 80, 81, 80.5.
            DateTime ten = DateTime.Today.AddHours(10);
            var logs = new SortedDictionary<string, SortedDictionary<DateTime, double>>();
            logs["electricity_consumed"] = new SortedDictionary<DateTime, double> { { ten, 100 }, { ten.AddHours(1), 101.5 }, { ten.AddHours(2), 102 } };
            logs["electricity_produced"] = new SortedDictionary<DateTime, double> { { ten, 20 }, { ten.AddHours(1), 20.5 }, { ten.AddHours(2), 21.5 } };
            var data = new Dictionary<PWModule, SortedDictionary<string, SortedDictionary<DateTime, double>>> { { meter, logs } };
            // ProcessLog is private and static, so it is reached by name through reflection.
            // Renaming it breaks this test only at run time.
            typeof(PWCore).Assembly.GetType("Valnelix.Core.Threads.SmileP1Thread").GetMethod("ProcessLog", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { data });

            // An hour gets the growth to the next reading; a net hour below 0 is production.
            PWApplianceLog used = PWApplianceLog.Get(ten, p1.Id, (int)LogDataType.Electricity);
            PWApplianceLog produced = PWApplianceLog.Get(ten, p1.Id, (int)LogDataType.ElectricityProduction);
            // At 10, the net growth to 11 is 81 - 80 = 1 used. At 11, it is 80.5 - 81 = -0.5,
            // logged as 0.5 produced. The last reading has no next one, so it gives no hour.
            Assert.Equal(1.0, used.GetHour(10), 6);
            Assert.Equal(0.0, produced.GetHour(10), 6);
            Assert.Equal(0.0, used.GetHour(11), 6);
            Assert.Equal(0.5, produced.GetHour(11), 6);
        }

        [Fact]
        public void PulseLoggerThreadReadsTheLogOfTheAnnouncedLogger()
        {
            // A free UDP port is taken the same way as the TCP ports.
            UdpClient free = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            int udp = ((IPEndPoint)free.Client.LocalEndPoint).Port;
            free.Close();
            // The group follows from the port: for example 50123 % 200 + 1 = 124 gives
            // 239.255.77.124. This spreads runs over groups 1 to 200.
            string group = "239.255.77." + (udp % 200 + 1);
            using (ServersStandIn logger = new ServersStandIn("logger", "0", "00:1A:2B:3C:4D:5E", "interval=15", "history=12", "announce=" + group + ":" + udp))
            {
                // The announce listener is pointed at the group and port the logger sends to.
                PWFPAnnounce.MulticastAddress = group;
                PWFPAnnounce.MulticastPort = udp;
                // Meters of the three channels, there since before the logger's history.
                PWModule[] channels = new PWModule[4];
                for (int ch = 1; ch <= 3; ch++)
                    channels[ch] = PWCustomMeter.CheckMeter(0x3ED, "P_", "001A2B3C4D5E_" + ch, null, DateTime.Now.AddDays(-1)).Module;

                PWSettings.PwfpPortNames.Add("001A2B3C4D5E");
                PWCore.StartThreads();
                XmlDocument info = Get(logger.Url("logger") + "/NodeInfo.cgi");
                // Each channel is waited on until it has completed up to the logger's current
                // index.
                int current = int.Parse(info.SelectSingleNode("/NodeInfo/CurrentLogIndex").InnerText);
                WaitFor(() => channels[1].LastCompleteAddress >= current && channels[2].LastCompleteAddress >= current && channels[3].LastCompleteAddress >= current);

                // The logger was found through its announce, and each channel's pulses between two
                // entries are logged at the later entry's time.
                Assert.Equal("127.0.0.1", PWFPAnnounce.GetMeter("001A2B3C4D5E", "PWFP-3PRLG").IPAddress);
                XmlDocument last = Get(logger.Url("logger") + "/log.cgi?Index=" + current);
                XmlDocument previous = Get(logger.Url("logger") + "/log.cgi?Index=" + (current - 1));
                // Converted to UTC to match the time the pulse log is kept under.
                DateTime date = DateTime.Parse(last.SelectSingleNode("/ReadLogResponse/LogDate").InnerText).ToUniversalTime();
                for (int ch = 1; ch <= 3; ch++)
                {
                    string entry = "/ReadLogResponse/PulseEntry" + ch;
                    // The entries hold running counters, so a channel's pulses are the difference
                    // between two entries.
                    int pulses = int.Parse(last.SelectSingleNode(entry).InnerText) - int.Parse(previous.SelectSingleNode(entry).InnerText);
                    Assert.Equal(pulses, PWPulseLog.Get(channels[ch], date).PulseCount);
                    Assert.Equal(current, channels[ch].LastCompleteAddress);
                }
            }
        }
    }
}
