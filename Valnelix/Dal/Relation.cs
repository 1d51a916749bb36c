using System;
using System.Collections;
using System.Collections.Generic;

namespace Valnelix.Dal
{
    /// <summary>
    /// Links between objects (parent and child, e.g. Network -> Module) in the table Relation, with
    /// their history: a removed link keeps its row with a DeletedDate.
    /// </summary>
    public class Relation
    {
        public const string TABLE = "Relation";
        /// <summary>
        /// A row counts as a live link while DeletedDate is null or earlier than its CreatedDate.
        /// Every query of live links ANDs this in.
        /// </summary>
        private const string ALIVE = "([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate])";

        /// <summary>One link as seen from one side: the object at the other end and since when.</summary>
        public class Link
        {
            public int RelatedId;
            public DateTime CreatedDate;

            public Link(int relatedId, DateTime createdDate)
            {
                RelatedId = relatedId;
                CreatedDate = createdDate;
            }
        }

        /// <summary>
        /// An id of 0 or less leaves that side out of the filter, so the clause matches every link
        /// of the type pair on that side.
        /// </summary>
        private static string Where(Type parent, int parentId, Type child, int childId)
        {
            string w = string.Format("[ParentType]='{0}' AND [ChildType]='{1}'", PWDataObject.GetTableName(parent), PWDataObject.GetTableName(child));
            if (parentId > 0) w += " AND [ParentID]=" + parentId;
            if (childId > 0) w += " AND [ChildID]=" + childId;
            return w;
        }

        /// <summary>
        /// Returns the newest live matching row, or null. RelatedId is the childId argument, not a
        /// value read from the row.
        /// </summary>
        internal static Link Find(Type parent, int parentId, Type child, int childId)
        {
            Hashtable r = PWDBObject.FetchRow(string.Format("SELECT [CreatedDate] FROM [{0}] WHERE {1} AND {2} ORDER BY [CreatedDate] DESC",
                TABLE, Where(parent, parentId, child, childId), ALIVE));
            if (r == null) return null;
            return new Link(childId, (DateTime)r["CreatedDate"]);
        }

        internal static void Add(Type parent, int parentId, Type child, int childId)
        {
            // Keeps at most one live row per link: adding a link that is already live does
            // nothing.
            if (Find(parent, parentId, child, childId) != null) return;
            Hashtable v = new Hashtable();
            v["ParentType"] = PWDataObject.GetTableName(parent);
            v["ParentID"] = parentId;
            v["ChildType"] = PWDataObject.GetTableName(child);
            v["ChildID"] = childId;
            // Both dates get the same instant.
            v["CreatedDate"] = v["ChangedDate"] = DateTime.Now;
            PWDBObject.ExecuteQuery(PWDBObject.BuildInsert(TABLE, v));
        }

        internal static void Remove(Type parent, int parentId, Type child, int childId)
        {
            // Marks every live matching row as deleted and keeps the row. With an id of 0, every
            // link on that side goes.
            PWDBObject.ExecuteQuery(string.Format("UPDATE [{0}] SET [DeletedDate]={1},[ChangedDate]={1} WHERE {2} AND {3}",
                TABLE, PWDBObject.ToSQLDateTime(DateTime.Now), Where(parent, parentId, child, childId), ALIVE));
        }

        /// <summary>Links of which the object is the child (parents), or the parent (children).</summary>
        internal static List<int> Ids(Type parent, int parentId, Type child, int childId)
        {
            // A positive parentId returns the children, otherwise the parents. Oldest come first,
            // with ties ordered by ID.
            string col = parentId > 0 ? "[ChildID]" : "[ParentID]";
            return PWDBObject.FetchIntList(string.Format("SELECT {0} FROM [{1}] WHERE {2} AND {3} ORDER BY [CreatedDate],[ID]",
                col, TABLE, Where(parent, parentId, child, childId), ALIVE));
        }

        /// <summary>As Ids, for the links that existed at the date.</summary>
        internal static List<int> Ids(Type parent, int parentId, Type child, int childId, DateTime date)
        {
            string col = parentId > 0 ? "[ChildID]" : "[ParentID]";
            string d = PWDBObject.ToSQLDateTime(date);
            // A link was live at the date if it was created at or before it and was not deleted,
            // or was deleted strictly after it. A DeletedDate equal to the date counts as removed.
            // Results come newest first, unlike the other overload.
            return PWDBObject.FetchIntList(string.Format("SELECT {0} FROM [{1}] WHERE {2} AND [CreatedDate]<={3} AND ([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate] OR [DeletedDate]>{3}) ORDER BY [CreatedDate] DESC",
                col, TABLE, Where(parent, parentId, child, childId), d));
        }

        internal static List<Hashtable> Rows(Type parent, Type child, string where)
        {
            // Returns every row of the type pair, deleted ones included. The extra filter is put
            // in parentheses so an OR in it stays inside the type condition.
            return PWDBObject.FetchList(string.Format("SELECT * FROM [{0}] WHERE {1}{2} ORDER BY [ID]", TABLE, Where(parent, 0, child, 0),
                string.IsNullOrEmpty(where) ? "" : " AND (" + where + ")"));
        }

        internal static void RemoveAll(Type t, int id)
        {
            string name = PWDataObject.GetTableName(t);
            // Marks every live link with the object on either side as deleted.
            PWDBObject.ExecuteQuery(string.Format("UPDATE [{0}] SET [DeletedDate]={1},[ChangedDate]={1} WHERE (([ParentType]='{2}' AND [ParentID]={3}) OR ([ChildType]='{2}' AND [ChildID]={3})) AND {4}",
                TABLE, PWDBObject.ToSQLDateTime(DateTime.Now), name, id, ALIVE));
        }

        internal static void DeleteAll(Type t, int id)
        {
            string name = PWDataObject.GetTableName(t);
            // Removes the rows outright, their history included.
            PWDBObject.ExecuteQuery(string.Format("DELETE FROM [{0}] WHERE ([ParentType]='{1}' AND [ParentID]={2}) OR ([ChildType]='{1}' AND [ChildID]={2})",
                TABLE, name, id));
        }
    }
}
