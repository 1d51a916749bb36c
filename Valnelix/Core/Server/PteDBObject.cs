/*
 * Wraps stored records as script values: _value holds a DBObjectId, and the record is loaded
 * through it only when a member, comparison or name is needed. Box turns records or identifiers
 * into the matching typed wrapper, and Construct resolves a script constructor call such as
 * group(...) by uuid, then name, then numeric id before boxing the result. Member handles the
 * members every record type shares and, for any other name, returns the loaded record itself,
 * which subclasses such as PteGroup take as the signal to handle type-specific members. Equality
 * compares only ids.
 */
using System;

using Valnelix.Net.PTE;
using Valnelix.Net.PTE.Parser;
using Valnelix.Net.PTE.Functions;
using Valnelix.Net.PTE.Objects;

using Valnelix.Dal;
using Valnelix.Util;

namespace Valnelix.Core.Server
{
    public class PteDBObject : PWCustom
    {
        #region Public

        public PWClassObject Object
        {
            get 
            {
                // Goes through the identifier's cached getter, so repeated reads load the record
                // only once.
                return ( ( DBObjectId )_value ).DBObject;
            }
        }

        #endregion

        #region Overrides

        public override string ToString()
        {
            // A group named Kitchen would print as its type name followed by ['Kitchen'], using
            // the name stored in the identifier rather than the live record.
            return string.Format( "{0}['{1}']", Info.TypeName, ( ( DBObjectId )_value ).Name );
        }

        //-----

        public override IPWValue Clone()
        {
            // Clone and Reference both build a new wrapper around the same DBObjectId instance, so
            // the copy shares the identifier and its cached record.
            return ( ( DBObjectId )Value ).NewPteObject;
        }

        public override IPWValue Reference()
        {
            return ( ( DBObjectId )Value ).NewPteObject;
        }

        //-----

        public override object Member( PteExpression expr, string name )
        {
            // Members known to the base type win; only an UnknownMember result falls through to
            // the record-specific names below.
            object ret = base.Member( expr, name );
            if( !( ret is PWObjectType.UnknownMember ) )
                return ret;

            DBObjectId oid = (DBObjectId)_value;

            // An id of 0 means no record, so every record member then reads as null instead of
            // loading anything.
            if( oid.Id == 0 )
                return new PWNull();

            // The lookup may still yield a record with id 0, which is also reported as null.
            PWClassObject obj = oid.DBObject;
            if( obj.Id == 0 )
                return new PWNull();

            switch( name )
            {
                case "createddate":
                    return obj.CreatedDate;
                case "deleteddate":
                    return obj.DeletedDate;
                case "id":
                    return obj.Id;
                case "uuid":
                    return obj.UUId;
                case "name":
                    return obj.Name;
                case "row":
                    // Assumes the loaded record is a PWDataObject; the cast throws if it is not.
                    return new PWArray( ( ( PWDataObject )oid.DBObject ).Row );

                case "getpersistent":
                case "getextra":
                    {
                        PWPteParser.CheckConfigFeature();

                        // At least one argument is required; the second is an optional default
                        // returned when the parameter is missing.
                        PWArray args = expr.ExpectArgs( GetPWType().Name + "." + name, new Type[] { typeof( PWString ), typeof( PWString ) },
                            1 );

                        string val = args[ 0 ].Value.ToString();
                        string def = args.Count > 1 ? args[ 1 ].Value.ToString() : "";

                        // Keys are stored with a PTE prefix and lowercased, so getextra("Color")
                        // and getextra("color") read the same parameter.
                        return obj.GetParameter( "PTE" + val.ToLower(), def );
                    }
                case "setpersistent":
                case "setextra":
                    {
                        PWPteParser.CheckConfigFeature();

                        PWArray args = expr.ExpectArgs( GetPWType().Name + "." + name, new Type[] { typeof( PWString ), typeof( PWString ) },
                            2 );

                        string par = args[ 0 ].Value.ToString();
                        string val = args[ 1 ].Value.ToString();

                        // An empty value removes the parameter instead of storing an empty string.
                        if( val.Length == 0 )
                            obj.ClearParameter( "PTE" + par.ToLower() );
                        else
                            obj.SetParameter( "PTE" + par.ToLower(), val );
                    }
                    return true;

                case "runtime":
                    {
                        // The array is created on first use and kept on the record, so values put
                        // into it stay available for as long as that record instance is cached.
                        if( obj.RunTimeObject == null )
                            obj.RunTimeObject = new PWArray();

                        return obj.RunTimeObject as PWArray;
                    }

                // Returning the record itself is the hand-off to subclasses: PteGroup.Member
                // treats a PWClassObject result as a name still to be resolved.
                default:
                    return obj;
            }
        }

        //-----

        public override object Operate( PteExpression exp, string oper, IPWValue obj2 )
        {
            if( obj2 == null )
                return null;

            // Both the wrapper type and the identifier type must match, so a group can never be
            // compared with an appliance.
            if( obj2.GetType() != GetType() || obj2.Value.GetType() != Value.GetType() )
                throw new PteException( "Object of type {0} expected.", Info.TypeName );

            // Only ids are compared; two wrappers for the same record are equal even if their
            // stored names differ.
            int id1 = ( ( DBObjectId )base.Value ).Id;
            int id2 = ( ( DBObjectId )obj2.Value ).Id;

            switch( oper )
            {
                case "==":
                    return id1 == id2;
                case "!=":
                    return id1 != id2;
            }

            // Any operator other than == and != is not handled here and yields null.
            return null;
        }

        #endregion

        #region Making New

        /// <summary>
        /// Registered name and type used by GetPWType; subclasses override GetPWType with their own
        /// registration.
        /// </summary>
        private static PWObjectType _type = PWObjectType.RegisterType( typeof( PteAppliance ), "DBObject" );

        //----

        public virtual PWObjectType GetPWType()
        {
            return _type;
        }

        //-----

        public static IPWValue Box( object obj )
        {
            // Order matters: identifiers are boxed before records, and a record with id 0 becomes
            // null before its subtype is checked.
            if( obj == null )
                return new PWNull();

            if( obj is DBObjectId )
                return( ( DBObjectId )obj ).NewPteObject;

            if( obj is PWClassObject )
            {
                if( ( ( PWClassObject )obj ).Id == 0 )
                    return new PWNull();

                if( obj is PWAppliance )
                    return new PteAppliance( ( PWAppliance )obj );

                if( obj is PWModule )
                    return new PteModule( ( PWModule )obj );

                if( obj is PWNetwork )
                    return new PteNetwork( ( PWNetwork )obj );

                if( obj is PWRoom )
                    return new PteRoom( ( PWRoom ) obj );

                if( obj is PWGroup )
                    return new PteGroup( ( PWGroup ) obj );

                if( obj is PWSchedule )
                    return new PteSchedule( ( PWSchedule ) obj );

                if( obj is PWTariff )
                    return new PteTariff( ( PWTariff ) obj );

            }

            // Anything that is not a known record type, including a PWClassObject of another
            // subtype, is wrapped as a plain PWCustom.
            return new PWCustom( obj );
        }

        //----

        public static Type Box(Type tp)
        {
		    // Maps a record type to its wrapper type, for example PWGroup to PteGroup.
		    if (tp == typeof(PWAppliance))
			    return typeof(PteAppliance);
		    if (tp == typeof(PWRoom))
			    return typeof(PteRoom);
		    if (tp == typeof(PWGroup))
			    return typeof(PteGroup);
   		    if (tp == typeof(PWModule))
			    return typeof(PteModule);
		    if (tp == typeof(PWNetwork))
			    return typeof(PteNetwork);
		    if (tp == typeof(PWSchedule))
			    return typeof(PteSchedule);
		    if (tp == typeof(PWTariff))
			    return typeof(PteTariff);

		    // Unmapped types yield the PWNull type rather than null.
		    return typeof(PWNull);
    	}

        //------

        public static object BaseMethod(PteExpression expr, string type)
        {
            // Skips the dot, reads the method name and always throws, since no base methods exist
            // for these classes.
            expr.Script.SkipChar();

            string name = expr.Script.NextWord;

            throw new PteException( expr.Script, "Unknown base method for class '{0}': {1}.", type, name );
        }

        //-----

        public static IPWValue Construct( PteExpression expr, string name )
        {
            // A dot right after the class name means a static-style call such as group.x, which is
            // routed to BaseMethod instead of taking arguments.
            if( expr.Script.PeekChar == '.' )
                return ( PteDBObject )Box(BaseMethod(expr, name));

            IPWValue arg;
            PWArray  args;

            switch( name )
            {
                case "appliance":
                    arg = expr.Expect1Arg("Constructor " + name + "()");
                    if( arg is PteAppliance )
                        return ( PteDBObject )arg;

                    // Only numbers and strings can be resolved; an existing wrapper of the right
                    // type is returned unchanged above.
                    if(!(arg is PWFloat || arg is PWString))
                        throw new PteException( "Invalid constructor for class '{0}' from '{1}'", "Aplliance", arg.Info.TypeName );

                    PWAppliance appl = null;
                    // A 32-character hex string is first tried as a uuid; the fallbacks below run
                    // when that fails or the string is not such a value.
                    if( arg.ToString().Length == 32 && PWBin.IsHex( arg.ToString() ) )
                    {
                        appl = PWClassObject.GetByUuid( typeof( PWAppliance ), arg.ToString()) as PWAppliance;
                    }

                    // For a string the name is tried next, then the numeric id; for a number only
                    // the id. Example: the string "12" looks up a name "12" first and, failing
                    // that, id 12, while the number 12 goes straight to id 12.
                    if( appl == null || appl.Id == 0 )
                    {
                        if( !( arg is PWFloat ) )
                            appl = PWAppliance.GetByName( arg.ToString() );

                        if( appl == null || appl.Id == 0 )
                            appl = PWAppliance.Get( new PWFloat( arg ).Int );
                    }

                    // Box turns a missing or id-0 result into null, so an unresolved argument
                    // never yields an empty wrapper.
                    return Box(appl);

                case "group":
                    arg = expr.Expect1Arg("Constructor " + name + "()");
                    if( arg is PteGroup )
                        return ( PteDBObject )arg;

                    if(!(arg is PWFloat || arg is PWString))
                        throw new PteException( "Invalid constructor for class '{0}' from '{1}'", "Group", arg.Info.TypeName );

                    PWGroup grp = null;
                    if( arg.ToString().Length == 32 && PWBin.IsHex( arg.ToString() ) )
                    {
                        grp = PWClassObject.GetByUuid( typeof( PWGroup), arg.ToString()) as PWGroup;
                    }

                    if( grp == null || grp.Id == 0 )
                    {
                        if( !( arg is PWFloat ) )
                            grp = PWGroup.GetByName( arg.ToString() );

                        if( grp == null || grp.Id == 0 )
                            grp = PWGroup.Get( new PWFloat( arg ).Int );
                    }

                    return Box(grp);

                case "module":
                    arg = expr.Expect1Arg( "Constructor " + name + "()" );
                    if( arg is PteModule )
                        return ( PteDBObject )arg;

                    if(!(arg is PWFloat || arg is PWString))
                        throw new PteException( "Invalid constructor for class '{0}' from '{1}'", "Module", arg.Info.TypeName );

                    PWModule module = null;
                    if( arg.ToString().Length == 32 && PWBin.IsHex( arg.ToString() ) )
                    {
                        module = PWClassObject.GetByUuid( typeof( PWModule ), arg.ToString() ) as PWModule;
                    }

                    if( module == null || module.Id == 0 )
                    {
                        if( !( arg is PWFloat ) )
                            module = PWClassObject.GetByName( typeof(PWModule), arg.ToString() ) as PWModule;

                        if( module == null || module.Id == 0 )
                            module = PWModule.Get( new PWFloat( arg ).Int );
                    }

                    return Box( module );

                case "network":
                    arg = expr.Expect1Arg( "Constructor " + name + "()" );
                    if( arg is PteNetwork )
                        return ( PteDBObject )arg;

                    if( !( arg is PWFloat || arg is PWString ) )
                        throw new PteException( "Invalid constructor for class '{0}' from '{1}'", "Network", arg.Info.TypeName );

                    PWNetwork network = null;
                    if( arg.ToString().Length == 32 && PWBin.IsHex( arg.ToString() ) )
                    {
                        network = PWClassObject.GetByUuid( typeof( PWNetwork), arg.ToString()) as PWNetwork;
                    }

                    if( network == null || network.Id == 0 )
                    {
                        if( !( arg is PWFloat ) )
                            network = PWClassObject.GetByName( typeof(PWNetwork), arg.ToString() ) as PWNetwork;

                        if( network == null || network.Id == 0 )
                            network = PWNetwork.Get( new PWFloat( arg ).Int );
                    }

                    return Box( network );

                case "room":
                    arg = expr.Expect1Arg( "Constructor " + name + "()" );
                    if( arg is PteRoom )
                        return ( PteDBObject )arg;

                    if( !( arg is PWFloat || arg is PWString ) )
                        throw new PteException( "Invalid constructor for class '{0}' from '{1}'", "Room", arg.Info.TypeName );

                    PWRoom room = null;
                    if( arg.ToString().Length == 32 && PWBin.IsHex( arg.ToString() ) )
                    {
                        room = PWClassObject.GetByUuid( typeof( PWRoom), arg.ToString()) as PWRoom;
                    }

                    if (room == null || room.Id == 0)
                    {
                        if( !( arg is PWFloat ) )
                            room = PWClassObject.GetByName( typeof(PWRoom), arg.ToString() ) as PWRoom;

                        if( room == null || room.Id == 0 )
                            room = PWRoom.Get( new PWFloat( arg ).Int );
                    }

                    return Box( room );

                case "schedule":
                    arg = expr.Expect1Arg( "Constructor " + name + "()" );
                    if( arg is PteSchedule )
                        return ( PteDBObject )arg;

                    if( !( arg is PWFloat || arg is PWString ) )
                        throw new PteException( "Invalid constructor for class '{0}' from '{1}'", "Schedule", arg.Info.TypeName );

                    PWSchedule schedule = null;
                    if( arg.ToString().Length == 32 && PWBin.IsHex( arg.ToString() ) )
                    {
                        schedule = PWClassObject.GetByUuid( typeof( PWSchedule), arg.ToString()) as PWSchedule;
                    }

                    if( schedule == null || schedule.Id == 0 )
                    {
                        if( !( arg is PWFloat ) )
                            schedule = PWClassObject.GetByName( typeof(PWSchedule), arg.ToString() ) as PWSchedule;

                        if( schedule == null || schedule.Id == 0 )
                            schedule = PWSchedule.Get( new PWFloat( arg ).Int );
                    }

                    return Box( schedule );

                case "tariff":
                    // Tariffs take an optional second numeric argument, used only when the first
                    // is a date.
                    args = expr.ExpectArgs( "Constructor " + name + "()", new Type[] { null, typeof( PWFloat ) }, 1 );
                    arg = args[ 0 ];
                    if( arg is PteTariff )
                        return ( PteDBObject )arg;

                    if( !( arg is PWFloat || arg is PWString )
                        && !(arg is PWDateTime ) )
                        throw new PteException( "Invalid constructor for class '{0}' from '{1}'", "Schedule", arg.Info.TypeName );

                    PWTariff tarif = null;
                    // A date selects the tariff valid at that moment; the log type defaults to 1
                    // when no second argument is given.
                    if( arg is PWDateTime )
                    {
                        DateTime ad=(DateTime)arg.Value;
                        tarif = PWTariff.GetByDate(ad, ( PWEnum.LogDataType )( args.Count > 1 ? ( ( PWFloat )args[ 1 ] ).Int : 1 ));
                    }
                    else
                    {   
                        if (arg.ToString().Length == 32 && PWBin.IsHex(arg.ToString()))
                        {
                            tarif = PWClassObject.GetByUuid(typeof(PWTariff), arg.ToString()) as PWTariff;
                        }

                        if (tarif == null || tarif.Id == 0)
                        {
                            if (!(arg is PWFloat))
                                tarif = PWClassObject.GetByName(typeof(PWTariff), arg.ToString()) as PWTariff;

                            if (tarif == null || tarif.Id == 0)
                                tarif = PWTariff.Get(new PWFloat(arg).Int);
                        }
                    }

                    return Box( tarif );
            }

            // Unknown class names return null so the caller can try other constructors.
            return null;
        }

        #endregion

        #region Other

        public override int CompareTo( object y )
        {
            PteDBObject obj = y as PteDBObject;

            // Ordering is by the loaded records' names, which loads both records if needed.
            if( obj != null )
                return Object.Name.CompareTo( obj.Object.Name );

            // Any non-record value sorts after this one.
            return -1;
        }

        #endregion
    }
}
