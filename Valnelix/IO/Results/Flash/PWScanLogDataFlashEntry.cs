/*
 * A log entry from a scan device, which adds the logged action and the light level. The base
 * constructor runs first, so SuspectedError already reflects the clock when these fields are set.
 */
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.Scan;
namespace Valnelix.IO.Results.Flash {
    public class PWScanLogDataFlashEntry : PWLogDataFlashEntry {

        #region constructor

        internal PWScanLogDataFlashEntry(Network.PWModuleInterface pvModule, uint pvStartAddress, string pvData, PWClockInfo pvClock, bool pvOldDateFormat, PWScanLoggedAction pvLoggedAction, ushort pvLightLevel):base(pvModule, pvStartAddress, pvData, pvClock, pvOldDateFormat) {
            LoggedAction = pvLoggedAction;
            // This gets the same argument as the base PreEswR07, so the two flags always hold the
            // same value.
            DateNotSynced = pvOldDateFormat;
            LightLevel = pvLightLevel;
        }

        #endregion

        #region properties
        public PWScanLoggedAction LoggedAction {
            get;
            private set;
        }

        public ushort LightLevel {
            get;
            private set;
        }

        public bool DateNotSynced {
            get;
            private set;
        }
        #endregion
    }
}
