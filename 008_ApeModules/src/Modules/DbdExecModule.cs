using System;
using System.Collections.Generic;
using f;
using Talvotra.Ape;

namespace Modules
{
    /// <summary>
    /// Declares the database-execute module. The server refers to it by ModuleIdentifier and the
    /// redirect variable name.
    /// </summary>
    internal sealed class DbdExecModule : ModuleBase, HotlinkModuleBase
    {
        #region Constant

        internal static readonly string ModuleIdentifier = "dbd_exec_module";

        internal static readonly string ExecuteDirectiveName = "dbd_execute";

        internal static readonly string RedirectVariableName = "REDIRECT_dbd_execute";

        #endregion

        #region Private fields

        /// <summary>
        /// Must stay empty. HandleDirective throws for any call, so a declared directive would fail
        /// when parsed.
        /// </summary>
        private readonly DirectiveInfo[] directiveRefArray = new DirectiveInfo[]
        { 
            //
            // Do not put any directives in there. The dbd_exec_module doesn't have any of them by authors design
            //
        };

        #endregion

        #region Implement HotlinkModuleBase

        public DirectiveInfo[] Directives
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

        public ModuleCategory Kind
        {
            get
            {
                return ModuleCategory.MODULE_CLASS_2;
            }
        }

        public IHandler CreateConfiguration(HttpContextInfo stage)
        {
            return new DbdExecContext();
        }

        public bool HandleDirective(HttpContextInfo stage, IHandler modConfig, string cmd, List<string> rest, ELimit limit)
        {
            // Never reached while Directives is empty.
            throw new NotSupportedException("This module doesn't have directives");
        }

        public override string ToString()
        {
            return ModuleIdentifier;
        }

        #endregion
    }

    /// <summary>
    /// Configuration without state. CopyFrom has nothing to copy, and building config text is not
    /// supported.
    /// </summary>
    internal sealed class DbdExecContext : ModuleBase, IHandler
    {
        #region Implement IHandler

        public string BuildConfigString(bool pretty)
        {
            throw new NotImplementedException();
        }

        public void CopyFrom(IHandler modConf)
        {
        }

        public override string ToString()
        {
            return DbdExecModule.ModuleIdentifier;
        }

        #endregion
    }
}
