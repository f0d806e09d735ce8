using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using EvtaLix.Core;
using UnboundLib;
using UnboundLib.Networking;

namespace EvtaLix.Effects
{
    // Hell Gate (blocking). A gateway in flame opens under the nearest foe's
    // feet.
    public class Hellgate : BlockAbility
    {
        public const float CooldownSeconds = 12f;
        public const float Life = 4f;
        public const float Radius = 3.4f;
        public const float Height = 3.6f;
        // about one full HP bar over the throe, enough to make it worth the callout
        public const float Dps = 30f;
        public const float Tick = 0.25f;

        // the pull's reach; it needs far more headroom than the pit itself
        public const float PullRadius = 8f;
        public const float PullAccel = 42f;
        // close to the core, kill what's left of their motion
        public const float HoleDrag = 2.5f;

        protected override bool OnBlockOwner()
        {
            // Nearest enemy at any range; with none, false is returned and the block does nothing.
            var target = ZenUtil.Enemies(player, player.transform.position, 99999f, false)
                .OrderBy(p => Vector2.Distance(player.transform.position, p.transform.position))
                .FirstOrDefault();
            if (target == null)
            {
                return false;
            }

            var at = (Vector2)target.transform.position;
            // just under the body
            var feet = at + Vector2.down * EffectKit.BodyRadius(target);
            // with ground below them, open on the ground instead
            var g = Physics2D.Raycast(at, Vector2.down, 14f, ZenUtil.GroundMask);
            // Colliders that belong to a player are skipped, so the gate does not open on top of
            // someone standing below.
            if (g.collider != null && g.collider.GetComponentInParent<Player>() == null)
            {
                feet = g.point;
            }

            // Only the blocking owner picks the spot; every client then builds the same portal
            // from the sent coordinates.
            NetworkingManager.RPC(typeof(Hellgate), nameof(RPCA_Open), player.playerID, feet.x, feet.y);
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Open(int id, float x, float y)
        {
            var p = ZenUtil.GetPlayer(id);
            // The player may have left between the send and the receive.
            if (p == null)
            {
                return;
            }

            var g = new GameObject("Zen_Hellgate");
            // kept under the shared effects root
            g.transform.SetParent(ZenSprites.Root, false);
            g.transform.position = new Vector3(x, y, 0f);
            g.AddComponent<HellPortal>().Init(p);
            ZenAudio.Play("Sfx_Hellgate.wav", 0.5f, 1f);
        }

        protected override float BaseCooldown
        {
            get
            {
                return CooldownSeconds;
            }
        }
        protected override Color PipColor
        {
            get
            {
                return Fire;
            }
        }

        // stirring fire
        internal static readonly Color Fire = new Color(1f, 0.42f, 0.08f, 1f);
    }
}
