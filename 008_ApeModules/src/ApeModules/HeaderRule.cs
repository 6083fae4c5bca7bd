/*
 * Parses a header directive's argument text into actions. The constructor rejects fewer than two
 * arguments with NotEnoughArgumentsException.
 */
using System;
using Talvotra.Ape;
using Newtonsoft.Json.Linq;

namespace ApeModules
{
	internal sealed partial class HeaderRule : ArgumentList
	{
		public HeaderRule(string arguments, string directive) : base(arguments, directive, true) {
			if (base.arguments.Count < 2) {
				throw new App.Errors.NotEnoughArgumentsException();
			}
		}

		public HeaderAction CreateResponseAction() {
			return CreateAction(HandlerMode.Response);
		}

		public HeaderAction CreateRequestAction() {
			return CreateAction(HandlerMode.Request);
		}

		/// <summary>
		/// Keywords match after trimming and ignoring case, so ' Set ' gives a SetHeaderAction. An
		/// unknown keyword throws ParseException naming it.
		/// </summary>
		private static HeaderAction CreateAction(string name) {
			string m = ((name.ToLowerInvariant().Trim()));
			switch (m) {
				case "set":
					return new SetHeaderAction();
				case "append":
					return new AppendHeaderAction();
				case "add":
					return new AddHeaderAction();
				case "unset":
					return new UnsetHeaderAction();
				case "echo":
					return new EchoHeaderAction();
				case "merge":
					return new MergeHeaderAction();
				case "edit":
					return new EditHeaderAction();
				default:
					throw new App.Errors.ParseException("Unknown action '{0}'", new object[] {name});
			}
		}

		/// <summary>
		/// Only onsuccess and always are recognised, in any case and with spaces trimmed. Any other
		/// text yields MatchScope.None.
		/// </summary>
		private static MatchScope ParseMatchScope(string text) {
			string m = ((text.ToLowerInvariant().Trim()));
			if (m != null && m == "onsuccess") {
				return MatchScope.OnSuccess;
			} else if (m != null && m == "always") {
				return MatchScope.Always;
			} else {
				return MatchScope.None;
			}
		}
	}
}
