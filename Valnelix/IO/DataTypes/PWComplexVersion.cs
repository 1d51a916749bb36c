namespace Valnelix.IO.DataTypes
{
    /// <summary>
    /// The protocol of a device: the base (framing) version and the command group version.
    /// </summary>
    public class PWComplexVersion
    {
        public PWSimpleVersion BaseVersion { get; private set; }

        public PWSimpleVersion CommandVersion { get; private set; }

        /// <summary>
        /// These read through BaseVersion and CommandVersion, so both must be set or they throw
        /// NullReferenceException.
        /// </summary>
        public int BaseMajor
        {
            get { return BaseVersion.Major; }
        }

        public int CommandGroupMajor
        {
            get { return CommandVersion.Major; }
        }

        public int CommandGroupMinor
        {
            get { return CommandVersion.Minor; }
        }

        public PWComplexVersion(PWSimpleVersion pvBaseVersion, PWSimpleVersion pvCommandVersion)
        {
            BaseVersion = pvBaseVersion;
            CommandVersion = pvCommandVersion;
        }

        public override string ToString()
        {
            // String concatenation turns a null version into an empty string, so two null versions
            // give "/".
            return BaseVersion + "/" + CommandVersion;
        }
    }
}
