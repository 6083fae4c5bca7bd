/*
 * Shows the minimal shape of a module. ExampleModule publishes one directive entry and creates an
 * ExampleContext for each configuration. It accepts that directive by name in HandleDirective
 * without storing anything. ExampleContext holds no settings. HandleDirective and CopyFrom cast
 * the policy they receive to ExampleContext, so they must only receive objects that this module's
 * CreateConfiguration produced.
 */
using System;
using System.Collections.Generic;
using Core;
using Talvotra.Ape;

namespace Modules
{
    internal sealed class ExampleModule : ApeModules.LoggerBase, Core.IRuleSet
    {
        #region Constant

        internal static readonly string ModuleIdentifier = "example_module";

        /// <summary>
        /// Declared const, unlike ModuleIdentifier, because a case label in HandleDirective must be
        /// a compile-time constant.
        /// </summary>
        internal const string ExampleDirectiveName = "exampledirective";

        #endregion

        #region Private fields

        /// <summary>
        /// The single entry gives the directive's name, argument kind, allowed scope, override
        /// class and help text.
        /// </summary>
        private readonly Core.ApeOption[] directiveRefArray = new Core.ApeOption[]
        { 
            //
            // Adds dummy directive
            //
            new Core.ApeOption(ExampleDirectiveName, Core.ContentCategory.TAKE1, Core.FileAccessFlags.GLOBAL_ONLY, EAllowOverride.AUTH_CONFIG, "Dummy directive")
        };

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
                return "modules/mod_example.c";
            }
        }

        public Core.CachePolicyFlags Kind
        {
            get
            {
                return Core.CachePolicyFlags.MODULE_CLASS_1;
            }
        }

        public Core.IPolicy CreateConfiguration(Core.IUrlContext stage)
        {
            return new ExampleContext();
        }

        public bool HandleDirective(Core.IUrlContext stage, Core.IPolicy modConfig, string cmd, List<string> rest, ELimit limit)
        {
            // The cast throws InvalidCastException if modConfig did not come from this module's
            // CreateConfiguration.
            ExampleContext conf = (ExampleContext)modConfig;

            // A C# string switch compares names ordinally and case-sensitively. The example
            // directive is accepted without changing conf; any other name, including a different
            // casing, returns false.
            switch (cmd)
            {
                case ExampleDirectiveName:

                    return true;
            }
            return false;
        }

        public override string ToString()
        {
            return ModuleIdentifier;
        }

        #endregion
    }

    internal sealed class ExampleContext : ApeModules.LoggerBase, Core.IPolicy
    {
        #region Implement Core.IPolicy

        /// <summary>
        /// Any direct request call on this configuration throws NotSupportedException.
        /// </summary>
        public Core.Verdict ProcessRequest(IRequestContext core)
        {
            throw new NotSupportedException();
        }

        public string BuildConfigString(bool pretty)
        {
            throw new NotImplementedException();
        }

        public void CopyFrom(Core.IPolicy modConf)
        {
            ExampleContext modSrc = (ExampleContext)modConf;
        }

        public override string ToString()
        {
            return ExampleModule.ModuleIdentifier;
        }

        #endregion
    }
}
