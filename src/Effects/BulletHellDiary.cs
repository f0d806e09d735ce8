/*
 * Record runs for each shot fired. It stores the shot's start point and direction and draws a
 * short fading line, and the list keeps only the newest lines. When the owner blocks, an RPC
 * reaches every client. Each client then fires one bolt along every line its own diary instance
 * recorded. Afterwards it calls ResetSpawns, which destroys the lines and empties the list, so
 * each line is replayed once.
 */
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Every shot leaves a line where it was fired. Block and every line fires again, together.
    // Each ghost does 35% of your bullet damage
    public class BulletHellDiary : BlockAbility
    {
        public const float CooldownSeconds = 10f;
        public const int MaxEntries = 5;
        public const int MaxEntriesExtraCopy = 10;
        public const float DamageFactor = 0.35f;
        public const float GhostSpeed = 55f;
        public const float LineLength = 6f;
        internal static readonly Color Ink = new Color(0.75f, 0.45f, 1f, 1f);

        private struct Entry
        {
            public Vector2 from, dir;
            public LineRenderer line;
        }

        private readonly List<Entry> entries = new List<Entry>();

        /// <summary>
        /// The cap is 5 lines, or 10 with two or more stacks. Stacks is read on each Record.
        /// </summary>
        private int Max => Stacks >= 2 ? MaxEntriesExtraCopy : MaxEntries;
        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => Ink;

        // a shot left its barrel - leave a ghost line behind
        internal void Record(Vector2 from, Vector2 velocity)
        {
            // A speed under 0.1 (squared 0.01) gives no usable direction, so no line is drawn.
            if (velocity.sqrMagnitude < 0.01f) return;
            Vector2 dir = velocity.normalized;
            var go = new GameObject("Zen_DiaryLine");
            go.transform.SetParent(ZenSprites.Root, worldPositionStays: false);
            var line = go.AddComponent<LineRenderer>();
            line.useWorldSpace = true;
            line.material = ZenSprites.LineMaterial;
            line.positionCount = 2;
            line.SetPosition(0, from);
            line.SetPosition(1, from + dir * LineLength);
            line.startWidth = 0.08f;
            line.endWidth = 0.01f;
            line.startColor = new Color(Ink.r, Ink.g, Ink.b, 0.22f);
            line.endColor = new Color(Ink.r, Ink.g, Ink.b, 0f);
            line.sortingLayerName = "MostFront";
            line.sortingOrder = 5;
            entries.Add(new Entry { from = from, dir = dir, line = line });
            // The oldest lines are dropped first. The loop, rather than a single check, also
            // shrinks the list when Max has fallen below the count.
            while (entries.Count > Max)
            {
                if (entries[0].line != null) Destroy(entries[0].line.gameObject);
                entries.RemoveAt(0);
            }
        }

        protected override bool OnBlockOwner()
        {
            // With nothing recorded it returns false and sends no RPC.
            if (entries.Count == 0) return false;
            NetworkingManager.RPC(typeof(BulletHellDiary), nameof(RPCA_Replay), new object[] { player.playerID });
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Replay(int ownerId)
        {
            Player player = ZenUtil.GetPlayer(ownerId);
            var diary = ZenUtil.GetEffect<BulletHellDiary>(player);
            if (diary == null) return;

            Gun gun = player.data.weaponHandler.gun;
            // Example: gun.damage 1 and multiplier 1 give 55 × 1 × 1 × 0.35 = 19.25. The Max keeps
            // the result at 1 or more.
            float damage = Mathf.Max(
                1f,
                GhostSpeed * gun.damage * gun.bulletDamageMultiplier * DamageFactor);
            // Each client replays the entries recorded by its own instance.
            foreach (Entry entry in diary.entries)
            {
                // every one fires at once
                ZenBolt.Fire(player, entry.from, entry.dir * GhostSpeed, damage, Ink, DamageFactor).life = 1.5f;
                ZenFx.Burst(entry.from, new Color(Ink.r, Ink.g, Ink.b, 0.5f), 0.1f, 0.8f, 0.2f);
            }
            // Clearing after the volley means the next block needs fresh shots.
            diary.ResetSpawns();
        }

        protected override void ResetSpawns()
        {
            foreach (Entry entry in entries)
            {
                if (entry.line != null) Destroy(entry.line.gameObject);
            }
            entries.Clear();
        }
    }
}
