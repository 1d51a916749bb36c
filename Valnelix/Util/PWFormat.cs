using System;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Valnelix.Util
{
	public class PWFormat
	{
		/// <summary>
		/// Formats with the local offset from "zzz", for example 2021-03-05T14:07:09+01:00; a UTC
		/// value gives +00:00.
		/// </summary>
		public static string ISODateStringTZ(DateTime dt)
		{
			return dt.ToString("yyyy-MM-ddTHH:mm:sszzz");
		}

		public static string ISODateTimeString(DateTime dt)
		{
			return dt.ToString("yyyy-MM-dd HH:mm:ss");
		}

		public static string ISODateString(DateTime dt)
		{
			return dt.ToString("yyyy-MM-dd");
		}

		public static string ISOUTCDateString(DateTime dt)
		{
			return dt.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
		}

		public static string CompactDateString(DateTime dt)
		{
			return dt.ToString("yyyyMMdd");
		}

		public static string CompactDateTimeString(DateTime dt)
		{
			return dt.ToString("yyyyMMddHHmmss");
		}

		public static string LocalDateString(DateTime dt)
		{
			return dt.ToShortDateString();
		}

		public static string LocalTimeString(DateTime dt)
		{
			return dt.ToShortTimeString();
		}

		/// <summary>
		/// Returns year * 100 + week, so week 7 of 2021 becomes 202107.
		/// </summary>
		public static int WeekNumber(DateTime date)
		{
			try
			{
				// Extract country dependent calendar settings.
				System.Globalization.CultureInfo cultureInfo =
					System.Globalization.CultureInfo.CurrentUICulture;

				System.Globalization.Calendar calendar =
					cultureInfo.DateTimeFormat.Calendar;

				System.Globalization.CalendarWeekRule calendarWeekRule =
					cultureInfo.DateTimeFormat.CalendarWeekRule;

				DayOfWeek dayOfWeek =
					cultureInfo.DateTimeFormat.FirstDayOfWeek;

				// Return the week of our date.
				int week = calendar.GetWeekOfYear(date, calendarWeekRule, dayOfWeek);
				// The culture rule can put early January days in week 52 or 53 of the year before,
				// so those days take the previous year, e.g. 1 January 2021 in week 53 gives
				// 202053.
				return (week > 50 && date.Month < 12) ? ((date.Year - 1) * 100 + week) : (date.Year * 100 + week);
			}
			catch
			{
			}
			// Reached only when the calendar lookup throws; the date is then reported as week 1 of
			// its own year.
			return date.Year * 100 + 1;
		}

		public static DateTime UnixDateSecondsToUTCDateTime(double sec)
		{
			return Constant.UNIX_EPOCH.AddSeconds(sec);
		}

		public static int UtcDateTimeToUnixDateSeconds(DateTime utcDateTime)
		{
			// Local or unspecified values are converted first so the offset from 1970 is taken in
			// UTC.
			if (utcDateTime.Kind != DateTimeKind.Utc)
			{
				utcDateTime = utcDateTime.ToUniversalTime();
			}

			// Dates before 1970 are clamped to 0 rather than returned as negative seconds.
			return (int)Math.Max((utcDateTime - Constant.UNIX_EPOCH).TotalSeconds, 0.0);
		}

		private static string _baseMac = "000D6F0000000000";
		public static string BaseMac
		{
			get { return _baseMac; }
		}

		private readonly static char[] _macleadchars = new char[] { ' ', '0' };
		/// <summary>
		/// A 16 digit hex address with a known prefix loses its first eight digits, and leading
		/// zeros or spaces in the next two are trimmed: "000D6F0001234567" becomes "1234567". Any
		/// other input is returned unchanged.
		/// </summary>
		public static string ToShortMac(string mac)
		{
			// Convert full 16 digit mac addresses with a known prefix to short node mac addresses
			if (mac.Length == 16 && PWBin.IsHex(mac))
			{
				if (mac.StartsWith("000D6F") || mac.StartsWith("000474"))
				{
					mac = mac.Substring(8, 2).TrimStart(_macleadchars) + mac.Substring(10);
				}
			}
			return mac;
		}

		public static string ToMac(string basemac, string mac)
		{
			if (mac.Length > 16)
			{
				return mac.Substring(0, 16);
			}
			else
			{
				// Short addresses are left-padded from the base: "A1B2C3" becomes
				// "000D6F0000A1B2C3". Anything over 16 characters is cut to 16.
				return basemac.Substring(0, basemac.Length - mac.Length) + mac;
			}
		}

		public static string ToMac(string mac)
		{
			return PWFormat.ToMac(PWFormat._baseMac, mac);
		}

		public static int FindMac(IList<string> macs, string mac1)
		{
			// Locks the list itself, so writers must lock the same list object for this to guard
			// the scan.
			lock (macs)
			{
				for (int i = 0; i < macs.Count; i++)
				{
					if (PWFormat.MatchMac(mac1, macs[i]))
					{
						return i;
					}
				}
			}
			return -1;
		}

		public static bool MatchMac(string mac1, string mac2)
		{
			// minlen is the number of digits the shorter address lacked, that is, how much of the
			// full form came from padding.
			int minlen = 16 - Math.Min(mac1.Length, mac2.Length);

			if (mac1.Length != 16) mac1 = ToMac(mac1);
			if (mac2.Length != 16) mac2 = ToMac(mac2);

			if (mac1 != mac2)
			{
				// Full forms with different prefixes still match when the last padded digit is '0'
				// and the rest agrees: "0004740000A1B2C3" and "A1B2C3" give minlen 10 and compare
				// the equal tails "A1B2C3".
				if (minlen > 0 && (mac1[minlen - 1] == '0' || mac2[minlen - 1] == '0'))
				{
					return mac1.Substring(minlen) == mac2.Substring(minlen);
				}
				else
				{
					return false;
				}
			}
			else
			{
				return true;
			}
		}

		public static bool MatchMac(string basemac, string mac1, string mac2)
		{
			int minlen = 16 - Math.Min(mac1.Length, mac2.Length);
			if (mac1.Length != 16) mac1 = PWFormat.ToMac(basemac, mac1);
			if (mac2.Length != 16) mac2 = PWFormat.ToMac(basemac, mac2);
			if (mac1 != mac2)
			{
				if (minlen > 0 && (mac1[minlen - 1] == '0' || mac2[minlen - 1] == '0'))
				{
					return mac1.Substring(minlen) == mac2.Substring(minlen);
				}
				else
				{
					return false;
				}
			}
			else
			{
				return true;
			}
		}

		public static bool ValidateName(string name)
		{
			// Null reports false, while an empty name or one with a character outside the allowed
			// set throws.
			if (name == null) return false;
			if (name.Length == 0)
			{
				throw new PWException("{Name may not be empty}");
			}

			// The class is negated, so any match is a run of disallowed characters.
			Regex validChars =
				new Regex(@"[^\w\x20`\!@#\$%\^&\*\(\)\-_\+\=\{\}\[\]\:\;\'\,\.\<\>\/\\\?]+");
			Match m = validChars.Match(name);
			if (m.Success)
			{
				throw new PWException("{Invalid characters in name {0}}");
			}
			return true;
		}
	}
	/*
	 *  PWWin32
	 * 
	 * 	class with native windows functions
	 * 
	 */

	public class PWWin32
	{
		/// <summary>
		/// Field order and sizes must match the native WinHTTP structure, because the struct is
		/// passed by reference.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct WINHTTP_AUTOPROXY_OPTIONS
		{
			[MarshalAs(UnmanagedType.U4)]
			public int dwFlags;
			[MarshalAs(UnmanagedType.U4)]
			public int dwAutoDetectFlags;
			public String lpszAutoConfigUrl;
			public IntPtr lpvReserved;
			[MarshalAs(UnmanagedType.U4)]
			public int dwReserved;
			public bool fAutoLoginIfChallenged;
		}

		// WINHTTP_PROXY_INFO
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct WINHTTP_PROXY_INFO
		{
			[MarshalAs(UnmanagedType.U4)]
			public int dwAccessType;
			public String lpszProxy;
			public String lpszProxyBypass;
		}

		private const int WM_SYSCOMMAND = 0x112;
		private const int SC_CLOSE = 0xF060;
		private const int SW_HIDE = 0;
		private const int SW_SHOWNORMAL = 1;
		private const int SW_SHOWMINIMIZED = 2;
		private const int SW_SHOWMAXIMIZED = 3;
		private const int SW_SHOWNOACTIVATE = 4;
		private const int SW_RESTORE = 9;
		private const int SW_SHOWDEFAULT = 10;

		public const int WINHTTP_ACCESS_TYPE_DEFAULT_PROXY = 0;
		public const int WINHTTP_ACCESS_TYPE_NO_PROXY = 1;
		public const int WINHTTP_ACCESS_TYPE_NAMED_PROXY = 3;

		public const int WINHTTP_AUTOPROXY_AUTO_DETECT = 0x00000001;
		public const int WINHTTP_AUTOPROXY_CONFIG_URL = 0x00000002;
		public const int WINHTTP_AUTOPROXY_RUN_INPROCESS = 0x00010000;
		public const int WINHTTP_AUTOPROXY_RUN_OUTPROCESS_ONLY = 0x00020000;

		public const int WINHTTP_AUTO_DETECT_TYPE_DHCP = 0x00000001;
		public const int WINHTTP_AUTO_DETECT_TYPE_DNS_A = 0x00000002;

		[DllImport("User32")]
		private static extern bool SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);
		[DllImport("User32")]
		private static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);
		[DllImport("User32")]
		private static extern bool ShowWindowAsync(IntPtr hwnd, int nCmdShow);
		[DllImport("User32")]
		private static extern bool SetForegroundWindow(IntPtr hwnd);
		[DllImport("User32")]
		private static extern bool ActivateWindow(IntPtr hwnd);
		[DllImport("User32")]
		private static extern bool IsIconic(IntPtr hWnd);
		[DllImport("User32")]
		private static extern bool IsZoomed(IntPtr hWnd);

		[DllImport("winhttp.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool WinHttpGetProxyForUrl(
			IntPtr hSession,
			string lpcwszUrl,
			ref WINHTTP_AUTOPROXY_OPTIONS pAutoProxyOptions,
			ref WINHTTP_PROXY_INFO pProxyInfo);

		[DllImport("winhttp.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr WinHttpOpen(
			string pwszUserAgent,
			int dwAccessType,
			IntPtr pwszProxyName,
			IntPtr pwszProxyBypass,
			int dwFlags);

		[DllImport("winhttp.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool WinHttpCloseHandle(IntPtr hInternet);

		[DllImport("iphlpapi.dll", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern Int32 SendARP(Int32 DestIP, Int32 SrcIP, byte[] pMacAddr, ref UInt32 PhyAddrLen);

		public static void BringWindowToFront(IntPtr hwnd)
		{
			try
			{
				SetForegroundWindow(hwnd);
				if (!IsZoomed(hwnd))
				{
					// Restoring only windows that are not maximized keeps a maximized window from
					// being shrunk.
					ShowWindowAsync(hwnd, SW_RESTORE);
				}
				ActivateWindow(hwnd);
			}
			catch
			{
			}
		}

		public static byte[] GetMacUsingARP(IPAddress ip)
		{
			var macAddr = new byte[6];
			var macAddrLen = (uint)macAddr.Length;

			// The IPv4 address goes in as a 32 bit int. The buffer length is passed in and updated
			// by the call. Any non-zero result means no address was resolved.
			if (SendARP(unchecked((int)(ip.Address)), 0, macAddr, ref macAddrLen) != 0)
			{
				return null;
			}

			return macAddr;
		}
	}
}
