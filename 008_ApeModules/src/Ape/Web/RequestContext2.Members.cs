using System.Collections.Generic;
using Core;
using Talvotra.Ape;

namespace Ape.Web {
internal partial class RequestContext2 {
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
