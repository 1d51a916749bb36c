using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Valnelix.Util
{
	/// <summary>
	/// Conversions between binary values and their hex text, and hashes.
	/// </summary>
	public static class PWBin
	{
		public static bool IsHex(string s)
		{
			if (string.IsNullOrEmpty(s)) return false;
			foreach (char c in s)
			{
				if (!Uri.IsHexDigit(c)) return false;
			}
			return true;
		}

		/// <summary>
		/// The bytes of the text s (UTF-8): an HTTP body, a UDP announce.
		/// </summary>
		public static byte[] StrToByteArray(string s)
		{
			return Encoding.UTF8.GetBytes(s);
		}

		/// <summary>
		/// MD5 of the UTF-8 bytes of s, as 32 upper-case hex digits.
		/// </summary>
		public static string MD5(string s)
		{
			using (MD5 md5 = System.Security.Cryptography.MD5.Create())
			{
				byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(s));
				StringBuilder sb = new StringBuilder(32);
				foreach (byte b in hash)
				{
					sb.Append(b.ToString("X2"));
				}
				return sb.ToString();
			}
		}

		public static string UInt32ToHexString(uint value)
		{
			return value.ToString("X8");
		}

		public static uint HexStringToUInt32(string s)
		{
			return uint.Parse(s, NumberStyles.HexNumber);
		}

		public static string UInt64ToHexString(ulong value)
		{
			return value.ToString("X16");
		}

		/// <summary>
		/// The hex text as a number; no text (a module without a MAC, such as a Modbus meter) is 0.
		/// </summary>
		public static ulong HexStringToUInt64(string s)
		{
			if (String.IsNullOrEmpty(s)) return 0;
			return ulong.Parse(s, NumberStyles.HexNumber);
		}

		/// <summary>
		/// Eight hex digits of Unix seconds to the UTC date; null when the text isn't such a value.
		/// </summary>
		public static DateTime? HexStringToTimeStampDateTime(string s)
		{
			uint seconds;
			if (s == null || !uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out seconds))
			{
				return null;
			}
			return PWFormat.UnixDateSecondsToUTCDateTime(seconds);
		}

		/// <summary>
		/// Text sent as hex digits ("4B323031" is "K201") is decoded; any other text is returned
		/// as it is.
		/// </summary>
		public static string CheckHexStringToString(string s)
		{
			if (!IsHex(s) || (s.Length & 1) != 0) return s;
			byte[] result = new byte[s.Length / 2];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = byte.Parse(s.Substring(i * 2, 2), NumberStyles.HexNumber);
			}
			return Encoding.ASCII.GetString(result);
		}

		public static string Reverse(string s)
		{
			char[] chars = s.ToCharArray();
			Array.Reverse(chars);
			return new string(chars);
		}
	}
}
