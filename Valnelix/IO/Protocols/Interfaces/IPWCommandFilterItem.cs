using System;

namespace Valnelix.IO.Protocols.Interfaces
{
    /// <summary>
    /// A reply a sent command waits for: the command interface and what to do with it.
    /// </summary>
    public interface IPWCommandFilterItem
    {
        Type CommandInterface { get; }
        void Invoke(IReceivableCommand pvCommand);
    }
}
