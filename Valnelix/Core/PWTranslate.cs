using System;
using System.Collections.Generic;
using Valnelix.Dal;
using Valnelix.Settings;

namespace Valnelix.Core
{
    /// <summary>
    /// Translates text codes, written in braces ("{Text}"), into the default language. The table
    /// is PWSettings.TranslationData: a first line "Code&lt;TAB&gt;en", then one "code&lt;TAB&gt;text" line
    /// per code, with line breaks written as "\n". A code that is not in the table gives the code
    /// without its braces.
    /// </summary>
    public static class PWTranslate
    {
        private static Dictionary<string, string> _table;

        private static Dictionary<string, string> Table
        {
            get
            {
                if (_table != null) return _table;
                Dictionary<string, string> table = new Dictionary<string, string>();
                string data = PWSettings.TranslationData ?? "";
                string[] lines = data.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // The first line names the columns.
                for (int i = 1; i < lines.Length; i++)
                {
                    string[] kv = lines[i].Split(new char[] { '\t' }, 2);
                    if (kv.Length < 2) continue;
                    table[kv[0].Replace("\\n", "\n")] = kv[1].Replace("\\n", "\n");
                }
                return _table = table;
            }
        }

        public static string T(string code)
        {
            if (code == null || code.Length == 0) return code;
            string text;
            // A rich text box gives its code with the line break of its last paragraph.
            if (code.StartsWith("{rtf:")) code = code.TrimEnd();
            if (Table.TryGetValue(code, out text)) return text;
            if (code.StartsWith("{") && code.EndsWith("}"))
            {
                text = code.Substring(1, code.Length - 2);
                // Rich text codes carry a "rtf:" marker in front of the text.
                return text.StartsWith("rtf:") ? text.Substring(4) : text;
            }
            return code;
        }

        /// <summary>
        /// Translates, then formats; a text that does not format is returned translated only.
        /// </summary>
        public static string F(string code, params object[] args)
        {
            string text = T(code);
            try
            {
                return string.Format(text, args);
            }
            catch (FormatException)
            {
                return text;
            }
        }

        /// <summary>
        /// A "{a|b|c}" code translated and split into its items.
        /// </summary>
        public static IList<string> TranslateList(string code)
        {
            return new List<string>(T(code).Split('|'));
        }

        /// <summary>
        /// The texts of one form of the database's translation table in the current language;
        /// empty while no database is open.
        /// </summary>
        public static Dictionary<string, string> GetListByForm(string form)
        {
            if (!PWDBObject.isOpen) return new Dictionary<string, string>();
            return PWTranslation.GetListByForm(form, PWSettings.Language);
        }
    }
}
