/*
 * Identifies a stored record by its numeric id and a name taken at construction, and leaves
 * loading the record to a subclass, which caches it in _object on first access. DBGroupId loads
 * groups and hands out PteGroup wrappers built around itself, so those wrappers share one
 * identifier and its cached record.
 */
using Valnelix.Dal;

namespace Valnelix.Core.Server
{
    public abstract class DBObjectId
    {
        #region Protected & Private

        protected int _id;
        protected string _name;
        /// <summary>
        /// Cached record, filled by the subclass DBObject getter; stays null until that getter has
        /// run once.
        /// </summary>
        protected PWClassObject _object;

        #endregion

        #region Public

        public abstract PWClassObject DBObject { get; }

        public abstract PteDBObject NewPteObject { get; }

        #endregion

        #region Construction

        public DBObjectId( int id, string name )
        {
            _id = id;
            _name = name;
        }

        #endregion

        #region Properties

        public int Id
        {
            get
            {
                return _id;
            }
        }

        //--

        public string UUId
        {
            get
            {
                // Reading UUId never loads the record, so it yields an empty string until DBObject
                // has been read at least once.
                if( _object == null )
                    return "";

                return _object.UUId;
            }
        }

        //--

        public string Name
        {
            get
            {
                // Name is the value captured at construction; a rename of the record after that is
                // not reflected here.
                return _name;
            }
        }

        #endregion
    }

    //-------------

    public class DBGroupId : DBObjectId
    {
        #region Construction

        public DBGroupId( int id, string name ) : base( id, name )
        { }

        #endregion

        #region Making New

        public override PWClassObject DBObject
        {
            get
            {
                if( _object != null )
                    return _object;

                // Loads the group on first read and keeps it, so later reads reuse the same
                // instance without another lookup.
                return _object = PWGroup.Get(this._id);
            }
        }

        public override PteDBObject NewPteObject
        {
            get
            {
                return new PteGroup(this);
            }
        }

        #endregion
    }
}
