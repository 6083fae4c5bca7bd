/*
 * Encrypts and decrypts byte data with a 16-round Feistel block cipher that holds every value as a
 * string of '0' and '1' characters and exchanges ciphertext as lowercase hex. The key string is
 * turned into hex character codes, passed through ave and permuted by LookupTables.LowIndexTable.
 * Its two halves then feed GenerateSubKeys, which fills the SymbolTable of round keys.
 * EncryptToHex and DecryptHex pad the data bits to 64-bit blocks, permute each block, run
 * ProcessBlock forward or backward over the round keys, and convert the bits back to bytes. The
 * remaining helpers convert between text, hex, bytes and bit strings, and EncryptWithSeed derives
 * a key from a seed's hash code.
 */
using System;

namespace App.Tables
{
   internal partial class DesHexCodec
   {
       /// <summary>
       /// Each byte becomes two lowercase hex digits, high nibble first. For example, { 0x1F, 0xA0
       /// } gives '1fa0', and an empty array gives an empty string.
       /// </summary>
       internal static string ToHexString(byte[] data)
       {
           System.Text.StringBuilder hex = new System.Text.StringBuilder();
           int count = data.Length; // calculate length
           int index = 0;
           while (0 < count--)
               {
               hex.Append("0123456789abcdef"[data[index] >> 4]);
               hex.Append("0123456789abcdef"[data[index] & 0xf]);
               index++;
               }
           return hex.ToString();
       }

       /// <summary>
       /// Reads the string two characters at a time and ignores a trailing odd character. Digits,
       /// uppercase letters and all other characters give the nibble values, with other characters
       /// treated as lowercase letters; for example, 'A3' gives 0xA3.
       /// </summary>
       private static byte[] HexToBytes(string hex)
       {
           byte[] bytes = new byte[hex.Length / 2];
           int position = 0;
           int index = 0;
           for (int remaining = hex.Length; remaining > 1; remaining -= 2)
               {
               byte value;
               if (char.IsDigit(hex[position]))
                   {
                   value = (byte)((hex[position] - '0') << 4);
                   }
               else if (char.IsUpper(hex[position]))
                   {
                   value = (byte)(((hex[position] - 'A') + 10) << 4);
                   }
               else
                   {
                   value = (byte)(((hex[position] - 'a') + 10) << 4);
                   }
               position += 1;
               if (char.IsDigit(hex[position]))
                   {
                   value |= (byte)(hex[position] - '0');
                   }
               else if (char.IsUpper(hex[position]))
                   {
                   value |= (byte)((hex[position] - 'A') + 10);
                   }
               else
                   {
                   value |= (byte)((hex[position] - 'a') + 10);
                   }
               bytes[index] = value;
               index += 1;
               position += 1;
               }
           return bytes;
       }

       /// <summary>
       /// Every full group of eight characters becomes one byte, most significant bit first, and
       /// characters past the last full group are dropped.
       /// </summary>
       public static byte[] BinaryStringToBytes(string bits)
       {
           byte[] bytes = new byte[bits.Length / 8];
           for (int x = 0; x < (bits.Length / 8); x++)
               {
               string s = bits.Substring(x * 8, 8);
               bytes[x] = (byte)Convert.ToInt32(s, 2);
               }

           return bytes;
       }

       /// <summary>
       /// Writes eight characters per byte, most significant bit first, by subtracting descending
       /// powers of two; for example, 5 gives '00000101'.
       /// </summary>
       public static string BytesToBinaryString(byte[] data)
       {
           System.Text.StringBuilder builder = new System.Text.StringBuilder(data.Length * 8);
           foreach (byte num in data)
               {
               int num2 = num;
               int num3 = 0x80;
               for (int i = 0; i < 8; i++)
                   {
                   if (num2 >= num3)
                       {
                       num2 -= num3;
                       builder.Append("1");
                       }
                   else
                       {
                       builder.Append("0");
                       }
                   num3 /= 2;
                   }
               }
           return builder.ToString();
       }

       /// <summary>
       /// The key schedule is built exactly as in DecryptHex so both sides get the same round keys.
       /// For example, 5 bytes (40 bits) pad to one 64-bit block and yield 16 hex characters, while
       /// empty data yields an empty string.
       /// </summary>
       internal static string EncryptToHex(string key, byte[] data)
       {
           string hexKey = CharsToHexCodes(key);
           string bitKey = ave(hexKey);
           string permutedKey = Permute(bitKey, LookupTables.LowIndexTable);
           string leftKey = LeftHalf(permutedKey);
           string rightKey = RightHalf(permutedKey);
           SymbolTable subKeys = GenerateSubKeys(leftKey, rightKey);
           string bits = BytesToBinaryString(data);
           bits = PadToBlock(bits);
           System.Text.StringBuilder result = new System.Text.StringBuilder(bits.Length);
           // Each 64-bit block is permuted by OffsetTable, split and run through ProcessBlock on
           // its own, so no block depends on another.
           for (int i = 0; i < (bits.Length / 0x40); i++)
               {
               string block = Permute(bits.Substring(i * 0x40, 0x40), LookupTables.OffsetTable);
               string left = LeftHalf(block);
               string right = RightHalf(block);
               string processed = ProcessBlock(left, right, subKeys, false);
               result.Append(processed);
               }
           string binary = result.ToString();
           byte[] bytes = BinaryStringToBytes(binary);
           return ToHexString(bytes);
       }

       internal static byte[] DecryptHex(string key, string hex)
       {
           #region 初始化key
           string hexKey = CharsToHexCodes(key);
           string bitKey = ave(hexKey);
           string permutedKey = Permute(bitKey, LookupTables.LowIndexTable);
           string leftKey = LeftHalf(permutedKey);
           string rightKey = RightHalf(permutedKey);
           #endregion
           SymbolTable subKeys = GenerateSubKeys(leftKey, rightKey);

           // The hex becomes bits that are padded as on encryption, and ProcessBlock applies the
           // round keys from last to first.
           byte[] data = HexToBytes(hex);
           string bits = BytesToBinaryString(data);
           string padded = PadToBlock(bits);
           System.Text.StringBuilder result = new System.Text.StringBuilder(padded.Length);
           for (int i = 0; i < (padded.Length / 0x40); i++)
               {
               string block = Permute(padded.Substring(i * 0x40, 0x40), LookupTables.OffsetTable);
               string left = LeftHalf(block);
               string right = RightHalf(block);
               string processed = ProcessBlock(left, right, subKeys, true);
               // Only the last block is trimmed. Its trailing '0' characters are stripped, and
               // when their count is not a multiple of eight, zeros are put back up to a byte
               // boundary. With 20 trailing zeros, 44 bits are kept and 4 zeros added, giving 48
               // bits or six bytes. With 16 trailing zeros, all 16 go back and eight bytes remain.
               if (((i * 0x40) + 0x40) == padded.Length)
                   {
                   System.Text.StringBuilder trimmed = new System.Text.StringBuilder(processed.TrimEnd(new char[] { '0' }));
                   int len = processed.Length - trimmed.Length;
                   if ((len % 8) != 0) len = 8 - (len % 8);

                   string zeros = "";
                   for (int j = 0; j < len; j++) zeros = zeros + "0";

                   result.Append(trimmed + zeros);
                   }
               else
                   {
                   result.Append(processed);
                   }
               }
           return BinaryStringToBytes(result.ToString());
       }

       /// <summary>
       /// True for code points in the Unicode Hangul Syllables range (AC00–D7AF) and the Hangul
       /// Compatibility Jamo range (3130–318F), bounds included.
       /// </summary>
       public bool IsHangul(char c)
       {
           if ((c >= 0xac00) && (c <= 0xd7af))
               {
               return true;
               }
           if ((c >= 0x3130) && (c <= 0x318f))
               {
               return true;
               }
           return false;
       }

       /// <summary>
       /// Appends each character's code as uppercase hex without padding, so the width varies: 'ab'
       /// gives '6162', a tab gives '9', and U+AC00 gives 'AC00'.
       /// </summary>
       public static string CharsToHexCodes(string text)
       {
           string str = "";
           foreach (char ch in text)
               {
               str = str + string.Format("{0:X}", Convert.ToInt32(ch));
               }
           return str;
       }

       /// <summary>
       /// Each pair of hex digits becomes the character with that code, and a trailing odd digit is
       /// ignored.
       /// </summary>
       public string HexToText(string hex)
       {
           System.Text.StringBuilder builder = new System.Text.StringBuilder(hex.Length / 2);
           for (int x = 0; x < (hex.Length / 2); x++)
               {
               string s = hex.Substring(x * 2, 2);
               builder.Append((char)Convert.ToInt32(s, 0x10));
               }
           return builder.ToString();
       }

       /// <summary>
       /// Each full group of eight bit characters becomes one character with that code, and
       /// leftover bits are ignored.
       /// </summary>
       public string BinaryToText(string bits)
       {
           System.Text.StringBuilder builder = new System.Text.StringBuilder(bits.Length / 8);
           for (int x = 0; x < (bits.Length / 8); x++)
               {
               string s = bits.Substring(x * 8, 8);
               builder.Append((char)Convert.ToInt32(s, 2));
               }
           return builder.ToString();
       }

       /// <summary>
       /// Right-pads with '0' to the next multiple of 64, so 40 bits become 64 and 64 stay 64; an
       /// empty string stays empty.
       /// </summary>
       public static string PadToBlock(string bits)
       {
           if ((bits.Length % 0x40) != 0)
               {
               int length = (bits.Length / 0x40) + 1;
               length *= 0x40;
               bits = bits.PadRight(length, '0');
               }
           return bits;
       }

       /// <summary>
       /// Uses the same eight-step subtraction as BytesToBinaryString, so any character above 255
       /// comes out as '11111111'.
       /// </summary>
       public string TextToBinary(string text)
       {
           System.Text.StringBuilder builder = new System.Text.StringBuilder(text.Length * 8);
           foreach (char ch in text)
               {
               int num = ch;
               int num2 = 0x80;
               for (int i = 0; i < 8; i++)
                   {
                   if (num >= num2)
                       {
                       num -= num2;
                       builder.Append("1");
                       }
                   else
                       {
                       builder.Append("0");
                       }
                   num2 /= 2;
                   }
               }
           return builder.ToString();
       }

       /// <summary>
       /// Returns null for a negative value, and values above 255 come out as '11111111'.
       /// </summary>
       public static string ByteToBits(int value)
       {
           if (value < 0)
               {
               return null;
               }
           string str = "";
           int num = 0x80;
           for (int i = 0; i < 8; i++)
               {
               if (value >= num)
                   {
                   value -= num;
                   str = str + "1";
                   }
               else
                   {
                   str = str + "0";
                   }
               num /= 2;
               }
           return str;
       }

       /// <summary>
       /// Reads only the first eight characters and treats anything but '1' as zero; a shorter
       /// string throws.
       /// </summary>
       public static byte BitsToByte(string bits)
       {
           byte result = 0;
           int weight = 0x80;
           for (int i = 0; i < 8; i++)
               {
               if (bits[i] == '1')
                   {
                   result += (byte)weight;
                   }
               weight /= 2;
               }
           return result;
       }

       /// <summary>
       /// Table entries are 1-based positions into bits, and the output has one character per
       /// entry, so a table can drop, reorder or repeat bits. For example, {2,1,1} applied to '01'
       /// gives '100'.
       /// </summary>
       public static string Permute(string bits, int[] table)
       {
           System.Text.StringBuilder builder = new System.Text.StringBuilder(table.Length);
           for (int i = 0; i < table.Length; i++)
               {
               builder.Append(bits[table[i] - 1]);
               }
           return builder.ToString();
       }

       public static string LeftHalf(string bits)
       {
           return HalfOf(true, bits);
       }

       public static string RightHalf(string bits)
       {
           return HalfOf(false, bits);
       }

       /// <summary>
       /// Returns null unless the length is a multiple of eight; otherwise it splits at the
       /// midpoint, so 64 bits give characters 0–31 and 32–63.
       /// </summary>
       public static string HalfOf(bool left, string bits)
       {
           if ((bits.Length % 8) != 0)
               {
               return null;
               }
           int len = (bits.Length / 2) - 1;
           string str = left ? bits.Substring(0, len + 1) : bits.Substring(len + 1);
           return str;
       }

       public string RotateLeftOne(string bits)
       {
           return RotateLeft(bits, 1);
       }

       /// <summary>
       /// Moves the first count characters to the end, so '10110' rotated by 2 gives '11010'. A
       /// count below one returns null, and a count beyond the length throws.
       /// </summary>
       public static string RotateLeft(string bits, int count)
       {
           if (count < 1)
               {
               return null;
               }
           string str = bits.Substring(0, count);
           System.Text.StringBuilder builder = new System.Text.StringBuilder(bits.Length);
           builder.Append(bits.Substring(count) + str);
           return builder.ToString();
       }

       /// <summary>
       /// Slot 0 holds the two key halves, and each later slot rotates the previous one by
       /// WidthTable[i], so the rotations accumulate. CodeSlots[i - 1] is the HighIndexTable
       /// permutation of slot i's joined halves, and ProcessBlock reads CodeSlots 0 through 15.
       /// </summary>
       public static SymbolTable GenerateSubKeys(string left, string right)
       {
           SymbolTable keys = new SymbolTable();
           keys.NameSlots[0] = left;
           keys.AliasSlots[0] = right;
           for (int i = 1; i < keys.NameSlots.Length; i++)
               {
               keys.NameSlots[i] = RotateLeft(keys.NameSlots[i - 1], LookupTables.WidthTable[i]);
               keys.AliasSlots[i] = RotateLeft(keys.AliasSlots[i - 1], LookupTables.WidthTable[i]);
               keys.CodeSlots[i - 1] = Permute(keys.NameSlots[i] + keys.AliasSlots[i], LookupTables.HighIndexTable);
               }
           return keys;
       }

       /// <summary>
       /// Each round makes the old right half the new left half and sets the new right half to the
       /// old left XOR FeistelFunction(right, round key). Encryption runs round keys 0 to 15, and
       /// decryption runs them 15 down to 0. After the last round the halves are joined right
       /// before left and permuted by LengthTable.
       /// </summary>
       public static string ProcessBlock(string left, string right, SymbolTable keys, bool decrypt)
       {
           string str = "";
           string str2 = "";
           string str3 = left;
           string str4 = right;
           int num = 0;
           if (decrypt)
               {
               num = 15;
               }
           while (ContinueRounds(num, decrypt))
               {
               str = str4;
               str2 = XorBits(str3, FeistelFunction(str4, keys.CodeSlots[num]));
               str3 = str;
               str4 = str2;
               if (decrypt)
                   {
                   num--;
                   continue;
                   }
               num++;
               }
           string str5 = str2 + str;
           string str6 = Permute(str5, LookupTables.LengthTable);
           return str6;
       }

       /// <summary>
       /// Keeps the round counter within 0 to 15 whether it counts up or down, which gives 16
       /// rounds either way.
       /// </summary>
       public static bool ContinueRounds(int round, bool decrypt)
       {
           if (decrypt)
               {
               return (round >= 0);
               }
           return (round < 0x10);
       }

       /// <summary>
       /// Expands the half with ShiftTable, XORs it with the round key, substitutes through
       /// SubstituteSBoxes and permutes with MaskTable. XorBits returns null if the expanded half
       /// and the key differ in length.
       /// </summary>
       public static string FeistelFunction(string half, string subKey)
       {
           string str = ExpandHalf(half);
           string str2 = XorBits(str, subKey);
           string str3 = SubstituteSBoxes(str2);
           string str4 = PermuteP(str3);
           return str4;
       }

       public static string PermuteP(string bits)
       {
           return Permute(bits, LookupTables.MaskTable);
       }

       /// <summary>
       /// Splits the first 48 characters into eight groups of six and permutes group x with
       /// MatrixList[x]; the output length is the sum of those tables' lengths.
       /// </summary>
       public static string SubstituteSBoxes(string bits)
       {
           System.Text.StringBuilder builder = new System.Text.StringBuilder(0x20);
           for (int x = 0; x < 8; x++)
               {
               string s = bits.Substring(x * 6, 6);
               builder.Append(Permute(s, LookupTables.MatrixList[x]));
               }
           return builder.ToString();
       }

       public static string ExpandHalf(string bits)
       {
           return Permute(bits, LookupTables.ShiftTable);
       }

       /// <summary>
       /// Writes '1' wherever the two characters differ and '0' where they are equal; strings of
       /// different lengths give null.
       /// </summary>
       public static string XorBits(string first, string second)
       {
           if (first.Length != second.Length)
               {
               return null;
               }
           System.Text.StringBuilder builder = new System.Text.StringBuilder(first.Length);
           for (int i = 0; i < first.Length; i++)
               {
               if (first[i] != second[i])
                   {
                   builder.Append("1");
                   }
               else
                   {
                   builder.Append("0");
                   }
               }
           return builder.ToString();
       }

       /// <summary>
       /// Writes the least significant byte first, so 0x0102 gives 02 01 00 00 00 00 00 00.
       /// </summary>
       internal static byte[] LongToBytes(long value)
       {
           return new byte[] { (byte)(value), (byte)(value >> 8), (byte)(value >> 0x10), (byte)(value >> 0x18), (byte)(value >> 0x20), (byte)(value >> 0x28), (byte)(value >> 0x30), (byte)(value >> 0x38) };
       }

       /// <summary>
       /// The value is encrypted as its eight little-endian bytes. The key is the 16-digit hex of
       /// the seed's GetHashCode sign-extended to long, so a negative hash ends with 'ffffffff'.
       /// EncryptToHex then turns those 16 characters into hex codes again.
       /// </summary>
       public static string EncryptWithSeed(long value, string seed)
       {
           byte[] x = LongToBytes(value);
           string str = ToHexString(LongToBytes((long)seed.GetHashCode()));
           return EncryptToHex(str, x);
       }
   }

}
