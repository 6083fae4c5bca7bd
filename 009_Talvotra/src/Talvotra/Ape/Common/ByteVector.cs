using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace Talvotra.Ape.Common
{
	/// <summary>
	/// ByteVector is used to calculate a hash function of the values of Talvotra Ape configuration variables
	/// </summary>
	internal sealed class ByteVector
	{
		/// <summary>
		/// Each chunk is a private copy, and _size always equals the sum of the chunk lengths,
		/// which is what Get relies on.
		/// </summary>
		private readonly List<byte[]> _bytes = new List<byte[]>();
		private long _size;

		/// <summary>
		/// Adds some of the bytes in an array.
		/// </summary>
		/// <param name="bytes">The array.</param>
		/// <param name="offset">The offset at which the desired bytes start.</param>
		/// <param name="count">The number of bytes to take from the array.</param>
		public ByteVector Add(byte[] bytes, int offset, int count)
		{
			byte[] temp = new byte[count];

			// The copy lets the caller reuse or change its buffer after Add returns without
			// altering what was collected.
			Array.Copy(bytes, offset, temp, 0, count);

			_bytes.Add(temp);

			_size += count;

			return this;
		}

		/// <summary>
		/// Adds one array to the group of arrays.
		/// </summary>
		/// <param name="bytes">The array.</param>
		public ByteVector Add(byte[] bytes)
		{
			return Add(bytes, 0, bytes.Length);
		}

		public ByteVector Add(string s, Encoding encoding)
		{
			// Null or empty strings add nothing, so Size does not change.
			if (!string.IsNullOrEmpty(s))
			{
				Add(encoding.GetBytes(s));
			}

			return this;
		}

		public ByteVector Add(string s)
		{
			// ASCII encoding replaces any non-ASCII character with '?', so different non-ASCII
			// strings can produce the same bytes.
			return Add(s, Encoding.ASCII);
		}

		/// <summary>
		/// Converts the group of arrays into a single array
		/// </summary>
		public byte[] Get()
		{
			// Example: adding "ab" and then "c" gives Size 3 and the bytes 61 62 63.
			byte[] temp = new byte[_size];

			int offset = 0;

			foreach (byte[] bytes in _bytes)
			{
				Array.Copy(bytes, 0, temp, offset, bytes.Length);

				offset += bytes.Length;
			}

			return temp;
		}

		/// <summary>
		/// Converts the contents of the internal arrays into a hex string.
		/// </summary>
		public string GetHexString()
		{
			StringBuilder sb = new StringBuilder();

			foreach(byte b in Get())
			{
				// Two lowercase digits per byte, so the bytes 61 62 63 become "616263".
				sb.Append(b.ToString("x2"));
			}

			return sb.ToString();
		}

		/// <summary>
		/// Gets the MD5.
		/// </summary>
		public byte[] GetMD5Hash()
		{
			// Chunk boundaries are not recorded, so adding "ab" then "c" hashes the same as adding
			// "a" then "bc".
			return MD5.Create().ComputeHash(Get());
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void Clear()
		{
			_bytes.Clear();

			_size = 0;
		}

		/// <summary>
		/// Gets the size of the array returned by the Get method.
		/// </summary>
		/// <value>The size.</value>
		public long Size
		{
			get
			{
				return _size;
			}
		}
	}
}
