using System;

namespace Valnelix.Dal
{
    /// <summary>
    /// A firmware image for a module and the state of its update (download, preparation,
    /// activation). Made for a module, it becomes the module's FirmwareUpdate.
    /// </summary>
    public class PWFirmwareUpdate
    {
        public PWModule Module;
        public string HardwareType = "";
        /// <summary>Date of the new firmware, as PWModule.FirmwareDate gives it ("yyyy-MM-dd").</summary>
        public string FirmwareDate = "";
        public string ImagePath;
        public int ImageSize;
        protected DateTime? _imageTimeStamp;

        public bool NeedsImage;
        public bool ReadyForActivate;
        public bool ReadyForReset;
        public bool IsActivated;
        public bool IsReset;
        public bool IsSkipped;
        public bool WasSwitchedOff;
        public bool ValidationFailed;
        public int Progress;
        public string Phase = "";
        public int FailedCount;
        public int BootLoadAbortCount;
        public TimeSpan Duration;

        public PWFirmwareUpdate(PWModule mod)
        {
            Module = mod;
            mod.FirmwareUpdate = this;
        }

        public PWFirmwareUpdate(PWModule mod, string hwversion, string fwversion, string imagepath, int imagesize)
            : this(mod)
        {
            // Keyed as PWPortal.FirmwareFiles keys the downloaded images: "{type}_{hwversion}".
            HardwareType = string.Format("{0}_{1}", mod.Type, hwversion);
            FirmwareDate = fwversion;
            ImagePath = imagepath;
            ImageSize = imagesize;
        }

        /// <summary>Build time of the image; the subclass reads it from the image file.</summary>
        public virtual DateTime? ImageTimeStamp
        {
            get { return _imageTimeStamp; }
        }

        /// <summary>The module runs this firmware, or a newer one.</summary>
        public bool IsUpToDate
        {
            get { return string.CompareOrdinal(Module.FirmwareDate, FirmwareDate) >= 0; }
        }
    }
}
