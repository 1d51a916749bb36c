namespace Valnelix.UI
{
    /// <summary>
    /// The sound a PWMessageBox makes when it opens.
    /// </summary>
    public enum PWSound
    {
        /// <summary>
        /// A warning that asks nothing of the user but to read it.
        /// </summary>
        WarningNoAction
    }
}
