namespace Valnelix.IO.Commands.Interfaces
{
    /// <summary>
    /// A command received from the device: its code and the parsing of its data.
    /// </summary>
    public interface ICommand
    {
        string CommandNumber { get; }
        void ParseData();
    }
}
