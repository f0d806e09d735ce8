using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// For a few seconds the target's aim is taken over and he keeps firing at his own
    /// side, shown to everyone by marionette strings rising above him.
    /// </summary>
    public class Imperio : HomingSpell
    {
        public const float Duration = 3f;
        internal static readonly Color Lilac = new Color(0.78f, 0.62f, 1f, 1f);

        // playerId -> game-time the curse breaks
        internal static readonly Dictionary<int, float> until = new Dictionary<int, float>();

        protected override int Kind => 11;
        protected override Color Main => Lilac;
        protected override Color Core => new Color(0.95f, 0.9f, 1f, 1f);

        /// <summary>
        /// True only before the stored time. An expired entry stays in until until Puppet.Finish
        /// removes it.
        /// </summary>
        internal static bool Controlled(int id)
        {
            return until.TryGetValue(id, out var t) && Time.time < t;
        }

        protected override void Fly(Spell s, Vector2 pos)
        {
            if (Random.value < 0.7f)
                ZenFx.Puff(pos + Random.insideUnitCircle * 0.35f, new Color(Lilac.r, Lilac.g, Lilac.b, 0.6f),
                    1, 0.6f, Random.Range(0.08f, 0.16f), 0.45f);
        }

        protected override void OnHitAll(Player v)
        {
            // A second hit overwrites the entry, which restarts the full 3 s rather than adding to
            // it.
            until[v.playerID] = Time.time + Duration;
            Curse.Give<Puppet>(v, Duration); // the version everyone watches
            ZenFx.Puff(v.transform.position, Lilac, 10, 3f, 0.12f, 0.5f);
            ZenAudio.Play("Sfx_Wiggle.wav", 0.06f, 0.7f);
        }

        /// <summary>Where the puppet's gun is pointed while he is controlled — at his first
        /// teammate, aimed a little high.</summary>
        internal static Vector2 AimFor(Player p)
        {
            // Takes the first teammate. With none, the gun is pointed straight up.
            var foe = ZenUtil.Teammates(p).FirstOrDefault();
            if (foe == null) return Vector2.up;
            Vector2 to = foe.transform.position - p.transform.position;
            // A teammate 10 units to the right gives (10, 0.6) before normalising.
            to += Vector2.up * to.magnitude * 0.06f; // a touch high, growing with distance
            // Standing on the teammate would give a near-zero vector that cannot be normalised, so
            // up is used instead.
            return to.sqrMagnitude > 0.01f ? to.normalized : Vector2.up;
        }
    }

    // Overwrites the aim each input update while the curse runs, then holds "fire".
    [HarmonyPatch(typeof(GeneralInput), "Update")]
    internal static class ImperioInputPatch
    {
        private static void Postfix(GeneralInput __instance)
        {
            // Quick exit while nobody is cursed, since this runs on every input update.
            if (Imperio.until.Count == 0) return;
            var cd = __instance.GetComponent<CharacterData>();
            if (cd == null || cd.player == null) return;
            // Only the client for which ZenUtil.IsMine holds writes this player's input.
            if (!Imperio.Controlled(cd.player.playerID) || !ZenUtil.IsMine(cd.player)) return;

            Vector2 aim = Imperio.AimFor(cd.player);
            // Aim is written to the input, its last-aim copy and CharacterData, so none of them
            // keeps the player's own direction.
            __instance.aimDirection = aim;
            __instance.lastAimDirection = aim;
            cd.aimDirection = aim;
            // Fire is held down and a shield press is cancelled, so the puppet keeps shooting and
            // cannot block.
            __instance.shootIsPressed = true;
            __instance.shootWasPressed = true;
            __instance.shootWasReleased = false;
            __instance.shieldWasPressed = false;
        }
    }

    // ---- the puppet's show --------------------------------------------------------------

    /// <summary>Marionette strings rising from the target, so everyone can see that the
    /// curse is on.</summary>
    public class Puppet : Curse
    {
        private LineRenderer l, r;

        protected override void Begin()
        {
            Color col = new Color(Imperio.Lilac.r, Imperio.Lilac.g, Imperio.Lilac.b, 0f);
            Color mid = new Color(0.95f, 0.88f, 1f, 0.8f);
            l = Line(transform, mid, col, 0.04f, 13);
            r = Line(transform, mid, col, 0.04f, 13);
        }

        protected override void Tick()
        {
            Vector2 root = p.transform.position;
            // Scale is floored at 0.7 so the strings do not collapse into a tiny player.
            float s = Mathf.Max(0.7f, p.transform.localScale.x);
            float sway = Mathf.Sin(age * 5f) * 0.25f; // the strings sway side to side
            l.SetPosition(0, root + new Vector2(-0.45f * s, 0.2f * s));
            // String tops sit a fixed 7 units up, unscaled, and only they sway.
            l.SetPosition(1, root + new Vector2(-0.6f + sway, 7f));
            r.SetPosition(0, root + new Vector2(0.45f * s, 0.2f * s));
            r.SetPosition(1, root + new Vector2(0.6f + sway, 7f));
            // Strings fade out over the last 0.2 s of the curse.
            float fade = Mathf.Clamp01(left / 0.2f);
            var col = new Color(0.95f, 0.88f, 1f, 0.8f * fade);
            l.startColor = col; r.startColor = col;
            if (Random.value < 0.3f)
                ZenFx.Puff(root + new Vector2(Random.Range(-0.6f, 0.6f), Random.Range(0.5f, 3f)),
                    Imperio.Lilac, 1, 0.3f, 0.06f, 0.4f);
        }

        protected override void Finish()
        {
            // Removing the entry lets the input patch's empty check exit early again. If the
            // player is gone, -1 is removed, which matches no player.
            Imperio.until.Remove(p != null ? p.playerID : -1);
        }
    }
}
