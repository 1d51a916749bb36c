using System;

#if NETCF
using Valnelix.Util;
#else
#endif

namespace Valnelix.ExternalDevices.Protocols.MeterBus
{
    public class DataHeader
    {
        public DataHeader()
        {
            RawData = new byte[12];
        }
        public DataHeader(byte[] data)
        {
            if (data == null || data.Length != 12)
            {
                RawData = new byte[12];
            }
            else RawData = data;
        }
        public byte[] RawData { get; private set; }
        public byte[] Identification { get { var ret = new byte[4]; Array.Copy(RawData, 0, ret, 0, ret.Length); return ret; } }
        public byte[] Manufacturer { get { var ret = new byte[2]; Array.Copy(RawData, 4, ret, 0, ret.Length); return ret; } }
        public byte Version { get { return RawData[6]; } }
        public MediumType Medium { get { return (MediumType)RawData[7]; } }
        public Int32 AccessNumber { get { return Convert.ToInt32(RawData[8]); } }
        public MeterStatus Status { get { return new MeterStatus(RawData[9]); } }
        public byte[] Signature { get { var ret = new byte[2]; Array.Copy(RawData, 10, ret, 0, ret.Length); return ret; } }
        
    }
}
