/*
 * Maps file-name extensions to MIME values and applies them to responses. MimeModule parses AddX
 * and RemoveX directives into MimeConfig.RuleTable, a two-level map from kind (type, charset,
 * handler and so on) to lowercase dotted extension to MimeRule. In that map, a rule marked
 * complete stands for a removal. Attach merges another config's table and settings into this one,
 * and Find treats a removal as no value. Evaluate splits the request file name at its dots. In the
 * type-checking stage it sets content type, charset, encoding, language and input filters from
 * each extension; in other stages it handles only output filters.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Security.Principal;
using System.Web.Hosting;
using Talvotra.Ape;
using Core;
using Http;

namespace ApeModules
{
	/// <summary>
	/// mod_mime  Apache module
	/// </summary>
	sealed class MimeModule : LoggerBase, IRuleSet 
	{
		/// <summary>
		/// AddX value ext...; RemoveX ext... (marks the extension's rule as removed, so it also
		/// hides a parent's rule); DefaultLanguage lang; ModMimeUsePathInfo On|Off.
		/// </summary>
		public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit)
		{
			// The cast requires the MimeConfig made by Build. A directive with no arguments is
			// refused with false.
			MimeConfig config = (MimeConfig)policy;
			if (arguments.Count == 0) return false;
			switch (directive)
			{
				// DefaultLanguage is stored in the DefaultType property. Evaluate emits it as
				// Content-Language when no extension set a language.
				case "defaultlanguage": config.DefaultType = arguments[0]; return true;
				// Only "on", in any letter case, turns the flag on; any other word turns it off.
				case "modmimeusepathinfo": config.SendAsIs = string.Equals(arguments[0], "on", StringComparison.OrdinalIgnoreCase); return true;
			}
			bool add = directive.StartsWith("add");
			if (add && arguments.Count < 2) return false;
			// The kind is the directive name after its prefix: "addtype" drops three characters to
			// give "type", and "removecharset" drops six to give "charset". This is the key Find
			// later uses.
			string kind = directive.Substring(add ? 3 : 6);
			Dictionary<string, MimeRule> rules;
			if (!config.RuleTable.TryGetValue(kind, out rules)) config.RuleTable[kind] = rules = new Dictionary<string, MimeRule>();
			// AddX takes the value from arguments[0] and the extensions from index 1 on. RemoveX
			// treats every argument as an extension.
			for (int i = add ? 1 : 0; i < arguments.Count; i++)
			{
				MimeRule rule = add ? new MimeRule(arguments[0]) : new MimeRule();
				if (!add) rule.MarkComplete();
				// Keys are lowercased and given a leading dot, so "HTML" and ".html" both become
				// ".html". A later directive for the same kind and extension overwrites the
				// earlier rule.
				rules[(arguments[i].StartsWith(".") ? "" : ".") + arguments[i].ToLowerInvariant()] = rule;
			}
			return true;
		}
		public MimeModule() { }

		private readonly ApeOption[] directives = new ApeOption[] 
		{
			new ApeOption("AddHandler", ContentCategory.RootPerServerConfig, FileAccessFlags.All, EAllowOverride.Indexes, "Maps the filename extensions to the specified handler"),
			new ApeOption("AddCharset", ContentCategory.RootPerServerConfig, FileAccessFlags.All, EAllowOverride.Indexes, "Maps the given filename extensions to the specified content charset"),
			new ApeOption("AddEncoding", ContentCategory.RootPerServerConfig, FileAccessFlags.All, EAllowOverride.Indexes, "Maps the given filename extensions to the specified encoding type"),
			new ApeOption("AddInputFilter", ContentCategory.RootPerServerConfig, FileAccessFlags.All, EAllowOverride.Indexes, "Maps filename extensions to the filters that will process client requests"),
			new ApeOption("AddOutputFilter", ContentCategory.RootPerServerConfig, FileAccessFlags.All, EAllowOverride.Indexes, "Maps filename extensions to the filters that will process responses from the server"),
			new ApeOption("AddType", ContentCategory.RootPerServerConfig, FileAccessFlags.All, EAllowOverride.Indexes, "Maps the given filename extensions to the specified content type"),
			new ApeOption("AddLanguage", ContentCategory.RootPerServerConfig, FileAccessFlags.All, EAllowOverride.Indexes, "Maps the given filename extension to the specified content language"),
			new ApeOption("RemoveHandler", ContentCategory.RootPerServerConfig, FileAccessFlags.All, EAllowOverride.Indexes, "RemovesMaps the specified handler with the filename extensions"),
			new ApeOption("RemoveCharset", ContentCategory.RootPerServerConfig, FileAccessFlags.All, EAllowOverride.Indexes, "Removes any character set associations for a set of file extensions"),
			new ApeOption("RemoveEncoding", ContentCategory.RootPerServerConfig, FileAccessFlags.All, EAllowOverride.Indexes, "Removes any content encoding associations for a set of file extensions"),
			new ApeOption("RemoveInputFilter", ContentCategory.RootPerServerConfig, FileAccessFlags.All, EAllowOverride.Indexes, "Removes any language associations for a set of file extensions"),
			new ApeOption("RemoveOutputFilter", ContentCategory.RootPerServerConfig, FileAccessFlags.All, EAllowOverride.Indexes, "Removes any output filter associations for a set of file extensions"),
			new ApeOption("RemoveType", ContentCategory.RootPerServerConfig, FileAccessFlags.All, EAllowOverride.Indexes, "Removes any content type associations for a set of file extensions"),
			new ApeOption("RemoveLanguage", ContentCategory.RootPerServerConfig, FileAccessFlags.All, EAllowOverride.Indexes, "Removes any language associations for a set of file extensions"),
			new ApeOption("DefaultLanguage", ContentCategory.DirFileConf, FileAccessFlags.All, EAllowOverride.Indexes, "Sets all files in the given scope to the specified language"),
			new ApeOption("ModMimeUsePathInfo", ContentCategory.FileConf, FileAccessFlags.All, EAllowOverride.Indexes, "Tells mod_mime to treat path_info components as part of the filename")
		};

		internal static readonly string ModuleTag = "mime_module";
		internal static readonly string DeveloperModuleName = "mod_mime_developer";

		#region IRuleSet Members

		public ApeOption[] Directives { get { return directives; } }
		public string ModuleName { get { return ModuleTag; } }
		public string SourceFile { get { return "modules/mod_mime.c"; } }
		/// <summary>
		/// Includes TypeChecker, the flag that Evaluate compares request.State2 against to choose
		/// its stage work.
		/// </summary>
		public CachePolicyFlags Kind { get { return CachePolicyFlags.CmdTableInModules | CachePolicyFlags.TypeChecker; } }

		public IPolicy Build(IUrlContext context)
		{
			return new MimeConfig();
		}
		#endregion

		#region Object Members

		public override string ToString()
		{
			return ModuleTag;
		}

		#endregion
	}
	

	sealed class MimeRule 
	{
		public MimeRule() { }

		public MimeRule(string filter) { rmFltr = filter; }
		
		/// <summary>
		/// The mapped value, such as a content type. It stays null for removal rules built with the
		/// parameterless constructor.
		/// </summary>
		string rmFltr;
		public string Pattern
		{
			get { return rmFltr; }
			set { rmFltr = value; }
		}

		/// <summary>
		/// True marks a removal: Find then returns null, and Describe prints a RemoveX line.
		/// </summary>
		bool rmKnwnExt;
		public bool IsComplete
		{
			get { return rmKnwnExt; }
			set { rmKnwnExt = value; }
		}

		public void MarkComplete() { rmKnwnExt = true; }
	}

	sealed class MimeConfig : LoggerBase, IPolicy
	{
		public void Attach(Core.IPolicy parent)
		{
			MimeConfig other = (MimeConfig)parent;
			// Rules from the given config replace this config's rules for the same kind and
			// extension, and kinds present only here are kept. MimeRule objects are shared by
			// reference, not cloned.
			foreach (KeyValuePair<string, Dictionary<string, MimeRule>> kind in other.rmFltrs)
			{
				Dictionary<string, MimeRule> rules;
				if (!rmFltrs.TryGetValue(kind.Key, out rules)) rmFltrs[kind.Key] = rules = new Dictionary<string, MimeRule>();
				foreach (KeyValuePair<string, MimeRule> rule in kind.Value) rules[rule.Key] = rule.Value;
			}
			dfltLng.CopyFrom(other.dfltLng);
			mmUsePthInf.CopyFrom(other.mmUsePthInf);
		}

		public string Describe(bool html)
		{
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			foreach (KeyValuePair<string, Dictionary<string, MimeRule>> kind in rmFltrs)
				foreach (KeyValuePair<string, MimeRule> rule in kind.Value)
					text.AppendFormat(rule.Value.IsComplete ? "Remove{0} {1}" : "Add{0} {2} {1}", kind.Key, rule.Key, rule.Value.Pattern).Append(html ? "<br/>" : "\n");
			return text.ToString();
		}

		/// <summary>
		/// Each extension of the file name (all of them, as "a.html.fr"): handler, input filters,
		/// type, charset, encoding and language at type checking (a page may set its own type
		/// later); output filters at the output stage.
		/// </summary>
		public Core.Verdict Evaluate(Core.IRequestContext context)
		{
			Ape.Web.RequestContext request = (Ape.Web.RequestContext)context;
			// With SendAsIs on, the whole request path is used, so path info after the file
			// counts; otherwise FilePath is used. GetFileName keeps only the last segment.
			string name = System.IO.Path.GetFileName(SendAsIs ? context.Request.Path : context.Request.FilePath);
			int dot = name.IndexOf('.');
			bool language = false;
			// Extensions are everything after the first dot, lowercased and split: "a.html.fr"
			// gives "html" then "fr", and both are applied in that order. A name without a dot
			// gives none.
			foreach (string extension in dot < 0 ? new string[0] : name.Substring(dot + 1).ToLowerInvariant().Split('.'))
			{
				string ext = "." + extension;
				// Outside the type-checking stage only output filters are handled: each
				// ';'-separated name is passed to request.Session.Exists.
				if (request.State2 != CachePolicyFlags.TypeChecker)
				{
					if (Find("outputfilter", ext) != null) foreach (string filter in Find("outputfilter", ext).Split(';')) request.Session.Exists(filter);
					continue;
				}
				// A handler value goes to ProcessOutputFilterFromContentType, which acts only on
				// "send-as-is".
				if (Find("handler", ext) != null) ProcessOutputFilterFromContentType(Find("handler", ext), context);
				if (Find("inputfilter", ext) != null) foreach (string filter in Find("inputfilter", ext).Split(';')) request.Session.Contains(filter);
				// Type and charset are assigned, so the last extension carrying one wins. Encoding
				// and language headers are appended instead, so every matching extension adds one.
				if (Find("type", ext) != null) context.Response.ContentType = Find("type", ext);
				if (Find("charset", ext) != null) context.Response.Charset = Find("charset", ext);
				if (Find("encoding", ext) != null) context.Response.AppendHeader("Content-Encoding", Find("encoding", ext));
				if (Find("language", ext) != null) { context.Response.AppendHeader("Content-Language", Find("language", ext)); language = true; }
			}
			// The default language is added only in the type-checking stage, when no extension
			// supplied a language and the default is not empty. Evaluate returns Continue in every
			// case.
			if (request.State2 == CachePolicyFlags.TypeChecker && !language && DefaultType.Length > 0) context.Response.AppendHeader("Content-Language", DefaultType);
			return Verdict.Continue;
		}

		/// <summary>
		/// The value the extension has for the kind, or null when none (or removed).
		/// </summary>
		string Find(string kind, string ext)
		{
			Dictionary<string, MimeRule> rules;
			MimeRule rule;
			// Returns null when the kind has no table, the extension has no rule, or the rule is a
			// removal.
			if (!rmFltrs.TryGetValue(kind, out rules) || !rules.TryGetValue(ext, out rule) || rule.IsComplete) return null;
			return rule.Pattern;
		}

		#region Properties

		public Dictionary<string, Dictionary<string, MimeRule>> RuleTable
		{
			get { return rmFltrs; }
		}
		
		Dictionary<string, Dictionary<string, MimeRule>> rmFltrs = new Dictionary<string, Dictionary<string,MimeRule>>();
		
		public string DefaultType
		{
			get { return dfltLng.Value; }
			set { dfltLng.Value = value; }
		}

		private readonly StringBox dfltLng = new StringBox(string.Empty);

		public bool SendAsIs
		{
			get { return mmUsePthInf.Value; }
			set { mmUsePthInf.Value = value; }
		}

		readonly BoolBox mmUsePthInf = new BoolBox(false);

		#endregion

		#region Object Members

		public override string ToString()
		{
			return MimeModule.ModuleTag;
		}

		#endregion

		private static void ProcessOutputFilterFromContentType(string contenttype, IRequestContext context)
		{
			switch (contenttype)
			{
				// Sets the ApacheModule handler type, which Handler serves with SendAsIsModule.
				// Other handler values are ignored here.
				case "send-as-is": context.SetHandlerType(EHandlerType.ApacheModule); break;
									
			}
		}
	}
}
