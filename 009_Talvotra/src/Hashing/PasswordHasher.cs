/*
 * Produces and checks password hash strings in two prefixed formats: a salted, MD5-based crypt and
 * an unsalted, Base64 SHA-1 hash. Any other stored string is checked as plain text or through
 * Http.UnixCrypt. VerifyPassword uses the stored string's prefix to pick the scheme, recomputes
 * the hash from the candidate password and compares the two. EncodeRadix64 turns integer bits into
 * characters for both the MD5 result and GenerateSalt. The prefixes and alphabet are read once
 * from App.Popup.StringTable when the type is first used.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Http;

namespace Hashing
{
	public class PasswordHasher
	{
		/// <summary>
		/// Chunk size used when the inner digest is fed into the outer hash, one block per 16
		/// characters of password.
		/// </summary>
		protected const int MaxBlockLength = 16;

		protected static readonly string Md5Prefix;
		protected static readonly string ShaPrefix;
		
		static PasswordHasher ()
		{
			Md5Prefix = (string)App.Popup.StringTable.ReadSegment8262Len12 ();
			ShaPrefix  = (string)App.Popup.StringTable.ReadSegment8214Len10 ();
		}
		
		private static readonly string Alphabet = (string)App.Popup.StringTable.ReadSegment7990Len128 ();
		
		/// <summary>
		/// Emits count characters, least significant 6 bits first. For value 65 and count 2:
		/// 65&amp;63=1, then 65&gt;&gt;6=1, giving Alphabet[1] twice. Only indexes 0 to 63 are ever
		/// used.
		/// </summary>
		public static string EncodeRadix64 (ulong value, int count)
		{
			StringBuilder str = new StringBuilder ();

			while (--count >= 0)
			{
				str.Append (Alphabet [(int)(value & 0x3f)]);
				value >>= 6;
			}
			return str.ToString ();
		}
        
		// возвращает истину, если введенный пароль совпадает с заданным
		//		password - строка пароля
		//		hashString - один из двух вариантов:
		//					Md5Prefix + PWSalt + "$" + pwHash - сохраненный алфавит, salt и hash, сравнивается с hash комбинации (password+Md5Prefix+PWSalt)
		//					ShaPrefix + sha1 - сохраненный алфавит и hash, сравнивается с hash проверяемого пароля
		
		public static bool VerifyPassword (string password, String hashString, bool plainText)
		{
			String computed;
			// Ordinal prefix tests pick the scheme. A string matching neither prefix is treated as
			// plain text or passed to UnixCrypt, with hashString as its salt argument.
			if (hashString.StartsWith (Md5Prefix, StringComparison.Ordinal))
			{
				computed = Md5Crypt (password, hashString);
			}
			else if (hashString.StartsWith (ShaPrefix, StringComparison.Ordinal))
			{
				computed = Sha1Crypt (password);
			}
			else 
			{
				if (plainText == true) computed = password;
				else 
				{
					computed = Http.UnixCrypt.Crypt (hashString, password);
				}
			}
			// The recomputed string must equal the stored one exactly, prefix and salt included.
			return computed.Equals (hashString);
        }

		public static byte[] HashAsciiMd5 (string text)
		{
			MD5 md5 = MD5.Create ();
			return md5.ComputeHash (Encoding.ASCII.GetBytes (text));
		}

        public static string Md5Crypt (string password, string salt)
        {
            if (salt.StartsWith (Md5Prefix))
            {
                salt = salt.Substring (Md5Prefix.Length);
            }

			String result;
			byte[] digest;
            // A salt ends at its first '$' and never exceeds 8 characters: "ab$xyz" gives "ab",
            // "abcdefghij" gives "abcdefgh".
            int saltEnd = salt.IndexOf ('$');
			if (saltEnd < 0 || saltEnd > 8)
			{
				saltEnd = 8;
			}
			salt = salt.Substring (0, Math.Min (saltEnd, salt.Length));

			HashBuilder outer = new HashBuilder ();
			HashBuilder inner = new HashBuilder ();
	
			outer.AppendText (password);
			outer.AppendText (Md5Prefix);
			outer.AppendText (salt);

			inner.AppendText (password);
			inner.AppendText (salt);
			inner.AppendText (password);
			digest = inner.ComputeHash2 ();

            // Feeds the inner digest in 16-byte pieces until the password length is covered.
            // Length 20 appends 16 bytes, then 4.
            for (int j = password.Length; j > 0; j -= MaxBlockLength)
            {
                outer.AppendRange (digest, 0, (j > MaxBlockLength) ? MaxBlockLength : j);
            }

			// The digest is zeroed here, so each byte appended below from it is a zero byte.
			for (int j = 0; j < digest.Length; j++) digest [j] = 0;
			// Walks the bits of the password length, lowest first. A 1 bit appends a zero byte, a
			// 0 bit appends the first character. Length 5 (binary 101) gives zero, first char,
			// zero. Length 0 skips the loop.
			for (int j = password.Length; j != 0; j >>= 1)
			{
                if ((j & 1) == 1)
                {
                    outer.AppendRange (digest, 0, 1);
                }
                else
                {
					outer.AppendText (password.Substring (0, 1));
                }
            }

            digest = outer.ComputeHash2 ();

            // 1000 rounds, each rehashing the previous digest. The round number's parity and
            // divisibility by 3 and 7 decide the order and inclusion of password, salt and digest.
            for (int j = 0; j < 1000; j++)
            {
                inner.Reset ();

                if ((j & 1) != 0)
                {
					inner.AppendText(password);
                }
                else
                {
                    inner.Append3(digest);
               }

				if (j % 3 != 0) {
					inner.AppendText(salt);
				}

                if (j % 7 != 0) {
					inner.AppendText(password);
				}

				if ((j & 1) != 0) {
					inner.Append3(digest);
				}
                else {
					inner.AppendText(password);
				}

                digest = inner.ComputeHash2 ();
            }
            
			result = "";
			// Regroups the 16 digest bytes into five 3-byte groups of 4 characters each, plus byte
			// 11 alone as 2 characters, for 22 characters in all.
			ulong bits = (ulong)(digest [0] << 16) | (ulong)(digest [6] << 8) | digest [12];
			result = result + EncodeRadix64 (bits, 4);
			bits = (ulong)(digest [1] << 16) | (ulong)(digest [7] << 8) | digest [13];
			result = result + EncodeRadix64 (bits, 4);
			bits = (ulong)(digest [2] << 16) | (ulong)(digest [8] << 8) | digest [14];
			result = result + EncodeRadix64 (bits, 4);
			bits = (ulong)(digest [3] << 16) | (ulong)(digest [9] << 8) | digest [15];
			result = result + EncodeRadix64 (bits, 4);
			bits = (ulong)(digest [4] << 16) | (ulong)(digest [10] << 8) | digest [5];
			result = result + EncodeRadix64 (bits, 4);
			bits = digest [11];
			result = result + EncodeRadix64 (bits, 2);

			result = String.Format ((string)App.Popup.StringTable.ReadSegment6728Len20 (), Md5Prefix, salt, result);

            return result;
        }

		public static string Sha1Crypt (string password)
		{
			if (password.StartsWith (ShaPrefix, StringComparison.Ordinal))
			{
				password = password.Substring (ShaPrefix.Length);
			}
			// No salt is used, so the same password always yields the same string.
			SHA1 sha1 = new SHA1CryptoServiceProvider ();

			string hash = Convert.ToBase64String (sha1.ComputeHash (Encoding.Default.GetBytes (password)));
			hash = ShaPrefix + hash;

			return hash;
		}
		//* ------------------------------------------------------- */
		//* Generates a random salt for use in crypt, using alpha64.
		//* ------------------------------------------------------- */

        public static string GenerateSalt ()
        {
			byte[] bytes = new byte[8];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create ())
				rng.GetBytes (bytes);
            // Only the low 48 bits of the 64 random bits reach the 8 output characters.
            return EncodeRadix64 (BitConverter.ToUInt64 (bytes, 0), 8);
		}

		public static string ComputeMd5Hex (string first, string second, string hostName)
		{
			MD5 md5 = MD5.Create();

			byte[] hash = md5.ComputeHash (Encoding.ASCII.GetBytes(String.Format((string)App.Popup.StringTable.ReadSegment6448Len22 (), first, second, hostName)));
			StringBuilder s = new StringBuilder (hash.Length * 2);
			// Each hash byte is written through a format read from the string table. The builder
			// is sized for two characters per byte.
			for (int i = 0; i < hash.Length; i++) 
				s.Append (String.Format ((string)App.Popup.StringTable.ReadSegment6176Len12 (), hash [i]));
			return s.ToString ();
		}
	}
}
