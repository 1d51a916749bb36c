using System;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// Data of SelectedTabPageChangeEventHandler.
    /// </summary>
    public class TabPageChangeEventArgs : EventArgs
    {
    }
}
