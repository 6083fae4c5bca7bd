/*
 * Holds static string fields and a byte table whose fixed-offset segments are decoded to text
 * through the table's encoding on every call.
 */
namespace ApeModules
{
	// Obfuscated string holders: blank placeholders for hidden strings.
	internal static class nn
	{
		internal static readonly string dff = "";
		internal static readonly string dfe = "";
	}

	internal static class mv
	{
		internal static readonly string cyc = "";
		internal static readonly string cyb = "";
	}
}

namespace App.Popup
{
	// The hidden string store's members that PasswordHasher reads: blank placeholders, a zero-filled blob as long as they read.
	internal static class StringTable
	{
		/// <summary>
		/// Cast on every read, so assigning anything but an Encoding makes the reads throw
		/// InvalidCastException.
		/// </summary>
		internal static object TextEncoding = System.Text.Encoding.Unicode;

		/// <summary>
		/// 8274 bytes; the furthest segment, 8262 plus 12, ends exactly at the last byte, so a
		/// shorter table makes GetString throw ArgumentOutOfRangeException.
		/// </summary>
		internal static object DataBlob = new byte[8274];

		internal static string ReadSegment6176Len12()
		{
			// Offsets and lengths count bytes; with UTF-16, 12 bytes decode to 6 characters.
			return ((System.Text.Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6176, 12);
		}

		internal static string ReadSegment6448Len22()
		{
			return ((System.Text.Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6448, 22);
		}

		internal static string ReadSegment6728Len20()
		{
			return ((System.Text.Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6728, 20);
		}

		internal static string ReadSegment7990Len128()
		{
			// 128 bytes decode to 64 characters.
			return ((System.Text.Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 7990, 128);
		}

		internal static string ReadSegment8214Len10()
		{
			return ((System.Text.Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8214, 10);
		}

		internal static string ReadSegment8262Len12()
		{
			return ((System.Text.Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8262, 12);
		}
	}
}
