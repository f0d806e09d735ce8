// Stands in for the game's health, stat and block classes (Assembly-CSharp, global namespace).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;

public abstract class Damagable : MonoBehaviour
{
    public abstract void CallTakeDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true);
    public abstract void TakeDamage(Vector2 damage, Vector2 position, Color dmgColor, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false);
    public abstract void TakeDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false);
}

public class DamagableEvent : Damagable
{
    public bool networkedDamage;
    public float currentHP = 100f;
    public float maxHP = 100f;
    public UnityEvent damageEvent = new UnityEvent();
    public UnityEvent deathEvent = new UnityEvent();

    public override void CallTakeDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true)
        => TakeDamage(damage, position, damagingWeapon, damagingPlayer, lethal);
    public override void TakeDamage(Vector2 damage, Vector2 position, Color dmgColor, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false)
        => TakeDamage(damage, position, damagingWeapon, damagingPlayer, lethal, ignoreBlock);
    public override void TakeDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false)
    {
        currentHP -= damage.magnitude;
        damageEvent.Invoke();
        if (currentHP <= 0f) deathEvent.Invoke();
    }
}

public class HealthHandler : Damagable
{
    public float regeneration;
    public float flyingFor;
    public bool isRespawning;
    public Color defaultDamageColor = new Color(1f, 0.2f, 0.2f);
    public Action delayedReviveAction;
    public Action reviveAction;
    private CharacterData data;
    private Player player;

    private void Awake() { data = GetComponent<CharacterData>(); player = GetComponent<Player>(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (flyingFor > 0f) flyingFor -= Time.deltaTime;
        if (data == null || data.dead) return;
        if (regeneration > 0f) Heal(regeneration * Time.deltaTime);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Heal(float healAmount)
    {
        if (data == null || data.dead || healAmount <= 0f) return;
        data.health = Mathf.Min(data.maxHealth, data.health + healAmount);
    }

    /// <summary>
    /// Calls RPCA_SendTakeDamage directly on this object, unlike the game's class, which sends it
    /// as a network call to every client.
    /// </summary>
    public override void CallTakeDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true)
    {
        if (damage == Vector2.zero) return;
        RPCA_SendTakeDamage(damage, position, lethal, damagingPlayer != null ? damagingPlayer.playerID : -1, damagingWeapon);
    }

    public void RPCA_SendTakeDamage(Vector2 damage, Vector2 position, bool lethal = true, int playerID = -1, GameObject damagingWeapon = null)
    {
        Player source = playerID >= 0 ? PlayerManager.instance.GetPlayerWithID(playerID) : null;
        TakeDamage(damage, position, damagingWeapon, source, lethal);
    }

    public override void TakeDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false)
        => TakeDamage(damage, position, defaultDamageColor, damagingWeapon, damagingPlayer, lethal, ignoreBlock);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void TakeDamage(Vector2 damage, Vector2 position, Color dmgColor, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false)
    {
        if (data == null || data.dead || damage == Vector2.zero) return;
        if (!ignoreBlock && data.block != null && data.block.IsBlocking()) return;
        if (data.stats != null && data.stats.secondsToTakeDamageOver > 0f)
            TakeDamageOverTime(damage, position, data.stats.secondsToTakeDamageOver, 0.25f, dmgColor, damagingWeapon, damagingPlayer, lethal);
        else
            DoDamage(damage, position, dmgColor, damagingWeapon, damagingPlayer, false, lethal, ignoreBlock);
    }

    public void TakeDamageOverTime(Vector2 damage, Vector2 position, float time, float interval, Color color, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true)
    {
        StartCoroutine(DoDamageOverTime(damage, position, time, interval, color, damagingWeapon, damagingPlayer, lethal));
    }

    private IEnumerator DoDamageOverTime(Vector2 damage, Vector2 position, float time, float interval, Color color, GameObject damagingWeapon, Player damagingPlayer, bool lethal)
    {
        int steps = Mathf.Max(1, Mathf.RoundToInt(time / Mathf.Max(0.01f, interval)));
        for (int i = 0; i < steps; i++)
        {
            DoDamage(damage / steps, position, color, damagingWeapon, damagingPlayer, true, lethal, true);
            yield return new WaitForSeconds(interval);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoDamage(Vector2 damage, Vector2 position, Color blinkColor, GameObject damagingWeapon = null, Player damagingPlayer = null, bool healthRemoval = false, bool lethal = true, bool ignoreBlock = false)
    {
        if (data == null || data.dead || isRespawning) return;
        float amount = damage.magnitude;
        if (amount <= 0f) return;
        if (damagingPlayer != null) data.lastSourceOfDamage = damagingPlayer;
        data.health -= amount;
        if (damagingPlayer != null && damagingPlayer.data != null && damagingPlayer.data.stats != null)
            damagingPlayer.data.stats.DealtDamage(damage, damagingPlayer == player, player);
        if (data.health <= 0f)
        {
            if (lethal) RPCA_Die(damage);
            else data.health = 1f;
        }
    }

    /// <summary>
    /// Calls RPCA_SendTakeForce directly on this object, unlike the game's class, which sends it as
    /// a network call to every client.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CallTakeForce(Vector2 force, ForceMode2D forceMode = ForceMode2D.Impulse, bool forceIgnoreMass = false, bool ignoreBlock = false, float setFlying = 0f)
    {
        RPCA_SendTakeForce(force, (int)forceMode, forceIgnoreMass, ignoreBlock, setFlying);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_SendTakeForce(Vector2 force, int forceMode, bool forceIgnoreMass = false, bool ignoreBlock = false, float setFlying = 0f)
    {
        TakeForce(force, (ForceMode2D)forceMode, forceIgnoreMass, ignoreBlock, setFlying);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TakeForce(Vector2 force, ForceMode2D forceMode = ForceMode2D.Impulse, bool forceIgnoreMass = false, bool ignoreBlock = false, float setFlying = 0f)
    {
        if (data == null || data.dead) return;
        if (!ignoreBlock && data.block != null && data.block.IsBlocking()) return;
        if (setFlying > 0f) flyingFor = setFlying;
        var vel = data.playerVel;
        if (vel == null) return;
        float mass = forceIgnoreMass ? 100f : vel.mass;
        float scale = forceMode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime;
        vel.Velocity += force / mass * scale;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_SendForceOverTime(Vector2 force, float time, bool ignoreBlock = false)
    {
        StartCoroutine(ForceOverTime(() => force, time, ignoreBlock));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_SendForceTowardsPointOverTime(float force, float drag, float clampDistance, Vector2 point, float time, int timeSteps, bool ignoreBlock = false)
    {
        StartCoroutine(ForceOverTime(() =>
        {
            Vector2 to = point - (Vector2)transform.position;
            return to.normalized * force * Mathf.Clamp01(to.magnitude / Mathf.Max(0.01f, clampDistance));
        }, time, ignoreBlock));
    }

    private IEnumerator ForceOverTime(Func<Vector2> force, float time, bool ignoreBlock)
    {
        for (float t = 0f; t < time; t += Time.fixedDeltaTime)
        {
            TakeForce(force(), ForceMode2D.Force, false, ignoreBlock);
            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// Revives only on this object, unlike the game's class, which sends the revive as a network
    /// call to every client.
    /// </summary>
    public void CallRevive(bool isFullRevive = true) => Revive(isFullRevive);

    public void Revive(bool isFullRevive = true)
    {
        if (data == null) return;
        data.dead = false;
        isRespawning = false;
        data.health = data.maxHealth;
        if (data.playerVel != null) { data.playerVel.simulated = true; data.playerVel.Velocity = Vector2.zero; }
        if (isFullRevive && data.stats != null) data.stats.remainingRespawns = data.stats.respawns;
        reviveAction?.Invoke();
    }

    public void RPCA_Die(Vector2 deathDirection)
    {
        if (data == null || data.dead) return;
        data.dead = true;
        data.health = 0f;
        if (data.playerVel != null) data.playerVel.simulated = false;
        if (data.stats != null && data.stats.remainingRespawns > 0)
        {
            isRespawning = true;
            StartCoroutine(RespawnLater());
        }
    }

    public void RPCA_Die_Phoenix(Vector2 deathDirection) => RPCA_Die(deathDirection);

    private IEnumerator RespawnLater()
    {
        yield return new WaitForSeconds(2f);
        if (data != null && data.dead && isRespawning)
        {
            // The respawn is used up as it happens: the count drops together with the revive.
            if (data.stats != null) data.stats.remainingRespawns--;
            Revive(false);
            delayedReviveAction?.Invoke();
        }
    }
}

public class CharacterStatModifiers : MonoBehaviour
{
    public float health = 1f;
    public float movementSpeed = 1f;
    public float jump = 1f;
    public float gravity = 1f;
    public float sizeMultiplier = 1f;
    public float lifeSteal;
    public float regen;
    public float secondsToTakeDamageOver;
    public int numberOfJumps;
    public int respawns;
    public int remainingRespawns;
    public float slow;
    public float slowSlow;
    public float fastSlow;
    public bool isFastSlow;
    public List<GameObject> objectsAddedToPlayer = new List<GameObject>();
    public GameObject AddObjectToPlayer;
    public Action<Vector2, bool> DealtDamageAction;
    public Action<Vector2, bool> WasDealtDamageAction;
    private CharacterData data;

    private void Awake() { data = GetComponent<CharacterData>(); }

    private void Update()
    {
        if (slow > 0f) slow = Mathf.Max(0f, slow - Time.deltaTime * (isFastSlow ? 2f : 0.5f));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetStats()
    {
        health = movementSpeed = jump = gravity = sizeMultiplier = 1f;
        lifeSteal = regen = secondsToTakeDamageOver = 0f;
        numberOfJumps = respawns = remainingRespawns = 0;
        slow = slowSlow = fastSlow = 0f;
        foreach (GameObject go in objectsAddedToPlayer) if (go != null) UnityEngine.Object.Destroy(go);
        objectsAddedToPlayer.Clear();
        if (data != null)
        {
            data.jumps = 1;
            data.currentJumps = 1;
            if (data.healthHandler != null) data.healthHandler.regeneration = 0f;
        }
        ConfigureMassAndSize();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DealtDamage(Vector2 damage, bool selfDamage, Player damagedPlayer = null)
    {
        DealtDamageAction?.Invoke(damage, selfDamage);
        if (!selfDamage && lifeSteal != 0f && data != null)
            data.healthHandler.Heal(damage.magnitude * lifeSteal);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetSlow() => Mathf.Clamp01(slow);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_AddSlow(float slowAmount, bool isFastSlow = false)
    {
        DoSlowDown(slowAmount);
        this.isFastSlow = isFastSlow;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddSlowAddative(float slowToAdd, float maxSlow = 1f, bool isFastSlow = false)
    {
        DoSlowDown(Mathf.Min(maxSlow, slow + slowToAdd));
        this.isFastSlow = isFastSlow;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoSlowDown(float newSlow)
    {
        if (newSlow > slow) slow = Mathf.Clamp01(newSlow);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ConfigureMassAndSize()
    {
        if (data == null) return;
        float size = sizeMultiplier * Mathf.Pow(Mathf.Max(1f, data.maxHealth) / 100f, 0.2f);
        transform.localScale = Vector3.one * 1.2f * size;
        if (data.playerVel != null) data.playerVel.mass = 100f * size;
    }
}

// Runs its event and its SpawnObjects when the player it sits on blocks.
public class BlockTrigger : MonoBehaviour
{
    public enum BlockTriggerType { Default, Echo, Empower, ShieldCharge, None }
    public UnityEvent triggerEvent = new UnityEvent();
    private Block block;

    private void Start()
    {
        block = GetComponentInParent<Block>();
        if (block != null) block.BlockAction += OnBlock;
    }

    private void OnDestroy() { if (block != null) block.BlockAction -= OnBlock; }

    private void OnBlock(BlockTriggerType type)
    {
        triggerEvent.Invoke();
        foreach (SpawnObjects s in GetComponents<SpawnObjects>()) s.Spawn();
    }
}

public class Block : MonoBehaviour
{
    public float cooldown = 4f;
    public float cdMultiplier = 1f;
    public float cdAdd;
    public int additionalBlocks;
    public float timeBetweenBlocks = 0.2f;
    public float activeTime = 0.3f;
    public float counter = 1000f;
    public float sinceBlock = 1000f;
    public bool blockedThisFrame;
    public Action<BlockTrigger.BlockTriggerType> BlockAction;
    public Action<BlockTrigger.BlockTriggerType> BlockActionEarly;
    public Action<BlockTrigger.BlockTriggerType> FirstBlockActionThatDelays;
    public Action<GameObject, Vector3, Vector3> BlockProjectileAction;
    private HealthHandler health;
    private CharacterData data;

    private void Awake() { data = GetComponent<CharacterData>(); health = GetComponent<HealthHandler>(); }

    public float Cooldown() => (cooldown + cdAdd) * cdMultiplier;

    private void Update()
    {
        blockedThisFrame = false;
        counter += Time.deltaTime;
        sinceBlock += Time.deltaTime;
        if (data == null || data.dead || data.input == null || !data.input.shieldWasPressed) return;
        if (data.stunHandler != null && data.stunHandler.isStunned || data.silenceHandler != null && data.silenceHandler.isSilenced) return;
        TryBlock();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TryBlock()
    {
        if (counter < Cooldown()) return;
        RPCA_DoBlock(true, false, BlockTrigger.BlockTriggerType.Default, default, false);
        counter = 0f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsBlocking() => sinceBlock < activeTime;

    public bool IsOnCD() => counter < Cooldown();

    /// <summary>
    /// Calls RPCA_DoBlock directly on this object, unlike the game's class, which sends it as a
    /// network call to every client.
    /// </summary>
    public void CallDoBlock(bool firstBlock, bool dontSetCD = false, BlockTrigger.BlockTriggerType triggerType = BlockTrigger.BlockTriggerType.Default, Vector3 useBlockPos = default, bool onlyBlockEffects = false)
        => RPCA_DoBlock(firstBlock, dontSetCD, triggerType, useBlockPos, onlyBlockEffects);

    public void RPCA_DoBlock(bool firstBlock, bool dontSetCD = false, BlockTrigger.BlockTriggerType triggerType = BlockTrigger.BlockTriggerType.Default, Vector3 useBlockPos = default, bool onlyBlockEffects = false)
    {
        if (triggerType == BlockTrigger.BlockTriggerType.Default && firstBlock)
        {
            FirstBlockActionThatDelays?.Invoke(triggerType);
            for (int i = 0; i < additionalBlocks; i++) StartCoroutine(DelayBlock((i + 1) * timeBetweenBlocks));
        }
        BlockActionEarly?.Invoke(triggerType);
        if (!onlyBlockEffects) sinceBlock = 0f;
        BlockAction?.Invoke(triggerType);
        blockedThisFrame = true;
        if (!dontSetCD && firstBlock) counter = 0f;
    }

    private IEnumerator DelayBlock(float t)
    {
        yield return new WaitForSeconds(t);
        RPCA_DoBlock(false, true, BlockTrigger.BlockTriggerType.Default);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void blocked(GameObject projectile, Vector3 forward, Vector3 hitPos)
    {
        BlockProjectileAction?.Invoke(projectile, forward, hitPos);
        if (projectile != null) UnityEngine.Object.Destroy(projectile);
    }

    public void ResetStats()
    {
        cdMultiplier = 1f; cdAdd = 0f; additionalBlocks = 0; counter = 1000f; sinceBlock = 1000f;
    }

    public void ResetCD(bool soundPlay) { counter = 1000f; }
}

// Hurts and pushes players that touch its collider (the engine does no collision callbacks: a distance check each physics step).
public class DamageBox : MonoBehaviour
{
    public float damage = 25f;
    public float force = 1000f;
    public float cd = 0.3f;
    public float shake;
    public float setFlyingFor;
    public bool ignoreBlock;
    public bool awayFromMe;
    public bool towardsCenterOfMap;
    public bool soundPlaySawDamage = true;
    private readonly Dictionary<int, float> lastHit = new Dictionary<int, float>();

    private void FixedUpdate()
    {
        Collider2D col = GetComponent<Collider2D>();
        foreach (Player p in PlayerManager.instance.players)
        {
            if (p == null || p.data.dead) continue;
            Vector2 pp = p.transform.position;
            Vector2 closest = col != null && col.enabled ? col.ClosestPoint(pp) : (Vector2)transform.position;
            if (Vector2.Distance(closest, pp) > GameRunner.PlayerRadius(p)) continue; // touching the player's body
            if (lastHit.TryGetValue(p.playerID, out float t) && Time.time - t < cd) continue;
            lastHit[p.playerID] = Time.time;
            Vector2 dir = towardsCenterOfMap ? -pp : (awayFromMe ? pp - (Vector2)transform.position : Vector2.up);
            dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            p.data.healthHandler.CallTakeDamage(dir * damage, pp, gameObject, null, true);
            p.data.healthHandler.CallTakeForce(dir * force, ForceMode2D.Impulse, false, ignoreBlock, setFlyingFor);
        }
    }
}
