using System.Collections.Generic;

namespace Talvotra.Ape
{
	internal interface ITalvotraModule
	{
		// directives supported by Htaccessparser
		Directive[] SupportedDirectives { get; }

		// named used to associate module with directive
		string ModuleIdentifier { get; }

		// relative file path of module
		string ModulePath { get; }

		/// <summary>
		/// A flags value telling which request events this module handles.
		/// </summary>
		ERequestEvents SupportedEvents { get; }

		/*
		 * called from Htaccessparser
		 * returns context that should hold module directives
		 */
		ITalvotraModContext	CreateEmptyContext( IHtaccess htaccess );

		// parses directive that was read from htaccess/config file and fills contexet
		// should be called only by Htaccessparser
		bool ParseLine( IHtaccess htaccess, ITalvotraModContext context, string directive, List<string> parameters, ELimit limit );
	}
}
