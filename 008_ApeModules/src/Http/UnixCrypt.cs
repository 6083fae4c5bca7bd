using System;
using System.Text;
using System.Security.Cryptography;

namespace Http
{
    /// <summary>
    /// Encrypts passwords for Apache's htpasswd style authentication
    /// </summary>
    public sealed class UnixCrypt
    {
        private static readonly string SaltChars;
        private static readonly uint[] SaltValues;
        private static readonly bool[] ShiftTwice;
        private static readonly uint[,] KeyTable;
        private static readonly uint[,] SpTable;
        private static readonly uint[] OutputChars;
        private static readonly int Iterations;

        private UnixCrypt()
        {
        }

        static uint load_uint32(byte[] begin, uint pos)
        {
            int result = 0;
            result = begin[pos++] & 255;
            result |= (begin[pos++] & 255) << 8;
            result |= (begin[pos++] & 255) << 16;
            result |= (begin[pos++] & 255) << 24;
            return (uint)result;
        }

        static void store_uint32(uint input, byte[] result, uint pos)
        {
            result[pos++] = (byte)(input & 255);
            result[pos++] = (byte)((input >> 8) & 255);
            result[pos++] = (byte)((input >> 16) & 255);
            result[pos++] = (byte)((input >> 24) & 255);
        }

        static void PERM_OP(uint a, uint b, uint n, uint m, uint[] results)
        {
            uint t = ((a >> (int)n) ^ b) & m;
            a ^= t << (int)n;
            b ^= t;
            results[0] = a;
            results[1] = b;
        }

        static uint HPERM_OP(uint a, int n, uint m)
        {
            uint t = ((a << (16 - n)) ^ a) & m;
            uint b = a ^ t ^ (t >> (16 - n));
            return b;
        }

        static uint[] DES_SET_KEY(byte[] keydata)
        {
            uint[] schedule = new uint[Iterations * 2];

            uint c = load_uint32(keydata, 0);
            uint d = load_uint32(keydata, 4);

            uint[] perm_op_results = new uint[2];
            PERM_OP(d, c, 4, 0x0f0f0f0f, perm_op_results);
            d = perm_op_results[0];
            c = perm_op_results[1];

            c = HPERM_OP(c, -2, 0xcccc0000);
            d = HPERM_OP(d, -2, 0xcccc0000);

            PERM_OP(d, c, 1, 0x55555555, perm_op_results);
            d = perm_op_results[0];
            c = perm_op_results[1];

            PERM_OP(c, d, 8, 0x00ff00ff, perm_op_results);
            c = perm_op_results[0];
            d = perm_op_results[1];

            PERM_OP(d, c, 1, 0x55555555, perm_op_results);
            d = perm_op_results[0];
            c = perm_op_results[1];

            d = ((d & 0x000000ff) << 16) | (d & 0x0000ff00) | ((d & 0x00ff0000) >> 16) | ((c & 0xf0000000) >> 4);
            c &= 0x0fffffff;

            uint s, t;
            uint k = 0;
            for (int i = 0; i < Iterations; i++)
            {
                if (ShiftTwice[i])
                {
                    c = (c >> 2) | (c << 26);
                    d = (d >> 2) | (d << 26);
                }
                else
                {
                    c = (c >> 1) | (c << 27);
                    d = (d >> 1) | (d << 27);
                }
                c &= 0x0fffffff;
                d &= 0x0fffffff;

                s = KeyTable[0, c & 0x3f]
                    | KeyTable[1, ((c >> 6) & 0x03) | ((c >> 7) & 0x3c)]
                    | KeyTable[2, ((c >> 13) & 0x0f) | ((c >> 14) & 0x30)]
                    | KeyTable[3, ((c >> 20) & 0x01) | ((c >> 21) & 0x06) | ((c >> 22) & 0x38)];
                t = KeyTable[4, d & 0x3f]
                    | KeyTable[5, ((d >> 7) & 0x03) | ((d >> 8) & 0x3c)]
                    | KeyTable[6, (d >> 15) & 0x3f]
                    | KeyTable[7, ((d >> 21) & 0x0f) | ((d >> 22) & 0x30)];

                schedule[k++] = ((t << 16) | (s & 0x0000ffff)) & 0xffffffff;
                s = (s >> 16) | (t & 0xffff0000);
                s = (s << 4) | (s >> 28);
                schedule[k++] = s & 0xffffffff;
            }

            return schedule;
        }

        static uint D_ENCRYPT(uint left, uint right, uint index, uint saltLow, uint saltHigh, uint[] schedule)
        {
            uint t = right ^ (right >> 16);
            uint u = t & saltLow;
            t &= saltHigh;
            u = u ^ (u << 16) ^ right ^ schedule[index];
            uint v = t ^ (t << 16) ^ right ^ schedule[index + 1];
            v = (v >> 4) | (v << 28);

            left ^= SpTable[1, v & 0x3f] | SpTable[3, (v >> 8) & 0x3f]
                  | SpTable[5, (v >> 16) & 0x3f] | SpTable[7, (v >> 24) & 0x3f]
                  | SpTable[0, u & 0x3f] | SpTable[2, (u >> 8) & 0x3f]
                  | SpTable[4, (u >> 16) & 0x3f] | SpTable[6, (u >> 24) & 0x3f];
            return left;
        }

        static uint[] DES_ENCRYPT(uint[] schedule, uint saltLow, uint saltHigh)
        {
            uint left = 0;
            uint right = 0;
            uint swap;

            for (int round = 0; round < 25; round++)
            {
                for (uint j = 0; j < Iterations * 2; j += 4)
                {
                    left = D_ENCRYPT(left, right, j, saltLow, saltHigh, schedule);
                    right = D_ENCRYPT(right, left, j + 2, saltLow, saltHigh, schedule);
                }
                swap = left;
                left = right;
                right = swap;
            }

            swap = right;
            right = (left >> 1) | (left << 31);
            left = (swap >> 1) | (swap << 31);
            left &= 0xffffffff;
            right &= 0xffffffff;

            uint[] resultPermOp = new uint[2];
            PERM_OP(right, left, 1, 0x55555555, resultPermOp);
            right = resultPermOp[0];
            left = resultPermOp[1];

            PERM_OP(left, right, 8, 0x00ff00ff, resultPermOp);
            left = resultPermOp[0];
            right = resultPermOp[1];

            PERM_OP(right, left, 2, 0x33333333, resultPermOp);
            right = resultPermOp[0];
            left = resultPermOp[1];

            PERM_OP(left, right, 16, 0x0000ffff, resultPermOp);
            left = resultPermOp[0];
            right = resultPermOp[1];

            PERM_OP(right, left, 4, 0x0f0f0f0f, resultPermOp);
            right = resultPermOp[0];
            left = resultPermOp[1];

            return new uint[] { left, right };
        }

        public static string CryptWithRandomSalt(string password)
        {
            int saltCharCount = SaltChars.Length;
            StringBuilder salt = new StringBuilder();

            byte[] randomBytes = new byte[2];
            RandomNumberGenerator rng = RandomNumberGenerator.Create();
            rng.GetBytes(randomBytes);

            for (int i = 0; i < 2; i++)
            {
                int index = randomBytes[i] % saltCharCount;
                salt.Append(SaltChars[index]);
            }

            return Crypt(salt.ToString(), password);
        }

        public static string Crypt(string salt, string password)
        {
            if (salt.Length < 2)
                throw new ArgumentException("The encryptionSalt must be 2 characters big.");

            char firstSaltChar = salt[0];
            char secondSaltChar = salt[1];

            StringBuilder buffer = new StringBuilder("*************");
            buffer[0] = firstSaltChar;
            buffer[1] = secondSaltChar;

            uint saltLow = SaltValues[Convert.ToUInt32(firstSaltChar)];
            uint saltHigh = SaltValues[Convert.ToUInt32(secondSaltChar)] << 4;

            byte[] key = new byte[8];
            for (int i = 0; i < key.Length && i < password.Length; i++)
            {
                int c = Convert.ToInt32(password[i]);
                key[i] = (byte)(c << 1);
            }

            uint[] schedule = DES_SET_KEY(key);
            uint[] encrypted = DES_ENCRYPT(schedule, saltLow, saltHigh);

            byte[] block = new byte[9];
            store_uint32(encrypted[0], block, 0);
            store_uint32(encrypted[1], block, 4);
            block[8] = 0;

            uint byteIndex = 0;
            uint bitMask = 128;
            for (int i = 2; i < 13; i++)
            {
                uint value = 0;
                for (int j = 0; j < 6; j++)
                {
                    value <<= 1;
                    if ((block[byteIndex] & bitMask) != 0)
                        value |= 1;

                    bitMask >>= 1;
                    if (bitMask == 0)
                    {
                        byteIndex++;
                        bitMask = 128;
                    }
                }
                buffer[i] = Convert.ToChar(OutputChars[value]);
            }

            return buffer.ToString();
        }
    }
}
