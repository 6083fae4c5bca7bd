namespace Ape.Web {
	internal partial class VirtualHost {
		/// <summary>
		/// True when one of the host's entries matches the request's site id, site name,
		/// application pool or application path.
		/// </summary>
		public bool Matches(RequestContext context) {
			UrlPattern key = RequestKey(context);
			foreach (UrlPattern pattern in patterns) {
				if (pattern.Matches(key)) return true;
			}
			return false;
		}

		/// <summary>
		/// True for a host that applies to every request (all its entries are "*").
		/// </summary>
		public bool MatchesFallback(RequestContext context) {
			foreach (UrlPattern pattern in patterns) {
				if (pattern.Path != "*" || pattern.Query != "*") return false;
			}
			return Matches(context);
		}

		private static UrlPattern RequestKey(RequestContext context) {
			var key = new UrlPattern();
			key.Protocol = context.Request.ServerVariables["INSTANCE_ID"];
			key.Host = System.Web.Hosting.HostingEnvironment.SiteName;
			key.Port = "apppool#" + context.Request.ServerVariables["APP_POOL_ID"];
			key.Path = context.Request.ApplicationPath;
			key.Query = "";
			return key;
		}
	}
}

namespace Ape.Web {
	using System.Collections.Generic;

	internal partial class VirtualHost {
		/// <summary>
		/// Adds a section of the given kind (directory, directorymatch, location, locationmatch,
		/// files, filesmatch) to this host.
		/// </summary>
		public void AddBlock(string kind, ConfigBlock block) {
			switch (kind) {
			case "directory": directoryBlocks.Add(block); break;
			case "directorymatch": directoryMatchBlocks.Add(block); break;
			case "location": locationBlocks.Add(block); break;
			case "locationmatch": locationMatchBlocks.Add(block); break;
			default: filesBlocks.Add(block); break;
			}
		}

		/// <summary>
		/// The &lt;Location&gt; and &lt;LocationMatch&gt; sections matching the URL path, merged in order.
		/// </summary>
		public ConfigBlock GetItems(string path) {
			ConfigBlock items = Merge(null, locationBlocks, path);
			return Merge(items, locationMatchBlocks, path);
		}

		/// <summary>
		/// The &lt;Files&gt; and &lt;FilesMatch&gt; sections matching the file name.
		/// </summary>
		public ConfigBlock GetItemsByWildcard(string name) {
			return Merge(null, filesBlocks, name);
		}

		/// <summary>
		/// The &lt;Directory&gt; sections (shortest first) and then the &lt;DirectoryMatch&gt; ones
		/// matching the file path.
		/// </summary>
		public ConfigBlock GetItemsForPath(string path) {
			return Merge(GetItemsSorted(path), directoryMatchBlocks, path);
		}

		public ConfigBlock GetItemsSorted(string path) {
			var blocks = new List<ConfigBlock>(directoryBlocks);
			blocks.Sort((a, b) => a.Pattern.Length - b.Pattern.Length);
			return Merge(null, blocks, path);
		}

		private static ConfigBlock Merge(ConfigBlock items, List<ConfigBlock> blocks, string name) {
			foreach (ConfigBlock block in blocks) {
				if (block.MatchesName(name)) items = ApeModuleHost.MergeSearchPaths(items, block);
			}
			return items;
		}
	}
}
