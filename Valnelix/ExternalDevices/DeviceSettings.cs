using System;
using System.Drawing;

namespace Valnelix.ExternalDevices
{
    #region EventArgs
    /// <summary>
    /// Containst translated response and the raw response.
    /// </summary>
    public class ExternalDeviceResponseParsedEventArgs : EventArgs
    {

        /// <summary>
        /// Gets when this event occured.
        /// </summary>
        public DateTime Timestamp { get; internal set; }

        /// <summary>
        /// Response
        /// </summary>
        public ExternalDeviceResponse Response { get; set; }

        /// <summary>
        /// ExternalDeviceResponseParsedEventArgs constructor
        /// </summary>
        public ExternalDeviceResponseParsedEventArgs()
            : this(null)
        {

        }

        /// <summary>
        /// ExternalDeviceResponseParsedEventArgs constructor
        /// </summary>
        /// <param name="response"></param>
        public ExternalDeviceResponseParsedEventArgs(ExternalDeviceResponse response)
        {
            // Timestamp is when the args were created, not when the data arrived.
            Timestamp = DateTime.Now;
            Response = response;
        }
    }

    /// <summary>
    /// Contains raw external device data.
    /// </summary>
    public class ExternalDeviceDataLoggedEventArgs : EventArgs
    {
        /// <summary>
        /// Data
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Color of text
        /// </summary>
        public System.Drawing.Color Color { get; set; }


        /// <summary>
        /// ExternalDeviceDataLoggedEventArgs constructor
        /// </summary>
        public ExternalDeviceDataLoggedEventArgs()
            : this(string.Empty, Color.Black)
        {

        }

        /// <summary>
        /// ExternalDeviceDataLoggedEventArgs constructor
        /// </summary>
        /// <param name="text"></param>
        public ExternalDeviceDataLoggedEventArgs(string text)
            : this(text, Color.Black)
        {

        }
        /// <summary>
        /// ExternalDeviceDataLoggedEventArgs constructor
        /// </summary>
        /// <param name="text"></param>
        /// <param name="color"></param>
        public ExternalDeviceDataLoggedEventArgs(string text, System.Drawing.Color color)
        {
            // Colour only affects how log output is shown.
            this.Text = text;
            this.Color = color;
        }
    }
    #endregion


    public class DeviceSettings
    {
        public DeviceSettings()
        {

        }


    }
}
