/*
 * Tracks, per player ID, a set of lock keys that suppress shooting. A player counts as locked
 * while any key remains, because empty sets are dropped on removal.
 */
using System.Collections.Generic;
namespace EvtaLix.Core
{
    // Centralized replacement for ad-hoc static shoot suppression fields.
    // Keys should be provider-local and stable, not visible UI names.
    public sealed class ShootLocks
    {
        private readonly Dictionary<int, HashSet<object>> locks =
            new Dictionary<int, HashSet<object>>();

        public void Add(int playerId, object key)
        {
            // Null keys are ignored here and in Remove, so they never create or clear a lock.
            if (key == null) return;
            if (!locks.TryGetValue(playerId, out HashSet<object> set))
                locks[playerId] = set = new HashSet<object>();
            set.Add(key);
        }

        public void Remove(int playerId, object key)
        {
            if (key == null || !locks.TryGetValue(playerId, out HashSet<object> set)) return;
            set.Remove(key);
            if (set.Count == 0) locks.Remove(playerId);
        }

        public bool Contains(int playerId) => locks.ContainsKey(playerId);
        public void Clear() => locks.Clear();
    }
}
