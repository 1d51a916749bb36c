namespace Valnelix.ExternalDevices.Protocols.MeterBus
{
    /// <summary>
    /// Plain holder for one record: the raw bytes, the information fields and extensions taken from
    /// them, and the decoded Data. Nothing is filled or checked here. Every array stays null until
    /// a caller sets it. Data is a public field, not a property like the other members, so code
    /// that looks only at properties will not see it.
    /// </summary>
    public class DataRecord
    {
        /// <summary>
        /// Gets or sets the raw data.
        /// </summary>
        /// <value>The raw data.</value>
        public byte[] RawData { get; set; }
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public object Data;
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public DataRecordType Type { get; set; }
        /// <summary>
        /// Gets or sets the data information.
        /// </summary>
        /// <value>The data information.</value>
        public byte[] DataInformation { get; set; }

        /// <summary>
        /// Gets or sets the data information field.
        /// </summary>
        /// <value>The data information field.</value>
        public byte DataInformationField { get; set; }
        /// <summary>
        /// Gets or sets the data information field extension.
        /// </summary>
        /// <value>The data information field extension.</value>
        public byte[] DataInformationFieldExtension { get; set; }
        /// <summary>
        /// Gets or sets the value information.
        /// </summary>
        /// <value>The value information.</value>
        public byte[] ValueInformation { get; set; }
        /// <summary>
        /// Gets or sets the value information field.
        /// </summary>
        /// <value>The value information field.</value>
        public byte ValueInformationField { get; set; }
        /// <summary>
        /// Gets or sets the value information field extension.
        /// </summary>
        /// <value>The value information field extension.</value>
        public byte[] ValueInformationFieldExtension { get; set; }
        /// <summary>
        /// Gets or sets the record data.
        /// </summary>
        /// <value>The record data.</value>
        public byte[] RecordData { get; set; }
    }
}
