/*
 * Adds Modbus holding-register reads on top of EthernetModule. Each Read* override takes the
 * ModbusMeter's ModBusSettings, builds a SlaveRequest for that meter's bus address and register
 * range, and hands it to the subclass's SendSlaveRequest with the meter as tag. Replies come back
 * through OnDataReceived, which passes the tag, the response bytes and the request bytes to the
 * subclass's ParseReceivedData.
 */
using System;
using System.Text;
using System.Collections;
using Valnelix.IO.Ports;
using Valnelix.Utils.Conversions;
using Valnelix.ExternalDevices.Protocols.ModBus;
using Valnelix.ExternalDevices.Systems.Modbus;

namespace Valnelix.ExternalDevices.Generic.Ethernet
{
    public abstract class ModbusEthernetModule : EthernetModule
    {

        #region Constructors & Deconstructors

        public ModbusEthernetModule(string guid)
            : base(guid)
        {
            // MinValue marks that nothing has been received yet; ConnectTcp later sets it to the
            // connect time.
            LastDataReceivedTimeStamp = DateTime.MinValue;
        }

        public ModbusEthernetModule(string guid, string host, int port)
            : base(guid, host, port)
        {
            LastDataReceivedTimeStamp = DateTime.MinValue;
        }
        #endregion

        #region Variables

        protected Hashtable _ModBusModules { get; set; }

        #endregion


        /// <summary>
        /// Implemented by subclasses; tag is whatever was attached to the request, which is the
        /// meter when the request comes from a Read* method.
        /// </summary>
        protected abstract bool ParseReceivedData(object tag, byte[] responseData, byte[] requestData);

        protected abstract bool SendSlaveRequest(SlaveRequest slaveRequest);


        /// <summary>
        /// Sends the same request with a null tag.
        /// </summary>
        private bool RequestReadHoldingRegisters(byte address, uint offset, uint length)
        {
            return RequestReadHoldingRegisters(null, address, offset, length);
        }
        /// <summary>
        /// Packs offset and length as two 16-bit big-endian values by taking bytes 1 and then 0 of
        /// each BitConverter result. On a little-endian machine, offset 0x0102 with length 2 gives
        /// Data {0x01, 0x02, 0x00, 0x02}; bits above the low 16 are dropped.
        /// </summary>
        public bool RequestReadHoldingRegisters(object tag, byte address, uint offset, uint length)
        {
            SlaveRequest slaveRequest = new SlaveRequest();
            slaveRequest.Tag = tag;
            slaveRequest.Address = address;
            slaveRequest.Function = ModBusFunction.ReadHoldingRegisters;
            byte[] raw1 = BitConverter.GetBytes(offset);
            byte[] raw2 = BitConverter.GetBytes(length); ;
            slaveRequest.Data = new byte[] { raw1[1], raw1[0], raw2[1], raw2[0] };

            return SendSlaveRequest(slaveRequest);

        }

        /// <summary>
        /// The ushort casts keep only the low 16 bits, which are the same bytes the packing would
        /// use anyway.
        /// </summary>
        public void ReadRegister(object tag, byte busaddress, uint register, uint length)
        {
            RequestReadHoldingRegisters(tag, busaddress, (ushort)register, (ushort)length);
        }

        #region ReadConsumption

        /// <summary>
        /// Does nothing if the meter is not a ModbusMeter or has no ModBusSettings. The meter
        /// itself is the tag, so the reply can be matched back to it; the other three overrides
        /// follow the same pattern.
        /// </summary>
        public override void ReadEnergyUsage(ExternalMeter mtr)
        {
            ModbusMeter meter = mtr as ModbusMeter;
            if (meter == null)
            {
                return;
            }

            ModBusSettings settings = meter.Settings as ModBusSettings;
            if (settings != null)
            {
                RequestReadHoldingRegisters(meter, meter.BusAddress, settings.EnergyUsageRegister, settings.EnergyUsageLength);
            }
        }
        public override void ReadPowerUsage(ExternalMeter mtr)
        {
            ModbusMeter meter = mtr as ModbusMeter;
            if (meter == null)
            {
                return;
            }

            ModBusSettings settings = meter.Settings as ModBusSettings;
            if (settings != null)
            {
                RequestReadHoldingRegisters(meter, meter.BusAddress, settings.PowerUsageRegister, settings.PowerUsageLength);
            }
        }
        public override void ReadEnergyProduction(ExternalMeter mtr)
        {
            ModbusMeter meter = mtr as ModbusMeter;
            if (meter == null)
            {
                return;
            }

            ModBusSettings settings = meter.Settings as ModBusSettings;
            if (settings != null)
            {
                RequestReadHoldingRegisters(meter, meter.BusAddress, settings.EnergyProductionRegister, settings.EnergyProductionLength);
            }
        }
        public override void ReadPowerProduction(ExternalMeter mtr)
        {
            ModbusMeter meter = mtr as ModbusMeter;
            if (meter == null)
            {
                return;
            }

            ModBusSettings settings = meter.Settings as ModBusSettings;
            if (settings != null)
            {
                RequestReadHoldingRegisters(meter, meter.BusAddress, settings.PowerProductionRegister, settings.PowerProductionLength);
            }
        }
        #endregion
        #region Handle Tcp Events
        protected override void OnDataReceived(object sender, EthernetDataReceivedEventArgs e)
        {
            base.OnDataReceived(sender, e);
            // Replies with no response bytes are not parsed; the request bytes are passed on as
            // they come, null or not.
            if (e.ResponseData == null)
            {
                return;
            }

            this.ParseReceivedData(e.Tag, e.ResponseData, e.RequestData);
        }

        #endregion
    }
}
