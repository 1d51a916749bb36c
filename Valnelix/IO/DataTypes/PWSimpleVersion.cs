using System;

namespace Valnelix.IO.DataTypes
{
    /// <summary>
    /// Define a version consisting of two parts : Major.Minor
    /// </summary>
    public class PWSimpleVersion
    {
        /// <summary>
        /// Major version part
        /// </summary>
        public Int32 Major { get; private set; }

        /// <summary>
        /// Minor version part
        /// </summary>
        public Int32 Minor { get; private set; }

        /// <summary>
        /// String argument should follow the 'major.minor' pattern, where both major and minor are integers : e.g. 1.3, 10.2, 9.1
        /// </summary>
        /// <param name="version">Version, as string. Follow the X.Y pattern, where X and Y are integers</param>
        public PWSimpleVersion(string version)
        {
            // Exactly one dot is required, so "1", "1.2.3" and "" are rejected.
            string[] split = version.Split('.');
            if (split.Length == 2)
            {
                try
                {
                    // A value too large for Int32 throws OverflowException, which this catch does
                    // not turn into ArgumentException.
                    this.Major = Int32.Parse(split[0]);
                    this.Minor = Int32.Parse(split[1]);
                }
                catch (FormatException)
                {
                    throw new ArgumentException("Version format invalid. Argument should consist of 2 integers seperated by a . char");
                }
            }
            else
            {
                throw new ArgumentException("Version format invalid. Argument should consist of 2 integers seperated by a . char");
            }
        }

        /// <summary>
        /// Create a new simple version object. No restrictions on the value of the major/minor parameters
        /// </summary>
        public PWSimpleVersion(int pvMajor, int pvMinor)
        {
            this.Major = pvMajor;
            this.Minor = pvMinor;
        }

        /// <summary>
        /// Equality compares only Major and Minor, so different instances of 1.0 are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            PWSimpleVersion other = obj as PWSimpleVersion;
            if (other == null)
            {
                return false;
            }
            if (this.Major == other.Major && this.Minor == other.Minor)
            {
                return true;
            }
            return false;
        }

        public static bool operator ==(PWSimpleVersion pvVersion1, PWSimpleVersion pvVersion2)
        {
            // If both are null, or both are same instance, return true.
            if (System.Object.ReferenceEquals(pvVersion1, pvVersion2))
            {
                return true;
            }
            // If one is null, but not both, return false.
            if (((object)pvVersion1 == null) || ((object)pvVersion2 == null))
            {
                return false;
            }

            if (pvVersion1.Major == pvVersion2.Major && pvVersion1.Minor == pvVersion2.Minor)
            {
                return true;
            }
            return false;
        }

        public static bool operator !=(PWSimpleVersion pvVersion1, PWSimpleVersion pvVersion2)
        {
            return !(pvVersion1 == pvVersion2);
        }

        /// <summary>
        /// The ordering operators do not check for null, so comparing with a null version throws
        /// NullReferenceException.
        /// </summary>
        public static bool operator >=(PWSimpleVersion pvVersion1, PWSimpleVersion pvVersion2)
        {
            // Major decides first; Minor is compared only when the Majors match, so 2.0 >= 1.9.
            if (pvVersion1.Major > pvVersion2.Major || (pvVersion1.Major == pvVersion2.Major && pvVersion1.Minor == pvVersion2.Minor)
                || (pvVersion1.Major == pvVersion2.Major && pvVersion1.Minor > pvVersion2.Minor))
            {
                return true;
            }
            return false;
        }

        public static bool operator <=(PWSimpleVersion pvVersion1, PWSimpleVersion pvVersion2)
        {
            if (pvVersion1.Major < pvVersion2.Major || (pvVersion1.Major == pvVersion2.Major && pvVersion1.Minor == pvVersion2.Minor)
                || (pvVersion1.Major == pvVersion2.Major && pvVersion1.Minor < pvVersion2.Minor))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Strict: 1.2 &gt; 1.2 is false while 1.2 &gt;= 1.2 is true.
        /// </summary>
        public static bool operator >(PWSimpleVersion pvVersion1, PWSimpleVersion pvVersion2)
        {
            if (pvVersion1.Major > pvVersion2.Major
                || (pvVersion1.Major == pvVersion2.Major && pvVersion1.Minor > pvVersion2.Minor))
            {
                return true;
            }
            return false;
        }

        public static bool operator <(PWSimpleVersion pvVersion1, PWSimpleVersion pvVersion2)
        {
            if (pvVersion1.Major < pvVersion2.Major
                || (pvVersion1.Major == pvVersion2.Major && pvVersion1.Minor < pvVersion2.Minor))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Equal versions give equal hashes; 1.2 and 2.1 also share the hash 3, which Equals still
        /// tells apart.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Major + this.Minor;
        }

        public override string ToString()
        {
            // Produces the same "major.minor" form that the string constructor accepts.
            return this.Major.ToString() + "." + this.Minor.ToString();
        }
    }
}
