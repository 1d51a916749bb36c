using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
namespace Valnelix.UI.Forms
{

    /// <summary>
    /// Base form that translates its controls and builds the tab order on first show, and passes
    /// bubbled key events to the form's own key handlers.
    /// </summary>
    public class PWForm : Form, Valnelix.Util.ITranslate, IBubbleEvent, ITabOrder
    {
        public delegate string TranslateTextHandler(string name, string code);
        private IContainer components;
        private bool _firstTimeInit = true;
        private TabOrder _tabOrder;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        [Description("Raised when a control needs translated."), Category("Action")]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new ComponentResourceManager(typeof(PWForm));
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(292, 55);
            DoubleBuffered = true;
            Font = new Font(Util.FontName, 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            Icon = (Icon)(resources.GetObject("$this.Icon"));
            Name = "PWForm";
            Text = "PWForm";
            FormClosing += new FormClosingEventHandler(PWForm_FormClosing);
            VisibleChanged += new EventHandler(PWForm_VisibleChanged);
            ResumeLayout(false);
        }

        /// <summary>
        /// Built on first request and then kept, so later calls return the same TabOrder.
        /// </summary>
        public TabOrder GetTabOrder()
        {
            if (_tabOrder == null)
            {
                _tabOrder = new TabOrder(this);
            }
            return _tabOrder;
        }

        public PWForm()
        {
            InitializeComponent();
            Icon = Calberix.calberix;
            GotFocus += new EventHandler(PWForm_GotFocus);
            SetStyle(System.Windows.Forms.ControlStyles.UserPaint | System.Windows.Forms.ControlStyles.AllPaintingInWmPaint | System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
			DoubleBuffered = true;
        }

		private void PWForm_GotFocus(object sender, EventArgs e)
		{
			// Records this form as the focused control whenever the form itself gets focus.
			TabOrder.FocusedControl = this;
		}

        #region IBubbleEvent Members

        public void AddTopKeyDownHandler(System.Windows.Forms.KeyEventHandler handler)
        {
            BubbleEvent.AddTopKeyDownHandler(this, handler);
        }
        public void AddTopKeyUpHandler(System.Windows.Forms.KeyEventHandler handler)
        {
            BubbleEvent.AddTopKeyUpHandler(this, handler);
        }

        /// <summary>
        /// Raises the form's KeyDown only when no earlier handler has marked the event handled; the
        /// KeyUp and KeyPress versions follow the same rule.
        /// </summary>
        public void Bubble_KeyDown(KeyEventArgs e)
        {
            if (!e.Handled)
                base.OnKeyDown(e);
        }

        public void Bubble_KeyUp(KeyEventArgs e)
        {
            if (!e.Handled)
                base.OnKeyUp(e);
        }
        #endregion

        #region IBubbleEvent Members

        public void AddTopKeyPressHandler(KeyPressEventHandler handler)
        {
            BubbleEvent.AddTopKeyPressHandler(this, handler);
        }

        public void Bubble_KeyPress(KeyPressEventArgs e)
        {
            if (!e.Handled)
                base.OnKeyPress(e);
        }

        #endregion

        public string _T(string code)
        {
            return PWTranslator._T(this, code);
        }

        public string _T(string nmspace, string code)
        {
            return PWTranslator._T(nmspace, code);
        }

        public string _F(string code, params object[] arg)
        {
            return PWTranslator._F(this, code, arg);
        }
        /// <summary>
        /// Tab order and translation are set up only on the first call; with false this base does
        /// nothing, so overrides put per-show work there.
        /// </summary>
        public virtual void Init(bool firsttime)
        {
            if (!firsttime)
                return;
            GetTabOrder();
            PWTranslator.TranslateControls(this);
        }
        /// <summary>
        /// Runs on FormClosing. Removing a freshly created delegate works because delegates compare
        /// by target and method.
        /// </summary>
        public virtual void Exit()
        {
            GotFocus -= new EventHandler(PWForm_GotFocus);
        }

        private void PWForm_VisibleChanged(object sender, EventArgs e)
        {
            // Before the first visible show, hiding does nothing; after it, every show or hide
            // calls Init(false).
            if (_firstTimeInit)
            {
                if (Visible)
                {
                    Init(true);
					Focus();
                    _firstTimeInit = false;
                    // Focus goes to the form first, then to the first tab-order control if there
                    // is one.
                    Control c = GetTabOrder().FirstInTabOrder;
					if(c != null)
					{
						c.Focus();	
					}
                }
            }
            else
            {
                Init(false);
            }
        }

        public bool IsDesignerHosted
        {
            get
            {
                return IsControlDesignerHosted(this);
            }
        }

        /// <summary>
        /// Walks up the parent chain; true if any sited ancestor is in design mode, false once the
        /// chain ends.
        /// </summary>
        public bool IsControlDesignerHosted(Control ctrl)
        {
            if (ctrl != null)
            {
                if (ctrl.Site != null)
                {
                    if (ctrl.Site.DesignMode)
                        return true;
                    else
                        return IsControlDesignerHosted(ctrl.Parent);
                }
                else
                    return IsControlDesignerHosted(ctrl.Parent);
            }
            return false;
        }

        private void PWForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Exit();
        }
    }
}
