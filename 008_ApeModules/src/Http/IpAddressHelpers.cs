using System;
using System.Net;
using System.Net.Sockets;

namespace Http
{
	/// <summary>
	/// Subnet utilities
	/// </summary>
	internal class IpAddressHelpers
	{
		/// <summary>
		/// Converts an IP address contained in a System.String to a System.UInt32.
		/// </summary>
		/// <param name="ip">The IP address to convert.</param>
		/// <returns>A System.UInt32 containing the value of the Internet address.</returns>
		public static uint ParseIpv4ToUInt(string ip)
		{
			uint result = 0;
			try
			{
				int i = 3;
				foreach (string     str in ip.Split(new char[] { '.' }))
					result += (Convert.ToUInt32(str) & 0xFF) << (i--) * 0x8;
			}
			catch
			{
				result = 0;
			}
			return result;
		}

		/// <summary>
		/// Return the IP address with limited significant bits.
		/// </summary>
		public static IPAddress ApplyPrefixMask(IPAddress ip, int maskBit)
		{
			byte[] addressBytes = ip.GetAddressBytes();

			// Always walks 16 bytes, so it expects a 16-byte IPv6 address; a 4-byte IPv4 array
			// would index past its end.
			for (int index = 0; index < 16; ++index)
			{
				if (maskBit >= 0x8)
				{
					addressBytes[index] &= 0xFF;
				}
				else if (maskBit <= 0)
				{
					addressBytes[index] = 0x00;
				}
				else
				{
					// Partial byte keeps the top maskBit bits, e.g. maskBit 3 gives 0xE0.
					addressBytes[index] &= (byte)(0xFF << (0x8 - maskBit));
				}

				// maskBit drops 8 per byte, so a prefix of 20 keeps two whole bytes, the top 4
				// bits of the third and zeroes the rest.
				maskBit -= 0x8;
			}

			return new IPAddress(addressBytes);
		}

		/// <summary>
		/// Return the IP address with limited significant bits.
		/// </summary>
		public static IPAddress AndAddresses(IPAddress ip, IPAddress mask)
		{
			byte[] ip_octet = ip.GetAddressBytes();
			byte[] mask_octet = mask.GetAddressBytes();

			// Both addresses must have the same byte length; a shorter mask throws.
			for (int index = 0; index < ip_octet.Length; ++index)
			{
				ip_octet[index] &= mask_octet[index];
			}

			return new IPAddress(ip_octet);
		}

		/// <summary>
		/// Returns true if an IP address is an IPv6 address.
		/// </summary>
		public static bool IsIpv6Text(string s)
		{
			IPAddress address;
			return IPAddress.TryParse(s, out address) && IsIpv6Address(address);
		}

		/// <summary>
		/// Returns true if an IP address is an IPv6 address.
		/// </summary>
		public static bool IsIpv6Address(IPAddress ipAddress)
		{
			if (ipAddress.AddressFamily.ToString() == ProtocolFamily.InterNetworkV6.ToString())
				return true;
			return false;
		}
	}
}
