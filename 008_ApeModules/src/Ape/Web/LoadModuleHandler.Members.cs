using Core;

namespace Ape.Web {
	internal partial class LoadModuleHandler {
		/// <summary>
		/// Loads the built-in module of that name (the path is not read: the modules are in this
		/// assembly); the context then takes the new module's directives.
		/// </summary>
		private bool RegisterModule(string name, string path, ConfigBlock context) {
			if (!provider.Load(name)) return false;
			if (context != null) context.LoadEntries();
			return true;
		}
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
