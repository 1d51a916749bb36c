namespace Valnelix.IO.Results.Flash
{
    /// <summary>
    /// A result that is filled from flash entries read from a module.
    /// </summary>
    public abstract class PWReadFlashResult : PWCommandResult
    {
        internal abstract void ParseAndAddData(PWFlashEntry pvEntry);
    }
}
