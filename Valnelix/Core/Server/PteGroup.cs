/*
 * Exposes a stored group to scripts as a typed value: its members read group state, change
 * membership, switch its appliances, fetch their logs and change group settings. Member first lets
 * PteDBObject resolve shared members; only when that returns the group record itself does the name
 * get handled here. Settings use set-prefixed names such as setname and are written to storage
 * right after each change. Names handled nowhere return UnknownMember so lookup can go on.
 */
using System;
using System.Collections.Generic;

using Valnelix.Net.PTE;
using Valnelix.Net.PTE.Parser;
using Valnelix.Net.PTE.Functions;
using Valnelix.Net.PTE.Objects;

using Valnelix.Core.Threads;
using Valnelix.Util;
using Valnelix.Dal;

namespace Valnelix.Core.Server
{
    public class PteGroup : PteDBObject
    {
        #region Privates

        static PWObjectType _type = PWObjectType.RegisterType( typeof( PteGroup ), "Group" );

        #endregion

        #region Init

        public static void Init()
        {

        }

        #endregion

        #region Construction

        public PteGroup( PWGroup grp )
        {
            // Captures the group's id and name now; the record itself is loaded again later
            // through the identifier.
            _value = new DBGroupId( grp.Id, grp.Name );
        }

        //------

        public PteGroup( DBObjectId oid )
        {
            // Only group identifiers are accepted, so Object can always be cast to PWGroup.
            if( !( oid is DBGroupId ) )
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
            object ret = base.Member( expr, name );
            // Anything other than the group record means the base class already produced the
            // answer, a null included.
            if( !( ret is PWClassObject ) )
                return ret;

            PWGroup obj = ( PWGroup )ret;
            if( obj.Id == 0 )
                return new PWNull();

            switch ( name )
            {
                case "appliances":
                    {
                        IList<PWAppliance> list = obj.Appliances;
                        PWArray ret2 = new PWArray( list.Count );

                        // Entries are keyed by appliance id as text, so the array can be indexed
                        // by id.
                        foreach( PWAppliance appl in list )
                            ret2[ appl.Id.ToString() ] = new PteAppliance( appl );

                        return ret2;
                    }

                case "add":
                    {
                        PWPteParser.CheckConfigFeature();

                        IPWValue arg1 = expr.Expect1Arg( _type.Name + "." + name, typeof(PteAppliance) );
                        PWAppliance appl = ( ( PteAppliance )arg1 ).Object as PWAppliance;

                        // Adding an appliance that is already a member returns false and changes
                        // nothing; true means it was added.
                        if( obj.Appliances.Contains( appl ) )
                            return false;

                        obj.AddAppliance( appl );
                    }
                    return true;

                case "broadcastmacaddress":
                    return obj.BroadcastMac;

                case "hidden":
                    return obj.IsHidden;

                case "powerstate":
                    // Switch states other than on and off, such as a mixed group, read as
                    // "unknown".
                    switch( obj.SwitchStatus )
                    {
                        case PWEnum.SwitchState.SwitchedOn:
                            return "on";
                        case PWEnum.SwitchState.SwitchedOff:
                            return "off";
                    }
                    return "unknown";

                case "powerusage":
                    return obj.CurrentPowerUsage;

                case "log":
                    {
                        PWPteParser.CheckFeature();

                        PWArray args = expr.ExpectArgs( _type.Name + "." + name, new Type[] { typeof( PWDateTime ), typeof( PWDateTime ), typeof( PWFloat ) },
                            1 );

                        DateTime fromDt = ( ( PWDateTime )args[ 0 ] ).DateTime;
                        // Only the start date is required; the end defaults to the start and the
                        // log type to 1.
                        DateTime toDt = args.Count > 1 ? ( ( PWDateTime )args[ 1 ] ).DateTime : fromDt;
                        int logType = args.Count > 2 ? ( ( PWFloat )args[ 2 ] ).Int : 1;

                        PWDBObject.Trace( "GetLogData", "Group={0}", obj.Name );

                        return PteValnelix.GetLogData( obj.Appliances, logType, fromDt, toDt );
                    }

                case "remove":
                    {
                        PWPteParser.CheckConfigFeature();

                        IPWValue arg1 = expr.Expect1Arg( _type.Name + "." + name, typeof( PteAppliance ) );
                        PWAppliance appl = ( ( PteAppliance )arg1 ).Object as PWAppliance;

                        // Mirrors add: false when the appliance is not a member, true after it was
                        // removed.
                        if( !obj.Appliances.Contains( appl ) )
                            return false;

                        obj.RemoveAppliance( appl );
                    }
                    return true;

                case "schedule":
                    // Box returns null when the group has no schedule.
                    return Box( obj.ScheduleItem.Schedule );

                case "sendschedules":
                    {
                        PWPteParser.CheckConfigFeature();

                        expr.ExpectArgs( _type.Name + "." + name, new Type[] { } );

                        // Takes no arguments; the result of sending the schedules to the group's
                        // appliances is passed back to the script.
                        return SendScheduleThread.SendSchedules( obj.Appliances );
                    }

                case "switchon":
                case "switchoff":
                    {
                        expr.ExpectArgs( _type.Name + "." + name, new Type[] { } );

                        // Unlike add and remove, switching needs no configuration feature; the
                        // name alone picks on or off.
                        PWCore.SwitchGroup( obj, name == "switchon" );
                    }
                    return true;

                case "triggers":
                    {
                        IList<PWTrigger> list = obj.Triggers;
                        PWArray ret2 = new PWArray( list.Count );

                        foreach( PWTrigger appl in list )
                            ret2[ appl.Id.ToString() ] = new PteTrigger( appl );

                        return ret2;
                    }

                case "totalusage":
                    return obj.TotalUsage;

                case "totalusagetoday":
                    return obj.TotalUsageToday;

                case "statusimagename":
                    return PWCore.GetGroupStateImage( obj, 32 );

                case "hasswitch":
                    // A group counts as switchable when at least one trigger is linked to it.
                    return obj.Triggers.Count > 0;

                case "type":
                    {
                        return obj.Type;
                    }

                case "typetext":
                    {
                        // An unrecognised type falls back to the title of the "report" entry.
                        string key = PWGroup.TypeList.ContainsKey(obj.Type) ? obj.Type : "report";
                        return ( ( PWItem )PWGroup.TypeList[ key ] ).Title.ToString();
                    }

                default:
                    // Setters are written as set plus the setting name, so setname changes the
                    // name; an unknown setter ends in UnknownMember.
                    if( name.StartsWith( "set") )
                    {
                        string type = name.Substring( 3 );

                        switch( type )
                        {
			                case "name":
                            {
                                IPWValue arg1 = expr.Expect1Arg( _type.Name + "." + name, typeof( PWString ));
                                string val = ( ( PWString )arg1 ).ToString();

                                PWFormat.ValidateName( val );

                                // The name is validated, a placeholder is put in place, and then
                                // the unique name found by FindNextName is stored before saving.
                                obj.Name = "...";
                                val = PWGroup.FindNextName( typeof(PWGroup), val );
                                obj.Name = val;

                                obj.Store();

                                return true;
                            }

                            case "hidden":
                            {
                                IPWValue arg1 = expr.Expect1Arg( _type.Name + "." + name, typeof( PWBool ) );
                                bool val = ( bool )arg1.Value;

                                obj.IsHidden = val;
                                obj.Store();

                                return true;
                            }

                            case "schedule":
                            {
                                PWPteParser.CheckConfigFeature();

                                IPWValue arg1 = expr.Expect1Arg( _type.Name + "." + name, typeof( PteSchedule ) );

                                PteSchedule sched = arg1 as PteSchedule;
                                // A value that is not a schedule clears the group's own schedule
                                // item instead of setting one.
                                if( sched == null )
                                {
                                    PWScheduleItem.Clear( obj );
                                    return true;
                                }

                                // A new item gets priority 50 when no schedule is active or the
                                // group already has its own item; otherwise it goes one below the
                                // active one, so an active priority of 30 gives 29.
                                if( obj.ActiveSchedule.ScheduleId == 0 || obj.ScheduleItem.ScheduleId > 0 )
                                    PWScheduleItem.Set( obj, sched.Object.Id, 50 );
                                else
                                    PWScheduleItem.Set( obj, sched.Object.Id, obj.ActiveSchedule.Priority - 1 );

                                return true;
                            }

                            case "type":
                            {
                                PWPteParser.CheckConfigFeature();

                                IPWValue arg1 = expr.Expect1Arg( _type.Name + "." + name, typeof( PWString ) );
                                string val = ( ( PWString ) arg1 ).ToString().ToLower();

                                // Type names are lowercased first; an unknown type returns null
                                // and stores nothing, while success returns the group record.
                                if( !PWGroup.TypeList.ContainsKey( val ) )
                                    return null;

                                obj.Type = val;
                                obj.Store();

                                return obj;
                            }

                            case "usebroadcast":
                            {
                                IPWValue arg1 = expr.Expect1Arg( _type.Name + "." + name, typeof( PWBool ) );
                                bool val = ( bool )arg1.Value;

                                obj.UseBroadcast = val;
                                obj.Store();

                                return true;
                            }
                        }
                    }
                    break;
            }

            // Reached for unmatched names and setters, letting the caller report or resolve the
            // member elsewhere.
            return new PWObjectType.UnknownMember();
        }

        #endregion        
    }
}
