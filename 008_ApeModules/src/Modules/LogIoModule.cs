/*
 * Declares the I/O logging rule set. It has no directives, so HandleDirective throws
 * NotSupportedException, and Build hands out a fresh LogIoEntry on each call. The static keys name
 * the request ContextItems slots where LogIoEntry stores input, output and header sizes, and
 * ModuleName doubles as the slot for the CountingStream.
 */
using System;
using Talvotra.Ape;
using System.Collections.Generic;
using Core;

namespace Modules
{
	internal sealed class LogIoModule : ApeModules.LoggerBase, Core.IRuleSet
	{
		public override string ToString()
		{
			return ModuleName;
		}
		internal static readonly string ModuleName = "logio_module";

		public Core.IPolicy Build(Core.IUrlContext d)
		{
			return new LogIoEntry();
		}
		public bool HandleDirective(Core.IUrlContext d, Core.IPolicy c, string cmd, List<string> args, ELimit limitType)
		{
			throw new NotSupportedException();
		}

		private readonly Core.ApeOption[] directives = new Core.ApeOption[0];

		public Core.ApeOption[] Directives { get { return directives; } }

		string Core.IRuleSet.ModuleName { get { return ModuleName; } }

		public string SourceFile { get { return "modules/mod_logio.c"; } }

		public Core.CachePolicyFlags Kind { get { return Core.CachePolicyFlags.Standard | Core.CachePolicyFlags.Logging; } }

		/// <summary>
		/// Values under these keys are stored as long.
		/// </summary>
		internal static readonly string HttpInputSizeKey = "logio_http_input_size";
		internal static readonly string HttpOutputSizeKey = "logio_http_output_size";
		internal static readonly string RequestHeadersSizeKey = "logio_request_headers_size";
		internal static readonly string ResponseHeadersSizeKey = "logio_response_headers_size";
	}
}
