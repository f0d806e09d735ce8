/*
 * Keeps one component per effect type on each player and counts its copies in Stacks. Add finds an
 * existing T under the player and bumps its count, or creates a child object holding a new T and
 * lists it in objectsAddedToPlayer. Remove steps the count down and, at one, unlists and destroys
 * the object. OnStacksChanged fires on every count change but not on creation.
 */
using UnityEngine;

namespace EvtaLix.Core
{
    public abstract class StackingEffect : MonoBehaviour
    {
        public int Stacks { get; private set; } = 1;

        public static T Add<T>(Player player, CharacterStatModifiers stats) where T : StackingEffect
        {
            var existing = player.GetComponentInChildren<T>();
            if (existing != null)
            {
                existing.Stacks++;
                existing.OnStacksChanged();
                return existing;
            }
            var go = new GameObject("Zen_" + typeof(T).Name);
            go.transform.SetParent(player.transform, false);
            var added = go.AddComponent<T>();
            stats.objectsAddedToPlayer.Add(go);
            return added;
        }

        public static void Remove<T>(Player player, CharacterStatModifiers stats) where T : StackingEffect
        {
            var existing = player.GetComponentInChildren<T>();
            if (existing == null) return;
            if (existing.Stacks > 1)
            {
                existing.Stacks--;
                existing.OnStacksChanged();
                return;
            }
            stats.objectsAddedToPlayer.Remove(existing.gameObject);
            Destroy(existing.gameObject);
        }

        protected virtual void OnStacksChanged() { }
    }
}
