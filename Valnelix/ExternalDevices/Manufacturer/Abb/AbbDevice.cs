/*
 * Talks to meters over TCP using meter-bus CommunicationFrames. Each Request* method builds either
 * a short frame carrying a control function or a control frame carrying fixed user-data bytes,
 * then sends it through SendFrame. OnDataReceived hands each reply, paired with the request that
 * caused it, to ParseReceivedData, which drives the exchange. An acknowledgement triggers a data
 * request, data replies are decoded record by record into ResponseParsed events, and a frame
 * flagged as having more data triggers the next request, so the chain continues without the caller
 * after the first send.
 */
using System;
using Valnelix.ExternalDevices.Protocols.MeterBus;
using Valnelix.ExternalDevices.Generic.Ethernet;
using Valnelix.Utils.Conversions;
using System.Drawing;


namespace Valnelix.ExternalDevices.Manufacturer.Abb
{
    public class AbbDevice : EthernetModule
    {
        public AbbDevice(string guid)
            : base(guid)
        {
            
        }

        /// <summary>
        /// Throws InvalidFrameException for a null frame or one that encodes to fewer than five
        /// bytes. Otherwise it returns SendRawData's result, which is false when not connected; the
        /// device itself is passed as the tag.
        /// </summary>
        public bool SendFrame(CommunicationFrame requestFrame)
        {
            if (requestFrame == null)
            {
                throw new InvalidFrameException("Request is empty!");
            }
            byte[] request = requestFrame.GetByteArray();
            if (request == null || request.Length < 5)
            {
                throw new InvalidFrameException("Request is too short!");
            }
            return SendRawData(this, request);
        }
        /// <summary>
        /// Sends a short SendInitialize frame. A single-character reply to it is logged as a
        /// successful initialisation and no further request follows.
        /// </summary>
        public bool RequestInitialize(MeterAddress address)
        {

            CommunicationFrame requestFrame = new CommunicationFrame();
            requestFrame.Type = CommunicationFrameType.Short;
            requestFrame.ControlFunction = ControlFunction.SendInitialize;
            requestFrame.Address = address;

            return SendFrame(requestFrame);
        }

        /// <summary>
        /// Used both by callers and by ParseReceivedData to fetch data or the next data frame with
        /// ReqUserData2A or ReqUserData2B.
        /// </summary>
        public bool RequestMeterData(MeterAddress address, ControlFunction cf)
        {


            CommunicationFrame requestFrame = new CommunicationFrame();
            requestFrame.Type = CommunicationFrameType.Short;
            requestFrame.ControlFunction = cf;
            requestFrame.Address = address;

            return SendFrame(requestFrame);
        }

        /// <summary>
        /// Sends a control frame with fixed user-data bytes. The meter's single-character
        /// acknowledgement makes ParseReceivedData follow up with a ReqUserData2A data request, and
        /// RequestCurrentHarmonics works the same way.
        /// </summary>
        public bool RequestPowerFailCounterReset(MeterAddress address)
        {

            CommunicationFrame requestFrame = new CommunicationFrame();
            requestFrame.Type = CommunicationFrameType.Control;
            requestFrame.ControlFunction = ControlFunction.SendUserDataA;
            requestFrame.Address = address;
            requestFrame.CommandInfo = ControlInformation.DataSend;
            requestFrame.UserData = new byte[] { 0x00, 0xff, 0x98, 0x07 };

            return SendFrame(requestFrame);
        }

        public bool RequestCurrentHarmonics(MeterAddress address)
        {

            CommunicationFrame requestFrame = new CommunicationFrame();
            requestFrame.Type = CommunicationFrameType.Control;
            requestFrame.ControlFunction = ControlFunction.SendUserDataA;
            requestFrame.Address = address;
            requestFrame.CommandInfo = ControlInformation.DataSend;
            requestFrame.UserData = new byte[] { 0x00, 0xff, 0xf9, 0x1b };

            return SendFrame(requestFrame);
        }

        public bool RequestEventLog(MeterAddress address, DateTime dt)
        {

            CommunicationFrame requestFrame = new CommunicationFrame();
            requestFrame.Type = CommunicationFrameType.Control;
            requestFrame.ControlFunction = ControlFunction.SendUserDataA;
            requestFrame.Address = address;
            requestFrame.CommandInfo = ControlInformation.DataSend;

            // The time is formatted as seconds, minutes, hours, day, month and two-digit year and
            // converted by Conversion.StringToByteArray. Its first six bytes are appended after
            // the nine fixed bytes, giving 15 user-data bytes.
            byte[] raw = Conversion.StringToByteArray(dt.ToString("ssmmHHddMMyy"));

            requestFrame.UserData = new byte[] { 0xce, 0xc0, 0x80, 0x80, 0x00, 0xed, 0xff, 0xf9, 0x1a, raw[0], raw[1], 
                raw[2], raw[3], raw[4], raw[5]};
            return SendFrame(requestFrame);
        }

        public bool RequestLoadProfileData(MeterAddress address, DateTime dt, RequestData rd)
        {

            CommunicationFrame requestFrame = new CommunicationFrame();
            requestFrame.Type = CommunicationFrameType.Control;
            requestFrame.ControlFunction = ControlFunction.SendUserDataA;
            requestFrame.Address = address;
            requestFrame.CommandInfo = ControlInformation.DataSend;
            byte[] raw = MeterBusUtils.GetDataTypeG(dt);
            // Bytes 4 to 6 of this template are overwritten: byte 4 with the RequestData value
            // cast to byte, and bytes 5 and 6 with the first two bytes of
            // MeterBusUtils.GetDataTypeG(dt).
            requestFrame.UserData = new byte[] { 0x02, 0xec, 0xff, 0xf9, 0x00, 0x00, 0x00 };
            requestFrame.UserData[4] = (byte)rd;
            requestFrame.UserData[5] = raw[0];
            requestFrame.UserData[6] = raw[1];

            return SendFrame(requestFrame);
        }


        /// <summary>
        /// Returns true when the reply was understood. Returns false for null input, frames that
        /// cannot be parsed, a failed user-data parse, or any request and reply pairing not handled
        /// below.
        /// </summary>
        public bool ParseReceivedData(byte[] responseData, byte[] requestData)
        {
            if (responseData == null || requestData == null)
            {
                return false;
            }

            CommunicationFrame requestFrame = MeterBusUtils.ParseFrame(requestData);
            CommunicationFrame responseFrame = MeterBusUtils.ParseFrame(responseData);

            if (requestFrame == null || responseFrame == null)
            {
                return false;
            }

            LogText("Request frame function: " + responseFrame.ControlFunction.ToString(), Color.Black);
            LogText("Response frame type: " + responseFrame.Type.ToString(), Color.Black);

            //If only requested initialize
            if (requestFrame.ControlFunction == ControlFunction.SendInitialize && responseFrame.Type == CommunicationFrameType.SingleCharacter)
            {
                LogText("Initilaized successfully!", Color.DarkGreen);
                return true;
            }       
            //If only acknowledgment
            else if (responseFrame.Type == CommunicationFrameType.SingleCharacter)
            {
                LogText("Acknoledgement received!", Color.DarkGreen);
                // Any other acknowledgement, such as one for a control request, is followed by a
                // ReqUserData2A request to fetch the meter's data.
                RequestMeterData(requestFrame.Address, ControlFunction.ReqUserData2A);
                return true;
            }
            //If data requested
            else if (requestFrame.ControlFunction == ControlFunction.ReqUserData2A || requestFrame.ControlFunction == ControlFunction.ReqUserData2B)
            {
                // A data request answered by anything other than a control frame falls through to
                // false.
                if (responseFrame.Type == CommunicationFrameType.Control)
                {
                    LogText("Data received!", Color.DarkGreen);

                    DataFrame dataFrame = MeterBusUtils.ParseUserData(responseFrame.UserData);
                    if(dataFrame == null || dataFrame.Records == null)
                    {
                        // An unreadable data block is requested again with the same function.
                        RequestMeterData(requestFrame.Address, requestFrame.ControlFunction);
                        return false;
                    }
                    foreach (DataRecord dataRecord in dataFrame.Records)
                    {
                        // Each record gets its own response object, filled by
                        // AbbUtil.ParseResponseRecord. Records that leave Value null are logged
                        // but raise no ResponseParsed event.
                        ExternalDeviceResponse reponse = new ExternalDeviceResponse();
                        LogText("\r\n"+AbbUtil.ParseResponseRecord(dataRecord, ref reponse), Color.Blue);
                        LogText(Conversion.ByteArrayToString(dataRecord.RawData), Color.Blue);
                        if (reponse.Value != null)
                        {
                            HandleExternalDeviceResponseParsedEvent(this, new ExternalDeviceResponseParsedEventArgs(reponse));
                        }
                    }

                    // While the meter flags another frame, requests alternate between
                    // ReqUserData2A and ReqUserData2B, switching from whichever was just answered;
                    // the chain ends when HasNextFrame is false.
                    if (dataFrame.HasNextFrame && requestFrame.ControlFunction == ControlFunction.ReqUserData2A)
                    {
                        RequestMeterData(requestFrame.Address, ControlFunction.ReqUserData2B);
                    }
                    else if (dataFrame.HasNextFrame && requestFrame.ControlFunction == ControlFunction.ReqUserData2B)
                    {
                        RequestMeterData(requestFrame.Address, ControlFunction.ReqUserData2A);
                    }
                    return true;
                }
            }
            return false;
        }

        protected override void OnDataReceived(object sender, Valnelix.IO.Ports.EthernetDataReceivedEventArgs e)
        {
            base.OnDataReceived(sender, e);
            // Both byte arrays are required, because parsing decides what to do from the request
            // as well as from the reply.
            if (e.ResponseData == null || e.RequestData == null)
            {
                return;
            }
            ParseReceivedData(e.ResponseData, e.RequestData);
        }
    }
}
