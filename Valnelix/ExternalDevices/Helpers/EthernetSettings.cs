using System;

namespace Valnelix.ExternalDevices.Helpers
{
    /// <summary>
    /// Connection settings for one Ethernet device. ToIniString writes them out as a single INI
    /// section.
    /// </summary>
    public class EthernetSettings : DeviceSettings
    {
        /// <summary>
        /// Gets or sets the GUID.
        /// </summary>
        /// <value>The GUID.</value>
        public string Guid {get;set;}
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="EthernetSettings"/> is readonly.
        /// </summary>
        /// <value><c>true</c> if read only; otherwise, <c>false</c>.</value>
        public bool ReadOnly { get; set; }
        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the brand.
        /// </summary>
        /// <value>The brand.</value>
        public string Brand { get; set; }
        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>The model.</value>
        public string Model { get; set; }
        /// <summary>
        /// Gets or sets the remarks.
        /// </summary>
        /// <value>The remarks.</value>
        public string Remarks { get; set; }
        /// <summary>
        /// Gets the host.
        /// </summary>
        /// <value>The host.</value>
        public string Host { get; set; }
        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>The port.</value>
        public int Port { get; set; }
        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        /// <value>The socket timeout.</value>
        public int SocketTimeout { get; set; }
        /// <summary>
        /// Gets the host mode.
        /// </summary>
        /// <value>The host mode.</value>
        public string Mode { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EthernetSettings"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public EthernetSettings(string name)
        {
            // Model starts as an empty string rather than null. Brand, Host, Mode and Remarks stay
            // null until set, and string concatenation writes them as empty values in the INI
            // output.
            Name = name;
            Model = "";
        }
        /// <summary>
        /// Converts to an ini string.
        /// </summary>
        /// <returns></returns>
        public string ToIniString()
        {
            // The section header is the device Name. Guid and ReadOnly are not written, so they
            // are lost if settings are rebuilt from this text. SocketTimeout is written under the
            // key Timeout, not under its own name.
            string ini = string.Empty;
            ini += "[" + this.Name + "]\r\n";
            ini += "Brand=" + Brand + "\r\n";			
            ini += "Model=" + Model + "\r\n";
            ini += "Host=" + Host + "\r\n";
            ini += "Port=" + Port + "\r\n";
            ini += "Timeout=" + SocketTimeout + "\r\n";
            ini += "MOde=" + Mode + "\r\n";			
            ini += "Remarks=" + Remarks + "\r\n";
            return ini;
        }
    }
}
