/*
 * A pet that glares at every enemy within 6 units that it can see. The owner's client picks the
 * targets on each tick, then sends one RPC per target. On every client that receives the RPC, it
 * draws the glare line and burst and applies a 1 s silence.
 */
using System.Linq;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class PetEvilEye : Summon
    {
        public const float Radius = 6f;
        public const float SilenceTime = 1f;
        public const float Every = 4f;
        internal static readonly Color Glare = new Color(0.75f, 0.2f, 1f, 1f);

        protected override string SpriteFile => "Spr_Pet_EvilEye.png";
        protected override float Interval => Every;

        protected override bool OwnerTick()
        {
            // Keeps only enemies for which Clear reports an open line from the pet's position.
            int[] marks = ZenUtil.Enemies(owner, PetPos, Radius, false)
                .Where(e => Clear(PetPos, e.transform.position))
                .Select(e => e.playerID).ToArray();
            // Returns false when no enemy qualifies, reporting that nothing fired.
            if (marks.Length == 0) return false;
            foreach (int t in marks)
                NetworkingManager.RPC(typeof(PetEvilEye), nameof(RPCA_Glare),
                    owner.playerID, t);
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Glare(int ownerId, int targetId)
        {
            PetEvilEye pet = Summon.Of<PetEvilEye>(ownerId);
            Player victim = ZenUtil.GetPlayer(targetId);
            // The RPC is dropped on a client that cannot resolve the pet or the victim.
            if (pet == null || victim == null) return;
            PetLine.Flash(pet.PetPos, victim.transform.position, Glare, 0.12f, 0.35f,
                pet.pet, victim.transform);
            ZenFx.Burst(victim.transform.position, new Color(Glare.r, Glare.g, Glare.b, 0.6f),
                0.3f, 1.6f, 0.3f);
            // Silence is applied on each receiving client that has a silence handler for the
            // victim.
            if (victim.data.silenceHandler != null)
                victim.data.silenceHandler.RPCA_AddSilence(SilenceTime);
        }
    }
}
