using System;
using System.Text;

using Valnelix.ExternalDevices.Protocols.ModBus;
using Valnelix.ExternalDevices.Generic.Serial;
using Valnelix.ExternalDevices.Generic.Ethernet;
using Valnelix.Utils.Conversions;

#if NETCF
using Valnelix.Util;
#else
#endif

namespace Valnelix.ExternalDevices.Systems.Modbus
{
    /// <summary>
    /// Represents Modbus.
    /// </summary>
    public class ModbusDevice : ModbusEthernetModule
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModbusDevice"/> class.
        /// </summary>
        /// <param name="guid">The unique identifier.</param>
        public ModbusDevice(string guid)
            : base(guid)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ModbusDevice"/> class.
        /// </summary>
        /// <param name="guid">The unique identifier.</param>
        /// <param name="host">The host.</param>
        /// <param name="port">The port.</param>
        public ModbusDevice(string guid, string host, int port)
            : base(guid, host, port)
        {
        }
        /// <summary>
        /// Sends the Modbus frame.
        /// </summary>
        /// <param name="modbusFrame">The Modbus frame.</param>
        /// <returns>
        /// 	<c>true</c> if successfull; otherwise <c>false</c>.
        /// </returns>        
        private bool SendModbusFrame(ModbusFrame modbusFrame)
        {
            if (modbusFrame == null) return false;
            var data = modbusFrame.GetBytes();
            if (data == null) return false;
            return SendRawData(modbusFrame.Tag, data);
        }
        /// <summary>
        /// Sends the slave request.
        /// </summary>
        /// <param name="slaveRequest">The slave request.</param>
        /// <returns>
        /// 	<c>true</c> if successfull; otherwise <c>false</c>.
        /// </returns>
        protected override bool SendSlaveRequest(SlaveRequest slaveRequest)
        {
            if (slaveRequest == null) return false;
            var modbusFrame = ModbusUtil.ParseModbusFrame(slaveRequest);
            if (modbusFrame == null) return false;
            return SendModbusFrame(modbusFrame);
        }
        /// <summary>
        /// Parses the received data.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="responseData">The response data.</param>
        /// <param name="requestData">The requestData.</param>
        /// <returns>
        /// 	<c>true</c> if successfull; otherwise <c>false</c>.
        /// </returns>
        /// <Exception cref="System.Exception"></Exception>
        protected override bool ParseReceivedData(object tag, byte[] responseData, byte[] requestData)
        {
            LastDataReceivedTimeStamp = DateTime.Now;
            if (responseData == null || requestData == null) return false;              //No valid frame
            var requestFrame = ModbusUtil.ParseModbusFrame(requestData);        //Parse Modbus request frame
            if (requestFrame == null) return false;
            var slaveRequest = ModbusUtil.ParseSlaveRequest(requestFrame);      //Parse Modbus slave request
            if (slaveRequest == null) return false;
            var modbusFrame = ModbusUtil.ParseModbusFrame(responseData);        //Parse Modbus response frame
            if (modbusFrame == null) return false;
            var slaveResponse = ModbusUtil.ParseSlaveResponse(modbusFrame);     //Parse Modbus slave response
            if (slaveResponse == null) return false;
            ModBusSettings settings = tag as ModBusSettings;
            if (settings == null)
            {
                var meterTag = tag as ModbusMeter;              //try to recover tag from a meter
                if (meterTag != null) settings = meterTag.Settings as ModBusSettings;
            }
            if (settings == null) throw new Exception("No meter settings");
            if (!ModbusUtil.ParseResponse(ref slaveResponse, slaveRequest, settings)) return false;              //Parse Response
            var externalDeviceResponse = new ExternalDeviceResponse();
            externalDeviceResponse.Tag = tag;
            externalDeviceResponse.Address = slaveResponse.Address;
            externalDeviceResponse.Model = settings.Model;
            externalDeviceResponse.DataType = slaveResponse.DataType;
            externalDeviceResponse.DirectionType = slaveResponse.DirectionType;
            externalDeviceResponse.LineType = slaveResponse.LineType;
            externalDeviceResponse.Value = slaveResponse.Value;
            HandleExternalDeviceResponseParsedEvent(this, new ExternalDeviceResponseParsedEventArgs(externalDeviceResponse));
            return true;
        }
    }
}
