/*
 * A base sub-page panel that stretches a fixed image across its bottom bar, stores a title for a
 * parent panel to show, and lets that parent ask through CheckMayLeave whether the page may be
 * left.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
    public partial class PWSubPanel : PWUserControl
    {
        private string topTitle;

        public delegate bool MayLeaveHandler();

        [Description("The title displayed on the parent pannel top")]
        [DefaultValue("Title")]
        [Category("Text")]
        public string Title
        {
            get { return topTitle; }    
            set { topTitle = value; }
        }

        public PWSubPanel()
        {
            InitializeComponent();             
            
            this.pnBottom.BackgroundImage = Calberix.calberix_center_bar_80;

        }

        public event MayLeaveHandler MayLeave;

        /// <summary>
        /// With no handler attached this returns true, so the page can be left; with several
        /// handlers, the result of the last one invoked is returned.
        /// </summary>
        public bool CheckMayLeave()
        {
            if (this.MayLeave != null)
                return this.MayLeave();

            return true;
        }


    }
}
