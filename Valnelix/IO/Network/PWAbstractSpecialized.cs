using Valnelix.IO.Commands;
using Valnelix.IO.Data;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Network
{
    /// <summary>
    /// The requests and data that only one kind of module has. A module gets its specialized
    /// interface from its type (PWModuleInterface.Specialized).
    /// </summary>
    public abstract class PWAbstractSpecialized
    {
        public PWModuleInterface Module { get; private set; }

        protected PWAbstractSpecialized(PWModuleInterface pvModule)
        {
            Module = pvModule;
        }

        internal virtual void LoadData(PWModuleData pvData)
        {
        }

        internal virtual void SaveData(PWModuleData pvData)
        {
        }

        /// <summary>
        /// Creates the request T for this module, sets its parameters and queues it.
        /// </summary>
        internal ulong Send<T>(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, params object[] pvParameters) where T : ISendableCommand
        {
            Module.NetworkInterface.ThrowCommandCheck(true, false);
            ISendableCommand command = PWCommandFactory.Instance.CreateSendableCommand<T>(Module);
            command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            if (pvParameters.Length > 0)
                command.SetExtraParameters(pvParameters);
            command.RequestProtocol.Enqueue(Module.NetworkInterface);
            return command.CommandHandle;
        }
    }
}
