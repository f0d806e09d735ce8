using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Second Wind heals back three quarters of the damage another player deals you, spread over
    // three seconds. DoDamage runs on the target once per hit, so the patch listens there; the
    // waiting mends ride the bearer and are wiped when the bearer is no longer active.
    [HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    internal static class SecondWindPatch
    {
        // Health before the hit, so the card answers for what the bearer actually lost.
        private static void Prefix(HealthHandler __instance, out float __state)
        {
            CharacterData d = __instance.GetComponent<CharacterData>();
            // Runs before the damage lands. Without CharacterData the Postfix returns before using
            // this value.
            __state = d != null ? d.health : 0f;
        }

        private static void Postfix(HealthHandler __instance, Player damagingPlayer, float __state)
        {
            // An error here is swallowed, so a failing card never breaks the damage call it rides
            // on.
            try
            {
                if (damagingPlayer == null) return;
                CharacterData d = __instance.GetComponent<CharacterData>();
                // Self-damage, damage with no attacker and hits on a dead bearer queue nothing.
                if (d == null || d.player == null || damagingPlayer == d.player || d.dead) return;

                // Measured from the health change rather than the damage argument. For example,
                // 100 falling to 60 gives 40.
                float took = __state - d.health;
                if (took <= 0f) return;

                SecondWind sw = StackingEffect.Live<SecondWind>(d.player);
                if (sw != null) sw.Queue(took);
            }
            catch { }
        }
    }

    public class SecondWind : StackingEffect
    {
        public const float Portion = 0.75f;
        public const float Over = 3f;

        private Player player;
        private struct Mend { public float perSec, left; }
        private readonly List<Mend> mends = new List<Mend>();

        private void Start() => player = this.GetComponentInParent<Player>();

        internal void Queue(float damage)
        {
            if (Retired || damage <= 0f) return;
            // 40 damage becomes 40 × 0.75 / 3 = 10 health a second for 3 seconds, 30 in all.
            mends.Add(new Mend { perSec = damage * Portion / Over, left = Over });
        }

        private void Update()
        {
            if (player == null || mends.Count == 0) return;
            // Pending mends are dropped rather than paid out once the bearer is back in play.
            if (!ZenUtil.IsActive(player)) { mends.Clear(); return; }

            float dt = Time.deltaTime;
            float owed = 0f;
            // Walked backwards so RemoveAt does not skip the next mend.
            for (int i = mends.Count - 1; i >= 0; i--)
            {
                Mend m = mends[i];
                // The last frame pays only the time that is left, so each mend heals exactly its
                // portion.
                float span = Mathf.Min(dt, m.left);
                owed += m.perSec * span;
                m.left -= span;
                if (m.left <= 0f) mends.RemoveAt(i);
                else mends[i] = m;
            }
            // At full health this frame's payment is not banked; the time still runs out.
            if (owed > 0f && player.data.health < player.data.maxHealth) player.data.healthHandler.Heal(owed);

            // An occasional green puff while mends are pending.
            if (Random.value < 0.12f)
            {
                float size = Mathf.Max(0.7f, player.transform.localScale.x);
                ZenFx.Puff((Vector2)player.transform.position + new Vector2(Random.Range(-0.5f, 0.5f) * size, Random.Range(-0.2f, 0.6f) * size),
                    new Color(0.6f, 1f, 0.7f, 0.5f), 1, 0.8f, Random.Range(0.08f, 0.14f), 0.7f);
            }
        }
    }
}
