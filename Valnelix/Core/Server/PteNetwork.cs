using System;
using System.Collections.Generic;

using Valnelix.Net.PTE;
using Valnelix.Net.PTE.Parser;
using Valnelix.Net.PTE.Objects;

using Valnelix.Util;
using Valnelix.Dal;

namespace Valnelix.Core.Server
{
    /// <summary>
    /// Script wrapper for a network, adding its address and modules to the common database members.
    /// </summary>
    public class PteNetwork : PteDBObject
    {
        #region Privates

        /// <summary>
        /// Registered under the script type name "Network".
        /// </summary>
        static PWObjectType _type = PWObjectType.RegisterType( typeof( PteNetwork ), "Network" );

        #endregion

        #region Init

        public static void Init()
        {

        }

        #endregion

        #region Construction

        public PteNetwork( PWNetwork obj )
        {
            _value = new DBNetworkId( obj.Id, obj.Name );
        }

        //------

        public PteNetwork( DBObjectId oid )
        {
            // Only a network id may be wrapped; any other id throws.
            if( !( oid is DBNetworkId ) )
                throw new PteException( "Invalid cast to type '{0}'", Info.TypeName );

            _value = oid;
        }

        #endregion

        #region Overrides

        public override PWObjectType GetPWType()
        {
            return _type;
        }

        //----

        public override object Member( PteExpression expr, string name )
        {
            // Whatever the base returns other than a database object is passed on as is. The
            // network members below are looked up only on the object itself.
            object ret = base.Member( expr, name );
            if( !( ret is PWClassObject ) )
                return ret;

            PWNetwork obj = ( PWNetwork )ret;
            // A network that is not stored (Id 0) gives script null for every member here.
            if( obj.Id == 0 )
                return new PWNull();

            switch ( name )
            {
                case "macaddress":
                    return obj.MACAddress;

                case "onlinecount":
                    return obj.OnlineCount;

                case "coordinator":
                    return Box( obj.MC );

                case "modules":
                    {
                        // Keyed by module id as text, e.g. module 12 sits under "12".
                        PWArray ret2 = new PWArray( obj.Modules.Count );
                        foreach( PWModule item in obj.Modules )
                            ret2[ item.Id.ToString() ] = Box( item );
                        return ret2;
                    }
            }
            // Unknown names give UnknownMember rather than null.
            return new PWObjectType.UnknownMember();
        }

        #endregion
    }
}
