/*
 * Passes response bytes through to innerStream and, once per stream as the injected flag records,
 * writes ScriptInjection in place of the first closing head tag that lies whole inside one buffer.
 */
namespace Capture {
	internal sealed partial class DeveloperScriptStream {
		private bool injected;

		/// <summary>
		/// Writes the output, the first &lt;/head&gt; (any case) replaced by the script and its own
		/// closing tag.
		/// </summary>
		private void WriteInjected(byte[] buffer, int offset, int count) {
			int at = injected ? -1 : IndexOfHeadEnd(buffer, offset, count);
			if (at < 0) {
				innerStream.Write(buffer, offset, count);
				return;
			}
			injected = true;
			innerStream.Write(buffer, offset, at - offset);
			byte[] script = context.Response.ContentEncoding.GetBytes(ScriptInjection);
			innerStream.Write(script, 0, script.Length);
			// Skips the seven bytes of the tag. With offset 0, count 100 and the tag at 40, bytes
			// 0 to 39 are written, then the script, then bytes 47 to 99.
			int rest = at + HeadEnd.Length;
			innerStream.Write(buffer, rest, offset + count - rest);
		}

		private const string HeadEnd = "</head>";

		private static int IndexOfHeadEnd(byte[] buffer, int offset, int count) {
			for (int i = offset; i <= offset + count - HeadEnd.Length; i++) {
				int j = 0;
				while (j < HeadEnd.Length && char.ToLowerInvariant((char) buffer[i + j]) == HeadEnd[j]) j++;
				if (j == HeadEnd.Length) return i;
			}
			return -1;
		}
	}
}
