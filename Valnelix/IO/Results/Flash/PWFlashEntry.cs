/*
 * Base record for one flash read: the owning module, the flash address and the raw data string are
 * all fixed by the constructor through private setters.
 */
using System;

namespace Valnelix.IO.Results.Flash {
    public class PWFlashEntry : PWToStringObject {
        public UInt32 FlashAddress {
            get;
            private set;
        }
        /// <summary>
        /// Returns the raw data
        /// </summary>
        internal string Data { get; private set; }

		internal Network.PWModuleInterface Module { get; private set; }
        public PWFlashEntry(Network.PWModuleInterface pvModule, UInt32 pvFlashAddress, string pvData) {
			Module = pvModule;
            FlashAddress = pvFlashAddress;
            Data = pvData;
        }
    }
}
