using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// Radio button in the font of the other PW controls.
    /// </summary>
    public class PWRadioButton : RadioButton
    {
        public PWRadioButton()
        {
            Font = Util.Font;
        }
    }
}
