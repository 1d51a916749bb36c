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
    /// Script wrapper for a tariff, adding its prices and peak hours to the common database members.
    /// </summary>
    public class PteTariff : PteDBObject
    {
        #region Privates

        /// <summary>
        /// Registered under the script type name "Tariff".
        /// </summary>
        static PWObjectType _type = PWObjectType.RegisterType( typeof( PteTariff ), "Tariff" );

        #endregion

        #region Init

        public static void Init()
        {

        }

        #endregion

        #region Construction

        public PteTariff( PWTariff obj )
        {
            _value = new DBTariffId( obj.Id, obj.Name );
        }

        //------

        public PteTariff( DBObjectId oid )
        {
            // Only a tariff id may be wrapped; any other id throws.
            if( !( oid is DBTariffId ) )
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
            // tariff members below are looked up only on the object itself.
            object ret = base.Member( expr, name );
            if( !( ret is PWClassObject ) )
                return ret;

            PWTariff obj = ( PWTariff )ret;
            // A tariff that is not stored (Id 0) gives script null for every member here.
            if( obj.Id == 0 )
                return new PWNull();

            switch ( name )
            {
                case "tariff":
                    return obj.Tariff;

                case "peaktariff":
                    return obj.PeakTariff;

                case "co2perkwh":
                    return obj.CO2PerkWh;

                case "firstpeakhour":
                    return obj.FirstPeakHour;

                case "lastpeakhour":
                    return obj.LastPeakHour;
            }
            // Unknown names give UnknownMember rather than null.
            return new PWObjectType.UnknownMember();
        }

        #endregion
    }
}
