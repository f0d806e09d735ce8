/*
 * Queues delayed hits in one static list that is served by a single persistent runner, created on
 * the first Add. Each entry stores the reset epoch it was queued in. When an entry falls due on
 * the attacker's controlling client, that client deals the damage and broadcasts a burst on the
 * victim to every client.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Damage that arrives a moment later. Queued hits are dropped on reset.
    public class Echoes : MonoBehaviour
    {
        static Echoes runner;
        static readonly Color Echo = new Color(0.7f, 0.5f, 1f, 0.8f);
        struct Pending { public Player attacker; public int victimId; public float amount, due; public int epoch; }
        static readonly List<Pending> pending = new List<Pending>();
        static int epoch;
        static bool hooked;

        public const int MaxPending = 200;

        internal static void Add(Player attacker, Player victim, float amount, float delay)
        {
            // The reset handler is attached once per process, even if the runner object is later
            // recreated.
            if (!hooked) { hooked = true; ZenCleanup.OnReset += () => { epoch++; pending.Clear(); }; }
            if (runner == null)
            {
                var go = new GameObject("Zen_Echoes");
                DontDestroyOnLoad(go);
                runner = go.AddComponent<Echoes>();
            }
            // Once 200 entries are waiting, further hits are dropped without notice.
            if (pending.Count >= MaxPending) return;
            pending.Add(new Pending { attacker = attacker, victimId = victim.playerID,
                                      amount = amount, due = Time.time + delay, epoch = epoch });
        }

        void Update()
        {
            // Walks backwards so that RemoveAt does not skip the next entry.
            for (int i = pending.Count - 1; i >= 0; i--)
            {
                var p = pending[i];
                if (Time.time < p.due) continue;
                pending.RemoveAt(i);
                // Due entries leave the list on every client. Only the attacker's controlling
                // client goes on to deal damage, and entries from before a reset are ignored.
                if (p.epoch != epoch || p.attacker == null || !ZenUtil.IsMine(p.attacker)) continue;
                var v = ZenUtil.GetPlayer(p.victimId);
                if (v == null || !ZenUtil.IsActive(v) || v.data.dead) continue;
                ZenUtil.Damage(p.attacker, v, p.amount, v.transform.position - p.attacker.transform.position);
                NetworkingManager.RPC(typeof(Echoes), nameof(RPCA_Fx), p.victimId);
            }
        }

        [UnboundRPC]
        static void RPCA_Fx(int victimId)
        {
            var v = ZenUtil.GetPlayer(victimId);
            if (v == null) return;
            ZenFx.Burst(v.transform.position, Echo, 0.4f, 2f, 0.35f);
        }
    }
}
