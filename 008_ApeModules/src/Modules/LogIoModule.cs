using System;
using Talvotra.Ape;
using System.Collections.Generic;
using f;

namespace Modules
{
	/// <summary>
	/// Logging module with no directives of its own; it exists to supply per-request byte counts to
	/// logging.
	/// </summary>
	internal sealed class LogIoModule : ModuleBase, HotlinkModuleBase
	{
		public override string ToString()
		{
			return ModuleName;
		}
		internal static readonly string ModuleName = "logio_module";

		public IHandler __n82892fba2d6f95ba45330dec(HttpContextInfo d)
		{
			return new LogIoEntry();
		}
		/// <summary>
		/// Never expected to be called, since Directives is empty and no command can reach here.
		/// </summary>
		public bool HandleDirective(HttpContextInfo d, IHandler c, string cmd, List<string> args, ELimit limitType)
		{
			throw new NotSupportedException();
		}

		private readonly DirectiveInfo[] directives = new DirectiveInfo[0];

		public DirectiveInfo[] Directives { get { return directives; } }

		public string Name { get { return ModuleName; } }

		public string SourceFile { get { return "modules/mod_logio.c"; } }

		public ModuleCategory Flags { get { return ModuleCategory.Standard | ModuleCategory.Logging; } }

		/// <summary>
		/// Keys under which the input, output and header sizes are stored for log formats to read.
		/// </summary>
		internal static readonly string HttpInputSizeKey = "logio_http_input_size";
		internal static readonly string HttpOutputSizeKey = "logio_http_output_size";
		internal static readonly string RequestHeadersSizeKey = "logio_request_headers_size";
		internal static readonly string ResponseHeadersSizeKey = "logio_response_headers_size";
	}
}
