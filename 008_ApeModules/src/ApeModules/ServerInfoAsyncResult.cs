/*
 * Builds the server-info HTML page for one request and writes it to the response. The constructor
 * takes the RequestContext stored in the HttpContext items and throws without it. Execute walks
 * each module in the registry of the request's primary configuration block. It gathers a module
 * table, a per-event pipeline, each module's configured directives via Describe, and hidden detail
 * blocks, then fills these into a page template and signals completion. The nested
 * ServerInfoModule supplies the AddModuleInfo directive, and Execute appends its texts to the
 * details of the matching module.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;

using Ape.Web;
using App.Errors;
using Balancer;
using Core;
using Http;

namespace ApeModules
{
    /// <summary>
    /// Server-info response state.
    /// </summary>
    internal sealed partial class ServerInfoAsyncResult : HandlerBase
    {
        /// <summary>
        /// The as cast yields null when the item exists but is not a RequestContext, so a wrong
        /// type and a missing key both end in the exception below.
        /// </summary>
        public ServerInfoAsyncResult(HttpContext context, AsyncCallback cb) : base(cb)
        {
            _context = context;
            if (context.Items.Contains(EnvironmentKeys.RequestContextKey))
                _requestContext = context.Items[EnvironmentKeys.RequestContextKey] as RequestContext;

            if (_requestContext == null)
                throw new ApeRuntimeException("Unable to get request context");
        }

    public override string ToString()
    {
        return InfoModuleName;
    }
        
        
        /// <summary>
        /// Keys arrive in ascending bit order from the sorted dictionary. The enum name loses
        /// "Request", so PreSendRequestContent is labelled PreSendContent. Only the label End gets
        /// the template without the trailing arrow.
        /// </summary>
        private static string FormatHandlers(IEnumerable<KeyValuePair<int, string>> handlers)
        {
            var sb = new StringBuilder();
            foreach (var kvp in handlers)
            {
                string label = ((CachePolicyFlags)kvp.Key).ToString();
                label = label.Replace("Request", "");

                var fmt = label == "End"? PipelineTemplate : PipelineLinkTemplate;
                sb.AppendFormat(fmt, label, kvp.Value);
            }
            return sb.ToString();
        }

        /// <summary>
        /// A module with no policy in this block adds nothing to the configuration section. Only
        /// NotImplementedException from Describe is caught. Execute passes the source file as
        /// directives, so DbdAuthModule yields "# modules/mod_authn_dbd.c" followed by its
        /// directive lines.
        /// </summary>
        private static string GetModuleInfoHtml(string name, string directives, IUrlContext module, bool addHtml)
        {
            IPolicy accessor = module.GetNode(name);
            if (accessor == null)
                return String.Empty;

            string info;

            try
            {
                info = accessor.Describe(addHtml);
            }
            catch(NotImplementedException)
            {
                info = "# Exception\n";
            }
            if (String.IsNullOrEmpty(info))
                info = "# This module doesn't have directives\n";

            return String.Format("# {0}\n{1}\n", directives, info);
        }

        /// <summary>
        /// string.Replace substitutes every occurrence of the "&lt;% name %&gt;" marker.
        /// </summary>
        private static string FormatDirectivesModal(string originalHtml, string directives, string modname)
        {
            originalHtml = originalHtml.Replace("<% " + directives + " %>", modname);
            return originalHtml;
        }
        
        /// <summary>
        /// The page: each loaded module with its source file, the request events it works in,
        /// the merged configuration of this request and each module's directives.
        /// </summary>
        public override void Execute()
        {
            // The primary block supplies both the module registry and the per-module policies
            // whose Describe output fills the configuration section.
            ConfigBlock block = _requestContext.Primary;
            RequestContext2 registry = block.GetProvider();
            var modules = new StringBuilder();
            var config = new StringBuilder();
            var details = new StringBuilder();
            var pipeline = new SortedDictionary<int, string>();
            // Null when the block has no info_module policy, in which case no module gets an
            // example section.
            ServerInfoModule.ModuleInfo added = block.GetNode(InfoModuleName) as ServerInfoModule.ModuleInfo;
            for (int i = 0; i < registry.ItemCount; i++)
            {
                IRuleSet module = registry.GetItem(i);
                var rows = new StringBuilder();
                foreach (ApeOption option in module.Directives)
                    rows.AppendFormat(DirectiveRowTemplate, option.Name, option.Scope, option.Kind);
                modules.AppendFormat(KeyValueRowTemplate, module.ModuleName, module.SourceFile);
                details.AppendFormat(ModuleInfoTemplate, module.ModuleName, rows, module.SourceFile);
                config.Append(GetModuleInfoHtml(module.ModuleName, module.SourceFile, block, true));
                string text;
                // The lookup tries the module name first, then the bare source file name, so
                // "modules/mod_info.c" is matched as "mod_info.c"; the dictionary ignores case,
                // and the text is HTML-encoded before it is inserted.
                if (added != null && (added.Items.TryGetValue(module.ModuleName, out text) || added.Items.TryGetValue(System.IO.Path.GetFileName(module.SourceFile), out text)))
                    details.AppendFormat(ExampleTemplate, module.ModuleName, HttpUtility.HtmlEncode(text));
                // Tests each single bit from 1 upward, doubling, until the value of
                // PreSendRequestContent. A module whose Kind has bits 1 and 4 set is appended to
                // the lists under keys 1 and 4. TryGetValue leaves items null for a new key, and
                // concatenating null with a string gives just the string.
                for (int bit = 1; bit <= (int)CachePolicyFlags.PreSendRequestContent; bit <<= 1)
                {
                    if (((int)module.Kind & bit) == 0) continue;
                    string items;
                    pipeline.TryGetValue(bit, out items);
                    pipeline[bit] = items + String.Format(ListItemTemplate, module.ModuleName);
                }
            }
            // The four markers are filled in the order below, each with text built in the loop.
            string page = "<html><head><title>Server Information</title></head><body><h1>Server Information</h1>"
                + "<h2>Modules</h2><table><% modules %></table><h2>Pipeline</h2><% pipeline %>"
                + "<h2>Configuration</h2><pre><% config %></pre><% details %></body></html>";
            page = FormatDirectivesModal(page, "modules", modules.ToString());
            page = FormatDirectivesModal(page, "pipeline", FormatHandlers(pipeline));
            page = FormatDirectivesModal(page, "config", config.ToString());
            page = FormatDirectivesModal(page, "details", details.ToString());
            // The content type is set before the body is written, and completion is signalled only
            // after the whole page is written.
            _context.Response.ContentType = "text/html";
            _context.Response.Write(page);
            SignalRequestComplete();
        }

        internal const string ServerInfoId = "server-info";

    /// <summary>
    /// info_module: AddModuleInfo module text adds the text to that module's part of the
    /// server-info page (the module by its id or its source file name, e.g. mod_gzip.c).
    /// </summary>
    internal sealed class ServerInfoModule : IRuleSet
    {
        /// <summary>
        /// Two arguments, allowed only in server config or a virtual host and never through
        /// overrides.
        /// </summary>
        static readonly ApeOption[] directives = new ApeOption[]
        {
            new ApeOption("AddModuleInfo", ContentCategory.Take2, FileAccessFlags.ServerConfig | FileAccessFlags.VirtualHost, Talvotra.Ape.EAllowOverride.None, "Adds additional information to the module information displayed by the server-info handler"),
        };

        public ApeOption[] Directives { get { return directives; } }
        public string ModuleName { get { return InfoModuleName; } }
        public string SourceFile { get { return "modules/mod_info.c"; } }
        public CachePolicyFlags Kind { get { return CachePolicyFlags.None; } }

        public IPolicy Build(IUrlContext context)
        {
            return new ModuleInfo();
        }

        /// <summary>
        /// arguments[0] is the module id or file name and arguments[1] the text. A repeated key
        /// overwrites the earlier text, and every directive name returns true.
        /// </summary>
        public bool HandleDirective(IUrlContext context, IPolicy policy, string directive, List<string> arguments, Talvotra.Ape.ELimit limit)
        {
            ((ModuleInfo)policy).Items[arguments[0]] = arguments[1];
            return true;
        }

        internal sealed class ModuleInfo : IPolicy
        {
            /// <summary>
            /// Case-insensitive, so a text added for MOD_INFO.C is found for mod_info.c.
            /// </summary>
            internal readonly Dictionary<string, string> Items = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// Copies the parent's entries over this one's, so for a key present in both the
            /// parent's text is the one kept.
            /// </summary>
            public void Attach(IPolicy parent)
            {
                foreach (var item in ((ModuleInfo)parent).Items) Items[item.Key] = item.Value;
            }

            /// <summary>
            /// Has no effect on request handling; the stored texts are read only by the server-info
            /// page.
            /// </summary>
            public Verdict Evaluate(IRequestContext context)
            {
                return Verdict.Continue;
            }

            /// <summary>
            /// Execute calls this with html true and places the result inside a pre element, so
            /// text is encoded and line feeds become br tags.
            /// </summary>
            public string Describe(bool html)
            {
                var text = new StringBuilder();
                foreach (var item in Items) text.AppendFormat("AddModuleInfo {0} \"{1}\"\n", item.Key, item.Value);
                return html ? HttpUtility.HtmlEncode(text.ToString()).Replace("\n", "<br/>") : text.ToString();
            }
        }
    }
    
        
        private readonly HttpContext _context;//Caches the context to avoid repeated HttpContext.Current calls
        
        // Request context is stored once, since it can't change within a request
        private readonly RequestContext _requestContext;

	/// <summary>
	/// Element ids come from the module name, such as authn_dbd_module_key and
	/// authn_dbd_module_value.
	/// </summary>
	internal readonly string KeyValueRowTemplate = "<tr><td class=\"key\" id=\"{0}_key\">{0}</td><td class=\"value\" id=\"{0}_value\">{1}</td></tr>";
	internal readonly string ListItemTemplate = "<li>{0}</li>";
	internal readonly string ExampleTemplate = "<h4>{0}</h4><pre><code class=\"no-highlight\">{1}</code></pre><br />";
        internal static readonly string InfoModuleName = "info_module";
        internal static readonly string ModuleInfoHtmlKey = "mod_info_html";
        internal static readonly string PipelineLinkTemplate = "<div class=\"Pipeline\" id=\"pipe_{0}\"><h4>{0}&nbsp;&#x2192;</h4><ul>{1}</ul></div>";
        internal static readonly string PipelineTemplate = "<div class=\"Pipeline\" id=\"pipe_{0}\"><h4>{0}</h4><ul>{1}</ul></div>";
	/// <summary>
	/// {0} is the module name, {1} the directive rows and {2} the source file, matching the
	/// arguments Execute passes.
	/// </summary>
	internal readonly string ModuleInfoTemplate = "<div style=\"display: none;\" id=\"{0}_info\"><h3>{0}</h3>\r\n\t\t\t<p><h4>{2}</h4></p><br /><p><table><th>Directive</th><th>Parameters</th><th>Contexts</th>{1}</table></p>\r\n\t\t\t<br /><em>Click to open documentation</em></div>";
	internal readonly string DirectiveRowTemplate = "<tr><td><strong>{0}</strong></td><td>{1}</td><td>{2}</td>";
	internal readonly string DirectiveDetailTemplate = "<div style=\"display: none;\" id=\"{0}_directive\">\r\n\t\t\t<h3>{0}</h3><p><strong>Parameters:</strong>&nbsp;{1}</p><p><strong>Contexts:</strong>&nbsp;{2}</p>\r\n\t\t\t<br /><em>Click to open documentation</em></div>";
    }
}
