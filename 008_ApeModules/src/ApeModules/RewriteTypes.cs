/*
 * Parses and runs rewrite directives that go beyond plain URL rules: named lookup maps, proxy
 * rules, and rules that rewrite a request header or server variable instead of the URL. RewriteMap
 * parses a map definition, resolves and registers file sources, and builds one IPathResolver for
 * its type, which Lookup then delegates to. RewriteProxy and RewriteHeader extend RewriteRule.
 * RewriteProxy collects proxy flags, while RewriteHeader matches a value read through GetValue and
 * writes the expanded substitution through SetValue, which RewriteServerVariable redirects to the
 * RequestHeaders of Ape.Web.RequestContext. The IAccessRule classes compare or test a condition
 * input, and TextMapFile and RandomTextMap load map files into dictionaries.
 */
namespace ApeModules{using System;using System.Collections.Generic;using System.Text;using System.Text.RegularExpressions;using System.IO;
#pragma warning disable 1591
/// <summary>
/// The name is stored lower-cased, so MapName is lower case whatever the directive used.
/// </summary>
internal sealed class RewriteMap{    private readonly string name,mapType,definition,source;private readonly bool ignoreCase;
#region RewriteMap
private IPathResolver map;

public RewriteMap(Core.IUrlContext context,string mapName,string mapDefinition,string flags)
{
name=mapName.ToLowerInvariant();definition=mapDefinition;
// The definition must match MapDefinition, where group 1 is the map type and group 2 its source;
// anything else throws.
Match match=Http.DirectivePatterns.MapDefinition.Match(mapDefinition);
if(match.Success){GroupCollection groups=match.Groups;mapType=groups[1].Value.ToLowerInvariant();
// File-backed types resolve the source to a path through the context and register it, while other
// types keep the raw text, which CreateMap later reads as a filter name or a connection source.
if("txt"==mapType||"txt_rev"==mapType||"rnd"==mapType){source=context.Resolve(groups[2].Value);context.Register(source);}
else if("dbd"==mapType){source=groups[2].Value;}
else{source=groups[2].Value;}
}else{throw new App.Errors.ArgumentFormatException("Unsupported map type");}
// Any occurrence of "nc" in the flags, in any case, turns on case-insensitive keys, e.g. "[NC]" or
// "nc,x".
if(flags.IndexOf("nc",StringComparison.OrdinalIgnoreCase)>=0){ignoreCase =true;}
// Runs last because it reads mapType, source and ignoreCase set above, so an unsupported type
// fails when the map is built, not at first lookup.
CreateMap();}

public string MapName{get{return this.name;}}
public override string ToString(){return String.Format("<code>RewriteMap <b>{0}</b> {1}:{2} {3}</code>",this.name,this.mapType,this.source,this.ignoreCase ?" [NC]":"");}
#region Implementation

public void CreateMap()
{
switch(mapType)
{
case"txt":map=new TextMapFile(source,ignoreCase,false);break;
case"txt_rev":map=new TextMapFile(source,ignoreCase,true);break;
case"rnd":map=new RandomTextMap(source,ignoreCase);break;
case"dbd":map=new DbdMap(source,ignoreCase);break;
// For "int", the source names a built-in filter; these shared instances take no case flag.
case"int":
switch(source)
{
case "toupper":map =Modules.UpperCaseFilter.Instance;break;
case "tolower":map=Modules.LowerCaseFilter.Instance;break;
case "escape":map =Modules.UrlEncodeFilter.Instance;break;
case "unescape":map=Modules.UrlDecodeFilter.Instance;break;
case "slug":map =SlugMap.Instance;break;
default:throw new App.Errors.ArgumentFormatException("Unsupported map type");
}
break;
default:throw new App.Errors.ArgumentFormatException("Unsupported map type");
}
}

/// <summary>
/// Returns the value from the map connected to this instance, given the specified key.
/// </summary>
/// <param name="key">A key value.</param>
/// <returns>The value of the key from the map.</returns>
public string Lookup(Core.IRequestContext ctx,string key)
{
// Returns whatever the resolver gives; the text and random maps return null for a missing key.
return map.RewritePath(ctx,key);
}

public string Describe()
{
return String.Format("RewriteMap {0} {1}:{2}",this.name,this.mapType,this.source);
}
#endregion
#endregion
}
internal class RewriteProxy:Talvotra.Ape.Mod.RewriteRule{private Balancer.ScanFlags proxyFlags;
#region RewriteProxy
/// <summary>
/// Marks the rule as a proxy rule and starts with no proxy flags; CompliteFlags fills them in.
/// </summary>
public RewriteProxy(string pattern,string substitution,string flags):base(pattern,substitution,flags){proxyFlags =0;IsNeedProxy=true;}

/// <summary>
/// Base parsing runs first, then the comma-separated Options are scanned in order. Scanning stops
/// at "a" with true, or at a terminating flag, "p" or "proxy" with false, so flags after that point
/// are not read. For example, "cr,h" sets FlagCr|FlagH and returns true, while "p,cr" returns false
/// before cr is seen.
/// </summary>
protected override bool CompliteFlags()
{
base.CompliteFlags();
string[] parts=Options.Split(new char[]{','});
foreach(string key in parts)
{
string flag=key.Trim();
if("cr".Equals(flag)){proxyFlags |= Balancer.ScanFlags.FlagCr;}
else if("h".Equals(flag)){proxyFlags |= Balancer.ScanFlags.FlagH;}
else if("a".Equals(flag)){proxyFlags |=Balancer.ScanFlags.FlagA;return true;}
else if(Http.DirectivePatterns.TerminatingFlag.IsMatch(flag))return false;
else if("p".Equals(flag) || "proxy".Equals(flag))return false;
}
return true;
}

protected override int DoProxy(Core.IRequestContext ctx,string data)
{
// The ScanFlags bits are cast straight to EProxyOptions, so the two enums must share the same
// values.
return Talvotra.Ape.Mod.RewriteHelper.DoRewriteProxy(ctx,(Talvotra.Ape.Mod.EProxyOptions)proxyFlags,data);
}

public override string ToString()
{
// Brackets follow IsNeedProxy, not whether Options is empty.
return String.Format("<code>RewriteProxy {0} {1}{2} {3}{4}{5}</code>",Pattern,_isNonMatchingPattern ? "!":"",Substitution,IsNeedProxy ?"[":"",Options ??"",IsNeedProxy ?"]":"");
}

public override string GetTextView ()
{
// Brackets are written only when flags exist, and the flags are upper-cased for display.
bool hasFlags=!String.IsNullOrEmpty(Options);
System.Text.StringBuilder builder=new System.Text.StringBuilder();
// With conditions present, the rule text is framed by a blank line before and after.
if(HasConds()){builder.AppendLine();}
builder.Append(GetTextViewOfRewriteConds());
builder.AppendFormat("RewriteProxy {0} {1}{2} {3}{4}{5}",Pattern,_isNonMatchingPattern ? "!":"",Substitution,hasFlags ?"[":"",(Options ??"").ToUpper(),hasFlags ?"]":"");
if(HasConds()){builder.AppendLine();}
builder.AppendLine();
return builder.ToString();
}
#endregion
}
internal class RewriteHeader:Talvotra.Ape.Mod.RewriteRule{
#region RewriteHeader
/// <summary>
/// Stored without a trailing colon, e.g. "Host:" becomes "Host".
/// </summary>
protected readonly string headerName;

public RewriteHeader(string header,string pattern,string substitution,string flags)
{
headerName=header;
if(headerName.EndsWith(":")){headerName =headerName.Substring(0,headerName.Length -1);}
// Parses on its own instead of through a base constructor with arguments: flags pass through
// StripBrackets and are lower-cased.
Pattern=pattern;Substitution=substitution;_options=Http.ServerTools.StripBrackets (flags).ToLowerInvariant();
// A leading "!" negates the match, e.g. "!^abc" keeps "^abc" as the pattern and sets the negation
// flag.
if(Pattern.Length>0 && '!'==Pattern[0]){_isNonMatchingPattern=true;Pattern=Pattern.Substring(1);}
}

/// <summary>
/// Matches the pattern (and the conditions) against the header's value and sets the expanded
/// substitution as its new value; the URL is left as it is.
/// </summary>
public override int ApplyRule(Core.IRequestContext ctx,string rewriteBase,List<RewriteMap> maps,ref string resultUrl)
{
// Captures from the rule pattern and from the conditions are kept apart so the substitution can
// refer to each.
Talvotra.Ape.Common.TalvotraGroupCollection grRule=new Talvotra.Ape.Common.TalvotraGroupCollection(),grCond=new Talvotra.Ape.Common.TalvotraGroupCollection();
// A missing value is read as an empty string, so a pattern that matches empty text still applies.
// Returns 0 on no match, and resultUrl is left untouched on every path.
if(!IsMatch(GetValue(ctx)??"",grRule) || !IsCond(ctx,grRule,grCond,maps))return 0;
SetValue(ctx,Talvotra.Ape.Mod.RewriteHelper.SubstituteVariables(ctx,false,Substitution,grRule,grCond,maps));
return 1;
}

protected virtual string GetValue(Core.IRequestContext ctx)
{
return ctx.Request.Headers[headerName];
}

/// <summary>
/// The classic pipeline's request headers are read-only to modules; they are opened for the change.
/// </summary>
protected virtual void SetValue(Core.IRequestContext ctx,string value)
{
System.Collections.Specialized.NameValueCollection headers=ctx.Request.Headers;
// IsReadOnly is a non-public property of NameObjectCollectionBase; while it is true, the indexer
// set throws NotSupportedException. It stays false after this call.
typeof(System.Collections.Specialized.NameObjectCollectionBase).GetProperty("IsReadOnly",System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance).SetValue(headers,false,null);
headers[headerName]=value;
}

public override string ToString()
{
return String.Format("<code>RewriteHeader {0} {1} {2}{3} {4}{5}{6}</code>",headerName,Pattern,_isNonMatchingPattern ? "!":"",Substitution,this.IsNeedProxy ?"[":"",this.Options ??"",this.IsNeedProxy ?"]":"");
}

public override string GetTextView ()
{
bool hasFlags=!String.IsNullOrEmpty(this.Options);
System.Text.StringBuilder builder=new System.Text.StringBuilder();
if(HasConds()){builder.AppendLine();}
builder.Append(GetTextViewOfRewriteConds());
builder.AppendFormat("RewriteHeader {0} {1} {2}{3} {4}{5}{6}",headerName,Pattern,_isNonMatchingPattern ? "!":"",Substitution,hasFlags ?"[":"",(Options ??"").ToUpper(),hasFlags ?"]":"");
if(HasConds()){builder.AppendLine();}
builder.AppendLine();
return builder.ToString();
}
#endregion
}
/// <summary>
/// Same parsing and matching as RewriteHeader, but the value lives in the context's own collection.
/// </summary>
internal class RewriteServerVariable:RewriteHeader{
#region RewriteServerVariable
public RewriteServerVariable(string variable,string pattern,string substitution,string flags):base(variable,pattern,substitution,flags){}

protected override string GetValue(Core.IRequestContext ctx)
{
// The context must be an Ape.Web.RequestContext, or the cast throws InvalidCastException.
return ((Ape.Web.RequestContext)ctx).RequestHeaders[headerName];
}

protected override void SetValue(Core.IRequestContext ctx,string value)
{
((Ape.Web.RequestContext)ctx).RequestHeaders[headerName]=value;
}

public override string ToString()
{
return String.Format("<code>RewriteServerVariable {0} {1} {2}{3} {4}{5}{6}</code>",base.headerName,base.Pattern,_isNonMatchingPattern ? "!":"",Substitution,base.IsNeedProxy ?"[":"",base.Options ??"",base.IsNeedProxy ?"]":"");
}

public override string GetTextView ()
{
bool hasFlags=!String.IsNullOrEmpty(base.Options);
System.Text.StringBuilder builder=new System.Text.StringBuilder();
if(HasConds()){builder.AppendLine();}
builder.Append(GetTextViewOfRewriteConds());
builder.AppendFormat("RewriteServerVariable {0} {1} {2}{3} {4}{5}{6}",headerName,Pattern,_isNonMatchingPattern ? "!":"",Substitution,hasFlags ?"[":"",(Options ??"").ToUpper(),hasFlags ?"]":"");
if(HasConds()){builder.AppendLine();}
builder.AppendLine();
return builder.ToString();
}
#endregion
}
internal sealed class CaptureReader{
private readonly Core.IRequestContext context;
public CaptureReader(Core.IRequestContext requestContext)
{context=requestContext;}
}
internal sealed class RegexGroupReader{
private readonly Core.IRequestContext context;
public RegexGroupReader(Core.IRequestContext requestContext)
{context=requestContext;}
}
internal sealed class ServerContextReader{
private readonly Core.IRequestContext context;
public ServerContextReader(Core.IRequestContext requestContext)
{context=requestContext;}
}
internal sealed class MapLookupChain{
private readonly Core.IRequestContext context;private readonly List<RewriteMap> maps;
public MapLookupChain(Core.IRequestContext requestContext,List<RewriteMap> rewriteMaps)
{context=requestContext;maps=rewriteMaps;}
}
internal class EqualityCondition:IAccessRule{
private readonly bool ignoreCase;
public EqualityCondition(bool ignore)
{ignoreCase =ignore;}

public bool MatchRule(string input,string pattern,Http.GroupList groups)
{
// String.Compare here is culture-sensitive; the pattern is the other operand and the groups stay
// empty.
return 0==String.Compare(input,pattern,ignoreCase);
}
}
internal class LessThanCondition:IAccessRule{
private readonly bool ignoreCase;
public LessThanCondition(bool ignore)
{ignoreCase =ignore;}

public bool MatchRule(string input,string pattern,Http.GroupList groups)
{
// True when input sorts before pattern, e.g. "abc" against "abd".
return 0>String.Compare(input,pattern,ignoreCase);
}
}
internal class GreaterThanCondition:IAccessRule{
private readonly bool ignoreCase;
public GreaterThanCondition(bool ignore)
{ignoreCase =ignore;}

public bool MatchRule(string input,string pattern,Http.GroupList groups)
{
return 0<String.Compare(input,pattern,ignoreCase);
}
}
internal class DirectoryCondition:IAccessRule{

public bool MatchRule(string input,string pattern,Http.GroupList groups)
{
// Only the input path is tested; the pattern is ignored.
return Directory.Exists(input);
}
}
internal class FileCondition:IAccessRule{
private readonly bool requireContent;
public FileCondition():this(false){}
public FileCondition(bool nonEmpty)
{requireContent =nonEmpty;}

/// <summary>
/// With requireContent set, a zero-length file fails. Any exception from an invalid path yields
/// false instead of propagating.
/// </summary>
public bool MatchRule(string input,string pattern,Http.GroupList groups)
{
try{
FileInfo fi=new FileInfo(input);
if(!requireContent){return fi.Exists;}
return fi.Exists && fi.Length > 0;
}catch(Exception){return false;}
}
}
internal class NeverCondition:IAccessRule{
#region RewriteCond
/// <summary>
/// Fails for every input.
/// </summary>
public bool MatchRule(string input,string pattern,Http.GroupList groups)
{
return false;
}
#endregion
}
internal class RegexCondition:IAccessRule{
private readonly Regex regex;
public RegexCondition(string pattern,bool ignoreCase)
{
try{
// "\_" becomes "_" before compiling, and compile errors are rethrown with the pattern as given.
string cleaned=pattern.Replace("\\_","_");
regex =new Regex(cleaned,RegexOptions.Compiled | (ignoreCase ? RegexOptions.IgnoreCase : (RegexOptions.None)));
}catch(ArgumentException ex){throw new App.Errors.RegexCompileException(pattern,ex);}
}



/// <summary>
/// Uses the pattern compiled in the constructor; the pattern argument is ignored. Groups from index
/// 1 are appended even when the match fails, in which case they carry empty values.
/// </summary>
public bool MatchRule(string input,string pattern,Http.GroupList groups)
{
bool match=regex.IsMatch(input);
GroupCollection matchGroups=regex.Match(input).Groups;
for(int i =1;i<matchGroups.Count;i++){groups.AddGroup(matchGroups[i]);}
return match;
}
}
internal class TextMapFile:IPathResolver{
/// <summary>
/// Maps each key to one value; with ignoreCase set, the keys are stored lower-cased.
/// </summary>
private readonly bool ignoreCase;private Dictionary<string,string> entries=new Dictionary<string,string>();
public TextMapFile(string input,bool ignoreKeyCase,bool reversedMap)
{
ignoreCase=ignoreKeyCase;
StringBuilder builtContents=new StringBuilder();string error="";
// A read failure throws FileLoadException carrying the reported error text.
if(!Http.ServerTools.ReadFileContent(input,builtContents,ref error)){throw new System.IO.FileLoadException(error);}

foreach(string line in Http.ServerTools.SplitLines(builtContents))
{
if(string.IsNullOrEmpty(line)){continue;}
if(Http.DirectivePatterns.CommentLine.IsMatch(line)){continue;}
if(Http.DirectivePatterns.EmptyLine.IsMatch(line)){continue;}
// Lines that do not match MapEntry are skipped without an error.
if(!Http.DirectivePatterns.MapEntry.IsMatch(line)){continue;}
GroupCollection groups=Http.DirectivePatterns.MapEntry.Match(line).Groups;
string value;string key;
// A reversed map swaps the columns, so "a b" gives key "b" with value "a".
if(!reversedMap){key=groups[1].Value.Trim();value=groups[2].Value.Trim();}
else{key=groups[2].Value.Trim();value=groups[1].Value.Trim();}
if(ignoreCase){key=key.ToLowerInvariant();}
// A later duplicate key overwrites the earlier one.
entries[key]=value;
}
}

public string RewritePath(Core.IRequestContext ctx,string key)
{
string value;
// The key is lower-cased to match the stored keys; a miss leaves value null.
entries.TryGetValue(ignoreCase ?key.ToLowerInvariant():key,out value);
return value;
}
}
internal class RandomTextMap:IPathResolver{
/// <summary>
/// One Random instance is shared by every map.
/// </summary>
private readonly bool ignoreCase;private static readonly Random random=new Random();private Dictionary<string,List<string>>alternatives=new Dictionary<string,List<string>>();
#region RewriteMap
public RandomTextMap(string input,bool ignoreKeyCase)
{
ignoreCase=ignoreKeyCase;
StringBuilder builtContents=new StringBuilder();string error="";
if(!Http.ServerTools.ReadFileContent(input,builtContents,ref error)){throw new System.IO.FileLoadException(error);}

foreach(string line in Http.ServerTools.SplitLines(builtContents))
{
if(string.IsNullOrEmpty(line)){continue;}
if(Http.DirectivePatterns.CommentLine.IsMatch(line)){continue;}
if(Http.DirectivePatterns.EmptyLine.IsMatch(line)){continue;}
if(!Http.DirectivePatterns.MapEntry.IsMatch(line)){continue;}
GroupCollection groups=Http.DirectivePatterns.MapEntry.Match(line).Groups;
List<string> alts=new List<string>();
// The second column is split into alternatives; the key is not trimmed, unlike in TextMapFile.
alts.AddRange(Http.DirectivePatterns.AlternativesSeparator.Split(groups[2].Value));
alternatives[ignoreCase ?groups[1].Value.ToLowerInvariant():groups[1].Value]=alts;
}
}



string IPathResolver.RewritePath(Core.IRequestContext ctx,string key)
{
string output=null;
List<string>l;
if(alternatives.TryGetValue(ignoreCase ?key.ToLowerInvariant():key,out l) && l.Count >0)
{
// Next(Count) picks an index from 0 to Count-1, e.g. 0, 1 or 2 for three alternatives, each
// equally likely.
output=l[random.Next(l.Count)];
}
return output;
}
#endregion
}
}
