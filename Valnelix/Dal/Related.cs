using System;



namespace Valnelix.Dal
{
    #region logging


    /// <summary>
    /// This class holds the id and create date of a related module or parent
    /// </summary>
    class Related : IComparable
    {

        internal int id;
        internal DateTime createddate;
        internal DateTime deleteddate;

        public Related(int nid)
        {
            this.id = nid;
            this.createddate = DateTime.Now;
            // Links made now use NULLDATE as not deleted, but the two-argument form uses
            // VALNELIX_EPOCH.
            this.deleteddate = Valnelix.Util.Constant.NULLDATE;
        }
        public Related(int nid, DateTime cdate)
        {
            this.id = nid;
            this.createddate = cdate;
            this.deleteddate = Valnelix.Util.Constant.VALNELIX_EPOCH;
        }
        public Related(int nid, DateTime cdate, DateTime ddate)
        {
            this.id = nid;
            this.createddate = cdate;
            this.deleteddate = ddate;
        }
        public int CompareTo(object obj)
        {
            // Links with different ids sort by creation date; the same id always compares as
            // equal.
            if (((Related)obj).id != this.id)
            {
                return this.createddate.CompareTo(((Related)obj).createddate);
            }
            return 0;
        }
    }
    #endregion
}
