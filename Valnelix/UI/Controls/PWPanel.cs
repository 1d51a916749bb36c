using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// Panel of the skinned windows: double buffered, so stretched background images don't
    /// flicker.
    /// </summary>
    public class PWPanel : Panel
    {
        public PWPanel()
        {
            DoubleBuffered = true;
        }
    }
}
