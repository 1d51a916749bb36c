using System.Windows.Forms;

namespace Valnelix.UI {
	/// <summary>
	/// What the top key handlers of one key event tell each other: a handler that needs the key
	/// itself (e.g. a tree view walking its nodes) sets Ignore, and the others leave it alone.
	/// </summary>
	public class ExtraKeyEventArgs {
		[System.ThreadStatic]
		private static KeyEventArgs _lastEvent;
		[System.ThreadStatic]
		private static ExtraKeyEventArgs _lastData;

		public bool Ignore { get; set; }

		/// <summary>
		/// The same object for every call with the same key event.
		/// </summary>
		public static ExtraKeyEventArgs GetEventData(KeyEventArgs e) {
			if (_lastData == null || !object.ReferenceEquals(_lastEvent, e)) {
				_lastEvent = e;
				_lastData = new ExtraKeyEventArgs();
			}
			return _lastData;
		}
	}
}
