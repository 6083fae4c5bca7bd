using System;
using System.Globalization;

namespace App.States {
	/// <summary>
	/// The licence check and the trial count. The key check's algorithm and tables are not in the
	/// repo: every key is refused. The trial dates are kept as the class keeps them (stamp
	/// categories under the class id), each stamp and date written plainly in the category name.
	/// </summary>
	internal partial class ComCategoryRegistrar {
		/// <summary>Length of the trial in days.</summary>
		internal const int TrialDays = 30;

		/// <summary>
		/// Refuses every key: the key algorithm is missing.
		/// </summary>
		public bool CheckLicense(string product, string feature, ref int status, ref string owner, ref string key, ref int major, ref int minor) {
			return false;
		}

		/// <summary>
		/// Counts the trial from the first run (written at the first call of a fresh install) and
		/// records this run; a last run later than now (the clock set back) ends it.
		/// </summary>
		public bool IsTrialExpired(out int daysLeft) {
			DateTime now = DateTime.Now, first = now, last = now;
			if (!TryGetUserDate(Stamp.First, ref first) && !TryGetMachineDate(Stamp.First, ref first))
				WriteUserStamp(Stamp.First, now);
			if (TryGetUserDate(Stamp.Second, ref last) && last > now) {
				daysLeft = 0;
				return true;
			}
			RemoveUserStamp(Stamp.Second);
			WriteUserStamp(Stamp.Second, now);
			daysLeft = TrialDays - (int)(now - first).TotalDays;
			return daysLeft <= 0;
		}

		/// <summary>
		/// The same count without writing: no first run yet counts as expired.
		/// </summary>
		public bool QueryTrialExpired(ref int daysLeft) {
			DateTime now = DateTime.Now, first = now, last = now;
			if (!TryGetUserDate(Stamp.First, ref first) && !TryGetMachineDate(Stamp.First, ref first)) return true;
			if (TryGetUserDate(Stamp.Second, ref last) && last > now) return true;
			daysLeft = TrialDays - (int)(now - first).TotalDays;
			return daysLeft <= 0;
		}

		private static string EncodeStamp(Stamp stamp, DateTime date) {
			return ((long)stamp).ToString("X16") + "-" + date.Ticks.ToString("X16");
		}

		private static bool MatchesUserCategory(string category, Stamp stamp) {
			return category.Trim('{', '}').StartsWith(((long)stamp).ToString("X16") + "-", StringComparison.OrdinalIgnoreCase);
		}

		private bool MatchesMachineCategory(string category, Stamp stamp) {
			return MatchesUserCategory(category, stamp);
		}

		private static DateTime ParseDate(string category) {
			string text = category.Trim('{', '}');
			return new DateTime(long.Parse(text.Substring(text.IndexOf('-') + 1), NumberStyles.HexNumber));
		}

		private DateTime ParseMachineDate(string category) {
			return ParseDate(category);
		}
	}
}
