/*
 * Turns one BrowserMatch or SetEnvIf directive line into a rule. BrowserMatch forms get
 * "User-Agent " put before the source so they parse like SetEnvIf, and the nocase names select
 * IgnoreCase.
 */
using System;
using System.Text.RegularExpressions;
using Core;

namespace ApeModules
{
	partial class BrowserMatchRule : ArgumentList
	{
		private readonly IUrlContext context;

		public BrowserMatchRule(string envTupleStr, string directive, IUrlContext context) : base(envTupleStr, directive, false)
		{
			if (directive.StartsWith(SslModuleNames.Browsermatch))
			{
				base.source = "User-Agent " + base.source;
			}
			this.context = context;
		}

		private RegexOptions GetOptions()
		{
			return (String.Equals(SslModuleNames.Setenvifnocase, name) || String.Equals(SslModuleNames.Browsermatchnocase, name)) ? RegexOptions.IgnoreCase : RegexOptions.None;
		}
	}
}
