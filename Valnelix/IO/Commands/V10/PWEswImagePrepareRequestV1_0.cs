/*
 * Sends an image stream over the serial link in two stages. First it sends command 000B with a
 * CRC-checked frame. Then it switches the interface to raw mode and streams the image in XModem
 * checksum blocks: SOH, a packet number and its complement, 128 data bytes and a one-byte sum.
 * SendCurrentPart drives the whole exchange in one call: it sends the command, hooks the raw-data
 * event, runs XModemSend, then restores default mode and unhooks. Raw replies reach XModemSend
 * through _LastData and _dataEvent, which WriteCommBlock resets, the handler sets and
 * ReadCommBlock waits on. Progress is published through RequestProtocol.CommandState and
 * PartIndex.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V10
{
    internal class PWEswImagePrepareRequestV1_0 :
        IESWPrepareRequest,
        IDisposable
    {
        #region MEMBERS

        /// <summary>
        /// One limit serves three loops. The start handshake reads at most 30 replies, the 31st
        /// failed reply in a row aborts the transfer, and EOT is sent at most 31 times.
        /// </summary>
        private const int RETRIES = 30;
        /// <summary>
        /// Single-byte control replies, compared with the one-character strings the raw interface
        /// delivers; CAN is also sent twice to abort.
        /// </summary>
        private const char ASCII_CAN = (char)0x18;
        private const char ASCII_NAK = (char)0x15;
        private const char ASCII_ACK = (char)0x06;
        private const char ASCII_EOT = (char)0x04;

        /// <summary>
        /// Cached by PartCount; 0 means not yet computed.
        /// </summary>
        private ushort _partCount;
        /// <summary>
        /// Set by the raw-data handler, reset by WriteCommBlock and waited on by ReadCommBlock.
        /// </summary>
        private ManualResetEvent _dataEvent;
        /// <summary>
        /// Latest raw reply, written by the event handler before the event is set.
        /// </summary>
        private String _LastData;
        /// <summary>
        /// Packet number for the next block. getFileBlock advances it, so the sequence runs 0x01 to
        /// 0xFE and then starts again at 0x01.
        /// </summary>
        byte _PacketNr = 0x01;

        #endregion

        public PWEswImagePrepareRequestV1_0()
        {
            _dataEvent = new ManualResetEvent(false);
            _LastData = String.Empty;
        }

        #region IESWPrepareRequest Members

        public Stream Image { get; private set; }

        #endregion

        #region IRequestableEx Members


        public Type SendRequestType
        {
            get { return typeof(PWEswImageSendRequestV1_0); }
        }

        public Type SendReplyType
        {
            get { return typeof(PWEswImageSendReplyV1_0); }
        }

        #endregion

        #region IRequestable Members
        /// <summary>
        /// Payload between the command code and the CRC; it stays empty until SendCurrentPart fills
        /// it from BuildData.
        /// </summary>
        private string Data = String.Empty;
        /// <summary>
        /// Command code sent ahead of Data; the CRC covers both.
        /// </summary>
        string Command = "000B";
        

        public IRequestProtocol RequestProtocol { get; set; }

        public PWCommandResult CommandResult { get; set; }

        public string ErrorMessage { get; set; }

        public bool ExecuteAlone
        {
            get { return true; }
        }

        /// <summary>
        /// Computed once from the image and then cached: one part per 128-byte block, rounded up,
        /// plus one. A 300-byte image gives 1 + ceil(2.34) = 4. Throws when Image is null or
        /// unreadable and no count is cached yet.
        /// </summary>
        public ushort PartCount
        {
            get
            {
                if (this._partCount == 0)
                {
                    if (this.Image != null && this.Image.CanRead)
                    {
                        _partCount = (ushort)(1 + Math.Ceiling(this.Image.Length / 128d));
                    }
                    else
                    {
                        throw new InvalidOperationException("PartCount is only available if Image is set and readable");
                    }
                }
                return this._partCount;
            }
        }

        /// <summary>
        /// Counts the blocks built by getFileBlock, including the first block built before the
        /// transfer loop; only getFileBlock changes it.
        /// </summary>
        public ushort PartIndex { get; private set; }

        public ulong CommandHandle { get; set; }

        /// <summary>
        /// Read from the sender's settings on each access, so RequestProtocol and its Sender must
        /// already be set.
        /// </summary>
        public int PostSendDelay
        {
            get { return RequestProtocol.Sender.Settings.SendPrepareEswImageDelay; }
        }

        public Type ReplyType { get { return null;} }

        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Immediately; }
        }

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(this.RequestProtocol.Tag, this.PartIndex, this.PartCount,
                                                this.RequestProtocol.Retries, RequestProtocol.CommandState,
                                                this.CommandResult,
                                                ErrorMessage);
        }

        /// <summary>
        /// Frame: protocol header, command code, data, then the CRC16 of the command code and data
        /// only (not the header), then CR LF.
        /// </summary>
        public string GetStringToSend()
        {
            return RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        /// <summary>
        /// Runs the full upload in one call. The raw-data handler is attached and raw mode is set
        /// before XModemSend, because the receiver's start NAK and every block reply arrive as raw
        /// data. Both are undone afterwards; removing the handler with a new delegate instance
        /// works because delegates compare by target and method. The prepared size is recorded as
        /// the image length on success and as 0 otherwise. Returns false in every case; the outcome
        /// is carried by CommandState, either Sent or Error.
        /// </summary>
        public bool SendCurrentPart()
        {
            this.Data = this.RequestProtocol.BuildData(this.RequestProtocol.NetworkInterface.MacId);

            // Uses the prepare timeout, and the filter passes IAckReply acknowledgements to
            // AckReceived.
            this.RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendEswImagePrepareTimeout, true,
                new PWCommandFilterItem<IAckReply>(AckReceived));

            this.RequestProtocol.NetworkInterface.OnRawDataReceived += new EventHandler<DataTypes.EventArguments.RawDataReceivedEventArgs>(NetworkInterface_OnRawDataReceived);
            this.RequestProtocol.NetworkInterface.SetCommunicationMode(Communication.PWAbstractSerialInterface.SerialCommunicationMode.Raw);

            Image.Position = 0;
            bool _result = XModemSend(this.Image);

            this.RequestProtocol.NetworkInterface.SetCommunicationMode(Communication.PWAbstractSerialInterface.SerialCommunicationMode.Default);
            this.RequestProtocol.NetworkInterface.OnRawDataReceived -= new EventHandler<DataTypes.EventArguments.RawDataReceivedEventArgs>(NetworkInterface_OnRawDataReceived);

            this.RequestProtocol.NetworkInterface.LastPreparedImageSize = _result ? Image.Length : 0;

            RequestProtocol.CommandState = _result ? PWCommandState.Sent : PWCommandState.Error;

            return false;

        }

        public void PrepareNextPart()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only the flash-erased code moves the state to Sending; any other ack code leaves it
        /// unchanged.
        /// </summary>
        void AckReceived(IAckReply pvCommand)
        {
            if (pvCommand.Ack_Code == AckCode.HN_FLASH_ERASED)
            {
                this.RequestProtocol.CommandState = PWCommandState.Sending;
            }
        }

        /// <summary>
        /// Requires exactly one argument, a readable Stream, which becomes Image. A wrong count, a
        /// wrong type or an unreadable stream throws ArgumentException, and a null element fails
        /// the type check.
        /// </summary>
        public void SetExtraParameters(params object[] pvParameters)
        {
            if (pvParameters.Length != 1)
            {
                throw new ArgumentException("Argument count invalid. One argument expected");
            }

            if (!(pvParameters[0] is Stream))
            {
                throw new ArgumentException("Argument type invalid. One argument of type Stream expected");
            }

            this.Image = (Stream)pvParameters[0];

            if (!this.Image.CanRead)
            {
                throw new ArgumentException("Provided image is unreadable");
            }
        }

        #endregion

        #region IQueueable Members

        public ulong GetHandle()
        {
            return this.CommandHandle;
        }

        #endregion
       
        #region IPluginVersion Members

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1,0); }
        }

        #endregion

        private enum CONTROLCHARS : int
        {
            SOH = 0x01,
            EOT = 0x04,
            ACK = 0x06,
            NAK = 0x15,
            ETB = 0x17,
            CAN = 0x18,
            C = 0x43
        }

        /// <summary>
        /// Resetting just before the send lets the next ReadCommBlock wait for the reply to this
        /// data. The event is reset nowhere else, so a read with no write in between returns the
        /// last data again at once.
        /// </summary>
        private void WriteCommBlock(byte[] data)
        {
            _dataEvent.Reset();
            RequestProtocol.NetworkInterface.SendRawDataToPort(data);
        }

        /// <summary>
        /// Waits at most 9 seconds. On timeout it returns an empty string, which callers treat as a
        /// failed reply because its length is not 1.
        /// </summary>
        private String ReadCommBlock()
        {
            if (_dataEvent.WaitOne(9000, false))
            {
                return _LastData;
            }
            else
                return String.Empty;
        }

        /// <summary>
        /// Storing the data before Set makes the waiting reader see this reply and not the previous
        /// one.
        /// </summary>
        void NetworkInterface_OnRawDataReceived(object sender, DataTypes.EventArguments.RawDataReceivedEventArgs e)
        {
            _LastData = e.Data;
            _dataEvent.Set();
        }

        /// <summary>
        /// Builds one 132-byte block: SOH, the packet number, its 255-complement, 128 data bytes
        /// and a checksum equal to the byte sum modulo 256. A short final chunk is padded with the
        /// array's zero bytes, which leave the sum unchanged. rvLastBlock becomes true once the
        /// stream is at its end. Example: packet 0x02 gives the header 01 02 FD.
        /// </summary>
        byte[] getFileBlock(Stream pvStream, out bool rvLastBlock)
        {
            byte[] _result = new byte[132];
            _result[0] = 0x01;
            _result[1] = _PacketNr;
            _result[2] = (byte)(0xff - _PacketNr);

            int _i = 0;
            byte _checkSum = 0;
            for (; _i < 128 && pvStream.Position < pvStream.Length; _i++)
            {
                byte[] _val = new byte[1];

                pvStream.Read(_val, 0, 1);
                _checkSum += _val[0];

                _result[_i + 3] = _val[0];
            }
            _result[131] = _checkSum;

            _PacketNr++;

            // After 0xFE the increment yields 0xFF, which is replaced by 0x01.
            if (_PacketNr == 0xff)
            {
                _PacketNr = 0x01;
            }

            rvLastBlock = pvStream.Position == pvStream.Length;

            PartIndex+= 1;

            return _result;
        }

        /// <summary>
        /// Returns true only when the receiver ACKs the final EOT. A null stream, a failed start,
        /// an abort by either side or an unanswered EOT all give false. The first block is resent
        /// until it is ACKed; each ACK builds the next block.
        /// </summary>
        public bool XModemSend(Stream pvStream)
        {
            if (pvStream == null) { return false; }

            bool _stop = false;
            bool _lastBlock = false;
            bool _result = false;
            int _retry = 0;
            int _failcnt = 0;
            int _cblock = 1;

            char _cResult = ASCII_NAK;

            pvStream.Position = 0;

            // Waits for the receiver to start. A single NAK or CAN ends the wait early and other
            // single characters are ignored. A timeout or a multi-character reply is recorded as
            // CAN but does not end the wait. Only a final NAK lets the transfer continue; for
            // example, 30 timeouts leave CAN and stop the upload.
            for (_retry = 0; _retry < RETRIES; ++_retry)
            {
                String _type = ReadCommBlock();

                if(_type.Length != 1)
                {
                    _cResult = ASCII_CAN;
                }
                else
                {
                    _cResult = _type[0];

                    switch (_cResult)
                    {
                        case ASCII_NAK:
                            _retry = RETRIES;
                            break;
                        case ASCII_CAN:
                            _retry = RETRIES;
                            break;
                        default:
                            break;
                    }
                }
            }

            _stop |= (_cResult != ASCII_NAK);

            byte[] _block = null;
            // Block 1 is built up front, so the first pass, entered with _cResult still NAK, sends
            // it without building another.
            _block = getFileBlock(pvStream, out _lastBlock);

            while (!_stop)
            {
                // Advances only after an ACK; any other result resends _block unchanged.
                if (_cResult == ASCII_ACK) 
                {
                    _block = getFileBlock(pvStream, out _lastBlock);
                    _cblock++;
                }

                // The state brackets the write so that status queries can tell sending from
                // waiting.
                this.RequestProtocol.CommandState = PWCommandState.Sending;
                WriteCommBlock(_block);
                this.RequestProtocol.CommandState = PWCommandState.WaitingResponse;

                String _ack = ReadCommBlock();

                // A timeout gives an empty string and is handled like a NAK, so the same block is
                // resent.
                if (_ack.Length != 1)
                {
                    _cResult = ASCII_NAK;
                }
                else
                {
                    _cResult = _ack[0];
                }

                switch (_cResult)
                {
                    // An ACK clears the failure count, so an abort needs 31 failures in a row.
                    case ASCII_ACK:
                        _failcnt = 0;
                        break;
                    case ASCII_NAK:
                        // NAKs count towards the retry limit; a NAKed last block is sent again
                        // before the EOT handling below.
                        {   
                            _failcnt++;
                            if (_failcnt > RETRIES)
                            {
                                // The assignments inside the initializer leave _cResult as CAN, so
                                // the EOT branch below is skipped.
                                byte[] _can = {(byte) (_cResult = ASCII_CAN), (byte) (_cResult = ASCII_CAN) };
                                WriteCommBlock(_can);
                                _stop = true;
							} 
                        }
                        break;
                    // The transfer is cancelled only if a second reply is also a single CAN; two
                    // CANs are then sent back and the loop stops. Otherwise _cResult takes the
                    // first character of that reply, if there is one, and the loop carries on.
                    case ASCII_CAN:
                        _ack = ReadCommBlock();
                        if (_ack.Length >= 1)
                        {
                            _cResult = _ack[0];
                        }
                        if (_ack.Length == 1 && _cResult == ASCII_CAN)
                        {
                            _cResult = ASCII_CAN;
                            byte[] _can = {(byte)(_cResult = ASCII_CAN), (byte)(_cResult = ASCII_CAN)};
                            WriteCommBlock(_can);
                            _stop = true;
                        }
                        break;
                    // Any other character counts as a failure and shares the counter with NAKs.
                    default:
                        _failcnt++;
                        if (_failcnt > RETRIES)
                        {
                            byte[] _can = { (byte)(_cResult = ASCII_CAN), (byte)(_cResult = ASCII_CAN) };
                            WriteCommBlock(_can);
                            _stop = true;
                        }
                        break;
                }

                // After the final block is acknowledged, EOT is repeated until ACK, at most 31 sends.
                if (_lastBlock && _cResult == ASCII_ACK)
                {
                    // _retry is reused here as the EOT send counter.
                    _retry = 0;
                    do
                    {
                        _cResult = ASCII_EOT;
                        byte[] _eot = { (byte)_cResult};
                        WriteCommBlock(_eot);

                        _ack = ReadCommBlock();
                        if (_ack.Length >= 1)
                        {
                            _cResult = _ack[0];
                        }
                    } while (_retry++ < RETRIES && _cResult != ASCII_ACK);

                    if (_cResult == ASCII_ACK) { _result = true; }
                    // Set whether or not an ACK came, so the outer loop always ends after the EOT
                    // phase.
                    _stop = true;
                }
            }

            return _result;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path closes the wait handle.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            //Dispose any child objects to ensure they are cleared immediately.
            if (disposing)
            {
                this._dataEvent.Close();
            }
        }

        #endregion
    }
}
