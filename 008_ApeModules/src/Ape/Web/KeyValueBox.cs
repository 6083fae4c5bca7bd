/*
 * A mutable key-value holder; because it is a class, edits through any reference are seen by every
 * holder.
 */
namespace Ape.Web {
	internal class KeyValueBox<TKey, TValue> {
		public TKey Key;
		public TValue Value;

		public KeyValueBox(TKey key,TValue value) {
			Key = key;
			Value = value;
		}
    }
}
