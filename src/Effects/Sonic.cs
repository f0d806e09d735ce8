/*
 * Implements a key-triggered roll. The owner becomes a spinning ball that drives sideways at
 * RollSpeed for up to MaxRoll seconds, turns on player input or walls, and damages and knocks back
 * enemies it touches. Movement, damage and hit timing run only on the owning client. RPCA_Roll and
 * RPCA_Bonk broadcast the visuals, and each client shows the ball through a SpinBall child.
 * Pressing the key again mid-roll ends it. The full cooldown is set directly when a roll times out
 * or is cut short by ResetSpawns.
 */
using System.Linq;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects;

public class Sonic : KeyAbility
{
    internal static readonly Color Blue = new Color(0.2f, 0.45f, 0.95f, 1f);

    public const float MaxRoll = 3.0f;
    public const float RollSpeed = 51f;
    public const float HitDamage = 0.15f;
    public const float KnockSpeed = 230f;
    public const float KnockUp = 40f;
    public const float HitAgain = 0.6f;

    private bool rolling;
    private float rollLeft;
    private float dir = 1f;
    /// <summary>
    /// Time of the last hit per enemy playerID; cleared at the start of each roll.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<int, float> lastHit = new System.Collections.Generic.Dictionary<int, float>();

    protected override KeyCode Key => Plugin.SonicKey.Value;
    protected override float BaseCooldown => 5f;
    protected override Color PipColor => Blue;
    /// <summary>
    /// Lets the key work mid-roll so that a second press can end it.
    /// </summary>
    protected override bool IgnoresCooldown() { return rolling; }

    protected override bool OnActivateOwner()
    {
        if (rolling)
        {
            StopRoll();
            return true;
        }
        float input = player.data.input != null ? player.data.input.direction.x : 0f;
        float arm = ZenUtil.AimDirection(player).x;
        // Stick input past 0.3 wins, then aim past 0.1, otherwise the last direction is kept. For
        // example, input 0.1 with aim x -0.5 gives -1.
        dir = Mathf.Abs(input) > 0.3f ? Mathf.Sign(input) : Mathf.Abs(arm) > 0.1f ? Mathf.Sign(arm) : dir;
        rolling = true;
        rollLeft = MaxRoll;
        lastHit.Clear();

        NetworkingManager.RPC(typeof(Sonic), nameof(RPCA_Roll), new object[] { player.playerID, true, dir });

        // Block effects fire at both the start and the end of a roll.
        BlockEffects();
        return false;
    }

    private void BlockEffects()
    {
        if (player == null || !ZenUtil.IsActive(player) || player.data.block == null)
        {
            return;
        }
        try
        {
            // Exceptions from the block call are swallowed, so the roll still starts or ends.
            player.data.block.CallDoBlock(true, true, BlockTrigger.BlockTriggerType.Default, Vector3.zero, true);
        }
        catch { }
    }

    private void StopRoll()
    {
        if (!rolling)
        {
            return;
        }
        rolling = false;

        if (player != null)
        {
            NetworkingManager.RPC(typeof(Sonic), nameof(RPCA_Roll), new object[] { player.playerID, false, dir });
        }
        BlockEffects();
    }

    protected override void ResetSpawns()
    {
        // Only a roll interrupted on the owner's client puts the ability on full cooldown here.
        if (rolling && player != null && ZenUtil.IsMine(player))
        {
            cooldownLeft = Cooldown;
        }

        rolling = false;
        if (player != null)
        {
            SpinBall.End(player);
        }
    }

    protected override void Update()
    {
        base.Update();

        // While the owner is active, they always have at least one jump available.
        if (player != null && ZenUtil.IsMine(player) && ZenUtil.IsActive(player) && player.data.currentJumps < 1)
        {
            player.data.currentJumps = 1;
        }

        if (!rolling || player == null || !ZenUtil.IsMine(player))
        {
            return;
        }
        if (!ZenUtil.IsActive(player))
        {
            ResetSpawns();
            return;
        }

        rollLeft -= Time.deltaTime;
        if (rollLeft <= 0f)
        {
            StopRoll();
            cooldownLeft = Cooldown;
            return;
        }

        float input = player.data.input != null ? player.data.input.direction.x : 0f;
        // Pushing the stick past 0.3 the other way reverses the roll and broadcasts the new
        // direction.
        if (Mathf.Abs(input) > 0.3f && Mathf.Sign(input) != dir)
        {
            dir = Mathf.Sign(input);
            NetworkingManager.RPC(typeof(Sonic), nameof(RPCA_Roll), new object[] { player.playerID, true, dir });
        }

        Vector2 pos = player.transform.position;
        float myRadius = ZenUtil.HitRadius(player);

        // Casts a circle of 0.7 times the hit radius, 0.6 units ahead, against the ground mask;
        // hits on players are ignored.
        foreach (RaycastHit2D h in Physics2D.CircleCastAll(pos, myRadius * 0.7f, new Vector2(dir, 0f), HitAgain, ZenUtil.GroundMask))
        {
            if (h.collider == null || h.collider.GetComponentInParent<Player>() != null)
            {
                continue;
            }
            // Surfaces whose normal has a horizontal part under 0.6, such as floors, do not turn
            // the ball; a vertical wall with normal (±1, 0) does.
            if (Mathf.Abs(h.normal.x) < HitAgain)
            {
                continue;
            }
            dir = -dir;
            NetworkingManager.RPC(typeof(Sonic), nameof(RPCA_Roll), new object[] { player.playerID, true, dir });
            break;
        }

        // Reads the private velocity field so vertical speed is kept while horizontal speed is
        // forced to ±51.
        Vector2 keep = Traverse.Create(player.data.playerVel).Field("velocity").GetValue<Vector2>();
        ZenUtil.SetVelocity(player, new Vector2(dir * RollSpeed, keep.y));

        foreach (Player e in ZenUtil.Enemies(player, pos, myRadius + 1.6f, false).ToList())
        {
            float dist = Vector2.Distance(pos, e.transform.position);
            // Broad search at the owner's radius plus 1.6; contact then needs the centres within
            // both radii plus 0.2.
            if (dist > myRadius + ZenUtil.HitRadius(e) + 0.2f)
            {
                continue;
            }
            // Each enemy can be hit again only after 0.6 seconds.
            if (lastHit.TryGetValue(e.playerID, out float last) && Time.time - last < HitAgain)
            {
                continue;
            }
            lastHit[e.playerID] = Time.time;

            // For dir 1 this is about (0.912, 0.410); damage is 15 percent of the owner's bullet
            // damage.
            Vector2 knock = new Vector2(dir, 0.45f).normalized;
            ZenUtil.Damage(player, e, ZenUtil.BulletDamage(player) * HitDamage, knock);
            NetworkingManager.RPC(typeof(Sonic), nameof(RPCA_Bonk), new object[] { e.playerID, knock.x, knock.y });
        }
    }

    [UnboundRPC]
    private static void RPCA_Roll(int playerId, bool on, float dir)
    {
        Player p = ZenUtil.GetPlayer(playerId);
        if (p == null)
        {
            return;
        }
        if (on)
        {
            SpinBall.Begin(p, dir);
        }
        else
        {
            SpinBall.End(p);
        }
    }

    [UnboundRPC]
    private static void RPCA_Bonk(int victimId, float x, float y)
    {
        Player p = ZenUtil.GetPlayer(victimId);
        if (p == null)
        {
            return;
        }
        Vector2 knock = new Vector2(x, y);
        ZenFx.Burst(p.transform.position, new Color(0.55f, 0.75f, 1f, 0.9f), 0.4f, 2.4f, 0.25f);
        ZenFx.Puff(p.transform.position, Color.white, 8, 7f, 0.2f, 0.4f);
        ZenAudio.Play("Sfx_SpinHit.wav", 0.35f, UnityEngine.Random.Range(0.9f, 1.1f));
        // Only the victim's own client applies the push; for dir 1 it is about (209.8, 134.3).
        if (ZenUtil.IsMine(p))
        {
            ZenUtil.Knock(p, knock.normalized * KnockSpeed + Vector2.up * KnockUp);
        }
    }
}

public class SpinBall : MonoBehaviour
{
    private Player player;
    private float dir = 1f;
    private SpriteRenderer ball;
    private TrailRenderer trail;
    private float dustTimer;

    public static void Begin(Player p, float dir)
    {
        // Reuses an existing ball, so repeated broadcasts such as turns only change its direction;
        // the rev sound plays only when the ball is created.
        SpinBall existing = p.GetComponentInChildren<SpinBall>();
        if (existing == null)
        {
            GameObject go = new GameObject("Zen_SpinBall");
            go.transform.SetParent(p.transform, false);
            existing = go.AddComponent<SpinBall>();
            existing.player = p;
            ZenAudio.Play("Sfx_SpinRev.wav", 0.3f, 1f);
        }
        existing.dir = dir;
    }

    public static void End(Player p)
    {
        SpinBall existing = p != null ? p.GetComponentInChildren<SpinBall>() : null;
        if (existing == null)
        {
            return;
        }
        ZenFx.Puff(p.transform.position, new Color(0.55f, 0.75f, 1f, 0.8f), 6, 4f, 0.18f, 0.35f);
        Destroy(existing.gameObject);
    }

    private void Awake()
    {
        const float scale = 1f;
        ball = ZenSprites.MakeSprite("Zen_SpinBallSprite", ZenSprites.Load("Spr_SpinBall.png", scale), transform.position, Color.white, 25);

        trail = ball.gameObject.AddComponent<TrailRenderer>();
        trail.material = ZenSprites.LineMaterial;
        trail.time = 0.25f;
        trail.startColor = new Color(0.3f, 0.55f, 1f, 0.45f);
        trail.endColor = new Color(0.3f, 0.55f, 1f, 0f);
        trail.sortingLayerName = "MostFront";
        trail.sortingOrder = 24;
    }

    private void OnDestroy()
    {
        // Also destroys the sprite object created in Awake.
        if (ball != null)
        {
            Destroy(ball.gameObject);
        }
    }

    private void Update()
    {
        // Removes itself if the player or the sprite is gone.
        if (player == null || ball == null)
        {
            Destroy(gameObject);
            return;
        }
        float r = ZenUtil.HitRadius(player);
        ball.transform.position = player.transform.position;
        // The ball's diameter is 2.6 times the hit radius. It spins at 1400 degrees per second
        // against dir, clockwise when rolling right.
        ball.transform.localScale = Vector3.one * r * 2.6f;
        ball.transform.Rotate(0f, 0f, -dir * 1400f * Time.deltaTime);

        trail.startWidth = r * 1.6f;
        trail.endWidth = 0f;

        dustTimer -= Time.deltaTime;
        if (dustTimer <= 0f)
        {
            // Dust puffs appear every 0.07 seconds, 1.1 radii below the player's centre.
            dustTimer = 0.07f;
            ZenFx.Puff((Vector2)player.transform.position + Vector2.down * r * 1.1f, new Color(0.85f, 0.85f, 0.9f, 0.5f), 2, 3f, 0.15f, 0.3f);
        }
    }
}
