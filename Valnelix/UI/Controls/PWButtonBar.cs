using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// A bar of image buttons. A click on any button on it, also on one nested in another control
    /// on the bar (e.g. the buttons of a PWCloseBar), raises ButtonPressed with that button as
    /// sender; handlers tell the buttons apart by Tag or Name.
    /// </summary>
    public class PWButtonBar : PWUserControl
    {
        [Description("Raised when a button on the bar is clicked; the sender is the button."), Category("Action")]
        public event EventHandler ButtonPressed;

        public PWButtonBar()
        {
            DoubleBuffered = true;
            ControlAdded += new ControlEventHandler(Bar_ControlAdded);
        }

        private void Bar_ControlAdded(object sender, ControlEventArgs e)
        {
            HookButtons(e.Control);
        }

        /// <summary>
        /// Hooks the control if it is a button, and every button inside it, now and when added
        /// later.
        /// </summary>
        private void HookButtons(Control ctrl)
        {
            if (ctrl is PWImageControl || ctrl is ButtonBase)
            {
                ctrl.Click -= new EventHandler(Button_Click);
                ctrl.Click += new EventHandler(Button_Click);
            }
            ctrl.ControlAdded -= new ControlEventHandler(Bar_ControlAdded);
            ctrl.ControlAdded += new ControlEventHandler(Bar_ControlAdded);
            foreach (Control child in ctrl.Controls)
            {
                HookButtons(child);
            }
        }

        private void Button_Click(object sender, EventArgs e)
        {
            if (ButtonPressed != null)
            {
                ButtonPressed(sender, e);
            }
        }
    }
}
