/*
 * Marks a hit player as bowled and makes them roll for a short time. The hit RPC stores which way
 * the victim rolls, starts the "Bowled" trick with its lockout and gives them the Rolling curse
 * for the same time. While the curse runs, Rolling spins three arc stripes around the player in
 * the stored direction and kicks up dust at their feet. The input patch reads the same direction
 * to drive the victim's movement. When the curse finishes it clears the trick's active time, and
 * the immunity time stays in place.
 */
using System;
using System.Collections.Generic;
using ModdingUtils.Extensions;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public static class Bowled
    {
        public const float Duration = 1.5f;
        public const float Lockout = 3f;

        internal static readonly Color Col = new Color(0.95f, 0.75f, 0.35f, 1f);
        /// <summary>
        /// Keyed by victim playerID and holding +1 or -1; Rolling.Tick and the input patch both
        /// read it and fall back to 1 when there is no entry.
        /// </summary>
        internal static readonly Dictionary<int, int> dir = new Dictionary<int, int>();

        [UnboundRPC]
        internal static void RPCA_Hit(int victimId, int rollDir)
        {
            Player victim = ZenUtil.GetPlayer(victimId);
            if (victim == null || !ZenUtil.IsActive(victim)) return;
            // Zero or any positive direction becomes 1 and a negative one becomes -1, so readers
            // only ever see a unit sign.
            dir[victimId] = rollDir >= 0 ? 1 : -1;
            Tricks.Start("Bowled", victimId, Duration, Lockout);
            Curse.Give<Rolling>(victim, Duration);
        }
    }

    public class BowledRound : HitTrickRound
    {
        protected override Type Rpc => typeof(Bowled);
    }

    public class Rolling : Curse
    {
        private LineRenderer[] stripes;
        private float spin;

        protected override void Begin()
        {
            ZenFx.Burst(p.transform.position, new Color(Bowled.Col.r, Bowled.Col.g, Bowled.Col.b, 0.6f), 0.4f, 2.6f, 0.25f);
            stripes = new LineRenderer[3];
            for (int i = 0; i < 3; i++)
            {
                GameObject line = new GameObject("Zen_RollStripe");
                line.transform.SetParent(transform, false);
                LineRenderer lr = line.AddComponent<LineRenderer>();
                lr.material = ZenSprites.LineMaterial;
                // Nine points per stripe, matching the inner loop in Tick that runs j from 0 to 8.
                lr.positionCount = 9;
                lr.useWorldSpace = true;
                lr.startWidth = lr.endWidth = 0.12f;
                lr.startColor = lr.endColor = new Color(1f, 0.95f, 0.8f, 0.85f);
                lr.sortingLayerName = "MostFront";
                lr.sortingOrder = 16;
                stripes[i] = lr;
            }
        }

        protected override void Finish()
        {
            if (p != null) Tricks.End("Bowled", p.playerID);
        }

        protected override void Tick()
        {
            if (stripes == null) return;

            int dir;
            int rollDir = Bowled.dir.TryGetValue(p.playerID, out dir) ? dir : 1;
            // Scale is floored at 0.7, so at scale 1 the stripe radius is 1.05 and it never drops
            // below 0.735.
            float size = Mathf.Max(0.7f, p.transform.localScale.x);
            // The spin turns at 720 degrees per second against the roll sign, so rolling right
            // (+1) lowers the angle and the stripes turn clockwise like a wheel.
            spin -= rollDir * 720f * Time.deltaTime;
            Vector2 center = p.transform.position;
            float r = 1.05f * size;
            for (int i = 0; i < 3; i++)
            {
                // The three stripes sit 120 degrees apart, and each arc spans 0.9 radians: j=0 is
                // at baseA and j=8 is at baseA+0.9.
                float baseA = (spin + i * 120f) * Mathf.Deg2Rad;
                for (int j = 0; j < 9; j++)
                {
                    float a = baseA + j / 8f * 0.9f;
                    stripes[i].SetPosition(j, center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r);
                }
            }

            // A dust puff appears on about 35% of frames, just below the player's centre.
            if (UnityEngine.Random.value < 0.35f)
                ZenFx.Puff(center + Vector2.down * 0.95f * size, new Color(0.8f, 0.75f, 0.65f, 0.7f),
                    1, 2f, 0.12f, 0.35f);
        }
    }
}
