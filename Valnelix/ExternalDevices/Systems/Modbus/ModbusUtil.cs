using System;
using System.Text;

using Valnelix.ExternalDevices.Protocols.ModBus;
using Valnelix.Utils.Conversions;

#if NETCF
using Valnelix.Util;
#else
#endif

namespace Valnelix.ExternalDevices.Systems.Modbus
{
    /// <summary>
    /// Utility class for ModBus.
    /// </summary>
    public static class ModbusUtil
    {
        /// <summary>
        /// Parses the response.
        /// </summary>
        /// <param name="slaveResponse">The slave response.</param>
        /// <param name="slaveRequest">The slave request.</param>
        /// <param name="setting">The function.</param>
        /// <returns></returns>
        public static bool ParseResponse(ref SlaveResponse slaveResponse, SlaveRequest slaveRequest, ModBusSettings setting)
        {
            if (slaveResponse == null || slaveRequest == null || setting == null) return false;
            if (slaveResponse.Data == null || slaveResponse.Data.Length < 2) return false;
            if (slaveRequest.Function == ModBusFunction.ReadHoldingRegisters)
            {
                //Verify register....
                if (slaveRequest.Data == null || slaveRequest.Data.Length < 2) return false;
                var temp = new byte[] { slaveRequest.Data[1], slaveRequest.Data[0] };
                var register = BitConverter.ToUInt16(temp, 0);
                if (register == setting.EnergyUsageRegister)
                {
                    slaveResponse.DataType = DataType.kWh;
                    slaveResponse.DirectionType = DirectionType.Import;
                    var tempValue = slaveResponse.Data;
                    Array.Reverse(tempValue);
                    slaveResponse.Value = ExternalDeviceUtil.ParseValue(tempValue, setting.EnergyUsageDataType, setting.EnergyUsageMultiplier);
                    return true;
                }
                if (register == setting.PowerUsageRegister)
                {
                    slaveResponse.DataType = DataType.kW;
                    slaveResponse.DirectionType = DirectionType.Import;
                    var tempValue = slaveResponse.Data;
                    Array.Reverse(tempValue);
                    slaveResponse.Value = ExternalDeviceUtil.ParseValue(tempValue, setting.PowerUsageDataType, setting.PowerUsageMultiplier);
                    return true;
                }
                if (register == setting.EnergyProductionRegister)
                {
                    slaveResponse.DataType = DataType.kWh;
                    slaveResponse.DirectionType = DirectionType.Export;
                    var tempValue = slaveResponse.Data;
                    Array.Reverse(tempValue);
                    slaveResponse.Value = ExternalDeviceUtil.ParseValue(tempValue, setting.EnergyProductionDataType, setting.EnergyProductionMultiplier);
                    return true;
                }
                if (register == setting.PowerProductionRegister)
                {
                    slaveResponse.DataType = DataType.kW;
                    slaveResponse.DirectionType = DirectionType.Export;
                    var tempValue = slaveResponse.Data;
                    Array.Reverse(tempValue);
                    slaveResponse.Value = ExternalDeviceUtil.ParseValue(tempValue, setting.PowerProductionDataType, setting.PowerProductionMultiplier);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Parses the Modbus frame.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static ModbusFrame ParseModbusFrame(byte[] data)
        {
            if (data == null || data.Length < 6) return null;
            var length = data[5];
            if ((data.Length - 6) != length) return null;
            var ret = new ModbusFrame();
            ret.Data = new byte[length];
            Array.Copy(data, 6, ret.Data, 0, data.Length - 6);
            return ret;
        }
        /// <summary>
        /// Parses the modbus frame.
        /// </summary>
        /// <param name="slaverequest">The slaverequest.</param>
        /// <returns></returns>
        public static ModbusFrame ParseModbusFrame(SlaveRequest slaverequest)
        {
            if (slaverequest == null) return null;
            var bytes = slaverequest.GetBytes();
            if (bytes == null) return null;
            var ret = new ModbusFrame();
            ret.Tag = slaverequest.Tag;
            ret.Data = bytes;
            return ret;
        }
        /// <summary>
        /// Parses the slave request.
        /// </summary>
        /// <param name="modbusFrame">The modbus frame.</param>
        /// <returns></returns>
        public static SlaveRequest ParseSlaveRequest(ModbusFrame modbusFrame)
        {
            if (modbusFrame == null) return null;
            var data = modbusFrame.Data;
            if (data == null || data.Length < 2) return null;
            var slaveRequest = new SlaveRequest();
            slaveRequest.Address = data[0];
            slaveRequest.Function = (ModBusFunction)data[1];
            if (data.Length == 2) return slaveRequest;
            slaveRequest.Data = new byte[data.Length - 2];
            Array.Copy(data, 2, slaveRequest.Data, 0, data.Length - 2);
            return slaveRequest;
        }
        /// <summary>
        /// Parses the slave response.
        /// </summary>
        /// <param name="modbusFrame">The modbus frame.</param>
        /// <returns></returns>
        public static SlaveResponse ParseSlaveResponse(ModbusFrame modbusFrame)
        {
            if (modbusFrame == null) return null;
            var data = modbusFrame.Data;
            if (data == null || data.Length < 2) return null;
            var slaveResponse = new SlaveResponse();
            slaveResponse.Address = data[0];
            slaveResponse.Function = (ModBusFunction)(data[1] & 0x7F);
            slaveResponse.HasError = (data[1] & 0x80) == 0x80;
            if (slaveResponse.HasError)
            {
                slaveResponse.DataType = DataType.Error;
                if (data.Length > 2) slaveResponse.Status = (ReturnStatus)data[2];
                return slaveResponse;
            }
            
            if (data.Length < 3) return slaveResponse;
            var length = data[2];
            if ((data.Length - 3) > length) return null;
            slaveResponse.Data = new byte[data.Length - 3];
            Array.Copy(data, 3, slaveResponse.Data, 0, data.Length - 3);

            return slaveResponse;
        }
    }
}
