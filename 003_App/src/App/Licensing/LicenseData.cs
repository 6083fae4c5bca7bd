/*
 * Static licensing values shared across the program; the counts start at zero and the arrays and
 * key stay null until assigned.
 */
namespace App.Licensing
{
    internal class LicenseData
    {
        public static int SignSize;
        public static int MsgSize;
        public static int LicCount;
        public static string[] LicListName;
        public static string[] LicListInfo;
        public static int BlackListCount;
        public static long[] BlackList;
        public static byte[] PublicKey;
    }
}
