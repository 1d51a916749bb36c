using System.Diagnostics;
using System.Windows.Forms;

namespace Valnelix.UI.Controls {
	/// <summary>
	/// Check box that underlines itself when focused and passes key events through BubbleEvent.
	/// </summary>
	public class PWCheckBox : CheckBox, IBubbleEvent, ITabOrder {
		private System.ComponentModel.IContainer components = null;
		private	bool		_firstTimeInit = true;
		private	TabOrder	_tabOrder;

		#region IDisposable Members
		

		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion IDisposable Members

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify: contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.SuspendLayout();
			// 
			// PWCheckBox
			// 
			this.ResumeLayout(false);

		}
		#endregion Component Designer generated code

		#region ITabOrder Members
		
		public TabOrder GetTabOrder() {
			return _tabOrder;
		}

		#endregion

		public PWCheckBox() {
			#region Event handlers (= useful undocumented events)
			this.VisibleChanged +=new System.EventHandler(PWCheckBox_VisibleChanged);
			this.GotFocus += new System.EventHandler(this.PWCheckBox_GotFocus);
			this.Leave += new System.EventHandler(this.PWCheckBox_Leave);
			#endregion

			InitializeComponent();
		} // end constructor

		#region members

		protected override void OnPaint(PaintEventArgs pevent) {
			base.OnPaint(pevent);
			// The underline is drawn 2 px above the bottom edge in ForeColor, only while focused
			// and only when BubbleEvent.ShowFocus is set.
			if(this.Focused && BubbleEvent.ShowFocus) {	
				// Underline the focused control
				System.Drawing.Pen pn = new System.Drawing.Pen(this.ForeColor);
				int y = this.Height - 2;
				pevent.Graphics.DrawLine(pn, 0, y, this.Width, y);
				pn.Dispose();
			}
		} // end func

		private void PWCheckBox_GotFocus(object sender, System.EventArgs e) {
			// Forces an immediate repaint so the focus underline is redrawn.
			Refresh(); // Repaint
			// Records this box as the globally focused control.
			TabOrder.FocusedControl = this;
		}

		private void PWCheckBox_Leave(object sender, System.EventArgs e) {
			Refresh(); // Repaint
		}

		/// <summary>
		/// When firsttime is true, creates the tab order and translates child controls. Overrides
		/// should call the base to keep this.
		/// </summary>
		public virtual void Init(bool firsttime) {
			if(firsttime) {
				_tabOrder = new TabOrder(this);
				PWTranslator.TranslateControls(this);
			}
		}

		public bool IsDesignerHosted {
			get {
				return IsControlDesignerHosted(this);
			} // end getter
		} // end prop

		/// <summary>
		/// Walks up the parent chain, because design mode is reported only on the sited control. It
		/// returns false after reaching the top without finding one.
		/// </summary>
		public bool IsControlDesignerHosted(Control ctrl) {
			if (ctrl != null) {
				if (ctrl.Site != null && ctrl.Site.DesignMode == true) {
					return true;
				}
				else {
					return IsControlDesignerHosted(ctrl.Parent);
				}
			}
			return false;
		}

		private void PWCheckBox_VisibleChanged(object sender, System.EventArgs e) {
			// Skipped in the designer, so Init never runs at design time.
			if(IsDesignerHosted) {
				return;
			}
			if(Visible) {
				Init(_firstTimeInit);
				_firstTimeInit = false;
			}
				
		}
		#endregion members

		#region IBubbleEvent Members

		public void AddTopKeyDownHandler(KeyEventHandler handler) {
			BubbleEvent.AddTopKeyDownHandler(this,handler);
		}

		/// <summary>
		/// Raises the KeyDown event of this control unless the event has already been handled.
		/// </summary>
		/// <param name="e">KeyEventArgs instance with the original event information</param>
		public void Bubble_KeyDown(KeyEventArgs e) {
			if(!e.Handled) {
				this.OnKeyDown(e);
			}
		}

		public void AddTopKeyUpHandler(KeyEventHandler handler) {
			BubbleEvent.AddTopKeyUpHandler(this,handler);
		}

		/// <summary>
		/// Raises the KeyUp event of this control unless the event has already been handled.
		/// </summary>
		/// <param name="e">KeyEventArgs instance with the original event information</param>
		public void Bubble_KeyUp(KeyEventArgs e) {
			if(!e.Handled) {
				this.OnKeyUp(e);
			}
		}

		public void AddTopKeyPressHandler(KeyPressEventHandler handler) {
			BubbleEvent.AddTopKeyPressHandler(this,handler);
		}

		/// <summary>
		/// Raises the KeyPress event of this control unless the event has already been handled.
		/// </summary>
		/// <param name="e">KeyPressEventArgs instance with the original event information</param>
		public void Bubble_KeyPress(KeyPressEventArgs e) {
			if(!e.Handled) {
				this.OnKeyPress(e);
			}
		}
		/// <summary>
		/// Process all key and alas keys.
		/// </summary>
		/// <param name="msg">Message to process</param>
		/// <param name="keyData">Key data associated with the message</param>
		/// <returns>
		/// True if the message is proccessed, and false otherwise
		/// </returns>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
			// Call generic handler
			if(BubbleEvent.ProcessCmdKey(this,ref msg, keyData)) {
				// BubbleEvent gets the key first. When it returns true, base processing is
				// skipped.
				return true;
			}
			
			// Call base handler
			return base.ProcessCmdKey(ref msg, keyData);
		}

		#endregion
	} // end class
} // end namespace
