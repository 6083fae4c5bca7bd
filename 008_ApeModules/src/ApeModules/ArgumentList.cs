/*
 * Holds a named list of argument strings, either parsed from quoted text or taken as given.
 */
using System;
using System.Collections.Generic;


namespace ApeModules {
	[Obsolete]
	internal class ArgumentList: LoggerBase {
		protected readonly string name;
		protected string source;
		protected readonly IList<string> arguments;
		public ArgumentList(string text, string argumentName, bool parse) {
			source = text;
			name = argumentName;
			arguments = new List<string>();
			// With parse false the list stays empty; a failed extraction throws ParseException
			// naming the text.
			if (parse && !Http.ServerTools.ExtractQuotedValues(text, arguments))
				throw new App.Errors.ParseException("Couldn't get arguments from string {0}", text);
		}
		public ArgumentList(IList<string> values, string argumentName) {
			arguments = values;
			name = argumentName;
		}
	}
}
