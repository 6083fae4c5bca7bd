/*
 * Pairs a cache store type with the key of an entry in that store.
 */
namespace ApeCache
{
    struct CacheStoreEntry
    {
        public AccessDecision StoreType;
        public string StoreKey;

        public CacheStoreEntry(AccessDecision storeType, string storeKey)
        {
            StoreType = storeType;
            StoreKey = storeKey;
        }
    }
}
