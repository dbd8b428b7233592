using System;
using System.Net;
using System.Text;

namespace LanriTo
{
	public static class Utils
	{
		// BinaryWriter and BinaryReader are little-endian, so the wire ints are swapped here.
		public static int toBigEndian(int value)
		{
			return IPAddress.HostToNetworkOrder(value);
		}

		public static int fromBigEndian(int value)
		{
			return IPAddress.NetworkToHostOrder(value);
		}

		/// <summary>
		/// Milliseconds since the Unix epoch.
		/// </summary>
		public static long CurrentTimeMillis()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}

		public static string strToHex(string str)
		{
			return Tokens.ToHex(Encoding.UTF8.GetBytes(str));
		}

		public static string strFromHex(string hex)
		{
			return Encoding.UTF8.GetString(Tokens.hexToBytes(hex));
		}
	}
}
