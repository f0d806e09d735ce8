/*
 * Makes a hit player moonwalk for 2.5 seconds. MoonwalkRound names Moonwalk as its Rpc type, and
 * RPCA_Hit checks that the victim exists and is active, starts a trick keyed "Moonwalk" with
 * Duration and Lockout, and gives the Moonwalking curse for Duration. The curse bursts when it
 * begins, puffs small clouds at the feet while it runs, and ends the same trick key on finish.
 */
using System.Linq;
using UnityEngine;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public static class Moonwalk
    {
        public const float Duration = 2.5f;
        public const float Lockout = 2.5f;
        internal static readonly Color Col = new Color(0.85f, 0.75f, 1f, 1f);

        [UnboundRPC]
        internal static void RPCA_Hit(int victimId, int dir)
        {
            Player p = ZenUtil.GetPlayer(victimId);
            if (p == null || !ZenUtil.IsActive(p))
            {
                return;
            }
            Tricks.Start("Moonwalk", victimId, Duration, Lockout);
            Curse.Give<Moonwalking>(p, Duration);
        }
    }

    public class MoonwalkRound : HitTrickRound
    {
        protected override System.Type Rpc
        {
            get { return typeof(Moonwalk); }
        }
    }

    public class Moonwalking : Curse
    {
        private float note;

        protected override void Begin()
        {
            ZenFx.Burst(p.transform.position, new Color(Moonwalk.Col.r, Moonwalk.Col.g, Moonwalk.Col.b, 0.5f), 0.4f, 2.4f, 0.25f);
        }

        protected override void Tick()
        {
            // note counts down each frame and starts at zero, so the first Tick emits a puff and
            // later ones emit about every 0.12 seconds.
            note -= Time.deltaTime;
            if (note > 0f)
            {
                return;
            }
            note = 0.12f;
            // Scale is floored at 0.7. With scale 1, the puff sits 0.9 units below the center and
            // up to 0.5 units to either side.
            float s = Mathf.Max(0.7f, p.transform.localScale.x);
            ZenFx.Puff((Vector2)p.transform.position + new Vector2(UnityEngine.Random.Range(-0.5f, 0.5f) * s, -0.9f * s), new Color(Moonwalk.Col.r, Moonwalk.Col.g, Moonwalk.Col.b, 0.8f), 1, 1.2f, 0.07f, 0.45f);
        }

        protected override void Finish()
        {
            if (p != null)
            {
                // The key and id must match the Tricks.Start call in RPCA_Hit.
                Tricks.End("Moonwalk", p.playerID);
            }
        }
    }
}
