using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using Valnelix.UI;
using Valnelix.Util;

namespace Valnelix.UI.Controls {
	public class PWComboBox : ComboBox, IBubbleEvent, ITabOrder {
		private TabOrder _tabOrder;
		private bool _firstTimeInit = true;

		/// <summary>
		/// Created lazily on first request, with this combo box as owner.
		/// </summary>
		public TabOrder GetTabOrder() {
			if (_tabOrder == null) {
				_tabOrder = new TabOrder(this);
			}
			return _tabOrder;
		}
		public PWComboBox() {
			this.VisibleChanged += new System.EventHandler(this.PWComboBox_VisibleChanged);
			this.GotFocus += new System.EventHandler(this.PWComboBox_GotFocus);
			// KeyPress is passed on to BubbleEvent.
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.PWComboBox_KeyPress);

			// This call is required by the designer.
			InitializeComponent();

			// Add any initialization after the InitializeComponent() call
			this.ValueMember = "DataValue";
			// These are the default binding members. Data and SetItems with a dictionary switch
			// ValueMember to "Key".
			this.DisplayMember = "Title";
			this.Font = new Font(Util.FontName, 8.25f, FontStyle.Regular);
		}

		private void PWComboBox_KeyPress(object sender, KeyPressEventArgs e) {
			BubbleEvent.Event_KeyPress(this, e);
		}


		void PWComboBox_GotFocus(object sender, EventArgs e) {
			TabOrder.FocusedControl = this;
		}

		/// <summary>
		/// Only translation happens here. The tab order comes from GetTabOrder.
		/// </summary>
		public virtual void Init(bool firsttime) {
			if (firsttime) {
				PWTranslator.TranslateControls(this);
			}
		}

		public Boolean IsDesignerHosted {
			get {
				return this.IsControlDesignerHosted(this);
			}
		}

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
		private void PWComboBox_VisibleChanged(object sender, EventArgs e) {
			if (IsDesignerHosted) {
				return;
			}
			if (this.Visible) {
				Init(_firstTimeInit);
				_firstTimeInit = false;
			}
		}

		#region BubleEvent implementations
		public void AddTopKeyDownHandler(KeyEventHandler handler) {
			BubbleEvent.AddTopKeyDownHandler(this, handler);
		}

		public void Bubble_KeyDown(KeyEventArgs e) {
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
		#region Data Interface
		/// <summary>
		/// The items must be PWItem for the cast to succeed. Returns null while nothing is
		/// selected.
		/// </summary>
		public PWItem SelectedItem {
			get {
				if (SelectedIndex >= 0) {
					return (PWItem)base.SelectedItem;
				} else {
					return null;
				}
			}
			set {
				if (value == null) {
					SelectedIndex = -1;
				} else {
					// Selects by DataValue through SelectItem, so a PWItem that is not in the list
					// leaves the selection unchanged.
					SelectItem(value.DataValue);
				}
			}
		}
		/// <summary>
		/// Searches from the end, so the last match wins. Strings match by text and enums by their
		/// int value. Other values match only by reference, since == on object compares references.
		/// </summary>
		public int SelectValue(Object value) {
			int i;
			for (i = Items.Count - 1; i >= 0; i--) {
				if (Items[i] is string ? Items[i].Equals(value) : (value is string && ((PWItem)Items[i]).DataValue.ToString() == value.ToString()) ||
					(value is Enum && ((PWItem)Items[i]).DataValue is Enum && ((int)((PWItem)Items[i]).DataValue == (int)value)) ||
					((PWItem)Items[i]).DataValue == value) {
					base.SelectedItem = Items[i];
					break;
				}
			}
			// If nothing matched, i is -1, so the selection is cleared and -1 is returned.
			this.SelectedIndex = i;
			return i;
		}

		public object SelectedValue {
			get {
				if (SelectedIndex >= 0) {
					return base.SelectedItem is string ? base.SelectedItem : SelectedItem.DataValue;
				} else {
					return null;
				}
			}
			set {
				SelectValue(value);
			}
		}
		public IList<PWItem> Data {
			set {
				// Sorted is kept false so the list shows in the given order.
				DataSource = value;
				this.ValueMember = "Key";
				this.DisplayMember = "Title";
				this.Sorted = false;
			}
			get { return (IList<PWItem>)this.DataSource; }
		}
		/// <param name="items">Een verzameling van te selecteren items</param>
		public void SetItems(IList<string> items) {
			// DataSource is cleared first because Items cannot be changed while a data source is
			// bound. The items become plain strings, not PWItem.
			this.DataSource = null;
			this.ValueMember = null;
			this.DisplayMember = null;
			this.Items.Clear();
			foreach (string item in items) {
				this.Items.Add(item);
			}
		}
		public void SetItems(IDictionary<string,string> items){
			this.DataSource = null;
			this.Items.Clear();
			// Each key becomes the item's value and each value its display title.
			var list = new List<PWItem>(items.Count);
			PWItem pwi;
			foreach (var kvp in items) {
				pwi = new PWItem(kvp.Key, kvp.Value);
				list.Add(pwi);
			}
			this.DataSource = list;
			this.ValueMember = "Key";
			this.DisplayMember = "Title";
			this.Sorted = false;
		}
		/// <summary>
		/// Get the text of the selected item
		/// </summary>
		public string SelectedText {
			get {
				if (SelectedIndex >= 0) {
					return SelectedItem.Title;
				} else {
					return null;
				}
			}
		}
		/// <summary>
		/// Select the item with data-value equal to argument <code>data</code>
		/// </summary>
		/// <param name="data">The data by which to select the item</param>
		/// <returns>index of the selected item.</returns>
		public Int32 SelectItem(Object data) {
			// Matches by reference, or by equal value when both are int. The last match wins. If
			// nothing matches, -1 is returned and the current selection is left as it is.
			int i;
			for (i = Items.Count - 1; i >= 0; i--) {
				if (((PWItem)Items[i]).DataValue == data || (data is int && ((PWItem)Items[i]).DataValue is int && (((int)((PWItem)Items[i]).DataValue) == ((int)data)))) {
					base.SelectedItem = Items[i];
					this.SelectedIndex = i;
					break;
				}
			}
			return i;
		}
		#endregion
		#region Overloads

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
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
			if (disposing && components != null) {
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
