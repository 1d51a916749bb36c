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
    /// Script wrapper for a module, adding its address, type, state and where it is to the common database members.
    /// </summary>
    public class PteModule : PteDBObject
    {
        #region Privates

        /// <summary>
        /// Registered under the script type name "Module".
        /// </summary>
        static PWObjectType _type = PWObjectType.RegisterType( typeof( PteModule ), "Module" );

        #endregion

        #region Init

        public static void Init()
        {

        }

        #endregion

        #region Construction

        public PteModule( PWModule obj )
        {
            _value = new DBModuleId( obj.Id, obj.Name );
        }

        //------

        public PteModule( DBObjectId oid )
        {
            // Only a module id may be wrapped; any other id throws.
            if( !( oid is DBModuleId ) )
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
            // module members below are looked up only on the object itself.
            object ret = base.Member( expr, name );
            if( !( ret is PWClassObject ) )
                return ret;

            PWModule obj = ( PWModule )ret;
            // A module that is not stored (Id 0) gives script null for every member here.
            if( obj.Id == 0 )
                return new PWNull();

            switch ( name )
            {
                case "macaddress":
                    return obj.MACAddress;

                case "type":
                    return obj.Type;

                case "online":
                    return obj.Online;

                case "appliance":
                    // Related objects are returned boxed as script wrappers.
                    return Box( obj.Appliance );

                case "network":
                    return Box( obj.Network );

                case "room":
                    return Box( obj.Room );
            }
            // Unknown names give UnknownMember rather than null.
            return new PWObjectType.UnknownMember();
        }

        #endregion
    }
}
