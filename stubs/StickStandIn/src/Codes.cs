// Stand-in for the USB stick: the command codes, ack codes and module type numbers of the IO stack (008).
using System;
using System.Collections.Generic;

namespace StickStandIn
{
	/// <summary>
	/// Gives each of the IO stack's command interfaces its code. The codes written in the IO stack's own
	/// request and reply classes are taken as they are there.
	/// </summary>
	internal static class Codes
	{
		private static readonly Dictionary<string, string> Requests = new Dictionary<string, string>
		{
			{ "IPublicNetworkInfoRequest", "0001" },
			{ "IJoinPermisionReply", "0007" },
			{ "IESWPrepareRequest", "000B" },
			{ "IBroadcastGroupSwitchRequest", "0047" },
			{ "ISelfRemovalRequest", "0051" },
			{ "IGetFeatureSetRequest", "005F" },
			{ "ISetScanParametersRequest", "0101" },
			{ "IStackStatusRequest", "8000" },
			{ "INCOwnershipRequest", "8001" },
			{ "IModuleInfoRequest", "8002" },
			{ "IPingRequest", "8003" },
			{ "ICalibrationRequest", "8004" },
			{ "IPowerMeterInfoRequest", "8005" },
			{ "IGetClockRequest", "8006" },
			{ "IGetRTCClockRequest", "8007" },
			{ "ISetRelayRequest", "8008" },
			{ "IReadFlashRequest", "8009" },
			{ "IPopulateModulesRequest", "800A" },
			{ "ISetYearMonthAndFlashAddressRequest", "800B" },
			{ "ISetSleepBehaviourRequest", "800C" },
			{ "IResetRequest", "800D" },
			{ "IAllowModulesToJoinRequest", "800E" },
			{ "IRemoveNodeRequest", "800F" },
			{ "ISetHandlesOnRequest", "8010" },
			{ "ISetHandlesOffRequest", "8011" },
			{ "IESWValidateRequest", "8012" },
			{ "IESWSendRequest", "8013" },
			{ "IESWActivateRequest", "8014" },
		};

		private static readonly Dictionary<string, string> Replies = new Dictionary<string, string>
		{
			{ "IAckReply", "9000" },
			{ "IStackStatusReply", "9001" },
			{ "IPublicNetworkInfoReply", "9002" },
			{ "INCOwnershipReply", "9003" },
			{ "IModuleInfoReply", "9004" },
			{ "IGetFeatureSetReply", "9005" },
			{ "IPingReply", "9006" },
			{ "ICalibrationReply", "9007" },
			{ "IPowerMeterInfoReply", "9008" },
			{ "IGetClockReply", "9009" },
			{ "IGetRTCClockReply", "900A" },
			{ "ISetRelayReply", "900B" },
			{ "IReadFlashReply", "900C" },
			{ "IPopulateModulesReply", "900D" },
			{ "IRemoveNodeReply", "900E" },
			{ "IESWValidateReply", "900F" },
			{ "IESWSendReply", "9010" },
			{ "IAnnounceAwakeRequest", "9011" },
			{ "IJoinPermissionRequest", "9012" },
			{ "IModuleJoinedRequest", "9013" },
			{ "ISenseReportRequest", "9014" },
			{ "IBroadcastGroupSwitchReply", "9015" },
		};

		private static readonly Dictionary<string, ushort> Acks = new Dictionary<string, ushort>
		{
			{ "HN_OK", 0x00C1 },
			{ "HN_EMBER_STACK_ERROR", 0x00C2 },
			{ "HN_COMMAND_NOT_ALLOWED", 0x00C3 },
			{ "HN_COMMAND_INVALID", 0x00C4 },
			{ "HN_FLASH_ERASED", 0x00C5 },
			{ "HN_PUBLIC_NETWORK_INFO_COMPLETE", 0x00C6 },
			{ "HN_ACKREQUESTSELFREMOVALFROMNETWORK", 0x00C7 },
			{ "HN_ACKSETSCANPARAMS_ACK", 0x00C8 },
			{ "HN_ACKSETSCANPARAMS_NACK", 0x00C9 },
		};

		/// <summary>The ack of a node (version 2.5 layout: MAC and code).</summary>
		public const string NodeAck = "0100";

		public static string RequestName(string code)
		{
			foreach (KeyValuePair<string, string> p in Requests)
				if (p.Value == code) return p.Key;
			return null;
		}

		public static string Reply(string name) { return Replies[name]; }

		public static ushort Ack(string name) { return Acks[name]; }

		/// <summary>The module type byte, as the IO stack's PWModuleType numbers it.</summary>
		public static byte ModuleType(Kind kind)
		{
			switch (kind)
			{
				case Kind.Stick: return 0;
				case Kind.CirclePlus: return 1;
				case Kind.Circle: return 2;
				case Kind.Switch: return 3;
				case Kind.Scan: return 4;
				default: return 5;
			}
		}
	}
}
