/*
 * Gives each Hallucinations effect a randomly chosen enemy as its victim. The master client, or
 * the local game when offline, makes the choice and broadcasts it, so every client stores the same
 * victimId. A choice is made half a second after the effect appears and again at each round start.
 * All tracks the live instances for both steps and for the RPC handler.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects;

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
            // Waits 0.5 seconds; the null check skips an object destroyed in the meantime.
            Plugin.Instance.ExecuteAfterSeconds(0.5f, () =>
            {
                if (this != null)
                {
                    PickVictim(this);
                }
            });
        }
    }

    private void OnDestroy()
    {
        All.Remove(this);
    }

    public static void Register()
    {
        // Keeps the round-start hook from being added twice.
        if (registered)
        {
            return;
        }
        registered = true;
        GameModeManager.AddHook(GameModeHooks.HookRoundStart, OnRoundStart);
    }

    private static IEnumerator OnRoundStart(IGameModeHandler gm)
    {
        foreach (Hallucinations h in All.ToArray())
        {
            if (h != null)
            {
                PickVictim(h);
            }
        }
        yield break;
    }

    private static void PickVictim(Hallucinations h)
    {
        if (!PhotonNetwork.OfflineMode && !PhotonNetwork.IsMasterClient)
        {
            return;
        }
        if (h.owner == null || PlayerManager.instance == null)
        {
            return;
        }
        // Enemies are players on any team other than the owner's; if there are none, the victim
        // stays as it was.
        List<Player> enemies = PlayerManager.instance.players.Where(p => p != null && p.teamID != h.owner.teamID).ToList();
        if (enemies.Count == 0)
        {
            return;
        }
        Player victim = enemies[UnityEngine.Random.Range(0, enemies.Count)];
        NetworkingManager.RPC(typeof(Hallucinations), nameof(RPCA_Victim), new object[] { h.owner.playerID, victim.playerID });
    }

    [UnboundRPC]
    private static void RPCA_Victim(int ownerId, int victimId)
    {
        // Every stacked instance with this owner gets the same victim.
        foreach (Hallucinations h in All)
        {
            if (h != null && h.owner != null && h.owner.playerID == ownerId)
            {
                h.victimId = victimId;
            }
        }
    }
}
