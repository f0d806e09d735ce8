using HarmonyLib;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using Photon.Pun;
using UnityEngine;
using EvtaLix.Core;
using static ModdingUtils.Utils.Cards;

namespace EvtaLix.Effects
{
    // Hallucinations: each round the holder is linked to one random enemy. The master client (or the offline game)
    // picks the enemy and broadcasts the link to every client.
    public class Hallucinations : StackingEffect
    {
        internal static readonly HashSet<Hallucinations> All = new HashSet<Hallucinations>();
        internal Player owner;
        internal int victimId = -1;
        private static bool registered;

        private void Awake()
        {
            owner = GetComponentInParent<Player>();
            All.Add(this);
            HallucinationDirector.Ensure();
            if (owner != null)
            {
                // Picked shortly after the card is added, so taking it mid-round links someone right away
                // instead of waiting for the next RoundStart.
                Plugin.Instance.ExecuteAfterSeconds(0.5f, () => { if (this != null) { PickVictim(this); } });
            }
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }

        public static void Register()
        {
            // Only one RoundStart hook is added however many cards exist.
            if (registered) { return; }
            registered = true;
            GameModeManager.AddHook("RoundStart", OnRoundStart);
        }

        private static IEnumerator OnRoundStart(IGameModeHandler gm)
        {
            // A snapshot, as cards can be added or removed while picking.
            foreach (Hallucinations h in All.ToArray())
            {
                if (h != null) { PickVictim(h); }
            }
            yield break;
        }

        private static void PickVictim(Hallucinations h)
        {
            // Only the master or the offline game picks, so every client ends up with the same
            // victim.
            if (!PhotonNetwork.OfflineMode && !PhotonNetwork.IsMasterClient) { return; }
            if (h.owner == null || PlayerManager.instance == null) { return; }
            var enemies = PlayerManager.instance.players.Where(p => p != null && p.teamID != h.owner.teamID).ToList();
            if (enemies.Count == 0) { return; }                     // no enemies to link this round
            Player victim = enemies[Random.Range(0, enemies.Count)];
            NetworkingManager.RPC(typeof(Hallucinations), nameof(RPCA_Victim), h.owner.playerID, victim.playerID);
        }

        [UnboundRPC]
        private static void RPCA_Victim(int ownerId, int victimId)
        {
            foreach (Hallucinations h in All)
            {
                // Every instance with this owner takes the victim, so stacked copies share one
                // link.
                if (h != null && h.owner != null && h.owner.playerID == ownerId) { h.victimId = victimId; }
            }
        }
    }
}
