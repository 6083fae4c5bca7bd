using System;
using System.Collections.Generic;
using ApeModules;
using Core;
using Talvotra.Ape;

namespace Ape.Web {
internal partial class RequestContext2 {
	/// <summary>
	/// The modules LoadModule can pick by name; the core, so and embedded modules are always loaded.
	/// </summary>
	static readonly Dictionary<string, Func<RequestContext2, IRuleSet>> BuiltIn = new Dictionary<string, Func<RequestContext2, IRuleSet>> {
		{ ExampleDirectiveModule.ModuleId, r => new ExampleDirectiveModule() },
		{ ServerInfoAsyncResult.InfoModuleName, r => new ServerInfoAsyncResult.ServerInfoModule() },
		{ Modules.LinkFreezeModule.ModuleKey, r => new Modules.LinkFreezeModule(r) },
		{ SeoModule.ModuleTag, r => new SeoModule(r) },
		{ ApeCache.CacheModule.CacheModuleName, r => new ApeCache.CacheModule() },
		{ ApeCache.DiskCacheModule.ModuleId, r => new ApeCache.DiskCacheModule() },
		{ ApeCache.MemCacheModule.DefaultName, r => new ApeCache.MemCacheModule() },
		{ Modules.ExpiresModule.moduleName, r => new Modules.ExpiresModule() },
		{ AppInfo.moduleId, r => new AppInfo() },
		{ Modules.LogIoModule.ModuleName, r => new Modules.LogIoModule() },
		{ Capture.DeveloperModule.ModuleIdentifier, r => new Capture.DeveloperModule(r) },
		{ ReplaceModule.moduleIdentifier, r => new ReplaceModule() },
		{ Modules.RewriteModule.ModuleIdentifier, r => new Modules.RewriteModule() },
		{ NegotiationModuleNames.ModuleIdentifier, r => new NegotiationModuleNames() },
		{ EnvModule.EnvModuleName, r => new EnvModule() },
		{ SslModuleNames.ModuleName, r => new SslModuleNames() },
		{ MimeModule.ModuleTag, r => new MimeModule() },
		{ DirModuleNames.ModuleIdentifier, r => new DirModuleNames() },
		{ ExpiresModuleNames.moduleId, r => new ExpiresModuleNames() },
		{ SpellingModule.ModuleId, r => new SpellingModule() },
		{ UserTrackModule.ModuleName, r => new UserTrackModule() },
		{ AuthBasicModule.ModuleIdentifier, r => new AuthBasicModule() },
		{ DigestAuthModule.ModuleName, r => new DigestAuthModule() },
		{ AuthnFileModule.ModuleKey, r => new AuthnFileModule() },
		{ AuthDefaultModule.ModuleIdentifier, r => new AuthDefaultModule() },
		{ AuthzModule.ModuleName, r => new AuthzModule() },
		{ AuthzUserModule.DefaultName, r => new AuthzUserModule() },
		{ AuthzGroupFileModule.DefaultModuleName, r => new AuthzGroupFileModule() },
		{ Modules.AuthzDefaultModule.ModuleNameText, r => new Modules.AuthzDefaultModule() },
		{ Modules.DbdModule.ModuleNameValue, r => new Modules.DbdModule() },
		{ DbdAuthModule.ModuleId, r => new DbdAuthModule() },
		{ DbdExecModule.ModuleName, r => new DbdExecModule() },
		{ Balancer.ProxyModule.ModuleName, r => new Balancer.ProxyModule() },
		{ EvasiveModule.DefaultModuleName, r => new EvasiveModule() },
		{ Modules.HotlinkModule.ModuleTag, r => new Modules.HotlinkModule(r) },
		{ Modules.AntibotModule.ModuleName, r => new Modules.AntibotModule() },
		{ Modules.GzipModule.moduleName, r => new Modules.GzipModule(r) },
		{ Modules.DeflateModule.deflateModuleName, r => new Modules.DeflateModule(r) },
		{ FilterModule.DefaultName, r => new FilterModule() },
	};

	public RequestContext2() {
		Add(new CoreModuleNames());
		Add(new LoadModuleHandler(this));
		Add(new EmbeddedModule());
	}

	/// <summary>
	/// Loads the built-in module of the given id; false for an unknown id.
	/// </summary>
	public bool Load(string moduleName) {
		Func<RequestContext2, IRuleSet> create;
		if (!BuiltIn.TryGetValue(moduleName, out create)) return false;
		if (GetRuleSet(moduleName) == null) Add(create(this));
		return true;
	}

	void Add(IRuleSet ruleSet) {
		ruleSets.Add(ruleSet);
		foreach (ApeOption option in ruleSet.Directives) options[option.Name] = option;
	}

	/// <summary>
	/// The descriptor of a directive that a loaded module declares.
	/// </summary>
	public ApeOption GetOption(string directive) {
		return options[directive];
	}

	public bool IsKnown(string directive) {
		return options.ContainsKey(directive);
	}

	/// <summary>
	/// True when a loaded module has the given id or source file (the argument of &lt;IfModule&gt;).
	/// </summary>
	public bool IsLoaded(string name) {
		foreach (IRuleSet ruleSet in ruleSets) {
			if (ruleSet.ModuleName == name || ruleSet.SourceFile.EndsWith(name, StringComparison.OrdinalIgnoreCase)) return true;
		}
		return false;
	}

	/// <summary>
	/// The module with the given id, or null.
	/// </summary>
	public IRuleSet GetRuleSet(string moduleName) {
		foreach (IRuleSet ruleSet in ruleSets) {
			if (ruleSet.ModuleName == moduleName) return ruleSet;
		}
		return null;
	}
	/// <summary>
	/// Directive name to module, for the directives that may stand in a block of the given kind;
	/// in a .htaccess file a directive also needs its class in AllowOverride.
	/// </summary>
	public Dictionary<string, IRuleSet> GetRuleSets(FileAccessFlags flags, EAllowOverride allowOverride) {
		var result = new Dictionary<string, IRuleSet>();
		foreach (IRuleSet ruleSet in ruleSets) {
			foreach (ApeOption option in ruleSet.Directives) {
				if ((option.Kind & flags) == 0) continue;
				if ((flags & FileAccessFlags.Htaccess) != 0 && (option.AllowOverride & allowOverride) == 0) continue;
				result[option.Name] = ruleSet;
			}
		}
		return result;
	}
}
}
