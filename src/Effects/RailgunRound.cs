/*
 * Each frame the round's path since the last frame is sampled in short steps against the ground
 * mask. A wall is counted each time a sample goes from open space into solid ground. The first
 * wall halves the ProjectileHit damage and the second removes the bullet. A bullet spawned inside
 * ground starts with inside set, so that wall is never counted as an entry.
 */
using System;
using ModdingUtils.RoundsEffects;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // The round passes through the first wall it enters at half damage and
    // is removed at the second. A wall it was born inside does not count.
    public class RailgunRound : BulletMod
    {
        public const float WallDamage = 0.5f;
        const float Step = 0.20f;
        Vector2 last;
        bool inside, removed;
        int walls;
        ProjectileHit hit;

        protected override void OnBulletStart()
        {
            hit = bullet.GetComponent<ProjectileHit>();
            last = bullet.transform.position;
            inside = Physics2D.OverlapPoint(last, ZenUtil.GroundMask) != null;
        }

        protected override void OnBulletUpdate()
        {
            if (removed) return;
            Vector2 now = bullet.transform.position;
            float d = Vector2.Distance(last, now);
            // Samples are at most Step apart, so a fast bullet cannot jump over a wall between
            // frames; moving 0.9 units gives ceil(4.5) = 5 samples 0.18 apart, and a standstill
            // still takes one sample.
            int steps = Mathf.Max(1, Mathf.CeilToInt(d / Step));
            for (int i = 1; i <= steps; i++)
            {
                Vector2 p = Vector2.Lerp(last, now, i / (float)steps);
                bool solid = Physics2D.OverlapPoint(p, ZenUtil.GroundMask) != null;
                if (solid && !inside)
                {
                    walls++;
                    if (walls == 1)
                    {
                        if (hit != null) hit.damage *= WallDamage;
                    }
                    else { Remove(); return; }
                }
                // Tracking the previous sample makes a thick wall count once; leaving it and
                // entering again counts as a new wall.
                inside = solid;
            }
            last = now;
        }

        void Remove()
        {
            removed = true;
            // removed is set on every machine so the sampling stops, but only the shooter's
            // machine destroys the bullet.
            if (shooter == null || !ZenUtil.IsMine(shooter)) return;
            // Networked bullets are destroyed over the network, others locally.
            if (Photon.Pun.PhotonNetwork.OfflineMode || bullet.GetComponent<Photon.Pun.PhotonView>() == null)
                UnityEngine.Object.Destroy(bullet);
            else Photon.Pun.PhotonNetwork.Destroy(bullet);
        }
    }
}
