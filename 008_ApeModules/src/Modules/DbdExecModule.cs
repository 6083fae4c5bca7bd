/*
 * Declares the dbd_exec_module as a module with a fixed class, a source-file name and no
 * directives. Each configuration it creates is a DbdExecContext, which carries no settings of its
 * own.
 */
using System;
using System.Collections.Generic;
using Core;
using Talvotra.Ape;

namespace Modules
{
    internal sealed class DbdExecModule : ApeModules.LoggerBase, Core.IRuleSet
    {
        #region Constant

        internal static readonly string ModuleIdentifier = "dbd_exec_module";

        internal static readonly string ExecuteDirectiveName = "dbd_execute";

        internal static readonly string RedirectVariableName = "REDIRECT_dbd_execute";

        #endregion

        #region Private fields

        /// <summary>
        /// Left empty, so the framework has no directive to route to this module; HandleDirective
        /// throws if it is called anyway.
        /// </summary>
        private readonly Core.ApeOption[] directiveRefArray = new Core.ApeOption[]
        { 
            //
            // Do not put any directives in there. The dbd_exec_module doesn't have any of them by authors design
            //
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
                return "modules/mod_dbd_exec.c";
            }
        }

        public Core.CachePolicyFlags Kind
        {
            get
            {
                return Core.CachePolicyFlags.MODULE_CLASS_2;
            }
        }

        /// <summary>
        /// The stage is ignored; every call returns a new DbdExecContext.
        /// </summary>
        public Core.IPolicy CreateConfiguration(Core.IUrlContext stage)
        {
            return new DbdExecContext();
        }

        /// <summary>
        /// Any call throws NotSupportedException, because the directive table above lists nothing
        /// this module could accept.
        /// </summary>
        public bool HandleDirective(Core.IUrlContext stage, Core.IPolicy modConfig, string cmd, List<string> rest, ELimit limit)
        {
            throw new NotSupportedException("This module doesn't have directives");
        }

        public override string ToString()
        {
            return ModuleIdentifier;
        }

        #endregion
    }

    /// <summary>
    /// Configuration object for this module; it holds no fields, so CopyFrom has nothing to copy.
    /// </summary>
    internal sealed class DbdExecContext : ApeModules.LoggerBase, Core.IPolicy
    {
        #region Implement Core.IPolicy

        public string BuildConfigString(bool pretty)
        {
            throw new NotImplementedException();
        }

        public void CopyFrom(Core.IPolicy modConf)
        {
        }

        public override string ToString()
        {
            return DbdExecModule.ModuleIdentifier;
        }

        #endregion
    }
}
