/*
 * Declares the mime rule set: its name, source file name, cache category flags and a fixed table
 * of sixteen directives, and creates a new HeaderFilter as the policy for each URL context. The
 * module name string is shared with HeaderFilter, whose ToString returns it, so both objects print
 * the same name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

using System.IO;
using System.Web;

namespace Modules {
	internal sealed class MimeModule : ApeModules.LoggerBase, Core.IRuleSet {
		public MimeModule()
		{
		}

		/// <summary>
		/// Returns the same array instance on every call, so a caller that writes into it changes
		/// the table for this module object.
		/// </summary>
		public Core.ApeOption[] Directives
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

		/// <summary>
		/// Unlike the linkfreeze rule set, which reports Standard alone, this one also carries the
		/// Mime flag.
		/// </summary>
		public Core.CachePolicyFlags Category
		{
			get
			{
				return Core.CachePolicyFlags.Standard | Core.CachePolicyFlags.Mime;
			}
		}

		/// <summary>
		/// Each call builds a new HeaderFilter with empty rules, an empty setting and Enabled
		/// false; the context argument is not read.
		/// </summary>
		public Core.IPolicy CreateHandler(Core.IUrlContext context)
		{
			return new HeaderFilter();
		}

		/// <summary>
		/// The fourteen Add and Remove directives take Iterate2 arguments, DefaultLanguage takes
		/// one value and ModMimeUsePathInfo is a flag; every entry allows all file access and the
		/// FileInfo override.
		/// </summary>
		private readonly Core.ApeOption[] directives = new Core.ApeOption[] { new Core.ApeOption("AddHandler", Core.ContentCategory.Iterate2, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Maps the filename extensions to the specified handler"), new Core.ApeOption("AddCharset", Core.ContentCategory.Iterate2, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Maps the given filename extensions to the specified content charset"), new Core.ApeOption("AddEncoding", Core.ContentCategory.Iterate2, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Maps the given filename extensions to the specified encoding type"), new Core.ApeOption("AddInputFilter", Core.ContentCategory.Iterate2, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Maps filename extensions to the filters that will process client requests"), new Core.ApeOption("AddOutputFilter", Core.ContentCategory.Iterate2, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Maps filename extensions to the filters that will process responses from the server"), new Core.ApeOption("AddType", Core.ContentCategory.Iterate2, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Maps the given filename extensions to the specified content type"), new Core.ApeOption("AddLanguage", Core.ContentCategory.Iterate2, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Maps the given filename extension to the specified content language"), new Core.ApeOption("RemoveHandler", Core.ContentCategory.Iterate2, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "RemovesMaps the specified handler with the filename extensions"), new Core.ApeOption("RemoveCharset", Core.ContentCategory.Iterate2, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Removes any character set associations for a set of file extensions"), new Core.ApeOption("RemoveEncoding", Core.ContentCategory.Iterate2, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Removes any content encoding associations for a set of file extensions"), new Core.ApeOption("RemoveInputFilter", Core.ContentCategory.Iterate2, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Removes any language associations for a set of file extensions"), new Core.ApeOption("RemoveOutputFilter", Core.ContentCategory.Iterate2, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Removes any output filter associations for a set of file extensions"), new Core.ApeOption("RemoveType", Core.ContentCategory.Iterate2, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Removes any content type associations for a set of file extensions"), new Core.ApeOption("RemoveLanguage", Core.ContentCategory.Iterate2, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Removes any language associations for a set of file extensions"), new Core.ApeOption("DefaultLanguage", Core.ContentCategory.Take1, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Sets all files in the given scope to the specified language"), new Core.ApeOption("ModMimeUsePathInfo", Core.ContentCategory.Flag, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.FileInfo, "Tells mod_mime to treat path_info components as part of the filename") };

		/// <summary>
		/// Static readonly, so ModuleName, ToString here and HeaderFilter.ToString all return this
		/// one value.
		/// </summary>
		internal static readonly string MimeModuleName = "mime_module";
		internal static readonly string DeveloperId = "mod_mime_developer";

		public override string ToString()
		{
			return MimeModuleName;
		}
	}
}
