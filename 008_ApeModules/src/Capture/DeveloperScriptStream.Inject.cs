namespace Capture {
	internal sealed partial class DeveloperScriptStream {
		// Not in the first commit: written with the module.
		private void WriteInjected(byte[] buffer, int offset, int count) { throw new System.NotImplementedException(); }
	}
}
