using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// Base of the skinned controls and panels: translates its texts and builds its tab order on
    /// the first show (Init(true)), calls Init(false) on later shows, and passes bubbled key events
    /// to its own key handlers. Owners call OnHide when they take it off screen and Exit when
    /// the program closes.
    /// </summary>
    public class PWUserControl : UserControl, Valnelix.Util.ITranslate, IBubbleEvent, ITabOrder
    {
        private static ToolTip _toolTip;
        private bool _firstTimeInit = true;
        private bool _initializing;
        private TabOrder _tabOrder;
        private string _toolTipText;

        public PWUserControl()
        {
            VisibleChanged += new System.EventHandler(PWUserControl_VisibleChanged);
            GotFocus += new System.EventHandler(PWUserControl_GotFocus);
        }

        /// <summary>
        /// True while Init runs on a show, so change handlers can tell the code's own changes
        /// from the user's.
        /// </summary>
        [Browsable(false)]
        public bool Initializing
        {
            get { return _initializing; }
        }

        /// <summary>
        /// Text shown when the mouse rests on the control; it is translated with the control.
        /// </summary>
        [Category("Text")]
        [DefaultValue(null)]
        public string ToolTipText
        {
            get { return _toolTipText; }
            set
            {
                _toolTipText = value;
                if (_toolTip == null)
                    _toolTip = new ToolTip();
                _toolTip.SetToolTip(this, value);
            }
        }

        protected Font SmallFont
        {
            get { return new Font(Util.FontName, 7f, FontStyle.Regular); }
        }

        protected Font RealySmallFont
        {
            get { return new Font(Util.FontName, 6f, FontStyle.Regular); }
        }

        public TabOrder GetTabOrder()
        {
            if (_tabOrder == null)
            {
                _tabOrder = new TabOrder(this);
            }
            return _tabOrder;
        }

        /// <summary>
        /// With true, builds the tab order and translates the controls; overrides put their
        /// per-show work around the base call.
        /// </summary>
        public virtual void Init(bool firsttime)
        {
            if (!firsttime)
                return;
            GetTabOrder();
            PWTranslator.TranslateControls(this);
        }

        public virtual void OnHide()
        {
        }

        public virtual void Exit(bool closing)
        {
        }

        public string _T(string code)
        {
            return PWTranslator._T(this, code);
        }

        public string _F(string code, params object[] arg)
        {
            return PWTranslator._F(this, code, arg);
        }

        public bool IsDesignerHosted
        {
            get { return IsControlDesignerHosted(this); }
        }

        public bool IsControlDesignerHosted(Control ctrl)
        {
            if (ctrl != null)
            {
                if (ctrl.Site != null && ctrl.Site.DesignMode)
                    return true;
                return IsControlDesignerHosted(ctrl.Parent);
            }
            return false;
        }

        private void PWUserControl_VisibleChanged(object sender, System.EventArgs e)
        {
            if (IsDesignerHosted || !Visible)
                return;
            _initializing = true;
            try
            {
                Init(_firstTimeInit);
                _firstTimeInit = false;
            }
            finally
            {
                _initializing = false;
            }
        }

        private void PWUserControl_GotFocus(object sender, System.EventArgs e)
        {
            TabOrder.FocusedControl = this;
        }

        #region IBubbleEvent Members

        public void AddTopKeyDownHandler(KeyEventHandler handler)
        {
            BubbleEvent.AddTopKeyDownHandler(this, handler);
        }

        public void AddTopKeyUpHandler(KeyEventHandler handler)
        {
            BubbleEvent.AddTopKeyUpHandler(this, handler);
        }

        public void AddTopKeyPressHandler(KeyPressEventHandler handler)
        {
            BubbleEvent.AddTopKeyPressHandler(this, handler);
        }

        public void Bubble_KeyDown(KeyEventArgs e)
        {
            if (!e.Handled)
                OnKeyDown(e);
        }

        public void Bubble_KeyUp(KeyEventArgs e)
        {
            if (!e.Handled)
                OnKeyUp(e);
        }

        public void Bubble_KeyPress(KeyPressEventArgs e)
        {
            if (!e.Handled)
                OnKeyPress(e);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (BubbleEvent.ProcessCmdKey(this, ref msg, keyData))
                return true;
            return base.ProcessCmdKey(ref msg, keyData);
        }

        #endregion
    }
}
