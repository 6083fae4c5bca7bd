/*
 * Computes an Adler-32 checksum over part of a byte array, resuming from a running value so that
 * data can be summed in pieces.
 */
using System.Security.Permissions;
using System.Security.Cryptography;

namespace App.Encoding {
    internal sealed class Adler32 {
		const int n = 65521;
		/// <summary>
		/// Summing at most 5552 bytes between reductions keeps both sums within 32 bits; the
		/// 16-byte unrolled loop and the tail loop add the same way.
		/// </summary>
		const int NMAX = 5552;

	    internal long ComputeAdler32(long adler, byte[] buf, int index, int len) {
			if (buf == null) return 1L;

			// s1 sits in the low 16 bits and s2 in the high 16. Starting from 1, the single byte
			// 97 gives s1 = s2 = 98, so the result is 0x00620062.
			long s1 = adler & 0xffff;
			long s2 = (long)((adler >> 16) & 0xffff);
			int k;

			while (len > 0) {
				k = len < NMAX ? len : NMAX;
				len -= k;
				while (k >= 16) {
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					k -= 16;
				}
				if (k != 0) {
					do {
						s1 += (buf[index++] & 0xff); s2 += s1;
					}
					while (--k != 0);
				}
				s1 %= n;
				s2 %= n;
			}
			return ((s2 << 16) | s1);
		}
		public Adler32() {
		}
	}
}
