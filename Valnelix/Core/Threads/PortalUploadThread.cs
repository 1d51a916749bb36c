/*
 * Keeps one background thread that calls PWPortal.UploadData, optionally after a startup delay,
 * then every UPLOAD_DATA_INTERVAL_MINUTES. The static _instance is set in the constructor and
 * cleared when the thread body exits.
 */
using System;
using Valnelix.Util;

namespace Valnelix.Core.Threads {
	public class PortalUploadThread : PWThread {

		protected static bool _doUpload = false;

		private static PortalUploadThread _instance;

		public static bool IsRunning {
			get {
				try {
					return _instance!=null && _instance.IsAlive;
				} catch(Exception) {
					return false;
				}
			}
		}

		/// <summary>
		/// A running thread never reads _doUpload again, so both this method and TriggerUpload just
		/// call Kick. The flag only decides whether a newly started thread skips its initial delay.
		/// </summary>
		public static void ScheduleUpload() {
			_doUpload = false;
			if (!IsRunning) {
				StartThread();
				return;
			}
			_instance.Kick();
		}

		public static void TriggerUpload(){
			_doUpload = true;
			if (!IsRunning) {
				StartThread();
				return;
			}
			_instance.Kick();
		}

		public static void StartThread() {
			StopThread();
			if (!IsRunning) {
				new PortalUploadThread();
			}
		}

		public static void StopThread() {
			if (IsRunning) {
				_instance.Stop();
			}
			_instance = null;
		}

		internal PortalUploadThread() {
			_instance = this;
			Start();
		}

		protected override void _Thread() {
			try {
				if (!_doUpload) {
					Wait(Constant.UPLOAD_DATA_DELAY_MINUTES * 60 * 1000);
				}
				while(!_stopThread) {
					Clear();
					PWPortal.UploadData();

					_doUpload = false;

					if (_stopThread) {
						return;
					}

					Wait(Constant.UPLOAD_DATA_INTERVAL_MINUTES * 60 * 1000);
				}
			} catch (Exception) {
			} finally {
				_instance = null;
			}
		}
	}
}
