/*
 * Tracks a per-shooter mark: when an ordinary bullet hits an enemy, that enemy becomes the
 * shooter's target, and the shooter's next HomingShots firing frames attach a homing prefab
 * borrowed from the card named "homing". BullseyeRound.OnBulletStart makes that choice once per
 * frame per shooter. Homing bullets get the prefab; other bullets get a BullseyeHit effect, which
 * calls Mark when it lands. Mark stores the target and shows the BullseyeMark sprite, while Clear
 * and Hide remove them. While a tracked Homing.Update runs, the Harmony patches set the
 * thread-static Forced, so GetClosestPlayer returns the marked player instead of the nearest
 * enemy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Effects
{
    // Bullseye: each time this gun lands a hit, the next 3 shots curve toward that player
    public class BullseyeRound : BulletMod
    {
        /// <summary>
        /// Counts firing frames, not bullets: all bullets spawned in one frame share a single
        /// decrement.
        /// </summary>
        public const int HomingShots = 3;

        /// <summary>
        /// Set only for homing bullets, to the player their Homing clone was registered against.
        /// </summary>
        private Player target;
        private bool homing;

        /// <summary>
        /// Per-shooter state. A targetId of -1 means no mark. lastFrame and lastHoming cache the
        /// current frame's decision, so every bullet of a multi-bullet shot gets the same answer.
        /// </summary>
        internal class State
        {
            public int targetId = -1;
            public int shotsLeft;
            public int lastFrame = -1;
            public bool lastHoming;
        }

        /// <summary>
        /// Keyed by shooter playerID. Entries are created lazily by For and are not removed by any
        /// shown code, so state carries over between rounds.
        /// </summary>
        private static readonly Dictionary<int, State> states = new Dictionary<int, State>();

        internal static State For(Player p)
        {
            State s;
            if (!states.TryGetValue(p.playerID, out s)) { s = new State(); states[p.playerID] = s; }
            return s;
        }

        /// <summary>
        /// Marking again overwrites the target and refills shotsLeft to 3, even if homing shots
        /// remain for a previous victim.
        /// </summary>
        internal static void Mark(Player shooter, Player victim)
        {
            State s = For(shooter);
            s.targetId = victim.playerID;
            s.shotsLeft = HomingShots;
            BullseyeMark.Show(shooter, victim);
        }

        internal static void Clear(Player shooter)
        {
            State s = For(shooter);
            s.targetId = -1;
            s.shotsLeft = 0;
            BullseyeMark.Hide(shooter);
        }

        protected override void OnBulletStart()
        {
            State s = For(shooter);

            // Trace: a shot spawns three bullets in frame 100 with shotsLeft 3. The first bullet
            // sets lastFrame to 100, lastHoming to true and shotsLeft to 2. The other two skip
            // this block and reuse lastHoming.
            if (s.lastFrame != Time.frameCount)
            {
                s.lastFrame = Time.frameCount;
                Player t = ZenUtil.GetPlayer(s.targetId);
                // Homing needs remaining shots and a target that still exists and is active. If
                // shots remain but the target is gone, the else branch clears the whole mark.
                s.lastHoming = s.shotsLeft > 0 && t != null && ZenUtil.IsActive(t);
                if (s.lastHoming)
                {
                    s.shotsLeft--;
                    // After the last homing frame only the sprite is hidden. targetId stays set,
                    // but shotsLeft 0 makes later frames non-homing.
                    if (s.shotsLeft <= 0) BullseyeMark.Hide(shooter);
                }
                else if (s.shotsLeft > 0) Clear(shooter);
            }

            homing = s.lastHoming;
            if (homing)
            {
                target = ZenUtil.GetPlayer(s.targetId);
                BullseyeHoming.Attach(bullet, target);
                // Returning early means homing bullets never receive a BullseyeHit, so hits from
                // homing shots cannot refresh or move the mark.
                return;
            }

            ProjectileHit hit = bullet.GetComponentInChildren<ProjectileHit>();
            if (hit == null) return;
            // An existing component is reused, and the Contains check keeps the effect from being
            // registered twice in the hit's effects list.
            BullseyeHit comp = bullet.GetComponent<BullseyeHit>() ?? bullet.AddComponent<BullseyeHit>();
            comp.shooter = shooter;
            if (hit.effects != null && !hit.effects.Contains(comp)) hit.effects.Add(comp);
        }
    }

    // hijack "Homing"'s prefab instead of building a curve: its Update picks its curve from the target it has
    public static class BullseyeHoming
    {
        private static GameObject prefab;
        /// <summary>
        /// searched makes the scan run once even when nothing is found. In that case prefab stays
        /// null and Attach does nothing for the rest of the session.
        /// </summary>
        private static bool searched;
        [ThreadStatic] internal static Player Forced; // homing clone's Update in progress, aiming at this player

        /// <summary>
        /// Maps each Homing inside an attached clone to its forced target. Destroyed keys compare
        /// equal to null through Unity's overloaded ==, which the sweep in Attach relies on.
        /// </summary>
        internal static readonly Dictionary<Homing, Player> Targets = new Dictionary<Homing, Player>();

        private static GameObject Prefab()
        {
            if (searched) return prefab;
            searched = true;
            // FindObjectsOfTypeAll also returns loaded assets that are not in the scene. The first
            // card named "homing", in any letter case, whose spawn entry holds a Homing component
            // (inactive ones included) supplies the prefab.
            foreach (CardInfo c in Resources.FindObjectsOfTypeAll<CardInfo>())
            {
                if (c == null || c.cardName == null || c.cardName.ToLower() != "homing") continue;
                Gun gun = c.GetComponent<Gun>();
                if (gun == null || gun.objectsToSpawn == null) continue;
                foreach (ObjectsToSpawn s in gun.objectsToSpawn)
                {
                    if (s == null || s.AddToProjectile == null) continue;
                    if (s.AddToProjectile.GetComponentInChildren<Homing>(true) != null)
                    {
                        prefab = s.AddToProjectile;
                        return prefab;
                    }
                }
            }
            return prefab;
        }

        public static void Attach(GameObject bullet, Player target)
        {
            GameObject p = Prefab();
            if (p == null || target == null) return;
            if (Targets.Count > 64) // sweep for destroyed bullets
            {
                // Keys are copied to a new list because removing entries while enumerating the
                // dictionary would throw.
                foreach (Homing h in new List<Homing>(Targets.Keys)) if (h == null) Targets.Remove(h);
            }
            // Parenting the clone to the bullet makes it follow the bullet and be destroyed with
            // it.
            GameObject go = UnityEngine.Object.Instantiate(p, bullet.transform);
            go.transform.localPosition = Vector3.zero;
            foreach (Homing h in go.GetComponentsInChildren<Homing>(true)) Targets[h] = target;
        }
    }

    // a homing bullet aims at the actual target, not just the nearest of the target team
    [HarmonyPatch(typeof(Homing), "Update")]
    class BullseyeHomingUpdatePatch
    {
        static void Prefix(Homing __instance)
        {
            // Forced is reset first so a value left by an earlier Update cannot leak. Untracked
            // Homing instances, or ones whose target is inactive, keep the original nearest-player
            // behaviour.
            BullseyeHoming.Forced = null;
            Player t;
            if (__instance == null || !BullseyeHoming.Targets.TryGetValue(__instance, out t)) return;
            if (t != null && ZenUtil.IsActive(t)) BullseyeHoming.Forced = t;
        }
        /// <summary>
        /// Clearing after Update keeps GetClosestPlayer calls made outside a homing update
        /// unaffected.
        /// </summary>
        static void Postfix() { BullseyeHoming.Forced = null; }
    }

    [HarmonyPatch(typeof(PlayerManager), "GetClosestPlayer", new Type[] { typeof(Vector2), typeof(bool) })]
    class BullseyeClosestPlayerPatch
    {
        static bool Prefix(ref Player __result)
        {
            // Returning false skips the original method, and the caller receives __result instead.
            if (BullseyeHoming.Forced == null) return true;
            __result = BullseyeHoming.Forced;
            return false;
        }
    }

    // remembers who this round hit last, then re-targets the shooter's bullets at that player
    public class BullseyeHit : RayHitEffect
    {
        public Player shooter;
        private int lastFrame = -1; // only the first call in a frame counts

        /// <summary>
        /// Skips teammates, inactive victims and victims that are blocking. The method always
        /// returns canContinue, so other hit effects still run.
        /// </summary>
        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            if (lastFrame == Time.frameCount) return HasToReturn.canContinue;
            lastFrame = Time.frameCount;
            if (hit == null || hit.transform == null || shooter == null) return HasToReturn.canContinue;
            // The hit collider may sit on a child object, so the Player is found through the
            // parent hierarchy.
            Player victim = hit.transform.GetComponentInParent<Player>();
            if (victim == null || victim.teamID == shooter.teamID || !ZenUtil.IsActive(victim)) return HasToReturn.canContinue;
            if (victim.data.block != null && victim.data.block.IsBlocking()) return HasToReturn.canContinue;
            BullseyeRound.Mark(shooter, victim);
            return HasToReturn.canContinue;
        }
    }

    // floating white target above the marked player
    public class BullseyeMark : MonoBehaviour
    {
        /// <summary>
        /// One sprite per shooter, so two shooters marking the same victim each get their own
        /// sprite.
        /// </summary>
        private static readonly Dictionary<int, BullseyeMark> marks = new Dictionary<int, BullseyeMark>();

        private Player shooter;
        private Player victim;
        private SpriteRenderer sr;
        private float age;

        public static void Show(Player shooter, Player victim)
        {
            BullseyeMark m;
            // The m == null check catches a mark whose GameObject was destroyed while its entry
            // stayed in the dictionary.
            if (!marks.TryGetValue(shooter.playerID, out m) || m == null)
            {
                SpriteRenderer sr = ZenSprites.MakeSprite("Zen_Bullseye", ZenSprites.Load("Spr_Target.png", 0.9f), victim.transform.position,
                    Color.white, 19);
                m = sr.gameObject.AddComponent<BullseyeMark>();
                m.sr = sr;
                marks[shooter.playerID] = m;
                // Unsubscribed in OnDestroy, so a destroyed mark is not called on reset.
                ZenCleanup.OnReset += m.Kill;
            }
            m.shooter = shooter;
            m.victim = victim;
            // Resetting age restarts the pop-in scaling in LateUpdate each time the mark is
            // refreshed.
            m.age = 0f;
        }

        public static void Hide(Player shooter)
        {
            BullseyeMark m;
            if (marks.TryGetValue(shooter.playerID, out m) && m != null) UnityEngine.Object.Destroy(m.gameObject);
            // The entry is removed even when the sprite is already gone, so the next Show creates
            // a fresh one.
            marks.Remove(shooter.playerID);
        }

        private void Kill()
        {
            // Going through Clear resets the shooter's homing state as well as destroying this
            // object, via Hide.
            if (shooter != null) BullseyeRound.Clear(shooter);
            else if (this != null) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            ZenCleanup.OnReset -= Kill;
        }

        private void LateUpdate()
        {
            if (shooter == null || victim == null || !ZenUtil.IsActive(victim))
            {
                // Clear ends up destroying this object through Hide. Without a shooter there is no
                // state to reset, so the object destroys itself.
                if (shooter != null) BullseyeRound.Clear(shooter); else Destroy(gameObject);
                return;
            }
            age += Time.deltaTime;
            // Example: a victim scale of 1 places the mark 2.05 units above the player, and scales
            // below 0.6 are treated as 0.6.
            float size = Mathf.Max(0.6f, victim.transform.localScale.x);
            transform.position = victim.transform.position + Vector3.up * (1.5f * size + 0.55f);
            // Sine wobble of ±8% plus a pop-in term. At age 0 the scale is 1.48, and the extra
            // shrinks linearly to nothing by age 0.4.
            float bob = 1f + Mathf.Sin(age * 8f) * 0.08f + Mathf.Max(0f, 0.4f - age) * 1.2f;
            transform.localScale = Vector3.one * bob;
            // Spins 40 degrees per second.
            transform.rotation = Quaternion.Euler(0f, 0f, age * 40f);
        }
    }
}
