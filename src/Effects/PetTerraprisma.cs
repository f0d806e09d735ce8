/*
 * A pet that lunges onto a target within 10 units and circles it three times, slashing on each
 * lap. The owner's client chooses the target and broadcasts the lunge. Each client then runs the
 * same timer to move and rotate the pet and draw the bursts. Damage is dealt only on the owner's
 * client, and never while the victim is blocking.
 */
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // PET TERRAPRISMA — lunges onto your target and circles them,
    // carving three rainbow slashes for 8% max health each.
    public class PetTerraprisma : Summon
    {
        public const float Range = 10f;
        public const float Every = 4f;
        public const float SlashFrac = 0.08f;
        public const float LungeTime = 0.2f;
        public const float SlashGap = 0.22f;
        public const float BackTime = 0.3f;
        public const int Slashes = 3;

        protected override string SpriteFile => "Spr_Pet_Terraprisma.png";
        protected override float Interval => Every;
        private Player victim;
        /// <summary>
        /// A value of -1 means idle. Otherwise it holds the seconds since the lunge began.
        /// </summary>
        private float t = -1f;
        /// <summary>
        /// The number of slashes already landed in the current attack.
        /// </summary>
        private int done;

        protected override bool OwnerTick()
        {
            if (t >= 0f) return false;
            Player v = Target(Range);
            if (v == null) return false;
            NetworkingManager.RPC(typeof(PetTerraprisma), nameof(RPCA_Lunge), owner.playerID, v.playerID);
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Lunge(int ownerId, int targetId)
        {
            PetTerraprisma pet = Summon.Of<PetTerraprisma>(ownerId);
            Player victim = ZenUtil.GetPlayer(targetId);
            if (pet == null || victim == null) return;
            pet.victim = victim;
            pet.t = 0f;
            pet.done = 0;
        }

        protected override void OnUpdate()
        {
            if (t < 0f)
            {
                // When idle, the pet sways within ±8 degrees.
                pet.rotation = Quaternion.Euler(0, 0, Mathf.Sin(Time.time * 2f) * 8f);
                return;
            }
            // The attack is aborted if the victim disappears or becomes inactive.
            if (victim == null || !ZenUtil.IsActive(victim)) { t = -1f; overridePos = null; return; }
            t += Time.deltaTime;
            float stop = t - LungeTime;
            Vector2 c = victim.transform.position;
            if (stop < 0f)
            {
                // For the first 0.2 s the pet sits on the victim.
                overridePos = c;                // the lunge: already there
                return;
            }
            if (done < Slashes)
            {
                // Each 0.22 s of circling makes one full lap at a radius of 1.1 units.
                float ang = (stop / SlashGap) * Mathf.PI * 2f;   // one circle per slash
                overridePos = c + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * 1.1f;
                pet.rotation = Quaternion.Euler(0, 0, ang * Mathf.Rad2Deg - 45f);
                // Slashes land at t = 0.42, 0.64 and 0.86. The burst for each shows on every
                // client, but the damage (8% of max health, so 8 of 100) is dealt only by the
                // owner.
                if (stop >= (done + 1) * SlashGap)
                {
                    done++;
                    ZenFx.Burst(c, Prism(done), BackTime, 1.8f, LungeTime);
                    if (ZenUtil.IsMine(owner) && !victim.data.block.IsBlocking())
                        ZenUtil.Damage(owner, victim, victim.data.maxHealth * SlashFrac, c - PetPos);
                }
            }
            else
            {
                // After the third slash the pet returns for 0.3 s, going idle once stop reaches
                // 0.96, that is t = 1.16.
                if (stop < Slashes * SlashGap + BackTime) { overridePos = null; return; }
                t = -1f;
                victim = null;
            }
        }

        // cosmetic only: client-local colour
        internal static Color Prism(int i)
            => Color.HSVToRGB(Mathf.Repeat(i * 0.17f + Time.time * LungeTime, 1f), 0.45f, 1f);

        protected override void OnInactive()
        {
            t = -1f;
            victim = null;
        }
    }
}
