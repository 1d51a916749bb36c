/*
 * Keeps one Module object per network device in the static List, keyed by its MAC as a hex string,
 * and folds each kind of reply result into that object's fields. Each Update overload records its
 * result, mostly refreshes LastContact from the result's Moment, and then, in a finally block,
 * puts the module on UpdateList once so a consumer can pick it up. Log replies are turned into
 * LogEntry lists and queued separately in ReceivedLogEntries. AddToListView builds or refreshes a
 * list view row, filling each column by its header Name through SetColumn.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Valnelix.IO.Network;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;
using Valnelix.Util;
using Valnelix.Util.PWEnum;
using Valnelix.UI.Controls;
using Valnelix.Images;
using Valnelix.IO.Results.Flash;
using Valnelix.Core;

namespace NorlaVan
{
	class Module
	{
		/// <summary>
		/// Indexed by Type in the "type" column, so Type 3 shows "SWT"; any Type outside 0 to 6
		/// shows "??".
		/// </summary>
		private static string[]					_types = new string[] {"MC", "NC", "NR", "SWT", "NS", "SNS", "SCN"};
		
		/// <summary>
		/// Both constructors remove any entry with the same key before adding, so the newest Module
		/// for a MAC replaces the older one.
		/// </summary>
		public static Dictionary<string, Module>List = new Dictionary<string, Module>();
		/// <summary>
		/// The Contains check in every Update keeps at most one queued entry per module.
		/// </summary>
		public static Queue<Module>				UpdateList = new Queue<Module>();

		public DateTime							LastContact;
		public DateTime							LastAnnounce;
		public PWModuleInterface				IoMod;
		public PWModuleInfoResult				Info;
		public PWPowerMeterInfoResult			PowerInfo;
		public PWModuleCalibrationInfoResult	CalibrationInfo;
		public PWFeatureSet						FeatureSet;

		public DateTime							Clock;
		public string							Name;
		/// <summary>
		/// Stays -1 until module info arrives; ImageName clamps anything below -1 to -1.
		/// </summary>
		public int								Type = -1;
		public DateTime							FirmwareDate;
		public string							FirmwareVersion;
		public int								LogIndex;
		public bool								RelayOpen;
		public string							LastAction;

		/// <summary>
		/// Holds one list per log reply; writers lock the queue itself, not the module.
		/// </summary>
		internal Queue<List<LogEntry>>			ReceivedLogEntries = new Queue<List<LogEntry>>();

		public int								FailedCount;
		public int								ResetDelay;

		public int								LogRetreiveStart;
		public int								LogRetreiveCount;

		public static Module Get(UInt64 macid)
		{
			return Get(PWBin.UInt64ToHexString(macid));
		}

		/// <summary>
		/// Returns null when the key is not registered; keys must be in the hex form made by
		/// PWBin.UInt64ToHexString.
		/// </summary>
		public static Module Get(string mac)
		{
			Module	module;

			if (!List.TryGetValue(mac, out module))
				return null;
			return module;
		}

		/// <summary>
		/// Unlike the string overload, an unknown MAC creates and registers a new Module instead of
		/// returning null.
		/// </summary>
		public static Module Get(PWModuleInterface iomod)
		{
			string	mac = PWBin.UInt64ToHexString(iomod.MacId);
			Module	module;

			if (!List.TryGetValue(mac, out module))
				module = new Module(iomod);
			return module;
		}

		public override string ToString()
		{
			return String.Format("{0}:{1}", Name, Type);
		}

		/// <summary>
		/// Registers a module on the same network as mc. If that network or the added module cannot
		/// be found, it returns early with IoMod null and without entering List.
		/// </summary>
		public Module(Module mc, string mac)
		{
			Name = mac;
			LastAction = "";
			PWNetworkInterface network = PWNetworks.Instance.GetNetworkByMacId(mc.IoMod.MacId);
			if (network == null)
			{
				IoMod = null;
				return;
			}
			IoMod = network.AddModuleByMacId(PWBin.HexStringToUInt64(mac));
			if (IoMod == null)
				return;

			// Set the quicker timeouts
			PWCore.SetShortModuleTimings(IoMod,  Valnelix.Settings.PWSettings.NodeTimeOut > 0 ? Valnelix.Settings.PWSettings.NodeTimeOut * 1000 : 4000);

			Update(IoMod.ModuleInfo);
			// Remove comes first because Dictionary.Add throws on a key that is already present.
			List.Remove(Name);
			List.Add(Name, this);
		}

		public Module(PWModuleInterface iomod)
		{
			Name = PWBin.UInt64ToHexString(iomod.MacId);
			IoMod = iomod;

			// NodeTimeOut is multiplied by 1000, so 5 gives 5000; zero or negative falls back to
			// 4000.
			PWCore.SetShortModuleTimings(IoMod, Valnelix.Settings.PWSettings.NodeTimeOut > 0 ? Valnelix.Settings.PWSettings.NodeTimeOut * 1000 : 4000);

			Update(iomod.ModuleInfo);
			List.Remove(Name);
			List.Add(Name, this);
		}

		public string ImageName
		{
			get
			{
				// Type 3 gives "type_3"; before any info arrives it gives "type_-1".
				return "type_" + (Type < -1 ? -1 : Type);
			}
		}

		public int Age
		{
			get
			{
				// Whole seconds since LastContact, with the fraction truncated.
				return (int)DateTime.Now.Subtract(LastContact).TotalSeconds;
			}
		}

		public bool IsOnline
		{
			get
			{
				// Needs module info and contact within 3000 seconds, so a module between 600 and
				// 3000 seconds old is online and also IsExpired.
				return Info != null && Age < 3000;
			}
		}

		public bool IsExpired
		{
			get
			{
				return Age > 600;
			}
		}

		public bool HasRelay
		{
			get
			{
				return Type == 0x01 || Type == 0x02;
			}
		}

		public bool HasClock
		{
			get
			{
				return Type == 0x01 || Type == 0x02;
			}
		}

		/// <summary>
		/// Offline wins over everything, so a relay module with stale contact reports Unknown; an
		/// open relay means Off.
		/// </summary>
		public SwitchState SwitchState
		{
			get
			{
				if (!IsOnline)
					return SwitchState.Unknown;
				if (!HasRelay)
					return SwitchState.N_A;
				return RelayOpen ? SwitchState.Off : SwitchState.On;
			}
		}

		/// <summary>
		/// A null modinfo clears Info and returns false, yet the finally block still queues the
		/// module.
		/// </summary>
		public bool Update(PWModuleInfoResult modinfo)
		{
			try
			{
				lock (this)
				{
					Info = modinfo;
					if (Info == null)
						return false;
					Type = (int)Info.ModuleType;
					FirmwareDate = (DateTime)Info.Timestamp;
					// The firmware version shown is the ISO date of the firmware timestamp.
					FirmwareVersion = PWFormat.ISODateString((DateTime)Info.Timestamp);
					// Flash addresses start at 0x044000 and each log slot spans 32 bytes, so
					// 0x044040 gives index 2. An address below the base wraps round (unsigned) to a large index.
					LogIndex = (int)((Info.Flash - Constant.MIN_LOG_FLASH) >> 5);
					RelayOpen = Info.RelayOpen;
					LastContact = modinfo.Moment;

					// A clock request goes out after every module info reply.
					Cmd.RequestModuleClockInfo(this, 2);

					return true;
				}
			}
			finally
			{
				// Runs on every exit, including the false return and exceptions.
				if (!UpdateList.Contains(this))
					UpdateList.Enqueue(this);
			}
		}

		/// <summary>
		/// A null result clears PowerInfo and leaves LastContact unchanged.
		/// </summary>
		public bool Update(PWPowerMeterInfoResult powerinfo)
		{
			try
			{
				lock (this)
				{
					PowerInfo = powerinfo;
					if (PowerInfo == null)
						return false;
					LastContact = powerinfo.Moment;
					return true;
				}
			}
			finally
			{
				if (!UpdateList.Contains(this))
					UpdateList.Enqueue(this);
			}
		}

		public bool Update(PWSetRelayResult setrelay)
		{
			try
			{
				lock (this)
				{
					RelayOpen = setrelay.RelayOpenReplied;
					LastContact = setrelay.Moment;
					return true;
				}
			}
			finally
			{
				if (!UpdateList.Contains(this))
					UpdateList.Enqueue(this);
			}
		}

		public bool Update(PWClockInfoResult clockinfo)
		{
			try
			{
				lock (this)
				{
					Clock = (DateTime)clockinfo.ClockInfo;
					LastContact = clockinfo.Moment;
					return true;
				}
			}
			finally
			{
				if (!UpdateList.Contains(this))
					UpdateList.Enqueue(this);
			}
		}

		public bool Update(PWModuleCalibrationInfoResult calinfo)
		{
			try
			{
				lock (this)
				{
					CalibrationInfo = calinfo;
					if (CalibrationInfo == null)
						return false;
					LastContact = calinfo.Moment;
					return true;
				}
			}
			finally
			{
				if (!UpdateList.Contains(this))
					UpdateList.Enqueue(this);
			}
		}

		public bool Update(PWGetFeatureSetResult features)
		{
			try
			{
				lock (this)
				{
					FeatureSet = features.SupportedFeatureSet;
					LastContact = features.Moment;
					return true;
				}
			}
			finally
			{
				if (!UpdateList.Contains(this))
					UpdateList.Enqueue(this);
			}
		}

		/// <summary>
		/// Entries are converted before the lock is taken, so the lock covers only the enqueue.
		/// </summary>
		public bool Update(PWCircleLogDataResult logentry)
		{
			try
			{
				List<LogEntry>	logData = new List<LogEntry>(logentry.LogData.Count);
				foreach (PWCircleLogDataFlashEntry entry in logentry.LogData)
					logData.Add(new LogPowerEntry(entry));

				lock (ReceivedLogEntries)
				{
					ReceivedLogEntries.Enqueue(logData);
				}
				return true;
			}
			finally
			{
				if (!UpdateList.Contains(this))
					UpdateList.Enqueue(this);
			}
		}

		public bool Update(PWSenseLogDataResult logentry)
		{
			try
			{
				List<LogEntry>	logData = new List<LogEntry>(logentry.LogData.Count);
				foreach (PWSenseLogDataFlashEntry entry in logentry.LogData)
					logData.Add(new LogSenseEntry(entry));

				lock (ReceivedLogEntries)
				{
					ReceivedLogEntries.Enqueue(logData);
				}
				return true;
			}
			finally
			{
				if (!UpdateList.Contains(this))
					UpdateList.Enqueue(this);
			}
		}

		public bool Update(PWScanLogDataResult logentry)
		{
			try
			{
				List<LogEntry>	logData = new List<LogEntry>(logentry.LogData.Count);
				foreach (PWScanLogDataFlashEntry entry in logentry.LogData)
					logData.Add(new LogScanEntry(entry));

				lock (ReceivedLogEntries)
				{
					ReceivedLogEntries.Enqueue(logData);
				}
				return true;
			}
			finally
			{
				if (!UpdateList.Contains(this))
					UpdateList.Enqueue(this);
			}
		}

		/// <summary>
		/// Unknown column names, and any exception while formatting, give an empty string.
		/// </summary>
		private string SetColumn(string col)
		{
			string	text = "";
			try
			{
				switch (col)
				{
					case "address":
						text = Name;
						break;

					case "firmware":
						text = FirmwareVersion;
						break;

					case "type":
						text = Type >= 0 && Type < _types.Length ? _types[Type] : "??";
						break;

					case "usage":
						text = PowerInfo == null ? "" : String.Format("{0:0.0}", PowerInfo.WattUsage8S);
						break;

					// Checks run in order: today shows only the five characters from offset 11
					// (hours and minutes in an ISO date-time), then dates before
					// VALNELIX_VALIDDATE show "<UNKNOWN>", else the full date-time.
					case "clock":
						if (!HasClock)
						{	
							text = "";
							break;
						}
						// When today
						if (Clock.Date == DateTime.Today)
							text = PWFormat.ISODateTimeString(Clock).Substring(11, 5);
						// Else when invalid year
						else if (Clock.Date < Constant.VALNELIX_VALIDDATE)
							text = "<UNKNOWN>";
						// Else display as date and time
						else
							text = PWFormat.ISODateTimeString(Clock);
						break;

					// Same rules as "clock", except that an invalid date shows an empty cell.
					case "lastcontact":
						// When today
						if (LastContact.Date == DateTime.Today)
							text = PWFormat.ISODateTimeString(LastContact).Substring(11, 5);
						// Else when invalid year
						else if (LastContact.Date < Constant.VALNELIX_VALIDDATE)
							text = "";
						// Else display as date and time
						else
							text = PWFormat.ISODateTimeString(LastContact);
						break;

					case "logaddress":
						// The log index is shown only for Circle, CircleCG, Sense and Scan
						// modules.
						text = (Type == (int)PWModuleType.Circle	||
							    Type == (int)PWModuleType.CircleCG	||
							    Type == (int)PWModuleType.Sense		||
							    Type == (int)PWModuleType.Scan) ? LogIndex.ToString() : "";
						break;

					case "gaina":
						text = CalibrationInfo == null ? "" : String.Format("{0:0.0000}", CalibrationInfo.GainA);
						break;

					case "gainb":
						text = CalibrationInfo == null ? "" : String.Format("{0:0.0000}", CalibrationInfo.GainB);
						break;

					case "offtot":
						text = CalibrationInfo == null ? "" : String.Format("{0:0.0000}", CalibrationInfo.OffsetTotal);
						break;

					case "offnoise":
						text = CalibrationInfo == null ? "" : String.Format("{0:0.0000}", CalibrationInfo.OffsetNoise);
						break;

					case "features":
						// Shown as at least two hex digits, so a set worth 10 prints "0A".
						text = String.Format("{0:X2}", (int)FeatureSet);
						break;

					case "action":
						text = LastAction;
						break;
				}
			}
			catch (Exception)
			{
			}
			return text;
		}

		/// <summary>
		/// Finds an existing row by Name, or adds one tagged "module"; the image is reassigned only
		/// when the icon key differs.
		/// </summary>
		public ListViewItem AddToListView(PWListView lv)
		{
			lock (this)
			{
				string						img = Valnelix.Images.Util.MakeStatusIcon(lv.SmallImageList, ImageName, SwitchState, false);
				ListViewItem				item;
				if (lv.Items.ContainsKey(Name))
				{
					item = lv.Items[Name];
					if (item.ImageKey != img)
						item.ImageKey = img;
				}
				else
				{
					item = lv.AddItem(null, null, Name, img);
					item.Tag = "module";
				}

				// Fill the columns
				foreach (ColumnHeader c in item.ListView.Columns)
				{
					// Column 0 holds the item text itself, which is Name.
					if (c.Index == 0)
						continue;

					string	text = SetColumn(c.Name);
					// FirmwareVersion and LastAction may still be null, and a subitem gets an
					// empty string in their place.
					if (text == null)
						text = "";

					// Subitems are matched by column Name; missing ones are appended in the order
					// the columns are walked.
					if (item.SubItems.ContainsKey(c.Name))
						item.SubItems[c.Name].Text = text;
					else
					{
						ListViewItem.ListViewSubItem listSubItem = item.SubItems.Add(text);
						listSubItem.Name = c.Name;
					}
				}
				return item;
			}
		}
	}
}
