using System;

namespace Valnelix.ExternalDevices.Protocols.MeterBus
{
    /// <summary>
    /// Reads meter status bits from an eight-byte block. Each flag tests one bit of one byte. For
    /// example, HardwareError is bit value 2 of byte 0, so a byte 0 of 0x02 reads true and every
    /// other flag in that byte reads false. Bytes 2, 6 and 7 are kept but no flag reads them. The
    /// getters index RawData directly, so if RawData is replaced with an array shorter than six
    /// bytes, the flags on the higher bytes throw when read.
    /// </summary>
    public class StatusFlags
    {
        /// <summary>
        /// Gets or sets the raw data.
        /// </summary>
        /// <value>The raw data.</value>
        public byte[] RawData { get; set; }
        /// <summary>
        /// Gets a value indicating whether [eeprom CRC error].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [eeprom CRC error]; otherwise, <c>false</c>.
        /// </value>
        public bool EepromCrcError{ get { return (RawData[0] & 1) == 1; } } 
        /// <summary>
        /// Gets a value indicating whether [hardware error].
        /// </summary>
        /// <value><c>true</c> if [hardware error]; otherwise, <c>false</c>.</value>
        public bool HardwareError { get { return (RawData[0] & 2) == 2; } }
        /// <summary>
        /// Gets a value indicating whether [date not set].
        /// </summary>
        /// <value><c>true</c> if [date not set]; otherwise, <c>false</c>.</value>
        public bool DateNotSet { get { return (RawData[0] & 4) == 4; } }
        /// <summary>
        /// Gets a value indicating whether [time not set].
        /// </summary>
        /// <value><c>true</c> if [time not set]; otherwise, <c>false</c>.</value>
        public bool TimeNotSet { get { return (RawData[0] & 8) == 8; } }
        /// <summary>
        /// Gets a value indicating whether [two element meter].
        /// </summary>
        /// <value><c>true</c> if [two element meter]; otherwise, <c>false</c>.</value>
        public bool TwoElementMeter { get { return (RawData[0] & 16) == 16; } }
        /// <summary>
        /// Gets a value indicating whether [single phase meter].
        /// </summary>
        /// <value><c>true</c> if [single phase meter]; otherwise, <c>false</c>.</value>
        public bool SinglePhaseMeter { get { return (RawData[0] & 32) == 32; } }
        /// <summary>
        /// Gets a value indicating whether [active energy].
        /// </summary>
        /// <value><c>true</c> if [active energy]; otherwise, <c>false</c>.</value>
        public bool ActiveEnergy { get { return (RawData[0] & 64) == 64; } }
        /// <summary>
        /// Gets a value indicating whether [reactive energy].
        /// </summary>
        /// <value><c>true</c> if [reactive energy]; otherwise, <c>false</c>.</value>
        public bool ReactiveEnergy { get { return (RawData[0] & 128) == 128; } }
        /// <summary>
        /// Gets a value indicating whether [U1 missing].
        /// </summary>
        /// <value><c>true</c> if [U1 missing]; otherwise, <c>false</c>.</value>
        public bool U1Missing { get { return (RawData[1] & 1) == 1; } }
        /// <summary>
        /// Gets a value indicating whether [U2 missing].
        /// </summary>
        /// <value><c>true</c> if [U2 missing]; otherwise, <c>false</c>.</value>
        public bool U2Missing { get { return (RawData[1] & 2) == 2; } }
        /// <summary>
        /// Gets a value indicating whether [U3 missing].
        /// </summary>
        /// <value><c>true</c> if [U3 missing]; otherwise, <c>false</c>.</value>
        public bool U3Missing { get { return (RawData[1] & 4) == 4; } }
        /// <summary>
        /// Gets a value indicating whether [negative power element1].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [negative power element1]; otherwise, <c>false</c>.
        /// </value>
        public bool NegativePowerElement1 { get { return (RawData[3] & 128) == 128; } }
        /// <summary>
        /// Gets a value indicating whether [negative power element2].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [negative power element2]; otherwise, <c>false</c>.
        /// </value>
        public bool NegativePowerElement2 { get { return (RawData[4] & 1) == 1; } }
        /// <summary>
        /// Gets a value indicating whether [negative power element3].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [negative power element3]; otherwise, <c>false</c>.
        /// </value>
        public bool NegativePowerElement3 { get { return (RawData[4] & 2) == 2; } }
        /// <summary>
        /// Gets a value indicating whether [negative power total].
        /// </summary>
        /// <value><c>true</c> if [negative power total]; otherwise, <c>false</c>.</value>
        public bool NegativePowerTotal { get { return (RawData[4] & 4) == 4; } }
        /// <summary>
        /// Gets a value indicating whether this instance is connected to neutral.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is connected to neutral; otherwise, <c>false</c>.
        /// </value>
        public bool PhaseConnectedToNeutral { get { return (RawData[4] & 16) == 16; } }
        /// <summary>
        /// Gets a value indicating whether [primary load profile energy valeus].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [primary load profile energy valeus]; otherwise, <c>false</c>.
        /// </value>
        public bool PrimaryLoadProfileEnergyValues { get { return (RawData[5] & 16) == 16; } }
        /// <summary>
        /// Gets a value indicating whether [primary isntrumentation and maximum demand values].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [primary isntrumentation and maximum demand values]; otherwise, <c>false</c>.
        /// </value>
        public bool PrimaryInstrumentationAndMaximumDemandValues { get { return (RawData[5] & 32) == 32; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusFlags"/> class.
        /// </summary>
        public StatusFlags()
        {
            // Default state: all eight bytes are zero, so every flag reads false.
            RawData = new Byte[8];
            RawData.ToString();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="StatusFlags"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public StatusFlags(byte[] data)
        {
            // Always allocate the full eight bytes. Flags on bytes past the end of the input then
            // read false instead of throwing.
            RawData = new byte[8];
            // Input longer than eight bytes is cut to its first eight. Shorter input fills from
            // byte 0 and the rest stays zero. For example, a two-byte array sets only bytes 0 and
            // 1, so all flags from byte 3 onward read false.
            if (data.Length > 8) Array.Copy(data, RawData, 8);
            else if (data.Length <= 8) Array.Copy(data, RawData, data.Length);
        }
        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Lists every flag in declaration order, with a comma after each one except the last.
            // A new flag needs its own line here, or it will not show up in the output.
            string str = "\r\nStatusFlags {\r\n";
            str += "\tEepromCrcError: " + EepromCrcError + ",\r\n";
            str += "\tHardwareError: " + HardwareError + ",\r\n";
            str += "\tDateNotSet: " + DateNotSet + ",\r\n";
            str += "\tTimeNotSet: " + TimeNotSet + ",\r\n";
            str += "\tTwoElementMeter: " + TwoElementMeter + ",\r\n";
            str += "\tSinglePhaseMeter: " + SinglePhaseMeter + ",\r\n";
            str += "\tActiveEnergy: " + ActiveEnergy + ",\r\n";
            str += "\tReactiveEnergy: " + ReactiveEnergy + ",\r\n";
            str += "\tU1Missing: " + U1Missing + ",\r\n";
            str += "\tU2Missing: " + U2Missing + ",\r\n";
            str += "\tU3Missing: " + U3Missing + ",\r\n";
            str += "\tNegativePowerElement1: " + NegativePowerElement1 + ",\r\n";
            str += "\tNegativePowerElement2: " + NegativePowerElement2 + ",\r\n";
            str += "\tNegativePowerElement3: " + NegativePowerElement3 + ",\r\n";
            str += "\tNegativePowerTotal: " + NegativePowerTotal + ",\r\n";
            str += "\tPhaseConnectedToNeutral: " + PhaseConnectedToNeutral + ",\r\n";
            str += "\tPrimaryLoadProfileEnergyValues: " + PrimaryLoadProfileEnergyValues + ",\r\n";
            str += "\tPrimaryInstrumentationAndMaximumDemandValues: " + PrimaryInstrumentationAndMaximumDemandValues + "\r\n";
            str += "}";
            return str;
        }
    }
}
