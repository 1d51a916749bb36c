using Valnelix.Dal;

namespace Valnelix.Core.Server
{
    public class DBTariffId : DBObjectId
    {
        #region Construction

        public DBTariffId( int id, string name ) : base( id, name )
        { }

        #endregion

        #region Making New

        public override PWClassObject DBObject
        {
            get
            {
                // Loaded by id on first use and kept. Later reads return that same object.
                if( _object != null )
                    return _object;

                return _object = PWTariff.Get(this._id);
            }
        }

        public override PteDBObject NewPteObject
        {
            get
            {
                // Each read gives a new wrapper around this same id.
                return new PteTariff(this);
            }
        }

        #endregion
    }
}
