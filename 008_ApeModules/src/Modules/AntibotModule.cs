/*
 * Registers the AntibotEngine, AntibotDebug, AntibotCond and AntibotRule directives, and turns
 * each configuration line into state on an AntibotContext. Build gives every URL context its own
 * empty AntibotContext, and HandleDirective then receives that object as handler. HandleDirective
 * returns false for any line it cannot use. Conditions become ConditionRule objects that wait in
 * the context until the next rule line, which is parsed into an AntibotRule and activated before
 * it is added.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Talvotra.Ape;

namespace Modules
{
    class AntibotModule : ApeModules.LoggerBase, Core.IRuleSet
    {
        internal const string ModuleName = "antibot_module";
        internal const string ModuleSymbolName = "mod_antibot";
        internal const string DebugHashesHeader = "X-Antibot-Debug-Hashes";
        private Core.ApeOption[] mDirectives = {
            new Core.ApeOption("AntibotEngine", Core.ContentCategory.Flag, Core.FileAccessFlags.All, EAllowOverride.FileInfo, "Turns the antibot rules on or off"),
            new Core.ApeOption("AntibotDebug", Core.ContentCategory.Flag, Core.FileAccessFlags.All, EAllowOverride.FileInfo, "Adds the X-Antibot-Debug-Hashes header"),
            new Core.ApeOption("AntibotCond", Core.ContentCategory.RawArgs, Core.FileAccessFlags.All, EAllowOverride.FileInfo, "Condition of the next rule: TestString CondPattern [flags]"),
            new Core.ApeOption("AntibotRule", Core.ContentCategory.RawArgs, Core.FileAccessFlags.All, EAllowOverride.FileInfo, "Key pattern, hit count, period [timeout=..., action=..., nc, l]"),
        };

        public Core.ApeOption[] Directives
        {
            get
            {
                return mDirectives;
            }
        }

        string Core.IRuleSet.ModuleName
        {
            get
            {
                return "antibot_module";
            }
        }

        public string SourceFile
        {
            get
            {
                return "mudules/mod_antibot.c";
            }
        }

        public Core.CachePolicyFlags Kind
        {
            get
            {
                return Core.CachePolicyFlags.CUSTOM_MOD;
            }
        }

        public Core.IPolicy Build(Core.IUrlContext owner)
        {
            return new AntibotContext();
        }

        /// <summary>
        /// The switch compares lower-case directive names. Any other name, a handler that is not an
        /// AntibotContext, or a value other than on or off returns false.
        /// </summary>
        public bool HandleDirective(Core.IUrlContext owner, Core.IPolicy handler, string directive, List<string> pars, ELimit where)
        {
            AntibotContext config = handler as AntibotContext;
            if (config == null)
            {
                return false;
            }

            switch (directive)
            {
                case "antibotengine":
                    // pars[0] is read without a count check, so at least one argument must be
                    // present. Only on and off, in any letter case, are accepted.
                    switch (pars[0].ToLowerInvariant())
                    {
                        case "on":
                            config.BanEnginge = true;
                            return true;

                        case "off":
                            config.BanEnginge = false;
                            return true;
                    }
                    return false;

                case "antibotdebug":
                    switch (pars[0].ToLowerInvariant())
                    {
                        case "on":
                            config.BanDebug = true;
                            return true;

                        case "off":
                            config.BanDebug = false;
                            return true;
                    }
                    return false;

                case "antibotcond":
                    {
                        // A backslash followed by a space becomes \x20, which a .NET regular
                        // expression reads as a space.
                        string line = pars[0].Replace("\\ ", "\\x20");
                        if (Http.DirectivePatterns.AntibotCondCheck.IsMatch(line))
                        {
                            GroupCollection groups = Http.DirectivePatterns.AntibotCondParser.Match(line).Groups;
                            // The flags group is optional; an empty string gives no flags.
                            ConditionRule cond = new ConditionRule(groups[1].Value, groups[2].Value, groups[3].Success ? groups[3].Value : "");
                            // ParseFlags must run before the condition is used, because it creates
                            // the matcher that Evaluate relies on.
                            if (cond.ParseFlags())
                            {
                                config.AddCondition(cond);
                                return true;
                            }
                        }
                        return false;
                    }

                case "antibotrule":
                    {
                        string line = pars[0].Replace("\\ ", "\\x20");
                        if (Http.DirectivePatterns.AntibotRuleParser.IsMatch(line))
                        {
                            GroupCollection groups = Http.DirectivePatterns.AntibotRuleParser.Match(line).Groups;
                            // The constructor parses the count with int.Parse and the period with
                            // ParseTimeSpan, so a malformed number or period throws instead of
                            // returning false.
                            AntibotRule rule = new AntibotRule(groups[1].Value, groups[2].Value, groups[3].Value, groups[4].Value);
                            // Activate rejects unknown options and invalid key patterns. Only an
                            // activated rule takes the pending conditions.
                            if (rule.Activate())
                            {
                                config.AddRule(rule);
                                return true;
                            }
                        }
                        return false;
                    }
            }

            return false;
        }
    }
}
