/*
 * Collects byte chunks, and strings encoded to bytes, in the order they are appended, then returns
 * an MD5 digest of ToArray's result. Every Append method returns the builder so calls can be
 * chained. Reset empties the builder for reuse.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Hashing
{
    internal sealed partial class HashBuilder
    {
        private readonly List<byte[]> items = new List<byte[]>();
        private long totalSize = 0;
        public HashBuilder Append4(byte[] b, int position, int count)
        {
            // The range is copied so that later changes to the caller's array do not alter the
            // stored chunk; position plus count must lie within b or Array.Copy throws.
            byte[] bytes = new byte[count];
            Array.Copy(b, position, bytes, 0, count);
            items.Add(bytes);
            totalSize += count;
            return this;
        }
        public HashBuilder Append5(byte[] bytes)
        {
            return Append4(bytes, 0, bytes.Length);
        }
        public HashBuilder Append2(string s, Encoding encoding)
        {
            // A null or empty string adds nothing and leaves Length unchanged.
            if (!string.IsNullOrEmpty(s))
            {
                this.Append5(encoding.GetBytes(s));
            }
            return this;
        }
        public HashBuilder Append3(string s)
        {
            return Append2(s, Encoding.ASCII);
        }
        public byte[] ComputeHash2()
        {
            return MD5.Create().ComputeHash(ToArray());
        }
        public void Reset()
        {
            items.Clear();
            totalSize = 0;
        }
        public long Length
        {
            get
            {
                return totalSize;
            }
        }
    }
}
