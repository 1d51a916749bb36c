using System.Collections.Generic;
using System.Windows.Forms;

namespace Valnelix.UI {
	/// <summary>
	/// Key handling shared by the PW controls. Handlers registered "at the top" belong to the form
	/// of the control that registers them and see every key of that form before the focused
	/// control does; Tab and Shift+Tab walk the TabOrder of the focused control's host.
	/// </summary>
	public static class BubbleEvent {
		private const int WM_KEYDOWN = 0x100;
		private const int WM_SYSKEYDOWN = 0x104;

		/// <summary>
		/// Set once the user walks the controls with the keyboard; controls then mark the focused
		/// one.
		/// </summary>
		public static bool ShowFocus = false;

		private static Dictionary<Control, List<KeyEventHandler>> _keyDown = new Dictionary<Control, List<KeyEventHandler>>();
		private static Dictionary<Control, List<KeyEventHandler>> _keyUp = new Dictionary<Control, List<KeyEventHandler>>();
		private static Dictionary<Control, List<KeyPressEventHandler>> _keyPress = new Dictionary<Control, List<KeyPressEventHandler>>();

		/// <summary>
		/// The form of the control, or its outermost parent while it has no form yet.
		/// </summary>
		private static Control GetTop(Control ctrl) {
			Control top = ctrl;
			while (top.Parent != null) {
				top = top.Parent;
			}
			return top;
		}

		/// <summary>
		/// Handlers are kept by the control that registers them, which may not be on its form
		/// yet; they are matched to a form when a key comes.
		/// </summary>
		private static void Add<T>(Dictionary<Control, List<T>> handlers, Control ctrl, T handler) {
			lock (handlers) {
				List<T> list;
				if (!handlers.TryGetValue(ctrl, out list)) {
					list = new List<T>();
					handlers[ctrl] = list;
					ctrl.Disposed += delegate { lock (handlers) { handlers.Remove(ctrl); } };
				}
				if (!list.Contains(handler)) {
					list.Add(handler);
				}
			}
		}

		/// <summary>
		/// The handlers of every control that shares the form of ctrl.
		/// </summary>
		private static List<T> Get<T>(Dictionary<Control, List<T>> handlers, Control ctrl) {
			Control top = GetTop(ctrl);
			List<T> result = new List<T>();
			lock (handlers) {
				foreach (KeyValuePair<Control, List<T>> kv in handlers) {
					if (GetTop(kv.Key) == top) {
						result.AddRange(kv.Value);
					}
				}
			}
			return result;
		}

		public static void AddTopKeyDownHandler(Control ctrl, KeyEventHandler handler) {
			Add(_keyDown, ctrl, handler);
		}

		public static void AddTopKeyUpHandler(Control ctrl, KeyEventHandler handler) {
			Add(_keyUp, ctrl, handler);
		}

		public static void AddTopKeyPressHandler(Control ctrl, KeyPressEventHandler handler) {
			Add(_keyPress, ctrl, handler);
		}

		/// <summary>
		/// Raises the top key-down handlers of the control's form, then moves the focus on Tab.
		/// True when the key is used up.
		/// </summary>
		public static bool ProcessCmdKey(Control ctrl, ref Message msg, Keys keyData) {
			if (msg.Msg != WM_KEYDOWN && msg.Msg != WM_SYSKEYDOWN) {
				return false;
			}
			KeyEventArgs e = new KeyEventArgs(keyData);
			foreach (KeyEventHandler handler in Get(_keyDown, ctrl)) {
				handler(ctrl, e);
				if (e.Handled) {
					return true;
				}
			}
			if ((keyData & Keys.KeyCode) == Keys.Tab && (keyData & (Keys.Control | Keys.Alt)) == Keys.None) {
				Control host = TabOrder.IsHost(ctrl) ? ctrl : TabOrder.GetHost(ctrl);
				if (host == null) {
					return false;
				}
				TabOrder order = ((ITabOrder)host).GetTabOrder();
				Control next = (keyData & Keys.Shift) == Keys.Shift ? order.GetPrevInTabOrder(ctrl) : order.GetNextInTabOrder(ctrl);
				if (next != null) {
					ShowFocus = true;
					next.Focus();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Passes a key press to the top key-press handlers of the control's form.
		/// </summary>
		public static void Event_KeyPress(Control ctrl, KeyPressEventArgs e) {
			foreach (KeyPressEventHandler handler in Get(_keyPress, ctrl)) {
				if (e.Handled) {
					return;
				}
				handler(ctrl, e);
			}
		}
	}
}
