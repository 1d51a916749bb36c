/*
 * Exposes stored network and module records as IPWStorageEngine data objects. GetNetworks and
 * GetModulesByNetwork read PWNetwork and PWModule records and copy chosen fields into
 * PWNetworkData and PWModuleData, with module fields placed in a string-keyed Properties map.
 * SaveNetwork and SaveModule take such objects back and find the record by its MAC id written as
 * hex. SaveModule writes back only the four calibration values and then stores the module.
 */
using System;
using System.Collections.Generic;

using Valnelix.Dal;
using Valnelix.IO;
using Valnelix.IO.Data;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;
using Valnelix.Util;

namespace Valnelix.Core {

	class HalStorage : IPWStorageEngine {

		#region IPWStorageEngine Members

		public IList<PWNetworkData> GetNetworks {
			get {
				IList<PWNetwork> networks = PWNetwork.List;
				List<PWNetworkData> ndata = new List<PWNetworkData>(networks.Count);
				foreach (PWNetwork netw in networks) {
					PWNetworkData n = new PWNetworkData();
					n.BaseVersion = new PWSimpleVersion(netw.MC.ProtocolVersion);
					n.MacId = netw.MACId;
					ndata.Add(n);
				}
				return ndata;
			}
		}

		/// <summary>
		/// A zero id returns null, and an id with no stored network (Id 0) returns an empty list.
		/// Any exception while copying ends the loop and returns the modules gathered so far.
		/// </summary>
		public IList<PWModuleData> GetModulesByNetwork(ulong netwuid) {
			if (netwuid == 0) {
				return null;
			}
			String macaddress = PWHexEncoding.UInt64ToHexString(netwuid);
			PWNetwork netw = PWNetwork.GetByAddress(macaddress);

			if (netw.Id == 0) {
				return new List<PWModuleData>();
			}

			IList<PWModule> modules = netw.Modules;
			List<PWModuleData> mdata = new List<PWModuleData>(modules.Count);
			try {
				foreach (PWModule mod in modules) {
					// Modules whose firmware version is at or before VALNELIX_MINDATE are left
					// out.
					if(mod.FirmwareVersion <= Constant.VALNELIX_MINDATE) {
						// invalid module
						continue;
					}
					PWModuleData m = new PWModuleData();
					m.MacId = mod.MACId;
					m.NetworkMacId = netwuid;
					PWModuleType modtype = (PWModuleType)mod.Type;
					if (modtype >= 0) { // test validity (for expansion)
						m.Properties.Add("MAC", mod.MACAddress);
						// Moment records when this snapshot was built, not a value read from the
						// module.
						m.Properties.Add("Moment", DateTime.Now);
						m.Properties.Add("NodeType", modtype);
						m.Properties.Add("Timestamp", mod.FirmwareVersion);
						m.Properties.Add("YearMonthMinute", new PWClockInfo(mod.LogDate));
						m.Properties.Add("PN", mod.HardwareVersion);
						m.Properties.Add("Hz", (PWBasicModuleHz)mod.Hz);
						// The calibration keys exist only for ZigBee modules with a power meter,
						// and SaveModule reads exactly these four keys back.
						if (mod.HasPowerMeter && mod.IsZigBee) {
							m.Properties.Add("GainA", (float)mod.GainA);
							m.Properties.Add("GainB", (float)mod.GainB);
							m.Properties.Add("OffsetNoise", (float)mod.OffsetNoise);
							m.Properties.Add("OffsetTotal", (float)mod.OffsetTotal);
						}
						switch (modtype) {
							case PWModuleType.Circle:
								m.Properties.Add("AutoRemove", true);
								break;
						}
						mdata.Add(m);
					}
				}
			} catch (Exception) {
			}
			return mdata;
		}

		public void SaveNetwork(PWNetworkData ndata) {
			String macaddress = PWHexEncoding.UInt64ToHexString(ndata.MacId);
			PWNetwork netw = PWNetwork.GetByAddress(macaddress);
			netw.MACAddress = macaddress;
		}

		public void SaveModule(PWModuleData mdata) {
			String macaddress = PWHexEncoding.UInt64ToHexString(mdata.MacId);
			PWModule mod = PWModule.GetByAddress(mdata.MacId);

			// A module not found in storage (Id 0) is left untouched.
			if (mod.Id == 0) {
				return;
			}

			mod.GainA = (float)mdata.Properties["GainA"];
			mod.GainB = (float)mdata.Properties["GainB"];
			mod.OffsetNoise = (float)mdata.Properties["OffsetNoise"];
			mod.OffsetTotal = (float)mdata.Properties["OffsetTotal"];

			mod.Store();
		}

		#endregion
	}
}
