/*
 * EmbeddedModule is a rule set with no directives, a fixed module name and source path, and kind
 * C. Its Build hands out a fresh EmptyHandler, and HandleDirective accepts every request.
 * EmptyHandler always lets evaluation continue; only in debug mode does it first mark the
 * context's handler type UNKNOWN and initialise its requested file.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security.Principal;
using Core;
using Talvotra.Ape;

namespace Ape.Web
{
	/// <summary>
	/// Defines Apache module.
	/// In the current release there is no specific module, 
	/// we'll use embedded_module instead.
	/// </summary>
	class EmbeddedModule : IRuleSet
	{
		/// <summary>
		/// Zero-length rather than null, so callers of Directives can enumerate it without a null
		/// check.
		/// </summary>
		ApeOption[] _handlerTypes = new ApeOption[0];

		/// <summary>
		/// Module unique name
		/// </summary>
		public static readonly string EmbeddedModuleName = "embedded_module"; //C identifier name

		/// <summary>
		/// Url prefix of the embedded resources
		/// </summary>
		public static readonly string UrlPrefix = "/_ape_embedded_/";

		public ApeOption[] Directives
		{
			get { return _handlerTypes; }
		}

		public string ModuleName
		{
			get { return EmbeddedModuleName; }
		}

		/// <summary>
		/// Module source file relative path
		/// </summary>
		public string SourceFile
		{
			get { return "modules/mod_embedded.c"; }
		}

		public CachePolicyFlags Kind
		{
			get { return CachePolicyFlags.C; }
		}

		public IPolicy Build(IUrlContext context)
		{
			return new EmptyHandler();
		}

		public bool HandleDirective(IUrlContext context, IPolicy handler, string requestUrl, List<string> connectionIdsList, ELimit eLimitType)
		{
			// Returns true for every input and reads none of its arguments.
			return true; // request accepted
		}
	}
	class EmptyHandler : IPolicy
	{
		public void Attach(IPolicy parent)
		{
		}

		public Verdict Evaluate(IRequestContext context)
		{
			if (context.IsDebug())
			{
				context.SetHandlerType(EHandlerType.UNKNOWN);
				context.InitRequestedFile();
			}
			return Verdict.Continue;
		}

        public string Describe(bool bSmallSize)
        {
            // Callers get null, not an empty string, whichever size is asked for.
            return null;
        }

	}
}
