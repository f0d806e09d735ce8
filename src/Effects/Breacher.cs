/*
 * Turns a block into a drill shot that cuts holes through terrain and knocks back enemies. The
 * blocking owner computes a start point and direction and broadcasts RPCA_Fire, so every client
 * spawns its own BreachShot and flies and carves it locally along the same line. Only the owner's
 * client tests for enemy contact and applies damage, then broadcasts RPCA_Hit so every client
 * applies the knockback and effects. Each shot destroys itself after Life seconds or when
 * ZenCleanup raises OnReset.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>Blocking fires a drill shot that carves through walls and knocks back the enemies it hits.</summary>
    public class Breacher : BlockAbility
    {
        /// <summary>
        /// At 20 units per second for 1 second, a shot flies about 20 units.
        /// </summary>
        public const float Speed = 20f;
        public const float Life = 1f;
        public const float HoleRadius = 1.6f;
        /// <summary>
        /// Minimum distance flown between successful carves; each frame's move is also split into
        /// substeps of at most 0.4 of this, or 0.2 units.
        /// </summary>
        public const float Step = 0.5f;
        public const float HitFrac = 1f;
        public const float Knock = 38f;

        protected override float BaseCooldown
        {
            get { return 0f; }
        }

        protected override bool ShowPip
        {
            get { return false; }
        }

        protected override bool OnBlockOwner()
        {
            Vector2 aim = ZenUtil.AimPoint(player) - (Vector2)player.transform.position;
            // An aim point within 0.5 units of the player gives no usable direction, so the aim
            // direction is used instead.
            if (aim.sqrMagnitude < 0.25f)
            {
                aim = ZenUtil.AimDirection(player);
            }
            aim.Normalize();
            // The shot starts 1.2 units in front of the player.
            Vector2 at = (Vector2)player.transform.position + aim * 1.2f;
            // The start point and direction travel in the RPC, so every client flies the shot
            // along the same line.
            NetworkingManager.RPC(typeof(Breacher), "RPCA_Fire", player.playerID, at.x, at.y, aim.x, aim.y);
            return false;
        }

        [UnboundRPC]
        private static void RPCA_Fire(int id, float x, float y, float dx, float dy)
        {
            // A player id this client does not know drops the shot here.
            Player p = ZenUtil.GetPlayer(id);
            if (p == null)
            {
                return;
            }
            GameObject go = new GameObject("Zen_BreachShot");
            go.transform.SetParent(ZenSprites.Root, false);
            go.AddComponent<BreachShot>().Init(p, new Vector2(x, y), new Vector2(dx, dy));
            ZenAudio.Play("Sfx_SpinRev.wav", 0.05f, 1.3f);
        }

        [UnboundRPC]
        internal static void RPCA_Hit(int victimId, float dx, float dy)
        {
            Player v = ZenUtil.GetPlayer(victimId);
            if (v == null)
            {
                return;
            }
            Vector2 d = new Vector2(dx, dy);
            // The knockback is tilted upward by adding 0.25 to the vertical component of the
            // direction before launching with strength Knock.
            ZenLaunch.Launch(v, new Vector2(d.x, d.y + 0.25f), Knock, 0.25f, false, true);
            ZenFx.Puff(v.transform.position, new Color(1f, 0.8f, 0.45f, 1f), 8, 6f, 0.08f, 0.3f);
            ZenAudio.Play("Sfx_Clank.wav", 0.05f, 1.2f);
        }

        /// <summary>
        /// Returns the first non-trigger ground-mask collider at the point that is not part of a
        /// player, or null, so the drill cuts terrain but never characters.
        /// </summary>
        internal static Collider2D SolidAt(Vector2 at)
        {
            foreach (Collider2D col in Physics2D.OverlapPointAll(at, ZenUtil.GroundMask))
            {
                if (col == null || col.isTrigger)
                {
                    continue;
                }
                if (col.GetComponentInParent<Player>() != null)
                {
                    continue;
                }
                return col;
            }
            return null;
        }
    }

    /// <summary>The drill shot: moves itself each frame, carving walls and hitting each enemy once.</summary>
    public class BreachShot : MonoBehaviour
    {
        private Player owner;
        private Vector2 pos, dir;
        private float age;
        private SpriteRenderer drill;
        /// <summary>
        /// Ids of players already struck; each enemy is hit by a given shot at most once.
        /// </summary>
        private readonly HashSet<int> hit = new HashSet<int>();
        /// <summary>
        /// Starts high so that the very first solid point reached is carved without waiting for a
        /// Step.
        /// </summary>
        private float sinceCut = 99f;

        public void Init(Player o, Vector2 at, Vector2 d)
        {
            owner = o;
            pos = at;
            dir = d.normalized;
            drill = ZenSprites.MakeSprite("Zen_BreachDrill", ZenSprites.Load("Spr_Drill.png", 1.3f), pos, Color.white, 17);
            drill.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
            // Registered so that a reset destroys the shot; OnDestroy removes the handler again.
            ZenCleanup.OnReset += Kill;
        }

        private void Kill()
        {
            // Unity's null check skips a component that was already destroyed before the reset
            // fired.
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            ZenCleanup.OnReset -= Kill;
            if (drill != null)
            {
                // The drill sprite is a separate object, so it has to be destroyed along with the
                // shot.
                Destroy(drill.gameObject);
            }
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            age += dt;
            if (age >= Breacher.Life)
            {
                Destroy(gameObject);
                return;
            }
            float go = Breacher.Speed * dt;
            // Substeps keep each move to at most 0.2 units, so the solid check is sampled that
            // finely along the path. At 60 frames per second a frame moves 0.333 units, which is
            // split into 2 substeps of about 0.167.
            int n = Mathf.Max(1, Mathf.CeilToInt(go / (Breacher.Step * 0.4f)));
            for (int i = 0; i < n; i++)
            {
                pos += dir * (go / n);
                sinceCut += go / n;
                // Only distance flown since the last successful carve counts, so each new hole
                // comes at least Step further along than the previous one.
                if (sinceCut < Breacher.Step)
                {
                    continue;
                }
                Collider2D col = Breacher.SolidAt(pos);
                if (col == null)
                {
                    continue;
                }
                if (WallCarver.Carve(col, pos, Breacher.HoleRadius))
                {
                    sinceCut = 0f;
                    ZenFx.Puff(pos, new Color(0.5f, 0.47f, 0.45f, 1f), 6, 5f, 0.1f, 0.4f);
                }
            }
            // Hit detection runs only on the owner's client; other clients learn of hits through
            // RPCA_Hit.
            if (owner != null && ZenUtil.IsMine(owner))
            {
                foreach (Player v in ZenUtil.Enemies(owner, pos, 4f, false))
                {
                    if (hit.Contains(v.playerID))
                    {
                        continue;
                    }
                    // The 4-unit search is narrowed to the target's hit radius plus 0.5.
                    if (Vector2.Distance(pos, v.transform.position) > ZenUtil.HitRadius(v) + 0.5f)
                    {
                        continue;
                    }
                    // The id is recorded before the block check, so an enemy who blocks the shot
                    // once is never damaged by that shot afterwards.
                    hit.Add(v.playerID);
                    if (v.data.block != null && v.data.block.IsBlocking())
                    {
                        continue;
                    }
                    // Deals the owner's bullet damage times HitFrac, in the shot's flight
                    // direction.
                    ZenUtil.Damage(owner, v, ZenUtil.BulletDamage(owner) * Breacher.HitFrac, dir);
                    NetworkingManager.RPC(typeof(Breacher), "RPCA_Hit", v.playerID, dir.x, dir.y);
                }
            }
            drill.transform.position = pos;
            // Pulses the drill's height between 0.85 and 1 of full scale.
            drill.transform.localScale = new Vector3(1f, 0.85f + 0.15f * Mathf.Abs(Mathf.Sin(age * 60f)), 1f);
        }
    }
}
