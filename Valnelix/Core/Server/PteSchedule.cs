/*
 * Exposes a stored schedule to the PTE script engine as an object whose members are resolved by
 * name in Member. Each call first lets the base class resolve the name, and only when that yields
 * the schedule record does the switch below handle it. Related appliances, groups, rooms and the
 * weekly value grid are built into PWArray caches on first use and reused across calls on the same
 * instance. The set-prefixed members check script input, write it to the schedule and store it.
 */
using System;
using System.Collections.Generic;
using Valnelix.Net.PTE;
using Valnelix.Net.PTE.Objects;
using Valnelix.Net.PTE.Parser;
using Valnelix.Util;
using Valnelix.Dal;

namespace Valnelix.Core.Server
{
	public class PteSchedule : PteDBObject
	{
		/// <summary>
		/// Registered when the class is initialised; GetPWType returns it, and its Name prefixes
		/// the member names passed to the argument checks.
		/// </summary>
		private static PWObjectType _type = PWObjectType.RegisterType(typeof(PteSchedule), "Schedule");

		private PWArray _values;
		private PWArray _assignedappliances;
		private PWArray _appliances;
		private PWArray _groups;
		private PWArray _rooms;
		private DateTime _timestamp = DateTime.Now.AddHours(-1);

		public static void Init()
		{
			// forcing the type to register;
		}

		public PteSchedule (PWSchedule sched) : base()
		{
			_value = new DBScheduleId(sched.Id, sched.Name);
		}

		public PteSchedule (DBObjectId oid) : base()
		{
			if (!(oid is DBScheduleId))
			{
				throw new PteException("Invalid cast to type '{0}'", this.Info.TypeName);
			}
			_value = oid;
		}


		public override PWObjectType GetPWType ()
		{
			return (_type);
		}

		/// <summary>
		/// A base result that is not a PWClassObject is returned unchanged; otherwise it is used as
		/// the PWSchedule, and a schedule with Id 0 yields PWNull for every member. Unknown names
		/// fall through to UnknownMember.
		/// </summary>
		public override object Member(PteExpression expr, string name)
		{
			object obj = base.Member(expr, name);

			if (!(obj is PWClassObject))
			{
				return (obj);
			}

			PWSchedule sched = (PWSchedule)obj;

			if (sched.Id == 0)
			{
				return (new PWNull());
			}

			// Cached arrays are dropped and rebuilt whenever _timestamp is more than 5 seconds
			// old; it starts an hour back, so the check passes from the first call.
			// _assignedappliances is not cleared here.
			if (DateTime.Now.Subtract(_timestamp).TotalSeconds > 5)
			{
				// after 5 seconds, freshen the data;
				_values = null;
				_appliances = null;
				_groups = null;
				_rooms = null;
			}

			switch (name)
			{
				case "appliances":
				{
					if (_appliances == null)
					{
						IList<PWAppliance> appls = PWAppliance.ToList(sched.GetRelatedIds(typeof(PWAppliance)));
						_appliances = new PWArray(appls.Count);
						foreach (PWAppliance appl in appls)
						{
							_appliances[appl.Id.ToString()] = new PteAppliance(appl);
						}
					}
					return (_appliances);
				}
				case "assignedappliances":
				{
					if (_assignedappliances == null)
					{
						IList<PWAppliance> appls = sched.AssignedAppliances;
						_assignedappliances = new PWArray(appls.Count);
						foreach (PWAppliance appl in appls)
						{
							_assignedappliances[appl.Id.ToString()] = new PteAppliance(appl);
						}
					}
					return (_assignedappliances);
				}
				case "groups":
				{
					if (_groups == null)
					{
						IList<PWGroup> groups = PWGroup.ToList(sched.GetRelatedIds(typeof(PWGroup)));
						_groups = new PWArray(groups.Count);
						foreach (PWGroup group in groups)
						{
							_groups[group.Id.ToString()] = new PteGroup(group);
						}
					}
					return (_groups);
				}
				case "rooms":
				{
					if (_rooms == null)
					{
						IList<PWRoom> rooms = PWRoom.ToList(sched.GetRelatedIds(typeof(PWRoom)));
						_rooms = new PWArray(rooms.Count);
						foreach (PWRoom room in rooms)
						{
							_rooms[room.Id.ToString()] = new PteRoom(room);
						}
					}
					return (_rooms);
				}
				case "send":
				{
					PWPteParser.CheckConfigFeature();
					expr.ExpectArgs(_type.Name + "." + name);
					// Sends only to the schedule's assigned appliances and hands the sender's
					// result back to the script.
					return (Threads.SendScheduleThread.SendSchedules(sched.AssignedAppliances));
				}
				case "statusimagename":
				{
					return (PWCore.GetScheduleImage(sched, 32));
				}
				case "valueat":
				{
					PWPteParser.CheckConfigFeature();
					IPWValue index = expr.Expect1Arg(_type.Name + "." + name, typeof(PWFloat));
					// The script number is truncated toward zero, so 95.7 reads slot 95; valid
					// slots cover 7 days of 96, which is 0 to 671.
					int ix = (int)(double)index.Value;
					if (ix < 0 || ix >= 672)
					{
						throw new PteException(expr.Script, "Schedule.ValueAt: Invalid index '{0}, must be in range 0 to 672.", ix.ToString());
					}
					return (sched.ScheduleValues[ix]);
				}
				case "values":
				{
					PWPteParser.CheckConfigFeature();
					if (_values == null)
					{
						_values = new PWArray();
						int[] data = sched.ScheduleValues;
						// Splits the flat 672-value array into 7 rows of 96: i takes 0, 96, ...
						// 576, and i / 96 gives positions 0 to 6, mapped through _dayixs to the
						// day name used as the row key.
						for (int i = 0; i < 672; i += 96)
						{
							double[] day = new double[96];
							for (int j = 0; j < 96; j++)
							{
								day[j] = data[i + j];
							}
							_values[PteValnelix._days[PteValnelix._dayixs[i / 96]]] = new PWArray(day);
						}
					}
					return (_values);
				}
				default:
				{
					if (name.StartsWith("set"))
					{
						string suffix = name.Substring(3);
						switch (suffix)
						{
							case "name":
							{
								IPWValue arg = expr.Expect1Arg(_type.Name + "." + name, typeof(PWString));
								string prop = arg.ToString();
								PWFormat.ValidateName(prop);
								sched.Name = "...";
								// The stored name is the result of FindNextName, so it can differ
								// from the name the script supplied.
								prop = PWSchedule.FindNextName(typeof(PWSchedule), prop);
								sched.Name = prop;
								sched.Store();
								return (true);
							}
							case "values":
							{
								PWPteParser.CheckConfigFeature();
								IPWValue arg = expr.Expect1Arg(_type.Name + "." + name, typeof(PWArray));
								_values = (PWArray)arg;
								try
								{
									if (_values == null || _values.Count != 7) throw new PteException((string)null);
									string[] svalues = new string[7];
									for (int i = 0; i < 7; i++)
									{
										string dayname = PteValnelix._days[PteValnelix._dayixs[i]];
										PWArray day = _values[dayname] as PWArray;
										if (day == null || day.Count != 96)
										{
											throw new PteException("values");
										}
										string line = "";
										for (int k = 0; k < 96; k++)
										{
											// Non-numeric entries become -2 so they fail the next
											// check; -1 is the only negative value accepted. A row
											// of 3, -1, 0 is written as "3;-1;0" once the leading
											// separator is dropped.
											int val = day[k].Value is double ? (int)(double)day[k].Value : -2;
											if (val < 0 && val != -1)
											{
												throw new PteException("values");
											}
											line += ";" + val;
										}
										svalues[i] = line.Substring(1);
									}
									// All 7 rows are checked before any Day_ field is set, so a
									// bad row leaves the stored day data unchanged.
									for (int i = 0; i < 7; i++)
									{
										sched.Set("Day_"+i, svalues[i]);
									}
								}
								catch (PteException pex)
								{
									// The internal "values" marker becomes a message naming the
									// schedule; other PteExceptions propagate unchanged.
									if (pex.Message == "values")
									{
										throw new PteException(expr.Script, "Schedule data for '{0}' should be an array of 7 named rows of 96 values.", sched.Name);
									}
									throw (pex);
								}
								sched.Store();
								return (true);
							}
							default:
							{
								break;
							}
						}
					}
					break;
				}
			}
			return (new PWObjectType.UnknownMember());
		}
	}
}
