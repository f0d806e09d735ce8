/*
 * A hit leads to RPCA_Hit, which anchors the victim at their position at that moment, starts the
 * "RubberBand" trick with its lockout and gives them the RubberBanded curse. The curse reads that
 * anchor in Begin and draws a peg at it. Each Tick redraws a band from the peg to the player and
 * snaps them once near the end. FixedTick pulls the player's velocity back whenever they stray
 * past the slack. Finish ends the trick, so the lockout, duration and curse all start from the
 * same hit.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using ModdingUtils.Extensions;
using ModdingUtils.RoundsEffects;
using UnityEngine;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // A hit ties the victim to the spot where they stood; the band pulls them
    // back toward it and snaps them there when it runs out.
    public static class RubberBand
    {
        public const float Duration = 2f;
        public const float Lockout = 2f;
        public const float Slack = 2.5f;
        public const float Pull = 28f;
        public const float MaxSnap = 90f;
        internal static readonly Color Col = new Color(0.86f, 0.52f, 0.30f, 1f);
        /// <summary>
        /// Keyed by playerID; a new hit overwrites the victim's anchor.
        /// </summary>
        internal static readonly Dictionary<int, Vector2> anchor = new Dictionary<int, Vector2>();

        [UnboundRPC] internal static void RPCA_Hit(int victimId, int dir)
        {
            Player p = EvtaLix.Core.ZenUtil.GetPlayer(victimId);
            // An unknown or inactive victim gets no anchor, trick or curse.
            if (p == null || !EvtaLix.Core.ZenUtil.IsActive(p)) return;
            anchor[victimId] = p.transform.position;
            Tricks.Start("RubberBand", victimId, Duration, Lockout);
            Curse.Give<RubberBanded>(p, Duration);
        }
    }

    public class RubberBandRound : HitTrickRound
    {
        protected override Type Rpc { get { return typeof(RubberBand); } }
    }

    // The curse end of the line. Movement past the slack is pulled back
    // toward the anchor, and just before the curse ends the band snaps the
    // player toward it.
    public class RubberBanded : Curse
    {
        private LineRenderer band;
        private SpriteRenderer peg;
        private Vector2 at;
        private bool snapped;

        protected override void Begin()
        {
            Vector2 a;
            // Without a recorded anchor the band is tied to wherever the player is when the curse
            // begins.
            at = RubberBand.anchor.TryGetValue(p.playerID, out a) ? a : (Vector2)p.transform.position;
            peg = ZenSprites.MakeSprite("Zen_BandPeg", ZenSprites.Circle, at, new Color(0.45f, 0.30f, 0.20f, 1f), 14);
            peg.transform.SetParent(transform, true);
            peg.transform.localScale = Vector3.one * 0.35f;
            GameObject go = new GameObject("Zen_RubberBand");
            go.transform.SetParent(transform, false);
            band = go.AddComponent<LineRenderer>();
            band.useWorldSpace = true;
            band.sharedMaterial = Limbs.SpriteMaterial();
            band.positionCount = 12;
            band.numCapVertices = 2;
            band.startColor = band.endColor = RubberBand.Col.linear;
            band.sortingLayerName = "MostFront";
            band.sortingOrder = 13;
            ZenFx.Burst(at, new Color(RubberBand.Col.r, RubberBand.Col.g, RubberBand.Col.b, 0.5f), 0.3f, 1.8f, 0.2f);
        }

        protected override void Finish() { if (p != null) Tricks.End("RubberBand", p.playerID); }

        protected override void Tick()
        {
            Vector2 now = p.transform.position;
            float dist = Vector2.Distance(now, at);
            // The band thins as it stretches: 0.16 at 2.5 units or less, 0.06 at 12.5 or more; at
            // 7.5 units the blend is 0.5, giving 0.11.
            float w = Mathf.Lerp(0.16f, 0.06f, Mathf.Clamp01((dist - 2.5f) / 10f));
            band.startWidth = band.endWidth = w;
            // A slack band sags toward the middle, e.g. at 0.5 units the dip is 2 × 0.35 = 0.7
            // below the straight line.
            float dip = Mathf.Max(0f, 2.5f - dist) * 0.35f;
            for (int i = 0; i < 12; i++)
            {
                float t2 = i / 11f;
                Vector2 v = Vector2.Lerp(at, now, t2) + Vector2.down * Mathf.Sin(t2 * Mathf.PI) * dip;
                band.SetPosition(i, v);
            }
            // The snap fires once, when 0.08 s or less of the curse is left. The sound plays on
            // every machine, but only the owner launches, and only if farther than 1 unit.
            if (!snapped && left <= 0.08f)
            {
                snapped = true;
                ZenAudio.Play("Sfx_Whip.wav", 0.08f, 1.3f);
                // The launch value is dist / 0.16 capped at MaxSnap: 8 units gives 50, while 20
                // units gives 125, which is cut to 90.
                if (Mine && dist > 1f)
                    ZenLaunch.Launch(p, at - now, Mathf.Min(RubberBand.MaxSnap, dist / 0.16f), 0.18f, false, true);
            }
        }

        protected override void FixedTick()
        {
            // Velocity is only changed on the owning machine.
            if (!Mine) return;
            Vector2 now = p.transform.position;
            Vector2 pull = at - now;
            float d = pull.magnitude;
            if (d <= RubberBand.Slack) return;
            Vector2 v = EvtaLix.Core.ZenUtil.GetVelocity(p);
            // The added speed grows with the distance past the slack: at d = 4.5 it is 2 × 28 ×
            // fixedDeltaTime, which is 1.12 toward the anchor with a 0.02 s step.
            EvtaLix.Core.ZenUtil.SetVelocity(p, v + pull / d * (d - RubberBand.Slack) * RubberBand.Pull * Time.fixedDeltaTime);
        }
    }
}
