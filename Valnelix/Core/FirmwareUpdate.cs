using System;
using System.IO;
using Valnelix.Dal;
using System.Xml.Serialization;
using Valnelix.Util;
using Valnelix.IO.Utilities;

namespace Valnelix.Core
{
    /// <summary>
    /// Info about firmware update (image)
    /// </summary>
    public class FirmwareUpdate : PWFirmwareUpdate
    {
        #region Construction
        public FirmwareUpdate(PWModule mod) : base(mod)
        {
        }

        public FirmwareUpdate(PWModule mod, string hwversion, string fwversion, string imagepath, int imagesize)
            : base(mod, hwversion, fwversion, imagepath, imagesize)
        {
        }
        #endregion

        #region Data Members
        public override DateTime? ImageTimeStamp
        {
            get
            {
                if (!_imageTimeStamp.HasValue)
                    return ReadImageTimeStamp();
                return _imageTimeStamp;
            }
        }
        #endregion

        #region Methods

        #region Helpers
        /// <summary>
        /// Get timestamp from firmware image
        /// </summary>
        DateTime? ReadImageTimeStamp()
        {
            var Epoch = Constant.VALNELIX_EPOCH;

            // A cached timestamp is reused only when it lies after the Valnelix epoch; anything at
            // or before it is discarded and read again.
            if (_imageTimeStamp.HasValue && _imageTimeStamp.Value > Epoch)
                return _imageTimeStamp;

            _imageTimeStamp = null;

            // check if there is an image corresponding with this instance
            if (string.IsNullOrEmpty(ImagePath) || !File.Exists(ImagePath))
            {
                // Falls back to the portal's known firmware file for this hardware type,
                // overwriting ImagePath with that file's path.
                if (!PWPortal.FirmwareFiles.TryGetValue(HardwareType, out ImagePath) || !File.Exists(ImagePath))
                {
                    return null;
                }
            }

            FileStream fs = null;
            // Any failure while opening or parsing the image yields null, leaving the timestamp
            // unset so a later call retries.
            try
            {
                fs = new FileStream(ImagePath, FileMode.Open, FileAccess.Read);
                if (!fs.CanRead) return null;

                return _imageTimeStamp = PWHexEncoding.ReadTimestampFromStream(fs);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Closes the stream on every path, including the early return when it cannot be
                // read.
                if (fs != null)
                    fs.Close();
            }
            return null;
        }
        #endregion

        #endregion
    }
}
