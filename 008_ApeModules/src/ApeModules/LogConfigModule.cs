/*
 * Implements the LogFormat, CustomLog and TransferLog directives and writes request log lines.
 * AppInfo is the rule set: Build gives each context a fresh LogConfig, and HandleDirective turns
 * each directive into a named LogSettings entry in that config's dictionary. Entries with an empty
 * Path are formats, kept only so a nickname can be looked up later. Entries with a Path are log
 * targets, stored under generated names so that several can coexist. At the end of a request,
 * LogConfig.Evaluate renders each target's format through its own template table, and
 * LogSettings.Apply filters the line by its env label and queues it for its file.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Core;
using Http;
using Talvotra.Ape;

namespace ApeModules
{
    /// <summary>
    /// Rule set registered under moduleId; it parses directives into the LogConfig that Build
    /// returns.
    /// </summary>
    internal sealed class AppInfo : LoggerBase, IRuleSet
    {
        /// <summary>
        /// LogFormat format [nickname] (without one, the format of TransferLog); CustomLog file
        /// format|nickname [env=[!]name]; TransferLog file (the last LogFormat without nickname, or
        /// the common format).
        /// </summary>
        public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit)
        {
            // The policy must be the LogConfig made by Build, or the cast throws.
            LogConfig config = (LogConfig)policy;
            IDirective entry;
            switch (directive)
            {
                case LogFormatDirective:
                    // LogFormat stores the format under its nickname. With no nickname it goes
                    // under the transferlog key, which is where TransferLog looks. A repeated
                    // nickname replaces the earlier entry. The entry keeps an empty Path, so
                    // Evaluate never writes it.
                    config.AddEntry(arguments.Count > 1 ? arguments[1] : TransferLogDirective).Format = arguments[0];
                    return true;
                case CustomLogDirective:
                    if (arguments.Count < 2) return false;
                    // If the second argument names a known format, a copy of that entry becomes
                    // the new log target; otherwise the argument itself is the format string.
                    // Example: after LogFormat "%h %u" short, CustomLog logs/a short copies the
                    // short entry, while CustomLog logs/a "%h" makes a new entry with format %h.
                    if (config.FindEntry(arguments[1]) != null)
                    {
                        // GenerateName also records the name, so GeneratedName fetches the copy
                        // just made.
                        config.CopyEntry(arguments[1], config.GenerateName());
                        entry = config.FindEntry(config.GeneratedName);
                    }
                    else
                    {
                        entry = config.AddEntry(config.GenerateName());
                        entry.Format = arguments[1];
                    }
                    // Only an env= third argument counts. The text after the four-character
                    // prefix, including any leading !, becomes the Label. A bare env= gives an
                    // empty Label, which Apply ignores but Describe still prints as env=.
                    if (arguments.Count > 2 && arguments[2].StartsWith("env=", StringComparison.OrdinalIgnoreCase)) entry.Label = arguments[2].Substring(4);
                    break;
                case TransferLogDirective:
                    // Reuses the last LogFormat without a nickname, or falls back to the Common
                    // Log Format.
                    if (config.FindEntry(TransferLogDirective) != null)
                    {
                        config.CopyEntry(TransferLogDirective, config.GenerateName());
                        entry = config.FindEntry(config.GeneratedName);
                    }
                    else
                    {
                        entry = config.AddEntry(config.GenerateName());
                        entry.Format = CommonFormat;
                    }
                    break;
                default:
                    return false;
            }
            // Only CustomLog and TransferLog reach here. arguments[0] is the log file, resolved
            // against the context, and a non-empty Path marks the entry as a log target.
            entry.Path = context.Resolve(arguments[0]);
            return true;
        }

        /// <summary>
        /// Common Log Format, used by TransferLog when no unnamed LogFormat was given.
        /// </summary>
        const string CommonFormat = "%h %l %u %t \"%r\" %>s %b";
        internal const string CustomLogDirective = "customlog";
        internal const string TransferLogDirective = "transferlog";
        internal const string LogFormatDirective = "logformat";
        
        internal static readonly string moduleId = "log_config_module";
        // Obfuscated string holder: blank placeholder for a hidden string.
        internal static readonly string ark = "";
        /// <summary>
        /// CustomLog takes two arguments, LogFormat one or more and TransferLog one; each is
        /// registered under the same lowercase constant that HandleDirective compares against.
        /// </summary>
        readonly ApeOption[] directives_ = new ApeOption[]{
           new ApeOption(CustomLogDirective, ContentCategory.TAKE2, FileAccessFlags.Always, EAllowOverride.FileInfo, "Specifies the file name and format of log file"),
           new ApeOption(LogFormatDirective, ContentCategory.TAKE1orMORE, FileAccessFlags.Always, EAllowOverride.FileInfo, "Sets the format for the log file"),
           new ApeOption(TransferLogDirective, ContentCategory.TAKE1, FileAccessFlags.Always, EAllowOverride.FileInfo, "Defines the location of the log file"),
        };

        public ApeOption[] Directives
        {
            get { return directives_; }
        }

        public string ModuleName
        {
            get { return moduleId; }
        }

        public string SourceFile
        {
            get { return @"modules/mod_log_config.c"; }
        }

        public CachePolicyFlags Kind
        {
            get {
                return CachePolicyFlags.LogConfigModule;
            }
        }

        public override string ToString()
        {
            return moduleId;
        }

        /// <summary>
        /// Every context gets a new, empty LogConfig with its own format table.
        /// </summary>
        public IPolicy Build(IUrlContext context)
        {
            // The byte counts of the log formats come from logio_module when it is loaded.
            context.Find(Modules.LogIoModule.ModuleName);
            return new LogConfig();
        }
    }

    /// <summary>
    /// One named entry of a LogConfig: either a format alone (empty Path) or a log target with a
    /// file, format, buffering flag and optional env label.
    /// </summary>
    internal sealed class LogSettings : IDirective
    {
        string path_ = String.Empty;
        string format_ = String.Empty;
        bool isBuffered_ = false;
        /// <summary>
        /// Null means no label. Describe tells null from empty, while Apply treats both as no
        /// filter.
        /// </summary>
        string label_ = null;


        public string Path
        {
            get { return path_; }
            set { path_ = value; }
        }

        public string Format
        {
            get { return format_; }
            set { format_ = value; }
        }

        public bool IsBuffered
        {
            get { return isBuffered_; }
            set { isBuffered_ = value; }
        }

        public string Label
        {
            get { return label_; }
            set { label_ = value; }
        }

        public IDirective Clone()
        {
            // MemberwiseClone is enough because every field is a string or bool, so later setters
            // on the copy never change the source entry.
            return (IDirective)MemberwiseClone();
        }

        /// <summary>
        /// Queues the line for the log file, when the request has (or, with "!", lacks) the
        /// environment variable the Label names.
        /// </summary>
        public void Apply(string value, IRequestContext context)
        {
            // With Label "!bot", negate is true and the name looked up is bot; if bot is set, has
            // equals negate and the line is dropped. With Label bot, the line is dropped when bot
            // is absent.
            if (!string.IsNullOrEmpty(label_))
            {
                bool negate = label_[0] == '!';
                // Needs the concrete Ape.Web.RequestContext, whose Store is checked for the named
                // variable.
                bool has = ((Ape.Web.RequestContext)context).Store.Has(negate ? label_.Substring(1) : label_);
                if (has == negate) return;
            }
            // The rendered line is passed as the argument of a "{0}" format, not as the format
            // itself.
            Ape.Web.ApeModuleHost.Instance.Services.Write(path_, isBuffered_, null, "{0}", value);
        }
    }

    /// <summary>
    /// Per-context log configuration: entries keyed by nickname or generated name, plus the
    /// template table that renders them.
    /// </summary>
    internal sealed class LogConfig : LoggerBase, IPolicy
    {
        public void Attach(Core.IPolicy parent)
        {
            // Hands the parent's entries and this config's entries to ServerTools.ListOverlapping;
            // the parent must also be a LogConfig.
            ServerTools.ListOverlapping(((LogConfig)parent).entries_, entries_);
        }

        public string Describe(bool html)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Entries with an empty Path print as LogFormat lines with their key as the nickname.
            // All others, TransferLog targets included, print as CustomLog lines.
            foreach (KeyValuePair<string, IDirective> pair in entries_)
            {
                if (pair.Value.Path.Length == 0)
                    sb.AppendFormat("LogFormat \"{0}\" {1}", pair.Value.Format, pair.Key).AppendLine();
                else
                    sb.AppendFormat("CustomLog {0} \"{1}\"{2}", pair.Value.Path, pair.Value.Format, pair.Value.Label == null ? "" : " env=" + pair.Value.Label).AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes one line in the format of each CustomLog/TransferLog at the end of the request.
        /// </summary>
        public Core.Verdict Evaluate(Core.IRequestContext context)
        {
            foreach (IDirective entry in entries_.Values)
            {
                // Format-only entries are skipped. Each target renders its format afresh for this
                // request, and Apply then decides based on the env label.
                if (entry.Path.Length > 0) entry.Apply(formatTable_.RenderTemplate(entry.Format, context), context);
            }
            // Logging never stops the request.
            return Verdict.Continue;
        }
        readonly Dictionary<string, IDirective> entries_ = new Dictionary<string, IDirective>();
		/// <summary>
		/// Name last returned by GenerateName, read back through GeneratedName right after a copy.
		/// </summary>
		string generatedName_;

		readonly TemplateProcessor formatTable_;

        public LogConfig()
        {
            // Each LogConfig builds its own table rather than sharing one.
            formatTable_ = BuildFormatTable();
        }

        public string GeneratedName
        {
            get { return generatedName_; }
        }

        public Dictionary<string, IDirective> Entries
        {
            get { return entries_; }
        }

		[Obsolete]
		public static TemplateProcessor BuildFormatTable()
		{
			// Formatters and Handlers are separate maps keyed by letter, so one letter (t, P, p)
			// can have a different resolver in each. v and V both map to ServerName.
			TemplateProcessor table=new TemplateProcessor();
			table.Formatters['a'] = new RequestResolver(RequestFormatter.RemoteIPAddress);
			table.Formatters['A'] = new RequestResolver(RequestFormatter.LocalIPAddress);
			table.Formatters['D'] = new RequestResolver(RequestFormatter.ExecutionTimeInMicroseconds);
			table.Formatters['f'] = new RequestResolver(RequestFormatter.Filename);
			table.Formatters['h'] = new RequestResolver(RequestFormatter.RemoteHost);
			table.Formatters['H'] = new RequestResolver(RequestFormatter.ProtocolOfTheRequest);
			table.Formatters['m'] = new RequestResolver(RequestFormatter.RequestMethod);
			table.Formatters['p'] = new RequestResolver(RequestFormatter.ServerPort);
			table.Formatters['P'] = new RequestResolver(RequestFormatter.ProcessIDAndThreadID);
			table.Formatters['q'] = new RequestResolver(RequestFormatter.QueryString);
			table.Formatters['r'] = new RequestResolver(RequestFormatter.FormatRaw);
			table.Formatters['s'] = new RequestResolver(RequestFormatter.RedirectedStatus);
			table.Formatters['t'] = new RequestResolver(RequestFormatter.ExecutionTimeInSecondFrac);
			table.Formatters['T'] = new RequestResolver(RequestFormatter.ExecutionTimeInSeconds);
			table.Formatters['u'] = new RequestResolver(RequestFormatter.RemoteUser);
			table.Formatters['U'] = new RequestResolver(RequestFormatter.RequestURLPath);
			table.Formatters['v'] = new RequestResolver(RequestFormatter.ServerName);
			table.Formatters['V'] = new RequestResolver(RequestFormatter.ServerName);
			table.Formatters['X'] = new RequestResolver(RequestFormatter.FormatDash);
			table.Formatters['B'] = new RequestResolver(RequestFormatter.FormatUnflagged);
			table.Formatters['b'] = new RequestResolver(RequestFormatter.FormatFlagged);
			table.Formatters['I'] = new RequestResolver(RequestFormatter.FormatDefault);
			table.Formatters['O'] = new RequestResolver(RequestFormatter.FormatAlternate);
			table.Handlers['C'] = new VariableResolver(RequestFormatter.ServerName);
			table.Handlers['e'] = new VariableResolver(RequestFormatter.ExecutionTimeInSecondFrac);
            table.Handlers['i'] = new VariableResolver(RequestFormatter.RequestURLPath);
			table.Handlers['n'] = new VariableResolver(RequestFormatter.RemoteUser);
			table.Handlers['o'] = new VariableResolver(RequestFormatter.ExecutionTimeInSeconds);
			table.Handlers['P'] = new VariableResolver(RequestFormatter.FormatAlternate);
			table.Handlers['t'] = new VariableResolver(RequestFormatter.FormatDefault);
			table.Handlers['p'] = new VariableResolver(RequestFormatter.FormatDash);
			return table;
		}

        public string GenerateName()
        {
			// The name is the current entry count plus a fixed suffix, taken before the new entry
			// is added. With two entries the name starts with 2; adding it makes the count 3, so
			// the next call gives a different name.
			return generatedName_=string.Concat(entries_.Count, "_Mississippi");
        }

        public IDirective FindEntry(string name)
        {
            // Returns null for an unknown name, where the dictionary indexer would throw.
            if (!entries_.ContainsKey(name))
                return null;
            return entries_[name];
        }

        public IDirective AddEntry(string name)
        {
            IDirective lf = new LogSettings();
            // The indexer replaces any entry already under this name, leaving the count unchanged.
            entries_[name] = lf;
            return lf;
        }

        public void CopyEntry(string src_name, string name)
        {
            // The source name must exist, or the indexer throws KeyNotFoundException.
            entries_[name] = entries_[src_name].Clone();
        }

        public override string ToString()
        {
            return AppInfo.moduleId;
        }
    }
}
