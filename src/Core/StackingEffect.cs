using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace EvtaLix.Core
{

    // A card effect that lives as a component on its own child object of the
    // player. Picking the card again does not add a second component: the one
    // already live for that player gains a stack (Stacks / OnStacksChanged), and
    // removing the card takes a stack away, destroying the object with the last
    // one. The object is registered in stats.objectsAddedToPlayer so the game's
    // own reset cleans it up.
    //
    // RetireEffectsOnReset flags every effect on the player the moment a
    // FullReset begins, and Live / Add / Remove below treat a retired component
    // as one that no longer exists.
    public abstract class StackingEffect : MonoBehaviour
    {
        /// <summary>
        /// How many pickups this single effect represents. Raised on the next
        /// pickup via <see cref="Add{T}"/> and lowered via <see cref="Remove{T}"/>.
        /// </summary>
        public int Stacks { get; private set; } = 1;

        /// <summary>
        /// Set once a full reset has begun while this effect was on the player.
        /// Everything else here stops seeing it then.
        /// </summary>
        public bool Retired { get; internal set; }

        /// <summary>
        /// This player's live effect of type T, or null. A retired effect, or one
        /// whose object is missing from the given stats' objectsAddedToPlayer, is
        /// treated as already removed.
        /// </summary>
        public static T Live<T>(Player player, CharacterStatModifiers stats = null) where T : StackingEffect
        {
            // A null player has no effect.
            if (player == null) return null;
            foreach (var existing in player.GetComponentsInChildren<T>(true))
            {
                if (existing == null || existing.Retired) continue;
                // With stats given, an effect whose object has been taken out of
                // objectsAddedToPlayer counts as gone even before it is destroyed.
                if (stats != null && !stats.objectsAddedToPlayer.Contains(existing.gameObject)) continue;
                return existing;
            }
            return null;
        }

        /// <summary>
        /// Increases this player's live effect by one stack, or creates it if there
        /// isn't one (a retired one does not count as existing).
        /// </summary>
        public static T Add<T>(Player player, CharacterStatModifiers stats) where T : StackingEffect
        {
            var existing = Live<T>(player, stats);
            if (existing != null)
            {
                // A new component starts at one stack. OnStacksChanged fires only on later
                // changes, never on creation.
                existing.Stacks++;
                existing.OnStacksChanged();
                return existing;
            }

            var obj = new GameObject("Zen_" + typeof(T).Name);
            obj.transform.SetParent(player.transform, false);
            var created = obj.AddComponent<T>();
            // Creating an effect needs non-null stats. Registering the object here lets the game's
            // reset destroy it.
            stats.objectsAddedToPlayer.Add(obj);
            return created;
        }

        /// <summary>
        /// Reduces this player's live effect by one stack; removes the component entirely
        /// once the last stack is gone.
        /// </summary>
        public static void Remove<T>(Player player, CharacterStatModifiers stats) where T : StackingEffect
        {
            var existing = Live<T>(player, stats);
            if (existing == null) return;

            if (existing.Stacks > 1)
            {
                existing.Stacks--;
                existing.OnStacksChanged();
            }
            else
            {
                // Taken out of the list first, because Destroy takes effect only at the end of the
                // frame. A Live call that passes stats in that same frame already skips it.
                stats.objectsAddedToPlayer.Remove(existing.gameObject);
                Object.Destroy(existing.gameObject);
            }
        }

        protected virtual void OnStacksChanged() { }
    }

    // Retire every one of the player's stacking effects the instant a full
    // reset begins.
    [HarmonyPatch(typeof(Player), "FullReset")]
    static class RetireEffectsOnReset
    {
        /// <summary>
        /// A prefix runs before FullReset's own body, so effects are retired before the reset
        /// clears anything. An Add after that point creates a fresh effect.
        /// </summary>
        static void Prefix(Player __instance)
        {
            try
            {
                foreach (var effect in __instance.GetComponentsInChildren<StackingEffect>(true))
                    if (effect != null) effect.Retired = true;
            }
            catch { }
        }
    }
}
