using System;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Base;
using Valnelix.IO.Utilities;
using Valnelix.IO.Protocols.Base.ReceivedProto;
namespace Valnelix.IO.Results {
    /// <summary>
    /// Contains the result that came from sending a StackStatus request
    /// </summary>
    public class PWStackStatusResult : PWCommandResult {

        #region Property Definitions
        #region StackIsUp
        /// <summary>
        /// Returns whether the stack is up in the network
        /// </summary>
        public Boolean StackIsUp { get; private set; }
        #endregion
        #region ExtPanId
        /// <summary>
        /// NCMacId is derived from this value.
        /// </summary>
        public UInt64 ExtPanId { get; private set; }
        #endregion
        #region NCMacID
        /// <summary>
        /// Returns the NC linked to this stack
        /// </summary>
        public UInt64 NCMacId {
            get {
                string MacAsHexString = PWHexEncoding.UInt64ToHexString(this.ExtPanId);
                // A value whose top byte is not 00 gets that byte set to 00. For example
                // FF00112233445566 becomes 0000112233445566.
                if (!MacAsHexString.StartsWith("00", System.StringComparison.Ordinal)) {
                    //Starts with FF or FE, should set to zero ourselves
                    MacAsHexString = "00" + MacAsHexString.Substring(2);
                    return PWHexEncoding.HexStringToUInt64(MacAsHexString);
                } else {
                    return ExtPanId;
                }
            }
        }
        #endregion
        #region PanId
        public UInt16 PanId { get; private set; }
        #endregion
        #region MCMacID
        /// <summary>
        /// Returns mac for the "master controller" related to this stack
        /// </summary>
        public UInt64 MCMacId { get; private set; }
        #endregion
        #region MCVersion
        /// <summary>
        /// The version of the MC (0x0370-fw1 returns wrong values here, get GetModuleInfo instead) 
        /// </summary>
        public PWComplexVersion MCVersion { get; private set;}
        #endregion

        #endregion

        #region Constructor

		/// <summary>
		/// Internally create a new StackStatus result
		/// </summary>
		/// <param name="pvMCVersion">The ModuleTYpe</param>
		/// <param name="pvMC_MACID">The MC mac address</param>
		/// <param name="PvStackIsUP">Flag if the stack is up</param>
		/// <param name="pvExtPanID">The PanId</param>
		internal PWStackStatusResult(PWComplexVersion pvMCVersion, UInt64 pvMC_MACID, Boolean pvStackIsUP, UInt64 pvExtPanID, UInt16 pvPanId) {
			// The MCVersion stored here may be wrong on some firmware. The module-info request
			// gives the version instead.
			MCMacId = pvMC_MACID;
			StackIsUp = pvStackIsUP;
			ExtPanId = pvExtPanID;
            PanId = pvPanId;
            MCVersion = pvMCVersion;
		}

		#endregion
    }
}
