/*
 * Holds process-wide application settings as static state: run-time switches, file and folder
 * paths, database selection, tracing flags, URLs, portal actions and license feature checks.
 * Values kept outside the class are read and written through the Get and Set events, which a host
 * attaches to its own store; with no handler attached, reads fall back to a default and writes
 * report false. Several getters compute a value on first use and cache it in a private field
 * (application path, temp path, language, currency, tracing folder, allowed features), so later
 * changes to their sources are not seen unless a setter replaces the cached value. Feature checks
 * turn the license hash and feature string from the Get handler into a string of allowed feature
 * letters. Two ini readers turn text into flat or nested dictionaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;
using System.Collections;
using Valnelix.Util;

namespace Valnelix.Settings
{
    public static class PWSettings
    {
        private static string _tempdatabase = null;
        private static DateTime _databaseVersion = new DateTime(2099, 1, 1);
        private static string _currency = null;
        private static string _language = null;

        private static string _commandInifile = "";
        private static string _p1PatternsInifile = "";
        private static string _p0PatternsInifile = "";
        private static string _httpdInifile = "";

        private static string _workfolder = null;
        private static int _flushinterval = 5;

        private static Dictionary<String, Object> _proxysettings = new Dictionary<String, Object>();
        private static string _validationUrl = "https://securedata.example";
        private static string _updateUrl = "";
        private static string _uploadUrl = "";

        /// <summary>
        /// Handlers receive a setting name; _checkGet treats a null return as "no value", and
        /// _checkSet passes on the handler's bool result.
        /// </summary>
        public delegate object GetHandler(string name);
        public delegate bool SetHandler(string name, object value);
        public static event GetHandler Get;
        public static event SetHandler Set;

        /// <summary>
        /// Returns the handler's value, or deflt when no handler is attached or it returns null.
        /// With several handlers on the event, a multicast delegate call yields only the last
        /// handler's result.
        /// </summary>
        private static object _checkGet(string name, object deflt)
        {
            object value = (Get == null) ? null : Get(name);
            if (value == null) return deflt;
            return value;
        }

        /// <summary>
        /// Returns false when no Set handler is attached, so callers that ignore the result still
        /// update their own cached field.
        /// </summary>
        private static bool _checkSet(string name, object value)
        {
            return (Set == null) ? false : Set(name, value);
        }

        public static string TranslationData
        {
            get { return Valnelix.Images.Properties.Resources.ValnelixTranslation; }
        }


        /// <summary>
        /// Built with useUserOverride false, so the en-US number format is not changed by the
        /// user's regional settings; NFI hands out this one shared instance.
        /// </summary>
        internal static NumberFormatInfo _NFI = new CultureInfo("en-US", false).NumberFormat;
        public static NumberFormatInfo NFI
        {
            get { return _NFI; }
        }


        static string[] _anonymousInfoNames = { "SendData",
                                                  "DataPostalCode",
                                                  "DataCountry",
                                                  "SendData_text",
                                                  "EmailAddress",
                                                  "ReceiveUpdate",
                                                  "EmailAddress_text"};
        /// <summary>
        /// Each name-list getter returns a new List copy, so callers can change their list without
        /// altering the shared arrays.
        /// </summary>
        public static List<string> AnonymousInfoNames { get { return new List<string>(_anonymousInfoNames); } }

        static string[] _anonymousWizardInfoNames = { "NoConnection_text",
                                                        "DataPostalCode",
                                                        "DataCountry",
                                                        "SendData",
                                                        "SendData_text"};
        public static List<string> AnonymousWizardInfoNames { get { return new List<string>(_anonymousWizardInfoNames); } }

        static string[] _personalInfoNames = { "SendInfo",
                                                 "FirstName",
                                                 "LastName",
                                                 "Street",
                                                 "Number",
                                                 "PostalCode",
                                                 "Town",
                                                 "DataCountry",
                                                 "EmailAddress",
                                                 "SendInfo_text"};
        public static List<string> PersonalInfoNames { get { return new List<string>(_personalInfoNames); } }

        static string[] _withInfoNames = { "Activate2_text",
                                             "*ReceiveUpdate"
        };
        public static List<string> WithInfoNames { get { return new List<string>(_withInfoNames); } }

        static string[] _noInfoNames = { "Activate2_text",
                                           "*EmailAddress_text",
                                           "*EmailAddress",
                                           "*ReceiveUpdate"
        };
        public static List<string> NoInfoNames { get { return new List<string>(_noInfoNames); } }

        static string[] _noDataNames = {  "Activate_text",
                                            "*SendInfo",
                                            "*EmailAddress",
                                            "*ReceiveUpdate"
        };
        public static List<string> NoDataNames { get { return new List<string>(_noDataNames); } }


        static List<string> _remoteUSBips = new List<string>();
        /// <summary>
        /// The port and name lists are returned live, so every caller sees and changes the same
        /// shared list.
        /// </summary>
        public static List<string> RemoteUsbIps { get { return _remoteUSBips; } }

        static List<string> _comPortNames = new List<string>();
        public static List<string> ComPortNames { get { return _comPortNames; } }

        static List<string> _nonComPortNames = new List<string>();
        public static List<string> NonComPortNames { get { return _nonComPortNames; } }

        static List<string> _p1PortNames = new List<string>();
        public static List<string> P1PortNames { get { return _p1PortNames; } }

        static List<string> _pwfpPortNames = new List<string>();
        public static List<string> PwfpPortNames { get { return _pwfpPortNames; } }

        static List<string> _p62k21cPortNames = new List<string>();
        public static List<string> P62k21cPortNames { get { return _p62k21cPortNames; } }

        static List<string> _smileNames = new List<string>();
        public static List<string> SmileNames { get { return _smileNames; } }

        static List<string> _modbusPortNames = new List<string>();

        public static string RestartProg { get; set; }



        public static string CustomLogo { get; set; }
        public static string CustomTitle { get; set; }
        public static bool MaximizeWindow { get; set; }
        public static bool IgnoreUpdate { get; set; }
        public static bool ShowWindow { get; set; }
        public static bool MinimizeWindow { get; set; }

        public static bool TraceModules { get; set; }
        public static bool TraceErrors { get; set; }
        public static bool TracePorts { get; set; }
        public static bool TraceSql { get; set; }
        /// <summary>
        /// Uses non-short-circuit | so every flag getter is read; the result is true if any one of
        /// the six flags is set.
        /// </summary>
        public static bool IsTracingToFile { get { return TraceErrors | TraceSEDs | TraceToWindow | TraceModules | TracePorts | TraceSql; } }

        public static bool TraceSEDs { get; set; }
        public static bool TraceToWindow { get; set; }
        public static bool TraceHttpServer { get; set; }

        public static string WorkFolder { get { return _workfolder; } set { _workfolder = value; } }
        /// <summary>
        /// Trailing backslashes on the work folder are trimmed, so a work folder that already ends in "\" still gives
        /// a single separator.
        /// </summary>
        public static string WorkFile { get { return (_workfolder == null) ? null : _workfolder.TrimEnd('\\') + "\\workfile.plw"; } }
        public static int FlushInterval { get { return _flushinterval; } set { _flushinterval = value; } }

        public static bool SilentBackup { get; set; }
        public static bool Uninstall { get; set; }

        static List<string> _compatibiltyFlags = new List<string>();

        /// <summary>
        /// Set application flag
        /// </summary>
        public static void SetCompatibilityFlag(string flag)
        {
            // The Contains check keeps each flag at most once, so a single ClearCompatibilityFlag
            // call (List.Remove drops one occurrence) removes it fully.
            if (!_compatibiltyFlags.Contains(flag)) _compatibiltyFlags.Add(flag);
        }
        /// <summary>
        /// Clear application flag
        /// </summary>
        public static void ClearCompatibilityFlag(string flag) { _compatibiltyFlags.Remove(flag); }

        /// <summary>
        /// Get application flags
        /// </summary>
        public static IList<string> CompatibilityFlags { get { return _compatibiltyFlags; } }

        /// <summary>
        /// Test application flag existance
        /// </summary>
        public static bool TestCompatibityFlag(string flag) { return _compatibiltyFlags.Contains(flag); }


        /// <summary>
        /// Setting a non-null temp database forces ReadOnly to true; setting null leaves ReadOnly
        /// as it was, because it is ORed with the current value.
        /// </summary>
        public static string TempDatabase { get { return _tempdatabase; } set { _tempdatabase = value; ReadOnly = ReadOnly || (value != null); } }
        public static string SavedDatabase { get; set; }

        public static bool IgnoreUpdates { get; set; }
        public static bool ReadOnly { get; set; }

        public static bool DebugMode { get; set; }
        public static bool ForceSoftwareUpdate { get; set; }

        public static int SenseMinimalTemperatureBoudary { get; set; }

        public static bool ModuleFailureLogging { get; set; }

        public static bool IsMono { get; set; }
        public static bool NoLiveUpdates { get; set; }
        public static bool NoCleanup { get; set; }

        public static bool CreateAppliances { get; set; }

        public static int TimeSyncInterval { get; set; }
        public static int WakeUpInterval { get; set; }

        public static string DiagDump { get; set; }
        public static bool DiagMode { get; set; }

        public static bool ValidateOnly { get; set; }

        public static bool ClearLicense { get; set; }
        public static bool WebConfig { get; set; }

        public static bool OverruleProxySettings { get; set; }
        /// <summary>
        /// Each read fills in any missing key with its default (manual false, empty address, port
        /// 8080, empty user and password) and leaves keys already set untouched, so callers can
        /// index all five keys without checking first.
        /// </summary>
        public static Dictionary<String, Object> ProxySettings
        {
            get
            {
                if (!_proxysettings.ContainsKey("manual")) _proxysettings["manual"] = false;
                if (!_proxysettings.ContainsKey("address")) _proxysettings["address"] = "";
                if (!_proxysettings.ContainsKey("port")) _proxysettings["port"] = 8080;
                if (!_proxysettings.ContainsKey("user")) _proxysettings["user"] = "";
                if (!_proxysettings.ContainsKey("password")) _proxysettings["password"] = "";
                return _proxysettings;
            }
        }


        public static string ApplicationPath
        {
            get
            {
                // Computed lazily from the folder of the running process's main module when unset
                // or empty; the getter also appends a trailing backslash, so a value given to the
                // setter without one gains it on the next read.
                if (_applicationPath == null || _applicationPath.Length == 0) _applicationPath = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                if (!_applicationPath.EndsWith("\\")) _applicationPath += "\\";
                return _applicationPath;
            }

            set
            {
                // Stored as given; null or "" makes the next read recompute the path from the
                // process.
                _applicationPath = value;
            }
        }

        /// <summary>
        /// Starts at ApplicationTempPath + name and, while PWFile.Delete returns false for the
        /// current path, replaces the separator before name with "/~" plus one more tilde each
        /// round. Trace for name "x.tmp": &lt;temp&gt;\x.tmp, then &lt;temp&gt;/~x.tmp, then
        /// &lt;temp&gt;/~~x.tmp, and so on; the first path that PWFile.Delete accepts is returned.
        /// </summary>
        public static string GetTempFileName(string name)
        {
            string filename = ApplicationTempPath + name;
            string prefix = "\\";
            while (!PWFile.Delete(filename))
            {
                // prefix begins as "\\", whose Substring(1) is empty, so the first step gives
                // "/~"; from then on prefix is "/~…" and Substring(1) carries its tildes forward
                // into the next prefix.
                string next = "/~" + prefix.Substring(1);
                filename = filename.Replace(prefix + name, next + name);
                prefix = next;
            }
            return filename;
        }


        private static string _applicationPath;
        private static string _applicationTempPath;
        public static string ApplicationTempPath
        {
            get
            {
                // Defaults to the system temp folder plus the product name and a trailing
                // backslash when unset or empty.
                if (_applicationTempPath == null || _applicationTempPath.Length == 0) _applicationTempPath = System.IO.Path.GetTempPath() + Constants.PRODUCTNAME + "\\";
                // PWFile.CreatePath runs on every read, not only the first, so the folder is
                // recreated if it was removed meanwhile.
                PWFile.CreatePath(_applicationTempPath);
                return _applicationTempPath;
            }

            set
            {
                _applicationTempPath = value;
            }
        }





        public static bool UseMsSql { get; set; }
        public static bool UseSqLite { get; set; }
        public static bool ToSqLite { get; set; }

        public static bool AdminMode { get; set; }
        public static string AnnounceId { get; set; }

        public static bool DoImport { get; set; }

        private static string _databasePath;

        /// <summary>
        /// The setter picks the database engine from the value: a case-insensitive "mssql:" or
        /// "sqlite:" prefix sets the matching flag and is cut off, otherwise SQLite is chosen when
        /// the path ends in ".db3".
        /// </summary>
        public static string DatabasePath
        {
            get
            {
                return _databasePath; 
            }
            
            set
            {
                if (value == null)
                {
                    _databasePath = null;
                    return;
                }
                // Substring(6) and Substring(7) are the lengths of "mssql:" and "sqlite:", so
                // "sqlite:C:\data\x.db" stores "C:\data\x.db" with UseSqLite true. Prefixed values
                // only ever set a flag to true; neither branch clears the other flag.
                if (value.ToLower().StartsWith("mssql:"))
                {
                    UseMsSql = true;
                    _databasePath = value.Substring(6);
                    return;
                }
                if (value.ToLower().StartsWith("sqlite:"))
                {
                    UseSqLite = true;
                    _databasePath = value.Substring(7);
                    return;
                }
                _databasePath = value;
                // Only the unprefixed path assigns UseSqLite both ways; EndsWith here is
                // case-sensitive, so ".DB3" gives false.
                UseSqLite = _databasePath.EndsWith(".db3");
            }
        }
        

        static string _tracepath = "";
        public static string TracingFolder 
        { get
            {
                // Built once per process, from the database folder and the first 12 characters of
                // the current time's compact string, then created on disk; later changes to
                // DatabasePath do not move it.
                if (_tracepath.Length == 0)
                {
                    _tracepath = PWFile.CorrectPath(string.Format("{0}\\tracing\\{1}", DatabaseFolder, PWFormat.CompactDateTimeString(DateTime.Now).Substring(0, 12)));
                    PWFile.CreatePath(_tracepath);
                }
                return _tracepath;
            }
        }
        
        // read only
        public static string DatabaseFolder
        {
            get
            {
                // DatabasePath already has any "mssql:" or "sqlite:" prefix stripped by its
                // setter, so this is the folder part of the bare path.
                return Path.GetDirectoryName(DatabasePath);
            }
        }

        public static string DataSubfolder
        {
            get
            {
                return Constants.DATASUBFOLDER;
            }
        }

        public static string DatabaseSubpath
        {
            get
            {
                // Depends on UseSqLite, which the DatabasePath setter changes, so the answer can
                // differ before and after DatabasePath is set.
                return UseSqLite ? Constants.SQLITEDATABASESUBPATH : Constants.DATABASESUBPATH;
            }
        }

        public static string EmptyDatabaseSubpath
        {
            get
            {
                return UseSqLite ? Constants.EMPTYSQLITEDATABASESUBPATH : Constants.EMPTYDATABASESUBPATH;
            }
        }

        public static DateTime DatabaseVersion
        {
            get
            {
                return _databaseVersion;
            }

            set
            {
                _databaseVersion = value;
            }
        }

        public static string RegistrySubPath
        {
            get
            {
                return Constants.REGSUBPATH;
            }
        }

        public static string MachineRegistryPath
        {
            get
            {
                // Both registry paths are used by Language: the machine path for the first value,
                // the user path for the last override.
                return "HKEY_LOCAL_MACHINE\\SOFTWARE\\" + Constants.REGSUBPATH;
            }
        }

        public static string UserRegistryPath
        {
            get
            {
                return "HKEY_CURRENT_USER\\SOFTWARE\\" + Constants.REGSUBPATH;
            }
        }

        /// <summary>
        /// Resolved once and cached. Order of precedence, lowest first: "en", the machine registry
        /// value, the Get handler's "Language", then the user registry value; each step keeps the
        /// current value as its default when it has none.
        /// </summary>
        public static string Language
        {
            get
            {
                if (_language != null) return _language;
                string language = "en";
                try
                {
                    // Registry.GetValue returns the supplied default when the value is missing and
                    // null when the key is missing; the null check keeps "en" in that case.
                    Object o = Microsoft.Win32.Registry.GetValue(MachineRegistryPath, "Language", language);
                    if (o != null) language = o.ToString();
                    // The value found so far is passed as the default, so a handler returning null
                    // leaves the registry result in place.
                    language = _checkGet("Language", language).ToString();
                    // An exception anywhere in these steps is swallowed and the language reached
                    // so far is cached and returned.
                    o = Microsoft.Win32.Registry.GetValue(UserRegistryPath, "Language", language);
                    if (o != null) language = o.ToString();
                }
                catch { }
                return _language = language;
            }
            set
            {
                try
                {
                    // The user registry is written first; if it throws, the Set handler is not
                    // called and the cached value stays unchanged.
                    Microsoft.Win32.Registry.SetValue(UserRegistryPath, "Language", value);
                    _checkSet("Language", value);
                    _language = value;
                }
                catch { }
            }
        }

        public static string CurrencySymbol
        {
            get
            {
                if (_currency != null) return _currency;
                // Without a Get handler the culture's symbol is returned each time and not cached,
                // so a handler attached later is still consulted.
                if (Get == null) return CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
                return _currency = _checkGet("Currency", CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol).ToString();
            }
            set
            {
                // The assignment inside the argument updates the cache before the handler is
                // called, so the new symbol is used even if the Set handler returns false.
                _checkSet("Currency", _currency = value);
            }
        }

        public static string P1PatternsIni
        {
            get
            {
                // An empty field means "use the default file in the application folder"; setting
                // "" restores that default on the next read.
                if (_p1PatternsInifile.Length == 0) _p1PatternsInifile = ApplicationPath + "P1Patterns.ini";
                return _p1PatternsInifile;
            }
            set
            {
                _p1PatternsInifile = value;
            }
        }

        public static string P0PatternsIni
        {
            get
            {
                if (_p0PatternsInifile.Length == 0) _p0PatternsInifile = ApplicationPath + "P0Patterns.ini";
                return _p0PatternsInifile;
            }
            set
            {
                _p0PatternsInifile = value;
            }
        }



        public static string HttpdIni
        {
            get
            {
                return _httpdInifile;
            }
            set
            {
                _httpdInifile = value;
            }
        }

        static string _ModBusConfigFolder = null;
        public static string ModBusConfigFolder
        {
            get
            {
                // Defaults to the database folder by going through the setter, so the default also
                // gets the trailing backslash.
                if (_ModBusConfigFolder == null) ModBusConfigFolder = DatabaseFolder;
                return _ModBusConfigFolder;
            }
            set
            {
                _ModBusConfigFolder = value;
                // Ensures the folder ends in a backslash so callers can append a file name
                // directly.
                if (!_ModBusConfigFolder.EndsWith("\\")) _ModBusConfigFolder += "\\";
            }
        }

        public static bool NoDiscover { get; set; }
        public static int NodeTimeOut { get; set; }

        #region Application level
        public static string ApplicationVersion
        {
            get
            {
                // Gives "<product version> (<first 8 characters of the compact build date>.<build
                // number>)".
                return string.Format("{0} ({1}.{2})", 
                    ApplicationProductVersion, PWFormat.CompactDateTimeString(ApplicationBuildVersion).Substring(0, 8), ApplicationBuildNumber.ToString());
            }
        }

        public static string ApplicationProductName
        {
            get
            {
                return Constants.PRODUCTNAME;
            }
        }

        public static string ApplicationBrandName
        {
            get
            {
                return Constants.BRANDNAME;
            }
        }

        public static string ApplicationProductVersion
        {
            get
            {
                return Constants.PRODUCTVERSION;
            }
        }

        public static bool IsAlphaVersion
        {
            get
            {
                // Alpha is decided only by the end of the version string, case-insensitively.
                return Constants.PRODUCTVERSION.ToLower().EndsWith("alpha");
            }
        }

        public static bool IsBetaVersion
        {
            get
            {
                // Contains is case-insensitive here, so any "beta" or "rc" anywhere in the version
                // marks a beta; LIMITEDTRIAL marks one regardless of the version text.
                return Constants.PRODUCTVERSION.ToLower().Contains("beta") ||
                       Constants.PRODUCTVERSION.ToLower().Contains("rc") ||
                       Constants.LIMITEDTRIAL;
            }
        }


        public static DateTime ApplicationBuildVersion
        {
            get
            {
                return Constants.PRODUCTBUILDVERSION;
            }
        }

        public static string ApplicationBuildVersionString
        {
            get
            {
                return string.Format("{0}.{1}",
                    PWFormat.CompactDateString(ApplicationBuildVersion), ApplicationBuildNumber.ToString());
            }
        }

        public static int ApplicationBuildNumber
        {
            get
            {
                // Whole days from the product build date to the assembly's build date; the cast
                // truncates fractions, and a negative difference is clamped to 0. Example:
                // assembly build date 10.5 days after PRODUCTBUILDVERSION gives 10.
                int daysfrombase = (int)ApplicationBuildDateUTC.Subtract(ApplicationBuildVersion).TotalDays;
                if (daysfrombase < 0) return 0;
                return daysfrombase;
            }
        }

        public static DateTime ApplicationBuildDateUTC
        {
            get
            {
                // The base date is marked UTC, so the ToUniversalTime call below returns it
                // unchanged.
                DateTime buildDate = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // Falls back to this class's own assembly when there is no entry assembly.
                Version version = (System.Reflection.Assembly.GetEntryAssembly() ?? typeof(PWSettings).Assembly).GetName().Version;
                // The Build part of the assembly version is read as a count of days after the base
                // date; Build 100 gives the day 100 days later.
                buildDate = buildDate.AddDays(version.Build);
                return buildDate.ToUniversalTime();
            }
        }

        public static string ApplicationLicense
        {
            get
            {
                // Read through the Get handler each time; "" when no handler or value exists.
                return _checkGet("LicenseHash", "").ToString();
            }
        }
        public static string ApplicationLicenseUUid { get { return _checkGet("LicenseUUid", "").ToString(); } }

        static List<string> _portalActionQueue = new List<string>();

        public static bool PortalActionWaiting { get { return _portalActionQueue.Count > 0; } }
        public static string NextPortalAction
        {
            // Removes and returns the oldest queued action, or "" when the queue is empty; the
            // lock keeps the check and the removal together.
            get { lock(_portalActionQueue) { 
                if (_portalActionQueue.Count == 0) return "";
                string item = _portalActionQueue[0];
                _portalActionQueue.RemoveAt(0);
                return item;
            }}
        }
        /// <summary>
        /// Scans from newest to oldest and removes the first entry whose text before the first '|'
        /// equals action, ignoring case. Example: with ["Sync|a", "sync|b"] queued, "SYNC" returns
        /// and removes "sync|b". Returns "" when nothing matches.
        /// </summary>
        public static string MatchPortalAction(string action)
        {
            action = action.ToLower();
            lock (_portalActionQueue)
            {
                for (int i = _portalActionQueue.Count - 1; i >= 0; i--)
                {
                    string item = _portalActionQueue[i];
                    string[] items = item.Split('|');
                    if (items[0].ToLower() == action)
                    {
                        _portalActionQueue.RemoveAt(i);
                        return item;
                    }
                }
            }
            return "";
        }
        public static void EnqueuePortalAction(string actions)
        {
            // Splits the text on the "<========>" separator and on line breaks, dropping empty
            // pieces, so one call can queue several actions.
            foreach (string action in actions.Split(new string[] { "<========>", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string trimmed = action.Trim();
                // Each piece is trimmed and queued only if an identical entry is not already
                // waiting; a piece of only spaces passes the split and becomes "" after trimming.
                if (!_portalActionQueue.Contains(trimmed)) _portalActionQueue.Add(trimmed);
            }
        }

        /// <summary>
        /// The feature string lives in the host store under "Hash"; the getter reads it afresh each
        /// time through the Get handler.
        /// </summary>
        public static string ApplicationFeatures 
        {
            get
            {
                return _checkGet("Hash", "").ToString();
            }
            set
            {
                _checkSet("Hash", value);
                // Clears the cached feature letters so the next CheckFeature rebuilds them from
                // the new value.
                ClearFeatures();
            }
        }

        public static int BetaSoftwareLevel { get; set; }
        public static int BetaFirmwareLevel { get; set; }

        public static string ApplicationFeatureNames
        {
            get
            {
                return _checkGet("LicenseFeatureNames", "").ToString();
            }
            set
            {
                _checkSet("LicenseFeatureNames", value);
            }
        }

        /// <summary>
        /// Feature codes: the 26 capital letters and the 10 digits; each one is also the lookup key
        /// in fpos.
        /// </summary>
        static string FEATURES = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        static string FEATURESD = "0123456789";
        /// <summary>
        /// Maps an 8-character fragment to its feature letter or digit; filled from the license
        /// hash the first time ProcessFeatures runs with valid input.
        /// </summary>
        static Dictionary<string, string> _knownfeaturers = new Dictionary<string, string>(36);

        static string _allowedfeatures = "";

        public static void ClearFeatures()
        {
            _allowedfeatures = "";
        }

        /// <summary>
        /// Maps each 8-character block of features to a feature code through a table derived from
        /// the license hash, and stores the matched codes, in block order, as _allowedfeatures.
        /// </summary>
        private static void ProcessFeatures(string hash, string features)
        {
            // The hash must be exactly 64 characters and features non-empty; otherwise the method
            // returns early and _allowedfeatures keeps its previous value.
            if (hash.Length != 32 * 2) return;
            if (features.Length == 0) return;
           
            lock( _knownfeaturers)
            {
                string allowedfeatures = "";

                // The table is built only while it is empty and nothing here clears it, so it
                // reflects the hash seen on the first successful call.
                if (_knownfeaturers.Count == 0)
                {
                    Dictionary<char, int> fpos = new Dictionary<char, int>(FEATURES.Length);
                    for (int f = 0; f < FEATURES.Length; f++)
                    {
                        // Subtracting 65 ('A') gives 0 to 25; multiplying by 1.3 and rounding
                        // spreads the start positions, e.g. 'C' gives 2 × 1.3 = 2.6, so 3, and 'K'
                        // gives 13.
                        int p = FEATURES[f] - 65;
                        p = (int)Math.Round(p * 1.3);
                        fpos[FEATURES[f]] = p;
                    }
                    // These two lines replace the computed start positions for 'F' and 'Z' with
                    // fixed ones.
                    fpos['F'] = 7;
                    fpos['Z'] = 33;

                    for (int f = 0; f < FEATURESD.Length; f++)
                    {
                        int p = FEATURESD[f] - 48;
                        // Digits start after 35: '3' gives 35 + Round(3.9) = 39 and '9' gives 35 +
                        // Round(11.7) = 47, so the 8-character slices end at index 54 at most,
                        // within the 64-character hash.
                        p = 35 + (int)Math.Round(p * 1.3);
                        fpos[FEATURESD[f]] = p;
                    }
                                        

                    // For each code, the 8 hash characters at its position are passed to
                    // PWBin.MD5, and characters 1 to 8 of that result become the table key for the
                    // code.
                    string uphash = hash.ToUpper();
                    for (int f = 0; f < FEATURES.Length; f++)
                    {
                        int loc = fpos[FEATURES[f]];
                        string trimmed = uphash.Substring(loc, 8);
                        string feature = PWBin.MD5(trimmed).Substring(1, 8);
                        _knownfeaturers[feature] = FEATURES[f].ToString();
                    }
                    for (int f = 0; f < FEATURESD.Length; f++)
                    {
                        int loc = fpos[FEATURESD[f]];
                        string trimmed = uphash.Substring(loc, 8);
                        string feature = PWBin.MD5(trimmed).Substring(1, 8);
                        _knownfeaturers[feature] = FEATURESD[f].ToString();
                    }
                }
                // Features are read as consecutive 8-character blocks; a block that matches a
                // table key appends its code, and an unmatched block is skipped. Example: two
                // blocks, of which only the second maps to 'W', give "W".
                for (int l = 0; l < features.Length; l += 8)
                {
                    string part = features.Substring(l, 8);
                    string have;
                    if (_knownfeaturers.TryGetValue(part, out have))
                    {
                        allowedfeatures += have;
                    }
                }
                // Replaces the cached string in one assignment, so readers see either the old or
                // the new full set.
                _allowedfeatures = allowedfeatures;
            }                  
        }


        /// <summary>
        /// Returns whether feature code f is in the allowed set, building the set from
        /// ApplicationLicense and ApplicationFeatures when it is empty; any exception yields false.
        /// </summary>
        public static bool CheckFeature(string f)
        {
            try
            {
                lock (_allowedfeatures)
                {

                    // Rebuilds only when the cache is empty, so a license that yields no codes is
                    // re-examined on every call.
                    if (_allowedfeatures.Length == 0) ProcessFeatures(ApplicationLicense, ApplicationFeatures);
                    return _allowedfeatures.Contains(f);
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Unlike CheckFeature, this rebuilds the allowed set on every read before returning it.
        /// </summary>
        public static string AllowedFeatures { get { ProcessFeatures(ApplicationLicense, ApplicationFeatures); return _allowedfeatures.Clone().ToString(); } }


        public static bool F_Webserver { get { return CheckFeature("W"); } }
        public static bool F_Intervals { get { return CheckFeature("I"); } }
        public static bool F_Bidirectional { get { return CheckFeature("B"); } }
        public static bool F_MultipleNetworks { get { return CheckFeature("M"); } }
        public static bool F_Export { get { return CheckFeature("X"); } }
        public static bool F_Submetering { get { return CheckFeature("U"); } }
        /// <summary>
        /// Read-only mode grants extended scripting without any license code.
        /// </summary>
        public static bool F_ExtendedScripting { get { return ReadOnly || CheckFeature("E"); } }
        public static bool F_EventScripting { get { return CheckFeature("V"); } }
        public static bool F_CalberixModbus { get { return CheckFeature("L"); } }
        public static bool F_CalberixZedConfig { get; set; }
        public static bool F_CalberixZed { get { return CheckFeature("G"); } }
        /// <summary>
        /// F_AnyIntervalZigbee and F_AnyIntervalSubmeters both test code "9", so "9" alone enables
        /// all four 5- and 15-minute interval features.
        /// </summary>
        public static bool F_5IntervalZigbee { get { return F_AnyIntervalZigbee || CheckFeature("5"); } }
        public static bool F_5IntervalSubmeters { get { return F_AnyIntervalZigbee || CheckFeature("6"); } }
        public static bool F_15IntervalZigbee { get { return F_AnyIntervalSubmeters || CheckFeature("7"); } }
        public static bool F_15IntervalSubmeters { get { return F_AnyIntervalSubmeters || CheckFeature("8"); } }
        public static bool F_AnyIntervalZigbee { get { return CheckFeature("9"); } }
        public static bool F_AnyIntervalSubmeters { get { return CheckFeature("9"); } }
        public static bool F_MoreThan25Modules { get { return CheckFeature("2"); } }
        public static bool F_SourcePro { get { return CheckFeature("1"); } }

        /// <summary>
        /// The setter updates the local field before handing the value to the Set handler, so the
        /// new URL applies even if the handler is missing or fails.
        /// </summary>
        public static string ValidationUrl { get { return _validationUrl; } set { _checkSet("ValidationUrl", _validationUrl = value); } }
        public static string ActivationUrl { get { return ValidationUrl + "/activate"; } }
        /// <summary>
        /// An empty update or upload URL means "use the validation URL"; setting "" restores that
        /// fallback.
        /// </summary>
        public static string UpdateUrl { get { return (_updateUrl.Length > 0) ? _updateUrl : _validationUrl; } set { _updateUrl = value; } }
        public static string UploadUrl { get { return (_uploadUrl.Length > 0) ? _uploadUrl : _validationUrl; } set { _uploadUrl = value; } }

        public static bool PollingEnabled { get; set; }
        public static string PollingUrl { get; set; }



        public static FileInfo GetManualPath(String file, String alternative)
        {
            // Constants.MANUALPATH is formatted with the application folder and the trimmed file
            // name; the alternative is used only when that file is absent, and its path is
            // returned without checking that it exists.
            string path = string.Format(Constants.MANUALPATH, PWSettings.ApplicationPath, file.Trim());
            if (File.Exists(path)) return new FileInfo(path);
            path = string.Format(Constants.MANUALPATH, PWSettings.ApplicationPath, alternative.Trim());
            return new FileInfo(path);
        }




        public static FileInfo UpdateManualPath
        {
            get
            {
                // Tries the current language, then "en"; if neither file exists, the last
                // candidate tried (the "en" path) is returned, so the result is never null.
                List<string> langs = new List<string>(2);
                langs.Add(Language);
                langs.Add("en");
                string path = "";
                foreach (string lang in langs)
                {
                    path = string.Format(Constants.UPDATEMANUALPATH, PWSettings.ApplicationPath, lang);
                    if (File.Exists(path)) return new FileInfo(path);
                }
                return new FileInfo(path);
            }
        }

        public static FileInfo LicenseAgreementPath
        {
            get
            {
                List<string> langs = new List<string>(2);
                langs.Add(Language);
                langs.Add("en");
                string path = "";
                foreach (string lang in langs)
                {
                    // For each language the PDF is tried before the text file; when nothing is
                    // found, the "en" .txt path is returned.
                    path = string.Format(@"{0}Licenses\license_{1}.pdf", PWSettings.ApplicationPath, lang);
                    if (File.Exists(path)) return new FileInfo(path);
                    path = string.Format(@"{0}Licenses\license_{1}.txt", PWSettings.ApplicationPath, lang);
                    if (File.Exists(path)) return new FileInfo(path);
                }
                return new FileInfo(path);
            }
        }

        public static string ConfigExe { get { return Constants.CONFIGEXE; } }
        public static string UpdateExe { get { return Constants.UPDATEEXE; } }
        public static string BackupExe { get { return Constants.BACKUPEXE; } }
        public static string MeterWizardExe { get { return Constants.METERWIZARDEXE; } }
        public static string UtilExe { get { return Constants.UTILEXE; } }
        public static string MainExe { get { return Constants.MAINEXE; } }
        public static string ServerExe { get { return Constants.SERVEREXE; } }
        public static string WatchDogExe { get { return Constants.WATCHDOGEXE; } }
        
        public static DateTime FirstDataToSendDate { get; set; }
        public static bool DoNotSendData { get; set; }
        public static bool DoNotSendInfo { get; set; }
        public static int StartupDelay { get; set; }
        public static int WatchdogTimeout { get; set; }

        public static bool CrashQuietly { get; set; }
        public static bool Shrink { get; set; }

        public static bool NoMCUpdate { get; set; }
        public static bool NoNCUpdate { get; set; }

        public static string FullXmlDump { get; set; }
        public static bool FullXmlUpload { get; set; }
        public static DateTime LastXmlUpload { get; set; }
        #endregion

        #region web server
        static Hashtable _webserverSettings;
        public static void SetWebserverSettings(Hashtable settings)
        {
            _webserverSettings = settings;
        }
        public static Hashtable WebServerSettings
        {
            get
            {
                // Created lazily with only Status "{Stopped}", so the status is present before
                // SetWebserverSettings supplies the real table.
                if (_webserverSettings == null)
                {
                    _webserverSettings = new Hashtable();
                    _webserverSettings.Add("Status", "{Stopped}");
                }
                return _webserverSettings;
            }
        }
        public static Object WebServerSetting(string name, Object dflt)
        {
            if (_webserverSettings == null)
            {
                _webserverSettings = new Hashtable();
                _webserverSettings.Add("Status", "{Stopped}");
            }
            // A missing entry, or one whose type differs from the default's type, is overwritten
            // with the default and kept. Example: "server.port" stored as the string "8080" is
            // replaced by the int 8080 when read with default 8080.
            if (!_webserverSettings.ContainsKey(name) || _webserverSettings[name].GetType() != dflt.GetType()) _webserverSettings[name] = dflt;
            return _webserverSettings[name];
        }

        public static string WebServerUrl
        {
            get
            {
                return (((bool)PWSettings.WebServerSetting("server.usehttps", false)) ? "https" : "http") +
                        "://localhost" + (((int)PWSettings.WebServerSetting("server.port", 8080) == 80) ? "/" : ":" + PWSettings.WebServerSetting("server.port", 8080).ToString() + "/");
            }
        }
        #endregion

        #region common ini
        /// <summary>
        /// Returns a flat table keyed "section.key" in lower case; keys before any section header
        /// have no prefix. Values that parse as Int32 are stored as int, others as the trimmed
        /// string, and a later duplicate key replaces an earlier one.
        /// </summary>
        public static Hashtable ReadIni(string inifile)
        {
            Hashtable pars = new Hashtable();
            try
            {
                string[] ll = File.ReadAllLines(inifile);
                string category = "";
                foreach (string l in ll)
                {
                    string line = l.Trim();
                    if (line.Length == 0) continue;
                    if (line[0] == ';') continue;
                    // The section name is the text after '[' up to the first ']', lower-cased with
                    // a dot appended; "[Server]" gives the prefix "server.".
                    if (line[0] == '[') category = line.Substring(1).Split(']')[0].ToLower() + ".";
                    else
                    {
                        // Splitting with a limit of 2 keeps any further '=' inside the value; a
                        // line without '=' gets the value "".
                        string[] kv = line.Split(new char[] { '=' }, 2);
                        string key = category + kv[0].Trim().ToLower();
                        string value = (kv.Length > 1) ? kv[1].Trim() : "";
                        int v;
                        // Example: "Port = 8080" under [Server] stores int 8080 at "server.port",
                        // while "Name = a=b" stores the string "a=b".
                        if (Int32.TryParse(value, out v)) pars[key] = v;
                        else pars[key] = value;
                    }
                }
            }
            catch (Exception e)
            {
                // A read failure is reported through an "ERR" entry holding the exception message
                // instead of an exception.
                pars["ERR"] = e.Message;
            }
            return pars;
        }
        #endregion


        

        #region DZIWNY ini
        /// <summary>
        /// Returns section name → (key → value), all lower-cased except values, which stay trimmed
        /// strings; the input is text already in memory and blank lines are skipped.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> ProcessIniData(string data)
        {
            Dictionary<string, Dictionary<string, string>> rc = new Dictionary<string, Dictionary<string, string>>();
            string[] ll = data.Split(new char[] { '\r','\n'}, StringSplitOptions.RemoveEmptyEntries);
            string category = "";
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string l in ll)
            {
                string line = l.Trim();
                if (line.Length == 0) continue;
                if (line[0] == ';') continue;
                if (line[0] == '[')
                {
                    // The pairs gathered so far are stored only when a section is already open;
                    // pairs before the first header are not reset and end up in the first
                    // section's dictionary.
                    if (category != "")
                    {
                        rc[category] = values;
                        values = new Dictionary<string, string>();
                    }
                    // A section name seen twice is stored twice under the same key, so only its
                    // last block of pairs survives.
                    category = line.Substring(1).Split(']')[0].ToLower();
                }
                else
                {
                    string[] kv = line.Split(new char[] { '=' }, 2);
                    string key = kv[0].Trim().ToLower();
                    string value = (kv.Length > 1) ? kv[1].Trim() : "";
                    values[key] = value;
                }
            }
            // Stores the last open section; text with no header at all gives an empty result.
            if (category != "") rc[category] = values;
            return rc;
        }

        #endregion
    }
}
