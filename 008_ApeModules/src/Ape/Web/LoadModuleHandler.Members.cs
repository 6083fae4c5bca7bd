using Core;

namespace Ape.Web {
	internal partial class LoadModuleHandler {
		// Not in the first commit: the module registry ([core-start]) writes it.
		private bool RegisterModule(string name, string path, ConfigBlock context) { throw new System.NotImplementedException(); }
	}

	/// <summary>
	/// The so_module's configuration in a context: it holds nothing.
	/// </summary>
	internal class DirectiveEntryState : IPolicy {
		public void Attach(IPolicy parent) {
		}

		public Verdict Evaluate(IRequestContext context) {
			return Verdict.Continue;
		}

		public string Describe(bool html) {
			return null;
		}

		public override string ToString() {
			return LoadModuleHandler.ModuleFolderName;
		}
	}
}
