using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Valnelix.Dal;
using Valnelix.Util;

namespace Valnelix.UI {
	/// <summary>
	/// Vergelijkt PWObjecten zodat ze gesorteerd kunnen worden op type en object
	/// Bovendien worden objecten met een cijfer in de naam op nummer
	/// gesorteerd in plaats van op alfabet
	/// </summary>
	public class ObjectComparer : IComparer {
		/// <summary>
		/// Index in this array is the type's rank. Types not listed get rank -1 from _getRank and
		/// sort after all listed ones.
		/// </summary>
		private static Type[] _objecttypeorder = { typeof(PWAppliance), typeof(PWModule), typeof(PWGroup), typeof(PWRoom) };
		/// <summary>
		/// The module Type value indexes this array. The letter is prefixed to the name so modules
		/// sort by type first and then by name.
		/// </summary>
		private static string[] _moduletypeorder = { "a", "h", "i", "e", "e", "c", "b" };
		private static string[] _grouptypes = { "switching", "report", "application" };
		private static string[] _grouptyperanks = { "a", "b", "c" };

		protected static int _getRank(PWClassObject obj) {
			Type t = obj.GetType();
			for (int i = 0; i < _objecttypeorder.Length; i++) {
				if (t == _objecttypeorder[i]) {
					return i;
				}
			}
			return -1;
		}

		protected static string _getRank(PWModule mod) {
			if (mod.Type >= 0 && mod.Type < _moduletypeorder.Length) {
				return _moduletypeorder[mod.Type];
			} else {
				return "z";
			}
		}

		protected static string _getRank(PWGroup grp) {
			var grptype = grp.Type;
			// A known group type maps to the letter at the same index. An unknown or null type
			// gets "z", so those groups sort after the known ones.
			for (int i = _grouptypes.Length - 1; i >= 0; i--) {
				if (_grouptypes[i] == grptype) {
					return _grouptyperanks[i];
				}
			}
			return "z";
		}

		/// <summary>
		/// If both texts have the same prefix up to their last space and both tails start with a
		/// digit, the tails are compared as numbers. Example: "Plug 9" vs "Plug 10" gives -1, where
		/// plain text comparison would put "Plug 10" first.
		/// </summary>
		public static int CompareLabels(string txt1, string txt2) {
			// -2 means "not decided yet". Empty texts, differing prefixes or tails that fail to
			// parse fall through to String.Compare.
			int result = -2;
			if (txt1.Length > 0 && txt2.Length > 0) {
				int pos1 = txt1.LastIndexOf(' ') + 1;
				int pos2 = txt2.LastIndexOf(' ') + 1;
				if (pos1 == pos2 && pos1 < txt1.Length && pos2 < txt2.Length && Char.IsDigit(txt1[pos1]) && Char.IsDigit(txt2[pos2]) && txt1.Substring(0, pos1) == txt2.Substring(0, pos2)) {
					var x = txt1.Substring(pos1).Replace(',', '.');
					var y = txt2.Substring(pos2).Replace(',', '.');
					double valx, valy;
					if (Double.TryParse(x, out valx) && Double.TryParse(y, out valy)) {
						result = valx < valy ? -1 : valx > valy ? 1 : 0;
					}
				}
			}
			if (result == -2) {
				result = String.Compare(txt1, txt2);
			}
			return result;
		}
		/// <summary>
		/// Vergelijk twee PWClassObjecten qua naam
		/// </summary>
		/// <param name="ox">PWClassObject 1 te vergelijken</param>
		/// <param name="oy">PWClassObject 2 te vergelijken</param>
		/// <param name="reversed">TRUE: keer de volgorde om</param>
		/// <returns>-1: ox voor oy; 0: ox en oy matchen; 1: ox na oy</returns>
		public static int Compare(PWClassObject ox, PWClassObject oy, bool reversed) {
			int r = reversed ? -1 : 1;
			if (ox != null && oy != null) {
				string name1 = ox.Name;
				string name2 = oy.Name;
				// The names are taken before this, so a trigger keeps its own name but is ranked
				// as its switch module.
				if (ox is PWTrigger) {
					ox = (ox as PWTrigger).SwitchModule;
				}
				if (oy is PWTrigger) {
					oy = (oy as PWTrigger).SwitchModule;
				}
				if (ox.GetType() == oy.GetType()) {
					if (ox is PWModule) {
						return r * CompareLabels(_getRank(ox as PWModule) + name1, _getRank(oy as PWModule) + name2);
					} else if (ox is PWGroup) {
						return r * CompareLabels(_getRank(ox as PWGroup) + name1, _getRank(oy as PWGroup) + name2);
					} else {
						return r * CompareLabels(name1, name2);
					}
				} else {
					int rank1 = _getRank(ox);
					int rank2 = _getRank(oy);
					// The operands are swapped, so a higher rank sorts first: PWRoom, PWGroup,
					// PWModule, PWAppliance, then unlisted types.
					return r * rank2.CompareTo(rank1);
				}
			} else {
				// A null sorts before a non-null, or after it when reversed.
				return r * (ox == oy ? 0 : ox == null ? -1 : 1);
			}
		}

		public virtual int Compare(object x, object y) {
			if (x == null || y == null) {
				return x == y ? 0 : x == null ? -1 : 1;
			}
			return CompareLabels(x.ToString(), y.ToString());
		}
	}

}
