using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

using Valnelix.IO.DataTypes;
using Valnelix.IO.Results;
using Valnelix.IO.Results.Flash;
using Valnelix.IO.Network;
using Valnelix.IO;
using Valnelix.IO.Queue;

using Valnelix.Settings;
using Valnelix.Debug;

namespace NorlaVan
{
    /// <summary>
    /// Tracks one request to a module: the handle used to cancel it, the retries left, the latest
    /// state and result, and an event the result handler sets once the request is done.
    /// </summary>
    class Cmd
    {
        /// <summary>
        /// Auto-reset, so each Set releases exactly one WaitOne and then clears itself.
        /// </summary>
        public AutoResetEvent signal = null;
        public string name = null;
        public Module mod = null;
        public PWCommandState state;
        public PWCommandResultEventArgs result = null;
        public ulong handle = 0;
        public int retries = 0;

        public Cmd(string nm, Module md)
        {
            name = nm;
            mod = md;
            signal = new AutoResetEvent(false);
            retries = 0;
        }

        public Cmd(string nm, Module md, int retrs)
        {
            name = nm;
            mod = md;
            signal = new AutoResetEvent(false);
            retries = retrs;
        }

        public Cmd(string nm, PWModuleInterface iomod, int retrs)
        {
            name = nm;
            mod = Module.Get(iomod);
            signal = new AutoResetEvent(false);
            retries = retrs;
        }

        /// <summary>
        /// Blocks until the request finishes, the signal is set, or two waits pass unanswered.
        /// Returns true only if the last result reported Success.
        /// </summary>
        public bool Wait(int timeoutmsec)
        {
            bool timeout = false;
            // Each retry gets the full timeout. For example, 3000 ms with 2 retries waits up to
            // 9000 ms per WaitOne, and up to 18000 ms over both passes.
            timeoutmsec *= retries + 1;

            int tries = 2;  // because the Wait can exit on an event other than the expected signal
            while (!this.IsFinished && !timeout && tries-- > 0)
            {
                // WaitOne returns true when the signal was set, and that ends the loop.
                timeout = signal.WaitOne(timeoutmsec, false);
            }
            // tries drops below zero only when both waits ran out without a signal and the command
            // never finished. The request is then cancelled, and the handler gets a short grace
            // period to deliver its final state.
            if (tries < 0)
            {
                PWRequestQueueManager.CancelRequest(handle);
                signal.WaitOne(100, false);
            }

            return this.IsSuccess;
        }


        public bool IsSuccess
        {
            get
            {
                if (this.result == null) return false;
                return (this.result.CommandState == PWCommandState.Success);
            }
        }

        /// <summary>
        /// Timeouts count as final only after the handler has used up the retries. Before that, the
        /// library is resending the request.
        /// </summary>
        public bool IsFinished
        {
            get
            {
                switch (this.state)
                {
                    case PWCommandState.Success:
                        return true;

                    case PWCommandState.TimeoutRequesting:
                    case PWCommandState.TimeoutReceiving:
                        if (retries <= 0)
                        {
                            return true;
                        }
                        break;

                    case PWCommandState.CommandFailed:
                    case PWCommandState.Unsupported:
                        return true;
                }
                return false;
            }
        }


        /// <summary>
        /// Result callback for every request sent from this class. The Cmd comes back through the
        /// request tag. Exceptions are swallowed so they never reach the library's calling thread.
        /// </summary>
        internal static void ApiResultHandler(object sender, ulong commandHandle, PWCommandResultEventArgs e)
        {
            try
            {
                Cmd cmd = e.Tag as Cmd;
                Module mod = cmd.mod;
                if (cmd == null) return;
                cmd.result = e;
                cmd.state = e.CommandState;
                PWCommandResult result;

                switch (e.CommandState)
                {
                    case PWCommandState.StillReceiving:
                        // Multi-part replies report progress such as "3/10". The waiter is not
                        // released until the last part arrives.
                        Core._partcnt = string.Format("{0}/{1}", e.PartIndex, e.PartCount);
                        break;

                    case PWCommandState.CommandFailed:
                    case PWCommandState.Unsupported:
                    // A receive timeout is final here; only TimeoutRequesting is retried.
                    case PWCommandState.TimeoutReceiving:
                        Core._partcnt = "ERR";
                        Core._status = string.Format("Error requesting {0} for {1}", cmd.name, mod.Name);
                        mod.FailedCount++;
                        cmd.signal.Set();
                        break;

                    case PWCommandState.TimeoutRequesting:
                        // The retry budget is used up here. While retries remain, Retry asks the
                        // library to resend, and the signal stays unset so the waiter keeps
                        // waiting.
                        if (cmd.retries-- > 0)
                        {
                            e.Retry = true;
                            Core._status = string.Format("Retry requesting {0} for {1}", cmd.name, mod.Name);
                        }
                        else
                        {
                            Core._partcnt = "ERR";
                            Core._status = string.Format("Timeout requesting {0} for {1}", cmd.name, mod.Name);
                            mod.FailedCount++;
                            cmd.signal.Set();
                        }
                        break;

                    case PWCommandState.Success:
                        Core._partcnt = "OK";
                        Core._status = string.Format("Finished requesting {0} for {1}", cmd.name, mod.Name);
                        mod.FailedCount = 0;

                        switch (cmd.name)
                        {
                            case "ResetModule":
                                mod.LastAction = "Reset";
                                break;
                        }

                        // A module is queued for display update at most once, however many results
                        // arrive.
                        if (!Module.UpdateList.Contains(mod)) Module.UpdateList.Enqueue(mod);

                        if (cmd.result != null)
                        {
                            try
                            {
                                // A failure inside one Update is swallowed so that the signal
                                // below is still set.
                                result = cmd.result.CommandResult;
                                if (result is PWModuleInfoResult)
                                {
                                    mod.Update(result as PWModuleInfoResult);
                                }
                                else if (result is PWPowerMeterInfoResult)
                                {
                                    mod.Update(result as PWPowerMeterInfoResult);
                                }
                                else if (result is PWModuleCalibrationInfoResult)
                                {
                                    mod.Update(result as PWModuleCalibrationInfoResult);
                                }
                                else if (result is PWClockInfoResult)
                                {
                                    mod.Update(result as PWClockInfoResult);
                                }
                                else if (result is PWSetRelayResult)
                                {
                                    mod.Update(result as PWSetRelayResult);
                                }
                                else if (result is PWCircleLogDataResult)
                                {
                                    mod.Update(result as PWCircleLogDataResult);
                                }
                                else if (result is PWSenseLogDataResult)
                                {
                                    mod.Update(result as PWSenseLogDataResult);
                                }
                                else if (result is PWScanLogDataResult)
                                {
                                    mod.Update(result as PWScanLogDataResult);
                                }
                                else if (result is PWGetFeatureSetResult)
                                {
                                    mod.Update(result as PWGetFeatureSetResult);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // Set before the follow-up requests below, so a waiting caller resumes
                        // without waiting for them.
                        cmd.signal.Set();

                        // Chains requests. Info on a Circle or Circleplus is followed by
                        // calibration if none is stored yet, otherwise by power. Calibration is
                        // followed by power, so power readings are only requested once calibration
                        // exists. Scan modules get their sleep behaviour set instead.
                        switch (cmd.name)
                        {
                            case "ModuleInfo":
                                switch (mod.Type)
                                {
                                    case (int)PWModuleType.Circle:
                                    case (int)PWModuleType.Circleplus:
                                        if ((mod.IoMod.Specialized as PWNRInterface).Calibration == null)
                                        {
                                            RequestModuleCalibrationInfo(mod, 2);
                                        }
                                        else
                                        {
                                            RequestModulePowerInfo(mod, 2);
                                        }
                                        break;

                                    case (int)PWModuleType.Scan:
                                        // Arguments in order: 1 retry, awake 30, interval 3.
                                        SetSleepBehaviour(mod, 1, 30, 3);
                                        break;
                                }
                                break;

                            case "ModuleCalibrationInfo":
                                RequestModulePowerInfo(mod, 2);
                                break;
                        }
                        break;
                }
                
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the network interface on the given port in unicast mode and returns it without
        /// waiting for any reply.
        /// </summary>
        internal static PWNetworkInterface ScanPort(string port)
        {
            Core._status = string.Format("Scanning port {0}", port);
            Cmd cmd = new Cmd("ScanPort", null);
            return PWNetworks.Instance.OpenPWNetworkInterface(port, PWSendingMode.UnicastMode);
        }

        internal static Cmd RequestModuleInfoAndWait(PWModuleInterface iomod, int retries)
        {
            return RequestModuleInfoAndWait(Module.Get(iomod), retries);
        }

        /// <summary>
        /// Same as RequestModuleInfo but sent at Critical priority, ahead of queued Medium
        /// requests.
        /// </summary>
        internal static Cmd RequestModuleInfoFast(Module mod, int retries)
        {
            Core._status = string.Format("Requesting info for {0}", mod.Name);
            Cmd cmd = new Cmd("ModuleInfo", mod, retries);
            cmd.handle = mod.IoMod.SendModuleInfoRequest(cmd, new PWCommandResultHandler(ApiResultHandler), PWRequestPriority.Critical);

            return cmd;
        }

        internal static Cmd RequestModuleInfo(Module mod, int retries)
        {
            Core._status = string.Format("Requesting info for {0}", mod.Name);
            Cmd cmd = new Cmd("ModuleInfo", mod, retries);
            cmd.handle = mod.IoMod.SendModuleInfoRequest(cmd, new PWCommandResultHandler(ApiResultHandler), PWRequestPriority.Medium);

            return cmd;
        }

        internal static Cmd RequestModuleInfoAndWait(Module mod, int retries)
        {
            Cmd cmd = RequestModuleInfo(mod, retries);
            cmd.Wait(3000);

            return cmd;
        }

        internal static Cmd RequestModuleCalibrationInfo(Module mod, int retries)
        {
            // Only modules with a PWNRInterface carry calibration, so every other type returns
            // null and sends nothing.
            if (!(mod.IoMod.Specialized is PWNRInterface)) return null;

            Cmd cmd = new Cmd("ModuleCalibrationInfo", mod, 2);
            cmd.handle = (mod.IoMod.Specialized as PWNRInterface).SendModuleCalibrationInfoRequest(cmd, new PWCommandResultHandler(ApiResultHandler), PWRequestPriority.High);

            return cmd;
        }

        internal static Cmd RequestModuleCalibrationInfoAndWait(Module mod, int retries)
        {
            if (!(mod.IoMod.Specialized is PWNRInterface)) return null;

            Cmd cmd = new Cmd("ModuleCalibrationInfo", mod, 2);
            cmd.handle = (mod.IoMod.Specialized as PWNRInterface).SendModuleCalibrationInfoRequest(cmd, new PWCommandResultHandler(ApiResultHandler), PWRequestPriority.Medium);
            cmd.Wait(3000);

            return cmd;
        }

        internal static Cmd RequestModuleFeatures(Module mod, int retries)
        {
            if (!(mod.IoMod.Specialized is PWNRInterface)) return null;

            Cmd cmd = new Cmd("ModuleFeatureSet", mod, 2);
            cmd.handle = mod.IoMod.SendGetFeatureSetRequest(cmd, new PWCommandResultHandler(ApiResultHandler), PWRequestPriority.Medium);
            cmd.Wait(3000);

            return cmd;
        }

        internal static Cmd RequestModulePowerInfo(Module mod, int retries)
        {
            if (!(mod.IoMod.Specialized is PWNRInterface)) return null;

            Cmd cmd = new Cmd("ModulePowerInfo", mod, retries);
            cmd.handle = (mod.IoMod.Specialized as PWNRInterface).SendPowerMeterInfoRequest(cmd, new PWCommandResultHandler(ApiResultHandler), PWRequestPriority.High);

            return cmd;
        }

        internal static Cmd RequestModulePowerInfoAndWait(Module mod, int retries)
        {
            if (!(mod.IoMod.Specialized is PWNRInterface)) return null;

            Cmd cmd = new Cmd("ModulePowerInfo", mod, retries);
            cmd.handle = (mod.IoMod.Specialized as PWNRInterface).SendPowerMeterInfoRequest(cmd, new PWCommandResultHandler(ApiResultHandler), PWRequestPriority.Medium);
            cmd.Wait(3000);

            return cmd;
        }

        internal static Cmd RequestModuleClockInfoAndWait(Module mod, int retries)
        {
            // Modules with a PWNCInterface are asked for their RTC clock. All other PWNRInterface
            // modules are asked for the ordinary clock.
            if (!(mod.IoMod.Specialized is PWNRInterface)) return null;

            Cmd cmd;
            if (mod.IoMod.Specialized is PWNCInterface)
            {
                cmd = new Cmd("RTCClockInfo", mod, retries);
                cmd.handle = (mod.IoMod.Specialized as PWNCInterface).SendGetRTCClockInfoRequest(cmd, new PWCommandResultHandler(ApiResultHandler), PWRequestPriority.Medium);
            }
            else
            {
                cmd = new Cmd("ModuleClockInfo", mod, retries);
                cmd.handle = (mod.IoMod.Specialized as PWNRInterface).SendGetClockInfoRequest(cmd, new PWCommandResultHandler(ApiResultHandler), PWRequestPriority.Medium);
            }
            cmd.Wait(3000);

            return cmd;
        }

        internal static Cmd RequestModuleClockInfo(Module mod, int retries)
        {
            if (!(mod.IoMod.Specialized is PWNRInterface)) return null;

            Cmd cmd;
            if (mod.IoMod.Specialized is PWNCInterface)
            {
                cmd = new Cmd("RTCClockInfo", mod, retries);
                cmd.handle = (mod.IoMod.Specialized as PWNCInterface).SendGetRTCClockInfoRequest(cmd, new PWCommandResultHandler(ApiResultHandler), PWRequestPriority.Medium);
            }
            else
            {
                cmd = new Cmd("ModuleClockInfo", mod, retries);
                cmd.handle = (mod.IoMod.Specialized as PWNRInterface).SendGetClockInfoRequest(cmd, new PWCommandResultHandler(ApiResultHandler), PWRequestPriority.Medium);
            }

            return cmd;
        }

        internal static Cmd SwitchModule(Module mod, bool on, int retries)
        {
            if (!(mod.IoMod.Specialized is PWNRInterface)) return null;

            Cmd cmd = new Cmd("SwitchModule", mod, retries);
            cmd.handle = (mod.IoMod.Specialized as PWNRInterface).SendSetRelayPositionRequest(cmd, new PWCommandResultHandler(ApiResultHandler), PWRequestPriority.Critical, !on);

            return cmd;
        }

        internal static Cmd ResetModule(Module mod, int delay, int retries)
        {
            Core._status = string.Format("Requesting Reset for {0}", mod.Name);
            Cmd cmd = new Cmd("ResetModule", mod, retries);
            // delay is cast to a byte, so only 0 to 255 reach the module unchanged.
            cmd.handle = mod.IoMod.SendResetRequest(cmd, new PWCommandResultHandler(ApiResultHandler), PWRequestPriority.Medium, (byte)delay);

            return cmd;
        }

        internal static Cmd SetSleepBehaviour(Module mod, int retries, int awake, int interval)
        {
            Cmd cmd = new Cmd("SetSleepBehaviour", mod, retries);
            PWSleepyEndDeviceInterface sleepy = mod.IoMod.Specialized as PWSleepyEndDeviceInterface;
            if (sleepy == null) return null;
            // Returns null for modules that are not sleepy end devices. awake is cast to a byte,
            // so values above 255 wrap.
            cmd.handle = sleepy.SendSetSleepBehaviourRequest(cmd, new PWCommandResultHandler(ApiResultHandler), PWRequestPriority.High, (byte)awake, 1, 2);

            return cmd;
        }

        internal static bool ReadModuleLogAndWait(Module mod, int retries, int index, int timeoutsec)
        {
            Cmd cmd = ReadModuleLog(mod, retries, index);
            if (cmd == null) return true;   // not supported

            // Seconds are converted to milliseconds here; Wait then multiplies by retries + 1.
            cmd.Wait(timeoutsec * 1000);

            return cmd.IsSuccess;
        }

        internal static Cmd ReadModuleLog(Module mod, int retries, int index)
        {
            // Unknown, Scan and PanickeyFob modules, and any type numbered above Sense, have no
            // log to read and get null.
            if (mod.Type == (int)PWModuleType.Unknown || mod.Type == (int)PWModuleType.Scan || mod.Type == (int)PWModuleType.PanickeyFob || mod.Type > (int)PWModuleType.Sense)
                return null;

            if (index < 0)
            {
                Core._status = string.Format("Requesting ReadModuleLog for {0}: Negative index: start={1}", mod.Name, index);
                return null;
            }

            Core._status = string.Format("Requesting ReadModuleLog for {0}: start={1}", mod.Name, index);
            Cmd cmd = new Cmd("ReadModuleLog", mod, retries);
            if (mod.IoMod.Specialized is PWNRInterface)
            {
                // The index is the log address (32 bytes of flash each), as the module info gives it.
                cmd.handle = (mod.IoMod.Specialized as PWNRInterface).SendPowerMeterLogRequest(cmd, new PWCommandResultHandler(ApiResultHandler), PWRequestPriority.High, (ushort)index);
            }
            else if (mod.IoMod.Specialized is PWSenseInterface)
            {
                cmd.handle = (mod.IoMod.Specialized as PWSenseInterface).SendSenseLogRequest(cmd, new PWCommandResultHandler(ApiResultHandler), PWRequestPriority.High, (ushort)index);
            }
            else if (mod.IoMod.Specialized is PWScanInterface)
            {
                cmd.handle = (mod.IoMod.Specialized as PWScanInterface).SendScanLogRequest(cmd, new PWCommandResultHandler(ApiResultHandler), PWRequestPriority.High, (ushort)index);
            }
            else
            {
                return null;
            }
            return cmd;
        }

        internal static Cmd EraseModuleLog(Module mod, int retries)
        {
            if (!(mod.IoMod.Specialized is PWNRInterface)) return null;

            Core._status = string.Format("Requesting ModuleErase for {0}", mod.Name);
            Cmd cmd = new Cmd("ModuleLogErase", mod, retries);
            // The erase is sent as a set-year-month-and-flash-address request carrying the current
            // local time.
            cmd.handle = (mod.IoMod.Specialized as PWNRInterface).SendSetYearMonthAndFlashAddressRequest(cmd, new PWCommandResultHandler(ApiResultHandler), PWRequestPriority.Critical, new PWClockInfo(DateTime.Now), true);

            return cmd;
        }


        /// <summary>
        /// Modules waiting for an info request. Each module appears at most once.
        /// </summary>
        internal static Queue<Module> _requestInfoQueue = new Queue<Module>();

        internal static void RequestModuleInfo(PWModuleInterface iomod)
        {
            RequestModuleInfo(Module.Get(iomod));
        }

        internal static void RequestModuleInfo(Module mod)
        {
            // A module already queued is not queued again.
            if (_requestInfoQueue.Contains(mod)) return;

            _requestInfoQueue.Enqueue(mod);
        }


        /// <summary>
        /// Asks the network controller for its module table. Returns an empty list if the request
        /// does not succeed.
        /// </summary>
        internal static List<Module> RequestNodeList(PWNetworkInterface ionetw)
        {
            PWNCInterface ncInterface = ionetw.NCModule.Specialized as PWNCInterface;
            // try repeatedly
            Cmd cmd = new Cmd("NodeList", ionetw.NCModule, 5);
            cmd.handle = ncInterface.SendPopulateModulesRequest(cmd, new PWCommandResultHandler(ApiResultHandler), PWRequestPriority.Medium);

            List<Module> nodelist = new List< Module>();
            if (!cmd.Wait(60000))
                return nodelist;

            var popres = cmd.result.CommandResult as PWPopulateCommandResult;
            foreach (var item in popres.ModuleTable)
            {
                // The table values are MAC ids, which are resolved to the network's module
                // interfaces.
                PWModuleInterface iomod = ionetw.GetModuleByMacId(item.Value);
                nodelist.Add(Module.Get(iomod));
            }

            return nodelist;
        }
    }
}
