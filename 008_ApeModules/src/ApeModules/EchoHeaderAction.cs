/*
 * Header action for echo that is marked non-persistent and shows itself as HeadersActionEcho in
 * descriptions.
 */
using Talvotra.Ape;
using System.Web;

namespace ApeModules {
	internal sealed partial class EchoHeaderAction : HeaderAction {
		public EchoHeaderAction() {
			isPersistent = false;
		}

		public override string ToString() {
			return "HeadersActionEcho";
		}
	}
}
