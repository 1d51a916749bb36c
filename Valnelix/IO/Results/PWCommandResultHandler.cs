namespace Valnelix.IO.Results
{
    /// <summary>
    /// Called on every state change of a request.
    /// </summary>
    public delegate void PWCommandResultHandler(object sender, ulong commandHandle, PWCommandResultEventArgs e);
}
