/*
 * Turns a frame's type, control function, address, control information and user data into the
 * bytes that go on the wire. GetByteArray picks the layout from Type: a single start byte, a
 * five-byte short frame, or a control frame of nine bytes plus the user data. Any other type
 * yields null.
 */
using System;

using Valnelix.ExternalDevices.Protocols;

namespace Valnelix.ExternalDevices.Protocols.MeterBus
{
    /// <summary>
    /// Communication Frame
    /// </summary>
    public class CommunicationFrame
    {
        public CommunicationFrameType Type {get; set;}
        public ControlFunction ControlFunction { get; set; }
        public MeterAddress Address { get; set; }
        public ControlInformation CommandInfo { get; set; }
        public Byte[] UserData {get; set;}
        public bool HasNextFrame { get; set; }
         
        public CommunicationFrame()
        {
            // UserData starts as an empty array so GetByteArray can read UserData.Length; setting
            // it to null later would make the short and control branches throw.
            if (UserData == null) UserData = new Byte[0];
        }

        public Byte[] GetByteArray()
        {
            if (Type == CommunicationFrameType.SingleCharacter) return new byte[]{(byte)CommunicationFrameType.SingleCharacter};
            if (Type == CommunicationFrameType.Short)
            {
                //4.2.2 Frame format A (short frame)
                Byte[] ret = new byte[5];
                ret[0] = (Byte)Type;                                                                    //start character
                ret[1] = (Byte)ControlFunction;                                                         //control byte
                ret[2] = (Byte)Address;                                                                 //address byte
                // The short-frame checksum covers only the control and address bytes (ret[1] and
                // ret[2]), not the start character.
                Byte[] checksumFrame = new byte[2];
                Array.Copy(ret, 1, checksumFrame, 0, checksumFrame.Length);
                ret[3] = MeterBusUtils.CalculateCheckSum(checksumFrame);                                //checksum byte
                ret[4] = (byte)CommunicationFrameType.Stop;                                             //stop character
                return ret;
            }
            if (Type == CommunicationFrameType.Control || Type == CommunicationFrameType.Control)
            {
                //4.2.4 Variable frame format
                Byte[] ret = new byte[9 + UserData.Length];
                ret[0] = (Byte)Type;                                                                    //start character
                // The length counts the control, address and control information bytes plus the
                // user data. For example, 4 user bytes give 7, in a 13-byte array. More than 252
                // user bytes wrap in the byte cast.
                ret[1] = (Byte)(UserData.Length + 3);                                                   //length byte
                ret[2] = (Byte)(UserData.Length + 3);                                                   //length byte, same value
                ret[3] = (Byte)Type;                                                                    //start character, same value
                ret[4] = (Byte)ControlFunction;                                                         //control byte
                ret[5] = (Byte)Address;                                                                 //address byte
                ret[6] = (Byte)CommandInfo;                                                             //control information byte
                Byte[] checksumFrame = new byte[UserData.Length + 3];
                // User data must be copied into ret before the checksum slice is taken. The slice
                // from ret[4] then spans control, address, control information and all user data.
                Array.Copy(UserData, 0, ret, 7, UserData.Length);
                Array.Copy(ret, 4, checksumFrame, 0, checksumFrame.Length);
                ret[ret.Length - 2] = MeterBusUtils.CalculateCheckSum(checksumFrame);                   //checksum byte
                ret[ret.Length - 1] = (byte)CommunicationFrameType.Stop;                                //stop character
                return ret;
            }
            // Types other than single character, short and control produce no bytes.
            return null;
        }
    }
}
