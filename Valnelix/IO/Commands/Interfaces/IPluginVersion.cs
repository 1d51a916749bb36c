using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Commands.Interfaces
{
    /// <summary>
    /// The version of a command implementation.
    /// </summary>
    public interface IPluginVersion
    {
        PWSimpleVersion Version { get; }
    }
}
