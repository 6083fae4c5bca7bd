/*
 * Derives per-machine key strings from the system volume serial and keeps trial entries as
 * registry subkey names, plus two-line records in isolated storage. The volume serial becomes a
 * five-character computer id. That id seeds an RC4-style cipher, and its bytes are mixed with
 * KeyTables.Coefficients to give the cached license and computer keys used in registry paths. One
 * instance cursor (byteIndex, bitMask) is moved by WriteBits, ReadBits, TransformBits, InitCipher
 * and BuildCharIndex, so after any of them it is not at the start of a bit sequence. TransformBits
 * maps inputBits to outputBits through a table-driven quadratic parity function.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using App.Popup;
using Stamp = Talvotra.Ape.HardKey.TrialKey;

namespace Licensing.Core
{
	internal partial class LicenseManager
	{
		/// <summary>
		/// Cursor bit inside the byte at byteIndex, moving from bit 0 upward; a zero mask makes the
		/// first step skip a byte without touching any bit, so callers set it to 1 before packing
		/// or reading.
		/// </summary>
		private byte bitMask;
		private readonly byte[] outputBits;
		private readonly byte[] inputBits;
		/// <summary>
		/// Also used as a scratch index by InitCipher, BuildCharIndex and TransformBits, which
		/// leave it pointing somewhere unrelated to inputBits or outputBits.
		/// </summary>
		private int byteIndex;
		/// <summary>
		/// Permutation of 0..255 that, with cipherI and cipherJ, forms the generator state filled
		/// by InitCipher and advanced by NextCipherByte.
		/// </summary>
		private readonly byte[] cipherState;
		private int cipherI;
		private int cipherJ;
		private static readonly string keyAlphabet;
		/// <summary>
		/// Stays -1 until BuildCharIndex has run once, acting as that table's built flag.
		/// </summary>
		private int alphabetLength;
		private readonly int[] charIndex;
		/// <summary>
		/// Shared by all instances; a '\0' in element 0 means the id has not been worked out yet.
		/// </summary>
		private static readonly char[] computerId;
		private static readonly char[] hexDigits;
		/// <summary>
		/// Process-wide cache for GetLicenseKey, recomputed only while its Length is 0; computerKey
		/// below plays the same role for GetComputerKey.
		/// </summary>
		private static string licenseKey;
		private string registryRoot;
		private static string computerKey;

		[DllImport("kernel32.dll", CharSet=CharSet.Ansi)]
		private static extern long GetVolumeInformation(string rootPath, StringBuilder volumeName, uint volumeNameSize, ref uint serialNumber, ref uint maxComponentLength, ref uint fileSystemFlags, StringBuilder fileSystemName, uint fileSystemNameSize);

		public LicenseManager()
		{
			this.outputBits = new byte[16];
			this.inputBits = new byte[16];
			this.cipherState = new byte[256];
			this.alphabetLength = -1;
			this.charIndex = new int[256];
			this.registryRoot = (string)StringTable.ReadSegment8434Len46();
		}

		/// <summary>
		/// Stores the low count bits of value, least significant first, at the cursor in inputBits,
		/// setting or clearing each bit so older contents are overwritten; e.g. value 5, count 3
		/// from bitMask 1 writes 1, 0, 1 into bits 0 to 2.
		/// </summary>
		private void WriteBits(int value, int count)
		{
			byte mask = 1;
			for (int i = count; i > 0; i--)
			{
				if ((value & mask) != 0)
				{
					this.inputBits[this.byteIndex] |= this.bitMask;
				}
				else
				{
					this.inputBits[this.byteIndex] &= (byte)(~this.bitMask);
				}
				mask <<= 1;
				this.bitMask <<= 1;
				if (this.bitMask == 0)
				{
					this.bitMask = 1;
					this.byteIndex++;
				}
			}
		}

		private static byte GetBit(byte[] table, int index, byte mask)
		{
			int num;
			if ((table[index] & mask) == 0)
			{
				num = 0;
			}
			else
			{
				num = 1;
			}
			return (byte)num;
		}

		/// <summary>
		/// Steps a (byte, bit) position by one bit; mask 0x80 shifts to 0, which moves to bit 0 of
		/// the next byte.
		/// </summary>
		private static void AdvanceBit(ref int index, ref byte mask)
		{
			mask = (byte)(mask << 1);
			if (mask == 0)
			{
				index++;
				mask = 1;
			}
		}

		/// <summary>
		/// Mirror of WriteBits over outputBits: value is cleared, then rebuilt from count bits at
		/// the cursor, least significant first.
		/// </summary>
		private void ReadBits(ref int value, int count)
		{
			int mask = 1;
			value = 0;
			for (int i = count; i > 0; i--)
			{
				if ((this.outputBits[this.byteIndex] & this.bitMask) != 0)
				{
					value |= mask;
				}
				mask <<= 1;
				this.bitMask <<= 1;
				if (this.bitMask == 0)
				{
					this.bitMask = 1;
					this.byteIndex++;
				}
			}
		}

		/// <summary>
		/// Each of OutputBitCount result bits is the parity of a constant coefficient, plus one
		/// coefficient per input bit, plus one per input pair j&lt;k, all read in that order from
		/// KeyTables.Coefficients.
		/// </summary>
		private void TransformBits()
		{
			// Unpacks the packed input into one byte per bit so that pair terms can be formed by
			// multiplication.
			byte[] data = new byte[KeyTables.InputBitCount];
			this.bitMask = 1;
			int inputIndex = 0;
			for (int i = 0; i < KeyTables.InputBitCount; i++)
			{
				data[i] = ((this.inputBits[inputIndex] & this.bitMask) != 0) ? ((byte)1) : ((byte)0);
				this.bitMask <<= 1;
				if (this.bitMask == 0)
				{
					this.bitMask = 1;
					inputIndex++;
				}
			}
			// From here byteIndex walks Coefficients while bitMask walks outputBits; on return
			// byteIndex is left inside the table.
			this.byteIndex = 0;
			byte tableMask = this.bitMask = 1;
			int outputIndex = 0;
			for (int i = 0; i < KeyTables.OutputBitCount; i++)
			{
				byte sum = GetBit(KeyTables.Coefficients, this.byteIndex, tableMask);
				AdvanceBit(ref this.byteIndex, ref tableMask);
				for (int j = 0; j < KeyTables.InputBitCount; j++)
				{
					if (GetBit(KeyTables.Coefficients, this.byteIndex, tableMask) != 0)
					{
						// sum is a byte and may wrap, but only its low bit is kept and wrapping
						// modulo 256 keeps parity; e.g. 255 + 1 gives 0, still even.
						sum += data[j];
					}
					AdvanceBit(ref this.byteIndex, ref tableMask);
				}
				for (int j = 0; j < KeyTables.InputBitCount - 1; j++)
				{
					for (int k = j + 1; k < KeyTables.InputBitCount; k++)
					{
						if (GetBit(KeyTables.Coefficients, this.byteIndex, tableMask) != 0)
						{
							sum += (byte)(data[j] * data[k]);
						}
						AdvanceBit(ref this.byteIndex, ref tableMask);
					}
				}
				if ((sum & 1) != 0)
				{
					this.outputBits[outputIndex] |= this.bitMask;
				}
				else
				{
					this.outputBits[outputIndex] &= (byte)(~this.bitMask);
				}
				this.bitMask <<= 1;
				if (this.bitMask == 0)
				{
					this.bitMask = 1;
					outputIndex++;
				}
				// Each output bit's coefficient block starts on a byte boundary; with 4 input bits
				// a block is 1 + 4 + 6 = 11 bits, ending at bit 3 of the second byte, so the next
				// block begins two bytes on.
				if (tableMask > 1)
				{
					this.byteIndex++;
					tableMask = 1;
				}
			}
		}

		/// <summary>
		/// Keeps only printable ASCII, space through tilde (0x20 to 0x7E).
		/// </summary>
		private static string FilterPrintable(string source)
		{
			string text = "";
			for (int i = 0; i != source.Length; i++)
			{
				if (source[i] >= ' ' && source[i] < '\x007f')
				{
					text += source[i];
				}
			}
			return text;
		}

		/// <summary>
		/// Drops spaces and control characters and upper-cases the rest, keeping punctuation; e.g.
		/// " ab-c d" becomes "AB-CD".
		/// </summary>
		private static string NormalizeKey(string source)
		{
			string text = "";
			for (int i = 0; i != source.Length; i++)
			{
				if (source[i] > ' ')
				{
					text += char.ToUpperInvariant(source[i]);
				}
			}
			return text;
		}

		/// <summary>
		/// RC4-style key schedule; a negative length means the whole seed. Key byte i starts as (i
		/// + 13) &amp; 0xff and, when length &gt; 0, is XORed with the low byte of length plus a
		/// seed character, reading the seed cyclically; e.g. length 5 and 'A' (65) give 13 ^ 70 =
		/// 75 for i = 0.
		/// </summary>
		private void InitCipher(string seed, int length)
		{
			byte[] keyBytes = new byte[0x100];
			string text = seed;
			this.byteIndex = 0;
			if (length < 0)
			{
				length = seed.Length;
			}
			int j = 0;
			int remaining = length;
			for (int i = 0; i < 0x100; i++)
			{
				this.cipherState[i] = (byte)i;
				keyBytes[i] = (byte)((i + 13) & 0xff);
				if (length > 0)
				{
					keyBytes[i] ^= (byte)(length + (byte)text[this.byteIndex]);
					if (--remaining == 0)
					{
						text = seed;
						this.byteIndex = 0;
						remaining = length;
					}
					else
					{
						this.byteIndex++;
					}
				}
			}
			// Both indices are reset, so the same seed always yields the same byte stream, which
			// GetLicenseKey and GetComputerKey rely on.
			this.cipherI = 0;
			this.cipherJ = (j = 0);
			for (int i = 0; i < 0x100; i++)
			{
				j = (j + this.cipherState[i] + keyBytes[i]) & 0xff;
				byte swap = this.cipherState[i];
				this.cipherState[i] = this.cipherState[j];
				this.cipherState[j] = swap;
			}
		}

		/// <summary>
		/// One RC4 output step: advance i, add S[i] to j, swap, return S[S[i] + S[j]]. Each call
		/// moves the shared state, so the order of calls after InitCipher fixes every byte.
		/// </summary>
		private byte NextCipherByte()
		{
			this.cipherI = (this.cipherI + 1) & 0xff;
			this.cipherJ = (this.cipherJ + this.cipherState[this.cipherI]) & 0xff;
			byte swap = this.cipherState[this.cipherI];
			this.cipherState[this.cipherI] = this.cipherState[this.cipherJ];
			this.cipherState[this.cipherJ] = swap;
			return this.cipherState[(this.cipherState[this.cipherI] + this.cipherState[this.cipherJ]) & 0xff];
		}

		/// <summary>
		/// Maps each code 0 to 255 to its position in keyAlphabet, or -1 when absent; it runs only
		/// on the first call per instance.
		/// </summary>
		private void BuildCharIndex()
		{
			if (this.alphabetLength < 0)
			{
				for (int i = 0; i < 0x100; i++)
				{
					this.byteIndex = keyAlphabet.IndexOf((char)i);
					this.charIndex[i] = (this.byteIndex != -1) ? this.byteIndex : -1;
				}
				this.alphabetLength = keyAlphabet.Length;
			}
		}

		/// <summary>
		/// The API's return value is not checked, so a failed call gives serial 0; the unsigned
		/// serial is reinterpreted as int and may be negative.
		/// </summary>
		private static int GetVolumeSerial(string rootPath)
		{
			uint serialNumber = 0;
			uint maxComponentLength = 0;
			StringBuilder volumeName = new StringBuilder(0x100);
			uint fileSystemFlags = 0;
			StringBuilder fileSystemName = new StringBuilder(0x100);
			rootPath = rootPath + (string)StringTable.ReadSegment124Len4();
			GetVolumeInformation(rootPath, volumeName, (uint)volumeName.Capacity, ref serialNumber, ref maxComponentLength, ref fileSystemFlags, fileSystemName, (uint)fileSystemName.Capacity);
			return (int)serialNumber;
		}

		/// <summary>
		/// The root is the first character of the system directory path, its drive letter.
		/// </summary>
		private static int GetSystemVolumeSerial()
		{
			return GetVolumeSerial(new string(Environment.SystemDirectory[0], 1));
		}

		private static int GetMachineSeed()
		{
			return 0 ^ GetSystemVolumeSerial();
		}

		/// <summary>
		/// Encodes the low 25 bits of the machine seed as five keyAlphabet characters, 5 bits each,
		/// lowest first, then '\0' at index 5; e.g. seed 37 gives keyAlphabet[5], keyAlphabet[1],
		/// then keyAlphabet[0] three times. Indices reach 31, so keyAlphabet needs 32 characters.
		/// </summary>
		private char[] GetComputerId()
		{
			if (computerId[0] == '\0')
			{
				int key = GetMachineSeed();
				BuildCharIndex();
				for (int i = 0; i < 5; i++)
				{
					computerId[i] = keyAlphabet[key & 0x1f];
					key >>= 5;
				}
				computerId[5] = '\0';
			}
			return computerId;
		}

		public string GetLicenseKey()
		{
			if (licenseKey.Length == 0)
			{
				// The string is built from the whole array, so the '\0' and any later elements
				// become part of the cipher seed.
				InitCipher(new string(this.GetComputerId()), -1);
				int tableIndex = 0;
				char[] chArray = new char[8];
				for (int i = 0; i < 8; i++)
				{
					// Each digit is a low nibble of a cipher byte XORed with the next Coefficients
					// byte; the key consumes indices 0 to 31 over 8 digits, three dashed groups of
					// 4, then 12 digits.
					chArray[i] = hexDigits[(this.NextCipherByte() ^ KeyTables.Coefficients[tableIndex++]) & 15];
				}
				int position = 0;
				char[] chArray2 = new char[15];
				for (int i = 0; i < 3; i++)
				{
					for (int k = 0; k < 4; k++)
					{
						chArray2[position++] = hexDigits[(this.NextCipherByte() ^ KeyTables.Coefficients[tableIndex++]) & 15];
					}
					chArray2[position++] = '-';
				}
				char[] chArray3 = new char[12];
				for (int i = 0; i < 12; i++)
				{
					chArray3[i] = hexDigits[(this.NextCipherByte() ^ KeyTables.Coefficients[tableIndex++]) & 15];
				}
				// The three parts are arguments 0, 1 and 2 of a format string from the table; the
				// middle part already ends in '-'.
				licenseKey = string.Format((string)StringTable.ReadSegment14004Len28(), new object[]
				{
					new string(chArray),
					new string(chArray2),
					new string(chArray3)
				});
			}
			return licenseKey;
		}

		/// <summary>
		/// Returns true whether or not a matching entry was found and removed.
		/// </summary>
		private bool DeleteUserEntry(Stamp stamp)
		{
			string text = FindUserEntry(stamp);
			if (!string.IsNullOrEmpty(text))
			{
				string name = this.registryRoot + GetLicenseKey() + (string)StringTable.ReadSegment11784Len48();
				Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(name + text);
			}
			return true;
		}

		/// <summary>
		/// Returns the first subkey name under the per-user path that MatchesUserEntry accepts, or
		/// an empty string when the path is absent or nothing matches.
		/// </summary>
		private string FindUserEntry(Stamp stamp)
		{
			string name = this.registryRoot + GetLicenseKey() + (string)StringTable.ReadSegment11784Len48();
			using (Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(name))
			{
				if (registryKey != null)
				{
					string[] subKeyNames = registryKey.GetSubKeyNames();
					foreach (string subKeyName in subKeyNames)
					{
						if (MatchesUserEntry(subKeyName, stamp))
						{
							return subKeyName;
						}
					}
				}
			}
			return "";
		}

		private DateTime ReadUserDate(Stamp stamp, string entry)
		{
			// stamp is not used; the date comes from the entry name alone.
			return DecodeUserDate(entry);
		}

		/// <summary>
		/// The encoded data is a subkey name rather than a value: Registry.SetValue takes a full
		/// path starting with a hive name, creates missing keys and sets an empty default value, so
		/// FindUserEntry later finds the data by listing names.
		/// </summary>
		private void WriteUserDate(Stamp stamp, DateTime date)
		{
			string key = GetLicenseKey();
			string data = EncodeUserEntry(stamp, date);
			string keyName = string.Concat(new string[]
			{
				(string)StringTable.ReadSegment24474Len36(),
				this.registryRoot,
				key,
				(string)StringTable.ReadSegment11784Len50(),
				data,
				(string)StringTable.ReadSegment104Len2()
			});
			Microsoft.Win32.Registry.SetValue(keyName, "", "");
		}

		/// <summary>
		/// date is left unchanged when no entry exists; TryGetMachineDate below follows the same
		/// rule.
		/// </summary>
		private bool TryGetUserDate(Stamp stamp, ref DateTime date)
		{
			string text = FindUserEntry(stamp);
			if (!string.IsNullOrEmpty(text))
			{
				date = DecodeUserDate(text);
				return true;
			}
			return false;
		}

		private bool TryGetMachineDate(Stamp stamp, ref DateTime date)
		{
			string text = FindMachineEntry(stamp);
			if (!string.IsNullOrEmpty(text))
			{
				date = DecodeMachineDate(text);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Machine-wide counterpart of FindUserEntry, searching HKLM under the computer key instead
		/// of the license key.
		/// </summary>
		private string FindMachineEntry(Stamp stamp)
		{
			string name = this.registryRoot + GetComputerKey() + (string)StringTable.ReadSegment11784Len48();
			using (Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(name))
			{
				if (registryKey != null)
				{
					string[] subKeyNames = registryKey.GetSubKeyNames();
					foreach (string subKeyName in subKeyNames)
					{
						if (MatchesMachineEntry(subKeyName, stamp))
						{
							return subKeyName;
						}
					}
				}
			}
			return "";
		}

		public string GetComputerKey()
		{
			if (computerKey.Length == 0)
			{
				InitCipher(new string(this.GetComputerId()), -1);
				int tableIndex = 0;
				char[] chArray = new char[8];
				for (int i = 0; i < 8; i++)
				{
					// Same cipher stream as GetLicenseKey, but only 4, the low nibble of 132,
					// reaches the index, so each digit index differs from the license key's by XOR
					// 4.
					chArray[i] = hexDigits[(132 ^ this.NextCipherByte() ^ KeyTables.Coefficients[tableIndex++]) & 15];
				}
				int position = 0;
				char[] chArray2 = new char[15];
				for (int i = 0; i < 3; i++)
				{
					for (int k = 0; k < 4; k++)
					{
						chArray2[position++] = hexDigits[(132 ^ this.NextCipherByte() ^ KeyTables.Coefficients[tableIndex++]) & 15];
					}
					chArray2[position++] = '-';
				}
				char[] chArray3 = new char[12];
				for (int i = 0; i < 12; i++)
				{
					chArray3[i] = hexDigits[(132 ^ this.NextCipherByte() ^ KeyTables.Coefficients[tableIndex++]) & 15];
				}
				computerKey = string.Format((string)StringTable.ReadSegment14004Len28(), new object[]
				{
					new string(chArray),
					new string(chArray2),
					new string(chArray3)
				});
			}
			return computerKey;
		}

		private void DeleteMachineEntry(Stamp stamp)
		{
			string text = FindMachineEntry(stamp);
			if (!string.IsNullOrEmpty(text))
			{
				string name = this.registryRoot + GetComputerKey() + (string)StringTable.ReadSegment11784Len48();
				Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(name + text);
			}
		}

		/// <summary>
		/// Returns only when value matches one of three values under an HKLM key, ignoring case; a
		/// missing key, no match, or any exception while reading, such as a non-string value
		/// failing the cast, ends in TrialExpiredException.
		/// </summary>
		public static void VerifyHostInstallation(string value)
		{
			try
			{
				using (Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey((string)StringTable.ReadSegment10504Len42()))
				{
					if (registryKey != null)
					{
						string text = (string)registryKey.GetValue((string)StringTable.ReadSegment10004Len20());
						if (string.Compare(value, text, StringComparison.OrdinalIgnoreCase) == 0)
						{
							return;
						}
						string text2 = (string)registryKey.GetValue((string)StringTable.ReadSegment9774Len20());
						if (string.Compare(value, text2, StringComparison.OrdinalIgnoreCase) == 0)
						{
							return;
						}
						string text3 = (string)registryKey.GetValue((string)StringTable.ReadSegment9370Len20());
						if (string.Compare(value, text3, StringComparison.OrdinalIgnoreCase) == 0)
						{
							return;
						}
					}
				}
			}
			catch (Exception)
			{
			}
			throw new TrialExpiredException();
		}
	}

	internal class LicenseCheckException : Exception
	{
		public LicenseCheckException(string message) : base(message)
		{
		}
	}

	internal class LicenseStateException : Exception
	{
		public LicenseStateException(string message) : base(message)
		{
		}
	}

	internal class TrialExpiredException : Exception
	{
		public TrialExpiredException()
		{
		}
	}

	internal class RegistrationException : Exception
	{
		/// <summary>
		/// The table format string receives registration name, code and mode as arguments 0, 1 and
		/// 2.
		/// </summary>
		public RegistrationException(string mode, string registrationName, string registrationCode) : base(string.Format((string)StringTable.ReadSegment7894Len96(), registrationName, registrationCode, mode))
		{
		}
	}

	/// <summary>
	/// Keeps two lines in a file in this assembly's machine-scoped isolated store, named from the
	/// string table.
	/// </summary>
	internal class IsolatedLicenseStorage
	{
		private static readonly string fileName = (string)StringTable.ReadSegment6938Len18();

		/// <summary>
		/// Always reports persistence as enabled.
		/// </summary>
		public static bool IsPersistenceDisabled()
		{
			return false;
		}

		public static void SaveEntries(string first, string second)
		{
			using (System.IO.IsolatedStorage.IsolatedStorageFile store = System.IO.IsolatedStorage.IsolatedStorageFile.GetMachineStoreForAssembly())
			{
				// OpenOrCreate with ReadWrite writes from the start of any existing file.
				using (System.IO.IsolatedStorage.IsolatedStorageFileStream stream = new System.IO.IsolatedStorage.IsolatedStorageFileStream(fileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite, store))
				{
					using (System.IO.StreamWriter writer = new System.IO.StreamWriter(stream))
					{
						writer.WriteLine(first);
						writer.WriteLine(second);
					}
				}
			}
		}

		/// <summary>
		/// Both outputs stay empty and false is returned when the file is missing, empty or cannot
		/// be opened; on success, second is null if the file holds a single line.
		/// </summary>
		public static bool LoadEntries(out string first, out string second)
		{
			first = "";
			second = "";
			try
			{
				using (System.IO.IsolatedStorage.IsolatedStorageFile store = System.IO.IsolatedStorage.IsolatedStorageFile.GetMachineStoreForAssembly())
				{
					using (System.IO.IsolatedStorage.IsolatedStorageFileStream stream = new System.IO.IsolatedStorage.IsolatedStorageFileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read, store))
					{
						if (0L == stream.Length)
						{
							return false;
						}
						using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
						{
							first = reader.ReadLine();
							second = reader.ReadLine();
							return true;
						}
					}
				}
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
