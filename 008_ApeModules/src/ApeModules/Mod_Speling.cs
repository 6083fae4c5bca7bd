/*
 * Redirects requests for files that do not exist to similarly named files in the same folder.
 * SpellingModule declares three on/off directives and writes them into a per-scope
 * SpellingRequestState, and Attach copies another state's settings in. On a request, Evaluate
 * lists the missing file's folder. CheckSpelling then runs CheckFileName against every file there:
 * a case-insensitive equality test, then CheckPath's one-edit tests, then an optional base-name
 * test. The matches are sorted by reason code. A single best match produces a 301, and otherwise
 * CreateReasonList builds a 300 page of links.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using Core;
using Talvotra.Ape;
using Http;

namespace ApeModules
{
	/// <summary>
	/// Pairs a file name from the folder with the kind of near miss. LogSeverity values act as
	/// reason codes, which CompareEntryByReason orders and ReasonNames labels by numeric value.
	/// </summary>
	internal struct SpellingSuggestion
	{
		public LogSeverity Kind;
		public string Name;

		public SpellingSuggestion(string n, LogSeverity r)
		{
			Name = n;
			Kind = r;
		}
	}

	/// <summary>
	/// Lists the three flag directives, creates a fresh SpellingRequestState through Build and
	/// fills it through HandleDirective.
	/// </summary>
	internal sealed class SpellingModule : LoggerBase, IRuleSet
	{
		internal const string CheckCaseOnlyOption = "checkcaseonly";
		internal const string CheckSpellingOption = "checkspelling";
		internal const string CheckBaseNameOption = "checkbasename";
		internal const string LinkFormat = "<li><a href=\"{0}\">{0}</a> ({1})";
		internal static readonly string ModuleId = "speling_module";
		/// <summary>
		/// CreateReasonList indexes this array by (int)Kind, so its order must follow the numeric
		/// values of the LogSeverity reason codes.
		/// </summary>
		internal static readonly string[] ReasonNames = {
															   "identical",
															   "miscapitalized",
															   "transposed characters",
															   "character missing",
															   "extra character",
															   "mistyped character",
															   "common basename"
														   };

		public ApeOption[] Directives
		{
			get { return directives; }
		}

		public string ModuleName
		{
			get { return ModuleId; }
		}

		public string SourceFile
		{
			get { return "modules/mod_speling.c"; }
		}

		public CachePolicyFlags Kind
		{
			get { return CachePolicyFlags.Extension; }
		}

		private readonly ApeOption[] directives = {
														new ApeOption(CheckCaseOnlyOption, ContentCategory.Flag, FileAccessFlags.All, EAllowOverride.FileInfo,
																	  "Limits actions of the module to case-insensitive search only")
														,
														new ApeOption(CheckSpellingOption, ContentCategory.Flag, FileAccessFlags.All, EAllowOverride.FileInfo,
																	  "Enables mod_speling module")
														,
														new ApeOption(CheckBaseNameOption, ContentCategory.Flag, FileAccessFlags.All, EAllowOverride.FileInfo,
																	  "Checks filename without extension")
													};

		public IPolicy Build(IUrlContext s)
		{
			return new SpellingRequestState();
		}

		public bool HandleDirective(IUrlContext s, IPolicy d, string name, List<string> args, ELimit limit)
		{
			SpellingRequestState md = (SpellingRequestState) d;
			// Only args[0] is read. Only "on", in any letter case, turns a flag on, and any other
			// word turns it off.
			bool flag = "on" == args[0].ToLowerInvariant();

			switch (name)
			{
				case CheckCaseOnlyOption:
					md.CaseOnlyFlag = flag;
					return true;

				case CheckSpellingOption:
					md.SpellingFlag = flag;
					return true;

				case CheckBaseNameOption:
					md.BaseNameFlag = flag;
					return true;
			}

			// An unknown directive name changes nothing and reports false.
			return false;
		}

		public override string ToString()
		{
			return ModuleId;
		}
	}

	internal sealed partial class SpellingRequestState : LoggerBase, IPolicy
	{
		public string Describe(bool html)
		{
			string separator = html ? "<br/>" : "\n";
			return "CheckSpelling " + (SpellingFlag ? "On" : "Off") + separator + "CheckCaseOnly " + (CaseOnlyFlag ? "On" : "Off") + separator + "CheckBaseName " + (BaseNameFlag ? "On" : "Off");
		}

		/// <summary>
		/// For a file missing on disk: one best near name in its folder gives a 301 to it, several
		/// give a 300 page listing them.
		/// </summary>
		public Core.Verdict Evaluate(Core.IRequestContext context)
		{
			HttpRequest request = context.Request;
			string path = request.PhysicalPath;
			// Acts only when CheckSpelling is on and the path names neither a file nor a folder;
			// otherwise the request passes through.
			if (!SpellingFlag || File.Exists(path) || Directory.Exists(path)) return Verdict.Continue;
			string[] files = GetFilesInDir(Path.GetDirectoryName(path));
			// Null means the folder could not be listed, and GetFilesInDir has already logged the
			// reason.
			if (files == null) return Verdict.Continue;
			List<SpellingSuggestion> matches = CheckSpelling(Path.GetFileName(path), files);
			// Null means a file with exactly the requested name exists. An empty list means there
			// is no near name.
			if (matches == null || matches.Count == 0) return Verdict.Continue;
			// Sorting puts the lowest reason code first, and IsReturnBack and the 300 list rely on
			// that order.
			matches.Sort(CompareEntryByReason);
			// Example: a request for /docs/tset.html?x=1 with only test.html nearby has one
			// transposition match, so it gets a 301 to /docs/test.html?x=1.
			if (IsReturnBack(matches)) context.EndWithError(301, GetRequestUri(matches[0].Name, request));
			else ((Ape.Web.RequestContext)context).EndWithError(300, "", CreateReasonList(matches, request));
			return Verdict.Done;
		}
		public bool CaseOnlyFlag
		{
			get { return CheckCaseOnlyVar.Value; }
			set { CheckCaseOnlyVar.Value = value; }
		}

		public bool SpellingFlag
		{
			get { return CheckSpellingVar.Value; }
			set { CheckSpellingVar.Value = value; }
		}

		public bool BaseNameFlag
		{
			get { return CheckBaseNameVar.Value; }
			set { CheckBaseNameVar.Value = value; }
		}

		/// <summary>
		/// Passes each of the three boxes of ss to CopyFrom on the matching box here. ss must be a
		/// SpellingRequestState, or the cast throws.
		/// </summary>
		public void Attach(IPolicy ss)
		{
			SpellingRequestState md = (SpellingRequestState) ss;
			CheckCaseOnlyVar.CopyFrom(md.CheckCaseOnlyVar);
			CheckSpellingVar.CopyFrom(md.CheckSpellingVar);
			CheckBaseNameVar.CopyFrom(md.CheckBaseNameVar);
		}

		public override string ToString()
		{
			return SpellingModule.ModuleId;
		}

		/// <summary>
		/// Tests whether two names are one edit apart. Equal lengths can give a mistyping or a
		/// transposition, and a length difference of one can give an extra or missing character;
		/// anything else is NoFault. CheckFileName passes lower-cased names.
		/// </summary>
		private LogSeverity CheckPath(string requestedFile, string goodFile)
		{
			try
			{
				if (Math.Abs(requestedFile.Length - goodFile.Length) > 1)
					return LogSeverity.NoFault;

				int comparingSymbols = Math.Min(requestedFile.Length, goodFile.Length);
				// missPosition stops at the first differing index, or at the shorter length when
				// one name is a prefix of the other.
				int missPosition = 0;
				for (; missPosition < comparingSymbols; missPosition++)
					if (requestedFile[missPosition] != goodFile[missPosition])
						break;

				bool moreSymbolsAfterMiss = missPosition + 1 < requestedFile.Length;
				string afterRequested = moreSymbolsAfterMiss ? requestedFile.Substring(missPosition + 1) : string.Empty;
				string afterGood = missPosition + 1 < goodFile.Length ? goodFile.Substring(missPosition + 1) : string.Empty;

				if (requestedFile.Length == goodFile.Length)
				{
					if (comparingSymbols == missPosition)
						return LogSeverity.Miscapitalization;

					// Example: "tast" and "test" differ at index 1 and both tails after it are
					// "st", so the result is Mistyping.
					if (afterRequested == afterGood)
						return LogSeverity.Mistyping;

					bool moreAfterMissPos = (missPosition + 2 < requestedFile.Length);

					string afterMissPosRequested = moreAfterMissPos ? requestedFile.Substring(missPosition + 2) : string.Empty;
					string afterMissPosGood = moreAfterMissPos ? goodFile.Substring(missPosition + 2) : string.Empty;

					// Example: "tets" and "test" differ at index 2, the characters at 2 and 3 are
					// swapped, and both tails from index 4 are empty, so the result is
					// Transposition.
					if (moreSymbolsAfterMiss
						&& (requestedFile[missPosition] == goodFile[missPosition + 1])
						&& (goodFile[missPosition] == requestedFile[missPosition + 1])
						&& (afterMissPosRequested == afterMissPosGood))
						return LogSeverity.Transposition;
				}
				else
				{
					// Example: requested "tesst" and good "test" first differ at index 3. The good
					// name from index 3 and the requested name from index 4 are both "t", so the
					// result is Extracharacter.
					string missPosSymbolRequested = missPosition < goodFile.Length ? goodFile.Substring(missPosition) : string.Empty;
					if (missPosSymbolRequested == afterRequested)
						return LogSeverity.Extracharacter;

					// Example: requested "tst" and good "test" first differ at index 1. The
					// requested name from index 1 and the good name from index 2 are both "st", so
					// the result is Missingcharacter.
					string missPosSymbolGood = missPosition < requestedFile.Length ? requestedFile.Substring(missPosition) : string.Empty;
					if (missPosSymbolGood == afterGood)
						return LogSeverity.Missingcharacter;
				}
			}
			catch (IndexOutOfRangeException oex)
			{
				// Index errors are logged as a notice, and the pair then counts as NoFault rather
				// than failing the request.
				LogNotice(oex.Message, new object[0]);
			}
			catch (ArgumentOutOfRangeException aex)
			{
				LogNotice(aex.Message, new object[0]);
			}
			return LogSeverity.NoFault;
		}

		/// <summary>
		/// Returns Miscapitalization for a difference in case only. Unless CheckCaseOnly is on, it
		/// then tries CheckPath and, with CheckBaseName on, names that are equal without their
		/// extensions. (LogSeverity)(-1) means no match, and CheckSpelling drops it.
		/// </summary>
		private LogSeverity CheckFileName(string requestedFile, string goodFile)
		{
			string requestedLower = requestedFile.ToLowerInvariant();
			string goodLower = goodFile.ToLowerInvariant();
			if (requestedLower == goodLower)
				return LogSeverity.Miscapitalization;
			if (!CaseOnlyFlag)
			{
				LogSeverity s = CheckPath(requestedLower, goodLower);
				if (LogSeverity.NoFault != s)
					return s;

				// Example: requested "report.htm" and present "report.pdf" fail CheckPath at index
				// 7, but both have the base name "report", so the result is BaseName.
				if (BaseNameFlag
					&& System.IO.Path.GetFileNameWithoutExtension(goodLower) == System.IO.Path.GetFileNameWithoutExtension(requestedLower))
					return LogSeverity.BaseName;
			}
			return (LogSeverity)(-1);
		}

		/// <summary>
		/// Returns null instead of throwing when the folder cannot be read, so Evaluate lets the
		/// request continue.
		/// </summary>
		private string[] GetFilesInDir(string path)
		{
			try
			{
				return Directory.GetFiles(path);
			}
			catch (IOException ioe)
			{
				LogNotice(ioe.Message, new object[0]);
			}
			catch (UnauthorizedAccessException ae)
			{
				LogNotice(ae.Message, new object[0]);
			}

			return null;
		}

		/// <summary>
		/// Exact name equality here is case-sensitive. One exact hit stops the scan and returns
		/// null, discarding any matches found so far.
		/// </summary>
		private List<SpellingSuggestion> CheckSpelling(string requestedFile, IEnumerable<string> allFiles)
		{
			List<SpellingSuggestion> misspelled = new List<SpellingSuggestion>();
			foreach (string fileOnDisk in allFiles)
			{
				string fileName = Path.GetFileName(fileOnDisk);
				if (fileName == requestedFile)
					return null;

				LogSeverity reason = CheckFileName(requestedFile, fileName);
				if ((LogSeverity) (-1) != reason)
					misspelled.Add(new SpellingSuggestion(fileName, reason));
			}

			return misspelled;
		}

		/// <summary>
		/// Adds one list item for each entry whose Kind is not NoFault, and HTML-encodes the URI,
		/// which serves as both the link target and the link text.
		/// </summary>
		private static string CreateReasonList(IEnumerable<SpellingSuggestion> matches, HttpRequest request)
		{
			string list = string.Empty;

			foreach (SpellingSuggestion entry in matches)
				if (IsMisspelled(entry))
				{
					string relativeUri = GetRequestUri(entry.Name, request);
					list += string.Format(SpellingModule.LinkFormat, HttpUtility.HtmlEncode(relativeUri), SpellingModule.ReasonNames[(int) entry.Kind]);
				}

			return list;
		}

		/// <summary>
		/// Redirects only if the first entry is a real match and no second entry shares its reason
		/// code. Two equally ranked candidates fall back to the 300 list.
		/// </summary>
		private static bool IsReturnBack(IList<SpellingSuggestion> matches)
		{
			bool entireAreMiscapton = IsMisspelled(matches[0]);
			bool duplicate = 1 == matches.Count || (matches[0].Kind != matches[1].Kind);

			if (entireAreMiscapton)
				return duplicate;
			else
				return false;
		}

		private static bool IsMisspelled(SpellingSuggestion e)
		{
			return e.Kind != LogSeverity.NoFault;
		}

		/// <summary>
		/// Sorts in ascending order of the numeric reason code.
		/// </summary>
		private static int CompareEntryByReason(SpellingSuggestion l, SpellingSuggestion r)
		{
			return (int)l.Kind - (int)r.Kind;
		}

		/// <summary>
		/// Replaces the last path segment with fileName and keeps the path info and the query.
		/// Example: /a/b/tset.html?x=1 with test.html gives /a/b/test.html?x=1.
		/// </summary>
		private static string GetRequestUri(string fileName, HttpRequest request)
		{
			string dir = request.Path.Substring(0, request.Path.LastIndexOf('/') + 1);
			return dir
				   + fileName
				   + request.PathInfo
					 + request.Url.Query;			// query part
		}

		/// <summary>
		/// All three settings start off, so a state from Build does nothing until directives set
		/// its flags.
		/// </summary>
		private readonly BoolBox CheckCaseOnlyVar = new BoolBox(false);
		private readonly BoolBox CheckSpellingVar = new BoolBox(false);
		private readonly BoolBox CheckBaseNameVar = new BoolBox(false);
	}
}
