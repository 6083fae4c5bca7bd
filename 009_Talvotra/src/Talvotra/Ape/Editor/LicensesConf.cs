using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using Talvotra.Ape.HardKey;
using Talvotra.Ape.Editor.IIS;
using Talvotra.Ape.Editor.RichEditor;
using LicensesConfParsingException = KeyRegistration.EditorException;
using LicensesConfParsingBadLineException = KeyRegistration.LineException;

namespace Talvotra.Ape.Editor
{
	class LicensesConf
	{
		static string GetLicensesConf() {
			// find licenses.conf
			string s = string.Empty;
			if (!EditorControl.GetRootPathFromRegistry(ref s))
				throw new Exception("Talvotra Ape installation directory not found!\nPlease reinstall Talvotra Ape.");

			string ltcFileName = Path.Combine(s, "licenses.conf");
			if (!File.Exists(ltcFileName)) {
				try {
					File.Copy(Path.Combine(s, "httpd.conf"), ltcFileName);
					File.WriteAllText(ltcFileName, string.Empty);
				} catch (Exception ex) {
					throw new LicensesConfParsingException(ex.Message);
				}
			}
			return ltcFileName;
		}

		/// <summary>
		/// Reads server-wide registration from licenses.conf.
		/// </summary>
		public static RegistrationData GetServerRegistration() {
			string ltcFileName = GetLicensesConf();
			string regName = string.Empty;
			string regCode = string.Empty;
			ParseServerRegistration(ltcFileName, ref regName, ref regCode);
			return RegistrationHelper.CreateRegistrationData(regName, regCode);
		}

		static readonly Regex reRegistrationName = new Regex(
			@"^\s*RegistrationName\s*=\s*([^#=]+)?\s*(?:#.*)?",
			RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
		static readonly Regex reRegistrationCode = new Regex(
			@"^\s*RegistrationCode\s*=\s*([^-=#]+-[^-=#]+-[^-=#]+-[^-=#]+)?\s*(?:#.*)?",
			RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
		static readonly Regex reVirtualHostBegin = new Regex(
			@"^<\s*VirtualHost\s+id#(\d+)\s*>", 
			RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
		static readonly Regex reVirtualHostEnd = new Regex(
			@"^<\s*/VirtualHost\s*>", 
			RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
		static readonly Regex reFreeSites = new Regex(
				@"^\s*FreeSites\s+id#(\d+)(?:\s+id#(\d+)(?:\s+id#(\d+))?)?\s*(?:#.*)?",
				RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
		static readonly int MAX_FREE_SITES = 3;

		/// <summary>
		/// Finds a shapshot of available information about registration in the given file.
		/// \exception LicensesConfParsingException is thrown if illegal format detected
		/// </summary>
		static void ParseServerRegistration(
			string licenses_conf,
			ref string regName,
			ref string regCode) {

			string[] ss = File.ReadAllLines(licenses_conf);
			bool inVirtualHost = false;
			int lineNum = -1;

			foreach (string line in ss) {
				++lineNum;

				if (reVirtualHostBegin.IsMatch(line)) {
					inVirtualHost = true;
					continue;
				}

				if (reVirtualHostEnd.IsMatch(line)) {
					if (!inVirtualHost)
						throw new LicensesConfParsingException(
							string.Format("line: {0}, unexpected </VirtualHost>", lineNum));
					inVirtualHost = false;
					continue;
				}

				if (reRegistrationName.IsMatch(line)) {
					if (!inVirtualHost) {
						regName = reRegistrationName.Match(line).Groups[1].Value;
					}
					continue;
				}

				if (reRegistrationCode.IsMatch(line)) {
					if (!inVirtualHost) {
						regCode = reRegistrationCode.Match(line).Groups[1].Value;
					}
					continue;
				}

				// check other stuff - all other tokens are illegal
				string t = line.Trim().ToLowerInvariant();
				if (!t.StartsWith("#") && !t.StartsWith("freesites") && !string.IsNullOrEmpty(line.Trim()))
					throw new LicensesConfParsingBadLineException(lineNum);
			}
		}

		/// <summary>
		/// Saves server-wide registration to licenses.conf.
		/// If there is no record about server-wide registration nor for sites,
		/// such record is left as it was.
		/// </summary>
		public static void SaveServerRegistration(string regName, string regCode) {
			string s = GetLicensesConf();
			SaveServerRegistration(regName, regCode, s);
		}
		/// <summary>
		/// Same as previous overload, but saves to specified file.
		/// </summary>
		public static void SaveServerRegistration(string regName, string regCode, string fileName) {
			string[] lines = File.ReadAllLines(fileName);
			UpdateServerRegistration(ref lines, regName, regCode);

			FileInfo fi = new FileInfo(fileName);
			fi.Attributes = FileAttributes.Normal;
			File.WriteAllLines(fileName, lines);
			fi.Attributes = FileAttributes.Hidden;
		}

		// Updates lines array with new name, code.
		// If both records already exist, they are replaced in place;
		// otherwise the old records are set to string.Empty and a new,
		// larger array with the inserted records replaces lines.
		static void UpdateServerRegistration(ref string[] lines, string name, string code) {
			bool inVirtualHost = false;
			int lineNum = -1;
			int idxName = -1, idxCode = -1;
			int idxCommentStart = -1;
			foreach (string line in lines) {
				++lineNum;

				if (reVirtualHostBegin.IsMatch(line)) {
					inVirtualHost = true;
					continue;
				}

				if (reVirtualHostEnd.IsMatch(line)) {
					if (!inVirtualHost)
						throw new LicensesConfParsingException(
							string.Format("line: {0}, unexpected </VirtualHost>", lineNum));
					inVirtualHost = false;
					continue;
				}

				if (reRegistrationName.IsMatch(line)) {
					if (!inVirtualHost) {
						idxName = lineNum;
					}
					continue;
				}

				if (reRegistrationCode.IsMatch(line)) {
					if (!inVirtualHost) {
						idxCode = lineNum;
					}
					continue;
				}

				// check other stuff - all other tokens are illegal
				string t = line.Trim().ToLowerInvariant();
				if (!t.StartsWith("#") && !t.StartsWith("freesites") && !string.IsNullOrEmpty(line.Trim()))
					throw new LicensesConfParsingException(
						"Unexpected token. Only <VirtualHost>, registration data and comments allowed");
				
				if (idxCommentStart == lineNum - 1) // remembering the very last comment line
					idxCommentStart = lineNum;
			}

			if (idxName >= 0 && idxCode >= 0) {
				lines[idxName] = "RegistrationName= " + name;
				lines[idxCode] = "RegistrationCode= " + code;
				return;
			}

			if (idxName >= 0)
				lines[idxName] = string.Empty;
			if (idxCode >= 0)
				lines[idxCode] = string.Empty;
			if (idxCommentStart < 0)
				idxCommentStart = 0;

			string[] newLines = new string[lines.Length + 3];
			Array.Copy(lines, 0, newLines, 0, idxCommentStart);
			newLines[idxCommentStart] = "# Server-wide license";
			newLines[idxCommentStart + 1] = "RegistrationName= " + name;
			newLines[idxCommentStart + 2] = "RegistrationCode= " + code;
			Array.Copy(lines, idxCommentStart, newLines, idxCommentStart + 3, lines.Length - idxCommentStart);
			lines = newLines;
		}

		/// <summary>
		/// For each site id from 'sites' parameter, attempts to find valid
		/// registration data and modifies SiteInfo structure appropriately.
		/// </summary>
		public static void GetSitesRegistration(Dictionary<long, SiteInfo> sites) {
			string s = GetLicensesConf();
			ParseSitesRegistration(s, sites);
		}

		static void ParseSitesRegistration(
			string licenses_conf,
			Dictionary<long, SiteInfo> sites) {

			string[] ss = File.ReadAllLines(licenses_conf);
			long siteId = -1;
			int lineNum = -1;
			string regName = string.Empty;
			string regCode = string.Empty;
			int lastFreeSite = 0; // number of last processed substring in FreeSites declaration

			foreach (string line in ss) {
				++lineNum;

				if (reVirtualHostBegin.IsMatch(line)) {
					siteId = long.Parse(reVirtualHostBegin.Match(line).Groups[1].Value);
					continue;
				}

				if (reVirtualHostEnd.IsMatch(line)) {
					if (siteId < 0)
						throw new LicensesConfParsingException(
							string.Format("line: {0}, unexpected </VirtualHost>", lineNum));

					if (!string.IsNullOrEmpty(regName) && !string.IsNullOrEmpty(regCode) && sites.ContainsKey(siteId)) {
						sites[siteId].Registration = RegistrationHelper.CreateRegistrationData(regName, regCode);
					}
					regName = string.Empty;
					regCode = string.Empty;
					siteId = -1;
					continue;
				}

				if (reRegistrationName.IsMatch(line)) {
					if (siteId > 0 && sites.ContainsKey(siteId)) {
						regName = reRegistrationName.Match(line).Groups[1].Value;
					}
					continue;
				}

				if (reRegistrationCode.IsMatch(line)) {
					if (siteId > 0) {
						regCode = reRegistrationCode.Match(line).Groups[1].Value;
					}
					continue;
				}

				if (reFreeSites.IsMatch(line)) {
					Match m = reFreeSites.Match(line);
					for (int i = 1; i < m.Groups.Count; ++i) {
						if (string.IsNullOrEmpty(m.Groups[i].Value))
							continue; // only 1 or 2 substrings
						long id = long.Parse(m.Groups[i].Value);
						if (sites.ContainsKey(id) && lastFreeSite < MAX_FREE_SITES) {
							sites[id].IsFree = true;
							++lastFreeSite;
						}
					}
					continue;
				}

				// check other stuff - all other tokens are illegal
				string t = line.Trim().ToLowerInvariant();
				if (!t.StartsWith("#") && !string.IsNullOrEmpty(line.Trim()))
					throw new LicensesConfParsingBadLineException(lineNum);
			}
		}

		/// <summary>
		/// Saves registration data for all sites.
		/// Overwrites file.
		/// A bit ugly, but the most easy to implement.
		/// </summary>
		public static void SaveSitesRegistration(Dictionary<long, SiteInfo> sites) {
			string fileName = GetLicensesConf();

			// saving server-wide registration code
			string serverRegName = string.Empty;
			string serverRegCode = string.Empty;
			ParseServerRegistration(fileName, ref serverRegName, ref serverRegCode);

			StringBuilder sb = new StringBuilder();
			sb.AppendLine("# DO NOT EDIT! THIS FILE IS AUTOMATICALLY GENERATED!");
			sb.AppendLine();

			if (!string.IsNullOrEmpty(serverRegName) || !string.IsNullOrEmpty(serverRegCode)) {
				sb.AppendLine("# Server-wide license");
				sb.AppendLine("RegistrationName= " + serverRegName);
				sb.AppendLine("RegistrationCode= " + serverRegCode);
				sb.AppendLine();
			}

			long[] freeSites = new long[MAX_FREE_SITES];
			int freeSitesIdx = 0;
			foreach (KeyValuePair<long, SiteInfo> kv in sites) {
				if (kv.Value.IsFree && freeSitesIdx < MAX_FREE_SITES) {
					freeSites[freeSitesIdx++] = kv.Key;
				}
			}
			if (freeSitesIdx > 0) {
				sb.AppendLine("# Free sites");
				sb.Append("FreeSites ");
				for (int i = 0; i < freeSitesIdx; ++i) {
					sb.AppendFormat("id#{0} ", freeSites[i]);
				}
				sb.AppendLine().AppendLine();
			}

			foreach (KeyValuePair<long, SiteInfo> kv in sites) {
				long id = kv.Key;
				SiteInfo info = kv.Value;
				if (info.IsFree || info.Registration == null || (!info.Registration.Valid))
					continue;

				sb.AppendFormat("<VirtualHost id#{0}>", id).AppendLine();
				sb.AppendFormat("# Registration data for site '{0}'", info.Name).AppendLine();
				sb.AppendFormat("RegistrationName= {0}", info.Registration.Name).AppendLine();
				sb.AppendFormat("RegistrationCode= {0}", info.Registration.Code).AppendLine();
				sb.AppendLine("</VirtualHost>").AppendLine();
			}

			// OK, saving
			FileInfo fi = new FileInfo(fileName);
			fi.Attributes = FileAttributes.Normal;
			File.WriteAllText(fileName, sb.ToString());
			fi.Attributes = FileAttributes.Hidden;
		}
	}
}
