/*
 * Provides helpers that restyle and move bullets, and a shot that flies straight and then splits
 * into parallel shots. StraightShot reads a bullet's trail look, copies it onto ZenBolt objects,
 * and shifts a bullet while keeping its RayCastTrail in step. SplitRound uses all three once, at
 * SplitTime.
 */
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    internal static class StraightShot
    {
        /// <summary>
        /// Without a trail this falls back to a fixed colour and size 0.4. Otherwise it uses the
        /// trail's start colour made opaque, and its width with the bullet's scale removed, times
        /// 1.2 and clamped to 0.25–1.2.
        /// </summary>
        public static void Look(GameObject bullet, out Color color, out float size)
        {
            color = new Color(1f, 0.9f, 0.55f, 1f);
            size = 0.4f;
            var t = bullet.GetComponentInChildren<TrailRenderer>();
            if (t == null)
                return;
            color = t.startColor;
            color.a = 1f;
            size = Mathf.Clamp(t.startWidth / YugeRound.ScaleOf(bullet) * 1.2f, 0.25f, 1.2f);
        }

        public static void CopyTrail(GameObject bullet, GameObject bolt)
        {
            var src = bullet.GetComponentInChildren<TrailRenderer>();
            var dst = bolt.GetComponent<TrailRenderer>();
            if (src == null || dst == null)
                return;
            dst.time = src.time;
            float scale = YugeRound.ScaleOf(bullet);
            // Widths are divided by the bullet's scale so the bolt's trail matches an unscaled
            // bullet.
            dst.startWidth = src.startWidth / scale;
            dst.endWidth = src.endWidth / scale;
            dst.startColor = src.startColor;
            dst.endColor = src.endColor;
            if (src.material != null)
                dst.material = src.material;
            dst.sortingLayerName = src.sortingLayerName;
            dst.sortingOrder = src.sortingOrder;
        }

        public static void Shift(GameObject bullet, Vector2 offset)
        {
            Vector3 pos = bullet.transform.position + (Vector3)offset;
            bullet.transform.position = pos;
            var trace = bullet.GetComponentInChildren<RayCastTrail>();
            if (trace != null)
                HarmonyLib.Traverse.Create(trace).Field("lastPos").SetValue(pos);
        }
    }

    public class SplitRound : BulletMod, IStraightShot
    {
        public const float SplitTime = 0.2f;
        public const float Gap = 0.9f;
        private Vector2 dir;
        private bool split;

        protected override void OnBulletStart()
        {
            dir = CrosshairDirection();
            SnapToLine(dir);
            move.gravity = 0f;
            move.velocity = dir * startSpeed;
        }

        protected override void OnBulletUpdate()
        {
            if (split)
                return;
            // The velocity is held straight every frame until the split, which happens only once.
            move.velocity = dir * startSpeed;
            if (age < SplitTime)
                return;
            split = true;

            Vector2 side = new Vector2(-dir.y, dir.x);
            Vector2 origin = bullet.transform.position;
            Color color;
            float size;
            StraightShot.Look(bullet, out color, out size);
            var hit = bullet.GetComponentInChildren<ProjectileHit>();
            float damage = hit != null ? hit.damage : ZenUtil.BulletDamage(shooter);

            // When stacked, the original stays centred and two full-damage clones fly 0.9 to each
            // side, for three shots in all. Otherwise the original moves 0.45 to one side and one
            // clone 0.45 to the other, giving two shots 0.9 apart around the old path.
            if (Copies >= 2)
            {
                foreach (float sign in new float[] { 1f, -1f })
                {
                    var clone = ZenBolt.Fire(shooter, origin + side * Gap * sign, dir * startSpeed, damage, color, size);
                    clone.life = 4f;
                    StraightShot.CopyTrail(bullet, clone.gameObject);
                }
            }
            else
            {
                StraightShot.Shift(bullet, side * 0.45f);
                var clone = ZenBolt.Fire(shooter, origin - side * 0.45f, dir * startSpeed, damage, color, size);
                clone.life = 4f;
                StraightShot.CopyTrail(bullet, clone.gameObject);
            }

            ZenFx.Burst(origin, color, SplitTime, 1.4f, SplitTime);
        }
    }
}
