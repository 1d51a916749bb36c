/*
 * A TreeView that takes part in the BubbleEvent top-level key chain and locks the PWMenu context
 * menu while a node label is being edited. The first time it becomes visible outside the designer,
 * it sets up its tab order and translation. One Timer serves two deferred actions, chosen by
 * _tmcmd: DelayEdit starts editing the selected node after 200 ms, and EnableEditLater, called
 * after every finished label edit, sets LabelEdit back to true after 500 ms. OnBeforeLabelEdit
 * saves the enabled menu items in _enabledItems, and a cancelled or finished edit restores them,
 * so the two steps must stay paired.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Valnelix.UI.Controls;
namespace Valnelix.UI.Controls
{
    public class PWTreeView : TreeView, IBubbleEvent, ITabOrder
    {
        private System.ComponentModel.IContainer components;
        private Timer tmDelayedEdit;

        public PWTreeView()
        {
            // With both styles set, painting goes to an off-screen buffer and the separate
            // background erase is skipped, which reduces flicker when nodes redraw.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            this.VisibleChanged += new EventHandler(PWTreeView_VisibleChanged);
            this.GotFocus += new EventHandler(PWTreeView_GotFocus);
            // The key-down handler is registered through BubbleEvent, not the KeyDown event, so it
            // runs in the shared key-handling chain.
            AddTopKeyDownHandler(new KeyEventHandler(TopKeyDownEventHandler));
            InitializeComponent();

        }

        /// <summary>
        /// The enabled items are saved before every item is switched off, so the same set can be
        /// put back later. base.OnBeforeLabelEdit raises BeforeLabelEdit, and its handlers may
        /// cancel. A cancelled edit never starts, so OnAfterLabelEdit will not run, and the flag
        /// and menu are restored here instead.
        /// </summary>
        protected override void OnBeforeLabelEdit(NodeLabelEditEventArgs e)
        {
            IsEditingLabel = true;
            _enabledItems = PWMenu.GetEnabledItems(this);
            PWMenu.EnableItems(this, PWMenu.ContextMenuItem.None);
            base.OnBeforeLabelEdit(e);
            if (e.CancelEdit)
            {
                IsEditingLabel = false;
                PWMenu.EnableItems(this, _enabledItems);
            }
        }

        /// <summary>
        /// The base handler runs first, and the menu is restored only afterwards. EnableEditLater then
        /// schedules LabelEdit = true after 500 ms.
        /// </summary>
        protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
        {
            base.OnAfterLabelEdit(e);
            IsEditingLabel = false;
            PWMenu.EnableItems(this, _enabledItems);
            // Clears the flag that the timer's delayed-edit step sets before calling BeginEdit.
            IsDelayedEditing = false;
            EnableEditLater();
        }

        private void xPWTreeView_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
        }

        private void xPWTreeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
        }

        private TabOrder _tabOrder;
        private void PWTreeView_GotFocus(object sender, EventArgs e)
        {
            // Records this tree as the focused control on the TabOrder type.
            TabOrder.FocusedControl = this;
        }

        public bool IsEditingLabel { get; private set; }
        /// <summary>
        /// Only a call with firsttime true creates the TabOrder and translates the child controls,
        /// so GetTabOrder returns null until that call has run. Later calls do nothing in this
        /// class.
        /// </summary>
        public virtual void Init(bool firsttime)
        {
            if(firsttime)
            {
                _tabOrder = new TabOrder(this);
                PWTranslator.TranslateControls(this);
            }

        }

        public TabOrder GetTabOrder()
        {
            return _tabOrder;
        }

        public bool IsDesignerHosted
        {
            get
            {
                return IsControlDesignerHosted(this);
            }
        }

        private PWMenu.ContextMenuItem _enabledItems;

        /// <summary>
        /// Walks up the parent chain recursively and returns true as soon as any control's Site is
        /// in design mode. For example, a tree with no site of its own, placed on a form open in
        /// the designer, still returns true.
        /// </summary>
        public bool IsControlDesignerHosted(Control ctrl)
        {
            if (ctrl != null)
            {
                if ((ctrl.Site != null) && ctrl.Site.DesignMode)
                {
                    return true;
                }
                else
                {
                    return IsControlDesignerHosted(ctrl.Parent);
                }
            }
            else
            {
                return false;
            }
        }

        bool _firstTimeInit = true;
        /// <summary>
        /// Only a change to visible triggers Init: Init(true) the first time and Init(false) on
        /// every later show. Hiding does nothing, and the designer is skipped entirely.
        /// </summary>
        private void PWTreeView_VisibleChanged(object sender, EventArgs e)
        {
            if(IsDesignerHosted)
            {
                return;
            }

            if(Visible)
            {
                Init(_firstTimeInit);
                _firstTimeInit = false;
            }
        }

        public void TopKeyDownEventHandler(object sender, KeyEventArgs e)
        {
            // Calls from another thread are re-run synchronously on the control's UI thread before
            // any key logic runs.
            if(this.InvokeRequired)
            {
                Invoke(new KeyEventHandler(TopKeyDownEventHandler), sender, e);
            }
            else
            {
                ExtraKeyEventArgs ev = ExtraKeyEventArgs.GetEventData(e);
                if (ev.Ignore)
                    return;
                // Masking with Keys.KeyCode drops modifier bits, so Shift+Up still matches Up.
                switch (e.KeyData & Keys.KeyCode)
                {
                    case Keys.Prior: 
                    case Keys.Next:
                    case Keys.Left: 
                    case Keys.Up: 
                    case Keys.Right: 
                    case Keys.Down:
                        // Page and arrow keys are always marked Ignore, whether or not a label is
                        // being edited.
                        ev.Ignore = true;
                        return;
                    case Keys.End: 
                    case Keys.Home: 
                        break;
                }
                // Home, End and all other keys reach this test. The event is left unmarked only
                // when a node is selected and not in label edit; otherwise it is marked Ignore.
                if(SelectedNode != null  && !SelectedNode.IsEditing)
                    return;
                ev.Ignore = true;
            }

        }

        public void AddTopKeyDownHandler(KeyEventHandler handler)
        {
            BubbleEvent.AddTopKeyDownHandler(this, handler);
        }

        public void Bubble_KeyDown(KeyEventArgs e)
        {
        }

        #region ITopKeyEvents

        public void AddTopKeyUpHandler(KeyEventHandler handler)
        {
            BubbleEvent.AddTopKeyUpHandler(this, handler);
        }

        public void Bubble_KeyUp(KeyEventArgs e)
        {
        }

        public void AddTopKeyPressHandler(KeyPressEventHandler handler)
        {
            BubbleEvent.AddTopKeyPressHandler(this, handler);
        }

        public void Bubble_KeyPress(KeyPressEventArgs e)
        {
        }

        #endregion
        public bool IsDelayedEditing { get; private set;}
        /// <summary>
        /// Shares the timer with EnableEditLater, and only the last command set before a tick runs.
        /// A DelayEdit call inside the 500 ms window replaces a pending re-enable. The tick edits
        /// SelectedNode at that moment.
        /// </summary>
        public void DelayEdit(TreeNode nd)
        {
            _tmcmd = 0;
            _nodeToeEdit = nd;
            tmDelayedEdit.Interval = 200;
            tmDelayedEdit.Start();
        }

        public void EnableEditLater()
        {
            _tmcmd = 1;
            tmDelayedEdit.Interval = 500;
            tmDelayedEdit.Start();
        }
        TreeNode _nodeToeEdit;
        int _tmcmd;
        /// <summary>
        /// The timer is stopped first, so each Start gives exactly one tick.
        /// </summary>
        private void tmDelayedEdit_Tick(object sender, EventArgs e)
        {
            tmDelayedEdit.Stop();
            switch (_tmcmd)
            {
                case 0: //0 is delayed edit
                    IsDelayedEditing = true;
                    try
                    {
                        // If no node is selected or BeginEdit throws, the catch clears
                        // IsDelayedEditing again.
                        this.SelectedNode.BeginEdit();
                    }
                    catch
                    {
                        IsDelayedEditing = false;
                    }
                    break;
                case 1: //1 is enable edit again
                    LabelEdit = true;
                    break;
            }
        }

        /// <summary>
        /// The timer was created with components as its container, so disposing components disposes
        /// the timer as well.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tmDelayedEdit = new Timer(this.components);
            this.SuspendLayout();
            // 
            // tmDelayedEdit
            // 
            this.tmDelayedEdit.Tick += new EventHandler(this.tmDelayedEdit_Tick);
            // 
            // PWTreeView
            // 
            this.LineColor = Color.Black;
            this.ResumeLayout(false);
        }

    }
}
