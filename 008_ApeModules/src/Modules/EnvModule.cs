/*
 * Defines the environment-variable rule set. It advertises the passenv, setenv and unsetenv
 * directives, and __n82892fba2d6f95ba45330dec returns a new EnvDirectiveHandler on each call. Each
 * handler keeps its own map of names to options, and CopyFrom can merge another handler's map into
 * it. EnvVariable holds one entry: its name is normalized on assignment and its value starts at
 * the module default. Constructing an EnvModule also fills the static OverrideMap, which all
 * instances and outside callers share.
 */
namespace Modules {
	using System;
	using System.Collections.Generic;
	using Talvotra.Ape;
	using Talvotra.Ape.Mod;

	internal sealed class EnvModule : ApeModules.LoggerBase, Core.IRuleSet {
		public Core.ApeOption[] Directives {
			get {
				return this.directives;
			}
		}

		public string Identifier {
			get {
				return EnvModule.ModuleId;
			}
		}

		public string SourceFile {
			get {
				return "modules/mod_env.c";
			}
		}

		/// <summary>
		/// The dictionary is static, so all EnvModule instances read and write the same one. It
		/// stays empty until the first EnvModule is constructed.
		/// </summary>
		public static Dictionary<string, string> OverrideMap {
			get {
				return EnvModule.overrideMap;
			}
		}

		public Core.CachePolicyFlags Order {
			get {
				return Core.CachePolicyFlags.Normal;
			}
		}

		internal const string SetEnvDirective = "setenv";
		internal const string PassEnvDirective = "passenv";
		internal const string UnsetEnvDirective = "unsetenv";
		internal static readonly string ModuleId = "env_module";
		internal static readonly string DefaultValue = "-1";
		/// <summary>
		/// setenv uses TakeOneOrTwo while passenv and unsetenv use Iterate; all three share the
		/// same access and override settings.
		/// </summary>
		readonly Core.ApeOption[] directives = new[] {
			new Core.ApeOption("passenv", Core.ContentCategory.Iterate, Core.FileAccessFlags.All, EAllowOverride.FileInfo, "Passes environment variables from the shell"),
			new Core.ApeOption("setenv", Core.ContentCategory.TakeOneOrTwo, Core.FileAccessFlags.All, EAllowOverride.FileInfo, "Passes Sets environment variables"),
			new Core.ApeOption("unsetenv", Core.ContentCategory.Iterate, Core.FileAccessFlags.All, EAllowOverride.FileInfo, "Removes variables from the environment")
		};
		static readonly Dictionary<string, string> overrideMap = new Dictionary<string, string>();

		/// <summary>
		/// Writes go through the indexer rather than Add, so constructing a second EnvModule
		/// overwrites the same keys instead of throwing on duplicates. The two HotlinkModule keys
		/// map to the same value.
		/// </summary>
		public EnvModule() {
			EnvModule.overrideMap[k.aw.aen] = k.aw.aeh;
			EnvModule.overrideMap[k.aw.aeo] = k.aw.aeh;
			EnvModule.overrideMap[k.aw.aep] = k.eh.bbe;
			EnvModule.overrideMap[GzipModule.gzipName] = GzipModule.moduleName;
			EnvModule.overrideMap[LinkFreezeModule.ModuleFileName] = LinkFreezeModule.ModuleKey;
			EnvModule.overrideMap[HotlinkModule.SimpleModTag] = HotlinkModule.ModuleTag;
			EnvModule.overrideMap[HotlinkModule.ModTag] = HotlinkModule.ModuleTag;
			EnvModule.overrideMap["proxy-pass"] = a.oe.dfv;
			EnvModule.overrideMap[ExpiresModule.ExpiryDeltaKey] = ExpiresModule.moduleName;
			EnvModule.overrideMap[e.pg.dpf] = e.pg.dpe;
			EnvModule.overrideMap[DbdExecModule.ExecuteDirectiveName] = DbdExecModule.ModuleIdentifier;
		}

		/// <summary>
		/// The info argument is not used, so every call returns a fresh handler with an empty
		/// variable map.
		/// </summary>
		public Core.IPolicy __n82892fba2d6f95ba45330dec(Core.IUrlContext info) {
			return new EnvDirectiveHandler();
		}

		public override string ToString() {
			return EnvModule.ModuleId;
		}
	}

	internal sealed class EnvDirectiveHandler : ApeModules.LoggerBase, Core.IPolicy {
		public Dictionary<string, IPageOptions> Variables {
			get {
				return this.variables;
			}
		}

		/// <summary>
		/// The cast throws InvalidCastException when handler is not an EnvDirectiveHandler.
		/// </summary>
		public void CopyFrom(Core.IPolicy handler) {
			Http.ServerTools.ListOverlapping<string, IPageOptions>(((EnvDirectiveHandler) handler).Variables, this.variables);
		}

		public override string ToString() {
			return EnvModule.ModuleId;
		}
		readonly Dictionary<string, IPageOptions> variables = new Dictionary<string, IPageOptions>();
	}

	internal sealed class EnvVariable : IPageOptions {
		public bool Enabled {
			get {
				return this.enabled;
			}

			set {
				this.enabled = value;
			}
		}

		public string Name {
			get {
				return this.name;
			}

			set {
				this.name = EnvVariable.Sanitize(value);
			}
		}

		public string Value {
			get {
				return this.value;
			}

			set {
				this.value = value;
			}
		}

		/// <summary>
		/// Null and empty input both throw ArgumentNullException. Only leading spaces and tabs are
		/// trimmed; later ones, including trailing ones, become underscores, so "  MY VAR\t" yields
		/// "MY_VAR_". The check runs before trimming, so " " passes it and returns an empty string.
		/// </summary>
		public static string Sanitize(string text) {
			if (string.IsNullOrEmpty(text)) {
				throw new ArgumentNullException();
			} else {
				string result = text;
				char[] whitespace = new[] {
					' ',
					'\t'
				};
				result = result.TrimStart(whitespace);
				result = result.Replace(' ', '_').Replace('\t', '_');
				return result;
			}
		}
		string name;
		/// <summary>
		/// A variable whose value is never set reads as "-1".
		/// </summary>
		string value = EnvModule.DefaultValue;
		bool enabled;
	}
}
