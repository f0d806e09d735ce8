/*
 * Spawns chicken runners when OnBlockOwner runs and keeps every client's copy of them in step
 * through RPCs. The owner reads its aim direction and broadcasts a spawn carrying the owner id, a
 * fresh id and that direction; each client finds the ability under the owner player and adds a
 * ChimkenRunner to runners. OwnerHit sends a bonk when the hit was blocked; otherwise it deals
 * damage locally and sends a peck, which pecks and launches the victim on every client. Peck and
 * bonk find their runner by the id sent at spawn, and ResetSpawns destroys every runner and
 * empties the list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class Chimken : BlockAbility
    {
        public const float Speed = 34f;
        public const float TurnRate = 240f;
        public const float Life = 1.2f;
        public const float Range = 22f;
        public const float HpFrac = 0.2f;
        public const float Yeet = 75f;
        public const float Width = 3.4f;
        public const int WallsAllowed = 1;
        internal static readonly Color Feather = new Color(1f, 0.98f, 0.94f, 1f);

        private int nextId;
        private readonly List<ChimkenRunner> runners = new List<ChimkenRunner>();

        protected override float BaseCooldown => 0f;
        protected override bool ShowPip => false;

        protected override bool OnBlockOwner()
        {
            Vector2 dir = ZenUtil.AimDirection(player);
            // nextId only advances on the owner, and the value travels in the RPC, so every client
            // files the runner under the same id.
            NetworkingManager.RPC(typeof(Chimken), nameof(Chimken.RPCA_Spawn),
                new object[] { player.playerID, nextId++, dir.x, dir.y });
            return false;
        }

        private static Chimken Find(int ownerId)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            return owner == null
                ? null : owner.GetComponentInChildren<Chimken>();
        }

        private ChimkenRunner Runner(int id)
        {
            // Destroyed runners compare equal to null in Unity, so pruning them first keeps the id
            // lookup from touching a dead object. Returns null when no live runner has the id.
            this.runners.RemoveAll((ChimkenRunner r) => r == null);
            return this.runners.FirstOrDefault((ChimkenRunner r) => r.id == id);
        }

        [UnboundLib.Networking.UnboundRPC]
        private static void RPCA_Spawn(int ownerId, int id, float dx, float dy)
        {
            Chimken owner = Chimken.Find(ownerId);
            if (owner == null || owner.player == null)
            {
                return;
            }
            owner.runners.Add(ChimkenRunner.Make(owner.player, id, new Vector2(dx, dy)));
        }

        [UnboundLib.Networking.UnboundRPC]
        private static void RPCA_Peck(int ownerId, int id, int victimId)
        {
            Chimken owner = Chimken.Find(ownerId);
            Player victim = ZenUtil.GetPlayer(victimId);
            if (owner == null || victim == null)
            {
                return;
            }
            ChimkenRunner r = owner.Runner(id);
            if (r != null)
            {
                r.Peck(victim);
            }
            // Pushes the victim away from the runner, or from the owner once the runner is gone: a
            // victim at x 5 with the runner at x 2 gives side 1 and a launch direction of (0.3,
            // 1), mostly upward.
            float side = Mathf.Sign(victim.transform.position.x -
                (r != null ? r.Pos.x : owner.player.transform.position.x));
            if (side == 0f)
            {
                side = 1f;
            }
            ZenLaunch.Launch(victim, new Vector2(side * 0.3f, 1f), Chimken.Yeet, 0.4f, false, true);
        }

        [UnboundLib.Networking.UnboundRPC]
        private static void RPCA_Bonk(int ownerId, int id)
        {
            Chimken owner = Chimken.Find(ownerId);
            ChimkenRunner r = owner != null ? owner.Runner(id) : null;
            if (r != null)
            {
                r.Bonk();
            }
        }

        internal void OwnerHit(ChimkenRunner r, Player v, bool blocked)
        {
            if (blocked)
            {
                NetworkingManager.RPC(typeof(Chimken), nameof(Chimken.RPCA_Bonk),
                    new object[] { this.player.playerID, r.id });
                return;
            }
            // Damage is a fixed share of the victim's maximum health, so 100 max health takes 20.
            // It is aimed upward plus away from the runner, and only this call deals it, while the
            // launch is broadcast.
            ZenUtil.Damage(this.player, v, v.data.maxHealth * Chimken.HpFrac,
                Vector2.up + (Vector2)(v.transform.position - (Vector3)r.Pos).normalized);
            NetworkingManager.RPC(typeof(Chimken), nameof(Chimken.RPCA_Peck),
                new object[] { this.player.playerID, r.id, v.playerID });
        }

        protected override void ResetSpawns()
        {
            foreach (ChimkenRunner r in this.runners)
            {
                if (r != null)
                {
                    UnityEngine.Object.Destroy(r.gameObject);
                }
            }
            this.runners.Clear();
        }
    }
}
