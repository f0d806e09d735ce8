/*
 * A key ability that drops a chair on every active player of other teams and opens two timed
 * windows on the caster. A lock window of LockTime comes first, then a white window reaching
 * WhiteAfter seconds beyond it. The owner picks the targets and sends their ids; RPCA_Chairs runs
 * on every client, sets the windows on that client's copy and spawns the chairs. AddPuddle only
 * works during the white window, and Update dries all puddles once it closes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class Creamy : KeyAbility
    {
        public const float CooldownSeconds = 20f;
        public const float LockTime = 5f;
        public const float WhiteAfter = 10f;
        public const float SlowTime = 2f;
        public const float ChairWidth = 2.6f;
        /// <summary>
        /// Cap on live puddles; the oldest is dried to make room.
        /// </summary>
        public const int MaxPuddles = 14;
        internal static readonly Color Cream = new Color(0.86f, 0.84f, 0.78f, 1f);

        protected override KeyCode Key => Plugin.CreamyKey.Value;
        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => Cream;

        internal bool Locking => Time.time < lockUntil;
        internal bool White => Time.time < whiteUntil;
        /// <summary>
        /// -1 means no window is open, so both Locking and White start false.
        /// </summary>
        internal float lockUntil = -1f;
        internal float whiteUntil = -1f;
        internal readonly List<CreamPuddle> puddles = new List<CreamPuddle>();
        internal static readonly HashSet<int> Seated = new HashSet<int>();

        protected override bool OnActivateOwner()
        {
            // Chairs go on every living opponent
            int[] ids = PlayerManager.instance.players
                .Where(p => p != null && p.teamID != player.teamID && ZenUtil.IsActive(p))
                .Select(p => p.playerID).ToArray();
            // With no opponent alive, nothing is sent and false is returned.
            if (ids.Length == 0) return false;
            // Ids travel as one comma separated string, for example "2,5".
            NetworkingManager.RPC(typeof(Creamy), nameof(RPCA_Chairs), player.playerID, string.Join(",", ids));
            return true;
        }

        // Puddles dry up once the white window is over
        protected override void Update()
        {
            // Keeps the base class's per-frame work running before the puddle check.
            base.Update();
            if (puddles.Count > 0 && !White)
            {
                // Drying is left to each puddle; clearing the list stops this from firing again.
                foreach (var p in puddles) if (p != null) p.Dry();
                puddles.Clear();
            }
        }

        // Reset: the windows close and the puddles go with them
        protected override void ResetSpawns()
        {
            lockUntil = -1f;
            whiteUntil = -1f;
            foreach (var p in puddles) { if (p != null) Destroy(p.gameObject); }
            puddles.Clear();
        }

        internal void AddPuddle(Vector2 at)
        {
            if (!White) return;
            // Drops entries whose objects were already destroyed before they count toward the cap.
            puddles.RemoveAll(p => p == null);
            if (puddles.Count >= MaxPuddles)
            {
                // Index 0 is the oldest, since puddles are appended at the end.
                if (puddles[0] != null) puddles[0].Dry();
                puddles.RemoveAt(0);
            }
            GameObject g = new GameObject("Zen_CreamPuddle");
            g.transform.SetParent(ZenSprites.Root, false);
            var puddle = g.AddComponent<CreamPuddle>();
            puddle.Init(player, at);
            puddles.Add(puddle);
        }

        [UnboundRPC]
        private static void RPCA_Chairs(int ownerId, string ids)
        {
            Creamy owner = ZenUtil.GetEffect<Creamy>(ZenUtil.GetPlayer(ownerId));
            if (owner != null)
            {
                owner.lockUntil = Time.time + LockTime;
                // Both windows are measured from now: with LockTime 5 and WhiteAfter 10, the lock
                // ends after 5 seconds and white after 15.
                owner.whiteUntil = Time.time + LockTime + WhiteAfter;
            }
            if (string.IsNullOrEmpty(ids)) return;
            foreach (string s in ids.Split(','))
            {
                if (!int.TryParse(s, out int id)) continue;
                Player p = ZenUtil.GetPlayer(id);
                // Each client checks activity again on its own copy of the players.
                if (p == null || !ZenUtil.IsActive(p)) continue;
                // The chair scales with the player's width, never below 0.7, so a shrunk player
                // still gets a visible chair.
                float w = Mathf.Max(0.7f, p.transform.localScale.x);
                SpriteRenderer sr = ZenSprites.MakeSprite("Zen_Chair", ZenSprites.Load("Spr_Chair.png", ChairWidth * w), p.transform.position, Color.white, 16);
                sr.gameObject.AddComponent<CreamChair>().Init(p, sr, LockTime);
            }
        }
    }
}
