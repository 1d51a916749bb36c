using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Valnelix.Core.Commands;
using Valnelix.Core.Gateways;
using Valnelix.Core.Meters;
using Valnelix.Core.Threads;
using Valnelix.Dal;
using Valnelix.Debug;
using Valnelix.ExternalDevices.Helpers;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Results;
using Valnelix.IO;
using Valnelix.Net.PTE.Parser;
using Valnelix.Settings;
using Valnelix.Util;

namespace Valnelix.Core
{
    /// <summary>
    /// The core of every program: opens and closes the database (PWSettings.DatabasePath, or its
    /// copy in the work folder), opens the networks on the sticks of PWSettings.ComPortNames,
    /// switches appliances and groups through the IO stack, and starts and stops the background
    /// threads.
    /// </summary>
    public static class PWCore
    {
        /// <summary>The version of the database that this build writes.</summary>
        public const string DATABASEVERSION = "2012-09-01";

        public delegate int IOActivityHandler(int cntr);
        public static event IOActivityHandler onIOActivity;

        /// <summary>A database object changed (raised from ObjectUpdateThread).</summary>
        public static event PWClassObject.ObjectUpdateHandler onObjectUpdate;

        /// <summary>Counts the jobs that keep the core busy.</summary>
        public static int DoBusy = 0;

        private static bool _isClosing;
        private static readonly List<PWModule> _waitingSEDs = new List<PWModule>();

        #region database
        public static string OriginalDatabaseVersion { get; private set; }
        public static string DatabaseVersion { get; private set; }

        public static bool IsOpen
        {
            get { return PWDBObject.isOpen; }
        }

        public static bool IsClosing
        {
            get { return _isClosing; }
        }

        /// <summary>The database is open and at least one network runs.</summary>
        public static bool IsUpAndRunning
        {
            get { return IsOpen && OpenNetworks.Count > 0; }
        }

        /// <summary>
        /// Opens the database and the networks; with startThreads the background threads start
        /// too, as the settings and licence features allow.
        /// </summary>
        public static void Init(bool startThreads, bool openNetworks)
        {
            InitDatabase();
            if (openNetworks) OpenAllNetworks();
            // The windows hear of the modules of the open networks through this thread.
            if (openNetworks) ObjectUpdateThread.StartThread();
            if (startThreads) StartThreads();
        }

        /// <summary>
        /// Opens PWSettings.DatabasePath (with a work folder set, a copy of it there) and brings
        /// it to the version of this build; PWSettings reads and stores its settings in it.
        /// </summary>
        public static void InitDatabase()
        {
            // Without a database nothing is opened: the backup program checks the path after this.
            if (PWSettings.DatabasePath == null) return;
            if (!File.Exists(PWSettings.DatabasePath)) throw new PWException(PWTranslate.F("{Database '{0}' not found.}", PWSettings.DatabasePath));
            string path = PWSettings.DatabasePath;
            if (PWSettings.WorkFile != null)
            {
                PWFile.CreatePath(PWSettings.WorkFolder);
                if (!PWFile.Copy(path, PWSettings.WorkFile)) throw new PWException(PWTranslate.F("{Cannot copy database to '{0}'.}", PWSettings.WorkFile));
                path = PWSettings.WorkFile;
            }
            PWClassObject.OpenDataSource(path);

            PWSetting version = PWSetting.GetByName("DatabaseVersion");
            OriginalDatabaseVersion = version.String;
            // The schema holds every table and column of this build, so an upgrade only sets the
            // version.
            if (string.CompareOrdinal(OriginalDatabaseVersion, DATABASEVERSION) < 0) version.String = DATABASEVERSION;
            DatabaseVersion = version.String;
            DateTime dbversion;
            if (DateTime.TryParseExact(DatabaseVersion, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out dbversion))
                PWSettings.DatabaseVersion = dbversion;

            // The IO stack keeps what it learns of the networks and modules (calibration) here.
            PWNetworks.Instance.Storage = new HalStorage();

            PWSettings.Get -= Settings_Get;
            PWSettings.Set -= Settings_Set;
            PWSettings.Get += Settings_Get;
            PWSettings.Set += Settings_Set;
        }

        private static object Settings_Get(string name)
        {
            if (!IsOpen) return null;
            PWSetting s = PWSetting.GetByName(name);
            return s.Id > 0 ? s.String : null;
        }

        private static bool Settings_Set(string name, object value)
        {
            if (!IsOpen) return false;
            PWSetting.GetByName(name).String = value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
            return true;
        }

        /// <summary>
        /// Stops the threads, closes the networks and the database; a work file is written back
        /// to the database.
        /// </summary>
        public static void Close()
        {
            _isClosing = true;
            try
            {
                StopThreads();
                foreach (PWNetwork netw in OpenNetworks) CloseNetwork(netw);
                PWSettings.Get -= Settings_Get;
                PWSettings.Set -= Settings_Set;
                if (IsOpen)
                {
                    PWClassObject.FlushStorageCache("PWCore.Close()");
                    PWClassObject.CloseDataSource();
                    if (PWSettings.WorkFile != null && File.Exists(PWSettings.WorkFile)) PWFile.Copy(PWSettings.WorkFile, PWSettings.DatabasePath);
                }
            }
            finally
            {
                _isClosing = false;
            }
        }

        /// <summary>Closes everything at the end of a program.</summary>
        public static void Exit()
        {
            Close();
            PWApplication.StopWebServer();
            ScheduleTimerEventThread.StopThreads();
        }

        /// <summary>Closes the database and rewrites its file without unused space.</summary>
        public static void CompactDatabase()
        {
            if (IsOpen) Close();
            if (PWSettings.DatabasePath == null || !File.Exists(PWSettings.DatabasePath)) return;
            // Opened as usual first, so PWSettings.DatabaseVersion is what the database says.
            InitDatabase();
            Close();
            PWDBObject.Open(PWSettings.DatabasePath);
            try
            {
                PWDBObject.ExecuteQuery("VACUUM");
            }
            finally
            {
                PWDBObject.Close();
            }
        }
        #endregion

        #region networks
        /// <summary>The networks whose sticks are open (by OpenAllNetworks or the port scan).</summary>
        public static List<PWNetwork> OpenNetworks
        {
            get
            {
                List<PWNetwork> l = new List<PWNetwork>();
                lock (PWIO.OpenNetworkInterfaces)
                {
                    foreach (PWNetworkInterface ionetw in PWIO.OpenNetworkInterfaces)
                    {
                        PWNetwork netw = PWIO.GetNetwork(ionetw);
                        if (netw.Id > 0 && !l.Contains(netw)) l.Add(netw);
                    }
                }
                return l;
            }
        }

        /// <summary>
        /// Opens the stick on every port of PWSettings.ComPortNames (one only without the multiple
        /// networks feature), as the port scan does, and finds the network's coordinator.
        /// </summary>
        public static void OpenAllNetworks()
        {
            foreach (string port in PWSettings.ComPortNames)
            {
                PWNetwork netw = ScanPortsThread.ScanPort(port, true);
                if (netw == null) continue;
                if (IsStackUp(netw)) ScanPortsThread.FindNC(netw);
                if (!F_MultipleNetworks) break;
            }
        }

        private static bool F_MultipleNetworks
        {
            get { return PWApplication.F_MultipleNetworks; }
        }

        public static string GetPortName(PWNetwork netw)
        {
            PWNetworkInterface ionetw = PWIO.GetInterface(netw);
            return ionetw != null ? ionetw.PortName : netw.PortName;
        }

        public static bool IsNetworkOpen(PWNetwork netw)
        {
            PWNetworkInterface ionetw = PWIO.GetInterface(netw);
            return ionetw != null && ionetw.IsPortOpen;
        }

        public static bool IsStackUp(PWNetwork netw)
        {
            PWNetworkInterface ionetw = PWIO.GetInterface(netw);
            return ionetw != null && ionetw.StackIsUp;
        }

        /// <summary>Stops the jobs that use the network; the network stays open.</summary>
        public static void StopNetwork(PWNetwork netw)
        {
            RetreiveModuleLogThread.StopThread(netw);
            ApiCommand.CancelAll(netw);
            lock (_waitingSEDs)
            {
                _waitingSEDs.RemoveAll(m => m.Network != null && m.Network.Id == netw.Id);
            }
        }

        public static void CloseNetwork(PWNetwork netw)
        {
            StopNetwork(netw);
            PWIO.CloseNetwork(netw);
        }

        public static void AddWaitingSED(PWModule mod)
        {
            lock (_waitingSEDs)
            {
                if (!_waitingSEDs.Contains(mod)) _waitingSEDs.Add(mod);
            }
            PWIO.onSEDAwake -= WaitingSEDAwake;
            PWIO.onSEDAwake += WaitingSEDAwake;
        }

        /// <summary>
        /// A waiting sleeping module that announces itself awake is sent its wake-up interval (in
        /// minutes); once that is done it is configured (interval 0) and leaves the waiting list.
        /// </summary>
        private static void WaitingSEDAwake(PWModule mod, PWWakeupReason reason)
        {
            lock (_waitingSEDs)
            {
                if (!_waitingSEDs.Contains(mod)) return;
            }
            PWModuleInterface iomod = PWIO.GetInterface(mod);
            PWSleepyEndDeviceInterface sed = iomod == null ? null : iomod.Specialized as PWSleepyEndDeviceInterface;
            if (sed == null) return;
            sed.SendSetSleepBehaviourRequest(null, (sender, handle, e) =>
            {
                if (e.CommandState != PWCommandState.Success) return;
                mod.WakeUpInterval = 0;
                RemoveWaitingSED(mod);
            }, PWRequestPriority.High, (byte)mod.GetSedMaintenanceDuration(), mod.WakeUpInterval, mod.WakeUpInterval);
        }

        public static void RemoveWaitingSED(PWModule mod)
        {
            lock (_waitingSEDs)
            {
                _waitingSEDs.Remove(mod);
            }
        }

        public static int GetWaitingSEDCount(PWNetwork netw)
        {
            lock (_waitingSEDs)
            {
                return _waitingSEDs.FindAll(m => m.Network != null && m.Network.Id == netw.Id).Count;
            }
        }

        /// <summary>The module interface speaks the protocol version of the module.</summary>
        public static void SwitchProtocol(PWModule mod)
        {
            PWModuleInterface iomod = PWIO.GetInterface(mod);
            if (iomod == null || mod.ProtocolVersionNumber <= 0) return;
            iomod.CommandGroupVersion = new PWSimpleVersion(mod.ProtocolVersionNumber / 100, mod.ProtocolVersionNumber % 100);
        }

        /// <summary>
        /// The stick of the network speaks protocol major version ver; a negative value forces
        /// that version even when the stick already reports it.
        /// </summary>
        public static void SwitchProtocol(PWNetwork netw, int ver)
        {
            PWNetworkInterface ionetw = PWIO.GetInterface(netw);
            if (ionetw == null || ver == 0) return;
            if (ver > 0 && ionetw.BaseVersion.Major == ver) return;
            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.PROTOCOL, netw.MC);
            try
            {
                cmd.ApiHandle = ionetw.SendSetCommunicationVersionRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.High, new PWSimpleVersion(Math.Abs(ver), 0));
                cmd.Wait(5000);
            }
            catch (Exception ex)
            {
                dbgWrite("SwitchProtocol {0}: {1}", netw.Name, ex.Message);
            }
        }

        /// <summary>Counts a request to the modules for the activity indicators.</summary>
        private static void IOActivity(int cntr)
        {
            IOActivityHandler h = onIOActivity;
            if (h != null) h(cntr);
        }
        #endregion

        #region switching
        /// <summary>Switches the relay of the appliance's module; false when it can't be reached.</summary>
        public static bool SwitchAppliance(PWAppliance appl, bool on)
        {
            if (appl.Module == null || (!on && appl.DoNotSwitchOff)) return false;
            return SwitchModule(appl.Module, on);
        }

        public static bool SwitchGroup(PWGroup grp, bool on)
        {
            bool ok = true;
            foreach (PWAppliance appl in grp.Appliances)
            {
                ok &= SwitchAppliance(appl, on);
            }
            return ok;
        }

        private static bool SwitchModule(PWModule mod, bool on)
        {
            PWModuleInterface iomod = PWIO.GetInterface(mod);
            PWNRInterface nr = iomod == null ? null : iomod.Specialized as PWNRInterface;
            if (nr == null) return false;
            IOActivity(1);
            SwitchCommand cmd = new SwitchCommand(mod, on);
            cmd.PostTimeHandler = SwitchResult;
            cmd.ApiHandle = nr.SendSetRelayPositionRequest(cmd, ApiCommand.ApiResultHandler, cmd.Priority, !on);
            return true;
        }

        private static void SwitchResult(ApiCommand cmd)
        {
            if (!cmd.IsFinished) return;
            IOActivity(-1);
            if (cmd.IsSuccess)
            {
                cmd.Module.RelayClosed = ((SwitchCommand)cmd).SwitchOn;
                PWIO.UpdateModule(cmd.Module, DateTime.Now);
                OnModuleUpdate(cmd.Module);
            }
        }
        #endregion

        #region queries
        /// <summary>Asks the module for its info and waits for it; true when it answered.</summary>
        public static bool QueryInfoWait(PWModule mod, int seconds, int retries)
        {
            return QueryNodeThread.QueryNodeInfoDirect(mod, seconds, retries);
        }

        /// <summary>
        /// Asks the module for its power; the answer sets its power usage. Waits up to wait ms for
        /// it (0: not at all).
        /// </summary>
        public static void QueryPowerInfo(PWModule mod, int wait)
        {
            PWModuleInterface iomod = mod == null ? null : PWIO.GetInterface(mod);
            PWNRInterface nr = iomod == null ? null : iomod.Specialized as PWNRInterface;
            if (nr == null) return;
            try
            {
                // Watts need the calibration of the meter, which is asked for once.
                if (nr.Calibration == null) nr.SendModuleCalibrationInfoRequest(mod, null, PWRequestPriority.Normal);
                ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.POWER_INFO, mod);
                cmd.PostTimeHandler = PowerInfoResult;
                cmd.ApiHandle = nr.SendPowerMeterInfoRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal);
                if (wait > 0) cmd.Wait(wait);
            }
            catch (Exception ex)
            {
                dbgWrite("QueryPowerInfo {0}: {1}", mod.Name, ex.Message);
            }
        }

        private static void PowerInfoResult(ApiCommand cmd)
        {
            PWPowerMeterInfoResult power = cmd.Result as PWPowerMeterInfoResult;
            if (!cmd.IsSuccess || power == null) return;
            cmd.Module.PowerUsage = power.WattUsage8S;
            PWIO.UpdateModule(cmd.Module, DateTime.Now);
        }

        /// <summary>Asks the modules of the appliances for their power.</summary>
        public static void QueryUsage(IList<PWAppliance> appls)
        {
            foreach (PWAppliance appl in appls)
            {
                if (appl.Module != null) QueryPowerInfo(appl.Module, 0);
            }
        }

        /// <summary>Requests to the module wait at most ms for their acknowledge and reply.</summary>
        public static void SetShortModuleTimings(PWModuleInterface iomod, int ms)
        {
            PWModuleSettings settings = iomod.Settings;
            if (settings == null) return;
            settings.WaitForAckTimeout = ms;
            settings.SendTimeout = ms;
        }
        #endregion

        #region event scripts
        /// <summary>
        /// The events an object raises for its event script, as "code=caption" items.
        /// </summary>
        public static List<string> GetEventTypes(PWClassObject obj)
        {
            List<string> l = new List<string>();
            if (obj is PWModule)
            {
                l.Add("onln=" + PWTranslate.T("{Online/offline}"));
                l.Add("pwru=" + PWTranslate.T("{Power changed}"));
                l.Add("pwr0=" + PWTranslate.T("{Power off}"));
            }
            else if (obj is PWNetwork || obj is PWGateway)
            {
                l.Add("onln=" + PWTranslate.T("{Online/offline}"));
            }
            else if (obj is PWSchedule)
            {
                l.Add("edge=" + PWTranslate.T("{Schedule change}"));
                l.Add("mint=" + PWTranslate.T("{Every minute}"));
            }
            return l;
        }

        /// <summary>
        /// Adds an empty handler of the event to the script, unless it has one; true when the
        /// script changed.
        /// </summary>
        public static bool AddEventHandler(PWClassObject obj, ref string script, string ev)
        {
            string head = "<% function on" + ev + "($object, $args) %>";
            if (script.Contains(head)) return false;
            script += head + "\r\n<% /function %>\r\n";
            return true;
        }

        /// <summary>
        /// Runs the event script of obj as EventScriptTestPopup does, with the event's values in
        /// $_args, then its handler on&lt;event&gt;($object, $args) when it has one.
        /// </summary>
        public static void RunEventScript(PWClassObject obj, string ev, object[] args)
        {
            string root = PWApplication.EventScriptsRootFolder;
            string path = Path.Combine(root, obj.EventScriptFile);
            if (!File.Exists(path)) return;
            PteParser parser = new PteParser(null, "eventscript", root, path, null);
            try
            {
                parser.Set("_event", ev);
                parser.Set("_object", obj.Name);
                parser.Set("_id", obj.Id);
                parser.Set("_args", args);
                parser.RunScript(path);
                if (parser.CheckFunction("on" + ev, 2) != null) parser.CallFunction("on" + ev, obj.Name, parser.Get("_args"));
            }
            catch (Exception ex)
            {
                dbgWrite("Event script {0}: {1}", path, ex.Message);
            }
            finally
            {
                parser.Exit();
            }
        }
        #endregion

        #region appliances
        /// <summary>
        /// A new appliance in the place of appl, with its settings, room, groups and module but
        /// without its history; type and name null keep those of appl.
        /// </summary>
        public static PWAppliance CopyAppliance(PWAppliance appl, string type, string name)
        {
            PWAppliance copy = PWAppliance.Get(0);
            copy.Name = name ?? appl.Name;
            copy.Type = type ?? appl.Type;
            copy.IsProducer = appl.IsProducer;
            copy.DoNotSwitchOff = appl.DoNotSwitchOff;
            copy.SkipInTotals = appl.SkipInTotals;
            copy.DoRespondToBroadcasts = appl.DoRespondToBroadcasts;
            copy.Store();
            if (appl.Room != null) appl.Room.AddAppliance(copy);
            foreach (PWGroup grp in appl.Groups)
            {
                grp.AddAppliance(copy);
            }
            PWModule mod = appl.Module;
            if (mod != null)
            {
                mod.RemoveAppliance(appl);
                mod.AddAppliance(copy);
            }
            copy.Refresh();
            return copy;
        }

        /// <summary>Forgets the log read from the module, so it is read again.</summary>
        public static void EraseModuleLog(PWModule mod)
        {
            mod.ClearLog();
        }

        public static string GetApplianceImage(PWAppliance appl, int size)
        {
            return Valnelix.Images.Util.MakeSizedIcon(size, appl.ImageName, appl.SwitchStatus, appl.DoNotSwitchOff);
        }

        public static string GetGroupStateImage(PWGroup grp, int size)
        {
            return Valnelix.Images.Util.MakeSizedIcon(size, grp.ImageName, grp.SwitchStatus, false);
        }

        public static string GetScheduleImage(PWSchedule sched, int size)
        {
            return Valnelix.Images.Util.MakeSizedIcon(size, sched.ImageName);
        }
        #endregion

        #region object updates
        public static void OnModuleUpdate(PWModule mod) { ObjectUpdate(mod); }
        public static void OnApplianceUpdate(PWAppliance appl) { ObjectUpdate(appl); }
        public static void OnGroupUpdate(PWGroup grp) { ObjectUpdate(grp); }
        public static void OnRoomUpdate(PWRoom room) { ObjectUpdate(room); }
        public static void OnSwitchItemUpdate(PWTrigger trigger) { ObjectUpdate(trigger); }
        public static void OnNetworkUpdate(PWNetwork netw) { ObjectUpdate(netw); }
        public static void OnGatewayUpdate(PWGateway gw) { ObjectUpdate(gw); }

        /// <summary>A changed schedule runs its event thread while it has events on.</summary>
        public static void OnScheduleUpdate(PWSchedule sched)
        {
            StartScheduleThread(sched);
            ObjectUpdate(sched);
        }

        private static void ObjectUpdate(PWClassObject obj)
        {
            PWClassObject.ObjectUpdateHandler h = onObjectUpdate;
            if (h != null) h(obj);
        }
        #endregion

        #region meters
        /// <summary>
        /// The Modbus meter of the meter wizard as a module (found by the device's guid, made when
        /// new) with its name, remarks, bus address and meter type; source names who adds it.
        /// </summary>
        public static PWCustomMeter AddMeter(string source, ModBusDevice device)
        {
            if (string.IsNullOrEmpty(device.Guid)) device.Guid = Guid.NewGuid().ToString();
            PWModule mod = PWModule.GetByUuid(device.Guid);
            if (mod.Id <= 0) mod.FirstSeenDate = DateTime.Now;
            mod.Type = Definitions.ModBusMeter;
            mod.Name = device.Name;
            mod.CustomInfo = device.Remarks;
            ModbusMeter meter = ModbusMeter.Get(mod);
            meter.BusAddress = device.ModBusAddress;
            meter.Model = device.Model;
            meter.ModelGuid = device.ModelGuid;
            mod.Store();
            dbgWrite("{0}: Modbus meter {1} at {2}", source, mod.Name, device.ModBusAddress);
            return PWCustomMeter.CheckMeter(mod, mod.LastSeenDate);
        }

        /// <summary>
        /// The Ethernet module of the meter wizard as a gateway of type "modbus" (found by the
        /// device's guid, made when new) with its name, remarks, host, port and type.
        /// </summary>
        public static ModbusGateway AddGateway(string source, EthernetDevice device)
        {
            if (string.IsNullOrEmpty(device.Guid)) device.Guid = Guid.NewGuid().ToString();
            PWGateway gw = (PWGateway)PWClassObject.GetByUuid(typeof(PWGateway), device.Guid);
            if (gw.Id <= 0) gw.FirstSeenDate = DateTime.Now;
            gw.Type = ModbusGateway.TYPE;
            gw.Name = device.Name;
            gw.CustomInfo = device.Remarks;
            gw.Host = device.Host;
            gw.Port = device.Port;
            gw.Model = device.Model;
            ModbusGateway mg = ModbusGateway.Get(gw);
            mg.ModelGuid = device.ModelGuid;
            mg.SocketTimeout = device.SocketTimeout;
            mg.Mode = device.Mode;
            gw.Store();
            dbgWrite("{0}: Ethernet module {1} at {2}:{3}", source, gw.Name, gw.Host, gw.Port);
            return mg;
        }
        #endregion

        #region threads
        /// <summary>
        /// Starts the background threads and the web server, as the settings and the licence
        /// features allow.
        /// </summary>
        public static void StartThreads()
        {
            if (PWApplication.F_EventScripting) PWClassObject.EventScriptHandler = RunEventScript;
            ObjectUpdateThread.StartThread();
            if (PWSettings.WorkFile != null) WorkFileFlushThread.StartThread();
            if (!PWSettings.ReadOnly && !PWSettings.DoNotSendData) PortalUploadThread.ScheduleUpload();
            foreach (PWNetwork netw in OpenNetworks)
            {
                NodeInfoThread.StartThread(netw, false);
                RetreiveModuleLogThread.CreateThread(netw);
                // Modules follow the schedules of their appliances.
                foreach (PWModule mod in netw.Modules)
                {
                    if (mod.Appliance != null && mod.ActiveSchedule.Id > 0) SendScheduleThread.AddModuleAndSend(mod);
                }
            }
            foreach (PWSchedule sched in PWSchedule.List)
            {
                StartScheduleThread(sched);
            }
            foreach (string smileid in PWSettings.SmileNames)
            {
                SmileP1Thread.StartThread(smileid);
            }
            foreach (string serial in PWSettings.PwfpPortNames)
            {
                PWFP3PRLGThread.StartThread(serial);
            }
            foreach (PWGateway gw in PWGateway.ListByType(ModbusGateway.TYPE))
            {
                ModbusGatewayThread.StartThread(gw);
            }
            if (PWApplication.F_Webserver) PWApplication.StartWebServer();
        }

        public static void StopThreads()
        {
            PWClassObject.EventScriptHandler = null;
            ObjectUpdateThread.StopThread();
            WorkFileFlushThread.StopThread();
            PortalUploadThread.StopThread();
            StopZigBeeThreads();
            StopModBusThreads();
        }

        /// <summary>Stops the jobs that talk to the modules of the networks.</summary>
        public static void StopZigBeeThreads()
        {
            RetreiveModuleLogThread.StopThreads();
            NetworkThreadClass.StopThreads(typeof(SendScheduleThread));
            NetworkThreadClass.StopThreads(typeof(NodeInfoThread));
            foreach (PWNetwork netw in OpenNetworks) StopNetwork(netw);
        }

        /// <summary>Stops the jobs that read the meters of the gateways (Smile P1, pulse loggers, Ethernet modules).</summary>
        public static void StopModBusThreads()
        {
            SmileP1Thread.StopThreads();
            PWFP3PRLGThread.StopThreads();
            ModbusGatewayThread.StopThreads();
        }

        /// <summary>Runs the event thread of a schedule while it is enabled with events on.</summary>
        public static void StartScheduleThread(PWSchedule sched)
        {
            if (!sched.Disabled && sched.EventEnabled && !sched.IsDeleted && PWApplication.F_EventScripting)
                ScheduleTimerEventThread.StartThread(sched);
        }
        #endregion

        public static void dbgWrite(string fmt, params object[] args)
        {
            if (PWSettings.TraceModules || PWSettings.DebugMode) Tracing.Trace("Core", "", fmt, args);
        }
    }
}
