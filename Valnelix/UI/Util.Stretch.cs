using System.Drawing;
using System.Windows.Forms;
using Valnelix.Dal;

namespace Valnelix.UI {
	/// <summary>
	/// The members of Util for the stretches.
	/// </summary>
	public static partial class Util {
		public delegate void StretchInfoUpdateHandler(PWStretch strch);

		public static event StretchInfoUpdateHandler onStretchInfoUpdate;

		public static string GetStretchImage(PWStretch strch, ImageList imglist) {
			return GetIcon(strch, imglist);
		}

		/// <summary>
		/// Only the name column has text; any other column gives null and leaves c unchanged.
		/// </summary>
		public static string SetStretchColumn(string col, PWStretch strch, ref Color c) {
			switch (col) {
			case "name":
				return strch.Name;
			default:
				return null;
			}
		}
	}
}
