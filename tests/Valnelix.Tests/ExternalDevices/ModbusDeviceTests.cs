using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using Valnelix.ExternalDevices;
using Valnelix.ExternalDevices.Helpers;
using Valnelix.ExternalDevices.Protocols.ModBus;
using Valnelix.ExternalDevices.Systems.Modbus;
using Valnelix.IO.Ports;
using Xunit;

namespace Valnelix.Tests.ExternalDevices
{
    /// <summary>
    /// A Modbus meter read over TCP through ModbusDevice from the meter stand-in, and the error
    /// replies (exception codes) of the meter as ModbusUtil parses them.
    /// </summary>
    public class ModbusDeviceTests : IDisposable
    {
        private ModbusMeterStandIn _standIn = new ModbusMeterStandIn(1);

        public void Dispose()
        {
            _standIn.Dispose();
        }

        /// <summary>
        /// The stand-in's register map as a meter type: energy in 0.01 kWh, power in W.
        /// </summary>
        private static ModBusSettings StandInType()
        {
            var settings = new ModBusSettings("Stand-in-Meter");
            settings.Model = "Meter";
            // Two registers make one 32-bit uint, scaled by the factor: a raw 123456 at register 0
            // reads as 1234.56 kWh.
            settings.SetEnergyUsage(0, 2, 0.01, typeof(uint));
            // A factor of 0.001 turns watts into kW: a raw 2500 reads as 2.5 kW.
            settings.SetPowerUsage(2, 2, 0.001, typeof(uint));
            settings.SetEnergyProduction(4, 2, 0.01, typeof(uint));
            settings.SetPowerProduction(6, 2, 0.001, typeof(uint));
            return settings;
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls for at most 200 × 50 ms = 10 s and returns quietly on timeout, so the asserts
            // that follow report the failure.
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
        }

        [Fact]
        public void ReadsTheFourValuesOfAMeter()
        {
            var meter = new ModbusMeter("meter-1", 1, StandInType());
            var responses = new List<ExternalDeviceResponse>();
            var device = new ModbusDevice("%TMP%", "127.0.0.1", _standIn.Port);
            // The list is only touched under its own lock, in the handler and in the wait
            // condition alike.
            device.ResponseParsed += (s, e) => { lock (responses) responses.Add(e.Response); };
            device.ConnectTcp();
            try
            {
                Assert.True(device.IsConnected);
                // The four reads go out without waiting for each other, and their replies may
                // arrive in any order.
                device.ReadEnergyUsage(meter);
                device.ReadPowerUsage(meter);
                device.ReadEnergyProduction(meter);
                device.ReadPowerProduction(meter);
                WaitFor(() => { lock (responses) return responses.Count == 4; });
            }
            finally
            {
                // Disconnecting in finally closes the connection even when an assert inside fails.
                device.Disconnect();
            }

            Assert.Equal(4, responses.Count);
            // Replies are found by data type and direction, because their order isn't fixed.
            ExternalDeviceResponse energy = responses.Find(r => r.DataType == DataType.kWh && r.DirectionType == DirectionType.Import);
            ExternalDeviceResponse power = responses.Find(r => r.DataType == DataType.kW && r.DirectionType == DirectionType.Import);
            Assert.NotNull(energy);
            Assert.NotNull(power);
            Assert.NotNull(responses.Find(r => r.DataType == DataType.kWh && r.DirectionType == DirectionType.Export));
            Assert.NotNull(responses.Find(r => r.DataType == DataType.kW && r.DirectionType == DirectionType.Export));
            Assert.Same(meter, energy.Tag);
            Assert.Equal(1, energy.Address);
            Assert.Equal("Meter", energy.Model);
            // The simulated meter starts with 1000 to 10000 kWh used and a load of some kW at most.
            Assert.InRange((double)energy.Value, 1000, 20000);
            Assert.InRange((double)power.Value, 0, 10);
        }

        /// <summary>
        /// The meter wizard's test of a meter: the type from a type file, energy and power usage
        /// read with the type as tag, shown as the wizard formats them.
        /// </summary>
        [Fact]
        public void TheWizardTestShowsUsageOfAMeterTypeFromItsFile()
        {
            var types = new XmlDocument();
            types.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StandInMeterType.xml"));
            // This looks up the name as written in StandInMeterType.xml, which isn't the name
            // StandInType() uses.
            ModBusSettings settings = WizardUtils.GetModBusSettingByName(types, "StandIn-Meter");
            Assert.NotNull(settings);
            string power = null, energy = null;
            object tag = null;
            var device = new ModbusDevice("%TMP%", "127.0.0.1", _standIn.Port);
            device.ResponseParsed += (s, e) =>
            {
                // Both requests carry the same settings object as their tag, so the last reply's
                // tag is enough to check it.
                tag = e.Response.Tag;
                switch (e.Response.DataType)
                {
                    case DataType.Power:
                        // The value comes in kW; × 1000 gives watts, rounded to whole digits: 2.5
                        // kW shows as "2500 W".
                        power = string.Format("{0:#} W", (double)e.Response.Value * 1000);
                        break;
                    case DataType.Energy:
                        energy = string.Format("{0:#.###} {1}", e.Response.Value, e.Response.DataType);
                        break;
                }
            };
            device.ConnectTcp();
            try
            {
                device.RequestReadHoldingRegisters(settings, 1, settings.EnergyUsageRegister, settings.EnergyUsageLength);
                device.RequestReadHoldingRegisters(settings, 1, settings.PowerUsageRegister, settings.PowerUsageLength);
                WaitFor(() => power != null && energy != null);
            }
            finally
            {
                device.Disconnect();
            }
            Assert.Same(settings, tag);
            // "#" shows no digits for 0 W, when the panels give all the household uses.
            Assert.Matches(@"^\d* W$", power);
            // The decimal separator follows the current culture, hence either "." or ",".
            Assert.Matches(@"^\d+([.,]\d+)? kWh$", energy);
        }

        /// <summary>
        /// Sends one read through an EthernetPort and gives the meter's reply as ModbusUtil
        /// parses it.
        /// </summary>
        private SlaveResponse Read(byte unit, ushort register, ushort count)
        {
            var request = new SlaveRequest();
            request.Address = unit;
            request.Function = ModBusFunction.ReadHoldingRegisters;
            // Modbus puts the high byte first: register 100 and count 2 go out as 0, 100, 0, 2.
            request.Data = new byte[] { (byte)(register >> 8), (byte)register, (byte)(count >> 8), (byte)count };
            byte[] reply = null;
            var port = new EthernetPort("127.0.0.1", _standIn.Port);
            port.Open();
            // CommandTimeout is in ms; 10 s here.
            port.CommandTimeout = 10000;
            // The reply is set on the port's receiving side and only polled here.
            port.DataReceived += (s, e) => reply = e.ResponseData;
            try
            {
                port.Write(null, ModbusUtil.ParseModbusFrame(request).GetBytes());
                WaitFor(() => reply != null);
            }
            finally
            {
                port.Close();
            }
            Assert.NotNull(reply);
            // The raw reply is split into a frame first and read as a slave response only after
            // that.
            return ModbusUtil.ParseSlaveResponse(ModbusUtil.ParseModbusFrame(reply));
        }

        [Fact]
        public void ErrorRepliesGiveTheirExceptionCodeAndNoValue()
        {
            // The map in StandInType() covers registers 0 to 7, so a read at 100 gets an exception
            // reply.
            SlaveResponse response = Read(1, 100, 2);
            Assert.True(response.HasError);
            Assert.Equal(DataType.Error, response.DataType);
            Assert.Equal(ModBusFunction.ReadHoldingRegisters, response.Function);
            Assert.Equal(ReturnStatus.IllegalDataAddress, response.Status);
            // An exception reply gives no value, so parsing it against the request returns false.
            Assert.False(ModbusUtil.ParseResponse(ref response, new SlaveRequest { Function = ModBusFunction.ReadHoldingRegisters, Data = new byte[] { 0, 100, 0, 2 } }, StandInType()));

            // A unit the Ethernet module doesn't reach.
            response = Read(9, 0, 2);
            Assert.True(response.HasError);
            Assert.Equal(ReturnStatus.GatewayTargetDeviceFailedToRespond, response.Status);

            response = Read(1, 0, 2);
            Assert.False(response.HasError);
            Assert.Equal(ReturnStatus.None, response.Status);
            // Two registers at two bytes each make 4 data bytes.
            Assert.Equal(4, response.ByteCount);
        }
    }
}
