/*
 * Decodes fixed slices of one shared byte array into text. Every method here hands DataBlob, a
 * hard-coded start offset and a hard-coded byte count to the Encoding held in TextEncoding, then
 * returns the decoded string typed as object. The methods keep no state and cache nothing, so each
 * call decodes again and the result depends only on what those two members hold at that moment.
 * Both members must be set before any call: a wrong type fails the cast, a null encoding throws
 * NullReferenceException, and a null array makes GetString throw ArgumentNullException. Many
 * slices touch, overlap or share a start offset, so changing bytes in one region can change
 * several results.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;

namespace App.Popup
{
    internal sealed partial class StringTable
    {
        /// <summary>
        /// Covers bytes 8954 to 8979 and stops at 8980, where both 8980 slices begin. The result is
        /// typed object, so callers wanting a string must cast it. GetString throws
        /// ArgumentOutOfRangeException if DataBlob is shorter than 8980 bytes.
        /// </summary>
        internal static object ReadStringAt8954Length26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8954, 26);
        }

        /// <summary>
        /// This is one of the longest slices. It spans bytes 18830 to 18883, so it needs DataBlob
        /// to hold at least 18884 bytes.
        /// </summary>
        internal static object ReadStringAt18830Length54()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 18830, 54);
        }

        /// <summary>
        /// Starts exactly where ReadStringAt1328Length28 ends (1328 + 28 = 1356). Its 10 bytes are
        /// the first 10 of ReadStringAt1356Length26.
        /// </summary>
        internal static object ReadStringAt1356Length10()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 1356, 10);
        }

        /// <summary>
        /// Ends at 7818, where ReadStringAt7818Length26 starts. That slice ends at 7844, where
        /// ReadStringAt7844Length16 starts, so the three tile bytes 7810 to 7859 with no gap.
        /// </summary>
        internal static object ReadStringAt7810Length8()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 7810, 8);
        }

        /// <summary>
        /// Reads bytes 18162 to 18171.
        /// </summary>
        internal static object ReadStringAt18162Length10()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 18162, 10);
        }

        /// <summary>
        /// Ends at 18098. This leaves 10 bytes before ReadStringAt18108Length32 begins.
        /// </summary>
        internal static object ReadStringAt18054Length44()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 18054, 44);
        }

        /// <summary>
        /// Shortest of the three slices that start at 16114, with lengths 18, 32 and 52. Each
        /// longer one contains these bytes as its prefix. 16114 is also where
        /// ReadStringAt16072Length42 ends.
        /// </summary>
        internal static object ReadStringAt16114Length18()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 16114, 18);
        }

        /// <summary>
        /// Reads bytes 17192 to 17219. This is 8 bytes past the end of ReadStringAt17162Length22.
        /// </summary>
        internal static object ReadStringAt17192Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 17192, 28);
        }

        /// <summary>
        /// Ends at 16146. Its first 18 bytes are exactly the range of ReadStringAt16114Length18.
        /// </summary>
        internal static object ReadStringAt16114Length32()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 16114, 32);
        }

        /// <summary>
        /// Longest slice here, bytes 16612 to 16667. ReadStringAt16644Length24 reads its last 24
        /// bytes, and both stop at 16668.
        /// </summary>
        internal static object ReadStringAt16612Length56()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 16612, 56);
        }

        /// <summary>
        /// Widest of the 16114 slices, running to 16166. It contains both shorter ones.
        /// </summary>
        internal static object ReadStringAt16114Length52()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 16114, 52);
        }

        /// <summary>
        /// Reads bytes 15418 to 15445.
        /// </summary>
        internal static object ReadStringAt15418Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 15418, 28);
        }

        /// <summary>
        /// Ends at 15220, the start of ReadStringAt15220Length24. That one ends at 15244, the start
        /// of ReadStringAt15244Length30, so bytes 15198 to 15273 are read back to back.
        /// </summary>
        internal static object ReadStringAt15198Length22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 15198, 22);
        }

        /// <summary>
        /// Begins where ReadStringAt14950Length36 ends (14950 + 36 = 14986) and stops at 15008.
        /// </summary>
        internal static object ReadStringAt14986Length22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 14986, 22);
        }

        /// <summary>
        /// Sits in a chain. ReadStringAt4126Length22 ends at 4148 where this starts, this ends at
        /// 4174 where ReadStringAt4174Length28 starts, and that ends at 4202, the start of
        /// ReadStringAt4202Length46.
        /// </summary>
        internal static object ReadStringAt4148Length26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 4148, 26);
        }

        /// <summary>
        /// Reads bytes 14522 to 14547.
        /// </summary>
        internal static object ReadStringAt14522Length26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 14522, 26);
        }

        /// <summary>
        /// Ends at 14200, the start of ReadStringAt14200Length46.
        /// </summary>
        internal static object ReadStringAt14180Length20()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 14180, 20);
        }

        /// <summary>
        /// Ends at 13904, where ReadStringAt13904Length28 begins.
        /// </summary>
        internal static object ReadStringAt13876Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 13876, 28);
        }

        /// <summary>
        /// First link of the 4126 to 4247 chain. Its 22 bytes end where ReadStringAt4148Length26
        /// starts.
        /// </summary>
        internal static object ReadStringAt4126Length22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 4126, 22);
        }

        /// <summary>
        /// Starts where ReadStringAt13598Length16 ends (13598 + 16 = 13614) and runs to 13637.
        /// </summary>
        internal static object ReadStringAt13614Length24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 13614, 24);
        }

        /// <summary>
        /// Prefix of ReadStringAt13118Length30. 13118 is also the end of ReadStringAt13076Length42,
        /// which itself starts where ReadStringAt13042Length34 ends.
        /// </summary>
        internal static object ReadStringAt13118Length20()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 13118, 20);
        }

        /// <summary>
        /// Extends the 13118 slice by 10 bytes, to 13148.
        /// </summary>
        internal static object ReadStringAt13118Length30()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 13118, 30);
        }

        /// <summary>
        /// Reads bytes 12540 to 12565.
        /// </summary>
        internal static object ReadStringAt12540Length26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 12540, 26);
        }

        /// <summary>
        /// Reads bytes 12190 to 12215.
        /// </summary>
        internal static object ReadStringAt12190Length26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 12190, 26);
        }

        /// <summary>
        /// Reads bytes 11672 to 11699.
        /// </summary>
        internal static object ReadStringAt11672Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 11672, 28);
        }

        /// <summary>
        /// Suffix overlap: 4312 + 12 = 4324 = 4292 + 32. These 12 bytes are the tail of
        /// ReadStringAt4292Length32.
        /// </summary>
        internal static object ReadStringAt4312Length12()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 4312, 12);
        }

        /// <summary>
        /// Prefix of ReadStringAt8980Length40. The longer slice continues to 9020, then
        /// ReadStringAt9020Length36 reaches 9056, ReadStringAt9056Length34 reaches 9090 and
        /// ReadStringAt9090Length8 ends at 9098.
        /// </summary>
        internal static object ReadStringAt8980Length26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8980, 26);
        }

        /// <summary>
        /// Last link of a chain. ReadStringAt10796Length40 ends at 10836, ReadStringAt10836Length30
        /// ends at 10866, and this one ends at 10880.
        /// </summary>
        internal static object ReadStringAt10866Length14()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 10866, 14);
        }

        /// <summary>
        /// Reads bytes 8570 to 8581.
        /// </summary>
        internal static object ReadStringAt8570Length12()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8570, 12);
        }

        /// <summary>
        /// Ends at 10662, where ReadStringAt10662Length28 starts.
        /// </summary>
        internal static object ReadStringAt10646Length16()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 10646, 16);
        }

        /// <summary>
        /// Reads bytes 10384 to 10407.
        /// </summary>
        internal static object ReadStringAt10384Length24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 10384, 24);
        }

        /// <summary>
        /// Reads bytes 24862 to 24897.
        /// </summary>
        internal static object ReadStringAt24862Length36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 24862, 36);
        }

        /// <summary>
        /// Prefix of ReadStringAt9314Length28. It covers the first 16 of those 28 bytes.
        /// </summary>
        internal static object ReadStringAt9314Length16()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 9314, 16);
        }

        /// <summary>
        /// Ends at 9342, the start of ReadStringAt9342Length28. Together they read 9314 to 9369.
        /// </summary>
        internal static object ReadStringAt9314Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 9314, 28);
        }

        /// <summary>
        /// Sits between ReadStringAt8980Length40, which ends at 9020, and ReadStringAt9056Length34,
        /// which starts at 9056.
        /// </summary>
        internal static object ReadStringAt9020Length36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 9020, 36);
        }

        /// <summary>
        /// Reads bytes 8634 to 8657.
        /// </summary>
        internal static object ReadStringAt8634Length24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8634, 24);
        }

        /// <summary>
        /// Closes the chain 8274 to 8331. ReadStringAt8274Length30 ends at 8304 and
        /// ReadStringAt8304Length6 ends at 8310.
        /// </summary>
        internal static object ReadStringAt8310Length22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8310, 22);
        }

        /// <summary>
        /// Reads bytes 8118 to 8163.
        /// </summary>
        internal static object ReadStringAt8118Length46()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8118, 46);
        }

        /// <summary>
        /// Ends at 7546, where ReadStringAt7546Length10 begins.
        /// </summary>
        internal static object ReadStringAt7506Length40()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 7506, 40);
        }

        /// <summary>
        /// Ends at 7162, the start of ReadStringAt7162Length36, which runs to 7198.
        /// </summary>
        internal static object ReadStringAt7116Length46()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 7116, 46);
        }

        /// <summary>
        /// Ends at 6830, where ReadStringAt6830Length18 starts.
        /// </summary>
        internal static object ReadStringAt6802Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6802, 28);
        }

        /// <summary>
        /// Reads bytes 6414 to 6447.
        /// </summary>
        internal static object ReadStringAt6414Length34()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6414, 34);
        }

        /// <summary>
        /// Begins where ReadStringAt5898Length28 ends (5898 + 28 = 5926).
        /// </summary>
        internal static object ReadStringAt5926Length34()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 5926, 34);
        }

        /// <summary>
        /// Ends at 5760, the start of ReadStringAt5760Length20.
        /// </summary>
        internal static object ReadStringAt5716Length44()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 5716, 44);
        }

        /// <summary>
        /// Middle of a run. ReadStringAt4984Length28 ends at 5012, ReadStringAt5012Length12 ends at
        /// 5024, this ends at 5058, and ReadStringAt5058Length28 continues to 5086.
        /// </summary>
        internal static object ReadStringAt5024Length34()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 5024, 34);
        }

        /// <summary>
        /// Starts where ReadStringAt4614Length18 ends and stops at 4668.
        /// </summary>
        internal static object ReadStringAt4632Length36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 4632, 36);
        }

        /// <summary>
        /// Covers 4292 to 4323. Its last 12 bytes are also returned alone by
        /// ReadStringAt4312Length12.
        /// </summary>
        internal static object ReadStringAt4292Length32()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 4292, 32);
        }

        /// <summary>
        /// Starts right after the 2-byte ReadStringAt3854Length2 and runs to 3878.
        /// </summary>
        internal static object ReadStringAt3856Length22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 3856, 22);
        }

        /// <summary>
        /// Follows ReadStringAt3450Length26 (3450 + 26 = 3476) and ends at 3526.
        /// </summary>
        internal static object ReadStringAt3476Length50()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 3476, 50);
        }

        /// <summary>
        /// Heads a chain. It ends at 2826 where ReadStringAt2826Length32 starts, which ends at 2858
        /// where ReadStringAt2858Length28 starts.
        /// </summary>
        internal static object ReadStringAt2792Length34()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2792, 34);
        }

        /// <summary>
        /// Reads bytes 2544 to 2595.
        /// </summary>
        internal static object ReadStringAt2544Length52()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2544, 52);
        }

        /// <summary>
        /// Ends at 2012, the start of ReadStringAt2012Length20.
        /// </summary>
        internal static object ReadStringAt1960Length52()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 1960, 52);
        }
        /// <summary>
        /// Reads bytes 1458 to 1499.
        /// </summary>
        internal static object ReadStringAt1458Length42()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 1458, 42);
        }

        /// <summary>
        /// Middle of a three-slice run from 1086 to 1169. It starts at the end of
        /// ReadStringAt1086Length28 and ends at the start of ReadStringAt1156Length14.
        /// </summary>
        internal static object ReadStringAt1114Length42()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 1114, 42);
        }

        /// <summary>
        /// Covers 388 to 433 and starts where ReadStringAt350Length38 ends. ReadStringAt408Length6
        /// reads 6 bytes inside it, 20 bytes in.
        /// </summary>
        internal static object ReadStringAt388Length46()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 388, 46);
        }

        /// <summary>
        /// Reads bytes 25274 to 25309.
        /// </summary>
        internal static object ReadStringAt25274Length36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 25274, 36);
        }

        /// <summary>
        /// Reads bytes 24722 to 24773.
        /// </summary>
        internal static object ReadStringAt24722Length52()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 24722, 52);
        }

        /// <summary>
        /// Ends at 14246, where ReadStringAt14246Length26 begins. With ReadStringAt14180Length20
        /// the three span 14180 to 14271.
        /// </summary>
        internal static object ReadStringAt14200Length46()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 14200, 46);
        }
        /// <summary>
        /// Reads bytes 23844 to 23869.
        /// </summary>
        internal static object ReadStringAt23844Length26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 23844, 26);
        }

        /// <summary>
        /// Middle of 13302 to 13391. ReadStringAt13302Length34 ends at 13336 and
        /// ReadStringAt13364Length28 starts at 13364.
        /// </summary>
        internal static object ReadStringAt13336Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 13336, 28);
        }

        /// <summary>
        /// Heads a chain. It ends at 23344 where ReadStringAt23344Length44 starts, which ends at
        /// 23388 where ReadStringAt23388Length28 starts.
        /// </summary>
        internal static object ReadStringAt23322Length22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 23322, 22);
        }

        /// <summary>
        /// Starts where ReadStringAt22914Length24 ends and stops at 22960.
        /// </summary>
        internal static object ReadStringAt22938Length22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 22938, 22);
        }

        /// <summary>
        /// Reads bytes 22694 to 22721.
        /// </summary>
        internal static object ReadStringAt22694Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 22694, 28);
        }

        /// <summary>
        /// Reads bytes 22526 to 22549.
        /// </summary>
        internal static object ReadStringAt22526Length24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 22526, 24);
        }
        /// <summary>
        /// Ends at 22348, where two slices of 12 and 22 bytes both start.
        /// </summary>
        internal static object ReadStringAt22326Length22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 22326, 22);
        }

        /// <summary>
        /// Ends at 22084, the start of ReadStringAt22084Length26.
        /// </summary>
        internal static object ReadStringAt22056Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 22056, 28);
        }

        /// <summary>
        /// Ends at 21744, where ReadStringAt21744Length28 begins.
        /// </summary>
        internal static object ReadStringAt21712Length32()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 21712, 32);
        }

        /// <summary>
        /// Part of a tiling from 21188 to 21277. ReadStringAt21188Length22 ends at 21210,
        /// ReadStringAt21210Length16 ends here at 21226, and this ends at 21254, where the two
        /// 21254 slices start.
        /// </summary>
        internal static object ReadStringAt21226Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 21226, 28);
        }

        /// <summary>
        /// Reads bytes 20958 to 20989.
        /// </summary>
        internal static object ReadStringAt20958Length32()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 20958, 32);
        }

        /// <summary>
        /// Starts at the end of ReadStringAt20706Length28 and stops at 20766.
        /// </summary>
        internal static object ReadStringAt20734Length32()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 20734, 32);
        }

        /// <summary>
        /// Reads bytes 20390 to 20413.
        /// </summary>
        internal static object ReadStringAt20390Length24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 20390, 24);
        }

        /// <summary>
        /// Reads bytes 20040 to 20063.
        /// </summary>
        internal static object ReadStringAt20040Length24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 20040, 24);
        }

        /// <summary>
        /// Starts at the end of ReadStringAt19750Length38 and runs to 19811.
        /// </summary>
        internal static object ReadStringAt19788Length24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 19788, 24);
        }
        /// <summary>
        /// First of three back-to-back slices. It ends at 8304, where ReadStringAt8304Length6
        /// starts.
        /// </summary>
        internal static object ReadStringAt8274Length30()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8274, 30);
        }

        /// <summary>
        /// Reads bytes 18986 to 19015.
        /// </summary>
        internal static object ReadStringAt18986Length30()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 18986, 30);
        }

        /// <summary>
        /// Reads bytes 18712 to 18745.
        /// </summary>
        internal static object ReadStringAt18712Length34()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 18712, 34);
        }

        /// <summary>
        /// Continues a tiling. ReadStringAt18214Length28 ends at 18242, ReadStringAt18242Length34
        /// ends at 18276, and this ends at 18304.
        /// </summary>
        internal static object ReadStringAt18276Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 18276, 28);
        }

        /// <summary>
        /// Reads bytes 18108 to 18139.
        /// </summary>
        internal static object ReadStringAt18108Length32()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 18108, 32);
        }

        /// <summary>
        /// Reads bytes 17628 to 17645.
        /// </summary>
        internal static object ReadStringAt17628Length18()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 17628, 18);
        }

        /// <summary>
        /// Ends at 17374, the start of ReadStringAt17374Length32.
        /// </summary>
        internal static object ReadStringAt17356Length18()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 17356, 18);
        }

        /// <summary>
        /// Ends at 17184. This is 8 bytes short of ReadStringAt17192Length28.
        /// </summary>
        internal static object ReadStringAt17162Length22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 17162, 22);
        }
        /// <summary>
        /// Starts where ReadStringAt17010Length22 ends (17010 + 22 = 17032).
        /// </summary>
        internal static object ReadStringAt17032Length20()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 17032, 20);
        }

        /// <summary>
        /// Reads bytes 16790 to 16809.
        /// </summary>
        internal static object ReadStringAt16790Length20()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 16790, 20);
        }

        /// <summary>
        /// Reads bytes 16568 to 16589.
        /// </summary>
        internal static object ReadStringAt16568Length22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 16568, 22);
        }

        /// <summary>
        /// Tail of the 4984 to 5085 run. It starts where ReadStringAt5024Length34 ends.
        /// </summary>
        internal static object ReadStringAt5058Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 5058, 28);
        }

        /// <summary>
        /// Ends at 16072, where ReadStringAt16072Length42 begins, which in turn ends at 16114.
        /// </summary>
        internal static object ReadStringAt16050Length22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 16050, 22);
        }

        /// <summary>
        /// Reads bytes 15654 to 15683.
        /// </summary>
        internal static object ReadStringAt15654Length30()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 15654, 30);
        }
        /// <summary>
        /// Reads bytes 15386 to 15399.
        /// </summary>
        internal static object ReadStringAt15386Length14()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 15386, 14);
        }

        /// <summary>
        /// Last of the 15198 to 15273 chain. It starts where ReadStringAt15220Length24 ends.
        /// </summary>
        internal static object ReadStringAt15244Length30()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 15244, 30);
        }

        /// <summary>
        /// Ends at 14986, the start of ReadStringAt14986Length22.
        /// </summary>
        internal static object ReadStringAt14950Length36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 14950, 36);
        }

        /// <summary>
        /// Reads bytes 14564 to 14593.
        /// </summary>
        internal static object ReadStringAt14564Length30()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 14564, 30);
        }

        /// <summary>
        /// Follows ReadStringAt14200Length46 and ends at 14272.
        /// </summary>
        internal static object ReadStringAt14246Length26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 14246, 26);
        }

        /// <summary>
        /// Follows ReadStringAt13876Length28 and ends at 13932.
        /// </summary>
        internal static object ReadStringAt13904Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 13904, 28);
        }

        /// <summary>
        /// Reads bytes 13680 to 13705.
        /// </summary>
        internal static object ReadStringAt13680Length26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 13680, 26);
        }

        /// <summary>
        /// Ends at 13336, where ReadStringAt13336Length28 starts.
        /// </summary>
        internal static object ReadStringAt13302Length34()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 13302, 34);
        }

        /// <summary>
        /// Reads bytes 12856 to 12883.
        /// </summary>
        internal static object ReadStringAt12856Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 12856, 28);
        }

        /// <summary>
        /// Starts where ReadStringAt12362Length26 ends and stops at 12424.
        /// </summary>
        internal static object ReadStringAt12388Length36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 12388, 36);
        }

        /// <summary>
        /// Reads bytes 11846 to 11865.
        /// </summary>
        internal static object ReadStringAt11846Length20()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 11846, 20);
        }

        /// <summary>
        /// Reads bytes 260 to 291.
        /// </summary>
        internal static object ReadStringAt260Length32()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 260, 32);
        }

        /// <summary>
        /// Reads bytes 11204 to 11249.
        /// </summary>
        internal static object ReadStringAt11204Length46()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 11204, 46);
        }

        /// <summary>
        /// Starts where ReadStringAt10646Length16 ends and stops at 10690.
        /// </summary>
        internal static object ReadStringAt10662Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 10662, 28);
        }

        /// <summary>
        /// Reads bytes 10226 to 10263.
        /// </summary>
        internal static object ReadStringAt10226Length38()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 10226, 38);
        }

        /// <summary>
        /// Reads bytes 9810 to 9837.
        /// </summary>
        internal static object ReadStringAt9810Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 9810, 28);
        }

        /// <summary>
        /// Starts where ReadStringAt23710Length24 ends and stops at 23774.
        /// </summary>
        internal static object ReadStringAt23734Length40()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 23734, 40);
        }

        /// <summary>
        /// Covers 8980 to 9019, so its first 26 bytes match ReadStringAt8980Length26. It also
        /// begins where ReadStringAt8954Length26 ends.
        /// </summary>
        internal static object ReadStringAt8980Length40()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8980, 40);
        }

        /// <summary>
        /// Starts where ReadStringAt8484Length28 ends and stops at 8538.
        /// </summary>
        internal static object ReadStringAt8512Length26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8512, 26);
        }

        /// <summary>
        /// Ends at 8256, the start of the 6-byte ReadStringAt8256Length6.
        /// </summary>
        internal static object ReadStringAt8230Length26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8230, 26);
        }

        /// <summary>
        /// Middle of the 7810 to 7859 chain.
        /// </summary>
        internal static object ReadStringAt7818Length26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 7818, 26);
        }

        /// <summary>
        /// Tail of ReadStringAt16612Length56. Both end at 16668, so these 24 bytes are read by both
        /// methods.
        /// </summary>
        internal static object ReadStringAt16644Length24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 16644, 24);
        }

        /// <summary>
        /// Reads bytes 7310 to 7335.
        /// </summary>
        internal static object ReadStringAt7310Length26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 7310, 26);
        }

        /// <summary>
        /// Reads bytes 7020 to 7039.
        /// </summary>
        internal static object ReadStringAt7020Length20()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 7020, 20);
        }

        /// <summary>
        /// First of the 21188 to 21277 tiling. It ends where ReadStringAt21210Length16 starts.
        /// </summary>
        internal static object ReadStringAt21188Length22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 21188, 22);
        }

        /// <summary>
        /// Ends at 6728. This leaves 20 bytes before ReadStringAt6748Length38.
        /// </summary>
        internal static object ReadStringAt6700Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6700, 28);
        }

        /// <summary>
        /// Ends at 6284, the start of ReadStringAt6284Length24.
        /// </summary>
        internal static object ReadStringAt6256Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6256, 28);
        }

        /// <summary>
        /// Ends at 5926, where ReadStringAt5926Length34 begins.
        /// </summary>
        internal static object ReadStringAt5898Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 5898, 28);
        }

        /// <summary>
        /// Follows ReadStringAt5716Length44 and ends at 5780.
        /// </summary>
        internal static object ReadStringAt5760Length20()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 5760, 20);
        }

        /// <summary>
        /// Reads bytes 5290 to 5303.
        /// </summary>
        internal static object ReadStringAt5290Length14()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 5290, 14);
        }

        /// <summary>
        /// Reads bytes 5184 to 5195.
        /// </summary>
        internal static object ReadStringAt5184Length12()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 5184, 12);
        }

        /// <summary>
        /// Short link between ReadStringAt4984Length28 and ReadStringAt5024Length34.
        /// </summary>
        internal static object ReadStringAt5012Length12()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 5012, 12);
        }

        /// <summary>
        /// Reads bytes 4930 to 4949.
        /// </summary>
        internal static object ReadStringAt4930Length20()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 4930, 20);
        }

        /// <summary>
        /// Ends at 4632, where ReadStringAt4632Length36 starts.
        /// </summary>
        internal static object ReadStringAt4614Length18()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 4614, 18);
        }

        /// <summary>
        /// Reads bytes 4518 to 4543.
        /// </summary>
        internal static object ReadStringAt4518Length26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 4518, 26);
        }

        /// <summary>
        /// Middle link of the 4126 to 4247 chain.
        /// </summary>
        internal static object ReadStringAt4174Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 4174, 28);
        }

        /// <summary>
        /// Reads bytes 3806 to 3821.
        /// </summary>
        internal static object ReadStringAt3806Length16()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 3806, 16);
        }

        /// <summary>
        /// Ends at 3476, the start of ReadStringAt3476Length50.
        /// </summary>
        internal static object ReadStringAt3450Length26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 3450, 26);
        }

        /// <summary>
        /// Reads bytes 2962 to 2975.
        /// </summary>
        internal static object ReadStringAt2962Length14()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2962, 14);
        }

        /// <summary>
        /// Prefix of ReadStringAt2722Length38. It covers the first 18 of those bytes.
        /// </summary>
        internal static object ReadStringAt2722Length18()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2722, 18);
        }

        /// <summary>
        /// Longer read from 2722, ending at 2760.
        /// </summary>
        internal static object ReadStringAt2722Length38()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2722, 38);
        }

        /// <summary>
        /// Ends at 2330, where ReadStringAt2330Length36 begins.
        /// </summary>
        internal static object ReadStringAt2314Length16()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2314, 16);
        }

        /// <summary>
        /// Reads bytes 2146 to 2161.
        /// </summary>
        internal static object ReadStringAt2146Length16()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2146, 16);
        }

        /// <summary>
        /// Follows ReadStringAt1960Length52 and ends at 2032.
        /// </summary>
        internal static object ReadStringAt2012Length20()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2012, 20);
        }

        /// <summary>
        /// Reads bytes 1832 to 1845.
        /// </summary>
        internal static object ReadStringAt1832Length14()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 1832, 14);
        }

        /// <summary>
        /// Follows ReadStringAt1592Length28, so the pair covers 1592 to 1647.
        /// </summary>
        internal static object ReadStringAt1620Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 1620, 28);
        }

        /// <summary>
        /// Contains ReadStringAt1356Length10 as its first 10 bytes and ends at 1382.
        /// </summary>
        internal static object ReadStringAt1356Length26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 1356, 26);
        }

        /// <summary>
        /// Last of the 1086 to 1169 run. It starts where ReadStringAt1114Length42 ends.
        /// </summary>
        internal static object ReadStringAt1156Length14()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 1156, 14);
        }

        /// <summary>
        /// Reads bytes 942 to 975.
        /// </summary>
        internal static object ReadStringAt942Length34()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 942, 34);
        }

        /// <summary>
        /// Ends at 388, where ReadStringAt388Length46 begins.
        /// </summary>
        internal static object ReadStringAt350Length38()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 350, 38);
        }

        /// <summary>
        /// Reaches 25338, the furthest end of any slice here. Calling every method therefore needs
        /// DataBlob to hold at least 25338 bytes.
        /// </summary>
        internal static object ReadStringAt25324Length14()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 25324, 14);
        }

        /// <summary>
        /// Reads bytes 25150 to 25177.
        /// </summary>
        internal static object ReadStringAt25150Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 25150, 28);
        }

        /// <summary>
        /// Starts where ReadStringAt24600Length32 ends and stops at 24652.
        /// </summary>
        internal static object ReadStringAt24632Length20()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 24632, 20);
        }

        /// <summary>
        /// Reads bytes 24510 to 24531.
        /// </summary>
        internal static object ReadStringAt24510Length22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 24510, 22);
        }

        /// <summary>
        /// Reads bytes 24224 to 24259.
        /// </summary>
        internal static object ReadStringAt24224Length36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 24224, 36);
        }

        /// <summary>
        /// Ends at 13076, the start of ReadStringAt13076Length42.
        /// </summary>
        internal static object ReadStringAt13042Length34()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 13042, 34);
        }

        /// <summary>
        /// Middle of the 2792 to 2885 chain.
        /// </summary>
        internal static object ReadStringAt2826Length32()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2826, 32);
        }

        /// <summary>
        /// Sits between ReadStringAt23322Length22 and ReadStringAt23388Length28 with no gap on
        /// either side.
        /// </summary>
        internal static object ReadStringAt23344Length44()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 23344, 44);
        }
        /// <summary>
        /// Reads bytes 22760 to 22793.
        /// </summary>
        internal static object ReadStringAt22760Length34()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 22760, 34);
        }

        /// <summary>
        /// Prefix of ReadStringAt22294Length32.
        /// </summary>
        internal static object ReadStringAt22294Length22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 22294, 22);
        }

        /// <summary>
        /// Ends at 22326, where ReadStringAt22326Length22 begins.
        /// </summary>
        internal static object ReadStringAt22294Length32()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 22294, 32);
        }

        /// <summary>
        /// Reads bytes 21888 to 21913.
        /// </summary>
        internal static object ReadStringAt21888Length26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 21888, 26);
        }

        /// <summary>
        /// Starts where ReadStringAt21438Length16 ends and stops at 21478.
        /// </summary>
        internal static object ReadStringAt21454Length24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 21454, 24);
        }

        /// <summary>
        /// Second link of the 21188 to 21277 tiling.
        /// </summary>
        internal static object ReadStringAt21210Length16()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 21210, 16);
        }

        /// <summary>
        /// Reads bytes 21110 to 21149.
        /// </summary>
        internal static object ReadStringAt21110Length40()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 21110, 40);
        }

        /// <summary>
        /// Reads bytes 8872 to 8909.
        /// </summary>
        internal static object ReadStringAt8872Length38()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8872, 38);
        }

        /// <summary>
        /// Starts where ReadStringAt20286Length40 ends, so the pair covers 20286 to 20373.
        /// </summary>
        internal static object ReadStringAt20326Length48()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 20326, 48);
        }

        /// <summary>
        /// Ends at 19788, where ReadStringAt19788Length24 starts.
        /// </summary>
        internal static object ReadStringAt19750Length38()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 19750, 38);
        }

        /// <summary>
        /// Reads bytes 19148 to 19191.
        /// </summary>
        internal static object ReadStringAt19148Length44()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 19148, 44);
        }

        /// <summary>
        /// Reads bytes 18756 to 18775.
        /// </summary>
        internal static object ReadStringAt18756Length20()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 18756, 20);
        }
        /// <summary>
        /// Ends at 20734, the start of ReadStringAt20734Length32.
        /// </summary>
        internal static object ReadStringAt20706Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 20706, 28);
        }

        /// <summary>
        /// First of the 18214 to 18303 tiling.
        /// </summary>
        internal static object ReadStringAt18214Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 18214, 28);
        }

        /// <summary>
        /// Reads bytes 17990 to 18021.
        /// </summary>
        internal static object ReadStringAt17990Length32()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 17990, 32);
        }

        /// <summary>
        /// Follows ReadStringAt17356Length18 and ends at 17406.
        /// </summary>
        internal static object ReadStringAt17374Length32()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 17374, 32);
        }

        /// <summary>
        /// Starts where ReadStringAt17086Length16 ends and stops at 17120.
        /// </summary>
        internal static object ReadStringAt17102Length18()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 17102, 18);
        }

        /// <summary>
        /// Covers 2422 to 2455. ReadStringAt2454Length2 returns its last 2 bytes on their own.
        /// </summary>
        internal static object ReadStringAt2422Length34()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2422, 34);
        }

        /// <summary>
        /// Reads bytes 14286 to 14319.
        /// </summary>
        internal static object ReadStringAt14286Length34()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 14286, 34);
        }

        /// <summary>
        /// Reads bytes 128 to 145.
        /// </summary>
        internal static object ReadStringAt128Length18()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 128, 18);
        }

        /// <summary>
        /// Ends at 16114, where the three 16114 slices start.
        /// </summary>
        internal static object ReadStringAt16072Length42()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 16072, 42);
        }

        /// <summary>
        /// Reads bytes 15492 to 15523.
        /// </summary>
        internal static object ReadStringAt15492Length32()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 15492, 32);
        }

        /// <summary>
        /// Middle link of the 15198 to 15273 chain.
        /// </summary>
        internal static object ReadStringAt15220Length24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 15220, 24);
        }

        /// <summary>
        /// Reads bytes 15018 to 15041.
        /// </summary>
        internal static object ReadStringAt15018Length24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 15018, 24);
        }

        /// <summary>
        /// Reads bytes 14670 to 14703.
        /// </summary>
        internal static object ReadStringAt14670Length34()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 14670, 34);
        }

        /// <summary>
        /// Reads bytes 14338 to 14367.
        /// </summary>
        internal static object ReadStringAt14338Length30()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 14338, 30);
        }

        /// <summary>
        /// Reads bytes 14032 to 14071.
        /// </summary>
        internal static object ReadStringAt14032Length40()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 14032, 40);
        }

        /// <summary>
        /// Ends at 13614, where ReadStringAt13614Length24 begins.
        /// </summary>
        internal static object ReadStringAt13598Length16()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 13598, 16);
        }

        /// <summary>
        /// Last of the 13302 to 13391 run.
        /// </summary>
        internal static object ReadStringAt13364Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 13364, 28);
        }

        /// <summary>
        /// Ends at 13118, where both 13118 slices start.
        /// </summary>
        internal static object ReadStringAt13076Length42()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 13076, 42);
        }

        /// <summary>
        /// Ends at 12388, the start of ReadStringAt12388Length36.
        /// </summary>
        internal static object ReadStringAt12362Length26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 12362, 26);
        }

        /// <summary>
        /// Reads bytes 11972 to 11997.
        /// </summary>
        internal static object ReadStringAt11972Length26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 11972, 26);
        }
        /// <summary>
        /// Reads bytes 11466 to 11489.
        /// </summary>
        internal static object ReadStringAt11466Length24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 11466, 24);
        }

        /// <summary>
        /// Reads bytes 11272 to 11307.
        /// </summary>
        internal static object ReadStringAt11272Length36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 11272, 36);
        }

        /// <summary>
        /// Middle of the 10796 to 10879 chain.
        /// </summary>
        internal static object ReadStringAt10836Length30()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 10836, 30);
        }

        /// <summary>
        /// Reads bytes 10476 to 10503.
        /// </summary>
        internal static object ReadStringAt10476Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 10476, 28);
        }

        /// <summary>
        /// Reads bytes 10116 to 10143.
        /// </summary>
        internal static object ReadStringAt10116Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 10116, 28);
        }

        /// <summary>
        /// Last of the 23322 to 23415 chain.
        /// </summary>
        internal static object ReadStringAt23388Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 23388, 28);
        }

        /// <summary>
        /// Follows ReadStringAt9314Length28 and ends at 9370.
        /// </summary>
        internal static object ReadStringAt9342Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 9342, 28);
        }

        /// <summary>
        /// Ends at 9090, where ReadStringAt9090Length8 begins.
        /// </summary>
        internal static object ReadStringAt9056Length34()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 9056, 34);
        }

        /// <summary>
        /// Reads bytes 8670 to 8697.
        /// </summary>
        internal static object ReadStringAt8670Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8670, 28);
        }

        /// <summary>
        /// Reads bytes 23426 to 23453.
        /// </summary>
        internal static object ReadStringAt23426Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 23426, 28);
        }

        /// <summary>
        /// Follows ReadStringAt21712Length32 and ends at 21772.
        /// </summary>
        internal static object ReadStringAt21744Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 21744, 28);
        }
        /// <summary>
        /// Ends at 7788, the start of ReadStringAt7788Length12. That one stops 10 bytes before
        /// 7810.
        /// </summary>
        internal static object ReadStringAt7746Length42()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 7746, 42);
        }

        /// <summary>
        /// Follows ReadStringAt7116Length46 and ends at 7198.
        /// </summary>
        internal static object ReadStringAt7162Length36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 7162, 36);
        }

        /// <summary>
        /// Ends at 6898, where the 4-byte ReadStringAt6898Length4 starts.
        /// </summary>
        internal static object ReadStringAt6862Length36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6862, 36);
        }

        /// <summary>
        /// Reads bytes 6592 to 6603.
        /// </summary>
        internal static object ReadStringAt6592Length12()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6592, 12);
        }

        /// <summary>
        /// Reads bytes 6328 to 6369.
        /// </summary>
        internal static object ReadStringAt6328Length42()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6328, 42);
        }

        /// <summary>
        /// Reads bytes 5846 to 5881.
        /// </summary>
        internal static object ReadStringAt5846Length36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 5846, 36);
        }

        /// <summary>
        /// Ends at 5414, the start of ReadStringAt5414Length26.
        /// </summary>
        internal static object ReadStringAt5378Length36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 5378, 36);
        }

        /// <summary>
        /// Begins the 4984 to 5085 run.
        /// </summary>
        internal static object ReadStringAt4984Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 4984, 28);
        }

        /// <summary>
        /// Reads bytes 19502 to 19545.
        /// </summary>
        internal static object ReadStringAt19502Length44()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 19502, 44);
        }

        /// <summary>
        /// Last of the 4126 to 4247 chain.
        /// </summary>
        internal static object ReadStringAt4202Length46()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 4202, 46);
        }

        /// <summary>
        /// Reads bytes 3562 to 3607.
        /// </summary>
        internal static object ReadStringAt3562Length46()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 3562, 46);
        }

        /// <summary>
        /// Ends the 2792 to 2885 chain.
        /// </summary>
        internal static object ReadStringAt2858Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2858, 28);
        }

        /// <summary>
        /// Reads bytes 2646 to 2669.
        /// </summary>
        internal static object ReadStringAt2646Length24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2646, 24);
        }

        /// <summary>
        /// Follows ReadStringAt2314Length16 and ends at 2366.
        /// </summary>
        internal static object ReadStringAt2330Length36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2330, 36);
        }

        /// <summary>
        /// Reads bytes 2040 to 2081.
        /// </summary>
        internal static object ReadStringAt2040Length42()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2040, 42);
        }

        /// <summary>
        /// Ends at 1620, where ReadStringAt1620Length28 begins.
        /// </summary>
        internal static object ReadStringAt1592Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 1592, 28);
        }

        /// <summary>
        /// Ends at 1356, where both 1356 slices start.
        /// </summary>
        internal static object ReadStringAt1328Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 1328, 28);
        }

        /// <summary>
        /// Begins the 1086 to 1169 run.
        /// </summary>
        internal static object ReadStringAt1086Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 1086, 28);
        }

        /// <summary>
        /// Reads bytes 518 to 555.
        /// </summary>
        internal static object ReadStringAt518Length38()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 518, 38);
        }

        /// <summary>
        /// Lowest start offset among these methods. It reads bytes 70 to 105.
        /// </summary>
        internal static object ReadStringAt70Length36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 70, 36);
        }

        /// <summary>
        /// Reads bytes 13440 to 13463.
        /// </summary>
        internal static object ReadStringAt13440Length24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 13440, 24);
        }

        /// <summary>
        /// Ends at 24632, where ReadStringAt24632Length20 starts.
        /// </summary>
        internal static object ReadStringAt24600Length32()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 24600, 32);
        }

        /// <summary>
        /// Reads bytes 24374 to 24397.
        /// </summary>
        internal static object ReadStringAt24374Length24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 24374, 24);
        }

        /// <summary>
        /// Reads bytes 24162 to 24183.
        /// </summary>
        internal static object ReadStringAt24162Length22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 24162, 22);
        }

        /// <summary>
        /// Reads bytes 23886 to 23907.
        /// </summary>
        internal static object ReadStringAt23886Length22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 23886, 22);
        }
        /// <summary>
        /// Ends at 23734, the start of ReadStringAt23734Length40.
        /// </summary>
        internal static object ReadStringAt23710Length24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 23710, 24);
        }

        /// <summary>
        /// Reads bytes 23498 to 23519.
        /// </summary>
        internal static object ReadStringAt23498Length22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 23498, 22);
        }

        /// <summary>
        /// Reads bytes 23262 to 23283.
        /// </summary>
        internal static object ReadStringAt23262Length22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 23262, 22);
        }
        /// <summary>
        /// Ends at 22938, where ReadStringAt22938Length22 begins.
        /// </summary>
        internal static object ReadStringAt22914Length24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 22914, 24);
        }

        /// <summary>
        /// Reads bytes 22654 to 22667.
        /// </summary>
        internal static object ReadStringAt22654Length14()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 22654, 14);
        }

        /// <summary>
        /// Prefix of ReadStringAt22348Length22. It starts where ReadStringAt22326Length22 ends.
        /// </summary>
        internal static object ReadStringAt22348Length12()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 22348, 12);
        }

        /// <summary>
        /// Reads bytes 22466 to 22481.
        /// </summary>
        internal static object ReadStringAt22466Length16()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 22466, 16);
        }

        /// <summary>
        /// Longer read from 22348, ending at 22370.
        /// </summary>
        internal static object ReadStringAt22348Length22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 22348, 22);
        }

        /// <summary>
        /// Follows ReadStringAt22056Length28 and ends at 22110.
        /// </summary>
        internal static object ReadStringAt22084Length26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 22084, 26);
        }

        /// <summary>
        /// Prefix of ReadStringAt21254Length24, covering its first 12 bytes.
        /// </summary>
        internal static object ReadStringAt21254Length12()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 21254, 12);
        }

        /// <summary>
        /// Ends at 21454, where ReadStringAt21454Length24 starts.
        /// </summary>
        internal static object ReadStringAt21438Length16()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 21438, 16);
        }
        /// <summary>
        /// Ends at 21278, closing the tiling that begins at 21188.
        /// </summary>
        internal static object ReadStringAt21254Length24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 21254, 24);
        }

        /// <summary>
        /// Ends at 8512, the start of ReadStringAt8512Length26.
        /// </summary>
        internal static object ReadStringAt8484Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8484, 28);
        }

        /// <summary>
        /// Reads bytes 21292 to 21309.
        /// </summary>
        internal static object ReadStringAt21292Length18()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 21292, 18);
        }

        /// <summary>
        /// Reads bytes 20622 to 20643.
        /// </summary>
        internal static object ReadStringAt20622Length22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 20622, 22);
        }

        /// <summary>
        /// Prefix of ReadStringAt19882Length28.
        /// </summary>
        internal static object ReadStringAt19882Length18()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 19882, 18);
        }

        /// <summary>
        /// Follows ReadStringAt20178Length32 and ends at 20232.
        /// </summary>
        internal static object ReadStringAt20210Length22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 20210, 22);
        }

        /// <summary>
        /// Longer read from 19882, ending at 19910.
        /// </summary>
        internal static object ReadStringAt19882Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 19882, 28);
        }

        /// <summary>
        /// Ends at 20210, where ReadStringAt20210Length22 begins.
        /// </summary>
        internal static object ReadStringAt20178Length32()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 20178, 32);
        }
        /// <summary>
        /// Prefix of ReadStringAt18662Length30.
        /// </summary>
        internal static object ReadStringAt18662Length20()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 18662, 20);
        }
        /// <summary>
        /// Follows ReadStringAt6256Length28 and ends at 6308.
        /// </summary>
        internal static object ReadStringAt6284Length24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6284, 24);
        }
        /// <summary>
        /// Longer read from 18662, ending at 18692.
        /// </summary>
        internal static object ReadStringAt18662Length30()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 18662, 30);
        }

        /// <summary>
        /// Middle of the 18214 to 18303 tiling.
        /// </summary>
        internal static object ReadStringAt18242Length34()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 18242, 34);
        }

        /// <summary>
        /// Reads bytes 4714 to 4737.
        /// </summary>
        internal static object ReadStringAt4714Length24()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 4714, 24);
        }

        /// <summary>
        /// Prefix of ReadStringAt17010Length22.
        /// </summary>
        internal static object ReadStringAt17010Length12()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 17010, 12);
        }

        /// <summary>
        /// Ends at 17102, where ReadStringAt17102Length18 starts.
        /// </summary>
        internal static object ReadStringAt17086Length16()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 17086, 16);
        }

        /// <summary>
        /// Ends at 17032, the start of ReadStringAt17032Length20.
        /// </summary>
        internal static object ReadStringAt17010Length22()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 17010, 22);
        }
        /// <summary>
        /// Reads bytes 16754 to 16779.
        /// </summary>
        internal static object ReadStringAt16754Length26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 16754, 26);
        }

        /// <summary>
        /// Four-byte slice, bytes 3146 to 3149.
        /// </summary>
        internal static object ReadStringAt3146Length4()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 3146, 4);
        }

        /// <summary>
        /// Two-byte slice, among the shortest reads here.
        /// </summary>
        internal static object ReadStringAt758Length2()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 758, 2);
        }

        /// <summary>
        /// Four-byte slice, bytes 3338 to 3341.
        /// </summary>
        internal static object ReadStringAt3338Length4()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 3338, 4);
        }

        /// <summary>
        /// Last 2 bytes of ReadStringAt2422Length34, since 2422 + 34 = 2456 = 2454 + 2.
        /// </summary>
        internal static object ReadStringAt2454Length2()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 2454, 2);
        }

        /// <summary>
        /// Reads bytes 6748 to 6785.
        /// </summary>
        internal static object ReadStringAt6748Length38()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6748, 38);
        }

        /// <summary>
        /// Covers 6206 to 6241. ReadStringAt6234Length2 reads 2 bytes inside it, starting 28 bytes
        /// in.
        /// </summary>
        internal static object ReadStringAt6206Length36()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6206, 36);
        }

        /// <summary>
        /// Reads bytes 5804 to 5831.
        /// </summary>
        internal static object ReadStringAt5804Length28()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 5804, 28);
        }

        /// <summary>
        /// Follows ReadStringAt5378Length36 and ends at 5440.
        /// </summary>
        internal static object ReadStringAt5414Length26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 5414, 26);
        }

        /// <summary>
        /// Reads bytes 5132 to 5165.
        /// </summary>
        internal static object ReadStringAt5132Length34()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 5132, 34);
        }

        /// <summary>
        /// Begins the 10796 to 10879 chain.
        /// </summary>
        internal static object ReadStringAt10796Length40()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 10796, 40);
        }

        /// <summary>
        /// Ends at 20326, where ReadStringAt20326Length48 begins.
        /// </summary>
        internal static object ReadStringAt20286Length40()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 20286, 40);
        }

        /// <summary>
        /// Two bytes ending at 3856, the start of ReadStringAt3856Length22.
        /// </summary>
        internal static object ReadStringAt3854Length2()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 3854, 2);
        }

        /// <summary>
        /// Lies inside ReadStringAt6206Length36, so those two bytes are read by both methods.
        /// </summary>
        internal static object ReadStringAt6234Length2()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6234, 2);
        }

        /// <summary>
        /// Lies inside ReadStringAt388Length46, at bytes 408 to 413.
        /// </summary>
        internal static object ReadStringAt408Length6()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 408, 6);
        }

        /// <summary>
        /// Four-byte slice, bytes 230 to 233.
        /// </summary>
        internal static object ReadStringAt230Length4()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 230, 4);
        }

        /// <summary>
        /// Follows ReadStringAt6802Length28 and ends at 6848.
        /// </summary>
        internal static object ReadStringAt6830Length18()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6830, 18);
        }

        /// <summary>
        /// Follows ReadStringAt6862Length36 and ends at 6902.
        /// </summary>
        internal static object ReadStringAt6898Length4()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 6898, 4);
        }

        /// <summary>
        /// Reads bytes 7420 to 7445.
        /// </summary>
        internal static object ReadStringAt7420Length26()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 7420, 26);
        }

        /// <summary>
        /// Last of the 7810 to 7859 chain.
        /// </summary>
        internal static object ReadStringAt7844Length16()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 7844, 16);
        }

        /// <summary>
        /// Follows ReadStringAt7746Length42 and ends at 7800.
        /// </summary>
        internal static object ReadStringAt7788Length12()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 7788, 12);
        }

        /// <summary>
        /// Follows ReadStringAt7506Length40 and ends at 7556.
        /// </summary>
        internal static object ReadStringAt7546Length10()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 7546, 10);
        }

        /// <summary>
        /// Two-byte slice, bytes 7492 and 7493.
        /// </summary>
        internal static object ReadStringAt7492Length2()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 7492, 2);
        }

        /// <summary>
        /// Four-byte slice, bytes 10614 to 10617.
        /// </summary>
        internal static object ReadStringAt10614Length4()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 10614, 4);
        }

        /// <summary>
        /// Reads bytes 23950 to 23959.
        /// </summary>
        internal static object ReadStringAt23950Length10()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 23950, 10);
        }

        /// <summary>
        /// Six bytes following ReadStringAt8230Length26, ending at 8262.
        /// </summary>
        internal static object ReadStringAt8256Length6()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8256, 6);
        }

        /// <summary>
        /// Six-byte link between ReadStringAt8274Length30 and ReadStringAt8310Length22.
        /// </summary>
        internal static object ReadStringAt8304Length6()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8304, 6);
        }

        /// <summary>
        /// Six-byte slice, bytes 8428 to 8433.
        /// </summary>
        internal static object ReadStringAt8428Length6()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 8428, 6);
        }

        /// <summary>
        /// Last of the run that starts at 8954. It follows ReadStringAt9056Length34 and ends at
        /// 9098.
        /// </summary>
        internal static object ReadStringAt9090Length8()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 9090, 8);
        }

        /// <summary>
        /// Six-byte slice, bytes 10778 to 10783.
        /// </summary>
        internal static object ReadStringAt10778Length6()
        {
            return ((Encoding)StringTable.TextEncoding).GetString((byte[])StringTable.DataBlob, 10778, 6);
        }
    }
}
