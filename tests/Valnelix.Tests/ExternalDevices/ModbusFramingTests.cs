using Valnelix.ExternalDevices;
using Valnelix.ExternalDevices.Protocols.ModBus;
using Valnelix.ExternalDevices.Systems.Modbus;
using Xunit;

namespace Valnelix.Tests.ExternalDevices
{
    /// <summary>
    /// The Modbus TCP framing and the reading of register values that the meter reads rest on.
    /// </summary>
    public class ModbusFramingTests
    {
        [Fact]
        public void RequestsAreFramedWithTheLengthInTheHeader()
        {
            var request = new SlaveRequest();
            request.Address = 0x0A;
            request.Function = ModBusFunction.ReadHoldingRegisters;
            request.Data = new byte[] { 0x01, 0x02, 0x00, 0x02 };
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 6, 0x0A, 0x03, 0x01, 0x02, 0x00, 0x02 }, ModbusUtil.ParseModbusFrame(request).GetBytes());

            // Back from the bytes: unit, function and data.
            SlaveRequest parsed = ModbusUtil.ParseSlaveRequest(ModbusUtil.ParseModbusFrame(ModbusUtil.ParseModbusFrame(request).GetBytes()));
            Assert.Equal(0x0A, parsed.Address);
            Assert.Equal(ModBusFunction.ReadHoldingRegisters, parsed.Function);
            Assert.Equal(request.Data, parsed.Data);

            // Shorter than the header, more or less data than the header's length: no frame.
            Assert.Null(ModbusUtil.ParseModbusFrame(new byte[] { 0, 0, 0, 0, 0 }));
            Assert.Null(ModbusUtil.ParseModbusFrame(new byte[] { 0, 0, 0, 0, 0, 2, 0x0A, 0x03, 0x00 }));
            Assert.Null(ModbusUtil.ParseModbusFrame(new byte[] { 0, 0, 0, 0, 0, 7, 0x0A, 0x03, 0x04, 0x00, 0x01 }));
            // A response's data longer than its byte count: no response.
            var frame = new ModbusFrame();
            frame.Data = new byte[] { 0x0A, 0x03, 0x02, 0x00, 0x01, 0x02, 0x03 };
            Assert.Null(ModbusUtil.ParseSlaveResponse(frame));
        }

        private static SlaveRequest ReadOf(ushort register)
        {
            var request = new SlaveRequest();
            request.Function = ModBusFunction.ReadHoldingRegisters;
            request.Data = new byte[] { (byte)(register >> 8), (byte)register, 0x00, 0x02 };
            return request;
        }

        private static SlaveResponse ResponseOf(params byte[] data)
        {
            var response = new SlaveResponse();
            response.Data = data;
            return response;
        }

        [Fact]
        public void TheRequestedRegisterSaysWhatTheValueIs()
        {
            var settings = new ModBusSettings("Type");
            settings.SetEnergyUsage(0x0100, 2, 0.01, typeof(uint));
            settings.SetPowerUsage(0x0102, 2, 0.001, typeof(int));
            settings.SetEnergyProduction(0x0104, 2, 0.01, typeof(uint));
            settings.SetPowerProduction(0x0106, 2, 1, typeof(float));

            // Registers high word first, big-endian: 0x0001E240 = 123456, times 0.01.
            SlaveResponse response = ResponseOf(0x00, 0x01, 0xE2, 0x40);
            Assert.True(ModbusUtil.ParseResponse(ref response, ReadOf(0x0100), settings));
            Assert.Equal(DataType.kWh, response.DataType);
            Assert.Equal(DirectionType.Import, response.DirectionType);
            Assert.Equal(1234.56, (double)response.Value, 6);

            // A signed type keeps its sign.
            response = ResponseOf(0xFF, 0xFF, 0xFA, 0x24);
            Assert.True(ModbusUtil.ParseResponse(ref response, ReadOf(0x0102), settings));
            Assert.Equal(DataType.kW, response.DataType);
            Assert.Equal(-1.5, (double)response.Value, 6);

            // Production registers are export; a float is read from its IEEE bytes (2.5 = 0x40200000).
            response = ResponseOf(0x40, 0x20, 0x00, 0x00);
            Assert.True(ModbusUtil.ParseResponse(ref response, ReadOf(0x0106), settings));
            Assert.Equal(DataType.Power, response.DataType);
            Assert.Equal(DirectionType.Export, response.DirectionType);
            Assert.Equal(2.5, (double)response.Value, 6);

            // A register that isn't one of the type's four readings gives nothing.
            response = ResponseOf(0x00, 0x01, 0xE2, 0x40);
            Assert.False(ModbusUtil.ParseResponse(ref response, ReadOf(0x0200), settings));
        }
    }
}
