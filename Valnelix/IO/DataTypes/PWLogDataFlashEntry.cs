/*
 * Holds one log record read from a module's flash memory: the flash address and raw data stay in
 * the base entry, and this class adds the decoded clock value, an old-date-format flag and a
 * suspect flag. BlockNr is worked out from the flash address by PowerLogFlash.
 */
using System;
using Valnelix.IO.Network;
using Valnelix.IO.Utilities;
using Valnelix.IO.DataTypes.Scan;
using Valnelix.IO.Results.Flash;

namespace Valnelix.IO.DataTypes {
	public class PWLogDataFlashEntry : PWFlashEntry{


        #region constructor

        public PWLogDataFlashEntry(PWModuleInterface pvModule, uint pvStartAddress, string pvData, PWClockInfo pvClock, bool pvOldDateFormat):base(pvModule, pvStartAddress, pvData) {
            SuspectedError = false;
            // A missing clock counts as suspect, as does one before ValnelixEpoch or more than one
            // day past the current UTC time.
            SuspectedError = pvClock == null || pvClock.Value < GlobalSettings.ValnelixEpoch || pvClock.Value > DateTime.Now.ToUniversalTime().AddDays(1);
            PreEswR07 = pvOldDateFormat;
            YearMonthMinute = pvClock;
		}

        #endregion

        #region properties
        public ushort BlockNr{
            get{
                // This is computed on every read rather than stored, so it always follows
                // FlashAddress.
                return PowerLogFlash.FlashAddressToBlockNumber(FlashAddress);
            }
        }

        /// <summary>
        /// This can be null, and in that case the constructor has already set SuspectedError to
        /// true.
        /// </summary>
        public PWClockInfo YearMonthMinute { get; private set; }

        public bool SuspectedError { get; private set; }
        #endregion

        public bool PreEswR07 { get; private set; }
	}
}
