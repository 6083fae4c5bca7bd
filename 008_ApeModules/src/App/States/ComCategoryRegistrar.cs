/*
 * Derives machine-specific GUID-shaped class ids and keeps date stamps as subkeys under
 * Software\Classes\CLSID\{id}\Implemented Categories, per user with the class id and per machine
 * with the alternate id. The seed is the system drive's volume serial, written as five Alphabet
 * symbols, and it keys an RC4-style keystream; each id digit is the low nibble of a keystream byte
 * XORed with a Payload byte. The bit helpers, Transform, InitializeKey and FillLookupTable all
 * move bytePosition, so interleaving them disturbs the shared cursor.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security.Permissions;

namespace App.States {

	internal partial class  ComCategoryRegistrar {
		private const int Reserved = 45;
		/// <summary>
		/// bitMask and bytePosition form a cursor that walks bits from least significant upward;
		/// WriteBits and ReadBits resume wherever the last call left it.
		/// </summary>
		private byte bitMask;
		private int bytePosition;
		private int streamI;
		private int streamJ;
		private readonly byte[] outputBits = new byte[16];
		private readonly byte[] inputBits = new byte[16];

		/// <summary>
		/// Stores the low count bits of value into inputBits at the cursor, least significant
		/// first. Callers set bytePosition and a nonzero bitMask first; with bitMask 0 the first
		/// bit is lost and the cursor skips a byte. mask is a byte, so only bits 0 to 7 are copied
		/// and any further positions are cleared. Example: from bitMask 1, WriteBits(5, 3) sets
		/// bits 0 and 2 and clears bit 1.
		/// </summary>
		private void WriteBits(int value, int count) {
			byte mask=1;
			int remaining = count;
			while (remaining > 0) {
				if((value&mask)!=0)
					inputBits[bytePosition]|=bitMask;
				else
					inputBits[bytePosition]&= unchecked((byte)~bitMask);
				mask <<= 1; remaining--;
				bitMask <<= 1;
				if (bitMask == 0) {
					bitMask = 1; bytePosition++;
				}
			}
		}
		private static byte GetBit(byte[] data, int index,byte mask) {
			return (data[index] & mask) == 0 ? (byte)0 : (byte)1;
		}
		private static void AdvanceMask( ref int index, ref byte mask) {
			mask = (byte)((int)mask << 1);
			if (mask == 0) { index++; mask = 1; }
		}
		/// <summary>
		/// Reads count bits from outputBits at the cursor into value, least significant first,
		/// starting from 0. Example: with outputBits[0] = 0x05 and the cursor at bit 0, reading 3
		/// bits gives 5.
		/// </summary>
		private void ReadBits(ref int value, int count) {
			int mask = 1;
			int remaining = count;
			value = 0;
			while (remaining > 0) {
				if((outputBits[bytePosition]&bitMask)!=0)
					value|=mask;
				mask <<= 1; remaining--;
				bitMask <<= 1;
				if (bitMask == 0) {
					bitMask = 1; bytePosition++;
				}
			}
		}
		/// <summary>
		/// Takes the first FirstIndex bits of inputBits. For each of SecondIndex output bits it
		/// adds up a constant, one term per input and one per input pair, each switched on by the
		/// next Payload bit, and keeps the parity. Byte wraparound in wynik leaves the parity
		/// unchanged. With 3 inputs, a row reads 1+3+3 = 7 coefficient bits.
		/// </summary>
		void Transform() {
			byte[] bits = new byte[StaticTables.FirstIndex];
			byte mask;
			int inIndex = 0;
			int outIndex = 0;
			bitMask = 1;
			for (int i = 0; i < StaticTables.FirstIndex; i++) { bits[i] = (byte)(((inputBits[inIndex] & bitMask) == 0) ? 0 : 1); bitMask <<= 1; if (bitMask == 0) { bitMask = 1; inIndex++; } }
			// From here bytePosition and mask walk Payload while bitMask walks outputBits, so on
			// return the cursor must be reset before ReadBits.
			bytePosition = 0; mask = bitMask = 1;
			for (int wiersz = 0; wiersz < StaticTables.SecondIndex; wiersz++) {
				byte wynik = GetBit(StaticTables.Payload, bytePosition,mask); //--------Składnik stały
				AdvanceMask( ref bytePosition, ref mask);

				for(int kol=0;kol<StaticTables.FirstIndex;kol++) { // Składnik liniowy
					if ( GetBit(StaticTables.Payload, bytePosition, mask)!=0) wynik += bits[kol];
					AdvanceMask(ref bytePosition, ref mask);
				}

				for(int kol=0;kol<StaticTables.FirstIndex-1;kol++) //Składnik dwuliniowy
					for(int i=kol+1;i<StaticTables.FirstIndex;i++) {
						if(GetBit(StaticTables.Payload,bytePosition,mask)!=0) wynik+=(byte)(bits[kol]*bits[i]);
						AdvanceMask(ref bytePosition, ref mask);
					}

				if ((wynik & 1)!=0)
					outputBits[outIndex]|=bitMask;
				else
					outputBits[outIndex]&= unchecked((byte)~bitMask);
				bitMask <<= 1;
				if (bitMask == 0) {
					bitMask = 1; outIndex++;
				}
				// Each row's coefficients start on a byte boundary: after 7 bits, the rest of that
				// byte is skipped.
				if(mask>1) {bytePosition++; mask=1; }
			}
		}
		static string OmitInvalidChars(string text) {
			string o = "";
			for (int i = 0; i != text.Length; i++)
				if(text[i]>=32 && text[i]<127)
					o = o + text[i]; 
			return o;
		}
		/// <summary>
		/// Drops spaces and control characters (code 32 and below) and upper-cases the rest, so "
		/// ab-c" followed by a tab becomes "AB-C".
		/// </summary>
		static string OmitWhitespaces(string text) {
			string o = "";
			for (int i = 0; i != text.Length; i++)
				if (text[i]>32)
					o = o+Char.ToUpperInvariant(text[i]);
			return o;
		}
		private readonly byte[] state = new byte[256];
		/// <summary>
		/// Sets the permutation to the identity and builds key bytes as (i+13) XOR (length + key
		/// character), cycling through the first length characters, then runs RC4's swap schedule.
		/// A negative length means the whole key, and a length of 0 leaves the key bytes as i+13.
		/// Example: for key "AB", k[0] = 13 ^ 67 = 78 and k[1] = 14 ^ 68 = 74.
		/// </summary>
		private void InitializeKey(string key, int length) {
			int m1, m2;
			byte[] k = new byte[256];
			string _key = key; bytePosition = 0;
			if (length < 0) length = key.Length;

			m2 = length;
			for (int i = 0; i < 256; i++) {
				state[i] = (byte)i;
				k[i] = (byte)((i + 13) & 255);
				if (length > 0) {
					k[i] = (byte)(k[i]^(byte)(length+_key[bytePosition]));
					if (--m2 == 0) { _key = key; bytePosition = 0; m2 = length; }
					else bytePosition++;
				}
			}
			m1=streamI=streamJ=m2=0;
			while(m1<256) {
				m2 = (m2+state[m1]+k[m1]) & 255;
				byte tmp = state[m1];
				state[m1] = state[m2];
				state[m2] = tmp;
				m1++;
			}
		}
		byte NextKeyByte() {
			streamI = (streamI+1)&255;
			streamJ = (streamJ+state[streamI])&255;
			byte tmp=state[streamI];
			state[streamI]=state[streamJ];
			state[streamJ]=tmp;
			return state[(state[streamI]+state[streamJ])&255];
		}
		private readonly int[] lookupTable = new int[256];
		private int lookupSize = -1;
		/// <summary>
		/// Thirty-two symbols, one for each 5-bit value; O and Q are absent, so the lookup table
		/// maps them to -1.
		/// </summary>
		static readonly string Alphabet = "0ABCDEFGHIJKLMNPRSTUVWXYZ1234567";
		static readonly char[] HexDigits={'0','1','2','3','4','5','6','7','8','9','A','B','C','D','E','F'};
		void FillLookupTable() {
			if (lookupSize >= 0) return;
			for(int i=0;i<256;i++) {
				bytePosition=Alphabet.IndexOf((Char)i);
				if(-1==bytePosition)
					lookupTable[i]=-1;
				else
					lookupTable[i]=bytePosition;
			}
			lookupSize=Alphabet.Length;
		}
		/// <summary>
		/// Appends ":\" to the drive letter, so "C" becomes "C:\". If the library or entry point is
		/// missing, the serial stays 0. The unsigned serial is cast to int, so serials from
		/// 0x80000000 up become negative.
		/// </summary>
		static int GetVolumeSerial(string lpRootPathName) {
			UInt32 lpVolumeSerialNumber = 0u,
				   lpMaximumComponentLength = 0u,
				   lpFileSystemFlags = 0u;

			StringBuilder lpFileSystemNameBuffer_ = new StringBuilder(256),
						  lpVolumeNameBuffer_ = new StringBuilder(256);

			lpRootPathName+=@":\";
			try {
			NativeMethods.GetVolumeInformation(lpRootPathName, lpFileSystemNameBuffer_, (UInt32)lpFileSystemNameBuffer_.Capacity,
								ref lpVolumeSerialNumber, ref lpMaximumComponentLength, ref lpFileSystemFlags,
								lpVolumeNameBuffer_, (UInt32)lpVolumeNameBuffer_.Capacity);
			} catch (DllNotFoundException) {
			} catch (EntryPointNotFoundException) {
			}

			return (int)lpVolumeSerialNumber;
		}
		internal class NativeMethods {
			[DllImport("kernel32.dll", EntryPoint = "GetVolumeInformation")]
			public static extern long GetVolumeInformation(
							string lpRootPathName,
							StringBuilder lpVolumeNameBuffer,
							uint nVolumeNameSize,
							ref uint lpVolumeSerialNumber,
							ref uint lpMaximumComponentLength,
							ref uint lpFileSystemFlags,
							StringBuilder lpFileSystemNameBuffer,
							uint nFileSystemNameSize
							);
		}

		static int GetSystemVolumeSerial() {
			// Mono on Linux has no system directory (and no volume serial): the serial stays 0.
			return GetVolumeSerial(Environment.SystemDirectory.Length == 0 ? "" : new string(Environment.SystemDirectory[ 0],1));
		}
		private static int GetVolumeSeed() {
			int nr = 0;
			nr ^= GetSystemVolumeSerial();
			return nr;
		}
		private static readonly char[] seedChars=new char[6];
		/// <summary>
		/// Writes the low 25 bits of the seed as five Alphabet symbols, lowest 5 bits first, and
		/// caches them in the static array. The trailing '\0' stays in the array, so keys built
		/// from it have six characters. Example: seed 33 gives "AA000".
		/// </summary>
		private char[] GetSeedChars() {
			if (seedChars[0] == 0) {
				int seed = GetVolumeSeed();
				FillLookupTable();
				for (int i = 0; i < 5; i++) {
					seedChars[i] = Alphabet[(seed & 31)];
					seed >>= 5;
				}
				seedChars[5] = '\0';
			}
			return seedChars;
		}
		/// <summary>
		/// Reads 32 keystream bytes against Payload[0..31] and formats the digits as {8-4-4-4-12},
		/// caching the result statically. InitializeKey restarts the keystream each time, so the
		/// same seed gives the same id.
		/// </summary>
		public string GetClassId() {
			if(string.IsNullOrEmpty(classId)) {
				InitializeKey(new string(GetSeedChars()), -1);
				int j = 0;
				char[] part1 = new char[8];
				int i;
				for (i = 0; i < 8; i++)
					part1[i] = HexDigits[(NextKeyByte() ^ StaticTables.Payload[j++]) & 0x0f];

				int part2 = 0;
				char[] part3 = new char[15];
				for (int l = 0; l < 3; part3[part2++] = '-', l++) {
					for (int k = 0; k < 4; k++)
						part3[part2++] = HexDigits[(NextKeyByte() ^ StaticTables.Payload[j++]) & 0x0f];
				}
				char[] part4 = new char[12];
				for (int m = 0; m < 12; m++) part4[m] = HexDigits[(NextKeyByte() ^ StaticTables.Payload[j++]) & 0x0f];
				classId = string.Format("{{{0}-{1}{2}}}", new string(part1), new string(part3), new string(part4));
			}
			return classId;
		}

		private static string classId;
		private static string alternateClassId;
		private string classesRoot = "Software\\Classes\\CLSID\\";
		private bool RemoveUserStamp(Stamp stamp) {
			string s = FindUserCategory(stamp);
			if (!string.IsNullOrEmpty(s)) {
				string t = classesRoot+GetClassId()+"\\Implemented Categories\\";
				Registry.CurrentUser.DeleteSubKeyTree(t+s);
			}
			return true;
		}
		/// <summary>
		/// Returns the first Implemented Categories subkey name that MatchesUserCategory accepts,
		/// or an empty string when the key is absent or nothing matches.
		/// </summary>
		private string FindUserCategory(Stamp stamp) {
			string impl=(classesRoot+GetClassId()+"\\Implemented Categories\\");
			RegistryKey rk = Registry.CurrentUser.OpenSubKey(impl);
			if (rk != null) {
				string[] s = rk.GetSubKeyNames();
				foreach (string t in s) {
					if (MatchesUserCategory(t, stamp)) {
						return t;
					}
				}
			}
			return "";
		}
		private DateTime GetStampDate(Stamp stamp,string category) {
			return ParseDate(category);
		}
		/// <summary>
		/// Registry.SetValue creates any missing keys along the path and sets the new category
		/// key's default value to an empty string.
		/// </summary>
		private void WriteUserStamp(Stamp stamp,DateTime date) {
			string cls = GetClassId();
			string t = EncodeStamp(stamp,date);
			string fullclsid = @"HKEY_CURRENT_USER\"+classesRoot+cls+"\\Implemented Categories\\{" + t + "}";
			Registry.SetValue(fullclsid, "", "");
		}
		private bool TryGetUserDate(Stamp stamp, ref DateTime date) {
			string s = FindUserCategory(stamp);
			if (!string.IsNullOrEmpty(s)) {
				date = ParseDate(s);
				return true;
			}
			return false;
		}

		private bool TryGetMachineDate(Stamp stamp, ref DateTime date) {
			string s = this.FindMachineCategory(stamp);
			if (!string.IsNullOrEmpty(s)) {
				date = this.ParseMachineDate(s);
				return true;
			}
			return false;
		}
		private string FindMachineCategory(Stamp stamp) {
			string impl = (classesRoot+GetAlternateClassId()+"\\Implemented Categories\\");
			RegistryKey rk=Registry.LocalMachine.OpenSubKey(impl);
			if (rk != null) {
				string[] s = rk.GetSubKeyNames();
				foreach (string t in s) {
					if (this.MatchesMachineCategory( t, stamp)) {
						return t;
					}
				}
			}
			return "";
		}
		/// <summary>
		/// Reads the same keystream and Payload bytes as GetClassId, with an extra XOR of 132. Only
		/// its low nibble, 4, survives the mask, so each digit is the matching class id digit XOR
		/// 4: '0' becomes '4' and 'A' becomes 'E'.
		/// </summary>
		public string GetAlternateClassId() {
			if(string.IsNullOrEmpty(alternateClassId)) {
				InitializeKey(new string(GetSeedChars()), -1);
				int j = 0;
				char[] part1 = new char[8];
				int i;
				for (i = 0; i < 8; i++)
					part1[i] = HexDigits[(132 ^ NextKeyByte() ^ StaticTables.Payload[j++]) & 0x0f];

				int part2 = 0;
				char[] part3 = new char[15];
				for (int l = 0; l < 3; part3[part2++] = '-', l++) {
					for (int k = 0; k < 4; k++)
						part3[part2++] = HexDigits[(132 ^ NextKeyByte() ^ StaticTables.Payload[j++]) & 0x0f];
				}
				char[] part4 = new char[12];
				for (int m = 0; m < 12; m++) part4[m] = HexDigits[(132 ^ NextKeyByte() ^ StaticTables.Payload[j++]) & 0x0f];
				alternateClassId = string.Format("{{{0}-{1}{2}}}", new string(part1), new string(part3), new string(part4));
			}
			return alternateClassId;
		}
		private void RemoveMachineStamp(Stamp stamp) {
			string s = this.FindMachineCategory(stamp);
			if (!string.IsNullOrEmpty(s)) {
				string t = (classesRoot+GetAlternateClassId()+"\\Implemented Categories\\");
				Registry.LocalMachine.DeleteSubKeyTree(t+s);
			}
		}
		/// <summary>
		/// Returns only when site matches one of the three free_site values under the
		/// HKEY_LOCAL_MACHINE key, compared ordinally ignoring case. A missing key, no match, or
		/// any exception while reading ends in BlockedSiteException.
		/// </summary>
		public static void CheckBlockedSite(string site) {
			try {
				RegistryKey rl = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Talvotra\\Ape\\");
				try {
					if (rl != null && (
							(0==string.Compare(site, (string)rl.GetValue("free_site1"), StringComparison.OrdinalIgnoreCase))
						||	(0==string.Compare(site, (string)rl.GetValue("free_site2"), StringComparison.OrdinalIgnoreCase))
						||	(0==string.Compare(site, (string)rl.GetValue("free_site3"), StringComparison.OrdinalIgnoreCase))
						))
						return;
				}finally{
					if(null!=rl) ((IDisposable)rl).Dispose();
				}
			}catch(Exception ) {
			}
			throw new BlockedSiteException();
		}
	}
}
