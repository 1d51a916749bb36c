using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using Valnelix.Util;

namespace Valnelix.Dal
{
    /// <summary>
    /// The one place that talks to the database engine: SQLite through Mono.Data.Sqlite. A ".mdb"
    /// file is the Access stand-in, an SQLite file under that name, and gets the Access dialect:
    /// #date# literals and the functions STRCOMP, DATEVALUE, DATEADD, DATEDIFF and NOW are made to
    /// work here, so the given SQL runs unchanged on both.
    /// </summary>
    public class PWDBObject
    {
        /// <summary>
        /// Shared by every caller; only one database is open at a time, and Open replaces it.
        /// </summary>
        private static SqliteConnection _connection;
        /// <summary>
        /// Set only by Open; true until then, so SQL built before any Open uses the SQLite dialect.
        /// </summary>
        private static bool _isSqlite = true;
        private static readonly object _lock = new object();

        public static NumberFormatInfo NFI = CultureInfo.InvariantCulture.NumberFormat;

        private const string DATETIMEFORMAT = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Matches #y-m-d# with an optional h:mm or h:mm:ss, single-digit parts allowed; Translate
        /// rewrites each match as 'yyyy-MM-dd HH:mm:ss'.
        /// </summary>
        private static readonly Regex _accessDate = new Regex(@"#(\d{4}-\d{1,2}-\d{1,2})( \d{1,2}:\d{2}(:\d{2})?)?#", RegexOptions.Compiled);
        /// <summary>
        /// Only the full text form, seconds included, optionally with a fraction; shorter text
        /// stays a string when read.
        /// </summary>
        private static readonly Regex _textDate = new Regex(@"^\d{4}-\d{2}-\d{2}( \d{2}:\d{2}:\d{2}(\.\d+)?)?$", RegexOptions.Compiled);

        /// <summary>
        /// Runs once before any member is used, so the Access functions are registered before Open
        /// creates a connection.
        /// </summary>
        static PWDBObject()
        {
            SqliteFunction.RegisterFunction(typeof(StrComp));
            SqliteFunction.RegisterFunction(typeof(DateValue));
            SqliteFunction.RegisterFunction(typeof(DateAdd));
            SqliteFunction.RegisterFunction(typeof(DateDiff));
            SqliteFunction.RegisterFunction(typeof(Now));
        }

        /// <summary>False for the Access stand-in (.mdb), whose SQL is the Access dialect.</summary>
        public static bool IsSqlite
        {
            get { return _isSqlite; }
        }

        public static bool isOpen
        {
            get { return _connection != null; }
        }

        /// <summary>Opens an existing database file; ".mdb" opens the Access stand-in.</summary>
        public static void Open(string path)
        {
            // Reopening releases the current connection first; if the new file is missing, none
            // stays open.
            Close();
            // The engine opens the file itself, so the Windows separators of the settings are
            // turned into the system's here.
            path = path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
            if (!System.IO.File.Exists(path)) throw new PWDBException("Database not found: " + path);
            // The dialect follows the file extension alone, compared without regard to case.
            _isSqlite = !path.EndsWith(".mdb", StringComparison.OrdinalIgnoreCase);
            SqliteConnection c = new SqliteConnection("Data Source=" + path + ";Version=3");
            c.Open();
            // Assigned only after a successful Open, so a failed open leaves isOpen false.
            _connection = c;
        }

        public static void Close()
        {
            lock (_lock)
            {
                if (_connection == null) return;
                _connection.Close();
                _connection.Dispose();
                _connection = null;
            }
        }

        /// <summary>Every statement is written when it runs, so there is nothing left to write.</summary>
        public static void FlushDataSource()
        {
        }

        #region queries
        private static SqliteCommand Command(string sql)
        {
            if (_connection == null) throw new PWDBException("Database is not open");
            SqliteCommand cmd = _connection.CreateCommand();
            cmd.CommandText = Translate(sql);
            return cmd;
        }

        /// <summary>Access date literals become SQLite text dates.</summary>
        private static string Translate(string sql)
        {
            // Without a '#' there can be no Access date literal, so the regex is skipped.
            if (sql.IndexOf('#') < 0) return sql;
            // The literal is parsed with the invariant culture and written back zero-padded, e.g.
            // #y-1-5 9:30# becomes 'y-01-05 09:30:00'.
            return _accessDate.Replace(sql, m => "'" + ParseDate(m.Value.Trim('#')).ToString(DATETIMEFORMAT, CultureInfo.InvariantCulture) + "'");
        }

        public static int ExecuteQuery(string sql)
        {
            // Serialises statements on the shared connection.
            lock (_lock)
            {
                try
                {
                    using (SqliteCommand cmd = Command(sql))
                    {
                        return cmd.ExecuteNonQuery();
                    }
                }
                catch (SqliteException ex)
                {
                    // The SQL text is appended so the failing statement shows in the message.
                    throw new PWDBException(ex.Message + ": " + sql, ex);
                }
            }
        }

        /// <summary>Runs a statement that may fail (e.g. a table that exists already).</summary>
        public static bool ForceQuery(string sql)
        {
            // A closed database throws a PWDBException from Command, so it also yields false;
            // other exception types propagate.
            try
            {
                ExecuteQuery(sql);
                return true;
            }
            catch (PWDBException ex)
            {
                dbgWrite("ForceQuery: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>The caller reads it with FetchRow(reader) and closes it.</summary>
        public static IDataReader ReadQuery(string sql)
        {
            // The lock covers only executing the statement; the rows are read after it is
            // released.
            lock (_lock)
            {
                try
                {
                    using (SqliteCommand cmd = Command(sql))
                    {
                        return cmd.ExecuteReader();
                    }
                }
                catch (SqliteException ex)
                {
                    throw new PWDBException(ex.Message + ": " + sql, ex);
                }
            }
        }

        /// <summary>The next row, or null at the end. Values come as the Access engine gives them:
        /// whole numbers as int, dates as DateTime, NULL as DBNull.</summary>
        public static Hashtable FetchRow(IDataReader r)
        {
            // Advances the reader; each call consumes one row.
            if (!r.Read()) return null;
            Hashtable row = new Hashtable(r.FieldCount);
            for (int i = 0; i < r.FieldCount; i++)
            {
                row[r.GetName(i)] = Value(r, i);
            }
            return row;
        }

        /// <summary>
        /// Turns the provider's values into the types FetchRow documents.
        /// </summary>
        private static object Value(IDataReader r, int i)
        {
            object v;
            try
            {
                v = r.GetValue(i);
            }
            catch (FormatException)
            {
                // A declared date column holding text that is no date.
                v = ((SqliteDataReader)r).GetString(i);
            }
            // Whole numbers that fit an int become int; larger ones, e.g. 3000000000, stay long.
            if (v is long)
            {
                long l = (long)v;
                if (l >= int.MinValue && l <= int.MaxValue) return (int)l;
            }
            else if (v is string && IsExpression(r, i) && _textDate.IsMatch((string)v))
            {
                // Date expressions (MAX, DateTime(), DATEADD...) come back as text.
                return ParseDate(v);
            }
            return v;
        }

        /// <summary>
        /// A column with no declared type name is taken as an expression.
        /// </summary>
        private static bool IsExpression(IDataReader r, int i)
        {
            string t = r.GetDataTypeName(i);
            return string.IsNullOrEmpty(t);
        }

        public static Hashtable FetchRow(string sql)
        {
            IDataReader r = ReadQuery(sql);
            try
            {
                // A row of NULLs only (an aggregate over no rows) counts as no row.
                Hashtable row = FetchRow(r);
                // No row at all also gives null.
                if (row == null) return null;
                foreach (object v in row.Values)
                {
                    // One non-NULL value is enough for the row to count.
                    if (!(v is DBNull)) return row;
                }
                return null;
            }
            finally
            {
                r.Close();
            }
        }

        /// <summary>
        /// Gives an empty list, never null, when no row matches.
        /// </summary>
        public static List<Hashtable> FetchList(string sql)
        {
            List<Hashtable> l = new List<Hashtable>();
            IDataReader r = ReadQuery(sql);
            try
            {
                Hashtable row;
                while ((row = FetchRow(r)) != null) l.Add(row);
            }
            finally
            {
                r.Close();
            }
            return l;
        }

        /// <summary>The first column of every row, as int.</summary>
        public static List<int> FetchIntList(string sql)
        {
            List<int> l = new List<int>();
            IDataReader r = ReadQuery(sql);
            try
            {
                while (r.Read())
                {
                    // NULLs are skipped, so the list can be shorter than the row count; a value
                    // outside int throws OverflowException.
                    if (!r.IsDBNull(0)) l.Add(Convert.ToInt32(r.GetValue(0)));
                }
            }
            finally
            {
                r.Close();
            }
            return l;
        }
        #endregion

        #region building SQL
        public static string BuildInsert(string table, Hashtable values)
        {
            return BuildInsert(table, values, null, null);
        }

        public static string BuildInsert(string table, Hashtable values, string[] skip)
        {
            return BuildInsert(table, values, skip, null);
        }

        /// <summary>INSERT of the values; columns in the given order when one is given, columns in
        /// skip left out.</summary>
        public static string BuildInsert(string table, Hashtable values, string[] skip, List<string> order)
        {
            StringBuilder cols = new StringBuilder();
            StringBuilder vals = new StringBuilder();
            // Without an order the columns follow the Hashtable, whose order is not fixed; a
            // listed column missing from values is written as NULL.
            foreach (string col in (order != null ? (ICollection)order : values.Keys))
            {
                if (skip != null && Array.IndexOf(skip, col) >= 0) continue;
                cols.Append(",[").Append(col).Append(']');
                vals.Append(',').Append(ToSQLValue(values[col]));
            }
            // The leading comma is dropped; at least one column must remain, or ToString(1, -1)
            // throws.
            return string.Format("INSERT INTO [{0}] ({1}) VALUES ({2})", table, cols.ToString(1, cols.Length - 1), vals.ToString(1, vals.Length - 1));
        }

        public static string BuildUpdate(string table, Hashtable values, string where)
        {
            StringBuilder sb = new StringBuilder();
            foreach (DictionaryEntry e in values)
            {
                sb.Append(",[").Append(e.Key).Append("]=").Append(ToSQLValue(e.Value));
            }
            // where is inserted as given and must already be valid SQL; values must not be empty.
            return string.Format("UPDATE [{0}] SET {1} WHERE {2}", table, sb.ToString(1, sb.Length - 1), where);
        }

        public static string ToSQLValue(object v)
        {
            // The order of the checks matters: an enum is also IFormattable and would otherwise be
            // written by name.
            if (v == null || v is DBNull) return "NULL";
            if (v is string) return "'" + Escape((string)v) + "'";
            if (v is DateTime) return ToSQLDateTime((DateTime)v);
            if (v is bool) return ((bool)v) ? "1" : "0";
            if (v is Enum) return Convert.ToInt64(v).ToString(NFI);
            // "R" reads back as the same double, and the invariant format always writes '.' as the
            // decimal point.
            if (v is double) return ((double)v).ToString("R", NFI);
            if (v is float) return ((float)v).ToString("R", NFI);
            // Integers, decimals and other formattable values are written with invariant
            // formatting, unquoted.
            if (v is IFormattable) return ((IFormattable)v).ToString(null, NFI);
            // Any other object is stored as its quoted text.
            return "'" + Escape(v.ToString()) + "'";
        }

        public static string Escape(string s)
        {
            // Doubles each single quote for a string literal: it's becomes it''s.
            return s.Replace("'", "''");
        }

        public static string ToSQLDateTime(DateTime dt)
        {
            string s = dt.ToString(DATETIMEFORMAT, CultureInfo.InvariantCulture);
            // Same text either way; only the delimiters differ, and Translate turns #...# back
            // into quotes for SQLite.
            return _isSqlite ? "'" + s + "'" : "#" + s + "#";
        }

        public static string ToSQLDate(DateTime dt)
        {
            return ToSQLDateTime(dt.Date);
        }

        /// <summary>Whole days: from the start of the first to the end of the last.</summary>
        public static string SQLBetweenDates(string column, DateTime from, DateTime to)
        {
            column = Bracket(column);
            // The time of day of both ends is ignored: a to at 15:00 gives < the next day at
            // 00:00, so the whole last day is included.
            return string.Format("({0}>={1} AND {0}<{2})", column, ToSQLDate(from), ToSQLDate(to.Date.AddDays(1)));
        }

        public static string SQLBetweenDateTimes(string column, DateTime from, DateTime to)
        {
            // BETWEEN includes both ends, to the second.
            return string.Format("({0} BETWEEN {1} AND {2})", Bracket(column), ToSQLDateTime(from), ToSQLDateTime(to));
        }

        private static string Bracket(string column)
        {
            // A column that already starts with '[' is left as it is, so a qualified [T].[C]
            // passes through.
            return column.StartsWith("[") ? column : "[" + column + "]";
        }

        public static string SQLNow
        {
            // Local time, matching the NOW() registered below, which uses DateTime.Now.
            get { return _isSqlite ? "datetime('now','localtime')" : "Now()"; }
        }

        /// <summary>The columns of a row, without those in skip, sorted.</summary>
        public static List<string> ColumnNamens(Hashtable row, string[] skip)
        {
            List<string> l = new List<string>(row.Count);
            foreach (string k in row.Keys)
            {
                if (skip != null && Array.IndexOf(skip, k) >= 0) continue;
                l.Add(k);
            }
            // Sorted so the column order does not depend on the Hashtable.
            l.Sort();
            return l;
        }
        #endregion

        public static void Trace(string tag, string fmt, params object[] args)
        {
            Valnelix.Debug.Tracing.Trace("DB", tag, fmt, args);
        }

        public static void dbgWrite(string fmt, params object[] args)
        {
            Valnelix.Debug.Tracing.Trace("DB", "", fmt, args);
        }

        internal static DateTime ParseDate(object v)
        {
            if (v is DateTime) return (DateTime)v;
            // Anything not a DateTime is parsed as invariant text; text that is no date throws
            // FormatException.
            return DateTime.Parse(v.ToString(), CultureInfo.InvariantCulture);
        }

        internal static string DateText(DateTime dt)
        {
            return dt.ToString(DATETIMEFORMAT, CultureInfo.InvariantCulture);
        }

        #region Access functions
        /// <summary>STRCOMP(a, b): -1, 0 or 1, ignoring case like Access does.</summary>
        [SqliteFunction(Name = "STRCOMP", Arguments = 2, FuncType = FunctionType.Scalar)]
        private class StrComp : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                // A NULL argument gives NULL, as in Access.
                if (args[0] is DBNull || args[1] is DBNull) return DBNull.Value;
                // Math.Sign maps any magnitude from Compare onto -1, 0 or 1.
                return Math.Sign(string.Compare(args[0].ToString(), args[1].ToString(), StringComparison.OrdinalIgnoreCase));
            }
        }

        [SqliteFunction(Name = "DATEVALUE", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class DateValue : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] is DBNull) return DBNull.Value;
                // The time part is dropped; the result is text, which Value turns back into a
                // DateTime.
                return DateText(ParseDate(args[0]).Date);
            }
        }

        /// <summary>DATEADD(interval, number, date) with the Access intervals yyyy, q, m, d, y, w,
        /// ww, h, n, s.</summary>
        [SqliteFunction(Name = "DATEADD", Arguments = 3, FuncType = FunctionType.Scalar)]
        private class DateAdd : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[1] is DBNull || args[2] is DBNull) return DBNull.Value;
                // Fractions are cut toward zero by the int casts below: 1.9 adds 1 and -1.9 adds
                // -1.
                double n = Convert.ToDouble(args[1], NFI);
                DateTime d = ParseDate(args[2]);
                switch (args[0].ToString().ToLower())
                {
                    case "yyyy": d = d.AddYears((int)n); break;
                    case "q": d = d.AddMonths((int)n * 3); break;
                    case "m": d = d.AddMonths((int)n); break;
                    case "ww": d = d.AddDays(7 * (int)n); break;
                    case "h": d = d.AddHours((int)n); break;
                    case "n": d = d.AddMinutes((int)n); break;
                    case "s": d = d.AddSeconds((int)n); break;
                    // d, y and w, and any unknown interval, add days.
                    default: d = d.AddDays((int)n); break;
                }
                // Returned as text, since SQLite has no date type.
                return DateText(d);
            }
        }

        /// <summary>DATEDIFF(interval, date1, date2): interval boundaries crossed from date1 to date2.
        /// Returned as a real number, so that a division of it divides like Access does.</summary>
        [SqliteFunction(Name = "DATEDIFF", Arguments = 3, FuncType = FunctionType.Scalar)]
        private class DateDiff : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[1] is DBNull || args[2] is DBNull) return DBNull.Value;
                DateTime a = ParseDate(args[1]);
                DateTime b = ParseDate(args[2]);
                switch (args[0].ToString().ToLower())
                {
                    // Counts year boundaries only: 31 Dec to 1 Jan of the next year gives 1.
                    case "yyyy": return (double)(b.Year - a.Year);
                    // Quarter index from month 0-11; Year*12 divides by 3, so March to April gives
                    // 4Y+0 against 4Y+1, i.e. 1.
                    case "q": return (double)((b.Year * 12 + b.Month - 1) / 3 - (a.Year * 12 + a.Month - 1) / 3);
                    case "m": return (double)(b.Year * 12 + b.Month - a.Year * 12 - a.Month);
                    // Whole weeks of days, floored: 13 days give 1, and one day back gives -1.
                    case "ww": return Math.Floor((b.Date - a.Date).TotalDays / 7);
                    // Both times are truncated to the hour first, so 10:59 to 11:01 counts 1.
                    case "h": return Math.Floor((Trunc(b, TimeSpan.TicksPerHour) - Trunc(a, TimeSpan.TicksPerHour)).TotalHours);
                    case "n": return Math.Floor((Trunc(b, TimeSpan.TicksPerMinute) - Trunc(a, TimeSpan.TicksPerMinute)).TotalMinutes);
                    case "s": return Math.Floor((Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)).TotalSeconds);
                    // d, y, w and unknown intervals count calendar days; the times are ignored.
                    default: return Math.Floor((b.Date - a.Date).TotalDays);
                }
            }

            private static DateTime Trunc(DateTime d, long ticks)
            {
                // Cuts d down to a whole multiple of the given number of ticks.
                return new DateTime(d.Ticks - d.Ticks % ticks);
            }
        }

        [SqliteFunction(Name = "NOW", Arguments = 0, FuncType = FunctionType.Scalar)]
        private class Now : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                // Local time as text, the same form DATEADD returns.
                return DateText(DateTime.Now);
            }
        }
        #endregion
    }
}
