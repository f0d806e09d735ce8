/*
 * The owner's client checks whether its player is touching a teammate and then broadcasts an RPC.
 * On every client, that RPC shows a slap sprite with particles and gives both players a timed
 * buff. HighFive only handles touch detection and cooldown. SlapPop animates the hand sprite.
 * HighFiveBuff scales movement speed and fire rate, heals every frame, and undoes the stat change
 * when its object is destroyed.
 */
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // High Five: touch a teammate to raise a high-five hand. For a few seconds both of you heal and move/attack faster.
    public class HighFive : StackingEffect
    {
        public const float Cooldown = 10f;
        public const float Duration = 5f;
        public const float HealPerSecond = 15f;
        public const float SpeedBoost = 1.25f;       // movement multiplier while buffed
        public const float AttackBoost = 1.25f;      // fire-rate divisor (higher = faster)
        /// <summary>
        /// Extra slack, in world units, added to the two hit radii when deciding whether the
        /// players are touching.
        /// </summary>
        public const float TouchGap = 0.35f;

        private Player owner;
        /// <summary>
        /// This counts down only on the owner's client. The teammate gets no cooldown from this
        /// component.
        /// </summary>
        private float cooldownLeft;

        private void Start()
        {
            owner = GetComponentInParent<Player>();
        }

        private void Update()
        {
            if (cooldownLeft > 0f) cooldownLeft -= Time.deltaTime;
            // Only the owning client checks for touches, so the RPC is sent once and not from
            // every client.
            if (owner == null || !ZenUtil.IsMine(owner) || !ZenUtil.IsActive(owner) || cooldownLeft > 0f) return;
            foreach (Player mate in ZenUtil.Teammates(owner))
            {
                // For example, radii of 0.5 and 0.5 give a reach of 0.5 + 0.5 + 0.35 = 1.35.
                float reach = ZenUtil.HitRadius(owner) + ZenUtil.HitRadius(mate) + TouchGap;
                if (Vector2.Distance(owner.transform.position, mate.transform.position) <= reach)
                {
                    cooldownLeft = Cooldown;
                    // With 3 stacks, extra is 2, so the duration is 5 + 4 = 9s and the heal is 15
                    // + 10 = 25 HP/s. With 1 stack, extra is 0.
                    int extra = Mathf.Max(0, Stacks - 1);
                    float duration = Duration + 2f * extra;                 // +2s per extra card
                    float heal = HealPerSecond + 5f * extra;                // +5 hp/s per extra card
                    NetworkingManager.RPC(typeof(HighFive), nameof(RPCA_HighFive), owner.playerID, mate.playerID, duration, heal);
                    // Only the first teammate found in range gets the high five on a given
                    // trigger.
                    return;
                }
            }
        }

        [UnboundRPC]
        private static void RPCA_HighFive(int aId, int bId, float duration, float heal)
        {
            Player a = ZenUtil.GetPlayer(aId);
            Player b = ZenUtil.GetPlayer(bId);
            // A player that can't be resolved on this client cancels the whole effect, including
            // the visuals.
            if (a == null || b == null) return;
            // The effects appear halfway between the two players, 1.2 units above them.
            Vector2 mid = ((Vector2)a.transform.position + (Vector2)b.transform.position) * 0.5f + Vector2.up * 1.2f;
            GameObject hand = ZenSprites.MakeSprite("Zen_HighFive", ZenSprites.Load("Spr_HighFive.png", 2.2f), mid, Color.white, 18).gameObject;
            hand.AddComponent<SlapPop>();
            ZenFx.Burst(mid, new Color(1f, 0.9f, 0.4f, 0.8f), 0.4f, 4f, 0.3f);
            ZenFx.Puff(mid, new Color(1f, 0.95f, 0.5f), 14, 9f, 0.2f, 0.5f);
            // The buff is created on every client, so each client changes its own copy of the
            // stats.
            HighFiveBuff.Give(a, duration, heal);
            HighFiveBuff.Give(b, duration, heal);
        }
    }

    // A short hand-slap pop: grows in, wobbles, drifts up and fades.
    public class SlapPop : MonoBehaviour
    {
        private float age;
        private SpriteRenderer sr;

        private void Start()
        {
            sr = GetComponent<SpriteRenderer>();
        }

        private void Update()
        {
            age += Time.deltaTime;
            // The scale grows from 0.3 to 1.3 over 0.12s, then settles back to 1 by 0.32s.
            float s = age < 0.12f ? Mathf.Lerp(0.3f, 1.3f, age / 0.12f) : Mathf.Lerp(1.3f, 1f, Mathf.Clamp01((age - 0.12f) / 0.2f));
            transform.localScale = new Vector3(s, s, 1f);
            // The wobble is ±8 degrees at 30 rad/s. The clamp shrinks it to zero at age 1s.
            transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(age * 30f) * 8f * Mathf.Clamp01(1f - age));
            transform.position += Vector3.up * Time.deltaTime * 0.6f;
            // Alpha stays at 1 until 0.7s, then falls linearly to 0 at 1.1s, just as the object is
            // destroyed.
            if (sr != null) sr.color = new Color(1f, 1f, 1f, 1f - Mathf.Clamp01((age - 0.7f) / 0.4f));
            if (age > 1.1f) Destroy(gameObject);
        }
    }

    // The motion boost itself: a Zen_HighFiveBuff object that lifts the player's speed + fire rate and heals over time,
    // removing the boost and destroying itself when the duration ends.
    public class HighFiveBuff : MonoBehaviour
    {
        private Player p;
        private float left;
        private bool applied;
        private float heal = HighFive.HealPerSecond;
        private float sparkle;

        /// <summary>
        /// Keyed by playerID, so each player holds at most one buff and repeat gives don't stack
        /// the speed multipliers.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<int, HighFiveBuff> active =
            new System.Collections.Generic.Dictionary<int, HighFiveBuff>();

        public static void Give(Player player, float duration, float healPerSecond)
        {
            // Re-giving while buffed tops the duration up and adopts the new heal rate.
            if (active.TryGetValue(player.playerID, out HighFiveBuff existing) && existing != null)
            {
                // The remaining time is replaced, not added to. For example, 2s left plus a new 5s
                // give leaves 5s.
                existing.left = duration;
                existing.heal = healPerSecond;
                return;
            }
            var obj = new GameObject("Zen_HighFiveBuff");
            obj.transform.SetParent(ZenSprites.Root, false);
            var buff = obj.AddComponent<HighFiveBuff>();
            buff.p = player;
            buff.left = duration;
            buff.heal = healPerSecond;
            buff.Apply();
            active[player.playerID] = buff;
        }

        private void Apply()
        {
            // The applied flag makes sure the stats are multiplied at most once, so Revert divides
            // by exactly what was applied.
            if (applied || p == null) return;
            applied = true;
            p.data.stats.movementSpeed *= HighFive.SpeedBoost;
            // attackSpeed is divided. As the constant's comment says, a larger divisor means
            // faster firing.
            p.data.weaponHandler.gun.attackSpeed /= HighFive.AttackBoost;
        }

        private void Revert()
        {
            if (!applied || p == null) return;
            applied = false;
            p.data.stats.movementSpeed /= HighFive.SpeedBoost;
            p.data.weaponHandler.gun.attackSpeed *= HighFive.AttackBoost;
        }

        private void Update()
        {
            left -= Time.deltaTime;
            // Destroying the object runs OnDestroy, which reverts the stats and clears the
            // registry entry.
            if (p == null || left <= 0f) { Destroy(gameObject); return; }
            // While the player is inactive, the timer still runs but there is no healing or
            // sparkle.
            if (!ZenUtil.IsActive(p)) return;
            p.data.healthHandler.Heal(heal * Time.deltaTime);
            sparkle -= Time.deltaTime;
            if (sparkle <= 0f)
            {
                // This gives one small sparkle puff every 0.2s while the player heals.
                sparkle = 0.2f;
                ZenFx.Puff(p.transform.position, new Color(1f, 0.9f, 0.4f), 2, 2.5f, 0.12f, 0.5f);
            }
        }

        private void OnDestroy()
        {
            Revert();
            // The entry is removed only if it still points at this instance, so a newer buff for
            // the same player is left alone.
            if (p != null && active.TryGetValue(p.playerID, out HighFiveBuff cur) && cur == this) active.Remove(p.playerID);
        }
    }
}
