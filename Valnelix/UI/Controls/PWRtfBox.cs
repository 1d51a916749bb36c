using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// Read-only rich text box for the texts of wizard pages and help; a text "{rtf:...}" is a
    /// translation code that PWTranslator replaces.
    /// </summary>
    public class PWRtfBox : RichTextBox
    {
        public PWRtfBox()
        {
            ReadOnly = true;
            BorderStyle = BorderStyle.None;
            Font = Util.Font;
        }
    }
}
