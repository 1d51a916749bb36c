using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.UI.Controls;
using Valnelix.UI.Forms;
using Valnelix.UI.Wizard.Controls;

namespace Valnelix.UI.Wizard.Forms
{
    /// <summary>
    /// Window of a wizard: a list of steps on the left, the current page at the right, a status
    /// line and the navigation buttons below. Pages are added with AddPage in their order; Next
    /// goes to the following page that is not hidden (or to the page's NextPageName), Back to the
    /// page shown before. The pages say which buttons are enabled; Cancel, Finish, Close and Help
    /// only raise events for the derived form to handle.
    /// </summary>
    public class WizardForm : PWForm
    {
        [Flags]
        public enum NavigationButtons
        {
            None = 0,
            Back = 1,
            /// <summary>
            /// Previous is the same bit as Back, so both names test and set one button.
            /// </summary>
            Previous = Back,
            Next = 2,
            Cancel = 4,
            Finish = 8,
            Close = 16,
            Scan = 32
        }

        /// <summary>
        /// Pages added with Location left at Point.Empty go here with PageSize, so they overlap and
        /// only the one in front is seen.
        /// </summary>
        private static readonly Point PageLocation = new Point(237, 128);
        private static readonly Size PageSize = new Size(500, 270);

        [Description("Raised when Cancel or Close is pressed."), Category("Action")]
        public event EventHandler CancelPressed;
        [Description("Raised when Finish is pressed."), Category("Action")]
        public event EventHandler FinishPressed;
        [Description("Raised when Help is pressed."), Category("Action")]
        public event EventHandler HelpPressed;
        [Description("Raised when the licence link is clicked."), Category("Action")]
        public event LinkLabelLinkClickedEventHandler LicenseClicked;

        private List<PWWizardPage> _pages = new List<PWWizardPage>();
        private Stack<PWWizardPage> _history = new Stack<PWWizardPage>();
        private PWWizardPage _current;
        /// <summary>
        /// Until a page is shown, only Cancel is offered.
        /// </summary>
        private NavigationButtons _enabledButtons = NavigationButtons.Cancel;
        private bool _shown;
        private int _activity;

        private PWPanel pnTop;
        private Label lbTitle;
        private PWPanel pnIndicator;
        private Label lbStatus;
        private Label lbActivity;
        private PWPanel pnBottom;
        private PWTextButton btBack;
        private PWTextButton btNext;
        private PWTextButton btScan;
        private PWTextButton btCancel;
        private PWTextButton btFinish;
        private PWTextButton btClose;
        private PWTextButton btHelp;
        private LinkLabel lkLicense;
        protected Label lbVersion;

        public WizardForm()
        {
            InitializeComponent();
            Shown += new EventHandler(WizardForm_Shown);
        }

        private PWTextButton NewButton(string name, string title, int x)
        {
            PWTextButton bt = new PWTextButton();
            bt.Name = name;
            bt.Title = title;
            bt.Location = new Point(x, 14);
            bt.Click += new EventHandler(Button_Click);
            pnBottom.Controls.Add(bt);
            return bt;
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            pnTop = new PWPanel();
            pnTop.BackgroundImage = Calberix.calberix_center_bar_80;
            pnTop.BackgroundImageLayout = ImageLayout.Stretch;
            pnTop.Dock = DockStyle.Top;
            pnTop.Height = 80;
            pnTop.Name = "pnTop";
            lbTitle = new Label();
            lbTitle.AutoSize = true;
            lbTitle.BackColor = Color.Transparent;
            lbTitle.Font = new Font(Util.FontName, 16f, FontStyle.Bold);
            lbTitle.Location = new Point(20, 24);
            lbTitle.Name = "lbTitle";
            pnTop.Controls.Add(lbTitle);

            pnIndicator = new PWPanel();
            pnIndicator.Location = new Point(20, PageLocation.Y);
            pnIndicator.Size = new Size(200, 300);
            pnIndicator.Name = "pnIndicator";

            lbStatus = new Label();
            lbStatus.AutoSize = false;
            lbStatus.Location = new Point(PageLocation.X, 410);
            lbStatus.Size = new Size(460, 40);
            lbStatus.Name = "lbStatus";
            lbActivity = new Label();
            lbActivity.AutoSize = false;
            lbActivity.Location = new Point(705, 410);
            lbActivity.Size = new Size(20, 20);
            lbActivity.Name = "lbActivity";

            pnBottom = new PWPanel();
            pnBottom.BackgroundImage = Calberix.calberix_center_bar_80;
            pnBottom.BackgroundImageLayout = ImageLayout.Stretch;
            pnBottom.Dock = DockStyle.Bottom;
            pnBottom.Height = 80;
            pnBottom.Name = "pnBottom";
            btHelp = NewButton("btHelp", "{Help}", 20);
            btBack = NewButton("btBack", "{Back}", 237);
            btNext = NewButton("btNext", "{Next}", 333);
            btScan = NewButton("btScan", "{Scan}", 429);
            btFinish = NewButton("btFinish", "{Finish}", 333);
            btCancel = NewButton("btCancel", "{Cancel}", 525);
            btClose = NewButton("btClose", "{Close}", 621);
            lbVersion = new Label();
            lbVersion.AutoSize = true;
            lbVersion.BackColor = Color.Transparent;
            lbVersion.Location = new Point(20, 56);
            lbVersion.Name = "lbVersion";
            lkLicense = new LinkLabel();
            lkLicense.AutoSize = true;
            lkLicense.BackColor = Color.Transparent;
            lkLicense.Location = new Point(120, 56);
            lkLicense.Name = "lkLicense";
            lkLicense.Text = "{License agreement}";
            lkLicense.LinkClicked += new LinkLabelLinkClickedEventHandler(lkLicense_LinkClicked);
            pnBottom.Controls.Add(lbVersion);
            pnBottom.Controls.Add(lkLicense);

            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(742, 548);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(pnIndicator);
            Controls.Add(lbStatus);
            Controls.Add(lbActivity);
            Controls.Add(pnBottom);
            Controls.Add(pnTop);
            Name = "WizardForm";
            ResumeLayout(false);
            ShowButtons();
        }

        /// <summary>
        /// True while the pages are shown once out of sight, so that each page has loaded
        /// before the wizard first goes to it; pages raise no OnShow meanwhile.
        /// </summary>
        internal bool Preloading { get; private set; }

        [Browsable(false)]
        public WizardData WizardData { get; set; }

        /// <summary>
        /// Set by the derived form when its work is done.
        /// </summary>
        [Browsable(false)]
        public bool Finished { get; set; }

        /// <summary>
        /// The line under the page; codes in braces are translated.
        /// </summary>
        [Browsable(false)]
        public string Status
        {
            get { return lbStatus.Text; }
            set
            {
                if (InvokeRequired)
                {
                    // Invoke waits, so the label is set before the setter returns on the calling
                    // thread.
                    Invoke(new MethodInvoker(delegate { Status = value; }));
                    return;
                }
                lbStatus.Text = _T(value);
            }
        }

        [Browsable(false)]
        public NavigationButtons EnabledNavigationButtons
        {
            get { return _enabledButtons; }
            set
            {
                // The field is set before marshalling, so the getter gives the new value at once
                // even though the buttons change later.
                _enabledButtons = value;
                if (InvokeRequired)
                    BeginInvoke(new MethodInvoker(ShowButtons));
                else
                    ShowButtons();
            }
        }

        /// <summary>
        /// The text of the current page's step.
        /// </summary>
        [Browsable(false)]
        public string CurrentIndicatorTitle
        {
            // GetIndicatorLabel gives a detached Label when no step has this index, so for such a
            // page the setter changes nothing on screen.
            get { return _current == null ? null : GetIndicatorLabel(_current.PageIndex).Text; }
            set
            {
                if (_current != null)
                    GetIndicatorLabel(_current.PageIndex).Text = value;
            }
        }

        public void AddPage(PWWizardPage page)
        {
            page.Wizard = this;
            // Preloading is on while the new page is hidden, as in Preload.
            Preloading = true;
            page.Visible = false;
            Preloading = false;
            // A page that set its own Location keeps it and its own size.
            if (page.Location == Point.Empty)
            {
                page.Location = PageLocation;
                page.Size = PageSize;
            }
            _pages.Add(page);
            Controls.Add(page);
            BuildIndicator();
            // WizardForm_Shown preloads the pages added before the form is shown; later ones are
            // preloaded here.
            if (_shown)
                Preload(page);
        }

        /// <summary>
        /// Saves what the wizard made; derived wizards override it.
        /// </summary>
        public virtual bool Save()
        {
            return true;
        }

        public void GotoPage(string name)
        {
            PWWizardPage page = _pages.Find(delegate(PWWizardPage p) { return p.Name == name; });
            if (page != null)
                GotoPage(page);
        }

        /// <summary>
        /// Hides the current page (it goes on the Back history) and shows page.
        /// </summary>
        public void GotoPage(PWWizardPage page)
        {
            // A null page (no next page) or the current page changes nothing and pushes nothing on
            // the history.
            if (page == null || page == _current)
                return;
            PWWizardPage previous = _current;
            if (previous != null)
            {
                _history.Push(previous);
                previous.Visible = false;
            }
            ShowPage(page);
        }

        private void ShowPage(PWWizardPage page)
        {
            // _current must be set before GetNextPage, which reads it to choose between Next and
            // Finish.
            _current = page;
            NavigationButtons buttons = NavigationButtons.Cancel;
            if (_history.Count > 0)
                buttons |= NavigationButtons.Back;
            buttons |= GetNextPage() != null ? NavigationButtons.Next : NavigationButtons.Finish;
            EnabledNavigationButtons = buttons;
            ShowIndicator();
            // Pages may share one location, so the new page is brought over the others.
            page.BringToFront();
            page.Visible = true;
        }

        /// <summary>
        /// The page Next goes to: the current page's NextPageName, or the next page in order that
        /// is not hidden.
        /// </summary>
        private PWWizardPage GetNextPage()
        {
            if (_current == null)
                return null;
            // NextPageName overrides the order and may name a hidden page; an unknown name gives
            // null, so Finish is offered instead.
            if (!String.IsNullOrEmpty(_current.NextPageName))
                return _pages.Find(delegate(PWWizardPage p) { return p.Name == _current.NextPageName; });
            for (int i = _pages.IndexOf(_current) + 1; i < _pages.Count; i++)
            {
                if (!_pages[i].Hidden)
                    return _pages[i];
            }
            return null;
        }

        /// <summary>
        /// Goes to the next page unless the current page cancels it in BeforeNextPage (a page may
        /// go elsewhere itself there).
        /// </summary>
        public void ToNextPage()
        {
            if (_current == null)
                return;
            PWWizardPage current = _current;
            // MayGoNext may go to another page itself; when it has, the wizard does not navigate a
            // second time.
            if (!current.MayGoNext() || _current != current)
                return;
            GotoPage(GetNextPage());
        }

        public void ToLastPage()
        {
            if (_pages.Count > 0)
                GotoPage(_pages[_pages.Count - 1]);
        }

        /// <summary>
        /// Back to the page shown before the current one.
        /// </summary>
        public void GoBack()
        {
            if (_history.Count == 0)
                return;
            // The page left here is not pushed, so the history only holds pages left going
            // forward.
            PWWizardPage previous = _history.Pop();
            _current.Visible = false;
            ShowPage(previous);
        }

        /// <summary>
        /// Shows that the network is busy; cntr counts the messages. Returns cntr.
        /// </summary>
        public int ShowActivity(int cntr)
        {
            if (InvokeRequired)
            {
                // Returns at once; the light flips later on the UI thread.
                BeginInvoke(new MethodInvoker(delegate { ShowActivity(cntr); }));
                return cntr;
            }
            _activity++;
            // Each call flips the light: odd counts are green, even counts transparent.
            lbActivity.BackColor = (_activity % 2) == 0 ? Color.Transparent : Color.LimeGreen;
            return cntr;
        }

        private void ShowButtons()
        {
            btBack.Visible = (_enabledButtons & NavigationButtons.Back) != 0;
            btNext.Visible = (_enabledButtons & NavigationButtons.Next) != 0;
            btScan.Visible = (_enabledButtons & NavigationButtons.Scan) != 0;
            btCancel.Visible = (_enabledButtons & NavigationButtons.Cancel) != 0;
            // Finish sits where Next does (x 333), so it shows only while Next is hidden.
            btFinish.Visible = (_enabledButtons & NavigationButtons.Finish) != 0 && !btNext.Visible;
            btClose.Visible = (_enabledButtons & NavigationButtons.Close) != 0;
        }

        private void BuildIndicator()
        {
            pnIndicator.Controls.Clear();
            List<int> indexes = new List<int>();
            foreach (PWWizardPage page in _pages)
            {
                // Hidden pages get no step, and pages sharing a PageIndex share one. E.g. indexes
                // 0, 1, 1, 2 give three labels at y 0, 24 and 48.
                if (page.Hidden || indexes.Contains(page.PageIndex))
                    continue;
                indexes.Add(page.PageIndex);
                Label lb = new Label();
                lb.AutoSize = true;
                lb.Name = "lbStep" + page.PageIndex;
                lb.Tag = page.PageIndex;
                lb.Text = _T(page.IndicatorText);
                lb.Location = new Point(0, 24 * (indexes.Count - 1));
                pnIndicator.Controls.Add(lb);
            }
            ShowIndicator();
        }

        private Label GetIndicatorLabel(int index)
        {
            foreach (Label lb in pnIndicator.Controls)
            {
                // Every label here comes from BuildIndicator and carries an int Tag.
                if ((int)lb.Tag == index)
                    return lb;
            }
            return new Label();
        }

        private void ShowIndicator()
        {
            foreach (Label lb in pnIndicator.Controls)
            {
                bool current = _current != null && (int)lb.Tag == _current.PageIndex;
                lb.Font = new Font(Util.FontName, 9.75f, current ? FontStyle.Bold : FontStyle.Regular);
            }
        }

        private void Preload(PWWizardPage page)
        {
            // Showing and then hiding a page makes it load before the wizard first goes to it; the
            // current page or a visible page needs none.
            if (page == _current || page.Visible)
                return;
            Preloading = true;
            try
            {
                page.Visible = true;
                page.Visible = false;
            }
            finally
            {
                Preloading = false;
            }
        }

        private void WizardForm_Shown(object sender, EventArgs e)
        {
            // Set before preloading so that pages added from here on are preloaded by AddPage.
            _shown = true;
            lbTitle.Text = Text;
            // Iterates over a copy, so an AddPage during preloading does not break the loop.
            foreach (PWWizardPage page in _pages.ToArray())
                Preload(page);
            // The first page is shown even if hidden, unless a page was already shown.
            if (_current == null && _pages.Count > 0)
                GotoPage(_pages[0]);
        }

        private void Button_Click(object sender, EventArgs e)
        {
            if (sender == btNext || sender == btScan)
                ToNextPage();
            else if (sender == btBack)
            {
                // The current page can refuse going back.
                if (_current == null || _current.MayGoBack())
                    GoBack();
            }
            else if (sender == btFinish)
            {
                if (FinishPressed != null)
                    FinishPressed(this, e);
            }
            else if (sender == btCancel || sender == btClose)
            {
                // Cancel and Close raise the same event.
                if (CancelPressed != null)
                    CancelPressed(this, e);
            }
            else if (sender == btHelp)
            {
                if (HelpPressed != null)
                    HelpPressed(this, e);
            }
        }

        private void lkLicense_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (LicenseClicked != null)
                LicenseClicked(this, e);
        }
    }
}
