using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Valnelix.UI {
	/// <summary>
	/// Ordered list of controls for keyboard navigation within an owner. A listed control with a
	/// non-empty order of its own is a nested host.
	/// </summary>
	public class TabOrder {
		/// <summary>
		/// Shared by all instances. It holds the last control that received focus.
		/// </summary>
		static private Control _focusedControl;

		static public Control FocusedControl {
			get { return _focusedControl; }
			set { _focusedControl = value; }
		}

		private Control _owner;
		public TabOrder(Control owner) {
			_owner = owner;
		}

		private List<Control> _taborder = new List<Control>();

		public Int32 Count {
			get {
				return _taborder.Count;
			}
		}

		public Int32 ActiveCount {
			get {
				Int32 n = 0;
				for (int i = 0; i < _taborder.Count; i++) {
					Control c = _taborder[i];
					try {
						if (c == null || c.IsDisposed || !c.Enabled || !c.Visible || (IsHost(c) && ((ITabOrder)c).GetTabOrder().ActiveCount == 0)) {
							continue;
						}
						++n;
					} catch {
						/* hier "garbage in" opvangen en verwijderen in volgende ingang */
					}
				}
				return n;
			}
		}
		/// <summary>
		/// Re-adding a control moves it to the end, so the list never holds duplicates.
		/// </summary>
		public void AddToTabOrder(params Control[] ctrls) {
			foreach (Control c in ctrls) {
				this.RemoveFromTabOrder(c);
				_taborder.Add(c);
			}
		}

		public void AddToTabOrder(Control ctrl) {
			this.RemoveFromTabOrder(ctrl);
			_taborder.Add(ctrl);
		}

		public void RemoveFromTabOrder(Control ctrl) {
			if (_taborder.Contains(ctrl)) {
				_taborder.Remove(ctrl);
			}
		}
		public void Clear() {
			_taborder.Clear();
		}

		/// <summary>
		/// Returns the live list, so changes to it change the order.
		/// </summary>
		public IList<Control> GetControls() {
			return _taborder;
		}

		public Control FirstInTabOrder {
			get {
				return this.GetNextInTabOrder(null);
			}
		}

		public Control LastInTabOrder {
			get {
				return this.GetPrevInTabOrder(null);
			}
		}

		static public Boolean IsHost(Control ctrl) {
			return ctrl != null && ctrl is ITabOrder && ((ITabOrder)ctrl).GetTabOrder() != null && ((ITabOrder)ctrl).GetTabOrder().Count > 0;
		}

		/// <summary>
		/// The search starts at the parent, so ctrl itself is never returned. Returns null when no
		/// ancestor is a host.
		/// </summary>
		static public Control GetHost(Control ctrl) {
			if (ctrl != null) {
				do {
					ctrl = ctrl.Parent;
				} while (ctrl != null && !IsHost(ctrl));
			}
			return ctrl;
		}

		/// <summary>
		/// A null ctrl starts at index -1, which yields the first active control. A control that is
		/// not listed is looked up through its ancestors. If no ancestor is listed either, the
		/// search starts from the top. Example: with the order [A, B, C] and B disabled, the
		/// control after A is C.
		/// </summary>
		public Control GetNextInTabOrder(Control ctrl) {
			Control contained = ctrl;
			// zoek op de taborder of dit ctrl 
			int i = _taborder.IndexOf(ctrl);
			// stacked buttons controls 
			while (ctrl != null && i < 0 && ctrl.Parent != null) {
				ctrl = ctrl.Parent;
				i = _taborder.IndexOf(ctrl);
			}
			if (i < 0) {
				ctrl = contained;
			}
			do {
				++i;
				if (i >= _taborder.Count) {
					// einde taborder van ctrl bereikt; kijk of er een parent is die dit control host.
					Control pctrl = GetHost(_owner);
					if (pctrl == null) {
						// geen parent met taborder, dan eventueel op de eigen plaats eerste control teruggeven
						if (this.ActiveCount > 0) {
							return this.FirstInTabOrder;
						}
						return null;
					}
					return ((ITabOrder)pctrl).GetTabOrder().GetNextInTabOrder(_owner);
				}
				ctrl = _taborder[i];
				try {
					if (ctrl.IsDisposed || !ctrl.Enabled || !ctrl.Visible || (IsHost(ctrl) && ((ITabOrder)ctrl).GetTabOrder().ActiveCount == 0)) {
						continue; // control is niet actief; zoek door gaan naar de volgende
					} else {
						break; // we hebben onze kandidaat!
					}
				} catch {
					// A control whose properties throw is dropped from the order.
					this.RemoveFromTabOrder(ctrl);// sloop garbage
				}
			} while (true);
			if (!IsHost(ctrl)) {
				return ctrl;
			}
			// Landing on a nested host moves into its first control.
			return ((ITabOrder)ctrl).GetTabOrder().FirstInTabOrder;
		}

		public Control GetPrevInTabOrder(Control ctrl) {
			Control contained = ctrl;
			// zoek op de taborder of dit ctrl 
			int i = _taborder.IndexOf(ctrl);
			// stacked buttons controls 
			while (ctrl != null && i < 0 && ctrl.Parent != null) {
				ctrl = ctrl.Parent;
				i = _taborder.IndexOf(ctrl);
			}
			if (i < 0) {
				ctrl = contained;
			}
			// A control that is not listed starts the backward search past the end, so the last
			// active control is found first.
			if (i < 0) {
				i = _taborder.Count;
			}

			do {
				--i;
				if (i < 0) {
					// begin taborder van ctrl bereikt; kijk of er een parent is die dit control host.
					Control pctrl = GetHost(_owner);
					if (pctrl == null) {
						// geen parent met taborder, dan eventueel op de eigen plaats laatste control teruggeven
						if (this.ActiveCount > 0) {
							return this.LastInTabOrder;
						}
						return null;
					}
					return ((ITabOrder)pctrl).GetTabOrder().GetPrevInTabOrder(_owner);
				}
				ctrl = _taborder[i];
				try {
					if (ctrl.IsDisposed || !ctrl.Enabled || !ctrl.Visible || (IsHost(ctrl) && ((ITabOrder)ctrl).GetTabOrder().ActiveCount == 0)) {
						continue; // control is niet actief; zoek door gaan naar de volgende
					} else {
						break; // we hebben onze kandidaat!
					}
				} catch {
					this.RemoveFromTabOrder(ctrl);// sloop garbage
				}
			} while (true);
			if (!IsHost(ctrl)) {
				return ctrl;
			}
			// Stepping back onto a nested host moves into its last control.
			return ((ITabOrder)ctrl).GetTabOrder().LastInTabOrder;
		}
	}
}
