/*
 * Throws a hit player around twice. The hit RPC starts a short "Ragdoll" trick and bounces the
 * victim at once with force 55. After Gap seconds, a delayed callback bounces them again at 45 if
 * they are still active. Each bounce plays a burst, a puff and a boing, pitched higher on the
 * second, and launches the victim in a random direction.
 */
using System;
using ModdingUtils.Extensions;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public static class Ragdoll
    {
        public const float First = 55f;
        public const float Second = 45f;
        public const float Gap = 0.45f;
        public const float Lockout = 0.5f;

        internal static readonly Color Col = new Color(1f, 0.85f, 0.55f, 1f);

        [UnboundRPC]
        internal static void RPCA_Hit(int victimId, int dir)
        {
            Player victim = ZenUtil.GetPlayer(victimId);
            if (victim == null || !ZenUtil.IsActive(victim)) return;
            // Active for Gap seconds and immune for Gap + Lockout, which is 0.95 seconds after the
            // hit.
            Tricks.Start("Ragdoll", victimId, Gap, Lockout);

            Bounce(victim, First, false);
            UnboundLib.ExtensionMethods.ExecuteAfterSeconds(Plugin.Instance, Ragdoll.Gap, delegate()
            {
                if (victim != null && ZenUtil.IsActive(victim)) Bounce(victim, Ragdoll.Second, true);
            });
        }

        private static void Bounce(Player victim, float force, bool second)
        {
            Vector2 pos = victim.transform.position;
            ZenFx.Burst(pos, new Color(Col.r, Col.g, Col.b, 0.6f), 0.3f, 2.4f, 0.2f);
            ZenFx.Puff(pos, new Color(0.9f, 0.88f, 0.82f, 0.8f), 6, 4f, 0.12f, 0.3f);
            ZenAudio.Play("Sfx_Boing.wav", 0.2f, second ? 1.2f : 1f);

            Vector2 dirv = UnityEngine.Random.insideUnitCircle;
            // Vectors shorter than about 0.22 become straight up, so normalizing always gives a
            // usable direction.
            if (dirv.sqrMagnitude < 0.05f) dirv = Vector2.up;
            ZenLaunch.Launch(victim, dirv.normalized, force, 0.25f, false, true);
        }
    }

    public class RagdollRound : HitTrickRound
    {
        protected override Type Rpc => typeof(Ragdoll);
    }
}
