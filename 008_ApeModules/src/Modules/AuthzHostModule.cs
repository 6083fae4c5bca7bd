/*
 * Registers the authz_host_module with the module framework. Through IRuleSet it reports its
 * directive table, name, source file and a fixed module class, and it creates a new AccessRules
 * object for each configuration. The private helper turns the arguments of an allow or deny
 * directive into AccessRule entries. It requires a leading 'from' token, parses each later token
 * under the directive's limit, and logs an error through the held ApeCore and stops at the first
 * token that fails to parse.
 */
using System;
using System.Collections.Generic;
using Core;
using Talvotra.Ape;

namespace Modules
{
    internal class AuthzHostModule : Core.IRuleSet
    {
        #region Protected fields

        protected static readonly char[] Separators = new char[] { ' ', '\t' };
        /// <summary>
        /// Module class reported by Kind; as a const, every instance reports the same value.
        /// </summary>
        private const Core.CachePolicyFlags apeModuleType = Core.CachePolicyFlags.MODULE_CLASS_3;

        #endregion

        #region Private fields

        private readonly Core.ApeOption[] directiveRefArray;
        private readonly string sourceFile;
        private ApeCore apeCore;

        #endregion

        #region Public constant

        /// <summary>
        /// Both ModuleName and ToString return this value, so the name in logs matches the
        /// registered name.
        /// </summary>
        public static readonly string ModuleIdentifier = "authz_host_module";

        #endregion

        #region Implement Core.IRuleSet

        public Core.ApeOption[] Directives
        {
            get
            {
                return directiveRefArray;
            }
        }

        public string ModuleName
        {
            get
            {
                return ModuleIdentifier;
            }
        }

        public string SourceFile
        {
            get
            {
                return sourceFile;
            }
        }

        public Core.CachePolicyFlags Kind
        {
            get
            {
                return apeModuleType;
            }
        }

        public override string ToString()
        {
            return ModuleIdentifier;
        }

        #endregion

        /// <summary>
        /// The stage is ignored, and each call returns a new AccessRules, so each configuration
        /// starts with its own rule list.
        /// </summary>
        public Core.IPolicy CreateConfiguration(Core.IUrlContext stage)
        {
            return new AccessRules();
        }

        //Parses the space-delimited list of hosts passed in after the allow or deny arguments
        private bool AllowDenyHelper(List<string> hostSpec, string hostSpecName, List<AccessRule> dirConfig, ELimit dirLimit)
        {
            // Sized one less than the token count to hold everything after the 'from' token; for
            // ["from", "a", "b"] it holds "a" and "b". An empty list gives size -1, which throws
            // OverflowException before the 'from' check runs.
            string[] stringArray = new string[hostSpec.Count - 1];
            // Any first token that starts with 'from', in any letter case, passes; otherwise
            // nothing is added and false is returned.
            if (hostSpec[0].StartsWith("from", StringComparison.OrdinalIgnoreCase))
            {
                hostSpec.CopyTo(1, stringArray, 0, stringArray.Length);
            }
            else
            {
                apeCore.Log(ELogLevel.error, this, "deny and allow must be followed by 'from'", new object[0]);
                return false;
            }
            // Tokens are parsed in order. When a token fails, the rules already added for earlier
            // tokens stay in dirConfig and false is returned.
            foreach (string requirementString in stringArray)
            {
                AccessRule authzHostRequirement = new AccessRule();
                if (authzHostRequirement.Parse(requirementString, dirLimit))
                {
                    dirConfig.Add(authzHostRequirement);
                }
                else
                {
                    apeCore.Log(ELogLevel.error, this, "unkown rule for {0} directive: {1}", new object[] { hostSpecName, requirementString });
                    return false;
                }
            }
            return true;
        }
    }
}
