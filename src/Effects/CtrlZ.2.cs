/*
 * Lets a player undo the last few seconds with a block ability: it moves them back to where they
 * were and returns part of the health they lost. On the owner's client, Update samples position
 * and health every 0.1 s into a rolling window of about three seconds. OnBlockOwner reads the
 * oldest sample and three sample positions spread through the window, sends them in one RPC, then
 * empties the window. Each client then draws fading afterimages, teleports the player and applies
 * the heal.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class CtrlZ : BlockAbility
    {
        /// <summary>
        /// RewindSeconds sets the window's length, and SampleEvery sets how far apart samples are,
        /// so a full window holds about 31 samples.
        /// </summary>
        public const float CooldownSeconds = 10f;
        public const float RewindSeconds = 3f;
        public const float HealBackFraction = 0.7f;
        private const float SampleEvery = 0.1f;

        private static readonly Color UndoBlue = new Color(0.3f, 0.75f, 1f, 1f);

        /// <summary>
        /// One sample of the owner's state, oldest first in history.
        /// </summary>
        private struct Snapshot { public float time; public Vector2 pos; public float health; }
        private readonly List<Snapshot> history = new List<Snapshot>();
        private float sampleTimer;

        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => UndoBlue;

        protected override void ResetSpawns()
        {
            history.Clear();
        }

        protected override void Update()
        {
            base.Update();
            // Only the owner's client records history, so only that client holds samples that
            // OnBlockOwner can send.
            if (player == null || !ZenUtil.IsMine(player)) return;

            // While the player is inactive the window is emptied, so a rewind never returns to a
            // position from before that time.
            if (!ZenUtil.IsActive(player))
            {
                history.Clear();
                return;
            }

            sampleTimer -= Time.deltaTime;
            if (sampleTimer > 0f) return;
            sampleTimer = SampleEvery;

            history.Add(new Snapshot
            {
                time = Time.time,
                pos = player.transform.position,
                health = player.data.health
            });
            // Samples older than the window are dropped from the front, so history[0] is always
            // the oldest sample still within RewindSeconds.
            while (history.Count > 0 && Time.time - history[0].time > RewindSeconds)
                history.RemoveAt(0);
        }

        protected override bool OnBlockOwner()
        {
            // Fewer than five samples, roughly half a second of history, refuses the block.
            if (history.Count < 5) return false;
            Snapshot past = history[0];
            Vector2 now = player.transform.position;
            // Only lost health is returned: with 100 in the oldest sample and 60 now, the heal is
            // 40 * 0.7 = 28; if health has risen since, the heal is 0.
            float heal = Mathf.Max(0f, past.health - player.data.health) * HealBackFraction;
            // With 30 samples these indices are 22, 15 and 7, so the trail steps from recent
            // positions back toward the rewind target.
            Vector2 s1 = history[history.Count * 3 / 4].pos;
            Vector2 s2 = history[history.Count / 2].pos;
            Vector2 s3 = history[history.Count / 4].pos;

            NetworkingManager.RPC(typeof(CtrlZ), nameof(RPCA_Rewind),
                player.playerID, past.pos.x, past.pos.y, heal, now.x, now.y,
                s1.x, s1.y, s2.x, s2.y, s3.x, s3.y);
            // Emptying the window means the next rewind needs at least five new samples.
            history.Clear();
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Rewind(int ownerId, float x, float y, float heal,
                                        float nx, float ny,
                                        float x1, float y1, float x2, float y2, float x3, float y3)
        {
            Player p = ZenUtil.GetPlayer(ownerId);
            if (p == null) return;

            // The first ghost is the position the player leaves from; later ghosts are fainter
            // (alpha 0.6 down to 0.3) and last longer (0.6 s up to 0.9 s).
            Vector2[] ghosts = { new Vector2(nx, ny), new Vector2(x1, y1), new Vector2(x2, y2), new Vector2(x3, y3) };
            for (int i = 0; i < ghosts.Length; i++)
            {
                SpriteRenderer g = ZenSprites.MakeSprite("Zen_Afterimage", ZenSprites.Circle, ghosts[i],
                                                         new Color(UndoBlue.r, UndoBlue.g, UndoBlue.b, 0.6f - i * 0.1f), 8);
                g.transform.localScale = Vector3.one * 1.4f * p.transform.localScale.x;
                FxMover f = g.gameObject.AddComponent<FxMover>();
                f.life = 0.6f + i * 0.1f;
                f.sprite = g;
            }

            ZenUtil.Teleport(p, new Vector2(x, y));
            if (heal > 0f)
                p.data.healthHandler.Heal(heal);
            ZenFx.Burst(new Vector2(x, y), UndoBlue, 2.5f, 0.3f, 0.3f);
        }
    }
}
