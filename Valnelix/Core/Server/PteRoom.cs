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
    /// Script wrapper for a room, adding its type, appliances and modules to the common database members.
    /// </summary>
    public class PteRoom : PteDBObject
    {
        #region Privates

        /// <summary>
        /// Registered under the script type name "Room".
        /// </summary>
        static PWObjectType _type = PWObjectType.RegisterType( typeof( PteRoom ), "Room" );

        #endregion

        #region Init

        public static void Init()
        {

        }

        #endregion

        #region Construction

        public PteRoom( PWRoom obj )
        {
            _value = new DBRoomId( obj.Id, obj.Name );
        }

        //------

        public PteRoom( DBObjectId oid )
        {
            // Only a room id may be wrapped; any other id throws.
            if( !( oid is DBRoomId ) )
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
            // Whatever the base returns other than a database object is passed on as is. The room
            // members below are looked up only on the object itself.
            object ret = base.Member( expr, name );
            if( !( ret is PWClassObject ) )
                return ret;

            PWRoom obj = ( PWRoom )ret;
            // A room that is not stored (Id 0) gives script null for every member here.
            if( obj.Id == 0 )
                return new PWNull();

            switch ( name )
            {
                case "type":
                    return obj.Type;

                case "appliances":
                    {
                        // Keyed by appliance id as text, e.g. appliance 7 sits under "7".
                        PWArray ret2 = new PWArray( obj.Appliances.Count );
                        foreach( PWAppliance item in obj.Appliances )
                            ret2[ item.Id.ToString() ] = Box( item );
                        return ret2;
                    }

                case "modules":
                    {
                        // Keyed by module id as text, the same way as the appliances.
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
