using System;
using System.Windows.Forms;

namespace Valnelix.UI.Controls {
	/// <summary>
	/// DateTimePicker with the same focus tracking, init-on-show and key bubbling as PWTextBox.
	/// </summary>
	public class PWDateTimePicker : DateTimePicker, IBubbleEvent, ITabOrder {
		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
		}
		#endregion
		private System.ComponentModel.IContainer components;

		private TabOrder _tabOrder;
		private bool _firstTimeInit = true;

		public TabOrder GetTabOrder() {
			return _tabOrder;
		}

		public PWDateTimePicker() {
			// This call is required by the designer.
			InitializeComponent();

			// Add any initialization after the InitializeComponent() call
			this.VisibleChanged += new System.EventHandler(this.PWDateTimePicker_VisibleChanged);
			this.GotFocus += new System.EventHandler(this.PWDateTimePicker_GotFocus);
		}

		public virtual void Init(bool firsttime) {
			if (firsttime) {
				// Unlike PWTextBox, the tab order is owned by the parent. The owner is null if
				// there is no parent yet.
				_tabOrder = new TabOrder(this.Parent);
			}
		}

		private void PWDateTimePicker_GotFocus(object sender, System.EventArgs e) {
			TabOrder.FocusedControl = this;
		}

		private void PWDateTimePicker_VisibleChanged(object sender, System.EventArgs e) {
			// No init happens inside the designer.
			if (IsDesignerHosted) {
				return;
			}
			if (this.Visible) {
				// Only the first visible change can pass the initial flag, because it is cleared
				// right after.
				Init(_firstTimeInit);
				_firstTimeInit = false;
			}
		}


		public Boolean IsDesignerHosted {
			get {
				return this.IsControlDesignerHosted(this);
			}
		}

		/// <summary>
		/// True if this control or any ancestor is sited in design mode.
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

		#region BubleEvent implementations
		public void AddTopKeyDownHandler(KeyEventHandler handler) {
			BubbleEvent.AddTopKeyDownHandler(this, handler);
		}

		public void Bubble_KeyDown(KeyEventArgs e) {
			// Base key handling runs only for keys not yet handled.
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
		#endregion
	}
}
