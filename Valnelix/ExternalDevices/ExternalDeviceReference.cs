namespace Valnelix.ExternalDevices
{
    /// <summary>
    /// Reference to an external device.
    /// </summary>
    public class ExternalDeviceReference
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public object Type { get; set; }
        /// <summary>
        /// Gets or sets the name of the bus address.
        /// </summary>
        /// <value>The name of the bus address.</value>
        public byte BusAddress { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalDeviceReference"/> class.
        /// </summary>
        public ExternalDeviceReference()
            : this(0, null, null)
        {

        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalDeviceReference"/> class.
        /// </summary>
        /// <param name="busAddress">The bus address.</param>
        public ExternalDeviceReference(byte busAddress)
            : this(busAddress, null, null)
        {

        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalDeviceReference"/> class.
        /// </summary>
        /// <param name="busAddress">The bus address.</param>
        /// <param name="type">The type.</param>
        public ExternalDeviceReference(byte busAddress, object type)
            : this(busAddress, type, null)
        {

        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalDeviceReference"/> class.
        /// </summary>
        /// <param name="busAddress">The bus address.</param>
        /// <param name="type">The type.</param>
        /// <param name="name">The name.</param>
        public ExternalDeviceReference(byte busAddress, object type, string name)
        {
            // All shorter constructors route here, so the defaults are bus address 0 with a null
            // type and a null name. Type is stored as object and never checked.
            this.BusAddress = busAddress;
            this.Type = type;
            this.Name = name;
        }

    }
}
