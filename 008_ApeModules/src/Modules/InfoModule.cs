/*
 * Serves server information: the constructor takes the IServerInfo held in the request's Items
 * under CONTEXT_SERVER_INFO and refuses to run without it, while static helpers turn data into
 * HTML or text fragments. GetPipeline renders one block per phase from a number-to-markup map.
 * GetModuleInfo renders a module's directives under a '#' heading, and ReplaceString fills '<%
 * name %>' placeholders in a page template. The templates are composite format strings whose {0},
 * {1} and {2} slots are filled by string.Format or AppendFormat.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using a;
using Core;
using Http;
using i;
using App.Errors;


namespace Modules {
	internal sealed class InfoModule : AsyncHandlerBase {
		internal const string ServerInfoTitle = "server-info";

		/// <summary>
		/// {0} is both the visible key and the id prefix, so keys should be valid in an HTML id;
		/// values go into the cell without encoding.
		/// </summary>
		internal readonly string RowTemplate = @"<tr><td class=""key"" id=""{0}_key"">{0}</td><td class=""value"" id=""{0}_value"">{1}</td></tr>";
		internal readonly string ItemTemplate = @"<li>{0}</li>";
		internal readonly string SectionTemplate = @"<h4>{0}</h4><pre><code class=""no-highlight"">{1}</code></pre><br />";
		internal readonly string DirectiveInfoTemplate = "<div style=\"display: none;\" id=\"{0}_info\"><h3>{0}</h3>\r\n            <p><h4>{2}</h4></p><br /><p><table><th>Directive</th><th>Parameters</th><th>Contexts</th>{1}</table></p>\r\n            <br /><em>Click to open documentation</em></div>";
		internal readonly string PipelineRowTemplate = @"<tr><td><strong>{0}</strong></td><td>{1}</td><td>{2}</td>";
		internal readonly string DirectiveTemplate = "<div style=\"display: none;\" id=\"{0}_directive\">\r\n            <h3>{0}</h3><p><strong>Parameters:</strong>&nbsp;{1}</p><p><strong>Contexts:</strong>&nbsp;{2}</p>\r\n            <br /><em>Click to open documentation</em></div>";

		readonly HttpContext _context;
		readonly IServerInfo _serverInfo;

		internal static readonly string InfoModuleName = "info_module";
		internal static readonly string InfoHtmlModuleName = "mod_info_html";
		internal static readonly string PipelineArrowTemplate = "<div class=\"Pipeline\" id=\"pipe_{0}\"><h4>{0}&nbsp;&#x2192;</h4><ul>{1}</ul></div>";
		internal static readonly string PipelineTemplate = "<div class=\"Pipeline\" id=\"pipe_{0}\"><h4>{0}</h4><ul>{1}</ul></div>";

		public InfoModule(HttpContext context, AsyncCallback cb)
			: base(cb) {
			_context = context;

			// An absent item, or one that is not an IServerInfo, leaves _serverInfo null, so the
			// check below throws ModuleException.
			if (context.Items.Contains(ProcessFlags.CONTEXT_SERVER_INFO)) {
				_serverInfo = context.Items[ProcessFlags.CONTEXT_SERVER_INFO] as IServerInfo;
			}

			if (_serverInfo == null) {
				throw new ModuleException("Unable to get request context");
			}
		}

		public override string ToString() {
			return InfoModuleName;
		}

		/// <summary>
		/// Builds one block per phase in the order the map yields them; each key is cast to
		/// Core.CachePolicyFlags and "Request" is stripped from its name, so "RequestEnd" shows as "End".
		/// </summary>
		private static string GetPipeline(IEnumerable<KeyValuePair<int, string>> map) {
			var builder = new StringBuilder();

			foreach (var kvp in map) {
				string phase = ((Core.CachePolicyFlags)kvp.Key).ToString();
				phase = phase.Replace("Request", "");

				// On the last module there should be no arrow 
				string fmt = phase != "End" ? PipelineArrowTemplate : PipelineTemplate;
				// kvp.Value goes straight into the ul element, so it must already be list markup
				// such as ItemTemplate items; the phase supplies both the heading and the pipe_
				// id.
				builder.AppendFormat(fmt, phase, kvp.Value);
			}

			return builder.ToString();
		}

		/// <summary>
		/// name is the key looked up in the context, and oname is only the printed heading. An
		/// unknown name gives an empty string; otherwise oname "mod_x" with directives "A\n" gives
		/// "# mod_x\nA\n\n". A NotImplementedException or empty output is replaced by a placeholder
		/// comment line.
		/// </summary>
		private static string GetModuleInfo(string name, string oname, Core.IUrlContext directive, bool withHref) {
			Core.IPolicy mod = directive.GetModule(name);
			if (mod == null) {
				return string.Empty;
			}

			string directives;
			try {
				directives = mod.OutputDirectives(withHref);
			} catch (NotImplementedException) {
				directives = "# Exception\n";
			}

			if (string.IsNullOrEmpty(directives)) {
				directives = "# This module doesn't have directives\n";
			}

			return string.Format("# {0}\n{1}\n", oname, directives);
		}

		/// <summary>
		/// Only the exact form with one space on each side matches: name "title" replaces every
		/// "&lt;% title %&gt;" but not "&lt;%title%&gt;".
		/// </summary>
		private static string ReplaceString(string src, string name, string replaceWith) {
			return src.Replace("<% " + name + " %>", replaceWith);
		}
	}
}
