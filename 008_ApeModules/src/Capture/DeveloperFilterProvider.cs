/*
 * Resolves the filter name 'developer', in any case, to a script stream when the context is valid
 * and has no body, and to null otherwise. Any other name throws FilterException.
 */
using System;
using Talvotra.Ape;

namespace Capture {
	internal sealed class DeveloperFilterProvider : Core.IResolver {
		public DeveloperFilterProvider() {}

		public Core.ModuleStream Resolve(Core.IRequestContext context, string filterName) {
			string s = ((filterName.ToLowerInvariant()));

			if (s == "developer") {
				if (context.IsValid() && !context.HasBody()) {
					return new DeveloperScriptStream(context);
				}
				return null;
			}
			throw new App.Errors.FilterException("Unknown filter name {0}", new object[] {filterName});
		}
	}
}
