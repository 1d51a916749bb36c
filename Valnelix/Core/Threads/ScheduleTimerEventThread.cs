/*
 * Runs one background thread per schedule that raises schedule events at most once a minute.
 * _instances maps each schedule to its thread: StartThread creates one only for an enabled,
 * event-enabled schedule with no live thread, and each thread removes its own entry when it ends.
 * The loop wakes every two seconds and acts only in the first ten seconds of a minute not yet
 * handled. It then reads the schedule's value for the current quarter hour of the week and raises
 * "edge" when the value differs from the previous event's value or "mint" when it is unchanged.
 */
using System;
using System.Collections.Generic;
using Valnelix.Debug;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.Util;


namespace Valnelix.Core.Threads
{
    internal class ScheduleTimerEventThread : PWThread
    {
        private static Dictionary<PWSchedule, ScheduleTimerEventThread> _instances = new Dictionary<PWSchedule, ScheduleTimerEventThread>();

        public static bool IsAnyRunning
        {
            get
            {
                // Reads the count without locking and counts entries whose thread may already have
                // ended.
                return _instances.Count > 0;
            }
        }

        /// <summary>
        /// A missing or dead entry is removed, so StartThread can replace a thread that ended
        /// without cleaning up.
        /// </summary>
        public static bool IsThreadRunning(PWSchedule sched)
        {
            lock (_instances)
            {
                try
                {
                    ScheduleTimerEventThread thread;
                    if (_instances.TryGetValue(sched, out thread) && thread.IsAlive) return true;
                }
                catch
                {
                    
                }
                _instances.Remove(sched);
            }
            return false;
        }

        /// <summary>
        /// StartThread starts the event thread for the given schedule
        /// </summary>
        /// <returns>Returns the started thread, or null if none was started</returns>
        public static ScheduleTimerEventThread StartThread(PWSchedule sched)
        {
            if (!sched.Disabled && sched.EventEnabled && !IsThreadRunning(sched))
            {
                return new ScheduleTimerEventThread(sched);
            }
            return null;
        }

        public static void StopThreads()
        {
            // Copies the values first because stopping threads remove themselves from _instances;
            // Stop only requests the end, it does not wait for it.
            List<ScheduleTimerEventThread> instances = new List<ScheduleTimerEventThread>(_instances.Values);
            foreach (ScheduleTimerEventThread thread in instances)
            {
                thread.Stop();
            }
        }

        private ScheduleTimerEventThread(PWSchedule sched)
            : base()
        {
            // Checked outside the lock; if the schedule is already registered the object is left
            // unstarted.
            if (_instances.ContainsKey(sched)) return;

            lock (_instances)
            {
                _instances.Add(sched, this);
            }

            Start(new object[] { sched });
        }

        protected override void _ParameterizedThread(object data)
        {
            if (!(data is object[]) || ((object[])data).Length != 1) return;

            PWSchedule sched = ((object[])data)[0] as PWSchedule;

            if (PWSettings.TraceToWindow)
            {
                Tracing.Trace(sched.Name, " --> ", "Starting...");
            }
            // Set two minutes back so the first minute reached is not taken as already handled;
            // lastval of -2 makes the first event an "edge" unless the first value is -2.
            DateTime lasttm = (DateTime.Now).AddMinutes(-2);
            double lastval = -2;

            try
            {
                while (!_stopThread)
                {
                    // A two-second wait gives several chances to land in each minute's ten-second
                    // window.
                    base.Wait(2000);

                    // Ends the thread once the schedule is deleted, disabled or has events off; a
                    // later StartThread can start it again.
                    if (_stopThread || sched.IsDeleted || !sched.EventEnabled || sched.Disabled) break;

                    // Fires only in the first 10 seconds of a minute; with the same-minute check
                    // below, that gives at most one event per minute.
                    if (DateTime.Now.Second > 10) continue;

                    // Compares whole minutes on the tick scale, so a second wake-up in the same
                    // window is skipped.
                    if (DateTime.Now.Ticks / TimeSpan.TicksPerMinute == lasttm.Ticks / TimeSpan.TicksPerMinute) continue;

                    lasttm = DateTime.Now;

                    try
                    {
                        // One slot per quarter hour across the week from Monday, 672 in total.
                        // Example: Tuesday (1) 13:47 gives (1*24+13)*4+3 = 151.
                        int idx = (((int)lasttm.DayOfWeek + 6) % 7 * 24 + lasttm.Hour) * 4 + lasttm.Minute / 15;
                        // ScheduleValues needs at least 672 entries; a shorter array throws here,
                        // and the error is caught below and traced only when TraceToWindow is on.
                        double val = sched.ScheduleValues[idx];

                        if (val != lastval)
                        {
                            // Passes the time, the new value and the change from the previous
                            // value; the first edge's change is measured from -2.
                            sched.DoEvent("edge", new object[] { lasttm, val, val - lastval });
                            lastval = val;
                        }
                        else
                        {
                            // Raised on every other handled minute, carrying the unchanged value.
                            sched.DoEvent("mint", new object[] { lasttm, val });
                        }
                    }
                    catch (Exception err)
                    {
                        if (!_stopThread)
                        {
                            if (PWSettings.TraceToWindow)
                            {
                                Tracing.Trace(sched.Name, " --> ", "ScheduleTimer: Error {0}", err.Message);
                            }
                        }
                        else
                        {
                            // An error while a stop is requested ends the loop instead of waiting
                            // for the next minute.
                            break;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                if (!_stopThread)
                {
                    if (PWSettings.TraceToWindow)
                    {
                        Tracing.Trace(sched.Name, " --> ", "ScheduleTimer: Error {0}", err.Message);
                    }
                }
            }
            finally
            {
                // Removes the entry however the loop ended, so IsThreadRunning returns false and a
                // new thread can start.
                if (sched != null)
                {
                    lock (_instances)
                    {
                        _instances.Remove(sched);
                    }
                }
            }
        }
    }
}
