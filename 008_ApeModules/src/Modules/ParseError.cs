namespace Modules {
	internal class ParseError : l.ParseException {
		public ParseError(string message) : base(message) { }
	}
}
