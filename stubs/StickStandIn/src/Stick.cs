// Stand-in for the USB stick: the stick and its network of simulated modules, answering the IO stack's requests from their state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace StickStandIn
{
	/// <summary>
	/// The stick (MC) with its Circle+ (NC), Circles, a sleeping Switch, a Sense and a Scan. Requests are
	/// taken by the name of the IO stack's command interface; Codes gives each name its command code.
	/// </summary>
	internal class Stick
	{
		public readonly Dictionary<ulong, Module> Modules = new Dictionary<ulong, Module>();
		public readonly Module Mc, Nc;
		public bool StackUp = true;
		public ushort PanId = 0x4C2A;
		public bool AllowJoin;
		/// <summary>The firmware image last received through XMODEM.</summary>
		public byte[] Image;

		private readonly Dictionary<string, Action<Session, ushort, FieldReader>> _handlers;
		private readonly object _lock = new object();

		public Stick()
		{
			DateTime fw = new DateTime(2011, 6, 27, 8, 52, 18, DateTimeKind.Utc);
			Mc = Add(new Module(0x0012A1000000B200, Kind.Stick, fw, "9000001101"));
			Nc = Add(new Module(0x0012A1000000B201, Kind.CirclePlus, fw, "9000001102") { Load = 24.0 });
			Add(new Module(0x0012A1000000B202, Kind.Circle, fw, "9000001103") { Load = 61.5 });
			Add(new Module(0x0012A1000000B203, Kind.Circle, fw, "9000001103") { Load = 3.2, RelayClosed = false });
			Add(new Module(0x0012A1000000B204, Kind.Switch, fw, "9000001104") { WakeInterval = 4 });
			Add(new Module(0x0012A1000000B205, Kind.Sense, fw, "9000001105") { WakeInterval = 5 });
			Add(new Module(0x0012A1000000B206, Kind.Scan, fw, "9000001106") { WakeInterval = 6 });
			int n = 0;
			foreach (Module m in Modules.Values)
			{
				// Each power meter has its own calibration, as made in the factory.
				m.GainA = 1.0f + 0.001f * n;
				m.GainB = -1.2e-6f * (n + 1);
				m.OffsetTotal = 0.9f + 0.1f * n;
				m.OffsetNoise = 0.2f * n;
				m.Features = m.HasRelay ? 0x3u : 0x1u;
				m.ResidingImage = m.Firmware;
				m.StartLog(m.HasRelay ? 48 : 0);
				n++;
			}

			_handlers = new Dictionary<string, Action<Session, ushort, FieldReader>>
			{
				{ "IStackStatusRequest", StackStatus },
				{ "IPublicNetworkInfoRequest", PublicNetworkInfo },
				{ "INCOwnershipRequest", Ownership },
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
				{ "ISetYearMonthAndFlashAddressRequest", SetYearMonthAndFlash },
				{ "ISetSleepBehaviourRequest", SetSleepBehaviour },
				{ "ISetScanParametersRequest", SetScanParameters },
				{ "IResetRequest", Reset },
				{ "IAllowModulesToJoinRequest", AllowJoinRequest },
				{ "IJoinPermisionReply", JoinPermission },
				{ "IRemoveNodeRequest", RemoveNode },
				{ "ISelfRemovalRequest", SelfRemoval },
				{ "IBroadcastGroupSwitchRequest", GroupSwitch },
				{ "ISetHandlesOnRequest", Handles },
				{ "ISetHandlesOffRequest", Handles },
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

		/// <summary>Handles one request frame (code and data, CRC checked by the session).</summary>
		public void Handle(Session s, ushort handle, string code, string data)
		{
			string name = Codes.RequestName(code);
			Action<Session, ushort, FieldReader> h;
			if (name == null || !_handlers.TryGetValue(name, out h))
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
			if (!StackUp)
			{
				s.Ack(handle, "HN_COMMAND_NOT_ALLOWED");
				return;
			}
			s.Ack(handle, "HN_OK");
			if (!Modules.TryGetValue(mac, out m) || !m.Joined) return;
			if (m.IsSed && DateTime.UtcNow > m.AwakeUntil)
				s.WhenAwake(m, () => { lock (_lock) answer(m); });
			else
				answer(m);
		}

		private void StackStatus(Session s, ushort handle, FieldReader r)
		{
			s.Ack(handle, "HN_OK");
			// The extended PAN id carries the Circle+ MAC in its low seven bytes.
			s.Reply("IStackStatusReply", handle, new FieldWriter()
				.Mac(Mc.Mac).Bool(StackUp).Mac(0xFF00000000000000 | Nc.Mac).U16(PanId).Date(Mc.Firmware).ToString());
		}

		private void PublicNetworkInfo(Session s, ushort handle, FieldReader r)
		{
			s.Ack(handle, "HN_OK");
			// One network in reach: ours; then the end mark.
			s.Reply("IPublicNetworkInfoReply", handle, new FieldWriter()
				.U8(11).Mac(Nc.Mac).Mac(0xFF00000000000000 | Nc.Mac).Mac(Nc.Mac ^ PanId).Mac(Nc.Mac).U16(PanId).U8(0).ToString());
			s.Ack(handle, "HN_PUBLIC_NETWORK_INFO_COMPLETE");
		}

		private void Ownership(Session s, ushort handle, FieldReader r)
		{
			// Public network info as it was sent, then the key (0 = existing).
			r.U8(); r.Mac(); ulong extPan = r.Mac(); r.Mac(); ulong ncMac = r.Mac(); r.U16(); r.U8();
			byte key = r.More ? r.U8() : (byte)0;
			bool allowed = ncMac == Nc.Mac;
			if (allowed) StackUp = true;
			s.Ack(handle, "HN_OK");
			s.Reply("INCOwnershipReply", handle, new FieldWriter().U8(key).Bool(allowed).U8(11).Mac(Nc.Mac).Mac(extPan).Mac(Nc.Mac ^ PanId).Mac(ncMac).U16(PanId).U8(0).ToString());
		}

		private void ModuleInfo(Session s, ushort handle, FieldReader r)
		{
			ulong mac = r.Mac();
			Action<Module> answer = m =>
			{
				DateTime c = m.Clock;
				s.Reply("IModuleInfoReply", handle, new FieldWriter()
					.Mac(m.Mac).U8(c.Year - 2000).U8(c.Month).U16(((c.Day - 1) * 24 + c.Hour) * 60 + c.Minute)
					.U32(m.LogAddress).Bool(m.RelayClosed).U8(m.HzCode).Text(m.PartNo.PadRight(12, '0').Substring(0, 12))
					.Date(m.Firmware).U8(Codes.ModuleType(m.Kind)).ToString());
			};
			if (mac == Mc.Mac) { s.Ack(handle, "HN_OK"); answer(Mc); }
			else ToNode(s, handle, mac, answer);
		}

		private void FeatureSet(Session s, ushort handle, FieldReader r)
		{
			ToNode(s, handle, r.Mac(), m => s.Reply("IGetFeatureSetReply", handle, new FieldWriter().Mac(m.Mac).Mac(m.Features).ToString()));
		}

		private void Ping(Session s, ushort handle, FieldReader r)
		{
			ToNode(s, handle, r.Mac(), m => s.Reply("IPingReply", handle, new FieldWriter().Mac(m.Mac).U8(70).U8(68).U16(12).ToString()));
		}

		private void Calibration(Session s, ushort handle, FieldReader r)
		{
			ToNode(s, handle, r.Mac(), m =>
			{
				if (!m.HasRelay) return;
				s.Reply("ICalibrationReply", handle, new FieldWriter().Mac(m.Mac).Float(m.GainA).Float(m.GainB).Float(m.OffsetTotal).Float(m.OffsetNoise).ToString());
			});
		}

		private void PowerInfo(Session s, ushort handle, FieldReader r)
		{
			ToNode(s, handle, r.Mac(), m =>
			{
				if (!m.HasRelay) return;
				s.Reply("IPowerMeterInfoReply", handle, new FieldWriter()
					.Mac(m.Mac).U16(m.Pulses(1)).U16(m.Pulses(8)).U32(m.HourPulses).U32((uint)m.TotalPulses).ToString());
			});
		}

		private void ClockInfo(Session s, ushort handle, FieldReader r)
		{
			ToNode(s, handle, r.Mac(), m =>
			{
				DateTime c = m.Clock;
				int dow = c.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)c.DayOfWeek;
				s.Reply("IGetClockReply", handle, new FieldWriter().Mac(m.Mac).U8(c.Hour).U8(c.Minute).U8(c.Second).U8(dow).U8(0).U16(m.ScheduleCrc).ToString());
			});
		}

		private void RtcClockInfo(Session s, ushort handle, FieldReader r)
		{
			ToNode(s, handle, r.Mac(), m =>
			{
				if (m.Kind != Kind.CirclePlus) return;
				DateTime c = m.Clock;
				int dow = c.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)c.DayOfWeek;
				// The real-time clock of the Circle+ counts in BCD, like the IO stack's BCD type.
				s.Reply("IGetRTCClockReply", handle, new FieldWriter().Mac(m.Mac)
					.Text(Bcd(c.Second) + Bcd(c.Minute) + Bcd(c.Hour) + Bcd(dow) + Bcd(c.Day) + Bcd(c.Month) + Bcd(c.Year - 2000)).ToString());
			});
		}

		private static string Bcd(int v) { return v.ToString("00"); }

		private void SetRelay(Session s, ushort handle, FieldReader r)
		{
			ulong mac = r.Mac();
			bool on = r.Bool();
			ToNode(s, handle, mac, m =>
			{
				if (!m.HasRelay) return;
				m.SetRelay(on);
				// The node confirms the position it now has.
				s.Reply("ISetRelayReply", handle, new FieldWriter().Mac(m.Mac).Bool(m.RelayClosed).Bool(on).ToString());
			});
		}

		private void ReadFlash(Session s, ushort handle, FieldReader r)
		{
			ulong mac = r.Mac();
			uint address = r.U32();
			ToNode(s, handle, mac, m =>
			{
				if (address < Module.LogStart || address > Module.LogEnd) return;
				s.Reply("IReadFlashReply", handle, new FieldWriter().Mac(m.Mac).Text(m.ReadEntry(address)).U32(address).ToString());
			});
		}

		/// <summary>The Circle+'s table of joined nodes, one entry per index; an empty slot is all F.</summary>
		private void Populate(Session s, ushort handle, FieldReader r)
		{
			ulong mac = r.Mac();
			byte index = r.U8();
			ToNode(s, handle, mac, m =>
			{
				if (m.Kind != Kind.CirclePlus) return;
				List<Module> nodes = Modules.Values.Where(x => x != Mc && x != Nc && x.Joined).ToList();
				ulong node = index < nodes.Count ? nodes[index].Mac : ulong.MaxValue;
				s.Reply("IPopulateModulesReply", handle, new FieldWriter().Mac(m.Mac).Mac(node).U8(index).ToString());
			});
		}

		private void SetYearMonthAndFlash(Session s, ushort handle, FieldReader r)
		{
			ulong mac = r.Mac();
			int year = r.U8(), month = r.U8(), minutes = r.U16();
			uint address = r.U32();
			ToNode(s, handle, mac, m =>
			{
				DateTime clock = new DateTime(2000 + year, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMonths(month - 1).AddMinutes(minutes);
				m.SetClockAndLogAddress(clock, Math.Max(address, Module.LogStart));
				s.NodeAck(handle, m.Mac, "HN_OK");
			});
		}

		private void SetSleepBehaviour(Session s, ushort handle, FieldReader r)
		{
			ulong mac = r.Mac();
			byte awake = r.U8();
			int interval = r.U16();
			ToNode(s, handle, mac, m =>
			{
				if (!m.IsSed) return;
				m.AwakeTime = Math.Max((int)awake, 1);
				m.WakeInterval = Math.Max(interval, m.AwakeTime + 1);
				s.NodeAck(handle, m.Mac, "HN_OK");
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
				s.NodeAck(handle, m.Mac, ok ? "HN_ACKSETSCANPARAMS_ACK" : "HN_ACKSETSCANPARAMS_NACK");
			});
		}

		private void Reset(Session s, ushort handle, FieldReader r)
		{
			ulong mac = r.Mac();
			byte delay = r.U8();
			ToNode(s, handle, mac, m =>
			{
				m.ResetDelay = delay;
				s.NodeAck(handle, m.Mac, "HN_OK");
			});
		}

		private void AllowJoinRequest(Session s, ushort handle, FieldReader r)
		{
			AllowJoin = r.Bool();
			s.Ack(handle, "HN_OK");
			// A node that has left asks to join again when joining is allowed.
			if (AllowJoin)
				foreach (Module m in Modules.Values.Where(x => !x.Joined))
					s.Unsolicited("IJoinPermissionRequest", new FieldWriter().Mac(m.Mac).ToString());
		}

		private void JoinPermission(Session s, ushort handle, FieldReader r)
		{
			bool allow = r.Bool();
			ulong mac = r.Mac();
			s.Ack(handle, "HN_OK");
			Module m;
			if (allow && Modules.TryGetValue(mac, out m) && !m.Joined)
			{
				m.Joined = true;
				s.Unsolicited("IModuleJoinedRequest", new FieldWriter().Mac(m.Mac).ToString());
			}
		}

		private void RemoveNode(Session s, ushort handle, FieldReader r)
		{
			ulong nc = r.Mac();
			ulong node = r.Mac();
			ToNode(s, handle, nc, m =>
			{
				Module n;
				bool found = Modules.TryGetValue(node, out n) && n != Nc && n != Mc && n.Joined;
				if (found) n.Joined = false;
				s.Reply("IRemoveNodeReply", handle, new FieldWriter().Mac(node).Mac(m.Mac).U8(found ? 1 : 0).ToString());
			});
		}

		private void SelfRemoval(Session s, ushort handle, FieldReader r)
		{
			ToNode(s, handle, r.Mac(), m =>
			{
				m.Joined = false;
				s.NodeAck(handle, m.Mac, "HN_ACKREQUESTSELFREMOVALFROMNETWORK");
			});
		}

		/// <summary>Switches the relays of the group: here the relay of the module with the group's MAC.</summary>
		private void GroupSwitch(Session s, ushort handle, FieldReader r)
		{
			ulong group = r.Mac();
			s.Ack(handle, "HN_OK");
			Module m;
			var values = new FieldWriter().Mac(group);
			while (r.More)
			{
				byte port = r.U8();
				bool on = r.Bool();
				if (Modules.TryGetValue(group, out m) && m.HasRelay) m.SetRelay(on);
				values.U8(port).Bool(on);
			}
			s.Unsolicited("IBroadcastGroupSwitchReply", values.ToString());
		}

		private void Handles(Session s, ushort handle, FieldReader r)
		{
			s.Ack(handle, "HN_OK");
		}

		/// <summary>Erases the stick's image flash, then takes the new image through XMODEM.</summary>
		private void EswPrepare(Session s, ushort handle, FieldReader r)
		{
			if (r.Mac() != Mc.Mac) { s.Ack(handle, "HN_COMMAND_NOT_ALLOWED"); return; }
			Image = null;
			s.Ack(handle, "HN_FLASH_ERASED");
			s.ReceiveXModem(image =>
			{
				lock (_lock)
				{
					Image = image;
					// The image carries its build time in its last four bytes (seconds since the epoch).
					Mc.ResidingImage = image.Length >= 4 ? Wire.Epoch.AddSeconds(BitConverter.ToUInt32(image, image.Length - 4)) : DateTime.MinValue;
				}
			});
		}

		private void EswValidate(Session s, ushort handle, FieldReader r)
		{
			ulong mac = r.Mac();
			Action<Module> answer = m => s.Reply("IESWValidateReply", handle, new FieldWriter().Mac(m.Mac).Date(m.ResidingImage).ToString());
			if (mac == Mc.Mac) { s.Ack(handle, "HN_OK"); answer(Mc); }
			else ToNode(s, handle, mac, answer);
		}

		/// <summary>The stick sends its residing image to a node, which then holds it.</summary>
		private void EswSend(Session s, ushort handle, FieldReader r)
		{
			ToNode(s, handle, r.Mac(), m =>
			{
				m.ResidingImage = Mc.ResidingImage;
				s.Reply("IESWSendReply", handle, new FieldWriter().Mac(m.Mac).Date(m.ResidingImage).ToString());
			});
		}

		/// <summary>The node starts the image it holds: its firmware becomes the image's date.</summary>
		private void EswActivate(Session s, ushort handle, FieldReader r)
		{
			ulong mac = r.Mac();
			Action<Module> answer = m =>
			{
				m.Firmware = m.ResidingImage;
				s.NodeAck(handle, m.Mac, "HN_OK");
			};
			if (mac == Mc.Mac) { s.Ack(handle, "HN_OK"); answer(Mc); }
			else ToNode(s, handle, mac, answer);
		}

		/// <summary>A sleeping node wakes: it announces itself, a Sense reports and logs, a Scan logs.</summary>
		public void Wake(Session s, Module m)
		{
			m.AwakeUntil = DateTime.UtcNow.AddSeconds(m.AwakeTime);
			s.Unsolicited("IAnnounceAwakeRequest", new FieldWriter().Mac(m.Mac).U8(0).ToString());
			if (m.Kind == Kind.Sense)
			{
				ushort t = m.RawTemperature, h = m.RawHumidity;
				s.Unsolicited("ISenseReportRequest", new FieldWriter().Mac(m.Mac).U16(h).U16(t).ToString());
				m.LogEvent((uint)(t << 16 | h));
			}
		}
	}
}
