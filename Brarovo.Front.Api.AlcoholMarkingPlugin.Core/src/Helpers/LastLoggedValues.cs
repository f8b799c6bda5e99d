/*
 * Keeps the last value seen per key under a lock and reports whether a new value differs, wiping
 * the whole store when a new key would exceed capacity.
 */
using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;

public sealed class LastLoggedValues(int capacity)
{
    private readonly Dictionary<string, string> values = new Dictionary<string, string>();

    private readonly object sync = new object();

    public bool IsChanged(string key, string value)
    {
        lock (sync)
        {
            string oldValue;
            // An equal stored value counts as unchanged and nothing is written.
            if (values.TryGetValue(key, out oldValue) && oldValue == value)
            {
                return false;
            }

            // Only a new key at full capacity clears the store, so every other key then reports
            // changed on its next call.
            if (!values.ContainsKey(key) && values.Count >= capacity)
            {
                values.Clear();
            }

            values[key] = value;
            return true;
        }
    }

    public void Clear()
    {
        lock (sync)
        {
            values.Clear();
        }
    }

    public bool Forget(string key)
    {
        lock (sync)
        {
            // Returns false when the key was not stored.
            return values.Remove(key);
        }
    }
}
