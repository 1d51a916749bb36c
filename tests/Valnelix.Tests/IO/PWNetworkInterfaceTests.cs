using System;
using System.Collections.Generic;
using System.Threading;
using Valnelix.IO;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Results;
using Valnelix.IO.Results.Flash;
using Valnelix.IO.Utilities;
using Xunit;

namespace Valnelix.Tests.IO
{
    /// <summary>
    /// A network opened on a tcp:// port name, with a loopback listener in the test playing the
    /// stick: requests go out framed, replies come back through the queue into results.
    /// </summary>
    [Collection("IO")]
    public class PWNetworkInterfaceTests : IDisposable
    {
        /// <summary>
        /// The MAC that the stick reports in its stack status. It becomes the network's MacId.
        /// </summary>
        private const string McMac = "000D6F0000000001";
        /// <summary>
        /// The NC module's MAC, carried in the stack status reply and asserted as NCModule.MacId.
        /// </summary>
        private const string NcMac = "000D6F0000000002";
        // 2013-06-01 00:00:00 UTC in seconds since 1970: a firmware the code table knows (2.5).
        private const string Firmware = "51A93980";

        /// <summary>
        /// One stick per test instance. xUnit creates a new instance for each test, so frames and
        /// connections never carry over.
        /// </summary>
        private LoopbackStick _stick = new LoopbackStick();
        private PWNetworkInterface _net;

        public PWNetworkInterfaceTests()
        {
            // Every test starts with the default answer table below, unless it replaces Answer
            // itself.
            _stick.Answer = Answer;
        }

        public void Dispose()
        {
            if (_net != null)
            {
                // The network is removed from the singleton first, so a later test can open the
                // same kind of port name again.
                PWNetworks.Instance.RemovePWNetworkInterface(_net);
                _net.Dispose();
            }
            _stick.Dispose();
        }

        /// <summary>
        /// Each reply begins with an ack that carries the request's handle and "00C1". Codes not
        /// listed get only that ack.
        /// </summary>
        private static IEnumerable<string> Answer(string code, string data, ushort handle)
        {
            string ack = LoopbackStick.Ack(handle, "00C1");
            switch (code)
            {
                case "000A":
                    return new[] { ack, LoopbackStick.Frame("0011", handle, McMac + "0200" + "0205" + "01" + "010D6F0000000002" + "1234") };
                case "0023":
                    // year 24, December, minute 256, log address 0x44000, relay on, 50 Hz,
                    // part number, firmware, type NC.
                    string type = data.Substring(0, 16) == NcMac ? "01" : data.EndsWith("5") ? "06" : "02";
                    return new[] { ack, LoopbackStick.Frame("0024", handle, data.Substring(0, 16) + "180C0100" + "00044000" + "01" + "85" + "6000000001AB" + Firmware + type) };
                case "0017":
                    return new[] { ack, LoopbackStick.Frame("001A", handle, data) };
                case "0026":
                    // gain A 1.0, gain B, offsets 0.
                    return new[] { ack, LoopbackStick.Frame("0027", handle, data + "3F800000" + "00000000" + "00000000" + "00000000") };
                case "0012":
                    // 28 pulses in 1 s, 224 in 8 s, counters, no swing.
                    return new[] { ack, LoopbackStick.Frame("0013", handle, data + "001C" + "00E0" + "00000010" + "00000000" + "0000") };
                case "0048":
                    string record = "180C0100" + "0000012C";
                    return new[] { ack, LoopbackStick.Frame("0049", handle, data + record + record + record + record) };
                case "003E":
                    // 12:34:05 on day 2 of the week, schedule CRC ABCD.
                    return new[] { ack, LoopbackStick.Frame("003F", handle, data + "0C220502" + "00" + "ABCD") };
                case "0018":
                    // Two 0019 frames answer one request, which is what lets the node table arrive
                    // in two parts.
                    return new[] { ack, LoopbackStick.Frame("0019", handle, data + "000D6F0000000003" + "00" + "02"), LoopbackStick.Frame("0019", handle, data + "000D6F0000000004" + "01" + "02") };
                case "004A":
                    return new[] { ack, LoopbackStick.Frame("004C", handle, data + Firmware) };
                case "0101":
                    // For these two codes a second ack replaces a data reply, with "00C8" and
                    // "00C5" as its status.
                    return new[] { ack, LoopbackStick.Ack(handle, "00C8") };
                case "000B":
                    return new[] { ack, LoopbackStick.Ack(handle, "00C5") };
            }
            return new[] { ack };
        }

        private void Open()
        {
            // Opening the network sends the stack status request. The answer to it fills in MacId
            // and NCModule before Open returns.
            _net = PWNetworks.Instance.OpenPWNetworkInterface(_stick.PortName, PWSendingMode.Serial);
            Assert.NotNull(_net);
        }

        /// <summary>
        /// Runs a request and returns the event args of its final state.
        /// </summary>
        private static PWCommandResultEventArgs Run(Func<PWCommandResultHandler, ulong> send)
        {
            PWCommandResultEventArgs final = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                send((sender, handle, e) =>
                {
                    if (e.CommandState == PWCommandState.Success || e.CommandState == PWCommandState.Timeout || e.CommandState == PWCommandState.Error)
                    {
                        final = e;
                        done.Set();
                    }
                });
                Assert.True(done.WaitOne(15000), "no final state");
            }
            return final;
        }

        private static string Framed(string codeAndData)
        {
            // Builds the expected bytes of a frame without a handle: the stick's header, then code
            // and data, then the CRC16 of that text, then CR LF. This matches what the code writes
            // to the stick.
            return LoopbackStick.Header + codeAndData + CRC16.GetCRC16(codeAndData) + "\r\n";
        }

        [Fact]
        public void OpenOnTcpPortReadsStackStatusAndModuleInfo()
        {
            Open();

            // Stack status: header, code 000A, no data, CRC, CR LF.
            Assert.Equal(LoopbackStick.Header + "000AB43C\r\n", _stick.Frames[0]);
            Assert.Equal(PWHexEncoding.HexStringToUInt64(McMac), _net.MacId);
            Assert.True(_net.StackIsUp);
            Assert.Equal(PWHexEncoding.HexStringToUInt64(NcMac), _net.NCModule.MacId);

            PWModuleInterface nc = _net.NCModule;
            PWCommandResultEventArgs e = Run(h => nc.SendModuleInfoRequest(null, h, PWRequestPriority.Normal));

            Assert.Equal(PWCommandState.Success, e.CommandState);
            // Frames[0] is the stack status sent at open, so the first request from a test is
            // always Frames[1].
            Assert.Equal(Framed("0023" + NcMac), _stick.Frames[1]);
            PWModuleInfoResult info = (PWModuleInfoResult)e.CommandResult;
            Assert.Same(nc, info.Module);
            Assert.False(info.RelayOpen);
            Assert.Equal(PWBasicModuleHz.Hz50, info.Hz);
            Assert.Equal("6000000001AB", info.PN);
            Assert.Equal(new DateTime(2013, 6, 1, 0, 0, 0, DateTimeKind.Utc), info.Timestamp);
            // Minute 256 of the month is 4 h 16 min, which gives 04:16 on 1 December.
            Assert.Equal(new DateTime(2024, 12, 1, 4, 16, 0, DateTimeKind.Utc), info.YearMonthMinute.Value);
            Assert.Equal(0x44000u, info.Flash);
            Assert.Same(info, nc.ModuleInfo);
            // The command group version comes from the firmware timestamp in the reply. The
            // Firmware constant maps to 2.5.
            Assert.Equal(new PWSimpleVersion(2, 5), nc.CommandGroupVersion);
            Assert.IsType<PWNCInterface>(nc.Specialized);
        }

        [Fact]
        public void AStickOfBaseVersion1IsStillReadAfterTheSendingModeIsSet()
        {
            // The stack status says base version 1.0; from then on the stick frames without
            // network handles.
            _stick.Answer = (code, data, handle) =>
            {
                if (code == "000A")
                    return new[] { LoopbackStick.Ack(handle, "00C1"), LoopbackStick.Frame("0011", handle, McMac + "0100" + "0100" + "01" + "010D6F0000000002" + "1234") };
                if (code == "0023")
                    return new[] { Framed("0000" + "00C1"), Framed("0024" + data.Substring(0, 16) + "180C0100" + "00044000" + "01" + "85" + "6000000001AB" + Firmware + "01") };
                return new[] { Framed("0000" + "00C1") };
            };
            Open();
            Assert.Equal(new PWSimpleVersion(1, 0), _net.BaseVersion);
            // As the diagnostics tool sets it for any stick.
            _net.SetSendingMode(PWSendingMode.Connected);

            PWCommandResultEventArgs e = Run(h => _net.NCModule.SendModuleInfoRequest(null, h, PWRequestPriority.Normal));
            Assert.Equal(PWCommandState.Success, e.CommandState);
            PWModuleInfoResult info = (PWModuleInfoResult)e.CommandResult;
            Assert.Same(_net.NCModule, info.Module);
            Assert.Equal(0x44000u, info.Flash);
        }

        [Fact]
        public void ReplyWithBadCrcIsRefused()
        {
            Open();
            _stick.Answer = (code, data, handle) =>
            {
                string frame = LoopbackStick.Frame("0024", handle, data + "180C0100" + "00044000" + "01" + "85" + "6000000001AB" + Firmware + "01");
                // The four hex digits before CR LF are the CRC. Replacing them with "0000" makes
                // the checksum wrong.
                return new[] { LoopbackStick.Ack(handle, "00C1"), frame.Replace(frame.Substring(frame.Length - 6, 4), "0000") };
            };
            PWModuleInterface nc = _net.NCModule;
            // The short send timeout makes the refused reply end as Timeout quickly, instead of
            // waiting out the default.
            _net.Settings(PWModuleType.NC).SendTimeout = 700;

            PWCommandResultEventArgs e = Run(h => nc.SendModuleInfoRequest(null, h, PWRequestPriority.Normal));

            Assert.Equal(PWCommandState.Timeout, e.CommandState);
            // ModuleInfo stays null, which shows that the bad frame was never parsed into a
            // result.
            Assert.Null(nc.ModuleInfo);
        }

        [Fact]
        public void RequestWithoutAckTimesOut()
        {
            Open();
            _stick.Answer = (code, data, handle) => new string[0];
            // With no ack at all, the 500 ms ack wait ends the request as Timeout.
            _net.Settings(PWModuleType.NC).WaitForAckTimeout = 500;

            PWCommandResultEventArgs e = Run(h => _net.NCModule.SendModuleInfoRequest(null, h, PWRequestPriority.Normal));

            Assert.Equal(PWCommandState.Timeout, e.CommandState);
        }

        [Fact]
        public void RelayIsSwitchedAndReplyGiven()
        {
            Open();
            PWNRInterface nc = (PWNRInterface)_net.NCModule.Specialized;

            PWCommandResultEventArgs e = Run(h => nc.SendSetRelayPositionRequest(null, h, PWRequestPriority.High, false));

            Assert.Equal(PWCommandState.Success, e.CommandState);
            // Passing false to set the relay sends "01" after the MAC.
            Assert.Equal(Framed("0017" + NcMac + "01"), _stick.Frames[1]);
            PWSetRelayResult result = (PWSetRelayResult)e.CommandResult;
            Assert.False(result.RelayOpenRequested);
            // The stick echoes the request data, so the reply states the same position as the one
            // requested.
            Assert.False(result.RelayOpenReplied);
        }

        [Fact]
        public void PowerNeedsCalibrationAndIsGivenInWatt()
        {
            Open();
            PWModuleInterface nc = _net.NCModule;
            Assert.Equal(PWCommandState.Success, Run(h => nc.SendModuleInfoRequest(null, h, PWRequestPriority.Normal)).CommandState);
            PWNRInterface meter = (PWNRInterface)nc.Specialized;

            PWCommandResultEventArgs e = Run(h => meter.SendPowerMeterInfoRequest(null, h, PWRequestPriority.Normal));
            // Without a calibration, a power request ends in Error instead of giving a wrong
            // wattage.
            Assert.Equal(PWCommandState.Error, e.CommandState);

            // The calibration reply sets GainA to 1.0 and the offsets to 0. The power request made
            // after it succeeds.
            e = Run(h => meter.SendModuleCalibrationInfoRequest(null, h, PWRequestPriority.Normal));
            Assert.Equal(PWCommandState.Success, e.CommandState);
            Assert.Equal(1.0f, meter.Calibration.GainA);

            e = Run(h => meter.SendPowerMeterInfoRequest(null, h, PWRequestPriority.Normal));
            Assert.Equal(PWCommandState.Success, e.CommandState);
            PWPowerMeterInfoResult power = (PWPowerMeterInfoResult)e.CommandResult;
            Assert.Equal(100.8, power.WattUsage1S, 6);
            Assert.Equal(100.8, power.WattUsage8S, 6);
            // The counter field "00000010" is 16 pulses.
            Assert.Equal(16u, power.TotalPulses);
        }

        [Fact]
        public void PowerLogEntryIsReadFromItsFlashAddress()
        {
            Open();
            PWNRInterface meter = (PWNRInterface)_net.NCModule.Specialized;

            // The request asks for log index 2, which is counted from the flash address in the
            // module info reply.
            PWCommandResultEventArgs e = Run(h => meter.SendPowerMeterLogRequest(null, h, PWRequestPriority.Normal, 2));

            Assert.Equal(PWCommandState.Success, e.CommandState);
            // 0x44000 + 2 * 32
            Assert.Equal(Framed("0048" + NcMac + "00044040"), _stick.Frames[1]);
            PWCircleLogDataResult log = (PWCircleLogDataResult)e.CommandResult;
            Assert.Equal(4, log.LogData.Count);
            Assert.Equal(0x44040u, log.LogData[0].FlashAddress);
            // Each record in the reply is 8 bytes, so consecutive entries lie 8 apart, starting at
            // the requested address.
            Assert.Equal(0x44048u, log.LogData[1].FlashAddress);
            // The second half of each record, 0x12C, is the 300 raw pulses.
            Assert.Equal(300, log.LogData[3].RawPulses);
            Assert.Equal(new DateTime(2024, 12, 1, 4, 16, 0, DateTimeKind.Utc), log.LogData[0].YearMonthMinute.Value);
        }

        [Fact]
        public void ParallelSendingReachesSeveralModules()
        {
            // Asking for Async mode gives a network that reports Parallel as its sending mode.
            _net = PWNetworks.Instance.OpenPWNetworkInterface(_stick.PortName, PWSendingMode.Async);
            Assert.Equal(PWSendingMode.Parallel, _net.SendingMode);
            // AddModuleByMacId registers modules that the stick never announced. Their types stay
            // unknown until the info replies come in.
            List<PWModuleInterface> modules = new List<PWModuleInterface> { _net.NCModule, _net.AddModuleByMacId(0x000D6F0000000003), _net.AddModuleByMacId(0x000D6F0000000004) };
            List<ManualResetEvent> done = new List<ManualResetEvent>();

            foreach (PWModuleInterface module in modules)
            {
                ManualResetEvent finished = new ManualResetEvent(false);
                done.Add(finished);
                // Each module has its own event, and only Success sets it. If any request fails,
                // WaitAll times out.
                module.SendModuleInfoRequest(null, (sender, handle, e) => { if (e.CommandState == PWCommandState.Success) finished.Set(); }, PWRequestPriority.Normal);
            }

            // Once the info replies are in, each module is typed from its reply: NcMac as NC, the
            // others as NR.
            Assert.True(WaitHandle.WaitAll(done.ToArray(), 15000));
            Assert.Equal(PWModuleType.NC, modules[0].ModuleType);
            Assert.Equal(PWModuleType.NR, modules[1].ModuleType);
            Assert.IsType<PWNRInterface>(modules[2].Specialized);
        }

        [Fact]
        public void ParallelSendingGoesOnAfterAPostSendDelay()
        {
            _net = PWNetworks.Instance.OpenPWNetworkInterface(_stick.PortName, PWSendingMode.Async);
            PWModuleInterface module = _net.AddModuleByMacId(0x000D6F0000000003);
            // A 50 ms delay after each send to an NR module. The loop below checks that the sender
            // keeps going after each delay.
            _net.Settings(PWModuleType.NR).SendDelay = 50;

            // more requests than the parallel sender has threads
            for (int i = 0; i < 4; i++)
                Assert.Equal(PWCommandState.Success, Run(h => module.SendModuleInfoRequest(null, h, PWRequestPriority.Normal)).CommandState);
        }

        [Fact]
        public void ClockIsReadInTheLayoutOfTheModulesVersion()
        {
            Open();
            PWModuleInterface nc = _net.NCModule;
            // The module info is read first, because the clock reply is parsed in the layout of
            // the module's version.
            Assert.Equal(PWCommandState.Success, Run(h => nc.SendModuleInfoRequest(null, h, PWRequestPriority.Normal)).CommandState);

            PWCommandResultEventArgs e = Run(h => ((PWNRInterface)nc.Specialized).SendGetClockInfoRequest(null, h, PWRequestPriority.Normal));

            Assert.Equal(PWCommandState.Success, e.CommandState);
            PWClockInfoResult clock = (PWClockInfoResult)e.CommandResult;
            Assert.Equal(new TimeSpan(12, 34, 5), clock.ClockInfo.Value.TimeOfDay);
            Assert.Equal(0xABCD, clock.ScheduleCRC);
        }

        [Fact]
        public void NodeTableIsReadInParts()
        {
            Open();

            PWCommandResultEventArgs e = Run(h => ((PWNCInterface)_net.NCModule.Specialized).SendPopulateModulesRequest(null, h, PWRequestPriority.Normal));

            Assert.Equal(PWCommandState.Success, e.CommandState);
            PWPopulateCommandResult table = (PWPopulateCommandResult)e.CommandResult;
            // The two MACs come from the two 0019 frames, in the order they were sent.
            Assert.Equal(new ulong[] { 0x000D6F0000000003, 0x000D6F0000000004 }, table.ModuleTable.Values);
            // PartCount tells how many reply frames made up the result.
            Assert.Equal(2, e.PartCount);
        }

        [Fact]
        public void JoinRequestIsAnsweredAndTheModuleAdded()
        {
            Open();
            ulong asked = 0;
            _net.RequestJoinPermission += (sender, e) => { asked = e.MacId; e.AllowNodeToJoin = true; };

            // An unsolicited join request with a handle of its own, as if a new node had asked the
            // stick to join.
            _stick.Send(LoopbackStick.Frame("0006", 0x0100, "000D6F0000000009"));

            // The test polls up to 100 times at 50 ms, 5 s in all, for the network's reply frame.
            for (int i = 0; i < 100 && _stick.Frames.Count < 2; i++)
                Thread.Sleep(50);
            // The reply is 0007 with "01" before the MAC, after the handler set AllowNodeToJoin.
            Assert.Equal(Framed("0007" + "01" + "000D6F0000000009"), _stick.Frames[1]);
            Assert.Equal(0x000D6F0000000009ul, asked);
            // Allowing the join also adds the module to the network.
            Assert.NotNull(_net.GetModuleByMacId(0x000D6F0000000009));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FirmwareImageIsSentByXmodemAndValidated(bool nakLastBlock)
        {
            Open();
            // A 300-byte image with a non-repeating pattern, so a lost or reordered block would
            // change the bytes received.
            byte[] image = new byte[300];
            for (int i = 0; i < image.Length; i++)
                image[i] = (byte)(i * 7);
            System.IO.MemoryStream received = new System.IO.MemoryStream();
            bool naked = false;
            // The raw handler takes over the stream after the 000B request and plays an XMODEM
            // receiver. It starts with NAK (0x15) and answers each 132-byte block with ACK (0x06).
            // When EOT (0x04) arrives, it answers ACK and stops.
            _stick.Raw = (code, stream) =>
            {
                if (code != "000B")
                    return;
                Thread.Sleep(200);
                stream.WriteByte(0x15);
                while (true)
                {
                    int first = stream.ReadByte();
                    if (first == 0x04)
                    {
                        stream.WriteByte(0x06);
                        return;
                    }
                    // A block is the start byte, the block number and its complement, 128 data
                    // bytes, and a one-byte sum of those data bytes.
                    byte[] block = new byte[132];
                    block[0] = (byte)first;
                    // The loop reads until all 132 bytes have arrived, because one read can return
                    // fewer.
                    for (int got = 1; got < 132; )
                        got += stream.Read(block, got, 132 - got);
                    byte sum = 0;
                    for (int i = 3; i < 131; i++)
                        sum += block[i];
                    Assert.Equal(0xFF, block[1] + block[2]);
                    Assert.Equal(sum, block[131]);
                    // the first arrival of the last (third) block is refused
                    if (nakLastBlock && !naked && received.Length == 256)
                    {
                        naked = true;
                        stream.WriteByte(0x15);
                        continue;
                    }
                    received.Write(block, 3, 128);
                    Thread.Sleep(20);
                    stream.WriteByte(0x06);
                }
            };

            PWCommandState state = PWCommandState.Unsent;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                _net.SendEswImagePrepareRequest(null, (sender, handle, e) =>
                {
                    // For the image transfer, Sent is the final state. Error and Timeout also end
                    // the wait.
                    if (e.CommandState == PWCommandState.Sent || e.CommandState == PWCommandState.Error || e.CommandState == PWCommandState.Timeout)
                    {
                        state = e.CommandState;
                        done.Set();
                    }
                }, PWRequestPriority.Normal, new System.IO.MemoryStream(image));
                Assert.True(done.WaitOne(20000));
            }

            Assert.Equal(PWCommandState.Sent, state);
            Assert.Equal(Framed("000B" + McMac), _stick.Frames[1]);
            // 300 bytes fill three 128-byte blocks, 384 bytes, and the last block is padded. Only
            // the first 300 bytes must equal the image.
            Assert.Equal(384, received.Length);
            Assert.Equal(image, new ArraySegment<byte>(received.ToArray(), 0, 300));

            PWCommandResultEventArgs v = Run(h => _net.SendEswImageValidationRequest(null, h, PWRequestPriority.Normal));
            Assert.Equal(PWCommandState.Success, v.CommandState);
            // The validation reply carries the Firmware timestamp, which becomes
            // ResidingImageTimestamp.
            Assert.Equal(new DateTime(2013, 6, 1, 0, 0, 0, DateTimeKind.Utc), _net.ResidingImageTimestamp);
        }

        [Fact]
        public void ScanParametersAreSetAndConfirmed()
        {
            Open();
            PWModuleInterface scan = _net.AddModuleByMacId(0x000D6F0000000005);
            // The module info reply types this MAC as a scan module. Only then does Specialized
            // become a PWScanInterface.
            Assert.Equal(PWCommandState.Success, Run(h => scan.SendModuleInfoRequest(null, h, PWRequestPriority.Normal)).CommandState);

            PWCommandResultEventArgs e = Run(h => ((PWScanInterface)scan.Specialized).SendSetScanParametersRequest(null, h, PWRequestPriority.Normal,
                Valnelix.IO.DataTypes.Scan.PWScanSensitivityMode.High, Valnelix.IO.DataTypes.Scan.PWScanDaylightOverride.On, 5));

            Assert.Equal(PWCommandState.Success, e.CommandState);
            // Frames[2] is used because Frames[1] is the module info request above. The frame
            // carries the MAC, then the sensitivity and override codes, then 5 as "05".
            Assert.Equal(Framed("0101" + "000D6F0000000005" + "14" + "01" + "05"), _stick.Frames[2]);
        }

        [Fact]
        public void SenseReportReachesTheSenseModule()
        {
            Open();
            Valnelix.IO.DataTypes.EventArguments.PWSenseReportEventArgs report = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                _net.SenseReport += (sender, e) => { report = e; done.Set(); };

                // raw humidity 0x8000 (56.5 %), raw temperature 0x6000 (about 19 degrees)
                _stick.Send(LoopbackStick.Frame("0105", 0x0200, "000D6F0000000006" + "8000" + "6000"));

                Assert.True(done.WaitOne(5000));
            }
            Assert.Equal(0x000D6F0000000006ul, report.Result.MacId);
            Assert.Equal(56.5, report.Result.Humidity, 3);
            Assert.Equal(-46.85 + 175.72 * 0.375, report.Result.Temperature, 3);
            // A report from an unknown MAC creates the module as a sense module. Its Specialized
            // is the object that comes with the event.
            Assert.Equal(PWModuleType.SEDSense, _net.GetModuleByMacId(0x000D6F0000000006).ModuleType);
            Assert.Same(report.Sense, _net.GetModuleByMacId(0x000D6F0000000006).Specialized);
        }

        [Fact]
        public void GroupRelaysAreSwitchedByBroadcast()
        {
            Open();

            // The group MAC is given directly, and the port mask selects ports 1 and 3. Passing
            // true leads to "00" for each port, as the frame comment reads.
            PWCommandResultEventArgs e = Run(h => _net.SendSetBroadcastGroupRelayPositionRequest(null, h, PWRequestPriority.Normal, 0x000D6F00000000AA, true, PWPortMask.Port1 | PWPortMask.Port3));

            Assert.Equal(PWCommandState.Success, e.CommandState);
            // group mac, then per port its number and 00 for open
            Assert.Equal(Framed("0047" + "000D6F00000000AA" + "0100" + "0300"), _stick.Frames[1]);
        }

        [Fact]
        public void AwakeSleepingModuleIsAnnounced()
        {
            Open();
            Valnelix.IO.DataTypes.EventArguments.PWAnnounceAwakeEventArgs awake = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                EventHandler<Valnelix.IO.DataTypes.EventArguments.PWAnnounceAwakeEventArgs> handler = (sender, e) => { awake = e; done.Set(); };
                // The handler is attached to the singleton and removed in finally, so it does not
                // outlive this test.
                PWNetworks.Instance.AnnounceAwake += handler;
                try
                {
                    _stick.Send(LoopbackStick.Frame("004F", 0x0300, "000D6F0000000007" + "05"));
                    Assert.True(done.WaitOne(5000));
                }
                finally
                {
                    PWNetworks.Instance.AnnounceAwake -= handler;
                }
            }
            Assert.Equal(PWWakeupReason.Button, awake.Reason);
            Assert.Equal(0x000D6F0000000007ul, awake.Module.Module.MacId);
            // A wake-up from an unknown MAC creates a sleeping module of unknown type.
            Assert.Equal(PWModuleType.SEDUnknown, awake.Module.Module.ModuleType);
        }

        [Fact]
        public void StickIsLocatedOnItsPortAndTheNetworkReopened()
        {
            Open();
            PWCommandResultEventArgs located = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                // Locating the stick is run on the port the network already uses, and the tag must
                // come back in the result.
                _net.SystemLocateMCRequest("tag", (sender, handle, e) => { located = e; done.Set(); }, _stick.PortName);
                Assert.True(done.WaitOne(15000));
            }

            Assert.Equal(PWCommandState.Success, located.CommandState);
            Assert.Equal("tag", located.Tag);
            Assert.Equal("", located.ErrorMessage);
            PWPort port = Assert.Single(((PWLocateMCResult)located.CommandResult).Ports);
            Assert.Equal(_stick.PortName, port.Identifier);
            // After locating, the port is open again, and a normal request still succeeds on it.
            Assert.True(_net.IsPortOpen);
            Assert.Equal(PWCommandState.Success, Run(h => _net.NCModule.SendModuleInfoRequest(null, h, PWRequestPriority.Normal)).CommandState);
        }

        [Fact]
        public void ReopenedPortReceivesAgain()
        {
            Open();
            _net.CloseSerialPort();
            Assert.False(_net.IsPortOpen);
            // OpenSerialPort returns true when the port opens again. The stick counts a second
            // connection, and the request then gets its reply over that new connection.
            Assert.True(_net.OpenSerialPort());

            PWCommandResultEventArgs e = Run(h => _net.NCModule.SendModuleInfoRequest(null, h, PWRequestPriority.Normal));

            Assert.Equal(2, _stick.Connections);
            Assert.Equal(PWCommandState.Success, e.CommandState);
        }
    }
}
