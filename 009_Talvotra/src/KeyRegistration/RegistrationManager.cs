/*
 * Reads and rewrites a plain-text license file of key=value lines. The file holds a global
 * userEmail/licenseKey pair outside any [Site:n]…[/Site:n] block, per-site pairs inside such
 * blocks, and a freeTrialSiteIds line. Each public method first calls EnsureLicenseFilePath, then
 * scans lines with the shared static regexes while tracking whether it is inside a site block. A
 * line that matches no pattern and is neither blank nor a comment aborts the scan with an
 * exception.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using App.Popup;
using Talvotra.Ape.Editor.IIS;
using Talvotra.Ape.HardKey;

namespace KeyRegistration
{
	internal class RegistrationManager
	{
		/// <summary>
		/// Each pattern ignores leading spaces and case and captures the text after the equals sign
		/// untrimmed, so "userEmail = a@b" yields " a@b".
		/// </summary>
		static readonly Regex regex_UserEmail = new Regex(@"^\s*userEmail\s*=(.*)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		static readonly Regex regex_LicenseCode = new Regex(@"^\s*licenseKey\s*=(.*)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		/// <summary>
		/// Captures the site id; the closing tag's number is never compared with the opening one.
		/// </summary>
		static readonly Regex regex_SiteBegin = new Regex(@"^\s*\[Site:(\d+)\]", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		static readonly Regex regex_SiteEnd = new Regex(@"^\s*\[/Site:\d+\]", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		static readonly Regex regex_TrialSites = new Regex(@"^\s*freeTrialSiteIds\s*=(.*)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		static readonly int MaxTrialSitesCount = 3;

		/// <summary>
		/// Builds the path from the root folder read from the registry and throws if that lookup
		/// fails. A missing file is created by copying a file named by a string-table entry and
		/// then emptying it. Copy or write failures are rethrown as EditorException with only the
		/// message.
		/// </summary>
		static string EnsureLicenseFilePath()
		{
			string rootDir = string.Empty;
			if (!Talvotra.Ape.Editor.RichEditor.EditorControl.GetRootPathFromRegistry(ref rootDir))
				throw new Exception("Cannot get registry.");
			string path = System.IO.Path.Combine(rootDir, "Ape.lic");
			if (!File.Exists(path))
			{
				try
				{
					File.Copy(System.IO.Path.Combine(rootDir, (string)StringTable.ReadSegment15852Len20()), path);
					File.WriteAllText(path, "");
				}
				catch (Exception ex)
				{
					throw new EditorException(ex.Message);
				}
			}
			return path;
		}

		/// <summary>
		/// Each value is an empty string when the file has no such global line.
		/// </summary>
		public static RegistrationData LoadRegistrationData()
		{
			string path = EnsureLicenseFilePath();
			string email = string.Empty;
			string code = string.Empty;
			LoadRegistrationData(path, ref email, ref code);
			return RegistrationHelper.CreateRegistrationData(email, code);
		}

		/// <summary>
		/// Pairs inside site blocks are skipped, and among repeated global lines the last wins. A
		/// close tag without an open tag throws EditorException, and an unrecognized line throws
		/// LineException with its zero-based index.
		/// </summary>
		static void LoadRegistrationData(string path, ref string email, ref string code)
		{
			string[] lines = File.ReadAllLines(path);

			bool isInSite = false;
			int lineNumber = -1;
			foreach (string line in lines)
			{
				lineNumber++;

				if (regex_SiteBegin.IsMatch(line))
				{
					isInSite = true;
					continue;
				}
				if (regex_SiteEnd.IsMatch(line))
				{
					if (!isInSite)
						throw new EditorException(string.Format("Unexpected [/Site:#] tag in line {0}.", lineNumber));
					isInSite = false;
					continue;
				}

				if (regex_UserEmail.IsMatch(line))
				{
					if (!isInSite)
					{
						email = regex_UserEmail.Match(line).Groups[1].Value;
					}
				}
				else if (regex_LicenseCode.IsMatch(line))
				{
					if (!isInSite)
					{
						code = regex_LicenseCode.Match(line).Groups[1].Value;
					}
				}
				else
				{
					// check file validity
					// only skip white-space lines and comment lines starting with Ç#Ç or Ç;Ç
					string trimmedLine = line.Trim().ToLowerInvariant();
					// Blank lines and lines starting with # or ; after trimming are allowed.
					if (
						!(
							trimmedLine.StartsWith("#") ||
							trimmedLine.StartsWith(";") ||
							string.IsNullOrEmpty(line.Trim())
						)
					)
					{
						throw new LineException(lineNumber);
					}
				}
			}
		}

		/// <summary>
		/// Attributes are reset to Normal so a hidden or read-only file can be overwritten, and the
		/// file is left Hidden afterwards.
		/// </summary>
		public static void WriteRegistration(string userEmail, string licenseCode)
		{
			string path = EnsureLicenseFilePath();

			string[] lines = File.ReadAllLines(path);
			WriteRegistration(ref lines, userEmail, licenseCode);

			// remove hidden, readonly attributes
			new FileInfo(path).Attributes = FileAttributes.Normal;
			// write lines
			File.WriteAllLines(path, lines);
			// place back hidden attribute
			new FileInfo(path).Attributes = FileAttributes.Hidden;
		}

		/// <summary>
		/// Updates in place when both global lines exist. Otherwise it blanks whichever single line
		/// exists and inserts a blank, email and key trio, growing the array by three.
		/// </summary>
		static void WriteRegistration(ref string[] lines, string userEmail, string licenseCode)
		{
			bool isInSite = false;
			int lineNumber = -1;
			int replaceEmailLineIndex = -1;
			int replaceCodeLineIndex = -1;
			int lastEmptyLineIndex = -1;
			foreach (string line in lines)
			{
				lineNumber++;

				if (regex_SiteBegin.IsMatch(line))
				{
					isInSite = true;
					continue;
				}
				if (regex_SiteEnd.IsMatch(line))
				{
					if (!isInSite)
						throw new EditorException(string.Format("Unexpected [/Site:#] tag in line {0}.", lineNumber));
					isInSite = false;
					continue;
				}

				if (regex_UserEmail.IsMatch(line))
				{
					if (!isInSite)
					{
						replaceEmailLineIndex = lineNumber;
					}
				}
				else if (regex_LicenseCode.IsMatch(line))
				{
					if (!isInSite)
					{
						replaceCodeLineIndex = lineNumber;
					}
				}
				else
				{
					// check file validity
					// only skip white-space lines and comment lines starting with Ç#Ç or Ç;Ç
					string trimmedLine = line.Trim().ToLowerInvariant();
					if (
						!(
							trimmedLine.StartsWith("#") ||
							trimmedLine.StartsWith(";") ||
							string.IsNullOrEmpty(line.Trim())
						)
					)
					{
						throw new EditorException("Unexpected token in license file.");
					}
					// Advances only while every earlier line was blank or a comment, so it ends on
					// the last line of the leading blank/comment run.
					if (lastEmptyLineIndex == lineNumber - 1)
					{
						lastEmptyLineIndex = lineNumber;
					}
				}
			}

			if (replaceEmailLineIndex >= 0 && replaceCodeLineIndex >= 0)
			{
				lines[replaceEmailLineIndex] = "userEmail=" + userEmail;
				lines[replaceCodeLineIndex] = "licenseKey=" + licenseCode;
			}
			else
			{
				if (replaceEmailLineIndex >= 0)
				{
					lines[replaceEmailLineIndex] = string.Empty;
				}
				if (replaceCodeLineIndex >= 0)
				{
					lines[replaceCodeLineIndex] = string.Empty;
				}
				// With no leading run the trio goes at the very top.
				if (lastEmptyLineIndex < 0)
					lastEmptyLineIndex = 0;

				string[] newLines = new string[lines.Length + 3];
				// Example: ["#c", "", "[Site:1]"] gives index 1, so the result is "#c", "",
				// userEmail, licenseKey, "", "[Site:1]".
				Array.Copy(lines, 0, newLines, 0, lastEmptyLineIndex);
				newLines[lastEmptyLineIndex] = ""; // empty line
				newLines[lastEmptyLineIndex + 1] = "userEmail=" + userEmail;
				newLines[lastEmptyLineIndex + 2] = "licenseKey=" + licenseCode;
				Array.Copy(lines, lastEmptyLineIndex, newLines, lastEmptyLineIndex + 3, lines.Length - lastEmptyLineIndex);
				lines = newLines;
			}

		}

		/// <summary>
		/// Sites not in the dictionary are ignored.
		/// </summary>
		public static void ApplySiteRegistrations(Dictionary<long, SiteInfo> listSites)
		{
			string path = EnsureLicenseFilePath();
			ApplySiteRegistrations(path, listSites);
		}

		/// <summary>
		/// A site's pair is applied at its closing tag, and only if both values are non-empty; the
		/// values reset after each closing tag. Email is kept only for ids above zero present in
		/// the dictionary, code for any id above zero.
		/// </summary>
		static void ApplySiteRegistrations(string path, Dictionary<long, SiteInfo> listSites)
		{
			string[] lines = File.ReadAllLines(path);

			long siteId = -1;
			int lineNumber = -1;
			string email = string.Empty;
			string code = string.Empty;
			int trialSitesCount = 0;
			foreach (string line in lines)
			{
				lineNumber++;

				if (regex_SiteBegin.IsMatch(line))
				{
					// Int64.Parse throws on text outside the long range.
					siteId = Int64.Parse(regex_SiteBegin.Match(line).Groups[1].Value);
					continue;
				}
				if (regex_SiteEnd.IsMatch(line))
				{
					if (siteId < 0)
						throw new EditorException(string.Format("Unexpected [/Site:#] tag in line {0}.", lineNumber));
					if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(code) && listSites.ContainsKey(siteId))
					{
						listSites[siteId].Registration = RegistrationHelper.CreateRegistrationData(email, code);
					}
					email = string.Empty;
					code = string.Empty;
					siteId = -1;
					continue;
				}

				Match m;
				if (regex_UserEmail.IsMatch(line))
				{
					if (siteId > 0 && listSites.ContainsKey(siteId))
					{
						email = regex_UserEmail.Match(line).Groups[1].Value;
					}
				}
				else if (regex_LicenseCode.IsMatch(line))
				{
					if (siteId > 0)
					{
						code = regex_LicenseCode.Match(line).Groups[1].Value;
					}
				}
				else if (regex_TrialSites.IsMatch(line))
				{
					m = regex_TrialSites.Match(line);
					// The captured text is parsed as one id. Matching sites are marked free until
					// three have been marked across the whole file.
					for (int i = 1; i < m.Groups.Count; i++)
					{
						if (!string.IsNullOrEmpty(m.Groups[i].Value))
						{
							// Register the trial sites only.
							long trialSiteId = Int64.Parse(m.Groups[i].Value);
							if (listSites.ContainsKey(trialSiteId) && trialSitesCount < MaxTrialSitesCount)
							{
								listSites[trialSiteId].IsFree = true;
								trialSitesCount++;
							}
						}
					}
				}
				else
				{
					// check file validity
					// only skip white-space lines and comment lines starting with Ç#Ç
					string trimmedLine = line.Trim().ToLowerInvariant();
					// Unlike the other scans, only # comments are accepted here, so a ; line
					// throws LineException.
					if (
						!(
							trimmedLine.StartsWith("#") ||
							string.IsNullOrEmpty(line.Trim())
						)
					)
					{
						throw new LineException(lineNumber);
					}
				}
			}
		}
	}
}
