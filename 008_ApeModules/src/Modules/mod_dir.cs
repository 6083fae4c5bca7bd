namespace Modules {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Web;

	using f;
	using g;

	internal sealed class DirectoryModule : ModuleBase, HotlinkModuleBase {
		internal static readonly string DirModuleId = "dir_module";
		internal const string DirectoryIndexDirective = "directoryindex";
		internal const string DirectorySlashDirective = "directoryslash";
		public DirectiveInfo[] Directives {
			get { return _directives; }
		}

		public string ModuleId {
			get { return DirModuleId; }
		}

		public string SourceFile {
			get { return "modules/mod_dir.c"; }
		}

		public ModuleCategory Flags {
			get { return ModuleCategory.RUNWAY_MIMIC_DIRECTORY; }
		}

		public IHandler CreatePerDirConf(HttpContextInfo context) {
			return new DirectoryIndexSettings();
		}

		public override string ToString() {
			return DirModuleId;
		}

		private readonly DirectiveInfo[] _directives = {
			new DirectiveInfo(DirectoryIndexDirective, DirectiveType.ITERATE, DirectiveScope.RSRC_CONF, Talvotra.Ape.EAllowOverride.OR_INDEXES, "Lists resources to be looked for upon directory request"),
			new DirectiveInfo(DirectorySlashDirective, DirectiveType.FLAG, DirectiveScope.RSRC_CONF, Talvotra.Ape.EAllowOverride.OR_INDEXES, "Enables/disables trailing slash redirects")
		};
	}

	internal sealed class DirectoryIndexSettings : ModuleBase, IHandler {
		public List<string> IndexFiles {
			get { return _indexNames; }
		}

		public bool SlashRedirect {
			get { return FlagHolder.IsOn(_dirSlash); }
			set { _dirSlash.Enabled = value; }
		}

		/// <summary>
		/// The cast throws if the other handler is not a DirectoryIndexSettings. Index names from
		/// both are combined and sorted, so configured order is lost and duplicates are kept.
		/// </summary>
		public void MergeFrom(IHandler perDirConf) {
			DirectoryIndexSettings to = (DirectoryIndexSettings)perDirConf;
			_dirSlash.MergeWith(to._dirSlash);
			_indexNames.AddRange(to._indexNames);
			_indexNames.Sort();
		}

		public override string ToString() {
			return DirectoryModule.DirModuleId;
		}

		/// <summary>
		/// A request that has path info is never treated as a directory request, even if its
		/// physical path is a directory.
		/// </summary>
		private bool IsDirectoryRequest(HttpApplication context) {
			if (!string.IsNullOrEmpty(context.Request.PathInfo)) {
				return false;
			}

			string filePath = context.Request.PhysicalPath;
			try {
				var info = new FileInfo(filePath);
				// Attributes equal to -1 mean the path could not be read, and this is handled the
				// same way as a missing file.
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
		/// A trailing-slash redirect is on by default unless it is turned off or a merge changes
		/// it.
		/// </summary>
		private readonly FlagHolder _dirSlash = new FlagHolder(true);
		private readonly List<string> _indexNames = new List<string>();
	}
}
