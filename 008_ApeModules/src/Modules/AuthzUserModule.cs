/*
 * Registers a rule set with one flag directive, AuthzUserAuthoritative, and keeps its value in an
 * AuthzUserConfig created by __n82892fba2d6f95ba45330dec. HandleDirective parses the On/Off
 * argument into that config. CopyFrom carries a parent's value into a child config, and
 * ToConfigString writes the value back out as a directive line.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Talvotra.Ape;
using Core;
using Http;

namespace Modules
{
	internal class AuthzUserModule : Core.IRuleSet
	{
		private const Core.CachePolicyFlags Category = Core.CachePolicyFlags.Authorization;
		private readonly string srcFile;

		public AuthzUserModule()
		{
			srcFile = "modules/mod_authz_user.c";
		}
		public static string ModuleName = "authz_user_module";
		private static readonly string _USER = "user";
		private static readonly string _VALID_USER = "valid-user";

		public Core.ApeOption[] Directives
		{
			get { return directives; }
		}

		public string Name
		{
			get { return ModuleName; }
		}

		public string SourceFile
		{
			get { return srcFile; }
		}

		public Core.CachePolicyFlags Flags
		{
			get { return Category; }
		}

		/// <summary>
		/// The single directive is a FLAG option, allowed in directory context under the OR_AUTHCFG
		/// override class.
		/// </summary>
		private readonly Core.ApeOption[] directives = new Core.ApeOption[]
		{
new Core.ApeOption("AuthzUserAuthoritative", Core.ContentCategory.FLAG, Core.FileAccessFlags.DIR, 
EAllowOverride.OR_AUTHCFG, @"Sets whether authorization will be passed on to lower level modules")
 		};

		/// <summary>
		/// Module name
		/// </summary>
		public override string ToString()
		{
			return ModuleName;
		}

		public Core.IPolicy __n82892fba2d6f95ba45330dec(Core.IUrlContext d)
		{
			return new AuthzUserConfig();
		}
		public bool HandleDirective(Core.IUrlContext d, Core.IPolicy c, string cmd, List<string> args, ELimit limitType)
		{
			AuthzUserConfig config = c as AuthzUserConfig;
			switch (cmd)
			{
				// Only the lowercase directive name is matched here. The argument is lowercased
				// below, so On, ON and on all set true, and any word other than on or off returns
				// false and leaves the config unchanged.
				case "authzuserauthoritative":
					{
						switch (args[0].ToLowerInvariant())
						{
							case "on":
								config.Authoritative = true;
								return true;
							case "off":
								config.Authoritative = false;
								return true;
							default:
								return false;
						}
					}
				default:
					return false;
			}
		}
		#region Configurations

		internal class AuthzUserConfig : Core.IPolicy
		{
			public bool Authoritative
			{
				get { return _authoritative.efm; }
				set { _authoritative.Value = value; }
			}
			public override string ToString()
			{
				return ModuleName;
			}
			public void CopyFrom(Core.IPolicy basec)
			{
				AuthzUserConfig @base = basec as AuthzUserConfig;
				// A policy of another type is ignored, leaving this config's value as it was.
				if (@base == null)
				{
					return;
				}
				@_authoritative.CopyFrom(@base._authoritative);
			}
			public string ToConfigString(bool compact)
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendFormat("AuthzUserAuthoritative {0}", Authoritative ? "On" : "Off").AppendLine();
				return sb.ToString();
			}

			/// <summary>
			/// It starts as true, so a config never given the directive reports Authoritative as
			/// on.
			/// </summary>
			Http.BoolBox _authoritative = new Http.BoolBox(true);
		}
		#endregion
	}
}
