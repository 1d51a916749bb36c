/*
 * Runs a background watchdog that restarts a group of applications when none of them shows a
 * recent heartbeat. RunThread copies its arguments into static fields shared by both threads,
 * picks a start configuration and starts the worker. It then polls on the calling thread until the
 * worker ends or a stop is requested for the own id. The worker repeatedly finds the smallest
 * heartbeat age among the app ids and, when even that exceeds the timeout, stops every app and
 * starts the chosen program again.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using Valnelix.Util;


namespace ZenriLia
{
    internal class WatchDogThread : PWThread
    {
        #region private members
        // Singleton (Only one thread).
        private static WatchDogThread Instance;
        #endregion


        internal static void RunThread(string ownid, List<string> apps, int timeout, string logpath)
        {
            try
            {
                WatchDogThread thr = new WatchDogThread();
                WatchDogThread._ownId = ownid;
                _appIds = apps;
                _timeout = timeout;
                // The path carries a {0} placeholder and is passed as the first argument of every
                // dbgWrite call.
                _logpath = logpath + "\\\\watchdog_{0}.log";

                // Only the first app id that yields start info is used, and that single program is
                // what gets restarted for the whole group.
                foreach (string appid in apps) {
                    ProcessStartInfo si = PWProcess.GetStartInfo(appid);
                    if (si != null) {
                        _startInfo = si;
                        break;
                    }
                }

                if (_startInfo != null) {
                    thr.Start();

                    // Polls every 200 ms; IsRunning turns false once the worker's finally block
                    // clears Instance.
                    while (IsRunning && !PWProcess.StopRequested(_ownId)) {
                        Thread.Sleep(200);
                    }
                }

                // Reached even when no start info was found and the thread was never started.
                thr.Stop();
            }
            catch (Exception ex)
            {
                PWProcess.dbgWrite(_logpath, "WatchDogThreadRun {0}: Exception={1}",
                    _ownId, ex.Message);
            }
        }


        /// <summary>
        /// Check if WatchDogThread is initialized.
        /// </summary>
        public static bool IsRunning
        {
            get
            {
                return (Instance != null) && Instance.IsAlive;
            }
        }

        #region Constructor

        public WatchDogThread()
            : base()
        {
            // Only the most recently constructed instance is tracked, and IsRunning reports on
            // that one.
            Instance = this;
        }
        #endregion


        #region Init / DeInit / ThreadWork


        protected override void _Thread()
        {
            try
            {
                PWProcess.dbgWrite(_logpath, "WatchDogThread {0}: Started", _ownId);
                Wait(30000);

                while (!_stopThread)
                {
                    try
                    {
                        // Starting at _timeout + 1 means the restart branch fires only when every
                        // app's age exceeds the timeout. With timeout 5 and ages 8 and 3, minAge
                        // becomes 3 and nothing happens. With ages 7 and 9, neither is below 6, so
                        // minAge stays 6, which is greater than 5, and a restart follows.
                        int minAge = _timeout + 1;
                        foreach(string appid in _appIds) {
                            int age = PWProcess.GetHeartBeatAge(appid);
                            if (age < minAge) {
                                minAge = age;
                            }
                        }

                        if (Program.IsShuttingDown)
                        {   // Force to exit the watchdog thread, so that the application
                            // can be closed without wait for aborting.
                            break;
                        }

                        if (minAge > _timeout)
                        {
                            Wait(10000);

                            // Stop all the applications
                            foreach (string appid in _appIds) {
                                PWProcess.StopApplication(appid);
                            }

                            PWProcess.dbgWrite(_logpath, "WatchDogThread {0}: Restarting application {1}",
                                _ownId, _startInfo.FileName);
                            PWProcess.StartProgram(_startInfo);
                            Wait(60000);
                        }
                        else {
                            Wait(1000);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are logged and the loop continues instead of ending the
                        // watchdog.
                        PWProcess.dbgWrite(_logpath, "WatchDogThread {0}: Exception={1}", _ownId, ex.Message);
                    }
                }
            }
            finally
            {
                Instance = null;
                if (Environment.HasShutdownStarted) {
                    PWProcess.dbgWrite(_logpath, "WatchDogThread {0}: Session end detected.", _ownId);
                }
                PWProcess.dbgWrite(_logpath, "WatchDogThread {0}: Ending...", _ownId);
            }
        }
        #endregion


        #region Private members
        private static ProcessStartInfo _startInfo;
        private static List<string> _appIds = new List<string>(2);
        private static int _timeout = 5;
        private static string _ownId;
        private static string _logpath;
        #endregion
    }
}
