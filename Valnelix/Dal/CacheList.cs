/*
 * Keeps recently fetched rows (Hashtables) in memory, keyed by integer id, and lets callers look
 * them up by id or by name. Each entry carries the time it was stored, and an entry older than 120
 * seconds is removed the next time a lookup finds it. Both indexers and Clear lock the same
 * dictionary. Both setters go through _Store, which trims the cache before a new id is added and
 * derives the entry's name from the row's "Name" column, or from "ID" when there is none.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Valnelix.Dal
{
    class CacheList
    {
        private static int cacheSize = 25;
        private static int cacheMaxAge = 120; // seconds

        private Dictionary<int, CachedRow> rows;

        public CacheList()
        {
            rows = new Dictionary<int, CachedRow>(cacheSize);
        }

        /// <summary>
        /// Called only from the indexer setters, which already hold the lock on rows; Monitor locks
        /// are reentrant, so taking it again here does not block.
        /// </summary>
        private void _Store(int id, Hashtable row)
        {
            lock (rows)
            {
                if (!rows.ContainsKey(id))
                {
                    // Runs only for ids not yet cached and trims while the count is above 25, so
                    // the dictionary can reach 26 entries after the add. The entry removed is
                    // whichever key the enumerator yields first.
                    while (rows.Count > cacheSize)
                    {
                        IEnumerator k = rows.Keys.GetEnumerator();
                        k.MoveNext();
                        rows.Remove((int)k.Current);
                    }
                }
                CachedRow i = new CachedRow();
                i.date = DateTime.Now;
                i.row = row;
                i.id = id;
                i.name = row.ContainsKey("Name") ? row["Name"].ToString() : row["ID"].ToString();
                try
                {
                    // Overwrites an existing entry for the same id, which also resets its age. If
                    // the assignment throws, the whole cache is emptied and only this entry is
                    // kept.
                    rows[id] = i;
                }
                catch (Exception)
                {
                    rows.Clear();
                    rows.Add(id, i);
                }
            }
        }

        /// <summary>
        /// Linear scan with an exact, case-sensitive comparison, returning the first entry with
        /// that name. Callers hold the lock on rows.
        /// </summary>
        private CachedRow FindName(string name)
        {
            foreach (KeyValuePair<int, CachedRow> k in rows)
            {
                if (k.Value.name == name) return k.Value;
            }
            return null;
        }

        public Hashtable this[Int32 id]
        {
            get
            {
                lock (rows)
                {
                    // Id 0 is never cached, so it always misses.
                    if (id == 0 || !rows.ContainsKey(id))
                    {
                        return null;
                    }
                    CachedRow c = this.rows[id];
                    // Compares fractional seconds. An entry stored at 10:00:00 is still returned
                    // at 10:02:00 (120 ≤ 120), but by 10:02:00.5 it is dropped.
                    if (DateTime.Now.Subtract(c.date).TotalSeconds <= cacheMaxAge)
                    {
                        return c.row;
                    }
                    else
                    {
                        rows.Remove(id);
                        return null;
                    }
                }
            }
            set
            {
                lock (rows)
                {
                    // A null value removes the id, and id 0 is ignored in both cases.
                    if (id == 0) return;
                    if (value == null)
                    {
                        rows.Remove(id);
                        return;
                    }

                    _Store(id, value);
                }
            }
        }
        public Hashtable this[String name]
        {
            get
            {
                lock (rows)
                {
                    if (name.Length == 0) return null;
                    CachedRow c = FindName(name);
                    if (c == null) return null;
                    // Age truncates to whole seconds, so an entry 120.9 seconds old still counts
                    // as fresh here, while the id indexer drops it.
                    if (c.Age <= cacheMaxAge)
                    {
                        return c.row;
                    }
                    else
                    {
                        rows.Remove(c.id);
                        return null;
                    }
                }
            }
            // The name only gates the store. The key comes from parsing the row's "ID" column, and
            // the cached name is recomputed in _Store. Removal by a null value runs before the
            // empty-name check and removes only the first entry with that name.
            set
            {
                lock (rows)
                {
                    if (value == null)
                    {
                        CachedRow c = FindName(name);
                        if (c != null)
                        {
                            rows.Remove(c.id);
                        }
                        return;
                    }
                    if (name.Length == 0) return;
                    _Store(int.Parse(value["ID"].ToString()), value);
                }
            }
        }
        public void Clear()
        {
            lock (rows)
            {
                rows.Clear();
            }
        }

        private class CachedRow
        {
            public int Age
            {
                get
                {
                    return (int)DateTime.Now.Subtract(date).TotalSeconds;
                }
            }
            public int id;
            public string name = "";

            public Hashtable row;
            public DateTime date;
        }
    }
}
