/*
 * Declares the dbd_exec_module. It offers no directives, and Build returns a new DbdExecContext
 * each time. That policy runs the statement named by the dbd_execute or REDIRECT_dbd_execute
 * request variable. The two variable names are kept here for it.
 */
using System;
using System.Collections.Generic;

using Talvotra.Ape;

using Core;

namespace ApeModules {
    internal sealed class DbdExecModule : LoggerBase, IRuleSet {
        public override string ToString() {
            return ModuleName;
        }

        public ApeOption[] Directives {
            get {
                return mDirectives;
            }
        }

        string IRuleSet.ModuleName {
            get {
                return ModuleName;
            }
        }

        public string SourceFile {
            get {
                return "modules/mod_dbd_exec.c";
            }
        }

        public CachePolicyFlags Kind {
            get {
                return (CachePolicyFlags)1;
            }
        }

        public IPolicy Build(IUrlContext ctx) {
            return new DbdExecContext();
        }

        public bool HandleDirective(IUrlContext ctx, IPolicy current, string directive, List<string> args, ELimit limitAllowOverride) {
            // Directives is empty, so any directive routed here is rejected with
            // NotSupportedException.
            throw new NotSupportedException("This module doesn't have directives");
        }

        private readonly ApeOption[] mDirectives = new ApeOption[0];

        internal static readonly string ModuleName = "dbd_exec_module";
        internal static readonly string ExecuteName = "dbd_execute";
        /// <summary>
        /// DbdExecContext reads this name only when dbd_execute is absent from the request store.
        /// </summary>
        internal static readonly string RedirectExecuteName = "REDIRECT_dbd_execute";
    }
}
