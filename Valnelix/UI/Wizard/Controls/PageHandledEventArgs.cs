using System.ComponentModel;

namespace Valnelix.UI.Wizard.Controls
{
    /// <summary>
    /// Data of a page's OnShow; a HandledEventArgs, so handlers may take either.
    /// </summary>
    public class PageHandledEventArgs : HandledEventArgs
    {
    }
}
