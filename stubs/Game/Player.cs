// Stands in for the game's player classes (Assembly-CSharp, global namespace): the player, its data, movement and input.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class Player : MonoBehaviour
{
    public int playerID;
    public int teamID;
    public CharacterData data;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FullReset()
    {
        data.weaponHandler.gun.FullReset();
        data.stats.ResetStats();
        data.block.ResetStats();
        data.healthHandler.regeneration = 0f;
        data.maxHealth = 100f;
        data.health = data.maxHealth;
        data.currentCards.Clear();
    }
}

public class CharacterData : MonoBehaviour
{
    public Player player;
    public float maxHealth = 100f;
    public float health = 100f;
    public bool dead;
    public bool isPlaying = true;
    public bool isGrounded = true;
    public bool isWallGrab;
    public int currentJumps = 1;
    public int jumps = 1;
    public float sinceJump = 1f;
    public float sinceGrounded;
    public Vector3 aimDirection = Vector3.right;
    public List<CardInfo> currentCards = new List<CardInfo>();
    public Block block;
    public WeaponHandler weaponHandler;
    public CharacterStatModifiers stats;
    public HealthHandler healthHandler;
    public GeneralInput input;
    public PlayerVelocity playerVel;
    public PlayerJump jump;
    public PlayerMovement movement;
    public StunHandler stunHandler;
    public SilenceHandler silenceHandler;
    public PlayerActions playerActions;
    public PhotonView view;
    public Player lastSourceOfDamage;

    /// <summary>
    /// In this stub the position, normal, rigidbody and ground transform are all ignored, and only
    /// the grounded flag, the time since grounding and the jump count are reset; the game's
    /// CharacterData also records the ground contact it is given.
    /// </summary>
    public void TouchGround(Vector2 pos, Vector2 normal, Rigidbody2D rig, Transform groundTransform = null)
    {
        isGrounded = true;
        sinceGrounded = 0f;
        currentJumps = jumps;
    }

    private void Update()
    {
        sinceJump += Time.deltaTime;
        sinceGrounded += Time.deltaTime;
    }
}

public struct CanSeeInfo
{
    public bool canSee;
    public Vector2 hitPoint;
    public float distance;
}

public class PlayerManager : MonoBehaviour
{
    private static PlayerManager inst;
    public static PlayerManager instance
    {
        get
        {
            if (inst == null) inst = new GameObject("PlayerManager").AddComponent<PlayerManager>();
            return inst;
        }
    }
    public List<Player> players = new List<Player>();

    public CanSeeInfo CanSeePlayer(Vector2 from, Player player)
    {
        var info = new CanSeeInfo { canSee = true, hitPoint = player.transform.position };
        Vector2 to = player.transform.position;
        info.distance = Vector2.Distance(from, to);
        if (info.distance < 0.01f) return info;
        foreach (RaycastHit2D hit in Physics2D.RaycastAll(from, (to - from).normalized, info.distance))
        {
            if (hit.collider == null || hit.collider.GetComponentInParent<Player>() != null) continue;
            info.canSee = false; info.hitPoint = hit.point; info.distance = hit.distance;
            break;
        }
        return info;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Player GetClosestPlayer(Vector2 refPos, bool needVision = false)
    {
        Player best = null; float bestD = float.MaxValue;
        foreach (Player p in players)
        {
            if (p == null || p.data.dead) continue;
            if (needVision && !CanSeePlayer(refPos, p).canSee) continue;
            float d = Vector2.Distance(refPos, p.transform.position);
            if (d < bestD) { bestD = d; best = p; }
        }
        return best;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Player GetClosestPlayer(Vector2 refPos, Vector2 forward)
    {
        Player best = null; float bestScore = float.MaxValue;
        foreach (Player p in players)
        {
            if (p == null || p.data.dead) continue;
            Vector2 to = (Vector2)p.transform.position - refPos;
            float score = to.magnitude * (1f + Vector2.Angle(forward, to) / 90f);
            if (score < bestScore) { bestScore = score; best = p; }
        }
        return best;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Player GetClosestPlayerInTeam(Vector3 position, int team, bool needVision = false)
    {
        Player best = null; float bestD = float.MaxValue;
        foreach (Player p in players)
        {
            if (p == null || p.data.dead || p.teamID != team) continue;
            if (needVision && !CanSeePlayer(position, p).canSee) continue;
            float d = Vector2.Distance(position, p.transform.position);
            if (d < bestD) { bestD = d; best = p; }
        }
        return best;
    }

    public Player GetPlayerWithID(int id) => players.Find(p => p != null && p.playerID == id);
    public List<Player> GetPlayersInTeam(int team) => players.FindAll(p => p != null && p.teamID == team);
}

// Moves the player by its velocity; a flat floor at GameRunner.FloorY stands in for the map.
public class PlayerVelocity : MonoBehaviour
{
    private Vector2 velocity;
    public bool simulated = true;
    public bool isKinematic;
    public float mass = 100f;
    private CharacterData data;

    private void Awake() { data = GetComponent<CharacterData>(); }

    public Vector2 Velocity { get => velocity; set => velocity = value; }

    public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
    {
        if (mode == ForceMode2D.Impulse) velocity += force / mass;
        else velocity += force / mass * Time.fixedDeltaTime;
    }

    private void FixedUpdate()
    {
        if (!simulated || isKinematic || data == null || data.dead) return;
        float dt = Time.fixedDeltaTime;
        Gravity g = GetComponent<Gravity>();
        if (g != null) velocity += Vector2.down * g.gravityForce * (data.stats != null ? data.stats.gravity : 1f) * dt;
        velocity.x *= 1f - Mathf.Clamp01((data.isGrounded ? 3f : 0.5f) * dt);
        Vector3 p = transform.position + (Vector3)(velocity * dt);
        float ground = GameRunner.FloorY + GameRunner.PlayerRadius(data.player);
        if (p.y <= ground)
        {
            p.y = ground;
            if (velocity.y < 0f) velocity.y = 0f;
            data.TouchGround(p, Vector2.up, null);
        }
        else data.isGrounded = false;
        transform.position = p;
    }
}

public class Gravity : MonoBehaviour
{
    public float gravityForce = 40f;
    public float exponent = 1f;
}

public class PlayerMovement : MonoBehaviour
{
    public float force = 1000f;
    public CharacterData data;

    private void Awake() { data = GetComponent<CharacterData>(); }

    private void FixedUpdate()
    {
        if (data == null || data.dead || data.input == null) return;
        Move(data.input.direction);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Move(Vector2 direction)
    {
        if (data.stunHandler != null && data.stunHandler.isStunned) return;
        var vel = data.playerVel;
        if (Mathf.Abs(direction.x) < 0.01f) return;
        Vector2 v = vel.Velocity;
        float target = direction.x * 10f * data.stats.movementSpeed * (1f - data.stats.GetSlow());
        v.x = Mathf.MoveTowards(v.x, target, force * Time.fixedDeltaTime * 0.1f);
        vel.Velocity = v;
    }
}

public class PlayerJump : MonoBehaviour
{
    public float upForce = 1500f;
    private CharacterData data;

    private void Awake() { data = GetComponent<CharacterData>(); }

    private void Update()
    {
        if (data != null && !data.dead && data.input != null && data.input.jumpWasPressed) Jump();
    }

    public void Jump(bool forceJump = false, float multiplier = 1f)
    {
        if (!forceJump && data.currentJumps <= 0) return;
        if (!forceJump) data.currentJumps--;
        data.sinceJump = 0f;
        data.isGrounded = false;
        Vector2 v = data.playerVel.Velocity;
        v.y = upForce / 100f * data.stats.jump * multiplier;
        data.playerVel.Velocity = v;
    }
}

public class PlayerCollision : MonoBehaviour
{
    private Vector2 lastPos;
    public int ignoreWallFor;

    public void IgnoreWallForFrames(int frames) { ignoreWallFor = frames; }

    private void FixedUpdate()
    {
        if (ignoreWallFor > 0) ignoreWallFor--;
        lastPos = transform.position;
    }
}

// Host-driven input: the host sets the *Held flags and moveInput/aimInput; Update derives the game's fields.
public class GeneralInput : MonoBehaviour
{
    public bool shootHeld, blockHeld, jumpHeld;
    public Vector3 moveInput;
    public Vector3 aimInput;

    public Vector3 direction;
    public Vector3 aimDirection = Vector3.right;
    public Vector3 lastAimDirection = Vector3.right;
    public bool shootIsPressed, shootWasPressed, shootWasReleased;
    public bool shieldWasPressed;
    public bool jumpIsPressed, jumpWasPressed;
    private bool lastShoot, lastBlock, lastJump;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        direction = moveInput;
        if (aimInput.sqrMagnitude > 0.0001f) aimDirection = aimInput.normalized;
        if (aimDirection.sqrMagnitude > 0.0001f) lastAimDirection = aimDirection;
        shootIsPressed = shootHeld;
        shootWasPressed = shootHeld && !lastShoot;
        shootWasReleased = !shootHeld && lastShoot;
        shieldWasPressed = blockHeld && !lastBlock;
        jumpIsPressed = jumpHeld;
        jumpWasPressed = jumpHeld && !lastJump;
        lastShoot = shootHeld; lastBlock = blockHeld; lastJump = jumpHeld;
        var data = GetComponent<CharacterData>();
        if (data == null) return;
        data.aimDirection = aimDirection;
        if (data.playerActions != null)
        {
            data.playerActions.Block.SetPressed(blockHeld);
            data.playerActions.Jump.SetPressed(jumpHeld);
            data.playerActions.Fire.SetPressed(shootHeld);
        }
    }
}

// The game's InControl action set for a player (only the actions src reads).
public class PlayerActions : InControl.PlayerActionSet
{
    public InControl.PlayerAction Block;
    public InControl.PlayerAction Jump;
    public InControl.PlayerAction Fire;

    public PlayerActions()
    {
        Block = CreatePlayerAction("Block");
        Jump = CreatePlayerAction("Jump");
        Fire = CreatePlayerAction("Fire");
    }
}

public class StunHandler : MonoBehaviour
{
    public bool isStunned;
    public float stunTime;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddStun(float f)
    {
        if (f > stunTime) stunTime = f;
        isStunned = stunTime > 0f;
    }

    private void Update()
    {
        if (stunTime <= 0f) return;
        stunTime -= Time.deltaTime;
        if (stunTime <= 0f) { stunTime = 0f; isStunned = false; }
    }
}

public class SilenceHandler : MonoBehaviour
{
    public bool isSilenced;
    public float silenceTime;

    public void RPCA_AddSilence(float f)
    {
        if (f > silenceTime) silenceTime = f;
        isSilenced = silenceTime > 0f;
    }

    private void Update()
    {
        if (silenceTime <= 0f) return;
        silenceTime -= Time.deltaTime;
        if (silenceTime <= 0f) { silenceTime = 0f; isSilenced = false; }
    }
}

// Keeps the player inside the arena (GameRunner.ArenaHalfSize); its private `data` is read by src.
public class OutOfBoundsHandler : MonoBehaviour
{
    private CharacterData data;

    public void Init(CharacterData d) { data = d; }

    public Vector3 BoundsPointFromWorldPosition(Vector3 position)
    {
        Vector2 h = GameRunner.ArenaHalfSize;
        return new Vector3(Mathf.InverseLerp(-h.x, h.x, position.x), Mathf.InverseLerp(-h.y, h.y, position.y), 0f);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LateUpdate()
    {
        if (data == null || data.dead) return;
        Vector2 h = GameRunner.ArenaHalfSize;
        Vector3 p = data.transform.position;
        if (Mathf.Abs(p.x) <= h.x && Mathf.Abs(p.y) <= h.y) return;
        Vector3 inside = new Vector3(Mathf.Clamp(p.x, -h.x, h.x), Mathf.Clamp(p.y, -h.y, h.y), p.z);
        data.transform.position = inside;
        Vector2 push = ((Vector2)(inside - p)).normalized;
        // The edge bounces the player back in (the outward part of its velocity is reflected).
        float outward = Vector2.Dot(data.playerVel.Velocity, push);
        if (outward < 0f) data.playerVel.Velocity -= 2f * outward * push;
        if (!data.block.IsBlocking())
        {
            data.healthHandler.CallTakeForce(push * 200f, ForceMode2D.Impulse, true, false, 0f);
            data.healthHandler.CallTakeDamage(push * 0.2f * data.maxHealth, inside, null, null, true);
        }
    }
}

public class Holdable : MonoBehaviour
{
    public Rigidbody2D rig;
    public Player holder;
}

public class Holding : MonoBehaviour
{
    public Holdable holdable;
    public HandPos handPos;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FixedUpdate()
    {
        if (holdable == null) return;
        Vector3 aim = GetComponent<CharacterData>()?.aimDirection ?? Vector3.right;
        holdable.transform.position = transform.position + aim.normalized * 0.8f;
    }
}

public class HandPos : MonoBehaviour { }

// A leg or arm drawn as a chain of dots from start through mid to end.
public class LegRenderer : MonoBehaviour
{
    public Transform start, mid, end;
    private List<Transform> segments = new List<Transform>();

    public void AddSegment(Transform t) { segments.Add(t); }
}

public class IKArmMove : MonoBehaviour
{
    public Transform target;
}

public class PlayerSkin : MonoBehaviour
{
    public Color color;
    public Color backgroundColor;
    public Color winText;
    public Color particleEffect;
}

public static class PlayerSkinBank
{
    private static readonly Color[] colors =
        { new Color(1f, 0.5f, 0.2f), new Color(0.2f, 0.5f, 1f), new Color(1f, 0.2f, 0.2f), new Color(0.3f, 0.9f, 0.3f) };
    private static readonly Dictionary<int, PlayerSkin> skins = new Dictionary<int, PlayerSkin>();

    public static PlayerSkin GetPlayerSkinColors(int team)
    {
        if (skins.TryGetValue(team, out var s) && s != null) return s;
        var go = new GameObject("PlayerSkin_" + team);
        UnityEngine.Object.DontDestroyOnLoad(go);
        s = go.AddComponent<PlayerSkin>();
        Color c = colors[Mathf.Abs(team) % colors.Length];
        s.color = c; s.winText = c; s.particleEffect = c; s.backgroundColor = c * 0.5f;
        skins[team] = s;
        return s;
    }
}

public class DodgeGround : MonoBehaviour { }
