using System;
using Stamp = Talvotra.Ape.HardKey.TrialKey;

namespace Licensing.Core
{
	/// <summary>
	/// The key and trial checks whose algorithm and tables are not in the repo: every key is
	/// refused and the trial reads as over. The trial's length and the format of its first-run
	/// entries are not in the repo either, and the entries' registry paths are hidden strings.
	/// </summary>
	internal partial class LicenseManager
	{
		internal bool uk(string name, string code, ref int type, ref string licName, ref string licInfo, ref int trialDays, ref int numSites)
		{
			return false;
		}

		internal bool uk(out int daysLeft)
		{
			daysLeft = 0;
			return true;
		}

		internal bool up(ref int daysLeft)
		{
			daysLeft = 0;
			return true;
		}

		private static bool MatchesUserEntry(string subKeyName, Stamp stamp)
		{
			return false;
		}

		private static bool MatchesMachineEntry(string subKeyName, Stamp stamp)
		{
			return false;
		}

		private static DateTime DecodeUserDate(string entry)
		{
			return DateTime.MinValue;
		}

		private static DateTime DecodeMachineDate(string entry)
		{
			return DateTime.MinValue;
		}

		private static string EncodeUserEntry(Stamp stamp, DateTime date)
		{
			return "";
		}
	}

	/// <summary>The key tables: not in the repo, so blank (zero bits, zero-filled coefficients).</summary>
	internal static class KeyTables
	{
		public static readonly int InputBitCount = 0;
		public static readonly int OutputBitCount = 0;
		public static readonly byte[] Coefficients = new byte[4096];
	}
}
