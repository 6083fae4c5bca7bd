/*
 * Parses the ExpiresActive, ExpiresDefault and ExpiresByType directives into the per-directory
 * DirectoryConfig that Build supplies. HandleDirective casts the policy to DirectoryConfig, wraps
 * the arguments in an ExpiresDirective and stores one of three results: an on/off state, a default
 * ExpiryRule, or a rule keyed by lower-case MIME type. Each ExpiryRule records whether its time
 * counts from the access or from the file's modification, a Delta summed from DurationParser
 * results, and, for ExpiresByType, a regex built from the MIME type.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ape=Talvotra.Ape;
namespace Modules {
#region /modules/mod_expires/worker.cs
	sealed class ExpiresModule:ApeModules.LoggerBase,Core.IRuleSet {
		public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit) {
			// The cast assumes the policy came from Build; any other IPolicy type throws
			// InvalidCastException.
			DirectoryConfig config=(DirectoryConfig)policy;
			ExpiresDirective parser=new ExpiresDirective(arguments,directive);
			switch (directive){
				case ActiveDirective:
					config.State=parser.ParseActiveState();
					return true;
				case DefaultDirective:
					config.DefaultItem=parser.CreateRule();
					return true;
				case ByTypeDirective:
					// The key is the lower-cased first argument, so a later ExpiresByType for the
					// same type, in any case, replaces the earlier rule.
					config.ItemMap[arguments[0].ToLowerInvariant()]=parser.CreateRelativeRule();
					return true;
			}
			// Directive names not handled here return false to the caller.
			return false;
		}
		internal const string ActiveDirective="expiresactive";
		internal const string DefaultDirective="expiresdefault";
		internal const string ByTypeDirective="expiresbytype";
		public Core.ApeOption[]Directives{get {return dirs;}
		}
		public string ModuleName{get {return moduleName;}
		}
		public string SourceFile{get {return "modules/mod_expires.c";}
		}
		public Core.CachePolicyFlags Kind{get {return Core.CachePolicyFlags.Headers|Core.CachePolicyFlags.Caching|Core.CachePolicyFlags.Configuration;}
		}
		public Core.IPolicy Build(Core.IUrlContext c){
			return new DirectoryConfig();
		}
		internal static readonly string moduleName="expires_module";
		internal static readonly string ExpiryDeltaKey="expiry-delta";
		public override string ToString()
		{	return moduleName;
		}
		/// <summary>
		/// Names here are lower case, matching the constants that HandleDirective switches on.
		/// </summary>
		readonly Core.ApeOption[]dirs=new Core.ApeOption[]{
			new Core.ApeOption("expiresactive",Core.ContentCategory.Flag,Core.FileAccessFlags.All
			,ape::EAllowOverride.Indexes,@"Enables generation of Expires headers"),
			new Core.ApeOption("expiresbytype",Core.ContentCategory.TakeLastTwo,Core.FileAccessFlags.All
			,ape::EAllowOverride.Indexes,@"Value of the Expires header configured by MIME type"),
			new Core.ApeOption("expiresdefault",Core.ContentCategory.TakeFirstTwo,Core.FileAccessFlags.All
			,ape::EAllowOverride.Indexes,@"Default algorithm for calculating expiration time"),
		};
	}
#endregion
#region /modules/mod_expires/config.cs
	sealed partial class ExpiresDirective:ApeModules.ArgumentList {
		public ExpiresDirective(IList<string>v,string b):base(v,b){}
		public ExpiryRule CreateRule(){
			return ParseRule(false);
		}
		public ExpiryRule CreateRelativeRule(){
			return ParseRule(true);
		}
		/// <summary>
		/// "A&lt;seconds&gt;"/"M&lt;seconds&gt;" or "access|now|modification [plus] {&lt;n&gt; &lt;unit&gt;}*"; the relative
		/// rule (ExpiresByType) takes it after the MIME type, whose '*' matches anything. Kind is
		/// Exact for a time from the access, PrefixMatch for one from the file's modification.
		/// </summary>
		private ExpiryRule ParseRule(bool relative){
			List<string> words=new List<string>();
			// ExpiresByType skips argument 0, the MIME type. The rest are lower-cased and split on
			// spaces and tabs, so 'access plus 1 month' works as one quoted argument or as four.
			for (int i=relative?1:0;i<arguments.Count;i++) words.AddRange(arguments[i].ToLowerInvariant().Split(new[]{' ','\t'},StringSplitOptions.RemoveEmptyEntries));
			if (words.Count==0) throw new App.Errors.NotEnoughArgumentsException();
			ExpiryRule rule=new ExpiryRule();
			if (relative) rule.Pattern2=new Regex("^"+Regex.Escape(arguments[0]).Replace("\\*",".*")+"$",RegexOptions.IgnoreCase);
			string first=words[0];
			// A single compact word such as 'a3600' or 'm86400': the letter picks the base and the
			// rest is parsed as the duration.
			if (words.Count==1&&first.Length>1&&(first[0]=='a'||first[0]=='m')){
				rule.Kind=first[0]=='a'?MatchMode.Exact:MatchMode.PrefixMatch;
				rule.Delta=DurationParser.ParseDuration(first.Substring(1));
				return rule;
			}
			switch (first){
				case "access":
				case "now":
					rule.Kind=MatchMode.Exact;
					break;
				case "modification":
					rule.Kind=MatchMode.PrefixMatch;
					break;
				default:
					throw new App.Errors.ArgumentFormatException(first);
			}
			// 'plus' is optional. Trace: 'access plus 1 month' gives Kind Exact and next=2; one
			// pass adds ToSeconds("month", ParseDuration("1")), next becomes 4 and the rule
			// returns.
			int next=words.Count>1&&words[1]=="plus"?2:1;
			for (;next+1<words.Count;next+=2) rule.Delta+=DurationParser.ToSeconds(words[next+1],DurationParser.ParseDuration(words[next]));
			// A trailing number without a unit, as in 'access plus 1', ends the loop with next=2
			// pointing at '1', and that word is reported.
			if (next<words.Count) throw new App.Errors.ArgumentFormatException(words[next]);
			return rule;
		}
		public RefreshMode ParseActiveState()
		{
			// Only 'on' or 'off' are accepted, in any case, after trimming.
			string v=arguments[0].Trim().ToLowerInvariant();
			switch (v){
				case "on":
					return RefreshMode.On;
				case "off":
					return RefreshMode.Off;
				default:
					throw new App.Errors.ArgumentFormatException(v);
			}
		}
	}
#endregion
#region /modules/mod_expires/cfgexp.cs
	sealed class ExpiryRule:IRuleSettings {
		double time;
		MatchMode mode;
		Regex pattern;
		public double Delta {
			get {return time;}
			set {time=value;}
		}
		public MatchMode Kind {
			get {return mode;}
			set {mode=value;}
		}
		public Regex Pattern2 {
			get {return pattern;}
			set {pattern=value;}
		}
	}
#endregion
}
