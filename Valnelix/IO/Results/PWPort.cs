namespace Valnelix.IO.Results
{
    /// <summary>
    /// A port on which a stick answered, with the stack status it gave.
    /// </summary>
    public class PWPort
    {
        public string Identifier { get; private set; }
        public PWStackStatusResult StackStatus { get; private set; }

        internal PWPort(string pvIdentifier, PWStackStatusResult pvStackStatus)
        {
            Identifier = pvIdentifier;
            StackStatus = pvStackStatus;
        }
    }
}
