/*
 * A pet that dashes onto a nearby target and stuns it. The owner's client chooses a target within
 * 5.5 units and broadcasts the sting. Each client then stuns the victim, unless that victim is
 * blocking, and plays the dash locally. OnUpdate drives that dash with the zip timer, and
 * OnInactive cancels it.
 */
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class PetHornet : Summon
    {
        public const float Range = 5.5f;
        public const float StunTime = 1f;
        public const float Every = 4f;
        public const float ZipTime = 0.18f;     // the dash onto the target
        public const float BackTime = 0.3f;     // and the return

        protected override string SpriteFile => "Spr_Pet_Hornet.png";
        protected override float Interval => Every;
        private Player victim;
        /// <summary>
        /// A value of -1 means idle. Otherwise it holds the seconds since the sting started.
        /// </summary>
        private float zip = -1f;

        protected override bool OwnerTick()
        {
            // No new sting starts while the dash animation is still running.
            if (zip >= 0f) return false;
            Player v = Target(Range);
            if (v == null) return false;
            NetworkingManager.RPC(typeof(PetHornet), nameof(RPCA_Sting), owner.playerID, v.playerID);
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Sting(int ownerId, int targetId)
        {
            PetHornet pet = Summon.Of<PetHornet>(ownerId);
            Player victim = ZenUtil.GetPlayer(targetId);
            if (pet == null || victim == null) return;
            pet.victim = victim;
            pet.zip = 0f;
            // Stun is skipped if the victim is blocking, as seen on this client when the RPC
            // arrives.
            if (victim.data.stunHandler != null && !victim.data.block.IsBlocking())
                victim.data.stunHandler.AddStun(StunTime);
        }

        protected override void OnUpdate()
        {
            if (zip < 0f) return;
            zip += Time.deltaTime;
            // Timeline: for zip below 0.18 the pet is pinned to the victim. From 0.18 to 0.48 it
            // returns. After 0.48 it goes back to idle.
            if (zip < ZipTime && victim != null) overridePos = victim.transform.position;
            else if (zip < ZipTime + BackTime)
            {
                // overridePos is cleared in this same branch, so the burst plays only on the first
                // frame of the return.
                if (overridePos.HasValue && victim != null)
                    ZenFx.Burst(victim.transform.position,
                        new Color(1f, 0.85f, 0.2f, 0.8f), 0.2f, 1.2f, 0.2f);
                overridePos = null;
            }
            else { zip = -1f; victim = null; }
        }

        protected override void OnInactive()
        {
            zip = -1f;
            victim = null;
        }
    }
}
