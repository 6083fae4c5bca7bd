using System.ComponentModel;
using System.Runtime.CompilerServices;

using System.IO;
using System.Web;

namespace Modules {
	/// <summary>
	/// Declares the mod_mime directives for mapping file extensions to handlers, charsets,
	/// encodings, filters, types and languages. The per-request work is left to HeaderFilter.
	/// </summary>
	internal sealed class MimeModule : ModuleBase, f.HotlinkModuleBase {
		public MimeModule()
		{
		}

		public f.DirectiveInfo[] Directives
		{
			get
			{
				return this.directives;
			}
		}

		public string ModuleName
		{
			get
			{
				return MimeModuleName;
			}
		}

		public string SourceFileName
		{
			get
			{
				return "modules/mod_mime.c";
			}
		}

		public f.ModuleCategory Category
		{
			get
			{
				// Category is a flag combination, so the module is matched under both Standard and
				// Mime.
				return f.ModuleCategory.Standard | f.ModuleCategory.Mime;
			}
		}

		/// <summary>
		/// Each call returns a fresh HeaderFilter, so no per-request state is shared between
		/// requests.
		/// </summary>
		public f.IHandler CreateHandler(f.HttpContextInfo context)
		{
			return new HeaderFilter();
		}

		/// <summary>
		/// Each directive's type sets how many arguments it takes: Iterate2 for extension lists,
		/// Take1 for a single value, Flag for on/off. All of them are allowed in every scope under
		/// the FileInfo override class.
		/// </summary>
		private readonly f.DirectiveInfo[] directives = new f.DirectiveInfo[] { new f.DirectiveInfo("AddHandler", f.DirectiveType.Iterate2, f.DirectiveScope.All, Talvotra.Ape.EAllowOverride.FileInfo, "Maps the filename extensions to the specified handler"), new f.DirectiveInfo("AddCharset", f.DirectiveType.Iterate2, f.DirectiveScope.All, Talvotra.Ape.EAllowOverride.FileInfo, "Maps the given filename extensions to the specified content charset"), new f.DirectiveInfo("AddEncoding", f.DirectiveType.Iterate2, f.DirectiveScope.All, Talvotra.Ape.EAllowOverride.FileInfo, "Maps the given filename extensions to the specified encoding type"), new f.DirectiveInfo("AddInputFilter", f.DirectiveType.Iterate2, f.DirectiveScope.All, Talvotra.Ape.EAllowOverride.FileInfo, "Maps filename extensions to the filters that will process client requests"), new f.DirectiveInfo("AddOutputFilter", f.DirectiveType.Iterate2, f.DirectiveScope.All, Talvotra.Ape.EAllowOverride.FileInfo, "Maps filename extensions to the filters that will process responses from the server"), new f.DirectiveInfo("AddType", f.DirectiveType.Iterate2, f.DirectiveScope.All, Talvotra.Ape.EAllowOverride.FileInfo, "Maps the given filename extensions to the specified content type"), new f.DirectiveInfo("AddLanguage", f.DirectiveType.Iterate2, f.DirectiveScope.All, Talvotra.Ape.EAllowOverride.FileInfo, "Maps the given filename extension to the specified content language"), new f.DirectiveInfo("RemoveHandler", f.DirectiveType.Iterate2, f.DirectiveScope.All, Talvotra.Ape.EAllowOverride.FileInfo, "RemovesMaps the specified handler with the filename extensions"), new f.DirectiveInfo("RemoveCharset", f.DirectiveType.Iterate2, f.DirectiveScope.All, Talvotra.Ape.EAllowOverride.FileInfo, "Removes any character set associations for a set of file extensions"), new f.DirectiveInfo("RemoveEncoding", f.DirectiveType.Iterate2, f.DirectiveScope.All, Talvotra.Ape.EAllowOverride.FileInfo, "Removes any content encoding associations for a set of file extensions"), new f.DirectiveInfo("RemoveInputFilter", f.DirectiveType.Iterate2, f.DirectiveScope.All, Talvotra.Ape.EAllowOverride.FileInfo, "Removes any language associations for a set of file extensions"), new f.DirectiveInfo("RemoveOutputFilter", f.DirectiveType.Iterate2, f.DirectiveScope.All, Talvotra.Ape.EAllowOverride.FileInfo, "Removes any output filter associations for a set of file extensions"), new f.DirectiveInfo("RemoveType", f.DirectiveType.Iterate2, f.DirectiveScope.All, Talvotra.Ape.EAllowOverride.FileInfo, "Removes any content type associations for a set of file extensions"), new f.DirectiveInfo("RemoveLanguage", f.DirectiveType.Iterate2, f.DirectiveScope.All, Talvotra.Ape.EAllowOverride.FileInfo, "Removes any language associations for a set of file extensions"), new f.DirectiveInfo("DefaultLanguage", f.DirectiveType.Take1, f.DirectiveScope.All, Talvotra.Ape.EAllowOverride.FileInfo, "Sets all files in the given scope to the specified language"), new f.DirectiveInfo("ModMimeUsePathInfo", f.DirectiveType.Flag, f.DirectiveScope.All, Talvotra.Ape.EAllowOverride.FileInfo, "Tells mod_mime to treat path_info components as part of the filename") };

		internal static readonly string MimeModuleName = "mime_module";
		internal static readonly string DeveloperId = "mod_mime_developer";

		public override string ToString()
		{
			return MimeModuleName;
		}
	}
}
