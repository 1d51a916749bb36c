using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Valnelix.Images;

namespace Valnelix.UI {
	/// <summary>
	/// Shared helpers of the user interface: the font every control starts from, the start and end
	/// of the UI in a program, the wait cursor and a sleep that keeps the windows painting.
	/// </summary>
	public static class Util {
		/// <summary>
		/// The face of every control; Mono falls back to a font of the system when it is missing.
		/// </summary>
		public static string FontName = "Tahoma";

		private static Font _font;
		/// <summary>
		/// The smallest font a control gets; PWTranslator raises smaller ones to it.
		/// </summary>
		public static Font Font {
			get {
				if (_font == null) {
					_font = new Font(FontName, 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
				}
				return _font;
			}
		}

		/// <summary>
		/// Called once by a program before its first window. With an owner the shared icon lists
		/// are made on the UI thread; with null (a program that shows no icons) they are left
		/// until first use.
		/// </summary>
		public static void Init(Control owner) {
			if (owner != null) {
				ResourceFrm.Init();
			}
		}

		/// <summary>
		/// Called when the program ends: puts the cursor back.
		/// </summary>
		public static void Exit() {
			SetWaitCursor(false);
		}

		public static void SetWaitCursor(bool wait) {
			Cursor.Current = wait ? Cursors.WaitCursor : Cursors.Default;
		}

		/// <summary>
		/// Waits ms milliseconds in steps of 50 ms while the message loop keeps running.
		/// </summary>
		public static void FriendlySleep(int ms) {
			DateTime until = DateTime.Now.AddMilliseconds(ms);
			while (DateTime.Now < until) {
				Application.DoEvents();
				Thread.Sleep(Math.Max(0, Math.Min(50, (int)(until - DateTime.Now).TotalMilliseconds)));
			}
		}

		/// <summary>
		/// The texts of the node and its parents from the root, separated by '\'.
		/// </summary>
		public static string GetFullPath(TreeNode node) {
			return node == null ? "" : node.FullPath;
		}
	}
}
