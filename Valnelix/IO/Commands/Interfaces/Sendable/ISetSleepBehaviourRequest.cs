using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Sets how long a sleeping module stays awake and sleeps.
    /// </summary>
    public interface ISetSleepBehaviourRequest : ISendableCommand
    {
    }
}
