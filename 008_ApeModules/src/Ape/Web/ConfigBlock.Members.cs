using System;
using System.Collections.Generic;
using System.IO;
using Core;
using Http;

namespace Ape.Web
{
	internal partial class ConfigBlock
	{
		/// <summary>
		/// Maps a file path given in a directive to a full path: a relative one is taken from
		/// BasePath.
		/// </summary>
		public string Resolve(string path)
		{
			if (Path.IsPathRooted(path)) return path;
			return Path.Combine(BasePath, path);
		}

		/// <summary>
		/// Hands one configuration line to the module that owns its directive, if the directive
		/// may stand in this context; otherwise sets the error and returns false.
		/// </summary>
		public bool ProcessDirective(string line, ref string error)
		{
			int end = line.IndexOfAny(new[] { ' ', '\t', '=' });
			if (end >= 0 && line[end] == '=') end++;
			string directive = (end < 0 ? line : line.Substring(0, end)).ToLowerInvariant();
			string rest = end < 0 ? "" : line.Substring(end).Trim();
			IRuleSet ruleSet;
			if (!ruleSets.TryGetValue(directive, out ruleSet))
			{
				error = provider.IsKnown(directive) ? directive + " not allowed here"
					: "Invalid command '" + directive + "', perhaps misspelled or defined by a module not included in the server configuration";
				return false;
			}
			List<string> arguments = new List<string>();
			if (provider.GetOption(directive).Scope == ContentCategory.RawArgs) arguments.Add(rest);
			else ServerTools.ExtractQuotedValues(rest, arguments);
			try
			{
				if (ruleSet.HandleDirective(this, Find(ruleSet.ModuleName), directive, arguments, limit)) return true;
				error = directive + ": invalid arguments";
			}
			catch (Exception e)
			{
				error = directive + ": " + e.Message;
			}
			return false;
		}

		/// <summary>
		/// Runs, in module order, the configuration of each module that works in the request's
		/// current event; the first verdict other than Continue ends the round. A module switched
		/// on during the round (env's map) runs in it when it ranks after the one that switched it on.
		/// </summary>
		public virtual Verdict HandleRequest(RequestContext request)
		{
			for (int i = 0; i < entries.Count; i++)
			{
				string key = entries.Keys[i];
				IRuleSet ruleSet = provider.GetRuleSet(key);
				if (ruleSet == null || (ruleSet.Kind & request.State2) == 0) continue;
				request.ResultType = entries.Values[i];
				Verdict verdict = entries.Values[i].Evaluate(request);
				if (verdict != Verdict.Continue) return verdict;
				i = entries.IndexOfKey(key);
			}
			return Verdict.Continue;
		}
	}
}
