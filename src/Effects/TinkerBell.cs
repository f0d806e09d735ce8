/*
 * Key ability that picks the nearest enemy, marks itself busy and sends RPCA_Send, so each client
 * spawns a Fairy aimed at that enemy. OnActivateOwner returns false on every path. The cooldown
 * instead starts in FairyGone, which the Update watchdog also calls once the ability has been busy
 * for 13 seconds.
 */
using System.Linq;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // On the key a fairy flies off at the nearest enemy. The cooldown only starts
    // once she is gone.
    public class TinkerBell : KeyAbility
    {
        public const float CooldownSeconds = 5f;
        public const float Delay = 2f;
        public const float FloatTime = 3f;
        public const float Lift = 1.2f;
        public const float FlySpeed = 22f;
        internal static readonly Color Dust = new Color(0.75f, 0.65f, 0.25f, 0.9f);

        private bool busy;
        private float busySince;

        protected override KeyCode Key => Plugin.TinkerKey.Value;
        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => new Color(0.6f, 0.8f, 0.85f, 1f);

        protected override bool OnActivateOwner()
        {
            // Presses while a fairy is still out are ignored.
            if (busy)
            {
                return false;
            }
            // "Target" = nearest enemy.
            var target = ZenUtil.Enemies(player, player.transform.position, 99999f, false).FirstOrDefault();
            if (target == null)
            {
                return false;
            }
            // busySince is measured on Time.time for the watchdog below.
            busy = true;
            busySince = Time.time;
            NetworkingManager.RPC(typeof(TinkerBell), nameof(RPCA_Send), player.playerID, target.playerID);
            // Returns false even after sending, so the press itself starts no cooldown.
            return false;
        }

        internal void FairyGone()
        {
            // Makes FairyGone idempotent: a late or repeated report does not restart the cooldown.
            if (!busy)
            {
                return;
            }
            busy = false;
            cooldownLeft = Cooldown;
        }

        protected override void Update()
        {
            base.Update();
            // Delay plus FloatTime plus 8 is 13 seconds of being busy before the watchdog releases
            // it.
            if (busy && Time.time - busySince > Delay + FloatTime + 8f)
            {
                // Watchdog: never strand the cooldown if she never reports back.
                FairyGone();
            }
        }

        [UnboundRPC]
        private static void RPCA_Send(int ownerId, int victimId)
        {
            var o = ZenUtil.GetPlayer(ownerId);
            var victim = ZenUtil.GetPlayer(victimId);
            // A client that cannot resolve either player spawns no fairy, while the owner stays
            // busy until FairyGone.
            if (o == null || victim == null)
            {
                return;
            }
            var r = ZenSprites.MakeSprite("Zen_Fairy", ZenSprites.Load("Spr_Fairy.png", 1.1f),
                o.transform.position + Vector3.up, Color.white, 17);
            r.gameObject.AddComponent<Fairy>().Init(o, victim, r);
        }
    }
}
