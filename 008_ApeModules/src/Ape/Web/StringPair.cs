/*
 * Fixes KeyValueBox to string keys and values, keeping its public writable fields.
 */
namespace Ape.Web {
	internal class StringPair : KeyValueBox<string, string> {
		public StringPair(string key, string value) : base(key, value) { }
	}
}
