/*
 * Memoizing lookup: the indexer runs the evaluator the first time a key is requested, stores the
 * result and returns that stored result until Invalidate empties the whole cache.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Common
{
    public sealed class Cache<TKey, TValue>
    {
        private readonly Func<TKey, TValue> evaluator;
        private readonly Dictionary<TKey, TValue> cache = new Dictionary<TKey, TValue>();

        public Cache(Func<TKey, TValue> evaluator)
        {
            this.evaluator = evaluator ?? throw new ArgumentNullException(nameof(evaluator));
        }

        public TValue this[TKey key]
        {
            get
            {
                // Null results are stored too, so the evaluator runs only once per key; a null key
                // throws from Dictionary.
                if (cache.TryGetValue(key, out TValue value))
                {
                    return value;
                }
                else
                {
                    value = evaluator(key);
                    cache.Add(key, value);
                    return value;
                }
            }
        }

        public void Invalidate()
        {
            cache.Clear();
        }
    }
}
