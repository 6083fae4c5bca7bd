/*
 * Rewrites URLs and links in responses through regex rules built from SeoRule and SeoCond
 * directives. SeoModule.HandleDirective parses each directive into a RuleSet, where conditions
 * wait on a placeholder rule until the next SeoRule takes them over. Each RewriteRule compiles its
 * pattern and flags once. At request time TryRewriteUrl or TryRewriteLink match the input, run
 * ApplyConditions over the attached conditions and build the result through ProxyRewriter.bqo.
 * SeoFilterFactory decides per request whether to create a SeoFilter, a buffered text stream
 * registered under the mod_seo key.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ape=Talvotra.Ape;
namespace Modules {
#region /modules/mod_seo/worker.cs
	sealed class SeoModule:ApeModules.LoggerBase,Core.IRuleSet{
		/// <summary>
		/// 2 * 1024 * 1024 = 2,097,152 bytes.
		/// </summary>
		public const long MaxBodySize=2*0x400*0x400;
		public Core.ApeOption[]Directives{get {return directives;}
		}
		public string ModuleName{get {return moduleName;}
		}
		public string SourceFile{get {return "modules/mod_seo.c";}
		}
		public Core.CachePolicyFlags Kind{get {return Core.CachePolicyFlags.Filter;}
		}
		internal static readonly string moduleName="seo_module";
		public bool HandleDirective(Core.IUrlContext c,Core.IPolicy conf,string directive,List<string>v,ape::ELimit limit){
			RuleSet cfg=(RuleSet)conf;
			switch(directive){
				case "seorule":{
					// An escaped space becomes the regex escape \x20, which a compiled pattern
					// still reads as a space.
					string x=v[0].Replace(@"\ ","\\x20");
					// A malformed SeoRule throws, while a malformed SeoCond below only returns
					// false.
					if (!(Http.DirectivePatterns.cga.IsMatch(x)))
					throw new App.Errors.ParseException("SeoRule directive is incorrect. Please check syntax");
					var m=Http.DirectivePatterns.cga.Match(x);
					string robotPath=m.Groups[1].Value;
					string newUrl=m.Groups[2].Value;
					// Group 3 holds the optional flags; absent flags become an empty string.
					string flags=m.Groups[3].Success?m.Groups[3].Value:"";
					RewriteRule r=new RewriteRule(robotPath,newUrl,flags);
					cfg.AddRule(r);
					return true;
				}
				case "seocond":{
					string x=v[0].Replace(@"\ ","\\x20");
					if (!(Http.DirectivePatterns.cgg.IsMatch(x)))
					return false;
					var m=Http.DirectivePatterns.cgg.Match(x);
					string type=m.Groups[1].Value;
					string pattern=m.Groups[2].Value;
					string flags=m.Groups[3].Success?m.Groups[3].Value:"";
					dh cond=new dh(type,pattern,flags);
					// A condition whose atk() check fails is rejected with false instead of being
					// queued.
					if (!cond.atk())
					return false;
					// The condition waits on the RuleSet until the next SeoRule; see AddRule.
					cfg.AddPendingCondition(cond);
					return true;
				}
			}
			// Any other directive name reaching this module throws NotSupportedException rather
			// than returning false.
			throw new NotSupportedException();
		}
		public override string ToString(){return moduleName;
		}
		readonly Core.ApeOption[]directives=new Core.ApeOption[]{new Core.ApeOption("SeoRule",Core.ContentCategory.TakeFirst,Core.FileAccessFlags.All
		,ape::EAllowOverride.FileInfo,@"Defines the SEO rule for replasing links on the pages"),
		new Core.ApeOption("SeoCond",Core.ContentCategory.TakeFirst,Core.FileAccessFlags.All
		,ape::EAllowOverride.FileInfo,@"Defines a condition for the following SeoRule")
		};
		public static string moduleKey="mod_seo";
		/// <summary>
		/// A single shared factory serves all requests; SeoFilterFactory has no fields.
		/// </summary>
		public static readonly SeoFilterFactory filterFactory=new SeoFilterFactory();
	}
#endregion
#region /modules/mod_seo/seoRule.cs
	class RewriteRule {
		private readonly string pattern;
		private readonly string substitution;
		private readonly string flags;
		private readonly Regex regex;
		private readonly bool caseInsensetive;
		private readonly int redirectStatusCode;
		/// <summary>
		/// LinkTypes stays A unless a flag part matching cjd replaces it.
		/// </summary>
		private readonly Http.ResponseOptionFlags linkTypes=Http.ResponseOptionFlags.A;
		protected readonly List<dh>conditions=new List<dh>();
		public RewriteRule(string pattern,string substitution,string flags){
			this.pattern=pattern;
			this.substitution=substitution;
			// Flags are stripped of brackets, lower-cased and split on commas. Parts matching none
			// of the three forms below are ignored.
			this.flags=Http.ServerTools.StripBrackets(flags).ToLowerInvariant();
			foreach (var s in this.flags.Split(',')){
				var part=s.Trim();
				if (Http.DirectivePatterns.cgc.IsMatch(part)){
					if (Http.DirectivePatterns.cgc.Match(part).Groups[1].Success){
						// Group 1 of a redirect flag gives the status, and without it the status
						// is 301. With no redirect flag at all, RedirectStatus stays 0.
						redirectStatusCode=short.Parse(Http.DirectivePatterns.cgc.Match(part).Groups[1].Value);
					}
					else{
						redirectStatusCode=301;
					}
				}
				else if ("nc"==part||"nocase"==part){
					caseInsensetive=true;
				}
				else if (Http.DirectivePatterns.cjd.IsMatch(part)){
					// The listed types replace the default rather than adding to it: group 1
					// 'img|script' yields Img|Script.
					linkTypes=Http.ResponseOptionFlags.None;
					var types=Http.DirectivePatterns.cjd.Match(part).Groups[1].Value;
					foreach (var q in types.Split('|')){
						linkTypes|=EnumLinkTypeStringValue(q);
					}
				}
			}
			try{
				// The pattern is compiled once per rule, and Singleline lets '.' match newlines.
				// An invalid pattern surfaces as RegexCompileException while the configuration is
				// read.
				regex=new Regex(this.pattern,(caseInsensetive?RegexOptions.IgnoreCase:RegexOptions.None)|RegexOptions.Compiled|RegexOptions.CultureInvariant|RegexOptions.Singleline);
			}
			catch (ArgumentException e){
				throw new App.Errors.RegexCompileException(pattern,e);
			}
		}
		private static Http.ResponseOptionFlags EnumLinkTypeStringValue(string linkType)
		{
			switch (linkType.ToLowerInvariant()){
				case "none":
					return Http.ResponseOptionFlags.None;
				case "a":
					return Http.ResponseOptionFlags.A;
				case "area":
					return Http.ResponseOptionFlags.Area;
				case "base":
					return Http.ResponseOptionFlags.Base;
				case "form":
					return Http.ResponseOptionFlags.Form;
				case "frame":
					return Http.ResponseOptionFlags.Frame;
				case "iframe":
					return Http.ResponseOptionFlags.IFrame;
				case "img":
					return Http.ResponseOptionFlags.Img;
				case "input":
					return Http.ResponseOptionFlags.Input;
				case "link":
					return Http.ResponseOptionFlags.Link;
				case "script":
					return Http.ResponseOptionFlags.Script;
				case "embedded":
					return Http.ResponseOptionFlags.Embedded;
				case "sitemap":
					return Http.ResponseOptionFlags.Sitemap;
				case "all":
					return Http.ResponseOptionFlags.All;
			}
			// Names are matched case-insensitively; any other name makes the whole rule fail.
			throw new App.Errors.UnsupportedStatementException("Unknown link's type: "+linkType);
		}
		public int RedirectStatus{
			get {return redirectStatusCode;
			}
		}
		public string Pattern{
			get {return pattern;
			}
		}
		public string Substitution{
			get {return substitution;
			}
		}
		public string Flags{
			get {return flags;
			}
		}
		public Http.ResponseOptionFlags LinkTypes{
			get {return linkTypes;
			}
		}
		public bool TryRewriteUrl(Core.IRequestContext c,List<RewriteMapEntry>maps,string uri,out string newUri)
		{
			c.Log(ape::ELogLevel.debug,SeoModule.moduleName,"url {0} Applying rule {1}",new object[]{uri,pattern});
			var m=regex.Match(uri);
			if (m.Success){
				Http.GroupList match=new Http.GroupList(m);
				Http.GroupList matchCond=new Http.GroupList();
				if (ApplyConditions(c,match,matchCond,maps)){
					bool absoluteUri=false;
					// absoluteUri is always false here. The substitution is expanded with the
					// rule's match groups and any groups the conditions captured into matchCond.
					newUri=ProxyRewriter.bqo(c,absoluteUri,substitution,match,matchCond,maps);
					c.Log(ape::ELogLevel.info,SeoModule.moduleName,"{0} --> {1} [REWRITE_URL]",new object[]{m.Groups[0].Value,newUri});
					return true;
				}
			}
			// On no match or failed conditions, the input comes back unchanged together with
			// false.
			newUri=uri;
			return false;
		}
		private static bool IsNotOrNextCond(dh cond)
		{
			// FindIndex predicate: a condition whose atl() is false, which closes a run of atl()
			// conditions.
			return !cond.atl();
		}
		protected bool ApplyConditions(Core.IRequestContext c,Http.GroupList match,Http.GroupList matchCond,List<RewriteMapEntry>maps)
		{
			// A run of atl() conditions forms a group closed by the next non-atl condition.
			// Example [C1, C2, C3] with atl() true on C1 and C2: if C1 passes, FindIndex sets i to
			// 2 and the loop's i++ skips C3. If C1 fails, done resets to true and C2 is tried the
			// same way. If both fail, C3 alone decides. Any condition outside a group must pass,
			// or the method returns false.
			bool done=true;
			// groupDone is never changed, so atm always receives false.
			bool groupDone=false;
			for (int i=0;i<conditions.Count;i++){
				var cond=conditions[i];
				c.Log(ape::ELogLevel.debug,SeoModule.moduleName,"Applying SeoCond {0}",new object[]{cond.ato()});
				if (cond.atl()){
					done&=cond.atm(c,groupDone,match,matchCond,maps);
					if (done){
						try{
							i=conditions.FindIndex(i,IsNotOrNextCond);
						}
						catch (ArgumentNullException){
							i=-1;
						}
						catch (ArgumentOutOfRangeException){
							i=-1;
						}
						// A passing atl() condition with no closing condition after it sets status
						// 500 and fails the rule.
						if (-1==i){
							c.Log(ape::ELogLevel.debug,RewriteModule.ModuleIdentifier,"Error RewriteCond expected after [OR] flag",new object[0]);
							c.SetStatus(500);
							return false;
						}
					}
					else{
						done=true;
					}
				}
				else{
					done&=cond.atm(c,groupDone,match,matchCond,maps);
					if (!done){
						c.Log(ape::ELogLevel.debug,SeoModule.moduleName,"Applying SeoCond Fail",new object[0]);
						return false;
					}
				}
			}
			c.Log(ape::ELogLevel.debug,SeoModule.moduleName,"Applying SeoCond OK",new object[0]);
			return true;
		}
		public bool TryRewriteLink(Core.IRequestContext c,Core.IUrlContext info,List<RewriteMapEntry>maps,Match match,out string newUri)
		{
			try {
				c.Log(ape::ELogLevel.debug,SeoModule.moduleName,"link {0} Applying rule {1}",new object[]{match.Groups[0].Value,pattern});
				// Only value, the part UrlParser.eaa takes from the match, is tested and replaced;
				// the rest of match.Value is kept.
				string value=Http.UrlParser.eaa(match);
				// Links in HTML carry &amp; for &; the rule is matched against the decoded form
				// and the result is encoded again before it goes back into the page.
				string s=value.Replace("&amp;","&");
				var m=regex.Match(s);
				if (m.Success){
					Http.GroupList match0=new Http.GroupList(m);
					Http.GroupList matchCond=new Http.GroupList();
					if (ApplyConditions(c,match0,matchCond,maps)){
						bool absoluteUri=false;
						string uri=ProxyRewriter.bqo(c,absoluteUri,substitution,match0,matchCond,maps);
						// Every '&' in the result is encoded again for the page.
						uri=uri.Replace("&","&amp;");
						c.Log(ape::ELogLevel.info,SeoModule.moduleName,"{0} --> {1} [REWRITE_LINK]",new object[]{m.Groups[0].Value,uri});
						// Every occurrence of value in the matched text is replaced by the
						// rewritten link, which keeps the surrounding markup.
						newUri=match.Value.Replace(value,uri);
						return true;
					}
				}
			}
			catch (Exception ee) {
				c.Log(ape::ELogLevel.notice,SeoModule.moduleName,"Exception while applying rule {0}",new object[]{ee});
			}
			// Unlike TryRewriteUrl, a miss yields an empty string, so callers must keep the
			// original text when false comes back.
			newUri="";
			return false;
		}
		internal void AddConditionsFrom(RewriteRule rule)
		{
			conditions.AddRange(rule.conditions);
		}
		internal void AddCondition(dh condition)
		{
			conditions.Add(condition);
		}
	}
#endregion
#region /modules/mod_seo/engine.cs
	class RuleSet:ApeModules.LoggerBase,Core.IPolicy {
		private string type;
		private RewriteRule rule;
		/// <summary>
		/// Rules starts empty, with no pending conditions.
		/// </summary>
		public RuleSet(string path,string type){
			Rules=new List<RewriteRule>();
			this.type=type;
		}
		public void Attach(Core.IPolicy src){
			var s=(RuleSet)src;
			// This shares the source's list instance, so rules added later to either RuleSet
			// appear in both. Pending conditions are not carried over.
			Rules=s.Rules;
			type=s.type;
		}
		public override string ToString(){
			return SeoModule.moduleName;
		}
		public List<RewriteRule>Rules{get;set;}
		internal void AddPendingCondition(dh cond)
		{
			// A placeholder rule with an empty pattern only collects conditions until AddRule
			// hands them on.
			if (rule==null)
			rule=new RewriteRule("","","");
			rule.AddCondition(cond);
		}
		internal void AddRule(RewriteRule rule)
		{
			// Pending conditions move to the new rule and the placeholder is cleared, so each
			// SeoCond applies to the next SeoRule only. Conditions given after the last SeoRule
			// stay pending.
			if (this.rule!=null){
				rule.AddConditionsFrom(this.rule);
				this.rule=null;
			}
			Rules.Add(rule);
		}
	}
#endregion
#region /modules/mod_seo/providers.cs
	class SeoFilterFactory:Core.IResolver {
		#region FilterDirectiveProvider Members
		public Core.ModuleStream Resolve(Core.IRequestContext c,string provider){
			// Returning null means no filter is created for this response.
			if (!c.IsValid()){
				c.Log(ape::ELogLevel.debug,SeoModule.moduleName,"Can't create SeoFilter '{0}' is not TextHtm",new object[]{c.Response.ContentType});
				return null;
			}
			if (c.HasBody()){
				c.Log(ape::ELogLevel.debug,SeoModule.moduleName,"Can't create SeoFilter '{0}' Gzip encoding",new object[]{c.Response.ContentType});
				return null;
			}
			// The stream starts with content length 0.
			return new SeoFilter(c,0);
		}
		#endregion
	}
#endregion
#region /filters/f_seo.cs
	/// <summary>
	/// SeoFilter adds only its name and priority 5 to TextBufferedStream; the buffering itself is
	/// inherited.
	/// </summary>
	class SeoFilter:Http.TextBufferedStream {
		public SeoFilter(Core.IRequestContext c,long contentLength):base(c,contentLength){}
		public override string FilterName { get { return SeoModule.moduleKey;}}
		public override int Priority {get {return 5;}}
	}
#endregion
}
