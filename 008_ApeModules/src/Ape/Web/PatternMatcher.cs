/*
 * Receives the section and directive callbacks of HtaccessConfigLoader and files each directive
 * into the current block. m_host and m_block track where directives go. A VirtualHost section
 * creates a host that is registered with the configuration. Directory, Location and Files sections
 * and their Match forms create blocks on the current host, each with a regex built from the
 * section argument. Closing a section returns m_block to the current host, and closing VirtualHost
 * returns to the server.
 */
using System.Text.RegularExpressions;
using Core;
using Talvotra.Ape;

namespace Ape.Web
{
	internal class PatternMatcher : HtaccessConfigLoader
	{
		private readonly GlobalConfigFile m_config;
		private VirtualHost m_host;
		private readonly VirtualHost m_server;
		/// <summary>
		/// Stays unchanged across IfModule, Limit and LimitExcept, so directives inside them go to
		/// the enclosing block.
		/// </summary>
		private ConfigBlock m_block;
		private readonly string m_file;
		/// <summary>
		/// Argument of the open Proxy section, or null outside one.
		/// </summary>
		private string m_proxy;

		/// <summary>
		/// Loads httpd.conf into the server's block; &lt;VirtualHost&gt; sections become hosts of the
		/// configuration and the other sections blocks of their host.
		/// </summary>
		public PatternMatcher(RequestContext ape, GlobalConfigFile config, VirtualHost server, string file)
			: base(ape, server)
		{
			m_config = config;
			m_server = m_host = server;
			m_block = server;
			m_file = file;
		}

		protected override RequestPhase GetPhase()
		{
			return RequestPhase.None;
		}

		protected override bool OnDirective(string directive, long lineNumber, string value)
		{
			string error = "";
			// Inside <Proxy balancer://name> a BalancerMember line names its balancer.
			if (m_proxy != null && directive.StartsWith("BalancerMember ", System.StringComparison.OrdinalIgnoreCase) && directive.IndexOf("balancer://", System.StringComparison.OrdinalIgnoreCase) < 0)
				directive = directive.Substring(0, 15) + m_proxy + " " + directive.Substring(15);
			if (m_block.ProcessDirective(directive, ref error)) return true;
			LogError(error);
			return false;
		}

		protected override bool OnSection(string name, string argument)
		{
			// A leading "~" selects the regex form, e.g. <Directory ~ "^/www">, and the tilde is
			// dropped from the pattern.
			bool regex = argument.StartsWith("~");
			string pattern = regex ? argument.Substring(1).Trim() : argument;
			switch (name)
			{
			case "virtualhost":
				m_host = new VirtualHost(m_config.Owner, m_server.BasePath, argument, FileAccessFlags.VirtualHost);
				m_config.AddNode(m_host);
				m_block = m_host;
				return true;
			case "directory":
			case "directorymatch":
			case "location":
			case "locationmatch":
				// Plain forms become anchored regexes: <Directory /var/www/> gives
				// "^/var/www(/|$)", which matches /var/www and /var/www/x but not /var/wwwx, and
				// <Location /img*> gives "^/img[^/]*". Tilde forms are stored under the Match
				// kind.
				if (!regex && !name.EndsWith("match")) pattern = "^" + Wildcard(pattern.TrimEnd('/')) + (name == "directory" ? "(/|$)" : "");
				return Open(name, argument, regex ? name + "match" : name, pattern, name.StartsWith("location") ? FileAccessFlags.Location : FileAccessFlags.Directory);
			case "proxy":
				m_proxy = argument;
				return true;
			case "files":
			case "filesmatch":
				// <Files *.php> gives "^[^/]*\.php$"; both Files kinds are stored under "files".
				if (!regex && name == "files") pattern = "^" + Wildcard(pattern) + "$";
				return Open(name, argument, "files", pattern, FileAccessFlags.Directory);
			}
			return base.OnSection(name, argument);
		}

		private bool Open(string name, string argument, string kind, string pattern, FileAccessFlags flags)
		{
			m_block = new ConfigBlock(m_config.Owner, "<" + name + " " + argument + ">", m_file, m_server.BasePath, flags, EAllowOverride.All, pattern, RequestPhase.None);
			m_host.AddBlock(kind, m_block);
			return true;
		}

		protected override void OnSectionEnd(string name)
		{
			if (name == "virtualhost") m_host = m_server;
			if (name == "proxy") m_proxy = null;
			// Sections do not nest here, so closing one goes back to host level rather than to an
			// outer block.
			if (name != "ifmodule" && name != "limit" && name != "limitexcept") m_block = m_host;
		}

		private static string Wildcard(string text)
		{
			// Escapes everything, then turns * into [^/]* and ? into [^/], so wildcards never
			// cross a slash.
			return Regex.Escape(text).Replace(@"\*", "[^/]*").Replace(@"\?", "[^/]");
		}
	}
}
