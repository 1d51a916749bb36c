// Stand-in for the USB stick: the stick and its network of simulated modules, answering the IO stack's requests from their state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace StickStandIn
{
	/// <summary>
	/// The stick (MC) with its Circle+ (NC), two Circles, a sleeping Switch, a Sense and a Scan. A request is
	/// taken by the name of the IO stack's command interface that its code stands for in the code table;
	/// request and reply fields are laid out as the IO stack's request and reply classes build and parse them.
	/// </summary>
	internal class Stick
	{
		public readonly Dictionary<ulong, Module> Modules = new Dictionary<ulong, Module>();
		public readonly Module Mc, Nc;
		public bool StackUp = true;
		public ushort PanId = 0x4C2A;
		public byte Channel = 11;
		/// <summary>The Circle+ lets new modules join.</summary>
		public bool JoinAllowed;
		/// <summary>The firmware image last received through XMODEM.</summary>
		public byte[] Image;

		private readonly Dictionary<string, Action<Session, ushort, FieldReader>> _handlers;
		private readonly object _lock = new object();

		public Stick()
		{
			Mc = Add(new Module(0x0012A1000000B200, Kind.Stick, "9000001101"));
			Nc = Add(new Module(0x0012A1000000B201, Kind.CirclePlus, "9000001102") { Load = 24.0 });
			Add(new Module(0x0012A1000000B202, Kind.Circle, "9000001103") { Load = 61.5 });
			Add(new Module(0x0012A1000000B203, Kind.Circle, "9000001103") { Load = 3.2, RelayClosed = false });
			Add(new Module(0x0012A1000000B204, Kind.Switch, "9000001104") { WakeInterval = 4 });
			Add(new Module(0x0012A1000000B205, Kind.Sense, "9000001105") { WakeInterval = 4 });
			Add(new Module(0x0012A1000000B206, Kind.Scan, "9000001106") { WakeInterval = 5 });
			// A new Circle in reach, not yet in the network.
			Add(new Module(0x0012A1000000B207, Kind.Circle, "9000001103") { Load = 12.0, Joined = false });
			// A second one, so that two modules can join by their IDs.
			Add(new Module(0x0012A1000000B208, Kind.Circle, "9000001103") { Load = 95.0, Joined = false });
			int n = 0;
			foreach (Module m in Modules.Values)
			{
				// Each power meter has its own calibration, as made in the factory.
				m.GainA = 1.0f + 0.001f * n;
				m.GainB = -1.2e-6f * (n + 1);
				m.OffsetTotal = 0.9f + 0.1f * n;
				m.OffsetNoise = 0.2f * n;
				// PWFeatureSet: power meter 1, relay 2, clock 4, log 8, schedule 16.
				m.Features = m.HasRelay ? 31u : m.Kind == Kind.Sense || m.Kind == Kind.Scan ? 8u : 0u;
				m.ResidingImage = m.Firmware;
				m.StartLog(m.HasRelay || m.Kind == Kind.Sense ? 48 : m.Kind == Kind.Scan ? 4 : 0);
				n++;
			}

			_handlers = new Dictionary<string, Action<Session, ushort, FieldReader>>
			{
				{ "IStackStatusRequest", StackStatus },
				{ "IPublicNetworkInfoRequest", PublicNetworkInfo },
				{ "INCOwnershipRequest", Ownership },
				{ "ISetHandlesOnRequest", Handles },
				{ "ISetHandlesOffRequest", Handles },
				{ "IModuleInfoRequest", ModuleInfo },
				{ "IGetFeatureSetRequest", FeatureSet },
				{ "IPingRequest", Ping },
				{ "ICalibrationRequest", Calibration },
				{ "IPowerMeterInfoRequest", PowerInfo },
				{ "IGetClockRequest", ClockInfo },
				{ "IGetRTCClockRequest", RtcClockInfo },
				{ "ISetRelayRequest", SetRelay },
				{ "IReadFlashRequest", ReadFlash },
				{ "IPopulateModulesRequest", Populate },
				{ "ISetYearMonthFlashRequest", SetYearMonthFlash },
				{ "ISetSleepBehaviourRequest", SetSleepBehaviour },
				{ "ISetScanParametersRequest", SetScanParameters },
				{ "IResetRequest", Reset },
				{ "IAllowJoinRequest", AllowJoin },
				{ "IJoinPermisionReply", JoinPermission },
				{ "ISelfRemovalRequest", SelfRemoval },
				{ "IBroadcastGroupSwitchRequest", GroupSwitch },
				{ "IESWPrepareRequest", EswPrepare },
				{ "IESWValidateRequest", EswValidate },
				{ "IESWSendRequest", EswSend },
				{ "IESWActivateRequest", EswActivate },
			};
		}

		private Module Add(Module m)
		{
			Modules[m.Mac] = m;
			return m;
		}

		/// <summary>Handles one request (code and data, CRC checked by the session).</summary>
		public void Handle(Session s, ushort handle, string code, string data)
		{
			Action<Session, ushort, FieldReader> h = null;
			foreach (string name in Codes.Names(code))
				if (_handlers.TryGetValue(name, out h)) break;
			if (h == null)
			{
				s.Ack(handle, "HN_COMMAND_INVALID");
				return;
			}
			try
			{
				lock (_lock) h(s, handle, new FieldReader(data));
			}
			catch (FormatException)
			{
				s.Ack(handle, "HN_COMMAND_INVALID");
			}
		}

		/// <summary>
		/// The stick takes a request for a node: ack OK, then the node answers if it is in the network. A
		/// sleeping node answers when it next wakes; a node that isn't there never answers.
		/// </summary>
		private void ToNode(Session s, ushort handle, ulong mac, Action<Module> answer)
		{
			Module m;
			if (!StackUp && mac != Mc.Mac)
			{
				s.Ack(handle, "HN_COMMAND_NOT_ALLOWED");
				return;
			}
			s.Ack(handle, "HN_OK");
			if (!Modules.TryGetValue(mac, out m) || !m.Joined) return;
			if (m.IsSed && DateTime.UtcNow > m.AwakeUntil)
				s.WhenAwake(m, () => { lock (_lock) answer(m); });
			else
				Later(RadioDelay, () => answer(m));
		}

		/// <summary>The time a node's answer takes through the network, after the stick's ack.</summary>
		private const int RadioDelay = 60;

		private void Later(int ms, Action a)
		{
			ThreadPool.QueueUserWorkItem(_ => { Thread.Sleep(ms); lock (_lock) a(); });
		}

		private void StackStatus(Session s, ushort handle, FieldReader r)
		{
			Version[] v = Codes.Versions(Mc.Kind, Mc.Firmware);
			s.Ack(handle, "HN_OK");
			// The extended PAN id carries the Circle+ MAC in its low seven bytes.
			s.Reply(Mc, "IStackStatusReply", handle, new FieldWriter().Mac(Mc.Mac)
				.U8(v[0].Major).U8(v[0].Minor).U8(v[1].Major).U8(v[1].Minor).Bool(StackUp).Mac(ExtPanId).U16(PanId).ToString());
		}

		private ulong ExtPanId { get { return 0xFF00000000000000 | Nc.Mac; } }

		private FieldWriter NetworkInfo(FieldWriter w)
		{
			return w.U8(Channel).Mac(Nc.Mac).Mac(ExtPanId).Mac(ExtPanId ^ PanId).Mac(Nc.Mac).U16(PanId).U8(0);
		}

		/// <summary>The networks in reach (ours), then the end mark.</summary>
		private void PublicNetworkInfo(Session s, ushort handle, FieldReader r)
		{
			s.Ack(handle, "HN_OK");
			Later(RadioDelay, () =>
			{
				s.Reply(Mc, "IPublicNetworkInfoReply", handle, NetworkInfo(new FieldWriter()).ToString());
				s.Ack(handle, "HN_PUBLIC_NETWORK_INFO_COMPLETE");
			});
		}

		/// <summary>Claims the network of an extended PAN id; only ours can be had.</summary>
		private void Ownership(Session s, ushort handle, FieldReader r)
		{
			ulong extPan = r.Mac();
			byte key = r.U8();
			bool allowed = extPan == ExtPanId;
			if (allowed) StackUp = true;
			s.Ack(handle, "HN_OK");
			s.Reply(Mc, "IOwnershipReply", handle, NetworkInfo(new FieldWriter().U8(key).Bool(allowed)).ToString());
		}

		private void Handles(Session s, ushort handle, FieldReader r)
		{
			s.Ack(handle, "HN_OK");
		}

		private void ModuleInfo(Session s, ushort handle, FieldReader r)
		{
			ToNode(s, handle, r.Mac(), m =>
			{
				DateTime c = m.Clock;
				var w = new FieldWriter().Mac(m.Mac);
				// Firmware from command group 2 on sends year, month and minutes; older an absolute hour.
				if (m.CommandVersion.Major >= 2)
					w.U8(c.Year - 2000).U8(c.Month).U16(((c.Day - 1) * 24 + c.Hour) * 60 + c.Minute);
				else
					w.U32(Wire.AbsHour(c));
				s.Reply(m, "IModuleInfoReply", handle, w.U32(m.LogAddress).Bool(m.RelayClosed).U8(m.HzCode)
					.Text(m.PartNo.PadRight(12, '0').Substring(0, 12)).Date(m.Firmware).U8(Codes.TypeNumber(m.Kind)).ToString());
			});
		}

		private void FeatureSet(Session s, ushort handle, FieldReader r)
		{
			ToNode(s, handle, r.Mac(), m => s.Reply(m, "IGetFeatureSetReply", handle, new FieldWriter().Mac(m.Mac).U32((uint)m.Features).ToString()));
		}

		/// <summary>Signal in, signal out, and the round trip in ms (more hops from the Circle+ take longer).</summary>
		private void Ping(Session s, ushort handle, FieldReader r)
		{
			ToNode(s, handle, r.Mac(), m =>
			{
				int hops = m == Mc || m == Nc ? 1 : 2;
				s.Reply(m, "IPingReply", handle, new FieldWriter().Mac(m.Mac).U8(80 - 6 * hops).U8(78 - 6 * hops).U16(9 * hops).ToString());
			});
		}

		private void Calibration(Session s, ushort handle, FieldReader r)
		{
			ToNode(s, handle, r.Mac(), m =>
			{
				if (!m.HasRelay) return;
				s.Reply(m, "ICalibrationReply", handle, new FieldWriter().Mac(m.Mac).Float(m.GainA).Float(m.GainB).Float(m.OffsetTotal).Float(m.OffsetNoise).ToString());
			});
		}

		/// <summary>Pulses of the last second and of the last 8 seconds, the hour's and all pulses counted, and (2.2) the timing swing.</summary>
		private void PowerInfo(Session s, ushort handle, FieldReader r)
		{
			ToNode(s, handle, r.Mac(), m =>
			{
				if (!m.HasRelay) return;
				var w = new FieldWriter().Mac(m.Mac).U16(m.Pulses(1)).U16(m.Pulses(8)).U32(m.HourPulses);
				string impl = Codes.Implementation("IPowerMeterInfoReply", m.CommandVersion);
				if (impl != "PWPowerMeterInfoReplyV2_0") w.U32(m.TotalPulses);
				if (impl == "PWPowerMeterInfoReplyV2_2") w.U16(0);
				s.Reply(m, "IPowerMeterInfoReply", handle, w.ToString());
			});
		}

		private static int DayOfWeek(DateTime c)
		{
			return c.DayOfWeek == System.DayOfWeek.Sunday ? 7 : (int)c.DayOfWeek;
		}

		private void ClockInfo(Session s, ushort handle, FieldReader r)
		{
			ToNode(s, handle, r.Mac(), m =>
			{
				if (!m.HasRelay) return;
				DateTime c = m.Clock;
				var w = new FieldWriter().Mac(m.Mac).U8(c.Hour).U8(c.Minute).U8(c.Second).U8(DayOfWeek(c));
				if (Codes.Implementation("IGetClockReply", m.CommandVersion) != "PWGetClockReplyV1_0") w.U8(0).U16(m.ScheduleCrc);
				s.Reply(m, "IGetClockReply", handle, w.ToString());
			});
		}

		/// <summary>The Circle+'s real-time clock, which keeps the date too.</summary>
		private void RtcClockInfo(Session s, ushort handle, FieldReader r)
		{
			ToNode(s, handle, r.Mac(), m =>
			{
				if (m.Kind != Kind.CirclePlus) return;
				DateTime c = m.Clock;
				s.Reply(m, "IGetRTCClockReply", handle, new FieldWriter().Mac(m.Mac)
					.U8(c.Second).U8(c.Minute).U8(c.Hour).U8(DayOfWeek(c)).U8(c.Day).U8(c.Month).U8(c.Year - 2000).ToString());
			});
		}

		private void SetRelay(Session s, ushort handle, FieldReader r)
		{
			ulong mac = r.Mac();
			bool closed = r.Bool();
			ToNode(s, handle, mac, m =>
			{
				if (!m.HasRelay) return;
				m.SetRelay(closed);
				// The node confirms the position it now has.
				s.Reply(m, "ISetRelayReply", handle, new FieldWriter().Mac(m.Mac).Bool(m.RelayClosed).ToString());
			});
		}

		private void ReadFlash(Session s, ushort handle, FieldReader r)
		{
			ulong mac = r.Mac();
			uint address = r.U32();
			ToNode(s, handle, mac, m =>
			{
				if (address < Module.LogStart || address > Module.LogEnd) return;
				s.Reply(m, "IReadFlashReply", handle, new FieldWriter().Mac(m.Mac).U32(address).Text(m.ReadEntry(address)).ToString());
			});
		}

		/// <summary>The Circle+'s table of joined nodes: one reply per node with its index and the count.</summary>
		private void Populate(Session s, ushort handle, FieldReader r)
		{
			ToNode(s, handle, r.Mac(), m =>
			{
				if (m.Kind != Kind.CirclePlus) return;
				List<Module> nodes = Modules.Values.Where(x => x != Mc && x != Nc && x.Joined).ToList();
				for (int i = 0; i < nodes.Count; i++)
					s.Reply(m, "IPopulateModulesReply", handle, new FieldWriter().Mac(m.Mac).Mac(nodes[i].Mac).U8(i).U8(nodes.Count).ToString());
				if (nodes.Count == 0)
					s.Reply(m, "IPopulateModulesReply", handle, new FieldWriter().Mac(m.Mac).Mac(ulong.MaxValue).U8(0).U8(0).ToString());
			});
		}

		/// <summary>Sets the clock from year, month and minutes; with the flag the log is erased.</summary>
		private void SetYearMonthFlash(Session s, ushort handle, FieldReader r)
		{
			ulong mac = r.Mac();
			int year = r.U8(), month = r.U8(), minutes = r.U16();
			bool resetLog = r.Bool();
			ToNode(s, handle, mac, m =>
			{
				if (!m.HasRelay) return;
				m.SetClock(new DateTime(2000 + year, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMonths(month - 1).AddMinutes(minutes).AddSeconds(m.Clock.Second), resetLog);
			});
		}

		/// <summary>Seconds awake and minutes asleep of a sleeping node.</summary>
		private void SetSleepBehaviour(Session s, ushort handle, FieldReader r)
		{
			ulong mac = r.Mac();
			byte awake = r.U8();
			int sleep = r.U16();
			r.U16();
			ToNode(s, handle, mac, m =>
			{
				if (!m.IsSed) return;
				m.AwakeTime = Math.Max((int)awake, 1);
				m.WakeInterval = Math.Max(sleep * 60, 1) + m.AwakeTime;
			});
		}

		private void SetScanParameters(Session s, ushort handle, FieldReader r)
		{
			ulong mac = r.Mac();
			byte sensitivity = r.U8(), daylight = r.U8(), delay = r.U8();
			ToNode(s, handle, mac, m =>
			{
				bool ok = m.Kind == Kind.Scan && delay > 0;
				if (ok) { m.ScanSensitivity = sensitivity; m.ScanDaylightOverride = daylight; m.ScanSwitchDelay = delay; }
				s.NodeAck(m, handle, ok ? "HN_ACKSETSCANPARAMS_ACK" : "HN_ACKSETSCANPARAMS_NACK");
			});
		}

		/// <summary>The node restarts after the delay: its clock starts again from its last setting, it stays in the network.</summary>
		private void Reset(Session s, ushort handle, FieldReader r)
		{
			ulong mac = r.Mac();
			byte delay = r.U8();
			ToNode(s, handle, mac, m => m.ResetDelay = delay);
		}

		/// <summary>The Circle+ lets modules join, or stops; a powered module out of the network then asks to join.</summary>
		private void AllowJoin(Session s, ushort handle, FieldReader r)
		{
			ulong mac = r.Mac();
			bool allow = r.Bool();
			ToNode(s, handle, mac, m =>
			{
				if (m.Kind != Kind.CirclePlus) return;
				JoinAllowed = allow;
				foreach (Module n in Modules.Values.Where(x => !x.Joined && !x.IsSed))
					Later(1000, () => { if (JoinAllowed && !n.Joined) s.Unsolicited(n, "IJoinPermissionRequest", new FieldWriter().Mac(n.Mac).ToString()); });
			});
		}

		/// <summary>The host's answer to a node's join request: allowed, the node joins and says so.</summary>
		private void JoinPermission(Session s, ushort handle, FieldReader r)
		{
			bool allow = r.Bool();
			ulong mac = r.Mac();
			s.Ack(handle, "HN_OK");
			Module m;
			if (allow && Modules.TryGetValue(mac, out m) && !m.Joined)
			{
				m.Joined = true;
				Later(RadioDelay, () => s.Unsolicited(m, "IModuleJoinedRequest", new FieldWriter().Mac(m.Mac).ToString()));
			}
		}

		/// <summary>A sleeping node leaves the network; it asks to join again when it wakes while joining is allowed.</summary>
		private void SelfRemoval(Session s, ushort handle, FieldReader r)
		{
			ToNode(s, handle, r.Mac(), m =>
			{
				if (!m.IsSed) return;
				m.Joined = false;
				s.NodeAck(m, handle, "HN_ACKREQUESTSELFREMOVALFROMNETWORK");
			});
		}

		/// <summary>Switches the group (the module with the group's MAC) and broadcasts the new positions.</summary>
		private void GroupSwitch(Session s, ushort handle, FieldReader r)
		{
			ulong group = r.Mac();
			Module m;
			Modules.TryGetValue(group, out m);
			s.Ack(handle, "HN_OK");
			var values = new FieldWriter().Mac(group);
			while (r.More)
			{
				byte port = r.U8();
				bool closed = r.Bool();
				if (m != null && m.HasRelay) m.SetRelay(closed);
				values.U8(port).Bool(closed);
			}
			s.Unsolicited(Mc, "IBroadcastGroupSwitchReply", values.ToString());
		}

		/// <summary>Erases the stick's image flash, then takes the new image through XMODEM.</summary>
		private void EswPrepare(Session s, ushort handle, FieldReader r)
		{
			if (r.Mac() != Mc.Mac) { s.Ack(handle, "HN_COMMAND_NOT_ALLOWED"); return; }
			Image = null;
			Mc.ResidingImage = DateTime.MinValue;
			s.Ack(handle, "HN_OK");
			// Erasing the image flash takes a while.
			Later(500, () =>
			{
				s.Ack(handle, "HN_FLASH_ERASED");
				s.ReceiveXModem(OnImage);
			});
		}

		private void OnImage(byte[] image)
		{
			lock (_lock)
			{
				Image = image;
				// An image starts with its build time: four bytes, seconds since 1970, most significant first.
				Mc.ResidingImage = image.Length >= 4 ? Wire.Epoch.AddSeconds((uint)(image[0] << 24 | image[1] << 16 | image[2] << 8 | image[3])) : DateTime.MinValue;
			}
		}

		private void EswValidate(Session s, ushort handle, FieldReader r)
		{
			ToNode(s, handle, r.Mac(), m =>
				s.Reply(m, "IESWValidateReply", handle, m.ResidingImage == DateTime.MinValue ? Wire.H64(m.Mac) + "FFFFFFFF" : new FieldWriter().Mac(m.Mac).Date(m.ResidingImage).ToString()));
		}

		/// <summary>The stick sends its image to a node, which then holds it.</summary>
		private void EswSend(Session s, ushort handle, FieldReader r)
		{
			ToNode(s, handle, r.Mac(), m =>
			{
				bool ok = Mc.ResidingImage != DateTime.MinValue && m != Mc;
				if (ok) m.ResidingImage = Mc.ResidingImage;
				s.Reply(m, "IESWSendReply", handle, new FieldWriter().Mac(m.Mac).Bool(ok).ToString());
			});
		}

		/// <summary>The node starts the image it holds: its firmware becomes the image's.</summary>
		private void EswActivate(Session s, ushort handle, FieldReader r)
		{
			ulong mac = r.Mac();
			r.U8();
			ToNode(s, handle, mac, m =>
			{
				if (m.ResidingImage != DateTime.MinValue) m.Firmware = m.ResidingImage;
			});
		}

		/// <summary>
		/// A sleeping node wakes: out of the network it asks to join (if joining is allowed); else it announces itself, a Sense
		/// reports and logs its measurement, a Scan logs what it saw.
		/// </summary>
		public void Wake(Session s, Module m, bool first)
		{
			lock (_lock)
			{
				if (!m.Joined)
				{
					if (JoinAllowed) s.Unsolicited(m, "IJoinPermissionRequest", new FieldWriter().Mac(m.Mac).ToString());
					return;
				}
				m.AwakeUntil = DateTime.UtcNow.AddSeconds(m.AwakeTime);
				// PWWakeupReason: maintenance 0, start-up 2, state change 3 (a Scan that saw motion start or end).
				int reason = first ? 2 : m.Kind == Kind.Scan && (m.Wakes + 1) % 12 == 0 ? 3 : 0;
				s.Unsolicited(m, "IAnnounceAwakeRequest", new FieldWriter().Mac(m.Mac).U8(reason).ToString());
				if (m.Kind == Kind.Sense)
				{
					DateTime c = m.Clock;
					s.Unsolicited(m, "ISenseReportRequest", new FieldWriter().Mac(m.Mac).U16(Module.RawHumidity(c)).U16(Module.RawTemperature(c)).ToString());
				}
				else if (m.Kind == Kind.Scan && ++m.Wakes % 12 == 0)
				{
					// Now and then it sees motion start or end (PWScanLoggedAction 1 and 0), logged with the light level.
					m.LogEvent((uint)((m.Wakes / 12 % 2) << 16 | m.LightLevel));
				}
			}
		}
	}
}
