/*
 * Declares two interfaces, one for accepting key down, up and press events and registering
 * top-level handlers for them, one for exposing a TabOrder, plus a delegate for tab page changes.
 */
using System.Windows.Forms;

namespace Valnelix.UI
{
    public interface IBubbleEvent
    {
        void Bubble_KeyDown(KeyEventArgs e);
        void Bubble_KeyUp(KeyEventArgs e);
        void Bubble_KeyPress(KeyPressEventArgs e);
        void AddTopKeyDownHandler(KeyEventHandler handler);
        void AddTopKeyUpHandler(KeyEventHandler handler);
        void AddTopKeyPressHandler(KeyPressEventHandler handler);
    }


    public interface ITabOrder
    {
        TabOrder GetTabOrder();
    }

}

namespace Valnelix.UI.Controls
{

    public delegate void SelectedTabPageChangeEventHandler(object sender, TabPageChangeEventArgs e);

}
