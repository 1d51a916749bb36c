using System.Collections.Generic;
using Valnelix.ExternalDevices;
using Valnelix.ExternalDevices.Manufacturer.Abb;
using Valnelix.ExternalDevices.Protocols.MeterBus;
using Xunit;

namespace Valnelix.Tests.ExternalDevices
{
    /// <summary>
    /// Meter-bus frames as AbbDevice sends them, and a meter's data reply turned into readings.
    /// </summary>
    public class AbbDeviceTests
    {
        private static byte[] Request(ControlFunction function)
        {
            var frame = new CommunicationFrame();
            frame.Type = CommunicationFrameType.Short;
            frame.ControlFunction = function;
            frame.Address = (MeterAddress)5;
            return frame.GetByteArray();
        }

        /// <summary>
        /// A variable data reply of meter 5: header, then energy 123456 Wh, energy 10000 Wh on
        /// tariff 1 (DIFE 0x10), power 1500 W, exported energy 20000 Wh (VIFE 0x3C), and 0x1F:
        /// more records follow in a next frame.
        /// </summary>
        private static byte[] Reply()
        {
            var frame = new CommunicationFrame();
            frame.Type = CommunicationFrameType.Control;
            frame.ControlFunction = ControlFunction.RspUserData;
            frame.Address = (MeterAddress)5;
            frame.CommandInfo = ControlInformation.RspVariableData;
            var data = new List<byte> { 0x78, 0x56, 0x34, 0x12, 0x42, 0x04, 0x20, 0x02, 0x01, 0x00, 0x00, 0x00 };
            data.AddRange(new byte[] { 0x04, 0x03, 0x40, 0xE2, 0x01, 0x00 });
            data.AddRange(new byte[] { 0x84, 0x10, 0x03, 0x10, 0x27, 0x00, 0x00 });
            data.AddRange(new byte[] { 0x02, 0x2B, 0xDC, 0x05 });
            data.AddRange(new byte[] { 0x04, 0x83, 0x3C, 0x20, 0x4E, 0x00, 0x00 });
            data.Add(0x1F);
            frame.UserData = data.ToArray();
            return frame.GetByteArray();
        }

        [Fact]
        public void AMeterDataReplyGivesItsReadings()
        {
            var device = new AbbDevice("abb");
            var readings = new List<ExternalDeviceResponse>();
            device.ResponseParsed += (s, e) => readings.Add(e.Response);

            Assert.True(device.ParseReceivedData(Reply(), Request(ControlFunction.ReqUserData2A)));

            Assert.Equal(4, readings.Count);
            Assert.Equal(DataType.kWh, readings[0].DataType);
            Assert.Equal(DirectionType.Import, readings[0].DirectionType);
            Assert.Equal(123.456, (double)readings[0].Value, 6);
            Assert.Equal(TariffType.T1, readings[1].TariffType);
            Assert.Equal(10.0, (double)readings[1].Value, 6);
            Assert.Equal(DataType.kW, readings[2].DataType);
            Assert.Equal(1.5, (double)readings[2].Value, 6);
            Assert.Equal(DirectionType.Export, readings[3].DirectionType);
            Assert.Equal(20.0, (double)readings[3].Value, 6);

            DataFrame frame = MeterBusUtils.ParseUserData(MeterBusUtils.ParseFrame(Reply()).UserData);
            Assert.True(frame.HasNextFrame);
            Assert.Equal(MediumType.Electricity, frame.Header.Medium);
        }

        [Fact]
        public void FramesCarryTheirChecksumAndABadOneIsRefused()
        {
            // Short frame: start, C, A, checksum of C and A, stop.
            Assert.Equal(new byte[] { 0x10, 0x5B, 0x05, 0x60, 0x16 }, Request(ControlFunction.ReqUserData2A));
            // Long frame: checksum over C, A, CI and the user data.
            var frame = new CommunicationFrame();
            frame.Type = CommunicationFrameType.Control;
            frame.ControlFunction = ControlFunction.SendUserDataA;
            frame.Address = (MeterAddress)5;
            frame.CommandInfo = ControlInformation.DataSend;
            frame.UserData = new byte[] { 0x00, 0xFF, 0x98, 0x07 };
            Assert.Equal(new byte[] { 0x68, 0x07, 0x07, 0x68, 0x53, 0x05, 0x51, 0x00, 0xFF, 0x98, 0x07, 0x47, 0x16 }, frame.GetByteArray());

            var device = new AbbDevice("abb");
            int readings = 0;
            device.ResponseParsed += (s, e) => readings++;
            // The acknowledgement of an initialize.
            Assert.True(device.ParseReceivedData(new byte[] { 0xE5 }, Request(ControlFunction.SendInitialize)));
            // A reply whose checksum doesn't match is not read.
            byte[] reply = Reply();
            reply[reply.Length - 2]++;
            Assert.False(device.ParseReceivedData(reply, Request(ControlFunction.ReqUserData2A)));
            Assert.Equal(0, readings);

            // Type G date: 31 December 2026.
            Assert.Equal(new byte[] { 0x5F, 0x3C }, MeterBusUtils.GetDataTypeG(new System.DateTime(2026, 12, 31)));
        }
    }
}
