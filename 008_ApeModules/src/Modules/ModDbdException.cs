/*
 * Exception for mod_dbd failures, with a fixed default message or a message formatted from
 * arguments by the base ApeException.
 */
namespace Modules {
	internal sealed class ModDbdException : App.Errors.ApeException {

		public ModDbdException() : base("mod_dbd exception") { }
		public ModDbdException(string message) : base(message) { }
		public ModDbdException(string message, params object[] args) : base(message, args) { }
	}

}
