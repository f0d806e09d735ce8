/*
 * Only the owning client looks for body contact with nearby enemies and, outside a per-victim
 * cooldown, broadcasts an RPC. In the handler, the victim's client applies knockback, the owner's
 * client deals damage, and the bolt, particles and sound are started on whichever client runs it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects;

/// <summary>
/// Zap anyone who touches us. Each conductor keeps its own little cooldown per victim so a bumping crowd only gets a
/// handful of shocks rather than a device-grade wipeout.
/// </summary>
public class StaticShock : StackingEffect
{
    /// <summary>
    /// Damage is multiplied by stacks in the handler.
    /// </summary>
    public const float Damage = 15f, KnockSpeed = 230f, KnockUp = 45f, PerVictimCooldown = 0.6f;
    internal static readonly Color Zap = new Color(0.55f, 0.85f, 1f);

    private Player player;
    /// <summary>
    /// Keyed by victim playerID, holding the Time.time of that victim's last shock.
    /// </summary>
    private readonly Dictionary<int, float> lastZap = new Dictionary<int, float>();
    private void Start() => player = GetComponentInParent<Player>();

    private void Update()
    {
        // Restricting detection to the owner means each contact is sent once, not once per client.
        if (player == null || !player.IsMine() || !player.IsActive()) return;
        Vector2 me = player.transform.position;
        float r = 0.55f * Mathf.Abs(player.transform.localScale.x);
        foreach (Player enemy in player.Enemies(me, 4f, false))
        {
            if (enemy == null || !enemy.IsActive()) continue;
            // With both scales at 1 this gives 0.55 + 0.55 + 0.15 = 1.25 units; Abs keeps a
            // negative (flipped) scale from shrinking it.
            float eR = r + 0.55f * Mathf.Abs(enemy.transform.localScale.x) + 0.15f;
            if (((Vector2)enemy.transform.position - me).sqrMagnitude > eR * eR) continue;
            // If the last zap was at 10.0 and it is now 10.4, 0.4 < 0.6 so the victim is skipped.
            if (lastZap.TryGetValue(enemy.playerID, out float t) && Time.time - t < PerVictimCooldown) continue;
            lastZap[enemy.playerID] = Time.time;
            NetworkingManager.RPC(typeof(StaticShock), nameof(RPCA_Shock), player.playerID, enemy.playerID, Stacks);
        }
    }

    [UnboundRPC]
    private static void RPCA_Shock(int ownerId, int victimId, int stacks)
    {
        Player owner = ownerId.GetPlayer(), victim = victimId.GetPlayer();
        if (owner == null || victim == null || !victim.IsActive()) return;
        Vector2 dir = (Vector2)victim.transform.position - (Vector2)owner.transform.position;
        // Stacked positions would give a zero vector that can't be normalised, so push right
        // instead.
        if (dir.sqrMagnitude < 0.001f) dir = Vector2.right;
        dir.Normalize();

        // Velocity is replaced, not added to.
        if (victim.IsMine()) victim.SetVelocity(dir * KnockSpeed + Vector2.up * KnockUp);
        // Max keeps zero stacks at full damage; two stacks deal 30.
        if (owner.IsMine()) owner.Damage(victim, Damage * Mathf.Max(1, stacks), dir);

        // a jagged little bolt from us to them, plus a spark of sound
        var bolt = EffectKit.Line(ZenSprites.Root, "Zen_StaticBolt", 0.06f, new Color(0.8f, 0.93f, 1f, 0.95f), 15, 1);
        bolt.positionCount = 6;
        Vector2 a = owner.transform.position, b = victim.transform.position;
        // Rotating the segment 90 degrees gives the sideways axis for jitter.
        Vector2 perp = new Vector2(-(b - a).y, (b - a).x).normalized;
        for (int i = 0; i < 6; i++)
        {
            float k = i / 5f;
            // Both ends stay on the players while the four inner points jitter up to 0.3 sideways.
            bolt.SetPosition(i, (Vector2)Vector2.Lerp(a, b, k) + perp * ((i == 0 || i == 5) ? 0f : Random.Range(-0.3f, 0.3f)));
        }
        bolt.gameObject.AddComponent<FadeLine>().Init(bolt, 0.25f);

        ZenFx.Puff(victim.transform.position, Zap, 8, 7f, size: 0.08f, life: 0.30f);
        ZenAudio.Play("Sfx_Zap.wav", 0.12f, Random.Range(1.05f, 1.20f));
    }
}
