/*
 * Static fields shared by all code; only Payload is initialized (32 zero bytes), and the others
 * keep their defaults.
 */
namespace App.States {
	internal class StaticTables {
		public static int FirstIndex;
		public static int SecondIndex;
		public static int ThirdIndex;
		public static string[] Names;
		public static string[] Labels;
		public static int Offset;
		public static long[] Timestamps;
		public static byte[] Payload = new byte[32];
	}
}
