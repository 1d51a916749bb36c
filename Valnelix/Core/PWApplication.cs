using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Valnelix.Core.Server;
using Valnelix.Settings;
using Valnelix.Util;

namespace Valnelix.Core
{
    /// <summary>
    /// What every program does around its work: start path and command line, its entry in the
    /// process register (PWProcess), stopping and starting the other programs, the licence
    /// features, the web server, and the paths of its files.
    /// </summary>
    public static class PWApplication
    {
        public delegate void StringMessageCallBack(string msg);

        #region program ids
        // The ids under which the programs register in PWProcess.
        public static string SourceId = "ValnelixSource";
        public static string WebserverId = "ValnelixServer";
        public static string ConfigWizId = "ValdeTorurationWizard";
        public static string UpdateWizId = "ObteRenWizard";
        public static string BackupId = "SyteRio";
        public static string MeterWizId = "LanmeNexWizard";
        public static string UtilId = "NorlaVan";

        private static string _applicationId;
        private static string _parentId;
        private static string _arguments = "";

        /// <summary>
        /// The id of the running program: given with /id=, else found from its exe name.
        /// </summary>
        public static string ApplicationId
        {
            get
            {
                if (_applicationId != null) return _applicationId;
                Assembly entry = Assembly.GetEntryAssembly();
                string exe = entry == null ? "" : Path.GetFileName(entry.Location);
                if (exe.Equals(PWSettings.MainExe, StringComparison.OrdinalIgnoreCase)) return _applicationId = SourceId;
                if (exe.Equals(PWSettings.ServerExe, StringComparison.OrdinalIgnoreCase)) return _applicationId = WebserverId;
                if (exe.Equals(PWSettings.ConfigExe, StringComparison.OrdinalIgnoreCase)) return _applicationId = ConfigWizId;
                if (exe.Equals(PWSettings.UpdateExe, StringComparison.OrdinalIgnoreCase)) return _applicationId = UpdateWizId;
                if (exe.Equals(PWSettings.BackupExe, StringComparison.OrdinalIgnoreCase)) return _applicationId = BackupId;
                if (exe.Equals(PWSettings.MeterWizardExe, StringComparison.OrdinalIgnoreCase)) return _applicationId = MeterWizId;
                if (exe.Equals(PWSettings.UtilExe, StringComparison.OrdinalIgnoreCase)) return _applicationId = UtilId;
                return _applicationId = Path.GetFileNameWithoutExtension(exe);
            }
        }
        #endregion

        #region start
        public static string StartupPath
        {
            get { return PWSettings.ApplicationPath; }
            set { PWSettings.ApplicationPath = value; }
        }

        /// <summary>
        /// Switches are "/name=value" or "-name=value" (or "/name" for a flag); names are
        /// case-insensitive and values are trimmed of quotes. A name of a settable PWSettings
        /// property sets it (a flag sets true; a list property takes a comma-separated list). Also:
        /// /db= (database), /id= (own id in the process register), /parent= (id of the program
        /// that started this one), /restart[=program], /compatibility=flag.
        /// </summary>
        public static void ParseCommandArguments(string[] args)
        {
            List<string> quoted = new List<string>();
            foreach (string arg in args)
            {
                quoted.Add(arg.Contains(" ") ? "\"" + arg + "\"" : arg);
                string s = arg.Trim();
                if (s.Length < 2 || (s[0] != '/' && s[0] != '-')) continue;
                string[] nvp = s.Substring(1).Split(new char[] { '=' }, 2);
                string name = nvp[0].Trim().ToLower();
                string value = (nvp.Length > 1) ? nvp[1].Trim('\'', '"', ' ') : null;
                switch (name)
                {
                    case "db":
                    case "database":
                        PWSettings.DatabasePath = value;
                        continue;
                    case "id":
                        _applicationId = value;
                        continue;
                    case "parent":
                        _parentId = value;
                        continue;
                    case "restart":
                        if (value != null && value.Length > 0) PWSettings.RestartProg = value;
                        continue;
                    case "compatibility":
                        if (value != null) PWSettings.SetCompatibilityFlag(value);
                        continue;
                }
                SetSetting(name, value);
            }
            _arguments = string.Join(" ", quoted.ToArray());
        }

        private static void SetSetting(string name, string value)
        {
            foreach (PropertyInfo pi in typeof(PWSettings).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                if (!pi.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) continue;
                if (pi.PropertyType == typeof(List<string>))
                {
                    if (value != null) ((List<string>)pi.GetValue(null, null)).AddRange(value.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries));
                    return;
                }
                // DoNotSendInfo and DoNotSendData are the user's choice on the personal info pages, not switches;
                // ReadOnly (also set by TempDatabase) lets PWPortal.CheckLicense pass, so neither is a switch either.
                if (!pi.CanWrite || pi.Name == "DoNotSendInfo" || pi.Name == "DoNotSendData" || pi.Name == "ReadOnly" || pi.Name == "TempDatabase") return;
                if (pi.PropertyType == typeof(bool))
                    pi.SetValue(null, value == null || value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase), null);
                else if (pi.PropertyType == typeof(int))
                    pi.SetValue(null, int.Parse(value), null);
                else if (pi.PropertyType == typeof(DateTime))
                    pi.SetValue(null, DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture), null);
                else if (pi.PropertyType == typeof(string))
                    pi.SetValue(null, value, null);
                return;
            }
        }
        #endregion

        #region process register
        public static ProcessStartInfo StarterInfo { get; set; }
        public static Exception LastProcessError { get; private set; }

        /// <summary>
        /// Registers the program; false when another instance of it is running already.
        /// </summary>
        public static bool RegisterOrShow()
        {
            object pid = PWProcess.GetRegisterValue(ApplicationId, "Pid");
            int p;
            if (pid != null && int.TryParse(pid.ToString(), out p) && p != Process.GetCurrentProcess().Id && IsRunning(p))
            {
                return false;
            }
            PWProcess.Register(ApplicationId, _arguments, StartupPath.TrimEnd('\\'), PWSettings.DatabasePath);
            return true;
        }

        private static bool IsRunning(int pid)
        {
            try
            {
                return !Process.GetProcessById(pid).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        public static void Unregister()
        {
            PWProcess.Unregister(ApplicationId);
        }

        /// <summary>The start info of a registered program; null when it is not registered.</summary>
        public static object GetRegistration(string id)
        {
            return PWProcess.IsRegistered(id) ? PWProcess.GetStartInfo(id) : null;
        }

        /// <summary>
        /// Polled by the programs' heartbeat timers: gives the heartbeat and tells whether another
        /// program asked this one to stop.
        /// </summary>
        public static bool StopRequested
        {
            get
            {
                PWProcess.HeartBeat(ApplicationId);
                return PWProcess.StopRequested(ApplicationId);
            }
        }

        public static void StopApplication(string id, string processName, StringMessageCallBack cb)
        {
            if (!PWProcess.IsRegistered(id)) return;
            if (cb != null) cb(PWTranslate.F("{Stopping {0}...}", processName));
            PWProcess.StopApplication(id);
        }

        /// <summary>Stops every other registered program that has this database open.</summary>
        public static void StopApplicationsWithDatabase(string dbPath)
        {
            if (dbPath == null) return;
            string db = Path.GetFullPath(dbPath);
            foreach (string id in PWProcess.GetRegisteredIds())
            {
                if (id == ApplicationId) continue;
                object other = PWProcess.GetRegisterValue(id, "Database");
                if (other == null || other.ToString().Length == 0) continue;
                if (string.Compare(Path.GetFullPath(other.ToString()), db, StringComparison.OrdinalIgnoreCase) == 0)
                    PWProcess.StopApplication(id);
            }
        }

        /// <summary>Starts a program of the suite on the given database.</summary>
        public static Process StartProgram(FileInfo exe, string dbPath, string appPath)
        {
            LastProcessError = null;
            try
            {
                string file = exe.FullName;
                if (Path.DirectorySeparatorChar == '/') file = file.Replace('\\', '/');
                if (Path.DirectorySeparatorChar == '/' && appPath != null) appPath = appPath.Replace('\\', '/');
                ProcessStartInfo si = new ProcessStartInfo(file, dbPath == null ? "" : "/db=\"" + dbPath + "\"");
                si.WorkingDirectory = appPath;
                si.UseShellExecute = false;
                return PWProcess.StartProgram(si);
            }
            catch (Exception ex)
            {
                LastProcessError = ex;
                return null;
            }
        }

        /// <summary>True when this program was started by another one (/parent=) that still runs.</summary>
        public static bool HasParentApp
        {
            get { return _parentId != null && PWProcess.IsRegistered(_parentId); }
        }

        public static void CancelParentApp()
        {
            if (HasParentApp) PWProcess.StopApplication(_parentId);
            _parentId = null;
        }
        #endregion

        #region licence features
        public static bool F_MultipleNetworks { get { return PWSettings.F_MultipleNetworks; } }
        public static bool F_Export { get { return PWSettings.F_Export; } }
        public static bool F_EventScripting { get { return PWSettings.F_EventScripting; } }
        public static bool F_ExtendedScripting { get { return PWSettings.F_ExtendedScripting; } }
        public static bool F_Bidirectional { get { return PWSettings.F_Bidirectional; } }
        public static bool F_5IntervalSubmeters { get { return PWSettings.F_5IntervalSubmeters; } }
        public static bool F_15IntervalSubmeters { get { return PWSettings.F_15IntervalSubmeters; } }
        public static bool F_Webserver { get { return PWSettings.F_Webserver; } }
        #endregion

        #region web server
        private static PWWebServer _webServer;

        public static bool WebServerIsRunning
        {
            get { return _webServer != null && _webServer.IsRunning; }
        }

        public static string WebServerStatus
        {
            get { return PWSettings.WebServerSettings["Status"] as string; }
            set { PWSettings.WebServerSettings["Status"] = value; }
        }

        public static string WebServerAutoScriptResult { get; set; }

        /// <summary>
        /// Starts the web server with the settings of PWSettings.HttpdIni (default "httpd.ini" in
        /// the program folder), when the licence has the web server feature.
        /// </summary>
        public static bool StartWebServer()
        {
            if (!F_Webserver)
            {
                WebServerStatus = "{No license}";
                return false;
            }
            if (WebServerIsRunning) return true;
            string ini = PWSettings.HttpdIni.Length > 0 ? PWSettings.HttpdIni : PWSettings.ApplicationPath + "httpd.ini";
            Hashtable settings = PWSettings.ReadIni(ini);
            if (!settings.ContainsKey("server.root")) settings["server.root"] = PWSettings.ApplicationPath + "www";
            if (!(settings["server.port"] is int)) settings["server.port"] = 8080;
            PWSettings.SetWebserverSettings(settings);
            try
            {
                _webServer = new PWWebServer(settings);
                WebServerStatus = _webServer.LastStatus;
            }
            catch (Exception ex)
            {
                _webServer = null;
                WebServerStatus = ex.Message;
            }
            return WebServerIsRunning;
        }

        public static void StopWebServer()
        {
            if (_webServer == null) return;
            _webServer.Quit();
            _webServer = null;
            WebServerStatus = "{Stopped}";
        }
        #endregion

        #region documents
        public static string EventScriptsRootFolder
        {
            get { return Path.Combine(Paths.ApplicationDocumentPath.FullName, "Scripts") + Path.DirectorySeparatorChar; }
        }

        public static void ShowManual()
        {
            ShowFile(PWSettings.GetManualPath("Manual_" + PWSettings.Language + ".pdf", "Manual_en.pdf"));
        }

        public static void ShowUpdateManual()
        {
            ShowFile(PWSettings.UpdateManualPath);
        }

        public static void ShowLicenseAgreement()
        {
            ShowFile(PWSettings.LicenseAgreementPath);
        }

        private static void ShowFile(FileInfo file)
        {
            try
            {
                // Mono runs a document as a program: on Linux it goes to the desktop's opener.
                if (Path.DirectorySeparatorChar == '/') Process.Start("xdg-open", "\"" + file.FullName + "\"");
                else Process.Start(file.FullName);
            }
            catch (Exception ex)
            {
                LastProcessError = ex;
            }
        }
        #endregion

        /// <summary>Where the programs and their files are.</summary>
        public static class Paths
        {
            /// <summary>The program folder, without a trailing separator.</summary>
            public static string Root
            {
                get { return PWSettings.ApplicationPath.TrimEnd('\\'); }
            }

            /// <summary>The temp folder, with a trailing separator.</summary>
            public static DirectoryInfo TempPath
            {
                get { return new DirectoryInfo(PWSettings.ApplicationTempPath); }
            }

            /// <summary>A new file name in the temp folder.</summary>
            public static string TempPathName
            {
                get { return PWSettings.GetTempFileName(Guid.NewGuid().ToString("N") + ".tmp"); }
            }

            /// <summary>The user's data folder of the product.</summary>
            public static DirectoryInfo ApplicationDocumentPath
            {
                get
                {
                    string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + PWSettings.DataSubfolder;
                    return new DirectoryInfo(PWFile.CreatePath(path.Replace('\\', Path.DirectorySeparatorChar)));
                }
            }

            /// <summary>The default database, in the data folder.</summary>
            public static FileInfo ApplicationDBFile
            {
                get { return new FileInfo(ApplicationDocumentPath.FullName + PWSettings.DatabaseSubpath.Replace('\\', Path.DirectorySeparatorChar)); }
            }

            public static FileInfo MainApplicationExe(string appPath)
            {
                return new FileInfo(appPath + PWSettings.MainExe);
            }

            public static FileInfo MeterWizardExe()
            {
                return new FileInfo(PWSettings.ApplicationPath + PWSettings.MeterWizardExe);
            }

            /// <summary>
            /// Makes a new empty database at path from the template in the program's DB folder
            /// (empty.db3, or empty.mdb for an .mdb path) and returns the path.
            /// </summary>
            public static string CreateNewDb(string path)
            {
                string template = Root + (path.EndsWith(".db3", StringComparison.OrdinalIgnoreCase) ? Constants.EMPTYSQLITEDATABASESUBPATH : Constants.EMPTYDATABASESUBPATH);
                PWFile.CreatePath(Path.GetDirectoryName(Path.GetFullPath(path)));
                if (!PWFile.Copy(template, path)) throw new PWException("{Could not copy databse template}");
                return path;
            }
        }
    }
}
