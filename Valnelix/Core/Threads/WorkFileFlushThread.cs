/*
 * Runs one lowest-priority background thread that, every FlushInterval minutes, copies the work
 * file to a .tmp file, renames the database to .old and copies the .tmp file into its place. If
 * that last copy throws, the .old file is moved back. Any other failure is swallowed, and the next
 * cycle still runs.
 */
using System;
using System.IO;

using Valnelix.Settings;
using Valnelix.Util;

namespace Valnelix.Core.Threads {

	internal class WorkFileFlushThread : PWThread {

		private static WorkFileFlushThread _instance;

		public static bool IsRunning {
			get {
				try {
					return _instance != null && _instance.IsAlive;
				} catch (Exception) {
					return false;
				}
			}
		}

		public static void StartThread() {
			if (!IsRunning) {
				new WorkFileFlushThread();
			}
		}

		public static void StopThread() {
			if (IsRunning) {
				_instance.Stop();
			}
			_instance = null;
		}

		public static void KickThread() {
			if (!IsRunning) {
				StartThread();
				return;
			}
			_instance.Kick();
		}

		internal WorkFileFlushThread() {
			_instance = this;
			Start();
		}

		protected override void _Thread() {
			_thread.Priority = System.Threading.ThreadPriority.Lowest;
			while (!_stopThread) {
				Wait(PWSettings.FlushInterval * 60 * 1000);

				try {
					File.Copy(PWSettings.WorkFile, PWSettings.WorkFile + ".tmp", true);
					PWFile.Delete(PWSettings.DatabasePath + ".old");
					File.Move(PWSettings.DatabasePath, PWSettings.DatabasePath + ".old");
					try {
						File.Copy(PWSettings.WorkFile + ".tmp", PWSettings.DatabasePath, true);
					} catch {
						File.Move(PWSettings.DatabasePath + ".old", PWSettings.DatabasePath);
					}
				} catch (Exception) {
				}
			}
		}
	}
}
