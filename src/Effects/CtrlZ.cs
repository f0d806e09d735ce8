/*
 * Keeps a rolling three-second record of its player's position and health on the owner's client,
 * and on a block rewinds the player to the oldest record. The owner computes the destination, the
 * heal and three intermediate trail points and sends them in one RPC. Each receiving client then
 * runs RPCA_Rewind to draw afterimages, teleport the player and heal. History is cleared on reset,
 * while the player is inactive, and after each rewind, so every rewind needs fresh samples.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Ctrl+Z: on block, the owner jumps back to where they were a few
    // seconds ago and gets back 70% of the health lost since then.
    // Afterimage trail marks the way.
    public class CtrlZ : BlockAbility
    {
        public const float CooldownSeconds = 10f;
        public const float RewindSeconds = 3f;
        public const float HealBackFraction = 0.7f;
        const float SampleEvery = 0.1f;

        struct Snapshot { public float time; public Vector2 pos; public float health; }
        /// <summary>
        /// Kept oldest first, and entries older than RewindSeconds are dropped from the front.
        /// </summary>
        readonly List<Snapshot> history = new List<Snapshot>();
        float sampleTimer;

        static readonly Color UndoBlue = new Color(0.3f, 0.75f, 1f, 1f);

        protected override float BaseCooldown { get { return CooldownSeconds; } }
        protected override Color PipColor { get { return UndoBlue; } }

        protected override void ResetSpawns() { history.Clear(); }

        protected override void Update()
        {
            base.Update();
            // Only the owner's client takes samples.
            if (player == null || !ZenUtil.IsMine(player)) return;
            if (!ZenUtil.IsActive(player))
            {
                history.Clear();
                return;
            }
            sampleTimer -= Time.deltaTime;
            if (sampleTimer > 0f) return;
            // One sample every 0.1 s, so a full window holds about 30 samples.
            sampleTimer = SampleEvery;
            history.Add(new Snapshot
            {
                time = Time.time,
                pos = player.transform.position,
                health = player.data.health
            });
            while (history.Count > 0 && Time.time - history[0].time > RewindSeconds)
                history.RemoveAt(0);
        }

        protected override bool OnBlockOwner()
        {
            // Five samples is about 0.4 s of history.
            if (history.Count < 5) return false; // nothing to undo yet
            // The oldest kept sample, up to 3 s old, is the rewind target.
            Snapshot oldest = history[0];
            // Only health lost is given back. Going from 100 then to 60 now gives (100 − 60) × 0.7
            // = 28, and a health gain gives 0.
            float heal = Mathf.Max(0f, oldest.health - player.data.health) * HealBackFraction;
            // Trail points run from recent to old. With 30 samples they are indices 22, 15 and 7.
            Vector2[] trail = new Vector2[]
            {
                history[history.Count * 3 / 4].pos,
                history[history.Count / 2].pos,
                history[history.Count / 4].pos
            };
            // The current position leads the trail, so four afterimages are drawn.
            Vector2 end = player.transform.position;
            NetworkingManager.RPC(typeof(CtrlZ), nameof(RPCA_Rewind),
                player.playerID, oldest.pos.x, oldest.pos.y, heal,
                end.x, end.y, trail[0].x, trail[0].y, trail[1].x, trail[1].y,
                trail[2].x, trail[2].y);
            history.Clear();
            return true;
        }

        [UnboundRPC]
        static void RPCA_Rewind(int ownerId, float x, float y, float heal,
            float nx, float ny, float x1, float y1, float x2, float y2,
            float x3, float y3)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            if (owner == null) return;
            Vector2[] trail = new Vector2[] { new Vector2(nx, ny), new Vector2(x1, y1),
                new Vector2(x2, y2), new Vector2(x3, y3) };
            // Afterimage i fades from alpha 0.6 down to 0.3 and lives from 0.6 s to 0.9 s. Each is
            // sized to 1.4 times the owner's x scale.
            for (int i = 0; i < trail.Length; i++)
            {
                var burst = ZenSprites.MakeSprite("Zen_Afterimage", ZenSprites.Circle,
                    trail[i], new Color(UndoBlue.r, UndoBlue.g, UndoBlue.b,
                    0.6f - i * 0.1f), 8);
                burst.transform.localScale = Vector3.one * 1.4f * owner.transform.localScale.x;
                var fm = burst.gameObject.AddComponent<FxMover>();
                fm.life = 0.6f + i * 0.1f;
                fm.sprite = burst;
            }
            // The teleport comes after the afterimages are placed, so they mark the path that was
            // left.
            ZenUtil.Teleport(owner, new Vector2(x, y));
            if (heal > 0f) owner.data.healthHandler.Heal(heal);
            ZenFx.Burst(new Vector2(x, y), UndoBlue, 2.5f, 0.3f, 0.3f);
        }
    }
}
