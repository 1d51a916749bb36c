using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Utilities
{
    /// <summary>
    /// The protocol a firmware version speaks.
    /// </summary>
    public class PWSupportedProtocols
    {
        public PWComplexVersion DefaultVersion { get; private set; }

        internal PWSupportedProtocols(PWComplexVersion pvDefaultVersion)
        {
            DefaultVersion = pvDefaultVersion;
        }
    }
}
