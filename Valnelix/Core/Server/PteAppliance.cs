/*
 * Exposes one stored appliance to the script parser as an object whose members are looked up by
 * lower-case name. Member first lets the base class resolve the record; read members return its
 * properties, some rounded or derived, while "set" members check their arguments, change the
 * record and store it. Changing the type or producer flag can replace the appliance with a copy,
 * then resets its tariff logs, recalculates totals and erases the module log. Log reading and
 * schedule or configuration changes first pass feature checks in the parser.
 */
using System;
using System.Collections.Generic;
using Valnelix.Dal;
using Valnelix.Net;
using Valnelix.Net.PTE;
using Valnelix.Net.PTE.Objects;
using Valnelix.Net.PTE.Parser;
using Valnelix.Util;
using Valnelix.Core.Threads;

namespace Valnelix.Core.Server
{
  public class PteAppliance : PteDBObject
  {
    /// <summary>
    /// The registered type name also prefixes every argument-check message, as in "Appliance.log".
    /// </summary>
    private static PWObjectType _type = PWObjectType.RegisterType(typeof(PteAppliance), "Appliance");

    /***** static functions *****/

    public static new void Init() {}

    /***** public functions *****/

    public PteAppliance(PWAppliance appl)
    {
      // The wrapped value keeps the appliance id together with its name.
      _value = new DBApplianceId(appl.Id, appl.Name);
    }

    public override PWObjectType GetPWType() { return _type; }

    public PteAppliance(DBObjectId oid)
    {
      // Only appliance ids can be wrapped; any other id kind throws instead of being stored.
      if (!(oid is DBApplianceId)) throw new PteException("Invalid cast to type '{0}'", Info.TypeName);
      _value = oid;
    }

    public override object Member(PteExpression expr, string name)
    {
      // When the base class resolves the name itself, its result is returned unchanged; only a
      // class object, the loaded record, falls through to the appliance members below.
      object obj = base.Member(expr, name);
      if (!(obj is PWClassObject)) return obj;

      PWAppliance appl = (PWAppliance)obj;
      switch (name)
      {
      case "donotswitchoff":
        return appl.DoNotSwitchOff;
      case "respondtobroadcasts":
        return appl.DoRespondToBroadcasts;
      case "firstseendate":
        return appl.FirstSeenDate;
      case "groups":
        IList<PWGroup> groups = appl.Groups;
        PWArray items = new PWArray(groups.Count);
        // The array is keyed by each group's id as a string, so an id appears once.
        foreach (PWGroup grp in groups) items[grp.Id.ToString()] = new PteGroup(grp);
        return items;
      case "imagename":
        return appl.ImageName;
      case "isoff":
        return (!appl.PoweredOn);
      case "ison":
        return appl.PoweredOn;
      case "isproducer":
        return appl.IsProducer;
      case "isonline":
        return appl.Online;
      case "lastseendate":
        return appl.LastSeenDate;
      case "lastseenseconds":
        return appl.LastSeenSeconds;
      case "log":
        PWPteParser.CheckFeature();
        // Only the start date is required. For example, log(d) sets end to d and the count to 1,
        // and log(d1, d2, 5) asks for 5 entries between d1 and d2.
        PWArray args = expr.ExpectArgs(_type.Name + "." + name, new Type[] { typeof(PWDateTime), typeof(PWDateTime), typeof(PWFloat) }, 1);
        DateTime start = ((PWDateTime)args[0]).DateTime;
        DateTime end = (args.Count > 1) ? ((PWDateTime)args[1]).DateTime : start;
        int Num = (args.Count > 2) ? ((PWFloat)args[2]).Int : 1;
        return PteValnelix.GetLogData(new List<PWAppliance> { appl }, Num, start, end);
      case "module":
        return Box(appl.Module);
      case "notinnetwork":
        return appl.NotInAnyNetwork;
      case "powerstate":
        return appl.SwitchStatusName;
      case "powerusage":
        return Math.Round(appl.CurrentUsage, 1);
      case "room":
        return Box(appl.Room);
      case "schedule":
        return Box(appl.ScheduleItem.Schedule);
      case "sendschedule":
        PWPteParser.CheckConfigFeature();
        expr.ExpectArgs(_type.Name + "." + name);
        // Takes no arguments and queues the appliance's module for a schedule send, returning that
        // call's result.
        return SendScheduleThread.AddModuleAndSend(appl.Module);
      case "switchon":
        expr.ExpectArgs(_type.Name + "." + name);
        PWCore.SwitchAppliance(appl, true);
        return true;
      case "switchoff":
        expr.ExpectArgs(_type.Name + "." + name);
        PWCore.SwitchAppliance(appl, false);
        return true;
      case "statusimagename":
        return PWCore.GetApplianceImage(appl, 32);
      case "skipintotals":
        return appl.SkipInTotals;
      case "tarifftype":
        return appl.TariffType;
      case "totalusage":
        return Math.Round(appl.TotalUsage, 4);
      case "totalusagestartdate":
        return appl.TotalResetDate;
      case "totalusagetoday":
        // During the first hour of the day, today's running total is not used; yesterday's log is
        // loaded and its day total computed instead, so a read at 00:30 gives yesterday's usage.
        if (DateTime.Now.Hour != 0) return Math.Round(appl.TotalUsageToday, 4);
        PWApplianceLog log = PWApplianceLog.Get(DateTime.Now.Date.AddDays(-1), appl.Id, appl.TariffType);
        log.CalcDayTotal();
        return Math.Round(log.TotalUsageThisDay, 4);
      case "type":
        // Maps the stored type to its registered item and returns that item's key as a string.
        return ((PWItem)PWValnelix.GetApplianceType(appl.Type)).Key.ToString();
      case "typetext":
        return ((PWItem)PWValnelix.GetApplianceType(appl.Type)).Title;
      default:
        // "set" names drop the prefix, so "setname" matches "name"; a name matching no case falls
        // through to the final null.
        if (name.StartsWith("set"))
        {
          string prop = name.Substring(3);
          switch (prop)
          {
          case "donotswitchoff":
            IPWValue val = expr.Expect1Arg(_type.Name + "." + name, typeof(PWBool));
            appl.DoNotSwitchOff = (bool)val.Value;
            appl.Store();
            return true;
          case "respondtobroadcasts":
            val = expr.Expect1Arg(_type.Name + "." + name, typeof(PWBool));
            appl.DoRespondToBroadcasts = (bool)val.Value;
            appl.Store();
            return true;
          case "firstseendate":
            PWPteParser.CheckConfigFeature();
            val = expr.Expect1Arg(_type.Name + "." + name, typeof(PWDateTime));
            DateTime date = ((PWDateTime)val).DateTime;
            // Dates before the epoch are rejected; an earlier valid date also moves CreatedDate
            // back so it is never after FirstSeenDate.
            if (date < Constant.VALNELIX_EPOCH)
              throw new PteException("Invalid date for {0}: {1}", _type.Name + "." + name, val.ToString());
            if (date < appl.CreatedDate) appl.CreatedDate = date;
            appl.FirstSeenDate = date;
            appl.Store();
            return true;
          case "notinnetwork":
            val = expr.Expect1Arg(_type.Name + "." + name, typeof(PWBool));
            appl.NotInNetwork = (bool)val.Value;
            appl.Store();
            return true;
          case "name":
            val = expr.Expect1Arg(_type.Name + "." + name, typeof(PWString));
            string Name = val.ToString();
            PWFormat.ValidateName(Name);
            // A placeholder name is stored first, so when FindNextName runs, this record no longer
            // holds its old name.
            appl.Name = "...";
            appl.Store();
            Name = PWClassObject.FindNextName(typeof(PWAppliance), Name);
            appl.Name = Name;
            appl.Store();
            return true;
          case "schedule":
            PWPteParser.CheckConfigFeature();
            val = expr.Expect1Arg(_type.Name + "." + name, typeof(PteSchedule));
            PteSchedule sched = val as PteSchedule;
            // A null schedule argument clears the appliance's schedule item instead of setting
            // one.
            if (sched == null)
            {
              PWScheduleItem.Clear(appl);
              return true;
            }
            // With no active schedule, or with a schedule item already set, the priority is 50;
            // otherwise it is one below the active schedule's, so a priority of 30 gives 29.
            if (appl.ActiveSchedule.ScheduleId == 0 || appl.ScheduleItem.ScheduleId > 0)
              PWScheduleItem.Set(appl, sched.Object.Id, 50);
            else
              PWScheduleItem.Set(appl, sched.Object.Id, appl.ActiveSchedule.Priority-1);
            return true;
          case "skipintotals":
            val = expr.Expect1Arg(_type.Name + "." + name, typeof(PWBool));
            appl.SkipInTotals = (bool)val.Value;
            appl.Store();
            return true;
          case "totalusage":
            val = expr.Expect1Arg(_type.Name + "." + name, typeof(PWFloat));
            appl.TotalUsage = ((PWFloat)val).Float;
            appl.Store();
            return true;
          case "totalusagestartdate":
            val = expr.Expect1Arg(_type.Name + "." + name, typeof(PWDateTime));
            date = ((PWDateTime)val).DateTime;
            if (date < appl.FirstSeenDate) date = appl.FirstSeenDate;
            appl.TotalResetDate = date;
            appl.Store();
            return true;
          case "type":
            PWArray vals = expr.ExpectArgs(_type.Name + "." + name, new Type[] { typeof(PWString), typeof(PWBool) }, 1);
            // The type key is looked up in lower case; an unknown type returns null without
            // changing anything.
            string type = vals[0].ToString().ToLower();
            PWType newtype;
            if (!PWAppliance.TypeList.TryGetValue(type, out newtype))
              return null;
            if (newtype.Key.ToString() != appl.Type)
            {
              type = newtype.Key.ToString();
              // A true second argument on an appliance older than one hour copies it under the new
              // type and title and deletes the old record, so the later steps act on the copy;
              // otherwise type and name change in place.
              if (vals.Count > 1 && ((PWBool)vals[1] as PWBool).Bool)
              {
                TimeSpan age = DateTime.Now.Subtract(appl.CreatedDate);
                if (age.TotalHours > 1)
                {
                  PWAppliance newappl = PWCore.CopyAppliance(appl, type, newtype.Title);
                  appl.Delete();
                  appl = newappl;
                }
                else
                {
                  appl.Type = type;
                  appl.Name = PWClassObject.FindNextName(typeof(PWAppliance), newtype.Title);
                }
              }
              else
              {
                appl.Type = type;
                appl.Name = PWClassObject.FindNextName(typeof(PWAppliance), newtype.Title);
              }
              // Only these two type keys make the appliance a producer; any other type clears the
              // flag.
              appl.IsProducer = (type=="solarpanel" || type=="turbine_wind");
              appl.Store();
              appl.Refresh();
              // Producers get both Normal and Reverse log data, consumers only Normal; totals are
              // then recalculated from the reset logs, and the module log is erased when a module
              // exists.
              PWApplianceLog.ResetApplianceTariff(appl, appl.IsProducer ? PWEnum.LogDataType.Normal|PWEnum.LogDataType.Reverse : PWEnum.LogDataType.Normal);
              PWApplianceLog.CalcApplianceTotal(appl);
              if (appl.Module != null) PWCore.EraseModuleLog(appl.Module);
            }
            // Returns the appliance, which is the new copy when one was made.
            return appl;
          case "producer":
            vals = expr.ExpectArgs(_type.Name + "." + name, new Type[] { typeof(PWBool), typeof(PWBool) }, 1);
            bool isProducer = (vals[0] as PWBool).Bool;
            if (isProducer != appl.IsProducer)
            {
              if (vals.Count > 1 && ((PWBool)vals[1] as PWBool).Bool)
              {
                // Age here is measured from FirstSeenDate, not CreatedDate, and the copy keeps its
                // type and title because both are passed as null.
                if (DateTime.Now.Subtract(appl.FirstSeenDate).TotalHours > 1)
                {
                  PWAppliance copyappl = PWCore.CopyAppliance(appl, null, null);
                  appl.Delete();
                  appl = copyappl;
                }
              }
              appl.IsProducer = isProducer;
              appl.Store();
              PWApplianceLog.ResetApplianceTariff(appl, appl.IsProducer ? PWEnum.LogDataType.Normal|PWEnum.LogDataType.Reverse : PWEnum.LogDataType.Normal);
              PWApplianceLog.CalcApplianceTotal(appl);
              if (appl.Module != null) PWCore.EraseModuleLog(appl.Module);
            }
            return appl;
          }
        }
        break;
      }
      // Reached for unmatched names and for "set" names with no handler.
      return null;
    }
  }
}
