// The missing half of the obfuscated string store: its encoding, a zero-filled blob as long as the
// accessors read (blank placeholders, nothing decoded) and the accessor families the callers use.
using System.Text;

namespace App.Popup
{
    internal sealed partial class StringTable
    {
        /// <summary>
        /// TextEncoding is typed object and can be reassigned, and every accessor below casts it to
        /// Encoding on each call. Assigning anything else makes every accessor throw
        /// InvalidCastException. Encoding.Unicode reads two bytes per character, low byte first,
        /// which matches every offset and length here being even.
        /// </summary>
        internal static object TextEncoding = Encoding.Unicode;

        /// <summary>
        /// DataBlob is read by offset and byte count, and Encoding.GetString throws
        /// ArgumentOutOfRangeException when offset plus count passes its 25338 bytes. Of the ranges
        /// in this class, the furthest ends at byte 25227, leaving 110 bytes that no accessor here
        /// reads. The array is shared and mutable, so writing into it changes what every later call
        /// returns.
        /// </summary>
        internal static object DataBlob = new byte[25338];

        /// <summary>
        /// The name gives the start byte and the byte count: bytes 10048 to 10085, decoded as 19
        /// characters. ReadSegment10048Len42 reads from the same start and four bytes further.
        /// </summary>
        internal static string DecodeAt10048Len38()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 10048, 38);
        }

        /// <summary>
        /// Bytes 1006 to 1031 give 13 characters. The range begins exactly where DecodeAt976Len30
        /// ends, so the two share no byte.
        /// </summary>
        internal static string DecodeAt1006Len26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 1006, 26);
        }

        /// <summary>
        /// Bytes 10420 to 10463, decoded as 22 characters.
        /// </summary>
        internal static string DecodeAt10420Len44()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 10420, 44);
        }

        /// <summary>
        /// Bytes 106 to 123, nine characters. ReadSegment104Len2 ends at 105 and ReadSegment124Len4
        /// starts at 124, so together they read 104 to 127 without a gap.
        /// </summary>
        internal static string DecodeAt106Len18()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 106, 18);
        }

        /// <summary>
        /// Bytes 10714 to 10753, 20 characters, followed immediately by the range of
        /// DecodeAt10754Len22.
        /// </summary>
        internal static string DecodeAt10714Len40()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 10714, 40);
        }

        /// <summary>
        /// Bytes 10754 to 10775, 11 characters, continuing directly after DecodeAt10714Len40.
        /// </summary>
        internal static string DecodeAt10754Len22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 10754, 22);
        }

        internal static string DecodeAt11088Len28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 11088, 28);
        }

        /// <summary>
        /// Bytes 11424 to 11465, 21 characters.
        /// </summary>
        internal static string DecodeAt11424Len42()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 11424, 42);
        }

        /// <summary>
        /// Bytes 12140 to 12149 give five characters, and DecodeAt12150Len40 begins at the very
        /// next byte.
        /// </summary>
        internal static string DecodeAt12140Len10()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 12140, 10);
        }

        /// <summary>
        /// 20 characters from bytes 12150 to 12189.
        /// </summary>
        internal static string DecodeAt12150Len40()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 12150, 40);
        }

        internal static string DecodeAt1230Len24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 1230, 24);
        }

        /// <summary>
        /// Bytes 12702 to 12745, 22 characters, starting 18 bytes after ReadSegment12678Len6 ends
        /// at 12683.
        /// </summary>
        internal static string DecodeAt12702Len44()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 12702, 44);
        }

        internal static string DecodeAt1278Len24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 1278, 24);
        }

        /// <summary>
        /// 15 characters from bytes 13166 to 13195.
        /// </summary>
        internal static string DecodeAt13166Len30()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 13166, 30);
        }

        /// <summary>
        /// Bytes 13392 to 13433, 21 characters; ReadSegment13434Len6 picks up at the following
        /// byte.
        /// </summary>
        internal static string DecodeAt13392Len42()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 13392, 42);
        }

        internal static string DecodeAt13464Len24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 13464, 24);
        }

        /// <summary>
        /// Four characters from bytes 136 to 143, directly after ReadSegment128Len8, which ends at
        /// byte 135.
        /// </summary>
        internal static string DecodeAt136Len8()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 136, 8);
        }

        /// <summary>
        /// Bytes 13842 to 13875, 17 characters, following ReadSegment13816Len26 with no gap.
        /// </summary>
        internal static string DecodeAt13842Len34()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 13842, 34);
        }

        internal static string DecodeAt14138Len42()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 14138, 42);
        }

        /// <summary>
        /// Bytes 14 to 37, 12 characters. ReadSegment38Len32 starts at the next byte, so the two
        /// read 14 to 69 without a gap.
        /// </summary>
        internal static string DecodeAt14Len24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 14, 24);
        }

        internal static string DecodeAt1500Len34()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 1500, 34);
        }

        /// <summary>
        /// Five characters from bytes 15054 to 15063; ReadSegment15064Len6 continues at 15064.
        /// </summary>
        internal static string DecodeAt15054Len10()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 15054, 10);
        }

        /// <summary>
        /// Bytes 15102 to 15147, 23 characters. With ReadSegment15148Len4 and ReadSegment15152Len46
        /// it forms an unbroken run up to byte 15197.
        /// </summary>
        internal static string DecodeAt15102Len46()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 15102, 46);
        }

        /// <summary>
        /// Bytes 15326 to 15361, 18 characters; all three ReadSegment15362 accessors start at the
        /// byte after its end.
        /// </summary>
        internal static string DecodeAt15326Len36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 15326, 36);
        }

        /// <summary>
        /// 23 characters from bytes 15446 to 15491.
        /// </summary>
        internal static string DecodeAt15446Len46()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 15446, 46);
        }

        internal static string DecodeAt15590Len28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 15590, 28);
        }

        /// <summary>
        /// Bytes 15872 to 15907, 18 characters, lying between ReadSegment15852Len20 and
        /// ReadSegment15908Len116 with no gap on either side.
        /// </summary>
        internal static string DecodeAt15872Len36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 15872, 36);
        }

        /// <summary>
        /// Nine characters from bytes 16184 to 16201, directly after ReadSegment16166Len18.
        /// </summary>
        internal static string DecodeAt16184Len18()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 16184, 18);
        }

        /// <summary>
        /// Eight characters from bytes 16370 to 16385, directly after ReadSegment16354Len16.
        /// </summary>
        internal static string DecodeAt16370Len16()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 16370, 16);
        }

        /// <summary>
        /// Bytes 16704 to 16737, 17 characters, continuing from ReadSegment16668Len36.
        /// </summary>
        internal static string DecodeAt16704Len34()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 16704, 34);
        }

        /// <summary>
        /// Bytes 16916 to 16937, 11 characters, continuing from ReadSegment16872Len44.
        /// </summary>
        internal static string DecodeAt16916Len22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 16916, 22);
        }

        /// <summary>
        /// Eight characters from bytes 17220 to 17235, followed directly by the six characters of
        /// DecodeAt17236Len12.
        /// </summary>
        internal static string DecodeAt17220Len16()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 17220, 16);
        }

        internal static string DecodeAt17236Len12()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 17236, 12);
        }

        /// <summary>
        /// Bytes 17588 to 17611, 12 characters, starting where the 156-byte ReadSegment17432Len156
        /// stops.
        /// </summary>
        internal static string DecodeAt17588Len24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 17588, 24);
        }

        /// <summary>
        /// Bytes 17646 to 17681, 18 characters; ReadSegment17682Len8 continues at 17682.
        /// </summary>
        internal static string DecodeAt17646Len36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 17646, 36);
        }

        /// <summary>
        /// Bytes 176 to 197, 11 characters; both DecodeAt198Len36 and ReadSegment198Len22 begin at
        /// the next byte.
        /// </summary>
        internal static string DecodeAt176Len22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 176, 22);
        }

        /// <summary>
        /// Three characters from bytes 1772 to 1777.
        /// </summary>
        internal static string DecodeAt1772Len6()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 1772, 6);
        }

        /// <summary>
        /// Bytes 17874 to 17913, 20 characters, between ReadSegment17864Len10 and
        /// ReadSegment17914Len36 with no gaps.
        /// </summary>
        internal static string DecodeAt17874Len40()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 17874, 40);
        }

        internal static string DecodeAt1810Len22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 1810, 22);
        }

        /// <summary>
        /// Bytes 18634 to 18661, 14 characters, continuing from ReadSegment18628Len6.
        /// </summary>
        internal static string DecodeAt18634Len28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 18634, 28);
        }

        internal static string DecodeAt18692Len20()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 18692, 20);
        }

        /// <summary>
        /// Bytes 18794 to 18817, 12 characters, continuing from ReadSegment18776Len18.
        /// </summary>
        internal static string DecodeAt18794Len24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 18794, 24);
        }

        /// <summary>
        /// Seven characters from bytes 19016 to 19029.
        /// </summary>
        internal static string DecodeAt19016Len14()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 19016, 14);
        }

        /// <summary>
        /// Six characters from bytes 1930 to 1941, directly after ReadSegment1910Len20.
        /// </summary>
        internal static string DecodeAt1930Len12()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 1930, 12);
        }

        /// <summary>
        /// Bytes 198 to 233, 18 characters. ReadSegment198Len22 reads the first 22 of these bytes,
        /// so the two overlap from 198 to 219.
        /// </summary>
        internal static string DecodeAt198Len36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 198, 36);
        }

        /// <summary>
        /// Four characters from bytes 2032 to 2039.
        /// </summary>
        internal static string DecodeAt2032Len8()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2032, 8);
        }

        internal static string DecodeAt20454Len26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 20454, 26);
        }

        /// <summary>
        /// 19 characters from bytes 2086 to 2123.
        /// </summary>
        internal static string DecodeAt2086Len38()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2086, 38);
        }

        internal static string DecodeAt20906Len36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 20906, 36);
        }

        internal static string DecodeAt21082Len28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 21082, 28);
        }

        internal static string DecodeAt21338Len32()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 21338, 32);
        }

        /// <summary>
        /// Bytes 2218 to 2291, 37 characters. ReadSegment2228Len2 and ReadSegment2232Len38 lie
        /// wholly inside this range, and DecodeAt2292Len22 starts at the byte after its end.
        /// </summary>
        internal static string DecodeAt2218Len74()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2218, 74);
        }

        internal static string DecodeAt22840Len22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 22840, 22);
        }

        /// <summary>
        /// Bytes 2292 to 2313, 11 characters.
        /// </summary>
        internal static string DecodeAt2292Len22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2292, 22);
        }

        internal static string DecodeAt23284Len38()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 23284, 38);
        }

        internal static string DecodeAt23568Len30()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 23568, 30);
        }

        /// <summary>
        /// Bytes 23972 to 24019, 24 characters. With ReadSegment24020Len36, ReadSegment24056Len12
        /// and DecodeAt24068Len48 it forms one unbroken run to byte 24115.
        /// </summary>
        internal static string DecodeAt23972Len48()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 23972, 48);
        }

        internal static string DecodeAt24068Len48()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 24068, 48);
        }

        internal static string DecodeAt24210Len14()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 24210, 14);
        }

        internal static string DecodeAt24260Len18()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 24260, 18);
        }

        internal static string DecodeAt24428Len20()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 24428, 20);
        }

        internal static string DecodeAt24774Len34()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 24774, 34);
        }

        /// <summary>
        /// 25 characters from bytes 25060 to 25109.
        /// </summary>
        internal static string DecodeAt25060Len50()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 25060, 50);
        }

        /// <summary>
        /// 13 characters from bytes 25202 to 25227.
        /// </summary>
        internal static string DecodeAt25202Len26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 25202, 26);
        }

        /// <summary>
        /// Bytes 2684 to 2721, 19 characters. DecodeAt2708Len14 reads its last 14 bytes, and
        /// ReadSegment2670Len14 ends just before 2684.
        /// </summary>
        internal static string DecodeAt2684Len38()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2684, 38);
        }

        /// <summary>
        /// Seven characters from bytes 2708 to 2721, the tail of the range DecodeAt2684Len38 reads.
        /// </summary>
        internal static string DecodeAt2708Len14()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2708, 14);
        }

        /// <summary>
        /// One character from bytes 294 and 295, inside the 46 bytes that ReadSegment292Len46
        /// reads.
        /// </summary>
        internal static string DecodeAt294Len2()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 294, 2);
        }

        internal static string DecodeAt3098Len6()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 3098, 6);
        }

        /// <summary>
        /// One character from bytes 310 and 311, also inside ReadSegment292Len46's range of 292 to
        /// 337.
        /// </summary>
        internal static string DecodeAt310Len2()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 310, 2);
        }

        /// <summary>
        /// 50 characters from bytes 3996 to 4095.
        /// </summary>
        internal static string DecodeAt3996Len100()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 3996, 100);
        }

        /// <summary>
        /// Bytes 4266 to 4291, 13 characters; ReadSegment4266Len12 reads only the first 12 of these
        /// bytes.
        /// </summary>
        internal static string DecodeAt4266Len26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 4266, 26);
        }

        /// <summary>
        /// 51 characters from bytes 4416 to 4517.
        /// </summary>
        internal static string DecodeAt4416Len102()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 4416, 102);
        }

        internal static string DecodeAt4544Len28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 4544, 28);
        }

        /// <summary>
        /// Bytes 484 to 517, 17 characters; DecodeAt510Len8 reads its last eight bytes.
        /// </summary>
        internal static string DecodeAt484Len34()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 484, 34);
        }

        internal static string DecodeAt4968Len16()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 4968, 16);
        }

        internal static string DecodeAt5086Len46()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 5086, 46);
        }

        /// <summary>
        /// Four characters from bytes 510 to 517, ending on the same byte as DecodeAt484Len34.
        /// </summary>
        internal static string DecodeAt510Len8()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 510, 8);
        }

        internal static string DecodeAt5166Len18()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 5166, 18);
        }

        internal static string DecodeAt5226Len20()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 5226, 20);
        }

        internal static string DecodeAt5304Len18()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 5304, 18);
        }

        internal static string DecodeAt6002Len30()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6002, 30);
        }

        /// <summary>
        /// 54 characters from bytes 6068 to 6175.
        /// </summary>
        internal static string DecodeAt6068Len108()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6068, 108);
        }

        internal static string DecodeAt6188Len18()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6188, 18);
        }

        internal static string DecodeAt6308Len20()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6308, 20);
        }

        internal static string DecodeAt6370Len44()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6370, 44);
        }

        internal static string DecodeAt6848Len14()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6848, 14);
        }

        internal static string DecodeAt6896Len4()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6896, 4);
        }

        internal static string DecodeAt6956Len12()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6956, 12);
        }

        /// <summary>
        /// Bytes 7198 to 7309, 56 characters; DecodeAt7270Len40 covers its last 40 bytes.
        /// </summary>
        internal static string DecodeAt7198Len112()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 7198, 112);
        }

        /// <summary>
        /// 20 characters from bytes 7270 to 7309, ending together with DecodeAt7198Len112.
        /// </summary>
        internal static string DecodeAt7270Len40()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 7270, 40);
        }

        /// <summary>
        /// One character from bytes 72 and 73.
        /// </summary>
        internal static string DecodeAt72Len2()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 72, 2);
        }

        internal static string DecodeAt7380Len40()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 7380, 40);
        }

        /// <summary>
        /// Bytes 7860 to 7893, 17 characters, followed directly by ReadSegment7894Len96.
        /// </summary>
        internal static string DecodeAt7860Len34()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 7860, 34);
        }

        /// <summary>
        /// Three characters from bytes 8164 to 8169; DecodeAt8170Len44 begins at the next byte.
        /// </summary>
        internal static string DecodeAt8164Len6()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8164, 6);
        }

        internal static string DecodeAt8170Len44()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8170, 44);
        }

        internal static string DecodeAt8224Len6()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8224, 6);
        }

        internal static string DecodeAt8256Len4()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8256, 4);
        }

        /// <summary>
        /// Two characters from bytes 8480 to 8483, directly after ReadSegment8434Len46.
        /// </summary>
        internal static string DecodeAt8480Len4()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8480, 4);
        }

        /// <summary>
        /// Bytes 8804 to 8835, 16 characters, followed by DecodeAt8836Len22 with no gap.
        /// </summary>
        internal static string DecodeAt8804Len32()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8804, 32);
        }

        internal static string DecodeAt8836Len22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8836, 22);
        }

        /// <summary>
        /// Five characters from bytes 8936 to 8945, directly after ReadSegment8910Len26.
        /// </summary>
        internal static string DecodeAt8936Len10()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8936, 10);
        }

        internal static string DecodeAt9258Len30()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 9258, 30);
        }

        internal static string DecodeAt9462Len24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 9462, 24);
        }

        /// <summary>
        /// Bytes 976 to 1005, 15 characters, followed directly by DecodeAt1006Len26.
        /// </summary>
        internal static string DecodeAt976Len30()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 976, 30);
        }

        /// <summary>
        /// Bytes 9862 to 9893, 16 characters, continuing from ReadSegment9838Len24.
        /// </summary>
        internal static string DecodeAt9862Len32()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 9862, 32);
        }

        /// <summary>
        /// The ReadSegment accessors decode exactly as the DecodeAt ones do. This one reads bytes
        /// 10004 to 10023 as ten characters.
        /// </summary>
        internal static string ReadSegment10004Len20()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 10004, 20);
        }

        /// <summary>
        /// Bytes 10048 to 10089, 21 characters: two more than DecodeAt10048Len38 reads from the
        /// same start.
        /// </summary>
        internal static string ReadSegment10048Len42()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 10048, 42);
        }

        /// <summary>
        /// 51 characters from bytes 10282 to 10383.
        /// </summary>
        internal static string ReadSegment10282Len102()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 10282, 102);
        }

        /// <summary>
        /// One character from bytes 104 and 105.
        /// </summary>
        internal static string ReadSegment104Len2()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 104, 2);
        }

        /// <summary>
        /// Bytes 10504 to 10545, 21 characters, followed by ReadSegment10546Len20 at the next byte.
        /// </summary>
        internal static string ReadSegment10504Len42()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 10504, 42);
        }

        internal static string ReadSegment10546Len20()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 10546, 20);
        }

        /// <summary>
        /// Bytes 10880 to 10921, 21 characters; ReadSegment10922Len54 continues from 10922.
        /// </summary>
        internal static string ReadSegment10880Len42()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 10880, 42);
        }

        /// <summary>
        /// 27 characters from bytes 10922 to 10975.
        /// </summary>
        internal static string ReadSegment10922Len54()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 10922, 54);
        }

        internal static string ReadSegment11018Len42()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 11018, 42);
        }

        /// <summary>
        /// Bytes 11784 to 11831, 24 characters; ReadSegment11784Len50 reads the same bytes plus two
        /// more.
        /// </summary>
        internal static string ReadSegment11784Len48()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 11784, 48);
        }

        /// <summary>
        /// 25 characters from bytes 11784 to 11833.
        /// </summary>
        internal static string ReadSegment11784Len50()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 11784, 50);
        }

        /// <summary>
        /// 49 characters from bytes 12216 to 12313.
        /// </summary>
        internal static string ReadSegment12216Len98()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 12216, 98);
        }

        internal static string ReadSegment12424Len16()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 12424, 16);
        }

        /// <summary>
        /// Two characters from bytes 124 to 127; ReadSegment126Len2 reads the bytes of the second
        /// one alone.
        /// </summary>
        internal static string ReadSegment124Len4()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 124, 4);
        }

        /// <summary>
        /// Bytes 12566 to 12583, nine characters; ReadSegment12566Len36 reads twice as many bytes
        /// from the same start.
        /// </summary>
        internal static string ReadSegment12566Len18()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 12566, 18);
        }

        /// <summary>
        /// 18 characters from bytes 12566 to 12601.
        /// </summary>
        internal static string ReadSegment12566Len36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 12566, 36);
        }

        internal static string ReadSegment12678Len6()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 12678, 6);
        }

        /// <summary>
        /// One character from bytes 126 and 127, the tail of ReadSegment124Len4's range.
        /// </summary>
        internal static string ReadSegment126Len2()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 126, 2);
        }

        /// <summary>
        /// Four characters from bytes 128 to 135, between ReadSegment124Len4 and DecodeAt136Len8.
        /// </summary>
        internal static string ReadSegment128Len8()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 128, 8);
        }

        /// <summary>
        /// 43 characters from bytes 12942 to 13027.
        /// </summary>
        internal static string ReadSegment12942Len86()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 12942, 86);
        }

        /// <summary>
        /// Three characters from bytes 13434 to 13439.
        /// </summary>
        internal static string ReadSegment13434Len6()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 13434, 6);
        }

        /// <summary>
        /// Bytes 13548 to 13579, 16 characters, followed by ReadSegment13580Len6.
        /// </summary>
        internal static string ReadSegment13548Len32()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 13548, 32);
        }

        internal static string ReadSegment13580Len6()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 13580, 6);
        }

        internal static string ReadSegment13816Len26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 13816, 26);
        }

        internal static string ReadSegment14004Len28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 14004, 28);
        }

        /// <summary>
        /// 17 characters from bytes 1412 to 1445.
        /// </summary>
        internal static string ReadSegment1412Len34()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 1412, 34);
        }

        internal static string ReadSegment14490Len32()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 14490, 32);
        }

        /// <summary>
        /// 45 characters from bytes 14720 to 14809.
        /// </summary>
        internal static string ReadSegment14720Len90()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 14720, 90);
        }

        internal static string ReadSegment14936Len14()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 14936, 14);
        }

        internal static string ReadSegment15064Len6()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 15064, 6);
        }

        /// <summary>
        /// Two characters from bytes 15148 to 15151, between DecodeAt15102Len46 and
        /// ReadSegment15152Len46.
        /// </summary>
        internal static string ReadSegment15148Len4()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 15148, 4);
        }

        internal static string ReadSegment15152Len46()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 15152, 46);
        }

        /// <summary>
        /// Five characters from bytes 15362 to 15371. The Len16 and Len24 accessors below start at
        /// the same byte and read 8 and 12 characters.
        /// </summary>
        internal static string ReadSegment15362Len10()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 15362, 10);
        }

        /// <summary>
        /// Eight characters from bytes 15362 to 15377.
        /// </summary>
        internal static string ReadSegment15362Len16()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 15362, 16);
        }

        /// <summary>
        /// 12 characters from bytes 15362 to 15385, the longest of the three reads from 15362.
        /// </summary>
        internal static string ReadSegment15362Len24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 15362, 24);
        }

        /// <summary>
        /// Ten characters from bytes 15852 to 15871.
        /// </summary>
        internal static string ReadSegment15852Len20()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 15852, 20);
        }

        /// <summary>
        /// 58 characters from bytes 15908 to 16023; ReadSegment16024Len26 continues at 16024.
        /// </summary>
        internal static string ReadSegment15908Len116()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 15908, 116);
        }

        internal static string ReadSegment16024Len26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 16024, 26);
        }

        internal static string ReadSegment16166Len18()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 16166, 18);
        }

        internal static string ReadSegment16354Len16()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 16354, 16);
        }

        /// <summary>
        /// Bytes 16410 to 16431, 11 characters, followed by the 22 characters of
        /// ReadSegment16432Len44.
        /// </summary>
        internal static string ReadSegment16410Len22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 16410, 22);
        }

        internal static string ReadSegment16432Len44()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 16432, 44);
        }

        internal static string ReadSegment16668Len36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 16668, 36);
        }

        internal static string ReadSegment16872Len44()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 16872, 44);
        }

        internal static string ReadSegment16982Len28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 16982, 28);
        }

        internal static string ReadSegment17052Len34()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 17052, 34);
        }

        internal static string ReadSegment17318Len38()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 17318, 38);
        }

        internal static string ReadSegment17406Len26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 17406, 26);
        }

        /// <summary>
        /// 78 characters from bytes 17432 to 17587, directly after ReadSegment17406Len26.
        /// </summary>
        internal static string ReadSegment17432Len156()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 17432, 156);
        }

        /// <summary>
        /// Four characters from bytes 17682 to 17689.
        /// </summary>
        internal static string ReadSegment17682Len8()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 17682, 8);
        }

        /// <summary>
        /// Five characters from bytes 17864 to 17873.
        /// </summary>
        internal static string ReadSegment17864Len10()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 17864, 10);
        }

        internal static string ReadSegment17914Len36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 17914, 36);
        }

        internal static string ReadSegment18022Len20()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 18022, 20);
        }

        internal static string ReadSegment18334Len18()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 18334, 18);
        }

        /// <summary>
        /// Three characters from bytes 18628 to 18633.
        /// </summary>
        internal static string ReadSegment18628Len6()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 18628, 6);
        }

        internal static string ReadSegment18776Len18()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 18776, 18);
        }

        internal static string ReadSegment18964Len22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 18964, 22);
        }

        /// <summary>
        /// Ten characters from bytes 1910 to 1929.
        /// </summary>
        internal static string ReadSegment1910Len20()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 1910, 20);
        }

        internal static string ReadSegment19322Len46()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 19322, 46);
        }

        /// <summary>
        /// 39 characters from bytes 19576 to 19653.
        /// </summary>
        internal static string ReadSegment19576Len78()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 19576, 78);
        }

        internal static string ReadSegment19672Len18()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 19672, 18);
        }

        /// <summary>
        /// Bytes 198 to 219, 11 characters: the opening part of DecodeAt198Len36's range.
        /// </summary>
        internal static string ReadSegment198Len22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 198, 22);
        }

        internal static string ReadSegment1994Len8()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 1994, 8);
        }

        /// <summary>
        /// 24 characters from bytes 20766 to 20813.
        /// </summary>
        internal static string ReadSegment20766Len48()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 20766, 48);
        }

        internal static string ReadSegment21388Len36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 21388, 36);
        }

        internal static string ReadSegment21696Len16()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 21696, 16);
        }

        /// <summary>
        /// Bytes 2188 to 2217, 15 characters, ending just before DecodeAt2218Len74.
        /// </summary>
        internal static string ReadSegment2188Len30()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2188, 30);
        }

        /// <summary>
        /// Bytes 21992 to 22013, 11 characters, followed by ReadSegment22014Len42.
        /// </summary>
        internal static string ReadSegment21992Len22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 21992, 22);
        }

        internal static string ReadSegment22014Len42()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 22014, 42);
        }

        /// <summary>
        /// One character from bytes 2228 and 2229, inside DecodeAt2218Len74's range.
        /// </summary>
        internal static string ReadSegment2228Len2()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2228, 2);
        }

        /// <summary>
        /// 19 characters from bytes 2232 to 2269, also inside DecodeAt2218Len74's range.
        /// </summary>
        internal static string ReadSegment2232Len38()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2232, 38);
        }

        /// <summary>
        /// Bytes 22794 to 22839, 23 characters, followed by DecodeAt22840Len22.
        /// </summary>
        internal static string ReadSegment22794Len46()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 22794, 46);
        }

        internal static string ReadSegment23226Len36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 23226, 36);
        }

        internal static string ReadSegment23662Len26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 23662, 26);
        }

        /// <summary>
        /// 18 characters from bytes 24020 to 24055.
        /// </summary>
        internal static string ReadSegment24020Len36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 24020, 36);
        }

        /// <summary>
        /// Six characters from bytes 24056 to 24067.
        /// </summary>
        internal static string ReadSegment24056Len12()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 24056, 12);
        }

        internal static string ReadSegment24474Len36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 24474, 36);
        }

        internal static string ReadSegment24820Len42()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 24820, 42);
        }

        internal static string ReadSegment2516Len28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2516, 28);
        }

        /// <summary>
        /// Seven characters from bytes 2670 to 2683.
        /// </summary>
        internal static string ReadSegment2670Len14()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2670, 14);
        }

        internal static string ReadSegment2760Len14()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2760, 14);
        }

        internal static string ReadSegment2886Len16()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2886, 16);
        }

        /// <summary>
        /// Bytes 292 to 337, 23 characters. This range contains DecodeAt294Len2, ReadSegment298Len2
        /// and DecodeAt310Len2.
        /// </summary>
        internal static string ReadSegment292Len46()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 292, 46);
        }

        internal static string ReadSegment2976Len16()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2976, 16);
        }

        /// <summary>
        /// One character from bytes 298 and 299.
        /// </summary>
        internal static string ReadSegment298Len2()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 298, 2);
        }

        /// <summary>
        /// One character from bytes 3336 and 3337; ReadSegment3340Len2 starts two bytes after it
        /// ends.
        /// </summary>
        internal static string ReadSegment3336Len2()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 3336, 2);
        }

        internal static string ReadSegment3340Len2()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 3340, 2);
        }

        internal static string ReadSegment3358Len12()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 3358, 12);
        }

        internal static string ReadSegment3766Len8()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 3766, 8);
        }

        /// <summary>
        /// 16 characters from bytes 38 to 69.
        /// </summary>
        internal static string ReadSegment38Len32()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 38, 32);
        }

        /// <summary>
        /// Six characters from bytes 4266 to 4277.
        /// </summary>
        internal static string ReadSegment4266Len12()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 4266, 12);
        }

        internal static string ReadSegment434Len38()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 434, 38);
        }

        internal static string ReadSegment6434Len4()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6434, 4);
        }

        /// <summary>
        /// Bytes 6938 to 6955, nine characters, followed by DecodeAt6956Len12.
        /// </summary>
        internal static string ReadSegment6938Len18()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6938, 18);
        }

        internal static string ReadSegment7094Len22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 7094, 22);
        }

        internal static string ReadSegment740Len8()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 740, 8);
        }

        internal static string ReadSegment7494Len12()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 7494, 12);
        }

        internal static string ReadSegment7546Len4()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 7546, 4);
        }

        /// <summary>
        /// 48 characters from bytes 7894 to 7989.
        /// </summary>
        internal static string ReadSegment7894Len96()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 7894, 96);
        }

        /// <summary>
        /// Bytes 8434 to 8479, 23 characters.
        /// </summary>
        internal static string ReadSegment8434Len46()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8434, 46);
        }

        internal static string ReadSegment8550Len20()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8550, 20);
        }

        /// <summary>
        /// Bytes 8910 to 8935, 13 characters.
        /// </summary>
        internal static string ReadSegment8910Len26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8910, 26);
        }

        internal static string ReadSegment9370Len20()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 9370, 20);
        }

        /// <summary>
        /// 87 characters from bytes 9540 to 9713, the longest range in this class;
        /// ReadSegment9714Len50 continues at 9714.
        /// </summary>
        internal static string ReadSegment9540Len174()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 9540, 174);
        }

        /// <summary>
        /// 25 characters from bytes 9714 to 9763.
        /// </summary>
        internal static string ReadSegment9714Len50()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 9714, 50);
        }

        internal static string ReadSegment9774Len20()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 9774, 20);
        }

        /// <summary>
        /// Bytes 9838 to 9861, 12 characters.
        /// </summary>
        internal static string ReadSegment9838Len24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 9838, 24);
        }

        /// <summary>
        /// bhj and the members after it return a constant and read neither DataBlob nor
        /// TextEncoding, so changes to those fields never affect what they return.
        /// </summary>
        internal static string bhj()
        {
            return "";
        }

        internal static string bhk()
        {
            return "";
        }

        internal static string bhl()
        {
            return "";
        }

        internal static string bhm()
        {
            return "";
        }

        internal static string bhn()
        {
            return "";
        }

        internal static string bho()
        {
            return "";
        }

        internal static string bhp()
        {
            return "";
        }

        internal static string bhq()
        {
            return "";
        }

        internal static string bhr()
        {
            return "";
        }

        internal static string bhs()
        {
            return "";
        }

        internal static string bhw()
        {
            return "";
        }

        internal static string bhx()
        {
            return "";
        }

        internal static string bhy()
        {
            return "";
        }

        internal static string bhz()
        {
            return "";
        }

        internal static string bia()
        {
            return "";
        }

        internal static string bib()
        {
            return "";
        }

        internal static string bic()
        {
            return "";
        }

        internal static string bid()
        {
            return "";
        }

        internal static string bie()
        {
            return "";
        }

        internal static string bif()
        {
            return "";
        }

        internal static string big()
        {
            return "";
        }

        internal static string bih()
        {
            return "";
        }

        internal static string bii()
        {
            return "";
        }

        internal static string bij()
        {
            return "";
        }

        internal static string bik()
        {
            return "";
        }

        internal static string bil()
        {
            return "";
        }

        internal static string bim()
        {
            return "";
        }

        internal static string bin()
        {
            return "";
        }

        internal static string bis()
        {
            return "";
        }

        internal static string bit()
        {
            return "";
        }

        internal static string biu()
        {
            return "";
        }

        internal static string biv()
        {
            return "";
        }

        internal static string biw()
        {
            return "";
        }

        internal static string bix()
        {
            return "";
        }

        internal static string biy()
        {
            return "";
        }

        internal static string biz()
        {
            return "";
        }

        internal static string bja()
        {
            return "";
        }

        internal static string bjd()
        {
            return "";
        }

        internal static string bje()
        {
            return "";
        }

        internal static string bjf()
        {
            return "";
        }

        internal static string bjg()
        {
            return "";
        }

        internal static string bjh()
        {
            return "";
        }

        internal static string bji()
        {
            return "";
        }

        internal static string bjj()
        {
            return "";
        }

    }
}
