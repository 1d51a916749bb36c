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
    /// Script wrapper for a switch trigger, adding its switch module and port mask to the common database members.
    /// </summary>
    public class PteTrigger : PteDBObject
    {
        #region Privates

        /// <summary>
        /// Registered under the script type name "Trigger".
        /// </summary>
        static PWObjectType _type = PWObjectType.RegisterType( typeof( PteTrigger ), "Trigger" );

        #endregion

        #region Init

        public static void Init()
        {

        }

        #endregion

        #region Construction

        public PteTrigger( PWTrigger obj )
        {
            _value = new DBTriggerId( obj.Id, obj.Name );
        }

        //------

        public PteTrigger( DBObjectId oid )
        {
            // Only a trigger id may be wrapped; any other id throws.
            if( !( oid is DBTriggerId ) )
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
            // trigger members below are looked up only on the object itself.
            object ret = base.Member( expr, name );
            if( !( ret is PWClassObject ) )
                return ret;

            PWTrigger obj = ( PWTrigger )ret;
            // A trigger that is not stored (Id 0) gives script null for every member here.
            if( obj.Id == 0 )
                return new PWNull();

            switch ( name )
            {
                case "module":
                    return Box( obj.SwitchModule );

                case "portmask":
                    // The mask is handed to scripts as an int.
                    return (int)obj.PortMask;
            }
            // Unknown names give UnknownMember rather than null.
            return new PWObjectType.UnknownMember();
        }

        #endregion
    }
}
