/*
 * Polls a P1 smart-meter gateway over HTTP, with one background thread per gateway id, and turns
 * its XML replies into stored gateway, module, appliance and custom-meter records. StartThread
 * registers a new instance in the shared _instances table. The thread loop finds the gateway
 * through its stored host or a beacon lookup, reads current readings through RequestCurrentInfo,
 * and every few minutes replays hourly cumulative logs day by day through RequestLogData and
 * ProcessLog. All fetches go through GetXmlRequest, which returns null when there is no reply or
 * the reply does not load as XML. Each thread removes its own registry entry when its loop exits,
 * so the same id can be started again.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Valnelix.Util;
using Valnelix.Dal;
using Valnelix.Util.PWEnum;
using Valnelix.Settings;
using Valnelix.Net;
using PI = Valnelix.IO;
using PD = Valnelix.Debug;

namespace Valnelix.Core.Threads
{
	/// <summary>
	/// Runs as a PWThread whose body is _ParameterizedThread, started from the private constructor
	/// with the gateway id as its only argument.
	/// </summary>
	class SmileP1Thread : PWThread
    {
        /// <summary>
        /// Matches a whole line that starts with 0-0:96.1.1 and captures the text inside its first
        /// pair of parentheses; ParseMeterInfo uses that capture as the electricity meter serial.
        /// </summary>
        private static Regex _eSerialRegex = new Regex("^0\\-0\\:96\\.1\\.1[^(]*\\(([^)]*?)\\)$", RegexOptions.Multiline | RegexOptions.Compiled);
        /// <summary>
        /// Matches a multi-line block. Group 1 is the digits in the 24.1.0 parentheses, group 2 is
        /// the 96.1.0 value and group 3 is the first 24.3.0 field. Four more parenthesised fields
        /// are skipped, and groups 4 and 5 take the last two. ParseMeterInfo checks group 1 and
        /// uses group 2 as the gas meter serial.
        /// </summary>
        private static Regex _gSerialRegex = new Regex("^\\d+\\-\\d+\\:24\\.1\\.0\\((\\d*)\\)\\s*\\d+\\-\\d+\\:96\\.1\\.0\\(([^\\)]*)\\)\\s*\\d+\\-\\d+\\:24\\.3\\.0\\(([^\\)]*)\\)\\([^\\)]*\\)\\([^\\)]*\\)\\([^\\)]*\\)\\([^\\)]*\\)\\(([^\\)]*)\\)\\s*\\(([^\\)]*)\\)$", RegexOptions.Multiline | RegexOptions.Compiled);

        /// <summary>
        /// Gateway id of this instance, set when the thread body starts; the beacon fallback in the
        /// loop uses it.
        /// </summary>
        private string _smileid;

        /// <summary>
        /// Registry of live instances keyed by gateway id. IsThreadRunning, the constructor and the
        /// thread's finally block lock it; StopThread and StopThreads read it without the lock.
        /// </summary>
        private static Dictionary<string, SmileP1Thread> _instances = new Dictionary<string, SmileP1Thread>();

        /// <summary>
        /// device search
        /// </summary>
        public static void SearchDevices()
        {
        }

        /// <summary>
        /// Smile thread is running
        /// </summary>
        /// <param name="smileid"></param>
        /// <returns></returns>
        public static bool IsThreadRunning(string smileid)
        {
            // Purges stale entries. If the id is absent, its thread is no longer alive, or the
            // lookup throws, the entry is removed and false is returned, so StartThread can then
            // create a fresh instance.
            lock (_instances)
            {
                try
                {
                    SmileP1Thread thrd;
                    if (_instances.TryGetValue(smileid, out thrd) && thrd.IsAlive)
                        return true;
                }
                catch { }
                _instances.Remove(smileid);
            }
            return false;
        }

        /// <summary>
        /// Start the smile thread
        /// </summary>
        /// <param name="smileid"></param>
        public static void StartThread(string smileid)
        {
            // The new instance is not kept here; its constructor registers it in _instances and
            // starts its thread.
            if (!IsThreadRunning(smileid))
                new SmileP1Thread(smileid);
        }

        /// <summary>
        /// Stop the smile thread
        /// </summary>
        /// <param name="smileid"></param>
        public static void StopThread(string smileid)
        {
            try
            {
                // An unknown id returns early; for a known id the entry is removed even if Stop
                // throws, so a failed stop still frees the id.
                if (!_instances.ContainsKey(smileid))
                    return;
                _instances[smileid].Stop();
            }
            catch (Exception) { }
            _instances.Remove(smileid);
        }

        /// <summary>
        /// Stop all smile threads
        /// </summary>
        public static void StopThreads()
        {
            // The values are copied into a list first, because each stopping thread removes itself
            // from _instances in its finally block and could otherwise change the dictionary
            // during this loop.
            List<SmileP1Thread> zbs = new List<SmileP1Thread>(_instances.Values);
            foreach (SmileP1Thread zb in zbs)
                zb.Stop();
        }

        /// <summary>
        /// constructor
        /// </summary>
        private SmileP1Thread(string smileid)
        {
            // A second construction for an id that is already registered returns without starting
            // a thread.
            if (_instances.ContainsKey(smileid))
                return;
            // Registration comes before Start, so IsThreadRunning already sees the id before the
            // thread body runs.
            lock (_instances)
                _instances.Add(smileid, this);
            Start(new object[] { smileid });
        }

        /// <summary>
        /// Looks the gateway up by id through the remote beacon service and fills a SmileInfo with
        /// server time, product, version, REST root and addresses. It returns null, after tracing
        /// the exception message, when the fetch fails or any expected node is missing.
        /// </summary>
        internal static SmileInfo RequestBeacon(string smileid)
        {
            try
            {
                XmlDocument doc = GetXmlRequest(smileid, String.Format("https://beacon.gateway.example/announce/{0}", smileid));
                if (doc == null)
                    return null;
                XmlNode xnsi = doc.DocumentElement.OwnerDocument.SelectSingleNode("/beacon");
                SmileInfo si = new SmileInfo(smileid);
                // The server timestamp is parsed and converted to local time.
                si.Date = DateTime.Parse(xnsi.SelectSingleNode("server_timestamp").InnerText).ToLocalTime();
                si.Product = xnsi.SelectSingleNode("product").InnerText.Trim();
                si.Version = xnsi.SelectSingleNode("version").InnerText.Trim();
                si.RestRoot = xnsi.SelectSingleNode("rest_root").InnerText.Trim();
                si.LanIP = xnsi.SelectSingleNode("lan_ip").InnerText.Trim();
                si.WLanIP = xnsi.SelectSingleNode("wifi_ip").InnerText.Trim();
                // IP starts as the LAN address and is replaced by the WiFi address when that is
                // non-empty and differs from the fixed address 192.168.40.40.
                if (si.LanIP != null)
                    si.IP = si.LanIP;
                if (!String.IsNullOrEmpty(si.WLanIP) && si.WLanIP != "192.168.40.40")
                    si.IP = si.WLanIP;
                return si;
            }
            catch (Exception e)
            {
                PD.Tracing.Trace("SmileP1Thread", smileid, "RequestBeacon: {0}", e.Message);
            }
            return null;
        }

        /// <summary>
        /// Reads the same beacon fields straight from the gateway's local configuration URL at a
        /// known address. Date comes from the local clock, and IP is the address that was asked
        /// rather than the reported LAN or WiFi address.
        /// </summary>
        internal static SmileInfo RequestInfo(string smileip)
        {
            try
            {
                XmlDocument doc = GetXmlRequest(smileip, String.Format("http://{0}/configuration/beacon", smileip));
                if (doc == null)
                    return null;
                XmlNode xnsi = doc.DocumentElement.OwnerDocument.SelectSingleNode("/beacon");
                return new SmileInfo(smileip) { Date = DateTime.Now, Product = xnsi.SelectSingleNode("product").InnerText.Trim(), Version = xnsi.SelectSingleNode("version").InnerText.Trim(),
                    RestRoot = xnsi.SelectSingleNode("rest_root").InnerText.Trim(), LanIP = xnsi.SelectSingleNode("lan_ip").InnerText.Trim(), WLanIP = xnsi.SelectSingleNode("wifi_ip").InnerText.Trim(),
                    IP = smileip };
            }
            catch (Exception e)
            {
                PD.Tracing.Trace("SmileP1Thread", smileip, "RequestBeacon: {0}", e.Message);
            }
            return null;
        }

        /// <summary>
        /// Shared fetch helper. When window tracing is on it traces the URL and the reply body. It
        /// returns null when Http.GetRequest yields null or the text fails to load as XML; every
        /// non-null reply is followed by a 50 ms pause.
        /// </summary>
        private static XmlDocument GetXmlRequest(string smileid, string url)
        {
            if (PWSettings.TraceToWindow)
                PD.Tracing.Trace("SmileP1Thread", smileid, "GET: {0}", url);
            string data = Http.GetRequest(url, true);
            if (data == null)
                return null;
            if (PWSettings.TraceToWindow)
                PD.Tracing.Trace("SmileP1Thread", smileid, "DATA: {0}", data);
            Thread.Sleep(50);
            if (!data.Trim().StartsWith("<?xml")) // workaround for bad data from gateway
                data = "<?xml version=\"1.0\"?>\r\n" + data;
            XmlDocument doc = new XmlDocument();
            // With XmlResolver set to null, LoadXml does not fetch external DTDs or entities that
            // the reply refers to.
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(data);
                return doc;
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Feeds each module's hourly series into PWCustomMeter.CheckMeterUsage and moves the
        /// module's LastRecievedLogDate forward. Any exception ends processing silently.
        /// </summary>
        private static bool ProcessLog(Dictionary<PWModule, SortedDictionary<string, SortedDictionary<DateTime, double>>> data)
        {
            try
            {
                foreach (KeyValuePair<PWModule, SortedDictionary<string, SortedDictionary<DateTime, double>>> mr in data)
                {
                    PWModule m = mr.Key;
                    SortedDictionary<DateTime, double> logs = null;
                    LogDataType ldt = LogDataType.None;
                    // The channel keys come in sorted order, so electricity_consumed is handled
                    // before electricity_produced. logs then points at the consumed series, and
                    // produced values are subtracted from it in place, giving net hourly use. For
                    // example, consumed 1.2 and produced 0.5 in one hour give 0.7, and an hour
                    // with only 0.3 produced gives -0.3. ldt keeps the type of the last channel
                    // visited, and an unknown key resets it to None.
                    foreach (KeyValuePair<string, SortedDictionary<DateTime, double>> lg in mr.Value)
                    {
                        if (lg.Value.Count == 0) continue;
                        switch (lg.Key)
                        {
                            case "gas_consumed":
                                ldt = LogDataType.GasUsage;
                                logs = lg.Value;
                                break;
                            case "electricity_consumed":
                                ldt = LogDataType.ElectricityUsage;
                                logs = lg.Value;
                                break;
                            case "electricity_produced":
                                ldt = LogDataType.ElectricityProduction;
                                foreach (var ddt in lg.Value)
                                {
                                    if (logs.ContainsKey(ddt.Key))
                                        logs[ddt.Key] -= ddt.Value;
                                    else logs[ddt.Key] = -ddt.Value;
                                }
                                break;
                            default:
                                ldt = LogDataType.None;
                                break;
                        }
                    }
                    if (ldt != LogDataType.None)
                    {
                        // Hours are passed in ascending order, so LastRecievedLogDate ends on the
                        // latest hour processed.
                        foreach (var ddt in logs)
                        {
							PWCustomMeter.CheckMeterUsage(m, ddt.Key, ddt.Value, ldt);
                            m.LastRecievedLogDate = ddt.Key;
                        }
                    }
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Fetches one day of cumulative logs from the given start and groups them by module, by
        /// channel type and by local hour. It returns null when si is null, the fetch fails or any
        /// parsing step throws.
        /// </summary>
        private static Dictionary<PWModule, SortedDictionary<string, SortedDictionary<DateTime, double>>> RequestLogData(SmileInfo si, DateTime date)
        {
            try
            {
                if (si == null)
                    return null;
                // The URL is built in UTC. from is the compact date, then the two-digit hour, then
                // a literal 00; to is the same moment one day later. A start of 09:45 UTC
                // therefore asks from 0900, so the partial hour is fetched whole.
                date = date.ToUniversalTime();
                String url = String.Format("http://{0}{1}/smartmeter/modules/cumulative_logs?from={2}{3:00}00&to={4}", si.IP, si.RestRoot, PWFormat.CompactDateString(date), date.Hour, PWFormat.CompactDateTimeString(date.AddDays(1)));
                XmlDocument doc = GetXmlRequest(si.Id, url);
                if (doc == null)
                    return null;
                Dictionary<PWModule, SortedDictionary<string, SortedDictionary<DateTime, double>>> data = new Dictionary<PWModule, SortedDictionary<string, SortedDictionary<DateTime, double>>>();
                foreach (XmlNode ln in doc.DocumentElement.OwnerDocument.SelectNodes("/modules/module"))
                {
                    string uuid = ln.Attributes.GetNamedItem("id").InnerText;
                    // Module ids that are not exactly 32 characters long are skipped. A module
                    // whose Id is still 0 is stored before it is used as a dictionary key.
                    if (uuid.Length != 32) continue;
                    PWModule m = PWModule.GetByUuid(uuid);
                    if (m.Id == 0)
                        m.Store();
                    SortedDictionary<string, SortedDictionary<DateTime, double>> channels;
                    if (!data.TryGetValue(m,out channels))
                        data[m] = channels = new SortedDictionary<string, SortedDictionary<DateTime, double>>();
                    XmlNodeList cls = ln.SelectNodes("cumulative_logs/cumulative_log");
                    foreach (XmlNode lg in cls)
                    {
                        // electricity_consumed, electricity_produced, gas_consumed
                        string type = lg.SelectSingleNode("type").InnerText;
                        string unit = lg.SelectSingleNode("unit").InnerText.ToLower();
                        SortedDictionary<DateTime, double> log;
                        if (!channels.TryGetValue(type, out log))
                            channels[type] = log = new SortedDictionary<DateTime,double>();
                            
                        // Wh values are scaled to kWh by 0.001, so 1500 Wh becomes 1.5; other
                        // units keep their value.
                        double ccdbu = unit == "wh" ? 0.001 : 1;
                        XmlNodeList ms = lg.SelectNodes("period/measurement");
                        SortedDictionary<DateTime, Dictionary<string, double>> pmsrs = new SortedDictionary<DateTime, Dictionary<string, double>>();
                        foreach (XmlNode xm in ms)
                        {
                            // Each log_date is converted to local time and cut down to the hour,
                            // so readings at 14:00 and 14:45 local both go into the 14:00 bucket.
                            DateTime ldd = DateTime.Parse(xm.Attributes.GetNamedItem("log_date").InnerText);
                            DateTime ldt = ldd.ToLocalTime();
                            DateTime logdate = ldt.Date.AddHours(ldt.Hour); // no minutes, only hourly usage
                            Dictionary<string, double> pmsr;
                            if (!pmsrs.TryGetValue(logdate, out pmsr))
                                pmsrs[logdate] = pmsr = new Dictionary<string, double>();
                            // Within one hour bucket, only the first value seen for each tariff
                            // indicator is kept, and a missing indicator uses the empty key; later
                            // readings for the same tariff in that hour are ignored.
                            string tariff = xm.Attributes.GetNamedItem("tariff_indicator") != null ? xm.Attributes.GetNamedItem("tariff_indicator").InnerText : "";
                            if (!pmsr.ContainsKey(tariff))
                                pmsr[tariff] = ccdbu * double.Parse(xm.InnerText, PWDBObject.NFI);
                        }
                        // An hour's value is the sum over its tariffs, so 3.0 and 2.5 give 5.5,
                        // and it overwrites any value already stored for that hour in the channel.
                        foreach (KeyValuePair<DateTime, Dictionary<string, double>> pt in pmsrs)
                        {
                            double d = 0;
                            foreach (double v in pt.Value.Values)
                                d += v;
                            log[pt.Key] = d;
                        }
                    }
                }
                return data;
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Reads the gateway's current module list and updates the gateway record (its name on
        /// first sight, host, last-seen time). For each module it refreshes type, dates, cumulative
        /// totals and instant power, links an appliance and updates the custom meter. It returns
        /// the modules it handled, or null on any failure.
        /// </summary>
        internal static List<PWModule> RequestCurrentInfo(SmileInfo si)
        {
            if (si == null)
                return null;
            try
            {
                string url = String.Format("http://{0}{1}/smartmeter/modules", si.IP, si.RestRoot);

                XmlDocument doc = GetXmlRequest(si.Id, url);
                if (doc == null)
                    return null;

                PWGateway g = PWGateway.GetBySerial("smilep1", si.Id);
                if (g.Id == 0)
                    g.Name = si.Id;
                g.Host = si.IP;
                g.LastSeenDate = DateTime.Now;
                g.Store();
                List<PWModule> device = new List<PWModule>();

                XmlNodeList xnm = doc.DocumentElement.OwnerDocument.SelectNodes("/modules/module");

                DateTime td = DateTime.Now;
                // The current time is rounded down to the quarter hour and then converted to UTC,
                // so 10:37 local becomes 10:30. Telegrams are requested from that point until 14
                // minutes later.
                DateTime now = td = new DateTime(td.Year, td.Month, td.Day, td.Hour, 0, 0).AddMinutes(td.Minute / 15 * 15).ToUniversalTime();
                url = String.Format("http://{0}{1}/smartmeter/telegrams?from={2}&to={3}", si.IP, si.RestRoot, PWFormat.CompactDateTimeString(now), PWFormat.CompactDateTimeString(now.AddMinutes(14)));

                doc = GetXmlRequest(si.Id, url);
                // A failed telegram fetch is tolerated: lt stays null, and every module then gets
                // an empty lastTelegram.
                XmlNode lt = doc != null ? doc.SelectSingleNode("telegrams/telegram") : null;
                DateTime ltd = lt == null ? DateTime.MinValue : DateTime.Parse(lt.Attributes.GetNamedItem("log_date").InnerText).ToLocalTime();

                foreach (XmlNode ln in xnm)
                {
                    // get module data
                    string uuid = ln.Attributes.GetNamedItem("id").InnerText;
                    if (uuid.Length != 32) continue;

                    PWModule mc = PWModule.GetByUuid(uuid);
                    bool isNewModule = mc.Id == 0;
                    if (isNewModule)
                        mc.Store();

                    // A module id listed twice is added to the result and to the gateway only
                    // once, but its readings are still processed again.
                    if (!device.Contains(mc))
                    {
                        device.Add(mc);
                        g.AddModule(mc);
                    }

                    // These accumulators are filled per tariff in the switch below. CCPU and CCON
                    // take consumed electricity at nl_peak and nl_offpeak, CCPK and CPOK take
                    // produced electricity, and CCON also takes the gas reading.
                    double CCPU = 0;
                    double CCON = 0;
                    double CCPK = 0;
                    double CPOK = 0;
                    XmlNodeList cls = ln.SelectNodes("cumulative_logs/cumulative_log");
                    foreach (XmlNode lg in cls)
                    {
                        // electricity_consumed, electricity_produced, gas_consumed
                        string type = lg.SelectSingleNode("type").InnerText;
                        string unit = lg.SelectSingleNode("unit").InnerText.ToLower();
                        // A module without a name is named after its first channel type;
                        // ParseMeterInfo may later replace that name with a serial-based one.
                        if (String.IsNullOrEmpty(mc.Name))
                            mc.Name = type;

                        XmlNode per = lg.SelectSingleNode("period");
                        DateTime startdate = DateTime.Parse(per.Attributes.GetNamedItem("start_date").InnerText).ToLocalTime();
                        // A period start that is earlier than CreatedDate pulls CreatedDate and
                        // FirstSeenDate back to it. LastRecievedLogDate is then kept no earlier
                        // than FirstSeenDate, so log replay begins at the first measured period.
                        if (startdate < mc.CreatedDate)
                        {
                            mc.FirstSeenDate = mc.CreatedDate = startdate;
                            mc.Flush();
                        }
                        if (mc.LastRecievedLogDate < mc.FirstSeenDate)
                        {
                            mc.LastRecievedLogDate = mc.FirstSeenDate;
                            mc.Flush();
                        }
                        DateTime enddate = DateTime.Parse(per.Attributes.GetNamedItem("end_date").InnerText).ToLocalTime();
                        if (enddate > mc.LogDate)
                            mc.LogDate = enddate;
                        double CCDBU = unit == "wh" ? 0.001 : 1;
                        // Only the first measurement of each period is read.
                        XmlNode m = lg.SelectSingleNode("period/measurement");
                        DateTime logdate = DateTime.Parse(m.Attributes.GetNamedItem("log_date").InnerText).ToLocalTime();
                        if (logdate > mc.LastSeenDate)
                            mc.LastSeenDate = logdate;

                        double d = CCDBU * double.Parse(m.InnerText, PWDBObject.NFI);
						// get cost type from tariff indicator
						string tt = m.Attributes.GetNamedItem("tariff_type") != null ? m.Attributes.GetNamedItem("tariff_type").InnerText : "";
						// A module of unknown type takes its type from the first channel that sets
						// one. A channel that conflicts with an already set type is logged, and
						// continue skips to the next cumulative_log, leaving its value out of the
						// totals.
						switch (type)
						{
							case "gas_consumed":
								if (mc.Type != (int)DeviceType.PWCentralGas)
								{
									if (mc.Type != PWModule.TYPE_UNKNOWN)
									{
										PWCore.dbgWrite("SmileP1Thread.RequestCurrentInfo: Wrong meter type for {0}. {1}, should be {2}", uuid, type, mc.Type);
										continue;
									}
									mc.Type = (int)DeviceType.PWCentralGas;
								}
								CCON = d;
								break;
							case "electricity_consumed":
								if (mc.Type != (int)DeviceType.PWCentral)
								{
									if (mc.Type != PWModule.TYPE_UNKNOWN)
									{
										PWCore.dbgWrite("SmileP1Thread.RequestCurrentInfo: Wrong meter type for {0}. {1}, should be {2}", uuid, type, mc.Type);
										continue;
									}
									mc.Type = (int)DeviceType.PWCentral;
								}
								// Electricity readings whose tariff_type is neither nl_peak nor
								// nl_offpeak are parsed but not added to any total.
								if (tt == "nl_peak")
									CCPU = d;
								else if (tt == "nl_offpeak")
									CCON = d;
								break;
							case "electricity_produced":
								if (mc.Type != (int)DeviceType.PWCentral)
								{
									if (mc.Type != PWModule.TYPE_UNKNOWN)
									{
										PWCore.dbgWrite("SmileP1Thread.RequestCurrentInfo: Wrong meter type for {0}. {1}, should be {2}", uuid, type, mc.Type);
										continue;
									}
									mc.Type = (int)DeviceType.PWCentral;
								}
								if (tt == "nl_peak")
									CCPK = d;
								else if (tt == "nl_offpeak")
									CPOK = d;
								break;
						}
                        
                    }
                    double CPPU = 0;
                    double CPPK = 0;

                    cls = ln.SelectNodes("point_logs/point_log");
                    foreach (XmlNode lg in cls)
                    {
                        // electricity_consumed, electricity_produced, gas_consumed
                        string type = lg.SelectSingleNode("type").InnerText;
                        string unit = lg.SelectSingleNode("unit").InnerText.ToLower();

                        // Point logs in kW are scaled to W by 1000, so 0.45 kW becomes 450; other
                        // units keep their value.
                        double CCDBU = unit == "kw" ? 1000 : 1;
                        XmlNode m = lg.SelectSingleNode("period/measurement");
                        DateTime logdate = DateTime.Parse(m.Attributes.GetNamedItem("log_date").InnerText).ToLocalTime();
                        double d = CCDBU * double.Parse(m.InnerText, PWDBObject.NFI);
						if (logdate > mc.LastSeenDate)
							mc.LastSeenDate = logdate;
						// Any point log requires or sets the electricity type, so a gas module
						// skips these entries through continue.
						if (mc.Type != (int)DeviceType.PWCentral)
						{
							if (mc.Type != PWModule.TYPE_UNKNOWN)
							{
								PWCore.dbgWrite("SmileP1Thread.RequestCurrentInfo: Wrong meter type for {0}. {1}, should be {2}", uuid, type, mc.Type);
								continue;
							}
							mc.Type = (int)DeviceType.PWCentral;
						}

                        switch (type)
                        {
                            case "electricity_consumed":
                                CPPU = d;
                                break;
                            case "electricity_produced":
                                CPPK = d;
                                break;
                            default:
                                break;
                        }
                    }
                    // Totals are net of production. Consumed 100 plus 50 with produced 20 plus 10
                    // gives a TotalUsage of 120, and a draw of 450 W with no output gives a
                    // PowerUsage of 450.
                    mc.TotalUsage = CCPU + CCON - (CPOK + CCPK);
                    mc.PowerUsage = CPPU - CPPK;
                    mc.Store();
                    // ParseMeterInfo is called after Store, so it sees the type set above; it may
                    // set the module's MACAddress and rename it.
                    string lastTelegram = lt != null ? ParseMeterInfo(lt, ltd, mc) : "";

					PWAppliance a;
                    // Appliances are linked only for new modules. If no appliance matches the
                    // module name, another module with that name that owns an appliance gives it
                    // up, and that module gets an X appended to its name so it no longer matches
                    // later lookups. Otherwise the empty appliance from the lookup is stored.
                    if (isNewModule)
                    {
						a = PWAppliance.GetBySerial(null, mc.Name);
                        if (a.Id == 0)
                        {
                            // check for an orphan module with the same name
                            PWModule mo = (PWModule)PWModule.GetByName(typeof(PWModule), mc.Name);
                            if (mo.Id > 0 && mo.Appliance!=null)
                            {
                                a = mo.Appliance;
                                mo.RemoveAppliance(a);
                                mo.Name += 'X';
                                mo.Store();
                            }
                            else a.Store();
                        }
                        mc.AddAppliance(a);
                    }
                    else a = mc.Appliance;
                    if (a != null)
                    {
                        // The appliance's first-seen date is never later than the module's, and
                        // its last-seen date is never behind it.
                        if(a.CreatedDate > mc.CreatedDate)
                            a.FirstSeenDate = a.CreatedDate = mc.CreatedDate;
						if (a.LastSeenDate < mc.LastSeenDate)
							a.LastSeenDate = mc.LastSeenDate;
                        switch (mc.Type)
                        {
                            case (int)DeviceType.PWCentral:
                                if (a != null)
                                {
                                    a.Type = "pwcentral";
                                    a.TariffType = 1;
                                }
                                break;
                            case (int)DeviceType.PWCentralGas:
                                if (a != null)
                                {
                                    a.Type = "pwcentralgas";
                                    a.TariffType = 2;
                                }
                                break;
                        }
                        a.TotalUsage = mc.TotalUsage;
                        // An unnamed appliance gets the next free name built from "P1 " plus the
                        // title of its appliance type.
                        if (String.IsNullOrEmpty(a.Name)) a.Name = a.FindNextName("P1 " + PWValnelix.GetApplianceType(a.Type).Title);
                        a.Store();
                    }
                    // The custom meter keeps gross production and gross usage apart, while
                    // TotalUsage above holds the net value.
                    PWCustomMeter cm = PWCustomMeter.CheckMeter(mc, mc.LastSeenDate);
                    cm.TotalProduction = CPOK + CCPK;
                    cm.TotalUsage = CCPU + CCON;
                    cm.CurrentProduction = CPPK;
                    cm.CurrentUsage = CPPU;
                    cm.LastTelegram = lastTelegram;
                }
                return device;
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                PWCore.dbgWrite("SmileP1Thread.RequestCurrentInfo: {0}", ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Takes the telegram text for a module, sets a serial-based name and MACAddress once per
        /// module, and returns the text to store as LastTelegram.
        /// </summary>
        private static string ParseMeterInfo(XmlNode tlnd, DateTime tldt, PWModule mod)
        {
            // Doubled line breaks are collapsed. When the text holds a CDATA section, only the
            // part between [CDATA[ and the next ]] is kept.
            string dt = tlnd.InnerText.Replace("\n\n", "\n");
            if (dt.Contains("[CDATA["))
                dt = dt.Split(new string[] { "[CDATA[", "]]" }, StringSplitOptions.None)[1];
            Match ma;
            String serial;
            string telegram = "";
            switch (mod.Type)
            {
                case (int)DeviceType.PWCentralGas:
                    ma = _gSerialRegex.Match(dt);
                    // Gas data is used only when the block matches and group 1 equals "3". The
                    // name is set only while MACAddress is empty, and the returned telegram is
                    // just the matched block.
                    if (ma.Success && ma.Groups[1].Value == "3")
                    {
                        if (String.IsNullOrEmpty(mod.MACAddress))
                        {
                            serial = PWBin.CheckHexStringToString(ma.Groups[2].Value).Trim();
                            mod.MACAddress = mod.Name = "G_" + serial;
                            mod.Flush();
                        }
                        telegram = ma.Value;
                    }
                    break;
                case (int)DeviceType.PWCentral:
                    // For electricity the telegram is the local log date followed by the full
                    // text, and it is returned even when no serial line matches.
                    telegram = String.Format("{0}\n{1}", tldt, dt);
                    if (String.IsNullOrEmpty(mod.MACAddress))
                    {
                        ma = _eSerialRegex.Match(dt);
                        if (ma.Success)
                        {
                            serial = PWBin.CheckHexStringToString(ma.Groups[1].Value).Trim();
                            mod.MACAddress = mod.Name = "E_" + serial;
                            mod.Flush();
                        }
                    }
                    break;
            }
            return telegram;
        }

        class LogEntry
        {
            public int Index = 0;
            public DateTime Date = DateTime.MinValue;
            public int[] Data = new int[4];
        }

        /// <summary>
        /// Asynchonous parametrized start function
        /// </summary>
        /// <param name="data">object [] {smileid}</param>
        protected override void _ParameterizedThread(object data)
        {
            // Anything other than a one-element object array ends the thread at once.
            if (!(data is object[]) || ((object[])data).Length != 1) return;
            _thread.Priority = ThreadPriority.Lowest;
            string smileid = (string)((object[])data)[0];
            _smileid = smileid;
            PWGateway gt = PWGateway.GetBySerial("smilep1", smileid);
            // A known gateway is asked directly at its stored host. Otherwise si stays null, and
            // the first loop pass falls through to the beacon lookup. si.Id is reset to the
            // gateway id because RequestInfo keys it by address.
            SmileInfo si = gt.Id>0?RequestInfo(gt.Host):null;
            if(si!=null)
                si.Id = smileid;
            DateTime scanned = DateTime.Now.AddHours(-1);
            try
            {
                while (!_stopThread)
                {
                    try
                    {
                        #region try
                        List<PWModule> ml = si != null ? RequestCurrentInfo(si) : null;
                        // When current info cannot be read, the beacon is asked again for the
                        // address. The loop waits 30 s if that also fails and 10 s if it succeeds,
                        // then retries.
                        if (ml == null)
                        {
                            si = RequestBeacon(_smileid);
                            Wait(si == null ? 30000 : 10000);
                            continue;
                        }
                        DateTime startDate = DateTime.MaxValue;
                        DateTime lastDate = DateTime.MinValue;
                        // startDate is the earliest LastRecievedLogDate minus that module's
                        // LogInterval minutes, so 10:00 with a 15-minute interval gives 09:45,
                        // overlapping the last log. lastDate is the latest LogDate among the
                        // modules.
                        foreach (PWModule m in ml)
                        {
                            if (startDate > m.LastRecievedLogDate)
                                startDate = m.LastRecievedLogDate.AddMinutes(-m.LogInterval);
                            if (lastDate < m.LogDate) lastDate = m.LogDate;
                        }

						// scanned starts an hour in the past, so the first successful pass replays
						// logs at once.
						if (scanned < DateTime.Now) // recieve logdata every 5 minutes
						{
							// The do-while loop makes at least one request. After the first
							// request each step starts at the next midnight: a start of 09:45 with
							// lastDate two days later gives requests from 09:45, then from
							// midnight on each of the two following days, with a 1 s pause after
							// each.
							do
							{
								Dictionary<PWModule, SortedDictionary<string, SortedDictionary<DateTime, double>>> logData = RequestLogData(si, startDate);
								ProcessLog(logData);
								startDate = startDate.Date.AddDays(1);
								Wait(1000);
							}
							while (startDate.Date <= lastDate.Date);
							scanned = DateTime.Now.AddMinutes(5);
						}
                        #endregion try
                    }
                    catch (Exception e)
                    {
                        // After an error the loop waits 20 s, then also takes the normal 5.1 s
                        // wait, unless a stop was requested.
                        if (_stopThread) // stop thread
                            break;
                        PWCore.dbgWrite("SmileP1Thread: {0}", e.Message);
                        Wait(20000);
                    }
                    Wait(5100); // slightly more than 5 sec. to avoid hitting the max. restful requests rate
                }
            }
            catch (Exception te)
            {
                if (!_stopThread)
                    PWCore.dbgWrite("SmileP1Thread: {0}",te.Message);
            }
            finally
            {
                // Runs however the loop ends and frees the id, so StartThread can create a new
                // instance later.
                lock (_instances)
                    _instances.Remove(smileid);
                PWIO.dbgWrite("SmileP1Thread stopped.");
            }
        }
    }
}
