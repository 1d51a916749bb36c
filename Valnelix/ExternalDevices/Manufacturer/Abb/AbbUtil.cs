using System;
using Valnelix.ExternalDevices.Protocols.MeterBus;

namespace Valnelix.ExternalDevices.Manufacturer.Abb
{
    /// <summary>
    /// Utility class for Abb meters.
    /// </summary>
    public static class AbbUtil
    {
        /// <summary>
        /// Describes a data record and fills the response from it. Only energy (kWh) and power
        /// (kW) records get a Value; others are only described. The tariff comes from the first
        /// DIFE, and a VIFE 0x3C (accumulation of negative contributions) makes it an export
        /// value.
        /// </summary>
        /// <param name="dataRecord">The data record.</param>
        /// <param name="response">The response to fill.</param>
        /// <returns>A description of the record.</returns>
        public static string ParseResponseRecord(DataRecord dataRecord, ref ExternalDeviceResponse response)
        {
            if (dataRecord == null) return "[no record]";
            if (response == null) response = new ExternalDeviceResponse();
            string str = "Record " + dataRecord.Type.ToString() + " DIF 0x" + dataRecord.DataInformationField.ToString("X2") + " VIF 0x" + dataRecord.ValueInformationField.ToString("X2");
            if (dataRecord.Data == null || dataRecord.Data is string)
            {
                if (dataRecord.Data != null) str += ": " + dataRecord.Data;
                return str;
            }
            double raw = Convert.ToDouble(dataRecord.Data);
            int vif = dataRecord.ValueInformationField & 0x7F;
            int exponent = (vif & 0x07) - 3;
            if (vif <= 0x07)                                                        //energy, Wh
            {
                response.DataType = DataType.kWh;
                response.Value = raw * Math.Pow(10, exponent) / 1000;
            }
            else if (vif >= 0x28 && vif <= 0x2F)                                    //power, W
            {
                response.DataType = DataType.kW;
                response.Value = raw * Math.Pow(10, exponent) / 1000;
            }
            else
            {
                return str + ": " + raw;
            }
            response.DirectionType = DirectionType.Import;
            if (dataRecord.ValueInformationFieldExtension != null)
            {
                foreach (byte vife in dataRecord.ValueInformationFieldExtension)
                {
                    if ((vife & 0x7F) == 0x3C) response.DirectionType = DirectionType.Export;
                }
            }
            response.TariffType = TariffType.None;
            if (dataRecord.DataInformationFieldExtension != null && dataRecord.DataInformationFieldExtension.Length > 0)
            {
                int tariff = (dataRecord.DataInformationFieldExtension[0] >> 4) & 0x03;
                if (tariff > 0) response.TariffType = (TariffType)(1 << (tariff - 1));
            }
            str += ": " + response.Value + " " + response.DataType + " " + ExternalDeviceUtil.ParseDirectionType(response.DirectionType) + ExternalDeviceUtil.ParseTariffType(response.TariffType);
            return str;
        }
    }
}
