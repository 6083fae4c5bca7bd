// The string store the code reads its own strings from. Its data is not in the repo: a zero-filled
// blob as long as the accessors read (blank placeholders, nothing decoded).
using System.Text;

namespace App.SiteTree
{
    /// <summary>
    /// Each accessor decodes one fixed byte range of DataBlob into a new string, with the offset
    /// and byte length written in its name. The ranges may nest or share a start, so one accessor's
    /// text can be part of another's. Nothing is cached and the blob is only read, so every call on
    /// any thread decodes its own string.
    /// </summary>
    internal static class StringTable
    {
        /// <summary>
        /// Encoding.Unicode is UTF-16 little-endian, two bytes per character, so every offset and
        /// length below is even and each string has half as many characters as the bytes it reads;
        /// an odd offset or length would split a character.
        /// </summary>
        private static readonly Encoding TextEncoding = Encoding.Unicode;

        /// <summary>
        /// 6194 bytes, which the last accessor reads up to exactly (6150 + 44 = 6194); any offset
        /// plus length beyond this makes GetString throw ArgumentOutOfRangeException.
        /// </summary>
        private static readonly byte[] DataBlob = new byte[6194];

        /// <summary>
        /// Bytes 0 and 1, one character. Like every accessor here it is typed object, so callers
        /// must cast or call ToString to use the text as a string.
        /// </summary>
        internal static object ReadText0Len2()
        {
            return TextEncoding.GetString(DataBlob, 0, 2);
        }

        /// <summary>
        /// Bytes 204 to 249 give 23 characters; the two bytes ReadText218Len2 reads lie inside this
        /// range, at index 7 (218 − 204 = 14 bytes, 14 / 2 = 7).
        /// </summary>
        internal static object ReadText204Len46()
        {
            return TextEncoding.GetString(DataBlob, 204, 46);
        }

        /// <summary>
        /// One character taken from inside the range of ReadText204Len46, so both change together
        /// if those bytes change.
        /// </summary>
        internal static object ReadText218Len2()
        {
            return TextEncoding.GetString(DataBlob, 218, 2);
        }

        internal static object ReadText250Len16()
        {
            return TextEncoding.GetString(DataBlob, 250, 16);
        }

        internal static object ReadText384Len32()
        {
            return TextEncoding.GetString(DataBlob, 384, 32);
        }

        /// <summary>
        /// Bytes 416 to 449, 17 characters; ReadText430Len20 ends at the same byte 450, so its 10
        /// characters are the last 10 of this string.
        /// </summary>
        internal static object ReadText416Len34()
        {
            return TextEncoding.GetString(DataBlob, 416, 34);
        }

        internal static object ReadText430Len20()
        {
            return TextEncoding.GetString(DataBlob, 430, 20);
        }

        internal static object ReadText478Len42()
        {
            return TextEncoding.GetString(DataBlob, 478, 42);
        }

        internal static object ReadText520Len18()
        {
            return TextEncoding.GetString(DataBlob, 520, 18);
        }

        /// <summary>
        /// 296 bytes make 148 characters, the second longest read here.
        /// </summary>
        internal static object ReadText558Len296()
        {
            return TextEncoding.GetString(DataBlob, 558, 296);
        }

        internal static object ReadText1016Len8()
        {
            return TextEncoding.GetString(DataBlob, 1016, 8);
        }

        /// <summary>
        /// Starts right where ReadText1016Len8 ends (1016 + 8 = 1024), so the two ranges touch
        /// without overlapping; 156 bytes give 78 characters.
        /// </summary>
        internal static object ReadText1024Len156()
        {
            return TextEncoding.GetString(DataBlob, 1024, 156);
        }

        internal static object ReadText1262Len30()
        {
            return TextEncoding.GetString(DataBlob, 1262, 30);
        }

        internal static object ReadText1292Len16()
        {
            return TextEncoding.GetString(DataBlob, 1292, 16);
        }

        internal static object ReadText1308Len10()
        {
            return TextEncoding.GetString(DataBlob, 1308, 10);
        }

        internal static object ReadText1318Len60()
        {
            return TextEncoding.GetString(DataBlob, 1318, 60);
        }

        internal static object ReadText1378Len26()
        {
            return TextEncoding.GetString(DataBlob, 1378, 26);
        }

        internal static object ReadText1416Len36()
        {
            return TextEncoding.GetString(DataBlob, 1416, 36);
        }

        internal static object ReadText1452Len10()
        {
            return TextEncoding.GetString(DataBlob, 1452, 10);
        }

        internal static object ReadText1490Len18()
        {
            return TextEncoding.GetString(DataBlob, 1490, 18);
        }

        internal static object ReadText1550Len2()
        {
            return TextEncoding.GetString(DataBlob, 1550, 2);
        }

        internal static object ReadText1592Len18()
        {
            return TextEncoding.GetString(DataBlob, 1592, 18);
        }

        internal static object ReadText1654Len48()
        {
            return TextEncoding.GetString(DataBlob, 1654, 48);
        }

        internal static object ReadText1702Len46()
        {
            return TextEncoding.GetString(DataBlob, 1702, 46);
        }

        internal static object ReadText1748Len14()
        {
            return TextEncoding.GetString(DataBlob, 1748, 14);
        }

        internal static object ReadText2458Len34()
        {
            return TextEncoding.GetString(DataBlob, 2458, 34);
        }

        internal static object ReadText2556Len52()
        {
            return TextEncoding.GetString(DataBlob, 2556, 52);
        }

        internal static object ReadText2608Len32()
        {
            return TextEncoding.GetString(DataBlob, 2608, 32);
        }

        internal static object ReadText2640Len134()
        {
            return TextEncoding.GetString(DataBlob, 2640, 134);
        }

        /// <summary>
        /// Bytes 2822 to 2873, 26 characters, a range that contains the one ReadText2858Len14 reads
        /// (2858 + 14 = 2872).
        /// </summary>
        internal static object ReadText2822Len52()
        {
            return TextEncoding.GetString(DataBlob, 2822, 52);
        }

        /// <summary>
        /// Its 7 characters sit at index 18 of the ReadText2822Len52 string ((2858 − 2822) / 2 =
        /// 18).
        /// </summary>
        internal static object ReadText2858Len14()
        {
            return TextEncoding.GetString(DataBlob, 2858, 14);
        }

        internal static object ReadText2914Len54()
        {
            return TextEncoding.GetString(DataBlob, 2914, 54);
        }

        internal static object ReadText2968Len44()
        {
            return TextEncoding.GetString(DataBlob, 2968, 44);
        }

        internal static object ReadText3012Len18()
        {
            return TextEncoding.GetString(DataBlob, 3012, 18);
        }

        internal static object ReadText3030Len30()
        {
            return TextEncoding.GetString(DataBlob, 3030, 30);
        }

        /// <summary>
        /// The longest range: 532 bytes, 266 characters, ending at 3592, where ReadText3592Len32
        /// begins.
        /// </summary>
        internal static object ReadText3060Len532()
        {
            return TextEncoding.GetString(DataBlob, 3060, 532);
        }

        internal static object ReadText3592Len32()
        {
            return TextEncoding.GetString(DataBlob, 3592, 32);
        }

        internal static object ReadText3636Len70()
        {
            return TextEncoding.GetString(DataBlob, 3636, 70);
        }

        internal static object ReadText3724Len8()
        {
            return TextEncoding.GetString(DataBlob, 3724, 8);
        }

        /// <summary>
        /// Shares its start with ReadText3762Len52, so these 5 characters are the first 5 of that
        /// 26-character string.
        /// </summary>
        internal static object ReadText3762Len10()
        {
            return TextEncoding.GetString(DataBlob, 3762, 10);
        }

        internal static object ReadText3762Len52()
        {
            return TextEncoding.GetString(DataBlob, 3762, 52);
        }

        internal static object ReadText3814Len24()
        {
            return TextEncoding.GetString(DataBlob, 3814, 24);
        }

        internal static object ReadText3838Len60()
        {
            return TextEncoding.GetString(DataBlob, 3838, 60);
        }

        internal static object ReadText3898Len30()
        {
            return TextEncoding.GetString(DataBlob, 3898, 30);
        }

        internal static object ReadText3984Len20()
        {
            return TextEncoding.GetString(DataBlob, 3984, 20);
        }

        internal static object ReadText4004Len40()
        {
            return TextEncoding.GetString(DataBlob, 4004, 40);
        }

        internal static object ReadText4044Len58()
        {
            return TextEncoding.GetString(DataBlob, 4044, 58);
        }

        internal static object ReadText4132Len20()
        {
            return TextEncoding.GetString(DataBlob, 4132, 20);
        }

        /// <summary>
        /// Same start as ReadText4152Len50, so its 19 characters are the first 19 of that
        /// accessor's 25.
        /// </summary>
        internal static object ReadText4152Len38()
        {
            return TextEncoding.GetString(DataBlob, 4152, 38);
        }

        internal static object ReadText4152Len50()
        {
            return TextEncoding.GetString(DataBlob, 4152, 50);
        }

        internal static object ReadText4202Len26()
        {
            return TextEncoding.GetString(DataBlob, 4202, 26);
        }

        internal static object ReadText4276Len88()
        {
            return TextEncoding.GetString(DataBlob, 4276, 88);
        }

        /// <summary>
        /// This and the next three accessors read back-to-back ranges from 4364 to 4479, each
        /// starting where the one before ends (4364 + 20 = 4384, + 28 = 4412, + 30 = 4442).
        /// </summary>
        internal static object ReadText4364Len20()
        {
            return TextEncoding.GetString(DataBlob, 4364, 20);
        }

        internal static object ReadText4384Len28()
        {
            return TextEncoding.GetString(DataBlob, 4384, 28);
        }

        internal static object ReadText4412Len30()
        {
            return TextEncoding.GetString(DataBlob, 4412, 30);
        }

        internal static object ReadText4442Len38()
        {
            return TextEncoding.GetString(DataBlob, 4442, 38);
        }

        internal static object ReadText4518Len16()
        {
            return TextEncoding.GetString(DataBlob, 4518, 16);
        }

        internal static object ReadText4534Len28()
        {
            return TextEncoding.GetString(DataBlob, 4534, 28);
        }

        internal static object ReadText4562Len50()
        {
            return TextEncoding.GetString(DataBlob, 4562, 50);
        }

        internal static object ReadText4740Len110()
        {
            return TextEncoding.GetString(DataBlob, 4740, 110);
        }

        internal static object ReadText4850Len14()
        {
            return TextEncoding.GetString(DataBlob, 4850, 14);
        }

        internal static object ReadText4884Len36()
        {
            return TextEncoding.GetString(DataBlob, 4884, 36);
        }

        internal static object ReadText4976Len16()
        {
            return TextEncoding.GetString(DataBlob, 4976, 16);
        }

        internal static object ReadText4992Len86()
        {
            return TextEncoding.GetString(DataBlob, 4992, 86);
        }

        internal static object ReadText5120Len16()
        {
            return TextEncoding.GetString(DataBlob, 5120, 16);
        }

        internal static object ReadText5156Len22()
        {
            return TextEncoding.GetString(DataBlob, 5156, 22);
        }

        internal static object ReadText5178Len32()
        {
            return TextEncoding.GetString(DataBlob, 5178, 32);
        }

        internal static object ReadText5210Len50()
        {
            return TextEncoding.GetString(DataBlob, 5210, 50);
        }

        internal static object ReadText5308Len32()
        {
            return TextEncoding.GetString(DataBlob, 5308, 32);
        }

        internal static object ReadText5340Len30()
        {
            return TextEncoding.GetString(DataBlob, 5340, 30);
        }

        internal static object ReadText5370Len30()
        {
            return TextEncoding.GetString(DataBlob, 5370, 30);
        }

        internal static object ReadText5528Len36()
        {
            return TextEncoding.GetString(DataBlob, 5528, 36);
        }

        internal static object ReadText5620Len20()
        {
            return TextEncoding.GetString(DataBlob, 5620, 20);
        }

        internal static object ReadText5640Len20()
        {
            return TextEncoding.GetString(DataBlob, 5640, 20);
        }

        internal static object ReadText5798Len52()
        {
            return TextEncoding.GetString(DataBlob, 5798, 52);
        }

        internal static object ReadText5850Len36()
        {
            return TextEncoding.GetString(DataBlob, 5850, 36);
        }

        internal static object ReadText5886Len24()
        {
            return TextEncoding.GetString(DataBlob, 5886, 24);
        }

        internal static object ReadText5910Len86()
        {
            return TextEncoding.GetString(DataBlob, 5910, 86);
        }

        internal static object ReadText6056Len74()
        {
            return TextEncoding.GetString(DataBlob, 6056, 74);
        }

        /// <summary>
        /// The last range: 6150 + 44 = 6194, the blob's full length, so it reads through the final
        /// byte and yields 22 characters.
        /// </summary>
        internal static object ReadText6150Len44()
        {
            return TextEncoding.GetString(DataBlob, 6150, 44);
        }

    }
}
