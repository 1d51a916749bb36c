namespace Valnelix.ExternalDevices
{
    /// <summary>
    /// Represents the base class for a external energy meter.
    /// </summary>
    public class ExternalMeter
    {
        /// <summary>
        /// Gets the unique identifier.
        /// </summary>
        /// <value>The unique identifier.</value>
        public string GUId { get; protected set; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }
                /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public virtual MeterSettings Settings { get; protected set; }
        /// <summary>
        /// Tag.
        /// </summary>
        /// <value>The tag.</value>
        public object Tag { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalMeter"/> class.
        /// </summary>
        /// <param name="guid">The unique identifier.</param>
        protected ExternalMeter(string guid)
        {
            // The identifier is fixed when the object is built, and only derived classes can
            // replace it through the protected setter. No null or format check is made here.
            GUId = guid;
        }
    }
}
