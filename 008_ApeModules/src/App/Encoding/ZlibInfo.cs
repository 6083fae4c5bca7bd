/*
 * Collects zlib-style numeric constants for flush modes, strategies, data and block types, and
 * status codes. Version returns fixed text.
 */
namespace App.Encoding
{
	sealed class ZlibInfo
	{
		private const string VersionText = "1.0.2";

		public const int FlushNone = 0;
		public const int FlushPartial = 1;
		public const int MaxMemLevel = 9;
		public const int ErrorCode = -1;
		public const int StrategyFiltered = 1;
		public const int StrategyHuffman = 2;
		public const int TypeBinary = 0;
		public const int TypeText = 0;
		public const int TypeMixed = 1;
		public const int TypeTree = 2;
		public const int TypeCodes = 3;
		public const int TypeDistances = 4;
		/// <summary>
		/// Status codes are zero for success, positive for other non-error results and negative for
		/// errors. ZlibStream's private -2 for a missing state equals ErrorStreamState.
		/// </summary>
		public const int ErrorOk = 0;
		public const int ErrorStreamEnd = 1;
		public const int ErrorNeedDict = 2;
		public const int ErrorStream = -1;
		public const int ErrorStreamState = -2;
		public const int ErrorData = -3;
		public const int ErrorMem = -4;
		public const int ErrorBuf = -5;
		public const int ErrorVersion = -6;
		public const int LitLenCodes = 6;
		public const int MaxWindowBits = 15;
		public const int DefaultMemLevel = 9;
		public const int BufferSize = 4096;

		public static string Version()
		{
			return VersionText;
		}
	}
}
