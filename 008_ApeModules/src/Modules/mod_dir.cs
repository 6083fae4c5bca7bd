/*
 * Describes the directory module, which offers DirectoryIndex and DirectorySlash and gives each
 * configuration context a new DirectoryIndexSettings. Those settings hold the list of index file
 * names and a slash-redirect switch that starts enabled. MergeFrom folds another context's
 * settings into them. IsDirectoryRequest checks whether a request maps to an existing directory on
 * disk.
 */
namespace Modules {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Web;

	using Core;
	using Http;

	internal sealed class DirectoryModule : ApeModules.LoggerBase, Core.IRuleSet {
		internal static readonly string DirModuleId = "dir_module";
		internal const string DirectoryIndexDirective = "directoryindex";
		internal const string DirectorySlashDirective = "directoryslash";
		public Core.ApeOption[] Directives {
			get { return _directives; }
		}

		public string ModuleId {
			get { return DirModuleId; }
		}

		public string SourceFile {
			get { return "modules/mod_dir.c"; }
		}

		public Core.CachePolicyFlags Flags {
			get { return Core.CachePolicyFlags.RUNWAY_MIMIC_DIRECTORY; }
		}

		public Core.IPolicy CreatePerDirConf(Core.IUrlContext context) {
			return new DirectoryIndexSettings();
		}

		public override string ToString() {
			return DirModuleId;
		}

		private readonly Core.ApeOption[] _directives = {
			new Core.ApeOption(DirectoryIndexDirective, Core.ContentCategory.ITERATE, Core.FileAccessFlags.RSRC_CONF, Talvotra.Ape.EAllowOverride.OR_INDEXES, "Lists resources to be looked for upon directory request"),
			new Core.ApeOption(DirectorySlashDirective, Core.ContentCategory.FLAG, Core.FileAccessFlags.RSRC_CONF, Talvotra.Ape.EAllowOverride.OR_INDEXES, "Enables/disables trailing slash redirects")
		};
	}

	internal sealed class DirectoryIndexSettings : ApeModules.LoggerBase, Core.IPolicy {
		public List<string> IndexFiles {
			get { return _indexNames; }
		}

		public bool SlashRedirect {
			// The BoolBox is turned into a bool by its own explicit conversion; the setter changes
			// only its Enabled value.
			get { return ((bool)_dirSlash); }
			set { _dirSlash.Enabled = value; }
		}

		/// <summary>
		/// The cast throws if the other handler is not a DirectoryIndexSettings. Index names from
		/// both are combined in their configured order, and duplicates are skipped.
		/// </summary>
		public void MergeFrom(Core.IPolicy perDirConf) {
			DirectoryIndexSettings to = (DirectoryIndexSettings)perDirConf;
			_dirSlash.CopyFrom(to._dirSlash);
			// Merging [default.aspx, index.html] into [index.html] gives [index.html,
			// default.aspx].
			foreach (string name in to._indexNames) {
				if (!_indexNames.Contains(name)) {
					_indexNames.Add(name);
				}
			}
		}

		public override string ToString() {
			return DirectoryModule.DirModuleId;
		}

		private bool IsDirectoryRequest(HttpApplication context) {
			// A request with extra path info after the file name is never treated as a directory
			// request.
			if (!string.IsNullOrEmpty(context.Request.PathInfo)) {
				return false;
			}

			string filePath = context.Request.PhysicalPath;
			try {
				var info = new FileInfo(filePath);
				// An attribute value of -1 is turned into FileNotFoundException, so a missing path
				// is logged and reported false like any other error.
				if (info.Attributes == (FileAttributes)(-1)) {
					throw new FileNotFoundException();
				}

				if ((info.Attributes & FileAttributes.Directory) != FileAttributes.Directory) {
					return false;
				}
			} catch (Exception ex) {
				WriteLog("Couldn't get attributes for {0}: {1}", new object[] { filePath, ex.Message });
				return false;
			}

			return true;
		}

		/// <summary>
		/// Slash redirects are on until something sets them otherwise.
		/// </summary>
		private readonly Http.BoolBox _dirSlash = new Http.BoolBox(true);
		private readonly List<string> _indexNames = new List<string>();
	}
}
