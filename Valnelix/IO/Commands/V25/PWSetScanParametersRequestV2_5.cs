/*
 * Sets scan parameters on the sender module: a sensitivity mode, a daylight override and a switch
 * delay. Callers pass these through SetExtraParameters; if they never do, the fields keep their
 * enum and zero defaults and those are sent. BuildData packs the sender MAC followed by the three
 * values as bytes. Completion depends on the ACK handler returned by FilterItems. HN_OK is treated
 * as interim, the set-scan-params ACK means success, and every other code means error.
 */
using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.Scan;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V25
{
    internal class PWSetScanParametersRequestV2_5 : PWBaseSendableCommand, ISetScanParametersRequest
    {
        public override int SendTimeout
        {
            get { return RequestProtocol.Sender.Settings.SendSetScanParametersTimeout; }
        }

        /// <summary>
        /// This override only forwards to the base value, so the reply type is whatever the base
        /// class defines.
        /// </summary>
        public override Type ReplyType
        {
            get { return base.ReplyType; }
        }

        public override int PostSendDelay
        {
            get { return RequestProtocol.Sender.Settings.SendSetScanParametersDelay; }
        }

        public override PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 5); }
        }

        #region Private members

        /// <summary>
        /// Defaults are the zero values of each type; they are sent unchanged if SetExtraParameters
        /// is not called before BuildData.
        /// </summary>
        private PWScanSensitivityMode _SensitivityMode = default(PWScanSensitivityMode);
        private PWScanDaylightOverride _DaylightOverride = default(PWScanDaylightOverride);
        private byte _SwitchDelay = default(byte);

        protected override string Command
        {
            get
            {
                return "0101";
            }
        }

        #endregion

        public override void SetExtraParameters(params object[] pvParameters)
        {
            // The types must match exactly, because boxed values do not convert. For example,
            // passing the int literal 5 as the delay fails the byte check and throws; it has to be
            // passed as (byte)5.
            if (pvParameters.Length != 3)
                throw new ArgumentException("Invalid argument count. 3 arguments expected");
            if (!(pvParameters[0] is PWScanSensitivityMode))
                throw new ArgumentException("Invalid argument type. Argument should have type PWScanSensitivityMode");
            if (!(pvParameters[1] is PWScanDaylightOverride))
                throw new ArgumentException("Invalid argument type. Argument should have type PWScanDaylightOverride");
            if (!(pvParameters[2] is byte))
                throw new ArgumentException("Invalid argument type. Argument should have type byte");
            _SensitivityMode = (PWScanSensitivityMode)pvParameters[0];
            _DaylightOverride = (PWScanDaylightOverride)pvParameters[1];
            _SwitchDelay = (byte)pvParameters[2];
        }

        public override string BuildData()
        {
            // The field order on the wire is the MAC, then the sensitivity byte, then the daylight
            // byte, then the delay byte.
            return RequestProtocol.BuildData(
                RequestProtocol.Sender.MacId,
                (byte)_SensitivityMode,
                (byte)_DaylightOverride,
                _SwitchDelay
                );
        }

        protected override IPWCommandFilterItem[] FilterItems
        {
            get
            {
                // A new filter array is built on every access, each holding only the ACK handler.
                return new IPWCommandFilterItem[] { new PWCommandFilterItem<IAckReply>(AckReceived) };
            }
        }

        public void AckReceived(IAckReply pvCommand)
        {
            switch (pvCommand.Ack_Code)
            {
                // HN_OK is treated as interim: returning without changing the state keeps the
                // command waiting for the set-scan-params ACK or NACK.
                case AckCode.HN_OK:
                    return;
                case AckCode.HN_ACKSETSCANPARAMS_ACK:
                    RequestProtocol.CommandState = PWCommandState.Success;
                    break;
                case AckCode.HN_ACKSETSCANPARAMS_NACK:
                    ErrorMessage = "Invalid ACK reply (HN_ACKSETSCANPARAMS_NACK)";
                    RequestProtocol.CommandState = PWCommandState.Error;
                    break;
                // Any ACK code not listed above fails the command as well.
                default:
                    ErrorMessage = "Invalid ACK reply";
                    RequestProtocol.CommandState = PWCommandState.Error;
                    break;
            }
        }
    }
}
