/*
 * Parses a host specification into URL patterns and groups the configuration blocks that belong to
 * one virtual host. The constructor gives the base block a path of the name plus httpd.conf, the
 * name itself as base directory, all overrides allowed and an empty pattern, which matches any
 * name. Each separated host entry becomes one UrlPattern whose selector fills exactly one of
 * protocol, host, port or path.
 */
using System.Text.RegularExpressions;
using System.IO;
using System.Collections.Generic;
using System;
using Talvotra.Ape;
using Core;
using Http;


namespace Ape.Web {
	internal partial class VirtualHost: ConfigBlock {
		private readonly List<UrlPattern> patterns = new List<UrlPattern>();
		private ConfigBlock parent;
		private RequestPhase phase;
		private readonly List<ConfigBlock> directoryBlocks = new List<ConfigBlock>();
		private readonly List<ConfigBlock> directoryMatchBlocks = new List<ConfigBlock>();
		private readonly List<ConfigBlock> locationBlocks = new List<ConfigBlock>();
		private readonly List<ConfigBlock> locationMatchBlocks = new List<ConfigBlock>();
		private readonly List<ConfigBlock> filesBlocks = new List<ConfigBlock>();
		/// <summary>
		/// The raw host specification as given, before it is split into entries.
		/// </summary>
		private readonly string hostSpec;

		public VirtualHost(RequestContext2 context, string name, string hosts, FileAccessFlags flags): base(context, name, name + "httpd.conf", name, flags, EAllowOverride.AllowAll, "", RequestPhase.None) {
			hostSpec = hosts;
			foreach (string entry in DirectivePatterns.HostSeparator.Split(hosts)) {
				var groups = DirectivePatterns.HostEntry.Match(entry).Groups;
				// Only a path selector has a path: with the default "*" any request would match.
				var pattern = new UrlPattern { Path = null };
				var selector = groups[1].Value;
				// An "id#" prefix is checked without case, e.g. "ID#12" sets Protocol to "12"; then site
				// selectors take precedence over pool selectors; anything matching none is a path.
				if (selector.StartsWith("id#", StringComparison.OrdinalIgnoreCase)) pattern.Protocol = selector.Substring(3);
				else if (DirectivePatterns.SiteSelector.IsMatch(selector))
					pattern.Host = selector;
				else if (DirectivePatterns.AppPoolSelector.IsMatch(selector)) pattern.Port = selector;
				else pattern.Path = selector;
				// Query is set only when that group took part in the match; otherwise it keeps its
				// default.
				if (groups[2].Success) pattern.Query = groups[2].Value;
				patterns.Add(pattern);
			}
		}

		/// <summary>
		/// Returns a new list on each call, with this host first and then the directory,
		/// directory-match, location, location-match and files blocks in that order.
		/// </summary>
		internal List<ConfigBlock> CollectBlocks() {
			var blocks = new List<ConfigBlock>();
			blocks.Add(this);
			blocks.AddRange(directoryBlocks);
			blocks.AddRange(directoryMatchBlocks);
			blocks.AddRange(locationBlocks);
			blocks.AddRange(locationMatchBlocks);
			blocks.AddRange(filesBlocks);
			return blocks;
		}

		public override string ToString() {
			return "VirtualHost";
		}

		public override bool PrintDirectives() {
			return true;
		}
	}
}
