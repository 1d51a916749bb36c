using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using Valnelix.Net;
using Valnelix.Settings;
using Valnelix.Util;
using System.IO;
using Valnelix.Images;
using Valnelix.Dal;
using Valnelix.Net.PTE.Objects;
using Valnelix.Debug;
using System.Text;
using Valnelix.PWChart;
using System.Timers;

namespace Valnelix.Core.Server
{
    public class PWWebServer
    {
        private static PWWebServer _instance;
        internal Hashtable _settings;
        internal int _port;
        internal HttpServer _server;
        internal string _rootpath;
        internal int _logcount;
        private System.Timers.Timer _autoPageTimer;
        private string _autoPageUrl;
        internal string _imgpath = "/pwimg/";
        internal string _graphpath = "/pwgraph/";
        private Dictionary<string, string> _mimeTypes = new Dictionary<string, string>();
        private string _username = "", _password="";
        private string _lastpassword = "";
        private bool _inError=false;

        #region Construction
        public PWWebServer()
        {
            _Init(8080, PWSettings.ApplicationPath + "www");
        }

        public PWWebServer(Hashtable settings)
        {
            _settings = settings;
            _Init((int)_settings["server.port"], _settings["server.root"].ToString());
        }

        private void _autoPageTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is stopped while the request runs so slow calls cannot overlap, then
            // restarted. While the server or core is down, it keeps the old interval and tries
            // again later.
            _autoPageTimer.Stop();

            if (PWApplication.WebServerIsRunning && PWCore.IsOpen)
            {
                PWApplication.WebServerAutoScriptResult = Http.GetRequest(_autoPageUrl);
                if (PWApplication.WebServerAutoScriptResult == null)
                {
                    PWApplication.WebServerAutoScriptResult = Http.lastException.Message;
                }

                // The setting is in seconds: 60 becomes 60000 ms.
                _autoPageTimer.Interval = ((int)_settings["server.autoscriptinterval"]) * 1000;
            }
            _autoPageTimer.Start();
        }

        public PWWebServer(int port, string root)
        {
            _Init(port, root);
        }

        /// <summary>
        /// Stops the listener if the object is collected without Quit.
        /// </summary>
        ~PWWebServer()
        {
            if (_server != null)
                _server.Quit();
        }

        private void _Init(int port, string root)
        {
            if (_settings == null)
                _settings = new Hashtable();
            // Only a running server keeps the shared instance; a stopped one is replaced by the
            // newest server.
            if (_instance == null || !_instance.IsRunning)
                _instance = this;
            _port = port;
            // The root is stored as a full path because IsUnderRoot compares full paths against
            // it.
            _rootpath = new DirectoryInfo(root).FullName;

            DateTime creationTime = Directory.GetCreationTime(root);
            // File.GetAttributes throws if root\sys\mimetypes.txt is missing, so construction
            // requires that file.
            FileAttributes attr = File.GetAttributes(root + "\\sys\\mimetypes.txt");
            string mimetypesfile = FindPage("/sys/mimetypes.txt");
            string[] mimetypes = mimetypesfile.Length > 0 ? File.ReadAllLines(mimetypesfile) : new string[0];
            string[] parts;

            foreach (string line in mimetypes)
            {
                // Splits on the first "=" only, so values may contain "=". A line like ".png =
                // image/png" maps ".png" to "image/png". Keys need the leading dot because lookups
                // use Path.GetExtension. A repeated key makes Dictionary.Add throw and aborts
                // construction.
                parts = line.Split(new char[] { '=' }, 2);
                if (parts.Length == 2)
                    _mimeTypes.Add(parts[0].Trim().ToLower(), parts[1].Trim());
            }

            _username = _settings.ContainsKey("server.user") ? _settings["server.user"].ToString() : "";
            // The setting holds a digest, not the plain password, and is uppercased because the
            // comparison with PWBin.MD5 is case-sensitive.
            _password = _settings.ContainsKey("server.password") ? _settings["server.password"].ToString().ToUpper() : "";
            int threads = 1;

            if (PWApplication.F_ExtendedScripting)
            {
                // A failed TryParse leaves threads at 0, hence the explicit fallback to 20. A
                // parsed value is kept as it is. Without extended scripting the server always gets
                // one thread.
                if (!_settings.ContainsKey("server.threads") || !int.TryParse(_settings["server.threads"].ToString(), out threads))
                {
                    threads = 20;
                }
            }

            // The authentication handler is installed only when a user is configured; otherwise
            // every request is served without credentials.
            if (_username.Length > 0)
                _server = new HttpServer(port, new HttpServer.AuthenticationHandler(AuthenticationHandler), new HttpServer.RequestHandler(RequestHandler), new HttpServer.ErrorHandler(ErrorHandler), threads);
            else
                _server = new HttpServer(port, null, new HttpServer.RequestHandler(RequestHandler), new HttpServer.ErrorHandler(ErrorHandler), threads);
            _server.Realm = PWTranslate.T("{Valnelix Source}");

            PWSystem.InitOnce(_settings);
            // The interval cast runs only when a script is set, so then server.autoscriptinterval
            // must hold an int.
            if (_settings["server.autoscript"] != null && _settings["server.autoscript"].ToString().Length > 0 && ((int)_settings["server.autoscriptinterval"]) > 0)
            {
                PWApplication.WebServerAutoScriptResult = "";
                _autoPageUrl = PWSettings.WebServerUrl + _settings["server.autoscript"].ToString();
                // Marks the request as automatic, using "&" when the script URL already has a
                // query: "/a.pte?x=1" becomes "/a.pte?x=1&__PLUSID_=AUTOREQUEST". The access log
                // compares against this exact URL to skip these calls.
                if (_autoPageUrl.Contains("?"))
                {
                    _autoPageUrl += "&__PLUSID_=AUTOREQUEST";
                }
                else
                {
                    _autoPageUrl += "?__PLUSID_=AUTOREQUEST";
                }

                // The first call comes 5 seconds after start; the Elapsed handler then switches to
                // the configured interval.
                _autoPageTimer = new System.Timers.Timer(5000); // First time 5 seconds later
                _autoPageTimer.Elapsed += new ElapsedEventHandler(_autoPageTimer_Elapsed);
                _autoPageTimer.Start();
            }
            else
            {
                if (_autoPageTimer != null)
                {
                    _autoPageTimer.Stop();
                }
            }
        }
        #endregion

        public bool IsRunning
        {
            get { return _server != null ? _server.IsRunning : false; }
        }

        public string LastStatus
        {
            get { return PWTranslate.T(_server != null ? "{" + _server.LastStatus + "}" : "{Stopped}"); }
        }

        public Exception LastException
        {
            get { return _server == null ? null : _server.LastException; }
        }

        /// <summary>
        /// Unhooks the timer before stopping the listener so no automatic request starts
        /// afterwards.
        /// </summary>
        public void Quit()
        {
            if (_autoPageTimer != null)
            {
                _autoPageTimer.Stop();
                _autoPageTimer.Elapsed -= new ElapsedEventHandler(_autoPageTimer_Elapsed);
            }
            _server.Quit();
        }


        public string Parse(HttpListenerContext ctx, string scriptpath, string sessionid)
        {
            PWPteParser writer = null;
            try
            {
                PteValnelix.Init(this);
                writer = new PWPteParser(ctx, _rootpath, scriptpath, sessionid);
                foreach (string flag in PWSettings.CompatibilityFlags)
                    writer.SetCompatibilityFlag(flag, true);

                string cache = writer.getCachedPath(scriptpath);
                writer.PushTrace("Script: {0}", scriptpath);
                if (cache == null)
                {
                    string source = File.ReadAllText(scriptpath);
                    source = writer.Preprocess(source);
                    cache = writer.SetCache(scriptpath, sessionid, source);
                }
                writer.Run(cache);

            }
            catch (Exception ex)
            {
                // The cached script is dropped so the next request preprocesses the source again.
                // When the parser itself could not be built, the error is rethrown; otherwise the
                // message and trace become part of the page output.
                Parser.ClearCache(scriptpath);
                if (writer == null)
                    throw ex;
                if (PWSettings.TraceHttpServer)
                {
                    Tracing.Trace("Httpd", ctx.Request.HttpMethod, "{0}, {1}: Error in '{2}': {3}", ctx.Response.StatusCode, ctx.Request.Url.PathAndQuery, scriptpath, ex.Message);
                    Tracing.Trace("Httpd", "TRACE", writer.GetTrace());
                }
                writer.Write(scriptpath, ex);
                writer.Write("\r\n", writer.GetTrace());
            }

            return writer.Flush();
        }


        public bool AuthenticationHandler(HttpListenerContext ctx)
        {
            if (ctx.Request.RemoteEndPoint != null && IPAddress.IsLoopback(ctx.Request.RemoteEndPoint.Address))
            {
                // Loopback requests for the favicon and anything under /sys/ skip authentication,
                // which keeps the error pages and system files reachable locally.
                if (ctx.Request.Url.PathAndQuery == "/favicon.ico" || ctx.Request.Url.PathAndQuery.StartsWith("/sys/"))
                {
                    return true;
                }
            }
            string username = ctx.User.Identity.Name;
            string password = "";
            // Only Basic credentials are accepted. The user name must match exactly, and the MD5
            // of the password must equal the stored value.
            if (ctx.User.Identity is HttpListenerBasicIdentity)
            {
                password = ((HttpListenerBasicIdentity)ctx.User.Identity).Password;
                if (username != _username || PWBin.MD5(password) != _password)
                    return false;
                // Keeps the plain password of the last successful login.
                _lastpassword = password;
            }
            else
                return false;

            // Default: allow
            return true;
        }

        public string FindPage(string path)
        {
            // Strips "../", turns slashes into backslashes, removes doubled backslashes and
            // trailing ones, so "/docs/" becomes "\docs" and "/a/../b" becomes "\a\b".
            path = path.Replace("../", "").Replace("/", "\\").Replace("\\\\", "").TrimEnd(new char[] { '\\' });

            if (!IsUnderRoot(_rootpath + path))
                return "";

            string filename;
            // A folder resolves to index.pte, then index.html, then index.xml. A file resolves to
            // the exact name, then the name plus ".html". If nothing matches, the non-existent
            // path is still returned so PageHandler can try a _catch404.pte.
            if (Directory.Exists(filename = _rootpath + path))
            {
                // Directory access ==> try to find default pages

                if (!File.Exists(filename = _rootpath + path + "\\index.pte"))
                {
                    if (!File.Exists(filename = _rootpath + path + "\\index.html"))
                    {
                        if (!File.Exists(filename = _rootpath + path + "\\index.xml"))
                        {
                            return _rootpath + path;
                        }
                    }
                }
            }
            else
            {
                if (!File.Exists(filename = _rootpath + path))
                {
                    if (!File.Exists(filename = _rootpath + path + ".html"))
                        return _rootpath + path;
                }
            }

            return filename;
        }


        private bool IsUnderRoot(string filename)
        {
            try
            {
                string full = Path.GetFullPath(filename);
                string root = _rootpath.TrimEnd(new char[] { '\\' });
                return full.Equals(root, StringComparison.OrdinalIgnoreCase)
                    || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Any error text becomes the page body instead of propagating.
        /// </summary>
        public string ServeTemplate(HttpListenerContext ctx, string path, string sessionid)
        {
            try
            {
                return Parse(ctx, path, sessionid);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Looks for a page named after the status, for example /sys/err_404.html. Returns false
        /// when there is none.
        /// </summary>
        public bool ErrorHandler(HttpListenerContext ctx, string sessionid)
        {
            if(_inError)
                return false;
            string path = FindPage("/sys/err_"+ctx.Response.StatusCode.ToString()+".html");
            if (File.Exists(path))
                return PageHandler(ctx, path, sessionid);
            return false;
        }

        private static bool _cleaningup = false;
        private static DateTime _nextcleaningup=DateTime.Now.AddHours(-1);

        public static void CleanupCache()
        {
            // The static flag keeps a call that arrives during a cleanup from starting a second
            // pass.
            if (!_cleaningup && (_nextcleaningup < DateTime.Now))
            {
                _cleaningup = true;
                try
                {
                    DateTime now;
                    int cnt = 0;
                    // Only PNGs matching the 32-position wildcard pattern are examined. Those
                    // older than one minute are deleted, and at most about 300 files are looked at
                    // per call. Errors are swallowed and the flag is reset so later calls can run.
                    foreach (FileInfo f in PWApplication.Paths.TempPath.GetFiles("????????????????????????????????.png"))
                    {
                        now = DateTime.Now;
                        if ((now.Subtract(f.LastWriteTime).TotalMinutes > 1))
                            f.Delete();
                        cnt++;
                        if (cnt > 300)
                            break;
                    }
                    if (cnt<300)
                        _nextcleaningup = DateTime.Now;
                }
                catch { }
                _cleaningup = false;
            }
        }

        public bool RequestHandler(HttpListenerContext ctx, string sessionid)
        {
            // Fix up path
            string path = ctx.Request.Url.AbsolutePath;
            if (path.StartsWith(_imgpath))
            {
                // Rewritten url to system image by plusid
                path = Valnelix.Images.Util.GetSystemImage(path.Substring(_imgpath.Length));
            }
            else if (path.StartsWith(_graphpath))
            {
                // Rewritten url to integrated graphs
                path = CreateGraph(ctx.Request.Url.Query, sessionid);
            }
            else
            {
                path = FindPage(ctx.Request.Url.AbsolutePath);
            }

            // Null means no system image or graph could be produced. An empty path from FindPage
            // still goes to PageHandler, which answers 404.
            if (path == null)
                return false; 

            return PageHandler(ctx, path, sessionid);
        }

        /// <summary>
        /// Script call: Showgraph(&lt;url to graph script&gt;), or &lt;plusid src="/pwgraph/?&lt;parameters&gt;"&gt; with parameters:
        /// from=&lt;from date&gt;, to=&lt;to date&gt;, days=&lt;number of days, negative counts back from the to date&gt;,
        /// appids, grpids, rmids=&lt;ids or uuids seperated by ,&gt;, cmp=&lt;uuid of an appliance to compare with&gt;,
        /// view=&lt;u(se), c(ost), e (metering), t (climate), m (on/off), o (cumulative)&gt;,
        /// interval=&lt;h(our), d(ay), w(eek), m(onth), y(ear)&gt;, legend=&lt;on|1&gt;, title, zoom, col.&lt;name&gt;=&lt;color&gt;,
        /// width=600, height=400
        /// </summary>
        /// <param name="query"></param>
        /// <param name="sessionid"></param>
        public string CreateGraph(string query, string sessionid)
        {
            // Builds a PNG chart from the query and returns its file path, or null when drawing
            // fails.
            CleanupCache();
            if (query.StartsWith("?"))
            {
                query = query.Substring(1);
            }
            string[] nvp = query.Split(new char[] { '&' });

            //start with totay
            DateTime from = DateTime.Now.Date, to = DateTime.Now.Date;
            PWEnum.LogPeriodType interval = PWEnum.LogPeriodType.Hour;
            PWEnum.LogViewType viewtype = PWEnum.LogViewType.Use;

            IList<PWAppliance> apps = new List<PWAppliance>();
            IList<PWRoom> rooms = new List<PWRoom>();
            //defaults
            int width = 600, height = 400;
            bool legend = false;
            string title = "";

            double zoom = 1;
            List<PWAppliance> compareapps = new List<PWAppliance>();

            //by default all appliances of the logbook interval
            bool all = true;
            string cachekey = "";
            int days = 1;

            int c;
            string[] n;
            string name, val;
            Dictionary<string, int> colors = null;
            colors = GetColorScheme(sessionid);

            compareapps = new List<PWAppliance>();
            foreach (string item in nvp)
            {
                n = item.Split('=');
                // Items without exactly one "=" or with an empty value are ignored, so "a=b=c" is
                // dropped.
                if (n.Length != 2 || n[1].Length == 0) continue;
                n[1] = Http.UrlDecode(n[1]);
                val = n[1];
                name = n[0].ToLower();
                switch (name)
                {
                    case "from":
                        // A failed DateTime.TryParse sets the date to DateTime.MinValue instead of
                        // keeping today. A bad width or height likewise becomes 0.
                        DateTime.TryParse(val, out from);
                        break;
                    case "to":
                        DateTime.TryParse(val, out to);
                        break;
                    case "cmp":
                        PWAppliance cmpapp = PWAppliance.GetByUuid(typeof(PWAppliance), val) as PWAppliance;
                        if (cmpapp.Id > 0 && !compareapps.Contains(cmpapp))
                        {
                            compareapps.Add(cmpapp);
                        }
                        break;
                    // days is applied against whatever from/to hold when it is read, so parameter
                    // order matters. days=-7 sets from to 7 days before to. days=3 sets to to two
                    // days after from, which gives three days inclusive. A later from or to
                    // overrides it.
                    case "days":
                        if (int.TryParse(val, out days))
                        {
                            if (days < 0)
                            {
                                from = to.AddDays(days);
                            }
                            else
                            {
                                to = from.AddDays(days-1);
                            }
                        }
                        break;
                    case "interval":
                        // Only the first letter counts, and unknown letters keep the previous
                        // choice. Here "m" means month, while for view it means the on/off Gantt
                        // chart.
                        switch (val.ToLower()[0])
                        {
                            case 'd':
                                interval = PWEnum.LogPeriodType.Day;
                                break;
                            case 'h':
                                interval = PWEnum.LogPeriodType.Hour;
                                break;
                            case 'y':
                                interval = PWEnum.LogPeriodType.Year;
                                break;
                            case 'm':
                                interval = PWEnum.LogPeriodType.Month;
                                break;
                            case 'w':
                                interval = PWEnum.LogPeriodType.Week;
                                break;
                        }
                        break;
                    case "view":
                        switch (val.ToLower()[0])
                        {
                            case 'u':
                                viewtype = PWEnum.LogViewType.Use;
                                break;
                            case 'e':
                                viewtype = PWEnum.LogViewType.Metering;
                                break;
                            case 'c':
                                viewtype = PWEnum.LogViewType.Cost;
                                break;
                            case 't':
                                viewtype = PWEnum.LogViewType.Climate1;
                                break;
                            case 'o':
                                viewtype = PWEnum.LogViewType.Cumulative;
                                break;
                            case 'm':
                                viewtype = PWEnum.LogViewType.Gantt;
                                break;
                        }
                        break;
                    case "legend":
                        if (val.ToLower() == "on" || val == "1")
                        {
                            legend = true;
                        }
                        break;
                    case "title":
                        title = val;
                        break;
                    case "zoom":
                        if (!double.TryParse(val, System.Globalization.NumberStyles.Float, PWDBObject.NFI, out zoom))
                        {
                            zoom = 0;
                        }
                        break;
                    case "appids":
                        all = false;
                        string[] ids = val.Split(new char[] { ',' });
                        foreach (string id in ids)
                        {
                            PWAppliance app = Int32.TryParse(id, out c)?PWAppliance.Get(c):PWAppliance.GetByUuid(id);
                            if (app.Id > 0 && !apps.Contains(app))
                                apps.Add(app);
                        }
                        break;
                    case "grpids":
                        all = false;
                        string[] grids = val.Split(new char[] { ',' });
                        foreach (string id in grids)
                        {
                            PWGroup group = Int32.TryParse(id, out c) ? PWGroup.Get(c) : PWGroup.GetByUuid(id);
                            if (group.Id > 0)
                            {
                                foreach (PWAppliance app in group.Appliances)
                                {
                                    if (app.Id > 0 && !apps.Contains(app))
                                        apps.Add(app);
                                }
                            }
                        }
                        break;
                    case "rmids":
                        all = false;
                        string[] rmids = val.Split(new char[] { ',' });
                        foreach (string id in rmids)
                        {
                            PWRoom room = Int32.TryParse(id, out c) ? PWRoom.Get(c) : PWRoom.GetByUuid(id);
                            if (room.Id > 0 && !rooms.Contains(room))
                            {
                                rooms.Add(room);
                                foreach (PWAppliance app in room.Appliances)
                                {
                                    if (app.Id > 0 && !apps.Contains(app))
                                        apps.Add(app);
                                }
                            }
                        }
                        break;
                    case "width":
                        int.TryParse(val, out width);
                        break;
                    case "height":
                        int.TryParse(val, out height);
                        break;
                    default:
                        if (name.StartsWith("col."))
                        {
                            // In chart colors
                            string colorName=name.Substring(4).ToLower();
                            val = val.ToLower();
                            int color;
                            // A value containing "x" is read as hex after all x's are removed:
                            // "0xff0000" becomes "0ff0000", which is 16711680. Any other value is
                            // read as decimal. The result overrides the session color scheme entry
                            // of the same name.
                            if((val.Contains("x") && int.TryParse(val.Replace("x", ""), System.Globalization.NumberStyles.HexNumber, PWDBObject.NFI, out color)) || int.TryParse(val, out color))
                            {
                                colors[colorName]=color;
                            }
                        }
                        else
                        {
                            // Unknown parameters skip the cache key, so they do not create
                            // separate cache files. Known ones are added even when their value
                            // fails to parse.
                            continue;
                        }
                        break;
                }
                cachekey += item;
            }

            // With no appids, grpids or rmids, every appliance and room is charted. Rooms are
            // collected only through rmids; groups add appliances only.
            if (all)
            {
                apps = PWAppliance.List;
                rooms = PWRoom.List;
            }

            StringBuilder sb = new StringBuilder(apps.Count);
            foreach (PWAppliance app in apps)
                sb.Append(app.Id);
            foreach (PWAppliance app in compareapps)
                sb.Append(app.Id);

            // The cache file name is the digest of the raw query items followed by the appliance
            // ids, with no separator. For "?days=7&view=c" over apps 3 and 12 the digest input is
            // "days=7view=c312".
            string cacheFilename = string.Format("{0}{1}.png", Path.GetTempPath(), PWBin.MD5(cachekey + sb.ToString()));
            if (File.Exists(cacheFilename))
            {
                // A cached graph is reused only while it is under one minute old; otherwise it is
                // drawn again over the same file.
                if (DateTime.Now.Subtract(File.GetLastWriteTime(cacheFilename)).TotalMinutes < 1)
                {
                    return cacheFilename;
                }
            }

            switch (viewtype)
            {
                case PWEnum.LogViewType.Climate1:
                    List<Hashtable> listE = PWSenseLog.GetData(rooms, from, to, (int)interval);
                    PWFormattedEnvironmentDataList envList = PWSenseLog.FormatData(listE, from, to, interval, PWEnum.LogViewType.Climate1, PWEnum.LogDataType.Climate1);
                    envList.title = title;
                    if (PWGraph.SaveClimateXYGraph(cacheFilename, envList, width, height, legend, zoom, colors))
                    {
                        return cacheFilename;
                    }
                    break;
                case PWEnum.LogViewType.Gantt:
                    List<Hashtable> scanTable = PWScanLog.GetOnOffData(rooms, from, to);
                    // The on/off data is always gathered per hour, whatever interval was asked
                    // for.
                    PWFormattedOnOffDataList ganttList = PWScanLog.FormatOnOffData(scanTable, from, to, PWEnum.LogPeriodType.Hour, PWEnum.LogViewType.Gantt, PWEnum.LogDataType.Gantt);
                    ganttList.firstdate = from;
                    ganttList.lastdate = to;
                    ganttList.legend.Add(PWTranslate.T("{On}"));
                    ganttList.legend.Add(PWTranslate.T("{Presumed on}"));
                    ganttList.legend.Add(PWTranslate.T("{No data yet}"));

                    if (PWGraph.SaveCreateGantt(cacheFilename, ganttList, width, height, legend, zoom, colors))
                    {
                        return cacheFilename;
                    }
                    break;
                default:
                    List<Hashtable> list;
                    PWEnum.LogDataType logType = PWEnum.LogDataType.Use;
                    if (apps.Count > 0)
                    {
                        // Logs are read with the appliances' common tariff type. One differing
                        // type, such as 2, 2, 3, falls back to Use (kWh).
                        logType = (PWEnum.LogDataType)apps[0].TariffType;
                        for (c = 1; c < apps.Count; c++)
                        {
                            if (apps[c].TariffType != (int)logType)
                            {
                                logType = PWEnum.LogDataType.Use; // Different tarifs ==> use kWh
                                break;
                            }
                        }
                    }
                    list = PWApplianceLog.GetData(apps, from, to, (int)logType);

                    PWFormattedLogDataList formattedata = PWApplianceLog.FormatData(list, interval, viewtype, logType);
                    formattedata.title = title;

                    if (compareapps.Count > 0)
                    {
                        list = PWApplianceLog.GetData(compareapps, from, to, (int)logType);
                        PWFormattedLogDataList compareddata = PWApplianceLog.FormatData(list, interval, viewtype, logType);
                        if (PWGraph.SaveComparativeXY(cacheFilename, formattedata, compareddata, width, height, legend, zoom, colors))
                        {
                            return cacheFilename;
                        }
                    }
                    else
                    {
                        if (PWGraph.SaveXYGraph(cacheFilename, formattedata, width, height, legend, zoom, colors))
                            return cacheFilename; // All OK ==> return filename
                    }
                    break;
            }
            return null;

        }

        private static Dictionary<string,int> GetColorScheme(string sessionid)
        {
            // Colors of bars in chart
            Dictionary<string, int> colors = new Dictionary<string, int>(10);


            // Session colors come from a PWArray or a dictionary, with keys lowercased. Any
            // failure, such as a repeated key in the PWArray branch, returns the colors read so
            // far.
            try
            {
                // Overwrite default color scheme from session 
                Dictionary<string, object> session = Parser.GetSessionVars(sessionid);
                StringBuilder cachekey = new StringBuilder(12);
                if (session.ContainsKey("colorscheme"))
                {
                    if (session["colorscheme"] is PWArray)
                    {
                        foreach (PWArrayElement el in (PWArray)session["colorscheme"])
                        {
                            colors.Add(el.Key.ToLower(), ((PWFloat)el.Value).Int);
                            cachekey.Append(el.Key).Append(el.Value);
                        }
                    }
                    else if (session["colorscheme"] is Dictionary<string, object>)
                    {
                        foreach (KeyValuePair<string, object> el in (Dictionary<string, object>)session["colorscheme"])
                        {
                            colors[el.Key.ToLower()] = el.Value is PWObject ? ((PWFloat)el.Value).Int : (int)((double)el.Value);
                            cachekey.Append(el.Key).Append(el.Value);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return colors;
        }

        public bool PageHandler(HttpListenerContext ctx, string path, string sessionid)
        {
            // Mono's listener disposes the end points when the response is closed: the access log takes them first.
            IPEndPoint remote = ctx.Request.RemoteEndPoint, local = ctx.Request.LocalEndPoint;
            try
            {
                // An empty path comes from FindPage rejecting a path outside the root.
                if (path == null || path.Length == 0)
                {
                    ctx.Response.StatusCode = 404;
                    return false;
                }

                // File not found, try parent directories's _catch404.pte file
                if (!File.Exists(path))
                {
                    int pos = path.LastIndexOf('\\');
                    string npath = path;
                    // Walks up from the missing file's folder to the root, root included, and
                    // stops at the first _catch404.pte. For a missing root\shop\item\42 it tries
                    // root\shop\item, then root\shop, then root.
                    while (npath != _rootpath && pos > 0)
                    {
                        npath = npath.Substring(0, pos);
                        pos = npath.LastIndexOf('\\');
                        string cfpath = string.Format("{0}\\_catch404.pte", npath);
                        if (File.Exists(cfpath))
                        {
                            try
                            {
                                // Catch function found: execute and replace path
                                var page = new PWPteParser(ctx, _rootpath, cfpath, sessionid);
                                // _script is the missing path relative to the root, for example
                                // "shop\item\42". The catch script may overwrite it to name the
                                // page to serve instead.
                                page.Set("_script", path.Substring(_rootpath.Length+1));
                                page.Set("_url", ctx.Request.Url);
                                page.Run(cfpath);
                                path=page.Get("_script").Value.ToString().Replace("/", "\\");
                                // A rewritten _script with a leading slash is resolved against the
                                // root, and any other value against the folder of the catch
                                // script. So "/view.pte" becomes root\view.pte and "item.pte"
                                // becomes root\shop\item.pte.
                                if(path.StartsWith("\\"))
                                    path=string.Format("{0}{1}", _rootpath, path);
                                else
                                    path=string.Format("{0}\\{1}", npath, path);
                                break;
                            }
                            catch (Exception ex)
                            {
                                if(PWSettings.TraceHttpServer)
                                    Tracing.Trace("Httpd", "ERR", ex.Message);
                                PWApplication.WebServerStatus = ex.Message;
                                break;
                            }
                        }
                    }
                    // Still file not found ==> error 404
                    if (!File.Exists(path))
                    {
                        ctx.Response.StatusCode = 404;
                        return false;
                    }
                }

                try
                {

                    // Do mimetype lookup, or provide defaults
                    string ext = Path.GetExtension(path).ToLower();

                    if (_mimeTypes.ContainsKey(ext))
                    {
                        string mimeType = _mimeTypes[ext];
                        ctx.Response.AddHeader("Content-Type", mimeType);
                    }

                    string text = "";
                    byte[] buffer = null;

                    // Text types, .html, .css and .txt included, always go through the template
                    // parser; anything else is copied byte for byte. An IOException on the copy
                    // leaves an empty body.
                    switch (ext)
                    {
                        case ".html":
                        case ".htm":
                        case ".xml":
                        case ".css":
                        case ".txt":
                        case ".pte":
                        case ".pse":
                            // Yes, this is a PTE, parse it
                            text = ServeTemplate(ctx, path, sessionid).TrimStart(new char[] { });
                            break;
                        default:
                            // No, just copy the file
                            try
                            {
                                FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                                buffer = new byte[fs.Length];
                                fs.Read(buffer, 0, (int)fs.Length);
                                fs.Close();
                            }
                            catch (IOException) { }
                            break;
                    }

                    if (buffer == null)
                    {
                        buffer = Encoding.UTF8.GetBytes(text);
                    }

                    // Keeps any status a script has set and only fills in 200 when none is
                    // present.
                    if (ctx.Response.StatusCode == 0)
                        ctx.Response.StatusCode = 200;
                    // The length is set before writing because the body is written in one block.
                    ctx.Response.ContentLength64 = buffer.Length;
                    if (ctx.Response.ContentEncoding == null)
                        ctx.Response.ContentEncoding = Encoding.UTF8;

                    // The bytes go to the base stream, so the writer's encoding adds nothing.
                    // Closing it also closes the response output.
                    StreamWriter sw = new StreamWriter(ctx.Response.OutputStream);
                    sw.BaseStream.Write(buffer, 0, buffer.Length);
                    sw.Close();
                    return true;
                }
                catch (Exception exi)
                {
                    if (PWSettings.TraceHttpServer)
                        Tracing.Trace("Httpd", "ERR", exi.Message);
                    ctx.Response.StatusCode = 500;
                    return false;
                }
            }
            finally
            {
                try
                {
                    if (PWSettings.TraceHttpServer)
                    {

                        if (PWSettings.DebugMode)
                            Tracing.Trace("Httpd", ctx.Request.HttpMethod, "{0}, {1}: {2}", ctx.Response.StatusCode, ctx.Request.Url.PathAndQuery, path);
                        else
                            Tracing.Trace("Httpd", ctx.Request.HttpMethod, "{0}, {1}", ctx.Response.StatusCode, ctx.Request.Url.PathAndQuery);
                    }

                    // A missing server.accesslog setting throws here; the error is caught below
                    // and only recorded as the server status.
                    string accesslog = _settings["server.accesslog"].ToString();
                    if (accesslog.Length > 0)
                    {
                        // Do not log autoscript
                        if(local.Address.ToString() != remote.Address.ToString()
                            || ctx.Request.Url.OriginalString != _autoPageUrl)
                        {
                            string line = string.Format("{0} - {1} - [{2}] \"{3} {4} HTTP/{5}\" {6} {7} \"{8}\" \"{9}\"\r\n", 
                                remote.Address.ToString() + ":" + local.Port.ToString(), 
                                _username,
                                PWFormat.ISODateStringTZ(DateTime.Now),
                                ctx.Request.HttpMethod,
                                ctx.Request.Url.PathAndQuery,
                                ctx.Request.ProtocolVersion.ToString(),
                                ctx.Response.StatusCode,
                                ctx.Response.ContentLength64,
                                ctx.Request.UrlReferrer != null ? ctx.Request.UrlReferrer.PathAndQuery : "-",
                                ctx.Request.UserAgent
                                );

                            File.AppendAllText(accesslog, line);
                            // The size check runs only on every 101st logged line, not on every
                            // request, to keep the per-request cost to a single append.
                            if (++_logcount > 100)
                            {
                                _logcount = 0;
                                FileInfo fi = new FileInfo(accesslog);
                                // Length >> 20 is whole MiB rounded down, so rotation starts at 11
                                // MiB: 12,000,000 bytes gives 11 and rotates, while 10.9 MiB gives
                                // 10 and does not. The zip name takes the first 12 characters of
                                // the compact timestamp, and the log is deleted so the next line
                                // starts a new file.
                                if ((fi.Length >> 20) > 10)
                                {
                                    PWZip.CreateNewZipFile(string.Format("{0}\\access_{1}.zip", fi.DirectoryName, PWFormat.CompactDateTimeString(DateTime.Now).Substring(0, 12)), fi, null, null);

                                    // file not used anymore ==> delete
                                    fi.Delete();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    PWApplication.WebServerStatus = ex.Message;
                }
            }
        }
    }
}
