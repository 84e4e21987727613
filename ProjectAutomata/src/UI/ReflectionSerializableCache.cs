/*
 * Lazily builds one TCache per key, runs its Init once, and returns that same instance on later
 * requests.
 */
using System.Collections.Generic;

namespace UI {
    public abstract class ReflectionSerializableCache<TType, TCache> where TCache : ReflectionSerializableCache<TType, TCache>, new() {
        protected abstract void Init(TType t);

        private static Dictionary<TType, TCache> cache = new Dictionary<TType, TCache>();

        public static TCache Get(TType t) {
            TCache _cache = null;
            // The dictionary is static, so each closed generic type keeps one shared cache whose
            // entries are never removed.
            if (!cache.TryGetValue(t, out _cache)) {
                _cache = new TCache();
                _cache.Init(t);
                cache.Add(t, _cache);
            }

            return _cache;
        }
    }
}
