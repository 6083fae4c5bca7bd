/*
 * Parse exception that carries only a message.
 */
namespace Modules {
	internal class ParseError : App.Errors.ParseException {
		public ParseError(string message) : base(message) { }
	}
}
