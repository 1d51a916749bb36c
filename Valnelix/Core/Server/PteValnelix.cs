using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Valnelix.Net;
using Valnelix.Net.PTE;
using Valnelix.Net.PTE.Objects;
using Valnelix.Net.PTE.Parser;
using Valnelix.Core.Threads;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.Util;
using Valnelix.PWChart;

namespace Valnelix.Core.Server
{
  public class PteValnelix : PWStatic
	{
		/// <summary>
		/// The same class is registered under two script names. _type.Name labels argument errors.
		/// </summary>
		private static Valnelix.Net.PTE.Objects.PWObjectType _type = Valnelix.Net.PTE.Objects.PWObjectType.RegisterType(typeof(PteValnelix),"Valnelix");
		private static Valnelix.Net.PTE.Objects.PWObjectType _type2 = Valnelix.Net.PTE.Objects.PWObjectType.RegisterType(typeof(PteValnelix),"Calberix");
		/// <summary>
		/// Read against _days, the index order mo, tu, we, th, fr, sa, su gives Monday first.
		/// _dayixs[0] is 1 for "mo" and _dayixs[6] is 0 for "su".
		/// </summary>
		internal static string[] _days = new string[] {"su","mo","tu","we","th","fr","sa"};
		internal static int[] _dayixs = new int[] {1,2,3,4,5,6,0};
		private static PWArray _dayList = null;
	  internal static PWArray _moduleList = null;
	  internal static PWArray _applianceList = null;
		internal static PWArray _groupList = null;
		internal static PWArray _roomList = null;
		internal static PWArray _scheduleList = null;
		internal static PWArray _tariffList = null;
		internal static PWArray _triggerList = null;
		internal static PWArray _networkList = null;
		internal static PWArray _messageList = new PWArray();
    internal static PWArray _runtime = new PWArray();
		internal static PWArray _applianceTypes = new PWArray();
		internal static PWArray _roomTypes = new PWArray();
		private static string[] _hourCollumns = null;
		
	  private static PWWebServer _server = null;

	  public static bool UseUUIds { get; set; }

	  public static void Init()
	  {
	  }
		/// <summary>
		/// The cache-cleared handler is attached only on the first call, so later calls replace the
		/// server without adding a second handler.
		/// </summary>
		public static void Init(PWWebServer server)
		{
      if (_server == null)
      {
        PWClassObject.OnCacheCleared += PWClassObject_OnCacheCleared;
      }
			_server = server;
		}

    private static DateTime _moduleListDate;
    private static DateTime _applianceListDate;
    private static DateTime _groupListDate;
    private static DateTime _roomListDate;
    private static DateTime _scheduleListDate;
    private static DateTime _tariffListDate;
    private static DateTime _triggerListDate;
    private static DateTime _networkListDate;

    /// <summary>
    /// Only the entity lists are dropped. Day codes, type lists, messages and runtime stay as they
    /// are.
    /// </summary>
    public static void PWClassObject_OnCacheCleared()
    {
      _applianceList = null;
      _moduleList = null;
      _groupList = null;
      _roomList = null;
      _scheduleList = null;
      _tariffList = null;
      _triggerList = null;
      _networkList = null;
    }

		/// <summary>
		/// Keeps one entry per distinct text for each source. A repeated text only moves its date
		/// forward, so the list never holds duplicates.
		/// </summary>
		internal static void AddMessage(string source, DateTime timestamp, string message)
		{
			lock(_messageList)
			{
				// If the stored value for this source is not a PWArray, control falls through and
				// replaces it with a new list.
				if (_messageList.ContainsKey(source))
				{
					PWArray arr = _messageList[source] as PWArray;
          if (arr != null)
					{
						foreach(PWArrayElement e in arr)
						{
							PWArray item = e.Value as PWArray;
							if (item["text"].ToString() == message)
							{
								item["date"] = new PWDateTime(timestamp);
								return;
							}
						}
						PWArray ne = new PWArray(2);
						ne["date"] = new PWDateTime(timestamp);
						ne["text"] = PWObject.Box(message);
						arr.Add(ne);
						return;
					}
				}
				PWArray arr2 = new PWArray(1);
				PWArray ne2 = new PWArray(2);
				ne2["date"] = new PWDateTime(timestamp);
				ne2["text"] = PWObject.Box(message);
				arr2.Add(ne2);
				_messageList[source] = arr2;
			}
		}
		
		public override object Member(PteExpression expr, string name)
		{
			switch (name)
			{
				case "_t" :
					string text = expr.Expect1Arg(_type.Name + "." + name,typeof(PWString)).ToString();
					return PWTranslate.T("{" + text + "}");
				// Rebuilt at most every 5 seconds. Within that window callers get the same
				// instance, so a change to UseUUIds or to storage shows up only after a rebuild.
				case "appliances" :
          if ((_applianceList != null) &&
              (DateTime.Now.Subtract(_applianceListDate).TotalSeconds <= 5))
          {
            return _applianceList;
          }
					IList<PWAppliance> appliances = PWValnelix.Appliances;
          _applianceList = new PWArray(appliances.Count);
					lock (_applianceList)
					{
						// Keys are UUIds or decimal Id strings, depending on UseUUIds at build
						// time. Create calls add entries using the same rule.
						if (UseUUIds)
						{
							foreach(PWAppliance appliance in appliances)
							{
								_applianceList[appliance.UUId] = new PteAppliance(appliance);
							}
						}
						else
						{
							foreach(PWAppliance appliance in appliances)
							{
								_applianceList[appliance.Id.ToString()] = new PteAppliance(appliance);
							}
						}
            _applianceListDate = DateTime.Now;
						_applianceList.Info.IsAssignable = false;
					}
					return _applianceList;
				case "appliancetypes" :
					// Filled once on first use. If TypeList is empty it is scanned again on each
					// call.
					if (_applianceTypes.Count == 0)
					{
						foreach(KeyValuePair<string,PWType> pair in PWAppliance.TypeList)
						{
							PWArray item = new PWArray(2);
							item["Name"] = PWObject.Box(pair.Key);
							item["Title"] = PWObject.Box(pair.Value.Title);
							item["Image"] = PWObject.Box(pair.Value.ImageName);
							_applianceTypes[pair.Key] = item;
						}
					}
					return _applianceTypes;
				// Any existing target file is deleted first. The storage cache is flushed so the
				// copy reflects pending writes. The size is returned, or 0 when no file was
				// written.
				case "backup" :
					PWPteParser.CheckConfigFeature();
					string filename = expr.Expect1Arg(_type.Name + "." + name,typeof(PWString)).ToString();
					if (!PWFile.Delete(filename))
					{
						throw new PteException("Backup file exists and cannot be deleted.");
					}
					PWClassObject.FlushStorageCache("Pte.SyteRio()"); // To make sure the database is up-to-date
					PWBackup.SaveBackupAndWait(PWSettings.DatabasePath,filename);
					return File.Exists(filename) ? new FileInfo(filename).Length : 0;
				case "colorscheme" :
					// A session scheme wins over the default. The default is copied fresh on every
					// call.
					if (expr.Parser.SessionVars.ContainsKey("colorscheme"))
					{
						return expr.Parser.SessionVars["colorscheme"] as PWArray;
					}
					else
					{
						PWArray scheme = new PWArray(PWGraph.DefaultColorScheme.Count);
						foreach(var pair in PWGraph.DefaultColorScheme)
						{
							scheme.Add(pair.Key,pair.Value);
						}
						return scheme;
					}
				case "currency" :
					return PWSettings.CurrencySymbol;
				case "daycodes" :
					if (_dayList == null) 
					{
						_dayList = new PWArray(_days);
					}
					return _dayList;
				case "featureflags" :
					string allow = PWSettings.AllowedFeatures;
					// One single-character string for each allowed feature letter. An empty
					// setting gives an empty array.
					PWArray allowed = new PWArray(allow.Length);
					foreach (char c in allow)
					{
						allowed.Add(new PWString(c.ToString()));
					}
					return allowed;
				case "featurehash" :
					return PWSettings.ApplicationFeatures;
				case "graphspath" :
					return _server._graphpath;
				case "groups" :
          if ((_groupList != null) &&
            (DateTime.Now.Subtract(_groupListDate).TotalSeconds <= 5))
          {
            return _groupList;
          }
					IList<PWGroup> groups = PWValnelix.Groups;
          _groupList = new PWArray(groups.Count);
					lock (_groupList)
					{
						if (UseUUIds)
						{
							foreach(PWGroup group in groups)
							{
								_groupList[group.UUId] = new PteGroup(group);
							}
						}
						else
						{
							foreach(PWGroup group in groups)
							{
								_groupList[group.Id.ToString()] = new PteGroup(group);
							}
						}
            _groupListDate = DateTime.Now;
						_groupList.Info.IsAssignable = false;
					}
					return _groupList;
				case "imagespath" :
					return _server._imgpath;
				case "language" :
					return PWSettings.Language;
				case "logdata" :
					PWPteParser.CheckFeature();
					// Needs at least 2 arguments. The end date defaults to the start date and the
					// tariff type defaults to 1.
					PWArray al = expr.ExpectArgs(_type.Name + "." + name,new Type[] {typeof(PWArray),typeof(PWDateTime),typeof(PWDateTime),typeof(PWFloat)},2) as PWArray;
					PWArray appl = (PWArray)al[0];
					DateTime begdate = ((PWDateTime)al[1]).DateTime;
					DateTime enddate = al.Count > 2 ? ((PWDateTime)al[2]).DateTime : begdate;
					int tarifftype = al.Count > 3 ? ((PWFloat)al[3]).Int : 1;
					List<PWAppliance> lappl = new List<PWAppliance>(appl.Count);
					// Entries that are not appliances are skipped, and repeated appliances are
					// counted once.
					foreach (PWArrayElement e in appl)
					{
						if (e.Value is PteAppliance && !lappl.Contains((e.Value as PteAppliance).Object as PWAppliance))
						{
							lappl.Add((e.Value as PteAppliance).Object as PWAppliance);
						}
					}
					return GetLogData(lappl,tarifftype,begdate,enddate);
				case "messages" :
					return _messageList;
				case "modules" :
          if ((_moduleList != null) &&
            (DateTime.Now.Subtract(_moduleListDate).TotalSeconds <= 5))
          {
            return _moduleList;
          }
					IList<PWModule> modules = PWValnelix.Modules;
          _moduleList = new PWArray(modules.Count);
					lock (_moduleList)
					{
						if (UseUUIds)
						{
							foreach(PWModule module in modules)
							{
								_moduleList[module.UUId] = new PteModule(module);
							}
						}
						else
						{
							foreach(PWModule module in modules)
							{
								_moduleList[module.Id.ToString()] = new PteModule(module);
							}
						}
            _moduleListDate = DateTime.Now;
						_moduleList.Info.IsAssignable = false;
					}
					return _moduleList;
				case "networks" :
          if ((_networkList != null) &&
            (DateTime.Now.Subtract(_networkListDate).TotalSeconds <= 5))
          {
            return _networkList;
          }
					IList<PWNetwork> networks = PWValnelix.Networks;
          _networkList = new PWArray(networks.Count);
					lock (_networkList)
					{
						if (UseUUIds)
						{
							foreach(PWNetwork network in networks)
							{
								_networkList[network.UUId] = new PteNetwork(network);
							}
						}
						else
						{
							foreach(PWNetwork network in networks)
							{
								_networkList[network.Id.ToString()] = new PteNetwork(network);
							}
						}
            _networkListDate = DateTime.Now;
						_networkList.Info.IsAssignable = false;
					}
					return _networkList;
				// Clears the arrays in place before dropping them, so any reference a script still
				// holds becomes empty too. The trigger and network lists are left untouched.
				case "renew" :
					expr.ExpectArgs(_type.Name + "." + name);
					if (_applianceList != null) _applianceList.Clear();
					_applianceList = null;
					if (_moduleList != null) _moduleList.Clear();
					_moduleList = null;
					if (_groupList != null) _groupList.Clear();
					_groupList = null;
					if (_roomList != null) _roomList.Clear();
					_roomList = null;
					if (_scheduleList != null) _scheduleList.Clear();
					_scheduleList = null;
					if (_tariffList != null) _tariffList.Clear();
					_tariffList = null;
					return true;
				// Builds a fresh start of this program from its current arguments and returns the
				// new process id, or 0 when no process was started.
				case "restart" :
					expr.ExpectArgs(_type.Name + "." + name);
					ProcessStartInfo psi = PWProcess.GetStartInfo(PWApplication.ApplicationId);
					int index;
					// Strips every "/webconfig" (10 characters) so the new instance does not start
					// in that mode. For example, "a /webconfig b" becomes "a  b".
					while((index = psi.Arguments.IndexOf("/webconfig",StringComparison.CurrentCultureIgnoreCase)) >= 0)
					{
						psi.Arguments = psi.Arguments.Substring(0,index) + psi.Arguments.Substring(index+10);
					}
					// " /restart" is appended unless the last "/restart" found is the same
					// occurrence as the first "/restart=". So "/restart=5" is kept as it is, and a
					// bare "/restart" gets a second one.
					index = psi.Arguments.LastIndexOf("/restart",StringComparison.CurrentCultureIgnoreCase);
					if (index < 0 || index != psi.Arguments.IndexOf("/restart=",StringComparison.CurrentCultureIgnoreCase))
					{
						psi.Arguments += " /restart";
					}
					Process p = PWProcess.StartProgram(psi);
					return p == null ? 0 : p.Id;
				// Returns false when sending fails but the license check passes. Otherwise it sets
				// ConfirmedV2 and returns true. Errors come back as their message string, not as
				// an exception.
				case "register" :
					PWPteParser.CheckConfigFeature();
					expr.ExpectArgs(_type.Name + "." + name);
					if (PWPortal.License == null)
					{
						throw new PteException("No license to register");
					}
					try
					{
						if (!PWPortal.SendPersonalInfo(false))
						{
							if (PWPortal.CheckLicense(true))
							{
								return false;
							}
						}
            PWSetting.GetByName("ConfirmedV2").Bool = true;
						return true;
					}
					catch(Exception ex)
					{
						return ex.Message;
					}
				case "rooms" :
          if ((_roomList != null) &&
            (DateTime.Now.Subtract(_roomListDate).TotalSeconds <= 5))
          {
            return _roomList;
          }
					IList<PWRoom> rooms = PWValnelix.Rooms;
          _roomList = new PWArray(rooms.Count);
					lock (_roomList)
					{
						if (UseUUIds)
						{
							foreach(PWRoom room in rooms)
							{
								_roomList[room.UUId] = new PteRoom(room);
							}
						}
						else
						{
							foreach(PWRoom room in rooms)
							{
								_roomList[room.Id.ToString()] = new PteRoom(room);
							}
						}
            _roomListDate = DateTime.Now;
						_roomList.Info.IsAssignable = false;
					}
					return _roomList;
				case "roomtypes" :
					if (_roomTypes.Count == 0)
					{
						foreach(KeyValuePair<string,PWType> pair in PWRoom.TypeList)
						{
							PWArray item = new PWArray(2);
							item["Name"] = PWObject.Box(pair.Key);
							item["Title"] = PWObject.Box(pair.Value.Title);
							item["Image"] = PWObject.Box(pair.Value.ImageName);
							_roomTypes[pair.Key] = item;
						}
					}
					return _roomTypes;
				case "runtime" :
					return _runtime;
				// The timer is reset around the blocking wait, so a long scan does not count
				// against the script. It polls every 200 ms until the scan thread ends.
				case "scanports" :
					PWPteParser.CheckConfigFeature();
					expr.Parser.ResetTimer();
					PWArray pa = expr.ExpectArgs(_type.Name + "." + name,new Type[] {typeof(PWArray)},0) as PWArray;
					List<string> ports = PWSettings.ComPortNames;
          // An optional list argument replaces the configured port names. Each element is used as
          // its string form.
          if (pa.Count > 0)
          {
            PWArray pa2 = pa[0] as PWArray;
            ports = new List<string>(pa2.Count);
            foreach (PWArrayElement s in pa2)
            {
              ports.Add(s.Value + "");
            }
          }
					ScanPortsThread.StartThread(ports);
					while (ScanPortsThread.IsRunning)
					{
						Thread.Sleep(200);
					}
					PWArray foundmcs = new PWArray(ScanPortsThread.MCCount);
					foreach (PWNetwork network in ScanPortsThread.FoundMCs)
					{
						foundmcs.Add(PteDBObject.Box(network));
					}
					expr.Parser.ResetTimer();
					return foundmcs;
				case "schedules" :
          if ((_scheduleList != null) &&
            (DateTime.Now.Subtract(_scheduleListDate).TotalSeconds <= 5))
          {
            return _scheduleList;
          }
					IList<PWSchedule> schedules = PWValnelix.Schedules;
          _scheduleList = new PWArray(schedules.Count);
					lock (_scheduleList)
					{
						if (UseUUIds)
						{
							foreach(PWSchedule schedule in schedules)
							{
								_scheduleList[schedule.UUId] = new PteSchedule(schedule);
							}
						}
						else
						{
							foreach(PWSchedule schedule in schedules)
							{
								_scheduleList[schedule.Id.ToString()] = new PteSchedule(schedule);
							}
						}
            _scheduleListDate = DateTime.Now;
						_scheduleList.Info.IsAssignable = false;
					}
					return _scheduleList;
				case "tariffs" :
          if ((_tariffList != null) &&
            (DateTime.Now.Subtract(_tariffListDate).TotalSeconds <= 5))
          {
            return _tariffList;
          }
					IList<PWTariff> tariffs = PWValnelix.Tariffs;
          _tariffList = new PWArray(tariffs.Count);
					lock (_tariffList)
					{
						if (UseUUIds)
						{
							foreach(PWTariff tariff in tariffs)
							{
								_tariffList[tariff.UUId] = new PteTariff(tariff);
							}
						}
						else
						{
							foreach(PWTariff tariff in tariffs)
							{
								_tariffList[tariff.Id.ToString()] = new PteTariff(tariff);
							}
						}
            _tariffListDate = DateTime.Now;
						_tariffList.Info.IsAssignable = false;
					}
					return _tariffList;
				case "triggers" :
          if ((_triggerList != null) &&
            (DateTime.Now.Subtract(_triggerListDate).TotalSeconds <= 5))
          {
            return _triggerList;
          }
					IList<PWTrigger> triggers = PWValnelix.Triggers;
          _triggerList = new PWArray(triggers.Count);
					lock (_triggerList)
					{
						if (UseUUIds)
						{
							foreach(PWTrigger trigger in triggers)
							{
								_triggerList[trigger.UUId] = new PteTrigger(trigger);
							}
						}
						else
						{
							foreach(PWTrigger trigger in triggers)
							{
								_triggerList[trigger.Id.ToString()] = new PteTrigger(trigger);
							}
						}
            _triggerListDate = DateTime.Now;
						_triggerList.Info.IsAssignable = false;
					}
					return _triggerList;
				case "uploaddata" :
					expr.ExpectArgs(_type.Name + "." + name);
					return PWPortal.UploadData();
				// Loads the license on first use. Any failure is rethrown as a PteException.
				case "license" :
					try
					{
						if (PWPortal.License == null)
						{
							PWPortal.CheckLicense(false);
						}
						return PWPortal.License.hash;
					}
					catch(Exception ex)
					{
						throw new PteException(ex.Message);
					}
				case "personalinfo" :
					Dictionary<string,string> pitit = PWTranslate.GetListByForm("PersInfo");
					List<string> pi = PWSettings.PersonalInfoNames;
					pi.AddRange(PWSettings.AnonymousInfoNames);
					PWArray pianswer = new PWArray(pi.Count);
					foreach(var n in pi)
					{
						PWPersonalInfo info = PWPersonalInfo.GetByName(n);
						// Type "I" entries are never returned. The translated title loses its
						// first three characters, and a literal "\n" becomes a newline.
						if (info.Type != "I")
						{
							PWArray item = new PWArray(3);
							item["Name"] = PWObject.Box(info.Name);
							item["Title"] = PWObject.Box(pitit.ContainsKey(n) ? pitit[n].Substring(3).Replace("\\n","\n") : n);
							item["Type"] = PWObject.Box(info.Type);
							item["Value"] = PWObject.Box(info.Value);
							pianswer[n] = item;
						}
					}
					return pianswer;
				case "version" :
					return PWSettings.ApplicationVersion;
			}
			// For example, "setcolorscheme" gives "colorscheme". Unknown set names fall through to
			// the later checks.
			if (name.StartsWith("set"))
			{
				string setname = name.Substring(3);
				switch (setname)
				{
					case "colorscheme" :
						// A null argument drops the session scheme, so the default applies again.
						PWArray scheme = expr.Expect1Arg(_type.Name + "." + name,typeof(PWArray)) as PWArray;
						if (scheme == null)
						{
							expr.Parser.SessionVars.Remove("colorscheme");
							return true;
						}
						else
						{
							PWArray sessioncolors;
							if (expr.Parser.SessionVars.ContainsKey("colorscheme"))
							{
								sessioncolors = expr.Parser.SessionVars["colorscheme"] as PWArray;
							}
							else
							{
								sessioncolors = new PWArray(PWGraph.DefaultColorScheme.Count);
								foreach(var pair in PWGraph.DefaultColorScheme)
								{
									sessioncolors.Add(pair.Key,pair.Value);
								}
							}
							// Only numeric entries are merged over the current or default scheme.
							// Other keys keep their old values.
							foreach (PWArrayElement e in scheme)
							{
								if (e.Value is PWFloat)
								{
									sessioncolors[e.Key] = e.Value;
								}
							}
							expr.Parser.SessionVars["colorscheme"] = sessioncolors;
							return true;
						}
					case "license" :
						PWPteParser.CheckConfigFeature();
						string license = expr.Expect1Arg(_type.Name + "." + name,typeof(PWString)).ToString();
						// A 64-character key is accepted without a checksum. Keys of any other
						// length need a valid checksum.
						if (license.Length != 64 && !PWLicense.CheckSum(license))
						{
							return "invalid key";
						}
						else if(PWPortal.License.hash.Length > 0 && PWPortal.License.hash != PWLicense.Hash(license))
						{
							return "license allready set";
						}
						else
						{
							string hash = PWLicense.Hash(license);
							if (!PWPortal.StoreLicenseHash(hash))
							{
								// An empty string reports that storing the hash failed.
								return "";
							}
							return PWPortal.License.hash;
						}
					case "personalinfo" :
						PWPteParser.CheckConfigFeature();
						IPWValue obj = expr.Expect1Arg(_type.Name + "." + name,typeof(PWArray));
						Dictionary<string,string> piit = PWTranslate.GetListByForm("PersInfo");
						List<string> pin = PWSettings.PersonalInfoNames;
						pin.AddRange(PWSettings.AnonymousInfoNames);
						PWArray pia = obj as PWArray;
						PWArray pianswer = new PWArray(pia.Count);
						// Only keys known to the PersInfo form are handled. Unknown infos (Id 0)
						// and type "I" are skipped without being stored.
						foreach(var key in pia.Keys)
						{
							if (piit.ContainsKey(key))
							{
								PWPersonalInfo info = PWPersonalInfo.GetByName(key);
								if (info.Id == 0)
								{
									continue;
								}
								// The value is taken from a nested "Value" when given as an array,
								// else from the element itself.
								string value = (pia[key].Value is PWArray && (pia[key].Value as PWArray).ContainsKey("Value")) ? (pia[key].Value as PWArray)["Value"] + "" : pia[key].Value + "";
								switch(info.Type)
								{
									case "I" :
										continue;
									case "B" :
										// Booleans are stored as "True" or "False". Any text other
										// than "true", in any case, counts as false.
										info.Value = value.ToLower() == "true" ? "True" : "False";
										break;
									default :
										info.Value = value;
										break;
								}
								info.Store();
								PWArray item = new PWArray(3);
								item["Name"] = PWObject.Box(info.Name);
								item["Title"] = PWObject.Box(piit.ContainsKey(key) ? piit[key].Substring(3).Replace("\\n","\n") : key);
								item["Type"] = PWObject.Box(info.Type);
								item["Value"] = PWObject.Box(info.Value);
								pianswer[key] = item;
							}
						}
						return pianswer;
					case "useuuids" :
						IPWValue o = expr.Expect1Arg(_type.Name + "." + name, typeof (PWBool));
						UseUUIds = (o as PWBool).Bool;
						return true;
				}
			}
			// CheckConfigFeature and name validation run before the entity switch. An unknown
			// "createX" still passes through them and then falls through to the custom methods.
			if (name.StartsWith("create"))
			{
				PWPteParser.CheckConfigFeature();
				string entity = name.Substring(6);
				PWArray arren = expr.ExpectArgs(_type.Name + "." + name,typeof(PWString)) as PWArray;
				string createname = arren[0] + "";
				try
				{
					PWFormat.ValidateName(createname);
				}
				catch(PWException ex)
				{
					throw new PteException(expr.Script,ex.Message,name);
				}
				switch (entity)
				{
					case "appliance" :
            // FindNextName picks the name that is stored, so the duplicate check below runs on
            // that picked name and not on the raw input.
            createname = PWClassObject.FindNextName(typeof (PWAppliance), createname);
						PWAppliance newappliance = PWAppliance.GetByName(createname);
						if (newappliance.Id > 0)
						{
							throw new PteException(expr.Script,"Duplicate appliance name {0}.",createname);
						}
						newappliance.Name = createname;
						newappliance.Store();
						PteAppliance pwappl = new PteAppliance(newappliance);
						// A new object is added to the cached list only if that list exists.
						// Otherwise the next read rebuilds it from storage.
						if (_applianceList != null)
						{
							_applianceList.Add(UseUUIds ? newappliance.UUId : newappliance.Id.ToString(),pwappl);
						}
						return pwappl;
					case "group" :
            createname = PWClassObject.FindNextName(typeof(PWGroup), createname);
						PWGroup newgroup = PWGroup.GetByName(createname);
						if (newgroup.Id > 0)
						{
							throw new PteException(expr.Script,"Duplicate group name {0}.",createname);
						}
						newgroup.Name = createname;
						newgroup.Store();
						PteGroup pwgr = new PteGroup(newgroup);
						if (_groupList != null)
						{
							_groupList.Add(UseUUIds ? newgroup.UUId : newgroup.Id.ToString(),pwgr);
						}
						return pwgr;
					case "module" :
						createname = createname.ToUpper();
						// A module needs exactly 16 hex digits with a non-zero value. The input is
						// upper-cased first, so stored addresses are upper-case.
						ulong address = PWBin.HexStringToUInt64(createname);
						if (createname.Length != 16 || address == 0)
						{
							throw new PteException(expr.Script,"Invalid MAC address: {0}.",createname);
						}
						PWModule newmodule = PWModule.GetByAddress(address);
						if (newmodule.Id > 0)
						{
							throw new PteException(expr.Script,"Duplicate MAC address: {0}.",createname);
						}
						newmodule.MACAddress = createname;
						newmodule.Store();
						PteModule pwm = new PteModule(newmodule);
						if (_moduleList != null)
						{
							_moduleList.Add(UseUUIds ? newmodule.UUId : newmodule.Id.ToString(),pwm);
						}
						return pwm;
					// Input that is not 16 hex digits, or that parses to 0, makes a plain named
					// network. Otherwise the network is tied to that MC address.
					case "network" :
						createname = createname.ToUpper();
                address = PWBin.HexStringToUInt64(createname);
                PWNetwork newnet;
                if (createname.Length != 16 || address == 0)
                {
                  newnet = PWNetwork.GetByName(createname);
                  if (newnet.Id > 0)
                  {
                    throw new PteException(expr.Script, "Duplicate network name: {0}.", createname);
                  }
                  newnet.Name = createname;
                  newnet.Store();
                }
                else
                {
                  newnet = PWNetwork.GetByAddress(createname); //finds network for mc, and there's only 1 per network
                  if (newnet.Id > 0)
                  {
                    throw new PteException(expr.Script, "Duplicate network name: {0}.", createname);
                  }
                  newnet.MACAddress = createname; //Is addres of mc for which network is created. Disconnected until MC is switched on.
                  // The name is the last 6 characters of the 16-character address.
                  newnet.Name = createname.Substring(10);
                  newnet.Store();
                  // With no MC linked yet, the module at that address is reused or created with
                  // Type 0 and set as the MC.
                  if (newnet.MC.Id == 0)
                  {
                    PWModule oldmc = PWModule.GetByAddress(address);
                    oldmc.Type = 0;
                    oldmc.MACAddress = createname;
                    oldmc.Store();
                    newnet.MC = oldmc;
                  }
                }
						PteNetwork pwn = new PteNetwork(newnet);
						if (_networkList != null)
						{
							_networkList.Add(UseUUIds ? newnet.UUId : newnet.Id.ToString(),pwn);
						}
						return pwn;
					case "room" :
						createname = PWClassObject.FindNextName(typeof(PWRoom), createname);
						PWRoom newroom = PWRoom.GetByName(createname);
						if (newroom.Id > 0)
						{
							throw new PteException(expr.Script,"Duplicate room name {0}.",createname);
						}
						newroom.Name = createname;
						newroom.Store();
						PteRoom pwr = new PteRoom(newroom);
						if (_roomList != null)
						{
							_roomList.Add(UseUUIds ? newroom.UUId : newroom.Id.ToString(),pwr);
						}
						return pwr;
					case "schedule" :
						createname = PWClassObject.FindNextName(typeof(PWSchedule), createname);
						PWSchedule newsched = PWSchedule.GetByName(createname);
						if (newsched.Id > 0)
						{
							throw new PteException(expr.Script,"Duplicate schedule name {0}.",createname);
						}
						newsched.Name = createname;
						newsched.Store();
						PteSchedule pws = new PteSchedule(newsched);
						if (_scheduleList != null)
						{
							_scheduleList.Add(UseUUIds ? newsched.UUId : newsched.Id.ToString(),pws);
						}
						return pws;
					case "tariff" :
						createname = PWClassObject.FindNextName(typeof(PWTariff), createname);
						PWTariff newtarif = PWTariff.GetByName(createname);
						if (newtarif.Id > 0)
						{
							throw new PteException(expr.Script,"Duplicate tariff name {0}.",createname);
						}
						newtarif.Name = createname;
						newtarif.Store();
						PteTariff pwt = new PteTariff(newtarif);
						if (_tariffList != null)
						{
							_tariffList.Add(UseUUIds ? newtarif.UUId : newtarif.Id.ToString(),pwt);
						}
						return pwt;
					default:
						break;
				}
			}
			// An unknown "deleteX" returns null. The argument must be of the Pte type that matches
			// the name.
			if (name.StartsWith("delete"))
			{
				PWPteParser.CheckConfigFeature();
				string delete = name.Substring(6);
				Type type = null;
				switch (delete)
				{
					case "appliance" :
						type = typeof(PteAppliance);
						break;
					case "group" :
						type = typeof(PteGroup);
						break;
					case "module" :
						type = typeof(PteModule);
						break;
					case "network" :
						type = typeof(PteNetwork);
						break;
					case "room" :
						type = typeof(PteRoom);
						break;
					case "schedule" :
						type = typeof(PteSchedule);
						break;
					case "tariff" :
						type = typeof(PteTariff);
						break;
					default:
						return null;
				}
				IPWValue obj = expr.Expect1Arg(_type.Name + "." + name,type);
				PWClassObject pwobj = (obj.Value as DBObjectId).DBObject;
				pwobj.Delete();
				return true;
			}
			return base.Info.ObjectType.RunCustomMethod(expr,this,name);
		}
		/// <summary>
		/// Turns one daily log row into an entry with Date, Type, Tariff and 24 hourly values, and
		/// adds its totals into fstats. fstats must already hold every key, because only += is
		/// used.
		/// </summary>
		internal static PWArray CreateLogArray(Hashtable row, Dictionary<string,double> fstats)
		{
            if (_hourCollumns == null)
            {
                _hourCollumns = new string[24];
                for (int i = 0; i < 24; i++)
                {
                    _hourCollumns[i] = "h" + i;
                }
            }
			int type = (int)row["ti"];
			PWTariff tarif = PWTariff.GetByDate((DateTime)row["ld"],(PWEnum.LogDataType)type);
			PWArray group = new PWArray();
			group.Set("Date",(DateTime)row["ld"]);
			group.Set("Type",type);
			group.Set("Tariff",tarif);
			SortedDictionary<string,PWObject> hr = new SortedDictionary<string, PWObject>();
			double usage =  0;
			double peakusage = 0;
			double cost = 0;
			double peakcost = 0;
			double prod = 0;
			double peakprod = 0;
			double rev = 0;
			double peakrev = 0;
			int hourCount = 0;
			double min = 0;
            for (int hour = 0; hour < 24; hour++)
            {
                // The net hourly value is hu minus hp. For example, hu 0.5 and hp 0.2 give 0.3.
                // Results below 0.001, negatives included, become null and do not raise HourCount.
                min = (double)row["hu"+hour] - (double)row["hp"+hour];
                if (min == 0 || min < 0.001)
                {
                    hr.Add(String.Format("{0:00}:00", hour), new PWNull());
                }
                else
                {
                    hourCount++;
                    hr.Add(String.Format("{0:00}:00", hour), new PWFloat(min));
                }
			}
			usage +=  (double)row["u"] + (double)row["up"];
			prod += (double)row["p"] + (double)row["pp"];
			// Off-peak and peak costs are priced separately. For example, u 10, p 4 and Tariff
			// 0.25 give 1.5.
			cost += ((double)row["u"] - (double)row["p"]) * tarif.Tariff;
			peakcost += ((double)row["up"] - (double)row["pp"]) * tarif.PeakTariff;

			if (group.Count > 0)
			{
				group.Set("Values",hr);
			}
			if (fstats != null)
			{
				fstats["TotalUsage"] += usage;
				fstats["TotalPeakUsage"] += peakusage;
				fstats["TotalCosts"] += cost;
				fstats["TotalPeakCosts"] += peakcost;
                fstats["TotalProduction"] += prod;
				fstats["TotalPeakProduction"] += peakprod;
				fstats["TotalRevenue"] += rev;
				fstats["TotalPeakRevenue"] += peakrev;
				fstats["TotalCO2"] += usage * tarif.CO2PerkWh;
				fstats["TotalPeakCO2"] += peakusage * tarif.CO2PerkWh;
				fstats["HourCount"] += hourCount;
			}
			return group;
		}
		/// <summary>
		/// Climate, occupation and on/off types have their own readers. Every other type reports
		/// usage for the room's appliances.
		/// </summary>
		internal static PWArray GetLogData(PWRoom room, int tarifftype, DateTime startdate, DateTime enddate, int interval)
		{
			switch (tarifftype)
			{
				case (int)PWEnum.LogDataType.Climate :
					return GetClimateLogData(room, startdate, enddate, interval);
				case (int)PWEnum.LogDataType.Occupation :
					return GetOccupationLogData(room, startdate, enddate, interval);
				case (int)PWEnum.LogDataType.OnOff :
					return GetOnOffLogData(room, startdate, enddate);
				default:
					return GetLogData(room.Appliances,tarifftype,startdate,enddate);
			}
		}
		internal static PWArray GetLogData(IList<PWAppliance> appls, int tarifftype, DateTime startdate, DateTime enddate)
		{
			List<Hashtable> data = PWApplianceLog.GetData(appls,startdate,enddate,tarifftype);
			PWArray grps = new PWArray();
			Dictionary<string,double> fstats = new Dictionary<string, double>();
			fstats["TotalUsage"] = 0;
			fstats["TotalPeakUsage"] = 0;
			fstats["TotalCosts"] = 0;
			fstats["TotalPeakCosts"] = 0;
			fstats["TotalProduction"] = 0;
			fstats["TotalPeakProduction"] = 0;
			fstats["TotalRevenue"] = 0;
			fstats["TotalPeakRevenue"] = 0;
			fstats["TotalCO2"] = 0;
			fstats["TotalPeakCO2"] = 0;
			fstats["HourCount"] = 0;
			foreach (Hashtable row in data)
			{
				// Groups are keyed by ISO date, so rows with the same date keep only the last one.
				grps[PWFormat.ISODateString((DateTime)row["ld"])] = CreateLogArray(row,fstats);
			}
			// Production and revenue totals are dropped when they add up to 0, so consumers see
			// them only when present.
			if (fstats["TotalProduction"] +
				fstats["TotalPeakProduction"] +
				fstats["TotalRevenue"] +
				fstats["TotalPeakRevenue"] == 0)
			{
				fstats.Remove("TotalProduction");
				fstats.Remove("TotalPeakProduction");
				fstats.Remove("TotalRevenue");
				fstats.Remove("TotalPeakRevenue");
			}
			PWArray stats = new PWArray(fstats);
			stats["ApplianceCount"] = PWObject.Box(appls.Count);
			grps["Stats"] = stats;
			return grps;
		}
		internal static PWArray GetClimateLogData(PWRoom room, DateTime startdate, DateTime enddate, int interval)
		{
			List<PWRoom> rooms = new List<PWRoom>();
			rooms.Add(room);
			PWEnum.LogPeriodType plog;
			// Casting an int to an enum does not throw, so an interval outside the named values is
			// passed on as it is.
			try 
			{
				plog = (PWEnum.LogPeriodType)interval;
			}
			catch 
			{
				plog = PWEnum.LogPeriodType.Period60;
			}
			List<Hashtable> data = PWSenseLog.GetData(rooms,startdate,enddate,interval);
			PWFormattedEnvironmentDataList flist = PWSenseLog.FormatData(data,startdate,enddate,plog,PWEnum.LogViewType.Hours,PWEnum.LogDataType.Climate);
            PWArray firstresult = new PWArray();
            PWArray secondresult;
            foreach (PWFormattedEnvironmentData d in flist.list)
            {
                secondresult = new PWArray();
                secondresult["Date"] = PWObject.Box(d.logdate);
                secondresult["Temperature"] = PWObject.Box(d.temperature);
                secondresult["Humidity"] = PWObject.Box(d.humidity);
                // Keys are at minute precision, so entries in the same minute overwrite each
                // other.
                firstresult[d.logdate.ToString("yyyy-MM-dd HH:mm:00")] = secondresult;
            }
            PWArray thirdresult = new PWArray();
            thirdresult["FirstDate"] = PWObject.Box(flist.firstdate);
            thirdresult["LastDate"] = PWObject.Box(flist.lastdate);
            thirdresult["MinTemperature"] = PWObject.Box(flist.mintemperature);
            thirdresult["MaxTemperature"] = PWObject.Box(flist.maxtemperature);
            thirdresult["MinHumidity"] = PWObject.Box(flist.minhumidity);
            thirdresult["MaxHumidity"] = PWObject.Box(flist.maxhumidity);
            thirdresult["AvgTemperature"] = PWObject.Box(flist.averagetemperature);
            thirdresult["AvgHumidity"] = PWObject.Box(flist.averagehumidity);
            firstresult["Stats"] = thirdresult;
            return firstresult;
		}
		internal static PWArray GetOccupationLogData(PWRoom room, DateTime startdate, DateTime enddate, int interval)
		{
			List<PWRoom> rooms = new List<PWRoom>();
			rooms.Add(room);
			PWEnum.LogPeriodType plog;
			try 
			{
				plog = (PWEnum.LogPeriodType)interval;
			}
			catch 
			{
				plog = PWEnum.LogPeriodType.Period60;
			}
			// Minute data is always fetched at 60, whatever interval is given. The interval only
			// shapes the formatting.
			List<Hashtable> data = PWScanLog.GetMinutesData(rooms,startdate,enddate,60);
			PWFormattedMinutesDataList flist = PWScanLog.FormatPercentageDataPerInterval(data,startdate,enddate,PWEnum.LogViewType.OccupationRoom,PWEnum.LogDataType.Occupation,(int)plog);
            PWArray firstresult = new PWArray();
            PWArray secondresult;
            foreach (PWFormattedMinutesData d in flist.list)
            {
                secondresult = new PWArray();
                secondresult["Date"] = PWObject.Box(d.logdate);
                secondresult["Minutes"] = PWObject.Box(d.minutes);
                secondresult["Occupation"] = PWObject.Box(d.occupation);
                firstresult[d.logdate.ToString("yyyy-MM-dd HH:mm:00")] = secondresult;
            }
            PWArray thirdresult = new PWArray();
            thirdresult["FirstDate"] = PWObject.Box(flist.firstdate);
            thirdresult["LastDate"] = PWObject.Box(flist.lastdate);
            // Min and max are minutes within a 60-minute slot shown as a percentage. For example,
            // 45 gives 75.0.
            thirdresult["MinOccupation"] = PWObject.Box(Math.Round((double)flist.minvalue / (double)60 * (double)100, 2));
            thirdresult["MaxOccupation"] = PWObject.Box(Math.Round((double)flist.maxvalue / (double)60 * (double)100, 2));
            thirdresult["AvgOccupation"] = PWObject.Box(flist.avgvalue);
            firstresult["Stats"] = thirdresult;
            return firstresult;
		}
		/// <summary>
		/// Only the first group in flist.list is read, because of the break at the end of the outer
		/// loop.
		/// </summary>
		internal static PWArray GetOnOffLogData(PWRoom room, DateTime startdate, DateTime enddate)
		{
			List<PWRoom> rooms = new List<PWRoom>();
			rooms.Add(room);
			List<Hashtable> data = PWScanLog.GetOnOffData(rooms, startdate, enddate);
			PWFormattedOnOffDataList flist = PWScanLog.FormatOnOffData(data,startdate,enddate,PWEnum.LogPeriodType.Period60,PWEnum.LogViewType.OnOff,PWEnum.LogDataType.OnOff);
            PWArray firstresult = new PWArray();
            // These start as sentinels. With no data, Stats reports MaxValue and MinValue dates
            // and int.MaxValue and int.MinValue minutes.
            DateTime firstdate = DateTime.MaxValue;
            DateTime lastdate = DateTime.MinValue;
            int minmin = int.MaxValue;
            int maxmin = int.MinValue;
            PWArray secondresult;
            foreach (KeyValuePair<string, List<PWFormattedOnOffData>> g in flist.list)
            {
                foreach (PWFormattedOnOffData d in g.Value)
                {
                    secondresult = new PWArray();
                    secondresult["OnDate"] = PWObject.Box(d.ondate);
                    secondresult["OffDate"] = PWObject.Box(d.offdate);
                    secondresult["Minutes"] = PWObject.Box(d.minutes);
                    if (d.special > 0)
                    {
                        secondresult["special"] = PWObject.Box(d.special);
                    }
                    // Keyed by the on time to the minute, so two periods starting in the same
                    // minute keep only the later one.
                    firstresult[d.ondate.ToString("yyyy-MM-dd HH:mm:00")] = secondresult;
                    if (d.minutes < minmin)
                    {
                        minmin = d.minutes;
                    }
                    if (d.minutes > maxmin)
                    {
                        maxmin = d.minutes;
                    }
                    if (d.ondate < firstdate)
                    {
                        firstdate = d.ondate;
                    }
                    if (d.offdate > lastdate)
                    {
                        lastdate = d.offdate;
                    }
                }
                break;
            }
            PWArray thirdresult = new PWArray();
            thirdresult["FirstDate"] = PWObject.Box(firstdate);
            thirdresult["LastDate"] = PWObject.Box(lastdate);
            thirdresult["MinMinutes"] = PWObject.Box(minmin);
            thirdresult["MaxMinutes"] = PWObject.Box(maxmin);
            firstresult["Stats"] = thirdresult;
            return firstresult;
		}
	}
}
