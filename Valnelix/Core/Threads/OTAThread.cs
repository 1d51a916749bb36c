/*
 * Runs firmware update work for one network at a time on a background thread, with each live
 * instance kept in a static map keyed by network. StartThread stops the network, fills the module
 * list and the shared module-to-FirmwareUpdate map, picks a stage and kicks the thread. The thread
 * body then calls one stage loop, which takes modules from to-do lists and calls the validate,
 * prepare, send, activate or reset helpers, putting failed modules back for another pass. Sleeping
 * modules are served only after PWIO_onSEDAwake has queued their update. Static accessors let
 * callers follow progress through the current-module queue, the left-to-do counter, the timeout
 * and the reopen flag.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Valnelix.Core;
using Valnelix.Core.Commands;
using Valnelix.Dal;
using Valnelix.IO;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.Util;
using System.IO;
using Valnelix.Net;
using System.Diagnostics;

namespace Valnelix.Core.Threads
{
    /// <summary>
    /// Each instance serves exactly one PWNetwork. Its constructor starts the thread, and the
    /// thread body registers the instance in _instances and removes it again when the chosen stage
    /// returns, so a network is listed only while its thread runs.
    /// </summary>
    public class OTAThread : PWThread
    {
        /// <summary>
        /// _ParameterizedThread handles VALIDATE, PREPARE, GET_LOGDATA, ACTIVATE, ACTIVATE_NC,
        /// ACTIVATE_SEDS and ACTIVATE_MC. RESET and REBUILD match no case, so a thread started with
        /// either only does its setup and cleanup. The aliases below share values with earlier
        /// members, so a switch treats an alias exactly like the member it equals.
        /// </summary>
        public enum OTASTAGE
        {
            VALIDATE,
            PREPARE,
            GET_LOGDATA,
            ACTIVATE,

            ACTIVATE_NC,
            ACTIVATE_SEDS,
            ACTIVATE_MC,

            RESET,
            REBUILD,

            // Names the update wizard's pages use.
            CheckFirmware = VALIDATE,
            SendFirmware = PREPARE,
            GET_STATUS = GET_LOGDATA,
            /// <summary>
            /// Equal to ACTIVATE_SEDS, so starting with it runs ActivateNodesThread over the IsSED
            /// modules only.
            /// </summary>
            ACTIVATE_END_DEVICES = ACTIVATE_SEDS,
            /// <summary>
            /// Equal to ACTIVATE, so starting with it runs ActivateNodesThread with SEDsOnly false,
            /// which covers the modules that are not IsSED.
            /// </summary>
            ACTIVATE_NON_ROUTERS = ACTIVATE
        }

        /// <summary>
        /// Set when a module interface can't be got, or when the port is closed or the stack is
        /// down. Every stage loop returns as soon as it sees the flag. The static
        /// NetworkNeedsReopend reports it once and then clears it.
        /// </summary>
        protected bool NetworkNeedsReopened { get; set; }
        /// <summary>
        /// Progress counter that the stage loops recompute from their list sizes plus any skipped
        /// count. It is read through GetModulesToLeftToDo, and ClearModulesToLeftToDo sets it to 0.
        /// </summary>
        protected int ModulesLeftToDo { get; set; }

        #region Static Methods
        //Start'Stop Thread for network
        private static Dictionary<PWNetwork, OTAThread> _instances = new Dictionary<PWNetwork, OTAThread>();
        /// <summary>
        /// Shared by all instances and all networks, keyed by module. A module stored with a null
        /// value belongs to the run but has no update, and GetUpdate returns null both for that and
        /// for a missing key. Entries are added or overwritten by StartThread, and nothing here
        /// removes them.
        /// </summary>
        private static Dictionary<PWModule, FirmwareUpdate> _updates = new Dictionary<PWModule, FirmwareUpdate>();
        /// <summary>
        /// Lets CreateThread subscribe PWIO_onSEDAwake only once, so each wake event is handled by
        /// a single handler however many threads are created.
        /// </summary>
        private static bool _awakeHandlerSet = false;

        #region Thread Access

        /// <summary>
        /// Holds the _instances lock throughout. It returns true only when an instance is
        /// registered and reports IsAlive. In every other case, including an exception during the
        /// lookup, it removes the network's entry, so a finished thread doesn't stay listed.
        /// </summary>
        public static bool IsThreadRunning(PWNetwork netw)
        {
            // Opruimen
            lock (_instances)
            {
                OTAThread thrd;
                try
                {
                    // Any exception here is swallowed and treated as "not running", which leads to
                    // the removal below.
                    if (_instances.TryGetValue(netw, out thrd) && thrd.IsAlive)
                        return true;
                }
                catch { }

                _instances.Remove(netw);
            }
            return false;
        }
        /// <summary>
        /// The second lookup runs after IsThreadRunning has released the lock, so the entry can be
        /// gone by then; this returns null in that case.
        /// </summary>
        internal static OTAThread GetThread(PWNetwork netw)
        {
            OTAThread thrd;


            if (IsThreadRunning(netw) && _instances.TryGetValue(netw, out thrd))
                return thrd;

            return null;
        }

        /// <summary>
        /// The wake handler is subscribed before the null check, so even a call with a null network
        /// installs it. The instance is only added to _instances once its thread body runs, so a
        /// network can still look "not running" right after this returns.
        /// </summary>
        private static OTAThread CreateThread(PWNetwork netw)
        {
            if (!_awakeHandlerSet)
            {
                PWIO.onSEDAwake += new PWIO.SEDAwakeHandler(PWIO_onSEDAwake);
                _awakeHandlerSet = true;
            }
            if (netw == null)
                return null;

            // Reuses the live instance instead of starting a second thread for the same network.
            if (!IsThreadRunning(netw))
                return new OTAThread(netw);
            else
                return GetThread(netw);
        }

        /// <summary>
        /// Acts only when a live instance is registered, and then calls the inherited Kick on it.
        /// </summary>
        public static void KickThread(PWNetwork netw)
        {
            if (IsThreadRunning(netw))
                _instances[netw].Kick();
        }

        /// <summary>
        /// Returns the last module that any helper marked, without consuming anything; null when
        /// the network has no running thread.
        /// </summary>
        public static PWModule CurrentModule(PWNetwork netw)
        {
            OTAThread thrd = GetThread(netw);
            return (thrd != null ? thrd._currentModule : null);
        }
        /// <summary>
        /// Unlike CurrentModule, this consumes one entry. The count is checked again inside the
        /// lock, so two callers can't both dequeue the last entry. The worker enqueues the same
        /// module many times during one transfer, so repeated results are normal.
        /// </summary>
        public static PWModule GetCurrentModule(PWNetwork netw)
        {
            OTAThread thrd = GetThread(netw);
            if (thrd != null && thrd._currentModules.Count > 0)
                lock (thrd._currentModules)
                    return thrd._currentModules.Count > 0 ? thrd._currentModules.Dequeue() : null;
            else
                return null;
        }
        /// <summary>
        /// Returns 0 when the network has no running thread, the same value a finished run reports.
        /// </summary>
        public static int GetModulesToLeftToDo(PWNetwork netw)
        {
            OTAThread thrd = GetThread(netw);
            return (thrd != null ? thrd.ModulesLeftToDo : 0);
        }
        public static void ClearModulesToLeftToDo(PWNetwork netw)
        {
            OTAThread thrd = GetThread(netw);
            if (thrd != null)
                thrd.ModulesLeftToDo = 0;
        }

        /// <summary>
        /// _threadTimeout starts at DateTime.MaxValue, so this stays false until a stage sets a
        /// deadline. For example, ValidateThread with 2 plain modules and 1 SED sets now + 2×30 +
        /// 90 = 150 seconds. No stage loop ends itself when the deadline passes; this method only
        /// reports it.
        /// </summary>
        public static bool HasTimedOut(PWNetwork netw)
        {
            OTAThread thrd = GetThread(netw);

            return (thrd != null) && DateTime.Now > thrd._threadTimeout;
        }

        /// <summary>
        /// Restores DateTime.MaxValue, so HasTimedOut reports false until a stage sets a new
        /// deadline.
        /// </summary>
        public static void ClearTimeout(PWNetwork netw)
        {
            OTAThread thrd = GetThread(netw);
            if (thrd != null)
                thrd._threadTimeout = DateTime.MaxValue;
        }

        /// <summary>
        /// Read-and-clear: each time the flag is set, this returns true for only one call.
        /// </summary>
        public static bool NetworkNeedsReopend(PWNetwork netw)
        {
            OTAThread thrd = GetThread(netw);
            if (thrd != null)
            {
                if (!thrd.NetworkNeedsReopened)
                    return false;
                thrd.NetworkNeedsReopened = false;
                return true;
            }
            return false;
        }
        #endregion

        #region OTAThread-Methods
        /// <summary>
        /// Puts the module's FirmwareUpdate in the failed state first, so any early return or
        /// exception leaves it failed. It then refreshes node info and sends OTA_VALIDATE, and
        /// returns the interface's ResidingImageTimestamp. It returns null when the MC is offline
        /// or anything throws.
        /// </summary>
        private static DateTime? CheckResidingImage(PWModule mod)
        {
            try
            {
                PWModuleInterface pwmodif = PWIO.GetInterface(mod);

                if (mod.FirmwareUpdate != null)
                    mod.FirmwareUpdate.ValidationFailed = true;

                // The body runs exactly once, because retry starts at 1 and the loop ends when it
                // reaches 0.
                for (int retry = 1; retry > 0; retry--)
                {
                    if (!mod.Network.MC.Online)
                        return null;

                    // With the stack up and Type above 1, the module's protocol is selected before
                    // the query. If the query fails, the network is switched to the negated MC
                    // protocol version, the same convention the other switches in this class use.
                    // SEDs get 1 as the query's last argument and other modules get 3.
                    if (PWCore.IsStackUp(mod.Network) && mod.Type > 1)
                    {
                        PWCore.SwitchProtocol(mod);
                        if (!QueryNodeThread.QueryNodeInfoDirect(mod, pwmodif, 5, mod.IsSED ? 1 : 3))
                            PWCore.SwitchProtocol(mod.Network, -mod.Network.MC.ProtocolMajorVersionNumber);
                    }
                    else
                        QueryNodeThread.QueryNodeInfoDirect(mod, pwmodif, 5, mod.IsSED ? 1 : 3);

                    // The validation request is sent only when LastInfoSeconds is at most 30.
                    // Otherwise ValidationFailed stays true and the timestamp returned is whatever
                    // the interface already held.
                    if (mod.LastInfoSeconds <= 30)
                    {

                        ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.OTA_VALIDATE, mod);
                        cmd.ApiHandle = pwmodif.SendEswImageValidationRequest(cmd, ApiCommand.ApiResultHandler);
                        cmd.Wait(15000);
                        if (mod.FirmwareUpdate != null)
                            mod.FirmwareUpdate.ValidationFailed = !cmd.IsSuccess;
                    }
                }
                // Callers compare this value, or the interface it came from, with
                // FirmwareUpdate.ImageTimeStamp to decide whether the image is in place.
                return pwmodif.ResidingImageTimestamp;

            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Rewrites ReadyForActivate on every call: true only when the interface holds a residing
        /// timestamp equal to the image's, and false otherwise. Callers rely on this reset as well
        /// as on the return value. A null interface sets the given thread's reopen flag and returns
        /// false.
        /// </summary>
        public static bool CompareResidingImage(OTAThread otathrd, PWModule mod, FirmwareUpdate fwup)
        {
            try
            {
                PWModuleInterface pwmodif = PWIO.GetInterface(mod);
                if (pwmodif == null)
                {
                    if (otathrd != null) otathrd.NetworkNeedsReopened = true;
                    return false;
                }
                // Example: with no residing timestamp the result is false, and with image and
                // residing timestamps both at the same instant it is true.
                fwup.ReadyForActivate =
                    pwmodif.ResidingImageTimestamp.HasValue && fwup.ImageTimeStamp == pwmodif.ResidingImageTimestamp.Value;
                // A module whose earlier attempt ended "failed" but that now holds the image is
                // shown as "prepared" again.
                if (fwup.ReadyForActivate && fwup.Phase == "failed")
                    fwup.Phase = "prepared";
                return fwup.ReadyForActivate;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Static form, usable with any PWThread or none. It returns true at once when the module
        /// is up to date, when the module already holds the image, or when the network-side
        /// interface holds it, checked once more after refreshing the MC. Otherwise it streams the
        /// image file with OTA_PREPARE, follows its progress and checks the MC again. It makes a
        /// single attempt, and its finally keeps FailedCount and the phase in step with the result.
        /// </summary>
        internal static bool PrepareImageAndWait(PWThread thrd, PWModule mod)
        {
            FirmwareUpdate fwup = mod.FirmwareUpdate as FirmwareUpdate;

            if (fwup == null)
                return false;

            OTAThread otathrd = thrd as OTAThread;

            bool success = false;
            try
            {
                // Set before the offline check, so the finally clears it on every exit, including
                // that early return.
                mod.Network.IsUpdatingFirmware = true;
                fwup.Progress = 0;
                fwup.Phase = "preparing";
                if (!mod.Network.MC.Online)
                    return false;

                PWModuleInterface pwmodif = PWIO.GetInterface(mod);

                // An up-to-date module needs neither an image nor activation, and counts as
                // success, so FailedCount drops back to 0.
                if (fwup.IsUpToDate)
                {
                    fwup.ReadyForActivate = fwup.NeedsImage = false;
                    return success = true;
                }

                if (CompareResidingImage(null, mod, fwup))
                    return success = true;

                // The cast NetworkInterface holds the image already on the network side. If its
                // timestamp matches, nothing is sent; otherwise the MC is re-queried once and
                // checked again before the transfer.
                if (((PWModuleInterface)pwmodif.NetworkInterface).ResidingImageTimestamp.HasValue && ((PWModuleInterface)pwmodif.NetworkInterface).ResidingImageTimestamp == fwup.ImageTimeStamp)
                    return success = true;
                CheckResidingImage(mod.Network.MC);
                if (((PWModuleInterface)pwmodif.NetworkInterface).ResidingImageTimestamp.HasValue && ((PWModuleInterface)pwmodif.NetworkInterface).ResidingImageTimestamp == fwup.ImageTimeStamp)
                    return success = true;

                FirmwareUpdate cordfwup;// true prepared a new image (for activation leftovers) and replaced one error situations can result in this...
                // The MC's ready flags and phase are cleared before the file is even opened, so
                // they stay cleared if this prepare later fails.
                if ((mod.Network.MC != mod) && _updates.TryGetValue(mod.Network.MC, out cordfwup) && cordfwup.ReadyForActivate)
                {
                    cordfwup.ReadyForReset = false;
                    cordfwup.ReadyForActivate = false;
                    cordfwup.Phase = "";
                }
                FileStream fs = null;

                // Runs at most one pass: retry < 1 allows a single attempt, and it is skipped when
                // a given thread has been asked to stop.
                for (int retry = 0; retry < 1 && (thrd == null || !thrd.ShouldStop); retry++)
                {
                    try
                    {
                        // A missing or locked file throws here. The catch ends the attempt, which
                        // leaves success false, and the inner finally closes whatever stream was
                        // opened.
                        fs = new FileStream(fwup.ImagePath, FileMode.Open, FileAccess.Read);
                        {
                            if (!fs.CanRead)
                                return success = false;

                            PWCore.SwitchProtocol(mod);
                            ApiCommand.CancelAll(mod.Network);
                            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.OTA_PREPARE, mod);
                            // The request goes through NetworkInterface, not the module's own
                            // interface, and is given the open stream. The stream is closed only
                            // in the finally, after the polling below has finished.
                            cmd.ApiHandle = pwmodif.NetworkInterface.SendEswImagePrepareRequest(cmd, ApiCommand.ApiResultHandler, fs);
                            cmd.Wait(5000);

                            PWCommandResultEventArgs stat;
                            // Polls every 500 ms until the request queue no longer knows the
                            // handle or the command finishes.
                            while ((stat = PWRequestQueueManager.GetRequestStatus(cmd.ApiHandle)) != null)
                            {
                                // Example: with PartCount 40 and PartIndex 9, Progress = round(100
                                // / 40 × 10) = 25; the last part gives 100.
                                fwup.Progress = (int)Math.Round((100D / stat.PartCount * (stat.PartIndex + 1D)), 0);
                                if (otathrd != null)
                                {
                                    // Enqueued on every poll, so callers of GetCurrentModule keep
                                    // seeing this module while the transfer runs.
                                    lock (otathrd._currentModules) otathrd._currentModules.Enqueue(mod);
                                    otathrd._currentModule = mod;
                                }

                                cmd.Wait(500);
                                if (cmd.IsFinished) break;
                            }
                            fwup.Progress = 100;
                            // On success the MC's timestamp is refreshed, and the MC interface is
                            // compared with this update. That comparison also sets this update's
                            // ReadyForActivate.
                            if (cmd.IsSuccess)
                            {
                                CheckResidingImage(mod.Network.MC);
                                if (CompareResidingImage(null, mod.Network.MC, fwup))
                                    return success = true;
                            }
                            else
                                pwmodif.NetworkInterface.ClearStickModus();
                            // check timestamp if send
                            for (int i = 0; !QueryNodeThread.QueryNodeDirect(mod.Network.MC, 4, 1) && i < 10; i++)
                                ApiCommand.CancelAll(mod.Network);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        if (fs != null)
                            fs.Close();
                    }
                }
            }
            finally
            {
                // Runs on every exit, including the early returns inside the try.
                mod.Network.IsUpdatingFirmware = false;
                // Every failed call adds one and a success resets to 0. Example: fail, fail,
                // succeed gives 1, 2, 0.
                fwup.FailedCount = success ? 0 : fwup.FailedCount + 1;
                fwup.Progress = 100;
                // With no thread the phase is not updated here and stays "preparing", as set
                // above.
                if (thrd != null)
                    SetPhase(otathrd, fwup, success ? "prepared" : "failed");
            }

            // Reached only when the single attempt failed, because every successful path returns
            // inside the try.
            return false;
        }
        /// <summary>
        /// Unlike the direct Enqueue calls elsewhere, this adds the module to the queue only when
        /// it isn't already queued. It still marks the module as current, and with a null thread it
        /// only sets the phase text.
        /// </summary>
        public static void SetPhase(OTAThread thrd, FirmwareUpdate fwup, string phase)
        {
            fwup.Phase = phase;
            if (thrd!= null)
            {
                lock (thrd._currentModules)
                if(!thrd._currentModules.Contains(fwup.Module))
                thrd._currentModules.Enqueue(fwup.Module);
                thrd._currentModule = fwup.Module;
            }
        }
        /// <summary>
        /// Requires the network-side interface to already hold this image, as left by
        /// PrepareImageAndWait; otherwise it returns false without sending. It then runs up to 3
        /// rounds, each of which reaches the module, sends OTA_SEND, follows its progress and
        /// revalidates. It returns true once ReadyForActivate is set.
        /// </summary>
        public static bool SendImageAndWait(PWThread thrd, PWModule mod)
        {
            FirmwareUpdate fwup = mod.FirmwareUpdate as FirmwareUpdate;

            if (fwup == null)
                return false;

            OTAThread otathrd = thrd as OTAThread;
            try
            {
                mod.Network.IsUpdatingFirmware = true;
                if (!mod.Network.MC.Online)
                    return false;

                PWModuleInterface pwmodif = PWIO.GetInterface(mod);
                if (otathrd != null)
                {
                    lock (otathrd._currentModules) otathrd._currentModules.Enqueue(mod);
                    otathrd._currentModule = mod;
                }
                // A module that already holds the image is done without a transfer.
                if (CompareResidingImage(otathrd, mod, fwup))
                    return true;


                try
                {
                    // This is the precondition named above: no matching image on the network side
                    // means there is nothing to send.
                    if (!(((PWModuleInterface)pwmodif.NetworkInterface).ResidingImageTimestamp.HasValue && ((PWModuleInterface)pwmodif.NetworkInterface).ResidingImageTimestamp == fwup.ImageTimeStamp))
                        return false;

                    FirmwareUpdate cordfwup;
                    // Unlike the prepare path, the MC's ReadyForActivate is cleared here whatever
                    // its current value.
                    if ((mod.Network.MC != mod) && _updates.TryGetValue(mod.Network.MC, out cordfwup))
                    {                       
                        cordfwup.ReadyForActivate = false;
                        SetPhase(otathrd, cordfwup, "");
                    }

                    for (int retry = 0; retry < 3 && (thrd == null || !thrd.ShouldStop); retry++)
                    {
                        try
                        {
                            fwup.Progress = 0;
                            SetPhase(otathrd, fwup, "sending");
                            // SEDs get one probe and other modules get five. Each probe first
                            // switches to the module's negated protocol version when it differs
                            // from the MC's, and a successful info query ends the probing.
                            // Example: a non-SED on a different version that never answers costs
                            // up to 5 × 20 s = 100 s of sleeps alone.
                            for (int proupgrade = 0; proupgrade < (mod.IsSED ? 1 : 5) && (thrd == null || !thrd.ShouldStop); proupgrade++)
                            {
                                if (mod.ProtocolMajorVersionNumber != mod.Network.MC.ProtocolMajorVersionNumber)
                                    PWCore.SwitchProtocol(mod.Network, -mod.ProtocolMajorVersionNumber);

                                if (QueryNodeThread.QueryNodeInfoDirect(mod, pwmodif, 5, 1))
                                    break;
                                // A SED not seen for more than 120 seconds fails the whole call at
                                // once, with no further rounds.
                                if (mod.IsSED && mod.LastSeenSeconds > 120)
                                {
                                    SetPhase(otathrd, fwup, "failed");
                                    return false;
                                }

                                // After a failed query on a differing version, the network goes
                                // back to the MC's version, joining is allowed and the thread
                                // sleeps 20 seconds before the next probe.
                                if (mod.ProtocolMajorVersionNumber != mod.Network.MC.ProtocolMajorVersionNumber)
                                {
                                    PWCore.SwitchProtocol(mod.Network, -mod.Network.MC.ProtocolMajorVersionNumber);
                                    PWIO.SendAllowModulesToJoinRequest(mod.Network, true);
                                    Thread.Sleep(20000);
                                }

                            }

                            // Info older than 20 seconds after probing counts as unreachable. The
                            // round is marked failed and waits 10 s, and continue skips the
                            // 5-second pause at the end of the round.
                            if (mod.LastInfoSeconds > 20)
                            {
                                SetPhase(otathrd, fwup, "failed");
                                Thread.Sleep(10000);
                                continue;
                            }
                            // SEDs get a 1-second pause before the send; the instance version
                            // waits 5 seconds instead.
                            if (mod.IsSED)
                                Thread.Sleep(1000);

                            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.OTA_SEND, mod);
                            cmd.ApiHandle = pwmodif.SendEswImageSendRequest(cmd, ApiCommand.ApiResultHandler);
                            // Waits up to 10 s first, then every 500 ms. Progress is copied only
                            // when positive, so it never drops back to 0 while the command runs.
                            // The loop also ends when the queue no longer has a status for the
                            // handle.
                            cmd.Wait(10000);
                            while (!cmd.IsFinished)
                            {
                                if (cmd.Progress > 0)
                                    fwup.Progress = (int)cmd.Progress;

                                PWCommandResultEventArgs stat;
                                if ((stat = PWRequestQueueManager.GetRequestStatus(cmd.ApiHandle)) == null)
                                    break;
                                if (otathrd != null)
                                {
                                    lock (otathrd._currentModules) otathrd._currentModules.Enqueue(mod);
                                    otathrd._currentModule = mod;
                                }
                                cmd.Wait(500);
                            }

                            fwup.Progress = 100;
                            // A failed send waits 5 s, and a successful one resets FailedCount.
                            // Both then revalidate through the static overload with no thread,
                            // which is what sets ReadyForActivate.
                            if (!cmd.IsSuccess)
                                Thread.Sleep(5000);
                            else
                                fwup.FailedCount = 0;

                            // Passes null as the thread, so its phase changes don't touch any
                            // instance's current-module queue.
                            ValidateImageAndWait(null, mod);

                            if (fwup.ReadyForActivate)
                                return true;

                        }
                        catch (Exception ex)
                        {
                            // While the thread is running, errors are traced and the next round
                            // follows. Once a stop is requested, the round loop is left.
                            if (thrd == null || !thrd.ShouldStop)
                                Trace.WriteLine(string.Format("SendImageAndWait error: {0}", ex.Message));
                            else
                                break;
                        }
                        // 5-second pause between rounds.
                        Thread.Sleep(5000);
                    }
                }
                catch (Exception ex)
                {
                    if (thrd == null || !thrd.ShouldStop)
                        Trace.WriteLine(string.Format("SendImageAndWait error: {0}", ex.Message));
                }
                return false;
            }
            finally
            {
                mod.Network.IsUpdatingFirmware = false;
                // The phase is chosen before FailedCount is updated. A SED whose FailedCount is
                // still 0, for example right after a successful send, shows "waiting"; anything
                // else not ready shows "failed". Example: a SED sent successfully but not yet
                // matching shows "waiting", and its FailedCount then becomes 1.
                SetPhase(otathrd, fwup, fwup.ReadyForActivate ? "prepared" : ((mod.IsSED && fwup.FailedCount == 0) ? "waiting" : "failed"));
                fwup.FailedCount = fwup.ReadyForActivate ? 0 : fwup.FailedCount + 1;
                fwup.Progress = 100;
                if (otathrd != null)
                {
                    lock (otathrd._currentModules) otathrd._currentModules.Enqueue(mod);
                    otathrd._currentModule = mod;
                }
            }
        }

        /// <summary>
        /// The MC-offline and up-to-date checks sit before the try, so those exits leave phase,
        /// progress and flags untouched. A residing timestamp that is known but different returns
        /// false without querying. Only an unknown timestamp leads to a fresh check through
        /// CheckResidingImage and a second comparison. The finally recomputes NeedsImage.
        /// </summary>
        public static bool ValidateImageAndWait(PWThread thrd, PWModule mod)
        {
            FirmwareUpdate fwup = mod.FirmwareUpdate as FirmwareUpdate;

            if (fwup == null)
                return false;

            OTAThread otathrd = thrd as OTAThread;

            // The result is false while the MC is offline, so nothing can be validated until it is
            // reachable again.
            if (!mod.Network.MC.Online)
                return false;

            if (fwup.IsUpToDate)
                return true;

            try
            {
                mod.Network.IsUpdatingFirmware = true;
                fwup.Progress = 0;
                SetPhase(otathrd, fwup, "checking");

                PWModuleInterface pwmodif = PWIO.GetInterface(mod);
                if (pwmodif == null)
                {
                    if (otathrd != null) otathrd.NetworkNeedsReopened = true;
                    return false;
                }
                if (CompareResidingImage(otathrd, mod, fwup))
                    return true;

                // A known mismatch is final for this call; only a missing timestamp is worth
                // asking the module for.
                if (pwmodif.ResidingImageTimestamp.HasValue)
                    return false;

                // An offline module gets one node-info query first (1 for SEDs, 3 otherwise as the
                // last argument), and a failed query ends the call with false.
                if (!mod.Online)
                    if (!QueryNodeThread.QueryNodeInfoDirect(mod, 5, mod.IsSED ? 1 : 3)) return false;

                // Stores the freshly read timestamp on the module; it is null when the MC is
                // offline or the check threw.
                mod.ImageTimestamp = CheckResidingImage(mod);

                if (CompareResidingImage(otathrd, mod, fwup))
                    return true;

                if (pwmodif.ResidingImageTimestamp.HasValue)
                    Trace.WriteLine(string.Format("Timestamp did not match: {0} {1} != {2} {3}",
                        pwmodif.ResidingImageTimestamp.Value.ToShortDateString(), pwmodif.ResidingImageTimestamp.Value.ToLongTimeString(),
                        fwup.ImageTimeStamp.Value.ToShortDateString(), fwup.ImageTimeStamp.Value.ToLongTimeString()));
                else Trace.WriteLine("Timestamp not valid");

                return false;


            }
            finally
            {
                mod.Network.IsUpdatingFirmware = false;
                fwup.Progress = 100;
                if (fwup.ReadyForActivate)
                    SetPhase(otathrd, fwup, "prepared");
                else
                    SetPhase(otathrd, fwup, "");
                // Example: not up to date and not ready gives NeedsImage true; ready or up to date
                // gives false.
                fwup.NeedsImage = !fwup.IsUpToDate && !fwup.ReadyForActivate;
            }
        }

        /// <summary>
        /// Instance counterpart of the static SetPhase, taking the module explicitly and always
        /// using this thread's queue.
        /// </summary>
        public void SetPhase(PWModule mod, FirmwareUpdate fwup, string phase)
        {
            fwup.Phase = phase;
            lock (_currentModules) if (!_currentModules.Contains(mod)) _currentModules.Enqueue(mod);
            _currentModule = mod;
        }

        /// <summary>
        /// Stops the network, creates or reuses its thread and sets the stage, then fills _modules
        /// and _updates under the _modules lock. The thread body sleeps and waits before it reads
        /// the stage and the modules. The return value depends on the thread body having registered
        /// itself by the time IsThreadRunning is called.
        /// </summary>
        public static bool StartThread(PWNetwork netw, List<PWModule> modules, Dictionary<PWModule, FirmwareUpdate> updates, OTASTAGE stage)
        {
            try
            {
                PWCore.StopNetwork(netw);
                OTAThread thrd = CreateThread(netw);
                if (thrd == null)
                    return false;

                // Set after the constructor has already started the thread, which reads _stage
                // only after its start-up delay.
                thrd._stage = stage;

                lock (thrd._modules)
                {
                    if (modules != null)
                    {
                        // Iterates over a copy, so later changes to the caller's list don't affect
                        // this loop.
                        modules = new List<PWModule>(modules);

                        List<PWModule> sleepingmods = new List<PWModule>();

                        foreach (PWModule mod in modules)
                        {
                            if (mod.Network == netw)
                            {
                                if (updates != null)
                                {

                                    FirmwareUpdate fwup;
                                    lock (_updates)
                                    {// add new ones with null value 
                                        // A supplied update overwrites any earlier entry. A module
                                        // without one is stored with null, so every stage skips it
                                        // even though it may stay in _modules.
                                        if (updates.TryGetValue(mod, out fwup))
                                        {
                                            _updates[mod] = fwup;
                                            // Already activated or reset: the update is recorded,
                                            // but the module is not added to the work list.
                                            if (fwup.IsActivated || fwup.IsReset)
                                                continue;
                                        }
                                        else
                                            _updates[mod] = null;
                                    }
                                }
                                if (!thrd._modules.Contains(mod))
                                {
                                    // SEDs are added whatever their Type, while other modules need
                                    // Type above 1. The NC and MC are added separately below.
                                    if (mod.IsSED)
                                        sleepingmods.Add(mod);
                                    else if (mod.Type > 1)
                                        thrd._modules.Add(mod);
                                }
                            }
                        }
                        // SEDs go after the plain modules, so the stage loops reach every module
                        // that is awake before the sleeping ones.
                        thrd._modules.AddRange(sleepingmods);

                        // The NC joins only while the stack is up. Unlike the loop above, its
                        // existing _updates entry is kept rather than overwritten.
                        if (PWCore.IsStackUp(netw))
                        {
                            if (!thrd._modules.Contains(netw.NC))
                                thrd._modules.Add(netw.NC);
                            lock (_updates)
                            {
                                if (!_updates.ContainsKey(netw.NC))
                                    _updates[netw.NC] = updates != null && updates.ContainsKey(netw.NC) ?updates[netw.NC] : null ;
                            }
                        }
                        // The MC is always appended last, after the NC, and its update entry is
                        // likewise kept if already present.
                        if (!thrd._modules.Contains(netw.MC))
                            thrd._modules.Add(netw.MC);

                        lock (_updates)
                        {
                            if (!_updates.ContainsKey(netw.MC))
                                _updates[netw.MC] = updates != null && updates.ContainsKey(netw.MC) ? updates[netw.MC] : null;
                        }
                    }
                }

                thrd.Kick();
                // The result is false when the thread has not registered itself yet, or when it
                // has already ended.
                return IsThreadRunning(netw);
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// The thread body's finally removes the instance from _instances once the running stage
        /// returns.
        /// </summary>
        public static void StopThread(PWNetwork netw)
        {
            OTAThread thrd = GetThread(netw);
            if (thrd != null)
                thrd.Stop();
        }

        /// <summary>
        /// Kicks every registered thread while holding the _instances lock, so none is added or
        /// removed during the loop.
        /// </summary>
        public static void KickThreads()
        {
            lock (_instances)
            {
                foreach (OTAThread thrd in _instances.Values)
                    thrd.Kick();
            }
        }
        #endregion

        #endregion
        //member

        PWNetwork _network;
        /// <summary>
        /// Last module a helper marked; read by CurrentModule without consuming it.
        /// </summary>
        PWModule _currentModule;
        /// <summary>
        /// Set by StartThread and read once, when the thread body chooses its stage loop.
        /// </summary>
        OTASTAGE _stage;
        /// <summary>
        /// Resume point for KeepNodesOnline. When set, its scan skips modules until it reaches this
        /// one.
        /// </summary>
        PWModule _lastmod;
        /// <summary>
        /// Order after StartThread: plain modules, then SEDs, then the NC when the stack is up,
        /// then the MC. StartThread and the stage setup scans lock it.
        /// </summary>
        List<PWModule> _modules = new List<PWModule>();
        /// <summary>
        /// Filled on every progress step, often with repeats, and drained one entry at a time by
        /// GetCurrentModule. Every access takes its lock.
        /// </summary>
        Queue<PWModule> _currentModules = new Queue<PWModule>();
        DateTime _threadStartTime = DateTime.MinValue;
        /// <summary>
        /// Deadline set by each stage from its list sizes and reported by HasTimedOut.
        /// </summary>
        DateTime _threadTimeout = DateTime.MaxValue;
        /// <summary>
        /// Filled from the wake event by PWIO_onSEDAwake, with no duplicates, and drained by the
        /// stage loops. Those are the only places SED work gets started.
        /// </summary>
        Queue<FirmwareUpdate> _awakesedupdates = new Queue<FirmwareUpdate>();

        #region Thread

        /// <summary>
        /// A network that is already registered gets no new thread. Otherwise the inherited trigger
        /// is reset and the thread starts with the network packed in a one-element array, which the
        /// thread body unpacks.
        /// </summary>
        private OTAThread(PWNetwork netw)
        {
            if (_instances.ContainsKey(netw))
                return;
            _network = netw;
            _threadTrigger.Reset();
            Start(new object[] { netw });
        }

        /// <summary>
        /// Registers the instance, quiets other network activity, waits, prepares the sending mode
        /// and protocol, runs one stage loop and unregisters in the finally. Exceptions from the
        /// stage are logged unless a stop was requested.
        /// </summary>
        protected override void _ParameterizedThread(object data)
        {
            // Any other start argument ends the thread before it is registered.
            if (!(data is object[]) || ((object[])data).Length != 1)
                return;
            // Lowest priority, because these loops spend most of their time sleeping and waiting
            // on commands.
            _thread.Priority = ThreadPriority.Lowest;
            _threadStartTime = DateTime.Now;

            PWNetwork netw = (PWNetwork)((object[])data)[0];
            // A network whose Id is 0 gets no work; the thread returns before registering, so it
            // is never listed as running.
            if (netw.Id == 0) return;

            // Replaces any stale entry for the same network with this instance.
            lock (_instances)
            {
                _instances.Remove(netw);
                _instances.Add(netw, this);
            }

            // Node-info polling for this network is stopped and the cached storage is flushed
            // before any update traffic starts.
            NodeInfoThread.StopThread(netw);
            // remove other cached presentation
            PWClassObject.FlushStorageCache(string.Format("OTAThread.Start('{0}')", netw.Name));

            // Sleeps 5 s, then waits up to 10 s through the inherited Wait. StartThread fills the
            // stage and the modules meanwhile.
            Thread.Sleep(5000);
            this.Wait(10000);

            PWNetworkInterface netwif = PWIO.GetInterface(netw);


            try
            {
                PWCore.dbgWrite("Starting OTAThread for {0}", netw.Name);
                // Every stage starts in normal sending mode on the NC's protocol, with joining
                // turned off.
                netwif.SetSendingMode(PWSendingMode.NORMAL);
                PWCore.SwitchProtocol(netw.NC);
                PWIO.SendAllowModulesToJoinRequest(netw, false);

                // RESET and REBUILD have no case here, so for them the thread goes straight to its
                // finally.
                switch (_stage)
                {
                    case OTASTAGE.VALIDATE:
                        ValidateThread(netw);
                        break;
                    case OTASTAGE.PREPARE:
                        UpdateThread(netw);
                        break;
                    case OTASTAGE.GET_LOGDATA:
                        GetLogDataThread(netw);
                        break;
                    case OTASTAGE.ACTIVATE_SEDS:
                        ActivateSEDsThread(netw);
                        break;
                    case OTASTAGE.ACTIVATE:
                        ActivateNRsThread(netw);
                        break;
                    case OTASTAGE.ACTIVATE_NC:
                        ActivateNCThread(netw);
                        break;
                    case OTASTAGE.ACTIVATE_MC:
                        ActivateMCThread(netw);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors raised while stopping are not logged.
                if (!_stopThread)
                    PWCore.dbgWrite("Exception in OTAThread[{0}] {1} - {2}", netw, ex.Message, ex.StackTrace);
            }
            finally
            {
                PWCore.dbgWrite("Ending OTAThread {0}", netw.Name);
                // Unregisters first, then switches back to the MC's protocol and flushes the cache
                // again. This runs for every stage, including the ones that do nothing.
                lock (_instances)
                    _instances.Remove(netw);

                PWCore.SwitchProtocol(netw.MC);
                PWClassObject.FlushStorageCache(string.Format("OTAThread.Finish('{0}')", netw.Name));
            }
        }
        #endregion

        #region OTAThread(private) Methods

        /// <summary>
        /// Splits the modules whose update is not up to date into plain modules and SEDs. Each pass
        /// keeps nodes reachable, validates every SED that has just woken, then validates one plain
        /// module. Modules that fail go to the end of their list. The loops end only when both
        /// lists are empty, a stop is requested or the network needs reopening.
        /// </summary>
        private void ValidateThread(PWNetwork netw)
        {
            List<FirmwareUpdate> motodo = new List<FirmwareUpdate>(_modules.Count);
            List<FirmwareUpdate> sedtodo = new List<FirmwareUpdate>(_modules.Count);
            ModulesLeftToDo = 0;

            lock (_modules)
            {
                foreach (PWModule mod in _modules)
                {
                    FirmwareUpdate fwup = GetUpdate(mod);
                    if (fwup != null)
                    {
                        fwup.FailedCount = 0;
                        if (!fwup.IsUpToDate)
                        {
                            if (mod.IsSED)
                                sedtodo.Add(fwup);
                            else
                                motodo.Add(fwup);
                        }
                    }
                }
            }
            // 30 seconds per plain module and 90 per SED. Example: 4 plain and 2 SEDs give 120 +
            // 180 = 300 seconds.
            _threadTimeout = DateTime.Now.AddSeconds(motodo.Count * 30 + sedtodo.Count * 90);

            // The outer and inner loops share their condition. The outer one only adds a 200 ms
            // pause and refreshes the counter.
            while (!_stopThread && (motodo.Count > 0 || sedtodo.Count > 0))
            {
                while (!_stopThread && (motodo.Count > 0 || sedtodo.Count > 0))
                {
                    if (NetworkNeedsReopened)
                        return;
                    KeepNodesOnline(netw, false);
                    Thread.Sleep(500);

                    // SEDs are validated only through wake entries, so a SED that never wakes
                    // keeps both loops running.
                    while (!_stopThread && (sedtodo.Count > 0 && _awakesedupdates.Count > 0))
                    {
                        if (NetworkNeedsReopened)
                            return;
                        ModulesLeftToDo = motodo.Count + sedtodo.Count;

                        FirmwareUpdate fwup;
                        lock (_awakesedupdates) fwup = _awakesedupdates.Dequeue();
                        // Wake entries older than 2 seconds are dropped, and the SED waits for its
                        // next wake. A failed validation puts it back at the end of sedtodo.
                        if (fwup.Module.LastSeenSeconds <= 2 && sedtodo.Remove(fwup))
                            if (!ValidateImageAndWait(fwup))
                                sedtodo.Add(fwup);
                    }

                    ModulesLeftToDo = motodo.Count + sedtodo.Count;

                    // Only one plain module per pass, so woken SEDs are served between plain
                    // modules instead of waiting for all of them.
                    if (motodo.Count > 0)
                    {
                        FirmwareUpdate fwup = motodo[0];
                        motodo.Remove(fwup);
                        if (!ValidateImageAndWait(fwup))
                            motodo.Add(fwup);
                    }
                }
                ModulesLeftToDo = motodo.Count + sedtodo.Count;
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Sorts the updates that are not up to date: more than 4 boot-load aborts marks them
        /// failed and leaves them out, Type below 2 without ready flags only raises skipped, and
        /// the rest go to a SED or plain list. Passes validate, prepare and send every plain
        /// module, then every woken SED, until both lists are empty. Afterwards the NC is prepared
        /// and sent, and the MC only prepared, each with up to 3 attempts.
        /// </summary>
        private void UpdateThread(PWNetwork netw)
        {
            List<FirmwareUpdate> motodo = new List<FirmwareUpdate>(_modules.Count);
            List<FirmwareUpdate> sedtodo = new List<FirmwareUpdate>(_modules.Count);

            List<FirmwareUpdate> moretry = new List<FirmwareUpdate>(_modules.Count);
            // Waits up to 5 seconds before reading _modules.
            this.Wait(5000);
            int skipped = 0;
            ModulesLeftToDo = 0;

            lock (_modules)
            {
                foreach (PWModule mod in _modules)
                {
                    FirmwareUpdate fwup = GetUpdate(mod);
                    if (fwup != null)
                    {
                        fwup = GetUpdate(mod);
                        fwup.FailedCount = 0;
                        if (!fwup.IsUpToDate)
                        {
                            // Type-below-2 modules that already carry a ready flag fall through to
                            // the lists below, and the pruning step then removes them.
                            if (fwup.BootLoadAbortCount > 4)
                                fwup.Phase = "failed";
                            else if (mod.Type < 2 && !fwup.ReadyForActivate && !fwup.ReadyForReset)
                                skipped++;
                            else if (mod.IsSED)
                                sedtodo.Add(fwup);
                            else
                                motodo.Add(fwup);
                        }
                    }
                }
            }
            // 360 seconds, plus 300 per plain module and 600 per SED. Example: 3 plain and 1 SED
            // give 360 + 900 + 600 = 1860 seconds.
            _threadTimeout = DateTime.Now.AddSeconds(360 + motodo.Count * 300 + sedtodo.Count * 600);
            {    // by Protocol
                // Each pass rechecks that the interface exists, its port is open and its stack is
                // up. If not, the reopen flag is set and the stage ends.
                while (!_stopThread && (motodo.Count > 0 || sedtodo.Count > 0))
                {
                    if (NetworkNeedsReopened)
                        return;

                    PWNetworkInterface netwif = PWIO.GetInterface(netw);

                    if (netwif == null || !netwif.IsPortOpen || !netwif.StackIsUp)
                    {
                        NetworkNeedsReopened = true;
                        return;
                    }

                    KeepNodesOnline(netw, false);
                    Thread.Sleep(500);
                    // Removes modules that are already ready. The index moves on only when nothing
                    // was removed, so no entry is skipped.
                    for (int l = 0; l < motodo.Count; )
                    {
                        FirmwareUpdate fwup = motodo[l];
                        if (fwup.ReadyForReset || fwup.ReadyForActivate)
                            motodo.Remove(fwup);
                        else 
                            l++;
                    }
                    ModulesLeftToDo = skipped + motodo.Count + sedtodo.Count;
                    // Each plain module is taken once per pass. One that fails to prepare or send
                    // goes to moretry while it has fewer than 5 boot-load aborts, so a module with
                    // 5 or more drops out.
                    while (!_stopThread && motodo.Count > 0)
                    {
                        if (NetworkNeedsReopened)
                            return;
                        netwif = PWIO.GetInterface(netw);

                        if (netwif == null || !netwif.IsPortOpen || !netwif.StackIsUp)
                        {
                            NetworkNeedsReopened = true;
                            return;
                        }

                        ModulesLeftToDo = skipped + motodo.Count + sedtodo.Count + moretry.Count;
                        FirmwareUpdate fwup = motodo[0];
                        motodo.Remove(fwup);
                        KeepNodesOnline(netw, false);
                        if (!(fwup.ReadyForReset || fwup.ReadyForActivate))
                        {    // ReadyForActivate
                            DateTime starttime = DateTime.Now;
                            // Validation first, so a module that already holds the image skips
                            // prepare and send.
                            ValidateImageAndWait(fwup);

                            if (!fwup.ReadyForActivate)
                                if (!PrepareImageAndWait(fwup) || !SendImageAndWait(fwup))
                                    if (fwup.BootLoadAbortCount < 5) moretry.Add(fwup);
                            fwup.Duration = DateTime.Now.Subtract(starttime);
                        }
                    }
                    // Failed modules rejoin only after the drain, so each gets a single attempt
                    // per pass.
                    if (moretry.Count > 0)
                    {
                        motodo.AddRange(moretry);
                        moretry.Clear();
                    }

                    // Removes SEDs that are ready, showing a previous "failed" as "prepared".
                    for (int l = 0; l < sedtodo.Count; )
                    {
                        FirmwareUpdate fwup = sedtodo[l];
                        if (fwup.ReadyForReset || fwup.ReadyForActivate)
                        {
                            if (fwup.Phase == "failed")
                                fwup.Phase = "prepared";
                            sedtodo.Remove(fwup);
                        }
                        else
                            l++;
                    }
                    ModulesLeftToDo = skipped + motodo.Count + sedtodo.Count;
                    // Runs only while wake entries are waiting. A failed SED goes straight back
                    // into sedtodo and needs another wake before it is tried again.
                    while (sedtodo.Count > 0 && _awakesedupdates.Count > 0)
                    {
                        ModulesLeftToDo = skipped + motodo.Count + sedtodo.Count + moretry.Count;
                        FirmwareUpdate fwup;
                        lock (_awakesedupdates) fwup = _awakesedupdates.Dequeue();
                        // The entry is used only when the module was seen within 20 seconds and is
                        // still listed; older entries are dropped.
                        if (fwup.Module.LastSeenSeconds <= 20 && sedtodo.Remove(fwup))
                        {
                            if (fwup.ReadyForReset || fwup.ReadyForActivate)
                                continue;
                            DateTime starttime = DateTime.Now;
                            ValidateImageAndWait(fwup);
                            if(!fwup.ReadyForActivate)
                                if (!PrepareImageAndWait(fwup) || !SendImageAndWait(fwup))
                                    if (fwup.BootLoadAbortCount < 5)
                                        sedtodo.Add(fwup);
                            fwup.Duration = DateTime.Now.Subtract(starttime);
                            KeepNodesOnline(netw, false);
                            Thread.Sleep(100);
                        }
                    }
                    // Clears the command queue at the end of every pass.
                    ApiCommand.CancelAll(netw);
                }
                {    // coord  next prot
                    // Runs after the loop whether it ended by emptying the lists or by a stop
                    // request; the returns above skip it. The NC is prepared and sent, and a
                    // success with fewer than 5 boot-load aborts lowers skipped.
                    FirmwareUpdate fwup = GetUpdate(netw.NC);
                    {
                        if (fwup != null && !fwup.IsUpToDate && !fwup.ReadyForReset && !fwup.ReadyForActivate)
                        {
                            KeepNodesOnline(netw, false);

                            ModulesLeftToDo = skipped + motodo.Count + sedtodo.Count + moretry.Count;
                            // Up to 3 attempts; a failed send is retried only if the next prepare
                            // also succeeds.
                            for (int l = 0; l < 3; l++)
                                if (PrepareImageAndWait(fwup))
                                    if (SendImageAndWait(fwup) && fwup.BootLoadAbortCount < 5)
                                    {
                                        skipped--;
                                        break;
                                    }
                        }
                        // coord  next prot
                        ModulesLeftToDo = skipped + motodo.Count + sedtodo.Count + moretry.Count;
                        {
                            // The MC is only prepared, not sent; the first successful prepare
                            // lowers skipped by one.
                            FirmwareUpdate cfwup = GetUpdate(netw.MC);
                            {
                                if (cfwup != null && !cfwup.IsUpToDate && !cfwup.ReadyForReset && !cfwup.ReadyForActivate)
                                {
                                    ModulesLeftToDo = skipped + motodo.Count + sedtodo.Count + moretry.Count;
                                    for (int l = 0; l < 3; l++)
                                        if (PrepareImageAndWait(cfwup))
                                        {
                                            skipped--;
                                            break;
                                        }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ACTIVATE_SEDS entry: the same node loop restricted to IsSED modules.
        /// </summary>
        private void ActivateSEDsThread(PWNetwork netw)
        {
            ActivateNodesThread(netw, true);
        }

        /// <summary>
        /// ACTIVATE entry: the same node loop for the modules that are not IsSED.
        /// </summary>
        private void ActivateNRsThread(PWNetwork netw)
        {
            ActivateNodesThread(netw, false);
        }

        /// <summary>
        /// Activates modules that hold a matching image and resets the others that carry a ready
        /// flag. Plain modules are handled in a batch, and SEDs only when they wake, within a time
        /// window. Failures are retried on later passes until every module is done or a stop is
        /// requested.
        /// </summary>
        private void ActivateNodesThread(PWNetwork netw, bool SEDsOnly)
        {
            List<FirmwareUpdate> todo = new List<FirmwareUpdate>(_modules.Count);
            List<FirmwareUpdate> postponed = new List<FirmwareUpdate>(_modules.Count);
            List<FirmwareUpdate> _retry = new List<FirmwareUpdate>(_modules.Count);

            FirmwareUpdate fwupM = GetUpdate(netw.MC);
            FirmwareUpdate fwupN = GetUpdate(netw.NC);
            {
                lock (_modules)
                {
                    // When both the NC and the MC have updates and either carries a ready flag,
                    // every module of the chosen group, plus the NC and the MC, is set to reset
                    // unless it is ready to activate. A module without a new image is then reset
                    // instead of being left out.
                    if (fwupN != null && fwupM != null &&
                        (fwupN.ReadyForActivate || fwupN.ReadyForReset || fwupM.ReadyForActivate || fwupM.ReadyForReset))
                    {
                        fwupN.ReadyForReset = !fwupN.ReadyForActivate;
                        fwupM.ReadyForReset = !fwupM.ReadyForActivate;


                        foreach (PWModule mod in _modules)
                        {
                            if (SEDsOnly == mod.IsSED)
                            {
                                FirmwareUpdate fwup = GetUpdate(mod);
                                if (fwup != null)
                                    fwup.ReadyForReset = !fwup.ReadyForActivate;
                            }
                        }
                    }
                }

                int skipped = 0;

                ModulesLeftToDo = 0;
                // Waits up to 5 s before the second scan, which reads _modules without its lock.
                Wait(5000);
                try
                {
                    foreach (PWModule mod in _modules)
                    {
                        if (SEDsOnly == mod.IsSED)
                        {
                            FirmwareUpdate fwup = GetUpdate(mod);
                            if (fwup != null)
                            {
                                fwup.FailedCount = 0;
                                // Only modules with a ready flag are worked on.
                                if (fwup.ReadyForActivate || fwup.ReadyForReset)
                                {
                                    // A module with any boot-load abort is reset instead of
                                    // activated.
                                    if (fwup.ReadyForActivate && fwup.BootLoadAbortCount > 0)
                                    {
                                        fwup.ReadyForReset = true;
                                        fwup.ReadyForActivate = false;
                                    }
                                    if (mod.Type < 2) skipped++;
                                    else if (mod.IsSED)
                                        postponed.Add(fwup);
                                    else
                                        todo.Add(fwup);
                                }
                            }
                        }
                    }
                    // 60 seconds, plus 10 per plain module and 90 per SED. Example: 5 plain and 2
                    // SEDs give 60 + 50 + 180 = 290 seconds.
                    _threadTimeout = DateTime.Now.AddSeconds(60 + todo.Count * 10 + postponed.Count * 90);
                    // Passed as the delay argument: 4 per plain module, held between 60 and 250.
                    // Example: 10 modules give 60, 30 give 120, and 100 give 250. The cap keeps it
                    // within the byte that Activate sends.
                    int lightretry = Math.Min(250, Math.Max(60, todo.Count * 4));

                    while (!_stopThread && todo.Count + postponed.Count > 0)
                    {
                        ModulesLeftToDo = skipped + todo.Count + postponed.Count;
                        // 4 minutes per waiting SED. Example: 3 SEDs give a 12-minute window. Each
                        // pass recomputes it from the SEDs that remain.
                        DateTime waitfornodes = DateTime.Now.AddMinutes(postponed.Count * 4);
                        while (postponed.Count > 0 && DateTime.Now < waitfornodes)
                        {
                            if (NetworkNeedsReopened)
                                return;
                            KeepNodesOnline(netw, false);

                            // Drops SEDs marked activated or reset, which the post handlers can
                            // set while commands complete.
                            for (int l = 0; l < postponed.Count; )
                            {
                                if (postponed[l].IsActivated || postponed[l].IsReset)
                                    postponed.RemoveAt(l);
                                else
                                    l++;
                            }
                            ModulesLeftToDo = skipped + todo.Count + postponed.Count + _retry.Count;
                            // Before each woken SED, every queued command is cancelled so the
                            // SED's request isn't stuck behind them.
                            while(_awakesedupdates.Count > 0)
                            {                           
                                ApiCommand.CancelAll(netw);
                                FirmwareUpdate fwup;
                                lock (_awakesedupdates) fwup = _awakesedupdates.Dequeue();
                                // Uses the entry only when the module was seen less than 10
                                // seconds ago and is still waiting. A stale entry costs a 200 ms
                                // sleep.
                                if (fwup.Module.LastSeenSeconds < 10 && postponed.Remove(fwup))
                                {
                                    if(fwup.ReadyForActivate && !ActivateImageAndWait(fwup, 30))
                                        _retry.Add(fwup);
                                    else if(fwup.ReadyForReset && !ResetAndWait(fwup, 30))
                                        _retry.Add(fwup);

                                }
                                else Thread.Sleep(200);
                            }
                            // Failed SEDs rejoin after the drain and need another wake.
                            if (_retry.Count > 0)
                            {
                                postponed.AddRange(_retry);
                                _retry.Clear();
                            }
                            Thread.Sleep(500);
                        }
                        ModulesLeftToDo = skipped + todo.Count + postponed.Count;
                        KeepNodesOnline(netw, false);
                        while (!_stopThread && todo.Count > 0)
                        {
                            if (NetworkNeedsReopened)
                                return;

                            ModulesLeftToDo = skipped + todo.Count + postponed.Count + _retry.Count;
                            FirmwareUpdate fwup = todo[0];
                            todo.Remove(fwup);
                            if (fwup.ReadyForActivate && !ActivateImageAndWait(fwup, lightretry))
                                _retry.Add(fwup);
                            else if(fwup.ReadyForReset && !ResetAndWait(fwup, lightretry))
                                _retry.Add(fwup);
                        }
                        if (_retry.Count > 0)
                        {
                            todo.AddRange(_retry);
                            _retry.Clear();
                        }
                        ApiCommand.CancelAll(netw);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns unless the stack is up, and first refreshes an expired MC or NC. With the MC
        /// online, it scans a snapshot of _modules for one Type-below-3 module that is expired,
        /// offline or forced and still has an update to apply. It queries only that module and
        /// stops, so each call wakes at most one module.
        /// </summary>
        private void KeepNodesOnline(PWNetwork netw, bool force)
        {

            if (!PWCore.IsStackUp(netw))
                return;
            // Copied so the scan isn't affected if _modules changes during the queries.
            List<PWModule> modules = new List<PWModule>(_modules);


            if (netw.MC.Expired)
                QueryNodeThread.QueryNodeInfoDirect(netw.MC, 1, 0);
            if (netw.NC.Expired)
                QueryNodeThread.QueryNodeInfoDirect(netw.NC, 1, 0);

            // An offline MC can't reach any module, so the scan is skipped.
            if (!netw.MC.Online)
                return;
            OTAThread thrd = GetThread(netw);
            foreach (PWModule mod in modules)
            {
                // Skips modules until it reaches the one remembered last time, then clears the
                // marker, so scans resume there instead of from the head of the list.
                if (_lastmod != null)
                {
                    if (mod != _lastmod) continue;
                    _lastmod = null;
                }
                // Example: Type 2 qualifies and Type 3 doesn't. The module must also be forced,
                // expired or offline.
                if (mod.Type < 3)
                    if (force || mod.Expired || !mod.Online)
                    {
                        FirmwareUpdate fwup = GetUpdate(mod);
                        if (fwup != null && !fwup.IsActivated && !fwup.IsReset)
                        {
                            PWCore.SwitchProtocol(mod);
                            QueryNodeThread.QueryNodeInfoDirect(mod, 4, 0);
                            // If wake entries are waiting after the query, the module is
                            // remembered so the next call starts from it. Either way the scan
                            // stops after this query.
                            if (thrd._awakesedupdates.Count > 0)
                            {
                                // retry wakeup
                                _lastmod = mod;
                                break;
                            }
                            break;
                        }
                    }
            }
        }

        /// <summary>
        /// Null both for modules missing from _updates and for members stored without an update.
        /// </summary>
        private static FirmwareUpdate GetUpdate(PWModule mod)
        {

            FirmwareUpdate fwup = null;
            lock (_updates)
                return _updates.TryGetValue(mod, out fwup) ? fwup : null;
        }

        /// <summary>
        /// Runs for wake events on every network. The module's update is queued only when its
        /// network has a running thread, the module has an update and that update is not already
        /// queued.
        /// </summary>
        static void PWIO_onSEDAwake(PWModule mod, PWWakeupReason reason)
        {
            OTAThread thrd = GetThread(mod.Network);

            if (thrd != null)
            {
                FirmwareUpdate fwupd = GetUpdate(mod);
                lock (thrd._awakesedupdates)
                    if (fwupd != null && !thrd._awakesedupdates.Contains(fwupd))
                        thrd._awakesedupdates.Enqueue(fwupd);
            }
        }
        private void GetLogDataThread(PWNetwork netw)
        {
            List<PWModule> todo = new List<PWModule>(_modules);
            List<PWModule> retry;

            while (!_stopThread && todo.Count > 0)
            {
                retry = new List<PWModule>();
                ModulesLeftToDo = todo.Count;

                while (!_stopThread && todo.Count > 0)
                {
                    if (NetworkNeedsReopened)
                        return;
                    PWModule mod = null;
                    try
                    {
                        Wait(500);

                        lock (_awakesedupdates)
                            if (_awakesedupdates.Count > 0)
                                mod = _awakesedupdates.Dequeue().Module;
                        if (mod == null || (!todo.Contains(mod) && !retry.Contains(mod)))
                        {
                            mod = todo[0];
                            // A module with no update to activate has no log to read before activation.
                            if (GetUpdate(mod) == null || !GetUpdate(mod).ReadyForActivate) { todo.Remove(mod); continue; }
                            // A SED at the head stays in place, so the loop keeps waiting in 500
                            // ms steps until a wake entry names it.
                            if (mod.IsSED) continue;
                        }
                        // A woken SED not seen within 10 seconds stays listed for a later wake.
                        if (mod.IsSED && mod.LastSeenSeconds > 10) continue;

                        // Removed from both lists before the filters below, so a module those
                        // filters reject is dropped for good.
                        todo.Remove(mod); retry.Remove(mod);

                        // Modules that aren't logging, aren't ZigBee, or are below the MC's
                        // protocol version have no log to read here.
                        if (!mod.IsLogging || !mod.IsZigBee || mod.ProtocolMajorVersionNumber < netw.MC.ProtocolMajorVersionNumber) continue;

                        // An offline module that answers the query is read on the next outer pass,
                        // not now. If the query fails, reading goes ahead anyway.
                        if (!mod.Online && QueryNodeThread.QueryNodeInfoDirect(mod, 5, 0))
                        {
                            retry.Add(mod);
                            continue;
                        }

                        FirmwareUpdate fwup = GetUpdate(mod);
                        if (fwup == null) continue;
                        if (!fwup.ReadyForActivate) continue;

                        SetPhase(mod, fwup, "retrieving log data");

                        PWModuleInterface pwmodif = PWIO.GetInterface(mod);

                        // A stale position beyond the log end restarts from 0. Example:
                        // LastCompleteAddress 120 and LogAddress 80 gives reads 0 through 80.
                        if (mod.LastCompleteAddress > mod.LogAddress)
                            mod.LastCompleteAddress = 0;

                        ApiCommand.CancelAll(netw);
                        if (mod.IsSED && mod.LastSeenSeconds > 10) continue;


                        // Each sweep requests every address from LastCompleteAddress through
                        // LogAddress and waits up to 4 s for each; the first failure sends the
                        // module to retry.
                        do
                        {
                            ApiCommand cmd = null;
                            // The end is inclusive: start 0 and LogAddress 3 give four requests.
                            for (int i = mod.LastCompleteAddress; i <= mod.LogAddress; i++)
                            {
                                cmd = RetreiveModuleLogThread.RequestLogData(mod, pwmodif, (ushort)i);
                                cmd.Wait(4000);
                                if (!cmd.IsSuccess)
                                {
                                    retry.Add(mod);
                                    break;
                                }
                            }
                            // retry if only part was retrieved earlyer, but possibly activated (sleeping in this interval)
                            if (cmd == null)
                                break;
                            // Another sweep follows only when the last request succeeded, no stop
                            // is pending and LastCompleteAddress + 1 is still below LogAddress.
                            if (cmd.IsSuccess && !_stopThread && mod.LastCompleteAddress + 1 < mod.LogAddress)
                                continue;
                            break;
                        } while (true);

                        SetPhase(mod, fwup, "");
                        KeepNodesOnline(netw, false);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
                // The retry list becomes the next pass's to-do list, and the outer loop ends once
                // no module needed a retry.
                todo = retry;
            }
        }

        /// <summary>
        /// Handles only the NC, on its own negated protocol version. Each pass tries activation and
        /// then, if still needed, a reset, both with delay 3. It stops on success, on a stop
        /// request or once FailedCount passes 30.
        /// </summary>
        private void ActivateNCThread(PWNetwork netw)
        {
            try
            {
                ModulesLeftToDo = 1;
                FirmwareUpdate fwup = GetUpdate(netw.NC);
                if (fwup != null)
                {
                    // Nothing to do when the pending action is already done.
                    if ((fwup.ReadyForActivate && fwup.IsActivated) || (fwup.ReadyForReset && fwup.IsReset))
                        return;
                }

                if (fwup != null)
                {
                    PWCore.SwitchProtocol(netw, -netw.NC.ProtocolMajorVersionNumber);
                    while (!_stopThread)
                    {
                        if (NetworkNeedsReopened)
                            return;

                        // ActivateImageAndWait sets ReadyForReset when the image doesn't match, so
                        // a failed activation can lead to a reset in the same pass.
                        if (fwup.ReadyForActivate && !fwup.IsActivated)
                        {
                            if (ActivateImageAndWait(fwup, 3))
                            {
                                ModulesLeftToDo -= 1;
                                break;
                            }
                            Thread.Sleep(10);
                            if (++fwup.FailedCount > 30)
                                break;
                        }

                        // Each pass can raise FailedCount twice, once for the activation and once
                        // for the reset attempt.
                        if (!fwup.ReadyForReset || fwup.IsReset)
                            break;

                        if (ResetAndWait(fwup, 3))
                        {
                            ModulesLeftToDo -= 1;
                            break;
                        }
                        Thread.Sleep(10);
                        if (++fwup.FailedCount > 30)
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns at once while the NC still has a pending activation or reset, so the MC goes
        /// only after the NC. Each pass prepares the MC again, then activates it. When the
        /// activation fails, the stack status decides whether the MC counts as reset. No reset
        /// command is sent.
        /// </summary>
        private void ActivateMCThread(PWNetwork netw)
        {
            try
            {
                // Looks at the NC first: an NC update still waiting for activation or reset means
                // the MC has to wait.
                FirmwareUpdate fwup = GetUpdate(netw.NC);
                if (fwup != null)
                {
                    if ((fwup.ReadyForActivate && !fwup.IsActivated) || (fwup.ReadyForReset && !fwup.IsReset))
                        return;
                }
                fwup = GetUpdate(netw.MC);
                SetPhase(netw.MC, fwup, "activating");

                PWCore.SwitchProtocol(netw, -netw.MC.ProtocolMajorVersionNumber);
                while (!_stopThread)
                {
                    if (NetworkNeedsReopened)
                        return;

                    // Run on every pass; it returns at once when the MC already holds the image.
                    PrepareImageAndWait(fwup);
                    SetPhase(netw.MC, fwup, "activating");
                    if (fwup.ReadyForActivate && !fwup.IsActivated)
                    {
                        PWIO.GetPublicNetworkInfoRequest(netw);
                        if (ActivateImageAndWait(fwup, 3))
                            break;
                        // A failed activation with the stack down counts as a reset, which ends
                        // the loop at the reset check.
                        fwup.IsReset = !PWIO.CheckStackStatus(netw);

                        Thread.Sleep(10);
                        if (++fwup.FailedCount > 30)
                            break;
                    }
                    // Without a pending reset the loop ends; with one, it only rechecks the stack
                    // status.
                    if (!fwup.ReadyForReset || fwup.IsReset)
                        break;

                    PWIO.GetPublicNetworkInfoRequest(netw);
                    fwup.IsReset = !PWIO.CheckStackStatus(netw);
                    Thread.Sleep(10);
                    if (++fwup.FailedCount > 30)
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        #region Reset OTAImage Methods
        /// <summary>
        /// Instance form used by the stage loops. An offline MC gets up to 3 queries before the
        /// call gives up. Unlike the static form, a known but different timestamp is always checked
        /// again through CheckResidingImage. The call returns true even when the timestamps still
        /// differ, so ValidateThread counts such a module as done, while UpdateThread reads
        /// ReadyForActivate instead.
        /// </summary>
        private bool ValidateImageAndWait(FirmwareUpdate fwup)
        {
            PWModule mod = fwup.Module;
            
            if (!mod.Network.MC.Online)
            {
                // Cancels all queued commands between MC queries, so each query isn't queued
                // behind stale ones.
                for (int i = 0; !QueryNodeThread.QueryNodeDirect(mod.Network.MC, 2, 0) && i < 3; i++)
                    ApiCommand.CancelAll(mod.Network);
                if (!mod.Network.MC.Online) return false;
            }

            if (fwup.IsUpToDate)
                return true;

            try
            {
                fwup.Progress = 0;
                SetPhase(mod, fwup, "checking");

                PWModuleInterface pwmodif = PWIO.GetInterface(mod);
                if (pwmodif == null)
                {
                    NetworkNeedsReopened = true;
                    return false;
                }

                if (CompareResidingImage(this, mod, fwup))
                    return true;

                // Queries an offline module first, with 2 as the last argument, and returns false
                // if it doesn't answer.
                if (!mod.Online)
                    if (!QueryNodeThread.QueryNodeInfoDirect(mod, 5, 2)) return false;

                mod.ImageTimestamp = CheckResidingImage(mod);

                if (CompareResidingImage(this, mod, fwup))
                    return true;

                if (pwmodif.ResidingImageTimestamp.HasValue)
                    Trace.WriteLine(string.Format("Timestamp did not match: {0} {1} != {2} {3}",
                        pwmodif.ResidingImageTimestamp.Value.ToShortDateString(), pwmodif.ResidingImageTimestamp.Value.ToLongTimeString(),
                        fwup.ImageTimeStamp.Value.ToShortDateString(), fwup.ImageTimeStamp.Value.ToLongTimeString()));
                else Trace.WriteLine("Timestamp not valid");

                // Reached after a mismatch or a missing timestamp; ReadyForActivate, set false by
                // the comparison, carries the real result.
                return true;

            }
            finally
            {
                fwup.Progress = 100;
                if (fwup.ReadyForActivate)
                    SetPhase(mod, fwup, "prepared");
                else
                    SetPhase(mod, fwup, "");
                fwup.NeedsImage = !fwup.IsUpToDate && !fwup.ReadyForActivate;
            }
        }

        /// <summary>
        /// Copies the command's progress into its update only once Prestate is RcvResp1Done, and
        /// only for modules that have an entry in _updates.
        /// </summary>
        private void ProgressHandler(ApiCommand cmd)
        {
            if (cmd.Prestate != PWCommandState.RcvResp1Done)
                return;
            FirmwareUpdate fwup;
            if (!_updates.TryGetValue(cmd.Module, out fwup))
                return;

            fwup.Progress = (int)cmd.Progress;
        }

        /// <summary>
        /// Instance form of the prepare step. Unlike the static form it makes up to 5 attempts,
        /// doesn't set IsUpdatingFirmware, clears the MC's ready flags before checking the
        /// network-side image, compares the MC even after a failed request, and waits 10 s after
        /// each failed attempt. The phase is always set in its finally.
        /// </summary>
        private bool PrepareImageAndWait(FirmwareUpdate fwup)
        {
            PWModule mod = fwup.Module;
            bool success = false;
            try
            {
                fwup.Progress = 0;
                SetPhase(mod, fwup, "preparing");

                if (!mod.Network.MC.Online)
                    return false;

                PWModuleInterface pwmodif = PWIO.GetInterface(mod);

                if (fwup.IsUpToDate)
                {
                    fwup.ReadyForActivate = fwup.NeedsImage = false;
                    return success = true;
                }

                if (CompareResidingImage(this, mod, fwup))
                    return success = true;

                FirmwareUpdate cordfwup;// true prepared a new image (for activation leftovers) and replaced one error situations can result in this...
                if ((mod.Network.MC != mod) && _updates.TryGetValue(mod.Network.MC, out cordfwup) && cordfwup.ReadyForActivate)
                {
                    cordfwup.ReadyForReset = false;
                    cordfwup.ReadyForActivate = false;
                    SetPhase(mod.Network.MC, cordfwup, "");
                }

                if (((PWModuleInterface)pwmodif.NetworkInterface).ResidingImageTimestamp.HasValue && ((PWModuleInterface)pwmodif.NetworkInterface).ResidingImageTimestamp == fwup.ImageTimeStamp)
                    return success = true;
                CheckResidingImage(mod.Network.MC);
                if (((PWModuleInterface)pwmodif.NetworkInterface).ResidingImageTimestamp.HasValue && ((PWModuleInterface)pwmodif.NetworkInterface).ResidingImageTimestamp == fwup.ImageTimeStamp)
                    return success = true;

                FileStream fs = null;

                // No stop check here, so a stop request waits for all 5 attempts. Example: five
                // failures add at least 50 s of pauses.
                for (int retry = 0; retry < 5; retry++)
                {
                    try
                    {
                        fs = new FileStream(fwup.ImagePath, FileMode.Open, FileAccess.Read);
                        {
                            if (!fs.CanRead)
                                return success = false;

                            PWCore.SwitchProtocol(mod);
                            ApiCommand.CancelAll(mod.Network);
                            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.OTA_PREPARE, mod);
                            cmd.ApiHandle = pwmodif.NetworkInterface.SendEswImagePrepareRequest(cmd, ApiCommand.ApiResultHandler, fs);
                            cmd.Wait(5000);

                            PWCommandResultEventArgs stat;
                            while ((stat = PWRequestQueueManager.GetRequestStatus(cmd.ApiHandle)) != null)
                            {
                                fwup.Progress = (int)Math.Round((100D / stat.PartCount * (stat.PartIndex + 1D)), 0);
                                lock (_currentModules) _currentModules.Enqueue(mod);
                                _currentModule = mod;

                                cmd.Wait(500);
                                if (cmd.IsFinished) break;
                            }
                            fwup.Progress = 100;
                            // The MC comparison runs even when the command failed, so an image
                            // that arrived anyway still counts.
                            if (cmd.IsSuccess)
                                CheckResidingImage(mod.Network.MC);
                            if (CompareResidingImage(this, mod.Network.MC, fwup))
                                return success = true;
                            // check timestamp if send
                            for (int i = 0; !QueryNodeThread.QueryNodeDirect(mod.Network.MC, 4, 3) && i < 10; i++)
                                ApiCommand.CancelAll(mod.Network);

                            // Pause before the next attempt; successful attempts return before
                            // reaching it.
                            Thread.Sleep(10000);
                        }
                    }
                    catch (Exception)
                    {

                    }
                    finally
                    {
                        if (fs != null)
                            fs.Close();
                    }
                }
            }
            finally
            {
                // Phase, FailedCount and progress are settled on every exit, and the module is
                // queued as current.
                SetPhase(mod, fwup, success ? "prepared" : "failed");
                fwup.FailedCount = success ? 0 : fwup.FailedCount + 1;
                fwup.Progress = 100;
                lock (_currentModules) _currentModules.Enqueue(mod);
                _currentModule = mod;
            }

            return false;
        }

        /// <summary>
        /// Instance form of the send step, used by UpdateThread. It differs from the static one by
        /// making 5 probes even for SEDs, waiting 5 s before a SED send, stamping LastSeenDate
        /// during the transfer, and clearing BootLoadAbortCount after a successful send.
        /// </summary>
        private bool SendImageAndWait(FirmwareUpdate fwup)
        {
            PWModule mod = fwup.Module;
            try
            {
                if (!mod.Network.MC.Online)
                    return false;

                PWModuleInterface pwmodif = PWIO.GetInterface(mod);
                lock (_currentModules) _currentModules.Enqueue(mod);
                _currentModule = mod;
                if (CompareResidingImage(this, mod, fwup))
                    return true;


                try
                {
                    if (!(((PWModuleInterface)pwmodif.NetworkInterface).ResidingImageTimestamp.HasValue && ((PWModuleInterface)pwmodif.NetworkInterface).ResidingImageTimestamp == fwup.ImageTimeStamp))
                        return false;

                    FirmwareUpdate cordfwup;
                    if ((mod.Network.MC != mod) && _updates.TryGetValue(mod.Network.MC, out cordfwup))
                    {
                        cordfwup.ReadyForActivate = false;
                        SetPhase(mod.Network.MC, cordfwup, "");
                        lock (_currentModules) _currentModules.Enqueue(mod.Network.MC);
                        _currentModule = mod.Network.MC;
                    }

                    for (int retry = 0; retry < 3 && !_stopThread; retry++)
                    {
                        try
                        {
                            fwup.Progress = 0;
                            SetPhase(mod, fwup, "sending");
                            // Like the static form, except every module, SED or not, gets up to 5
                            // probes, and the query uses 4 and 2 as arguments.
                            for (int proupgrade = 0; proupgrade < 5 && !_stopThread; proupgrade++)
                            {
                                if (mod.ProtocolMajorVersionNumber != mod.Network.MC.ProtocolMajorVersionNumber)
                                    PWCore.SwitchProtocol(mod.Network, -mod.ProtocolMajorVersionNumber);

                                if (QueryNodeThread.QueryNodeInfoDirect(mod, pwmodif, 4, 2))
                                    break;
                                if (mod.IsSED && mod.LastSeenSeconds > 120)
                                {
                                    SetPhase(mod, fwup, "failed");
                                    return false;
                                }

                                if (mod.ProtocolMajorVersionNumber != mod.Network.MC.ProtocolMajorVersionNumber)
                                {
                                    PWCore.SwitchProtocol(mod.Network, -mod.Network.MC.ProtocolMajorVersionNumber);
                                    PWIO.SendAllowModulesToJoinRequest(mod.Network, true);
                                    Thread.Sleep(20000);
                                }

                            }

                            if (mod.LastInfoSeconds > 20)
                            {
                                SetPhase(mod, fwup, "failed");
                                Thread.Sleep(10000);
                                continue;
                            }
                            // SEDs wait 5 seconds before the send request.
                            if (mod.IsSED)
                                Thread.Sleep(5000);

                            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.OTA_SEND, mod);
                            cmd.ApiHandle = pwmodif.SendEswImageSendRequest(cmd, ApiCommand.ApiResultHandler);
                            cmd.Wait(10000);
                            while (!cmd.IsFinished)
                            {
                                if (cmd.Progress > 0)
                                   fwup.Progress = (int)cmd.Progress;

                                // Stamps the module as seen on each poll while the transfer runs.
                                mod.LastSeenDate = DateTime.Now;
                                PWCommandResultEventArgs stat;
                                if ((stat = PWRequestQueueManager.GetRequestStatus(cmd.ApiHandle)) == null)
                                    break;
                                lock (_currentModules) _currentModules.Enqueue(mod);
                                _currentModule = mod;
                                cmd.Wait(500);
                            }

                            fwup.Progress = 100;
                            if (!cmd.IsSuccess)
                                Thread.Sleep(5000);
                            else
                            {
                                fwup.FailedCount = 0;
                                // Clearing BootLoadAbortCount after a successful send lets
                                // UpdateThread and ActivateNodesThread treat the module as fresh
                                // again.
                                fwup.BootLoadAbortCount = 0;
                            }

                            ValidateImageAndWait(fwup);

                            if (fwup.ReadyForActivate)
                                return true;

                        }
                        catch (Exception ex)
                        {
                          if (!_stopThread)
                            Trace.WriteLine(string.Format("SendImageAndWait error: {0}", ex.Message));
                          else
                              break;
                        }
                        Thread.Sleep(5000);
                    }
                }
                catch (Exception ex)
                {
                    if (!_stopThread)
                        Trace.WriteLine(string.Format("SendImageAndWait error: {0}", ex.Message));
                }
                return false;
            }
            finally
            {
                SetPhase(mod, fwup, fwup.ReadyForActivate ? "prepared" : ((mod.IsSED && fwup.FailedCount == 0) ? "waiting" : "failed"));
                fwup.FailedCount = fwup.ReadyForActivate ? 0 : fwup.FailedCount + 1;
                fwup.Progress = 100;
                lock (_currentModules) _currentModules.Enqueue(mod);
                _currentModule = mod;
            }
        }

        /// <summary>
        /// Runs when an activation command finishes. On success the update is marked activated and
        /// no longer needing a reset, a non-SED module gets DelayedLogNeedsCleared, the module is
        /// stored and the phase becomes "waiting". On error the phase becomes "failed" and
        /// FailedCount rises. Any other outcome changes nothing.
        /// </summary>
        private static void _activatePosthandle(ApiCommand cmd)
        {
            FirmwareUpdate fwup = GetUpdate(cmd.Module);

            if (fwup == null)
                return;
            if (cmd.IsSuccess)
            {
                fwup.Progress = 100;
                fwup.IsActivated = true;
                fwup.ReadyForReset = false;
                if (!cmd.Module.IsSED)
                    cmd.Module.DelayedLogNeedsCleared = true;
                ((PWClassObject)cmd.Module).Store();

                // GetThread returns null after the network's thread has ended; the static SetPhase
                // then only sets the phase text.
                SetPhase(GetThread(cmd.Module.Network), fwup, "waiting");
            }
            else if (cmd.IsError)
            {
                fwup.Progress = 100;
                SetPhase(GetThread(cmd.Module.Network), fwup, "failed");
                fwup.FailedCount++;
            }
        }
        /// <summary>
        /// On success the update is marked reset, ReadyForActivate is cleared and the phase becomes
        /// "waiting". On error the phase becomes "failed" and FailedCount rises.
        /// </summary>
        private static void _resetPosthandle(ApiCommand cmd)
        {
            FirmwareUpdate fwup = GetUpdate(cmd.Module);
            if (fwup == null)
                return;
            if (cmd.IsSuccess)
            {
                fwup.IsReset = true;
                fwup.ReadyForActivate = false;
                SetPhase(GetThread(cmd.Module.Network), fwup, "waiting");
            }
            else if (cmd.IsError)
            {
                fwup.Progress = 100;
                SetPhase(GetThread(cmd.Module.Network), fwup, "failed");
                fwup.FailedCount++;
            }
        }

        /// <summary>
        /// Selects the protocol: the module's negated version when it differs from the MC's, and
        /// its plain version otherwise. It then sends up to 3 (SED) or 5 OTA_ACTIVATE commands and
        /// returns true on the first success. A failed try queries the module before the next one.
        /// Exceptions give false.
        /// </summary>
        public static bool Activate(PWModule mod, int delay)
        {
            PWModuleInterface pwmodif = PWIO.GetInterface(mod);
            if (mod.Network.MC.ProtocolMajorVersionNumber != mod.ProtocolMajorVersionNumber)
                PWCore.SwitchProtocol(mod.Network, -mod.ProtocolMajorVersionNumber);
            else
                PWCore.SwitchProtocol(mod.Network, mod.ProtocolMajorVersionNumber);

            try
            {

                for (int proupgrade = 0; proupgrade < (mod.IsSED ? 3 : 5); proupgrade++)
                {
                    ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.OTA_ACTIVATE, mod);
                    cmd.PostTimeHandler = _activatePosthandle;
                    // The delay is sent as a byte, so it must stay within 0–255; the callers pass
                    // 3, 30 or a lightretry value of at most 250.
                    cmd.ApiHandle = pwmodif.SendEswImageActivateRequest(cmd, ApiCommand.ApiResultHandler, (byte)delay);
                    // Between tries a node-info query runs, with 3 and 2 as arguments.
                    if (cmd.WaitAndRetry(5000, 1))
                        return true;
                    QueryNodeThread.QueryNodeInfoDirect(mod, 3, 2);
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Returns true at once when the update is already activated or reset. If the image can't
        /// be activated, the call returns false and either revalidates a SED or switches the update
        /// to reset. Otherwise it sends Activate and returns IsActivated, which _activatePosthandle
        /// sets when the command succeeds.
        /// </summary>
        private bool ActivateImageAndWait(FirmwareUpdate fwup, int delay)
        {
            PWModule mod = fwup.Module;

            lock (_currentModules) _currentModules.Enqueue(mod);
            _currentModule = mod;
            try
            {
                // Done already, so the command is not sent again.
                if (fwup.IsActivated || fwup.IsReset)
                    return true;

                fwup.Progress = 0;
                SetPhase(mod, fwup, "activating");

                PWModuleInterface pwmodif = PWIO.GetInterface(mod);

                // No residing timestamp: a SED is revalidated and tried again later, while any
                // other module switches to a reset.
                if (fwup.ReadyForActivate && pwmodif.ResidingImageTimestamp == null)
                {
                    if (mod.IsSED)
                        ValidateImageAndWait(fwup);
                    else
                    {
                        fwup.ReadyForActivate = false;
                        fwup.ReadyForReset = true;
                    }
                    return false;
                }

                // Up to date, or a missing or different timestamp: a reset replaces the
                // activation.
                if (fwup.IsUpToDate || !pwmodif.ResidingImageTimestamp.HasValue || fwup.ImageTimeStamp != pwmodif.ResidingImageTimestamp)
                {
                    fwup.ReadyForReset = true;
                    return false;
                }
                Activate(mod, delay);
                return fwup.IsActivated;
            }
            finally
            {
                fwup.Progress = 100;
                // Success shows "waiting". A switch to reset clears FailedCount without a phase
                // change, and anything else shows "failed".
                if (fwup.IsActivated)
                {
                    fwup.FailedCount = 0;
                    SetPhase(mod, fwup, "waiting");
                }
                else
                {
                    if (fwup.ReadyForReset)
                        fwup.FailedCount = 0;
                    else
                        SetPhase(mod, fwup, "failed");
                }
            }
        }

        /// <summary>
        /// Returns true at once when the update is already activated or reset. The MC only gets a
        /// network info request and is marked reset. Other modules get a RESET command with the
        /// given delay: on protocol above 1 the command's success decides, and on older versions
        /// the module is assumed reset after a 1-second wait. The finally sets "waiting" or
        /// "failed".
        /// </summary>
        private bool ResetAndWait(FirmwareUpdate fwup, int delay)
        {
            PWModule mod = fwup.Module;

            lock (_currentModules) _currentModules.Enqueue(mod);
            _currentModule = mod;
            try
            {
                if (fwup.IsActivated || fwup.IsReset)
                    return true;

                fwup.Progress = 0;
                SetPhase(mod, fwup, "resetting");

                PWCore.SwitchProtocol(mod);
                PWModuleInterface pwmodif = PWIO.GetInterface(mod);

                if (pwmodif == null)
                    return false;
                // The MC gets no reset command, only a network info request.
                if (mod.Type == PWModule.TYPE_MC)
                    PWIO.GetPublicNetworkInfoRequest(mod.Network);
                else
                {
                    // retry
                    ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.RESET, mod);
                    cmd.ApiHandle = pwmodif.SendResetRequest(cmd, ApiCommand.ApiResultHandler, (byte)delay);
                    // Protocol 2 and up waits with up to 2 retries, and the command's success
                    // becomes IsReset.
                    if (mod.ProtocolMajorVersionNumber > 1)
                    {
                        cmd.WaitAndRetry(5000, 2);
                        return fwup.IsReset = cmd.IsSuccess;
                    }
                    else
                    {
                        // On protocol 1 the result isn't checked: after a 1-second wait the
                        // protocol goes back to the NC's and the module counts as reset.
                        cmd.Wait(1000);
                        PWCore.SwitchProtocol(mod.Network.NC);
                    }
                }
                // Reached for the MC and for protocol-1 modules, which both count as reset without
                // a confirmed reply.
                fwup.IsReset = true;
                return true;
            }
            finally
            {
                fwup.Progress = 100;
                if (fwup.IsReset || fwup.IsActivated)
                {
                    fwup.FailedCount = 0;
                    SetPhase(mod, fwup, "waiting");
                }
                else
                    SetPhase(mod, fwup, "failed");
            }
        }
        #endregion
        #endregion
    }
}
