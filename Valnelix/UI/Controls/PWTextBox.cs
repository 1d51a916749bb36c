using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using Valnelix.Util;

namespace Valnelix.UI.Controls {
	/// <summary>
	/// TextBox that records itself as the focused control, owns a tab order and takes part in key
	/// bubbling.
	/// </summary>
	public class PWTextBox : System.Windows.Forms.TextBox, IBubbleEvent, ITabOrder {
		private bool _firstTimeInit = true;
		private TabOrder _tabOrder;

		public TabOrder GetTabOrder() {
			return _tabOrder;
		}

		public PWTextBox() {
			this.VisibleChanged += new System.EventHandler(this.PWTextBox_VisibleChanged);
			this.GotFocus += new System.EventHandler(this.PWTextBox_GotFocus);
			this.Click += new System.EventHandler(this.PWTextBox_Click);

			// This call is required by the designer.
			InitializeComponent();
		}

		protected override void OnPaint(PaintEventArgs e) {
			// Set on every paint so the background stays grey for as long as ReadOnly is true.
			this.BackColor = this.ReadOnly ? Color.LightGray : SystemColors.Window;
			base.OnPaint(e);
		}

		void PWTextBox_Click(object sender, EventArgs e) {

		}

		void PWTextBox_GotFocus(object sender, EventArgs e) {
			TabOrder.FocusedControl = this;
		}

		/// <summary>
		/// A true firsttime creates this control's own tab order and translates its texts.
		/// </summary>
		public virtual void Init(bool firsttime) {
			if (firsttime) {
				_tabOrder = new TabOrder(this);
				PWTranslator.TranslateControls(this);
			}
		}

		public Boolean IsDesignerHosted {
			get {
				return this.IsControlDesignerHosted(this);
			}
		}

		/// <summary>
		/// Walks up the parent chain. It is true if any ancestor is sited in design mode.
		/// </summary>
		public bool IsControlDesignerHosted(Control ctrl) {
			if (ctrl != null) {
				if (ctrl.Site != null && ctrl.Site.DesignMode) {
					return true;
				} else {
					return IsControlDesignerHosted(ctrl.Parent);
				}
			}
			return false;
		}

		private void PWTextBox_VisibleChanged(object sender, System.EventArgs e) {
			// At design time the tab order and translation are never set up.
			if (IsDesignerHosted) {
				return;
			}
			if (this.Visible) {
				// The flag is cleared after the first show, so every later show passes false.
				Init(_firstTimeInit);
				_firstTimeInit = false;
			}
		}

		#region BubleEvent implementations
		public void AddTopKeyDownHandler(KeyEventHandler handler) {
			BubbleEvent.AddTopKeyDownHandler(this, handler);
		}

		public void Bubble_KeyDown(KeyEventArgs e) {
			// Runs the normal key handling only if an earlier handler has not already handled the
			// key.
			if (!e.Handled) {
				base.OnKeyDown(e);
			}
		}

		public void AddTopKeyUpHandler(KeyEventHandler handler) {
			BubbleEvent.AddTopKeyUpHandler(this, handler);
		}

		public void Bubble_KeyUp(KeyEventArgs e) {
			if (!e.Handled) {
				base.OnKeyUp(e);
			}
		}

		public void AddTopKeyPressHandler(KeyPressEventHandler handler) {
			BubbleEvent.AddTopKeyPressHandler(this, handler);
		}

		public void Bubble_KeyPress(KeyPressEventArgs e) {
			if (!e.Handled) {
				base.OnKeyPress(e);
			}
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
			// BubbleEvent gets the first chance at command keys. A true result consumes the key
			// and skips base handling.
			if (BubbleEvent.ProcessCmdKey(this, ref msg, keyData)) {
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}
		#endregion
		#region Component Designer generated code

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private System.ComponentModel.IContainer components;

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
		}

		#endregion

	}
}
