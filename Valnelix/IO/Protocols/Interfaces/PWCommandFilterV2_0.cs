using Valnelix.IO.Protocols.Base.RequestProto;

namespace Valnelix.IO.Protocols.Interfaces
{
    /// <summary>
    /// The 2.0 filter also matches on the network handle: once the stick has acknowledged the
    /// command, only frames carrying that handle (or none) belong to it.
    /// </summary>
    internal class PWCommandFilterV2_0 : PWCommandFilterV1_0
    {
        public PWCommandFilterV2_0(ISendableCommand pvCommand)
            : base(pvCommand)
        {
        }

        protected override bool Matches(IReceivedProtocol pvProtocol)
        {
            RequestProtoV2_0 request = Command.RequestProtocol as RequestProtoV2_0;
            if (request != null && request.NetworkHandle.HasValue && pvProtocol.NetworkHandle.HasValue
                && request.NetworkHandle.Value != pvProtocol.NetworkHandle.Value)
            {
                return false;
            }
            return base.Matches(pvProtocol);
        }
    }
}
