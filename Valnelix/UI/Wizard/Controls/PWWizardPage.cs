using System;
using System.ComponentModel;
using Valnelix.UI.Controls;
using Valnelix.UI.Wizard.Forms;

namespace Valnelix.UI.Wizard.Controls
{
    /// <summary>
    /// A page of a WizardForm. OnShow is raised when the page is shown and when it is hidden
    /// (handlers look at Visible); BeforeNextPage and BeforePreviousPage may cancel a move.
    /// </summary>
    public class PWWizardPage : PWUserControl
    {
        public delegate void PageHandledEventHandler(object sender, PageHandledEventArgs e);
        public delegate void PageCancelEventHandler(object sender, CancelEventArgs e);

        [Description("Raised when the page is shown or hidden."), Category("Action")]
        public event PageHandledEventHandler OnShow;
        [Description("Raised before the wizard moves on from this page; may cancel."), Category("Action")]
        public event PageCancelEventHandler BeforeNextPage;
        [Description("Raised before the wizard goes back from this page; may cancel."), Category("Action")]
        public event PageCancelEventHandler BeforePreviousPage;

        public PWWizardPage()
        {
            VisibleChanged += new EventHandler(PWWizardPage_VisibleChanged);
        }

        /// <summary>
        /// The wizard that shows the page; AddPage sets it.
        /// </summary>
        [Browsable(false)]
        public WizardForm Wizard { get; set; }

        /// <summary>
        /// The text of the page's step in the wizard's step list.
        /// </summary>
        [Category("Wizard")]
        public string IndicatorText { get; set; }

        /// <summary>
        /// The step the page belongs to; pages with one index share a step.
        /// </summary>
        [Category("Wizard")]
        public int PageIndex { get; set; }

        /// <summary>
        /// A hidden page has no step of its own and Next passes it by; it is reached by name.
        /// </summary>
        [Category("Wizard")]
        public bool Hidden { get; set; }

        /// <summary>
        /// With a name, Next goes to that page instead of the following one.
        /// </summary>
        [Category("Wizard")]
        public string NextPageName { get; set; }

        private void PWWizardPage_VisibleChanged(object sender, EventArgs e)
        {
            if (IsDesignerHosted || (Wizard != null && Wizard.Preloading))
                return;
            if (OnShow != null)
                OnShow(this, new PageHandledEventArgs());
        }

        /// <summary>
        /// False when a handler cancels the move to the next page.
        /// </summary>
        internal bool MayGoNext()
        {
            CancelEventArgs e = new CancelEventArgs();
            if (BeforeNextPage != null)
                BeforeNextPage(this, e);
            return !e.Cancel;
        }

        internal bool MayGoBack()
        {
            CancelEventArgs e = new CancelEventArgs();
            if (BeforePreviousPage != null)
                BeforePreviousPage(this, e);
            return !e.Cancel;
        }
    }
}
