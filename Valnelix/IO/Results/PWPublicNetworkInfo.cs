using System;
using System.Collections.Generic;

namespace Valnelix.IO.Results {
    /// <summary>
    /// Small class that just contains some values of the PWNetwork
    /// This class is used to indication networks in the scan
    /// </summary>
    public class PWPublicNetworkInfo : PWToStringObject{

        /// <summary>
        /// List of available Network Info
        /// </summary>
        #region variables
        private Byte _Channel;
        /// <summary>
        /// SourceMAC and NCMacId are stored apart, and nothing here requires them to be equal.
        /// </summary>
        private UInt64 _SourceMAC;
        private UInt64 _ExtendedPanID;
        private UInt64 _UniqueNetworkID;
        private UInt64 _NcMAC;
        private UInt16 _PanId;
        /// <summary>
        /// Only internal code can read Index, Channel, SourceMAC and UniqueNetworkID.
        /// </summary>
        private Byte _Index;

        #endregion 

        /// <summary>
        /// Returns the NC MAC-address
        /// </summary>
        #region Properties
        public UInt64 NCMacId {
            get {
                return _NcMAC;
            }
        }

        /// <summary>
        /// Returns the Channel Id
        /// </summary>
        internal Byte Channel {
            get {
                return _Channel;
            }
        }

        /// <summary>
        /// Returns the Source MAC-address
        /// </summary>
        internal UInt64 SourceMAC {
            get {
                return _SourceMAC;
            }
        }

        /// <summary>
        /// Returns the ExtendedPANId
        /// </summary>
        public UInt64 ExtendedPanId {
            get {
                return _ExtendedPanID;
            }
        }

        /// <summary>
        /// Returns the uniqueNetworkId
        /// </summary>
        internal UInt64 UniqueNetworkID {
            get {
                return _UniqueNetworkID;
            }
        }

        /// <summary>
        /// Returns the PanId
        /// </summary>
        public UInt16 PanId {
            get {
                return _PanId;
            }
        }

        /// <summary>
        /// Returns the Index
        /// </summary>
        internal Byte Index {
            get {
                return _Index;
            }
        }
        #endregion

        /// <summary>
        /// Creates a new object containing the given parameter values
        /// </summary>
        internal PWPublicNetworkInfo(Byte channel, UInt64 sourceMAC, UInt64 extendedPanID, UInt64 uniqueNetworkID, UInt64 NC, UInt16 panId, Byte index)
        {
            _Channel = channel;
            _SourceMAC = sourceMAC;
            _ExtendedPanID = extendedPanID;
            _UniqueNetworkID = uniqueNetworkID;
            _NcMAC = NC;
            _PanId = panId;
            _Index = index;
        }
    }
}
