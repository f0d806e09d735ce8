// Stands in for the game's gun and projectile classes (Assembly-CSharp, global namespace).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ProjectilesToSpawn
{
    public GameObject objectToSpawn;
    public int numberOfSpawns = 1;
}

public class ObjectsToSpawn
{
    public enum Direction { forward, normal, identity }
    public enum SpawnOn { all, player, notPlayer }
    public GameObject effect;
    public GameObject AddToProjectile;
    public Direction direction = Direction.forward;
    public SpawnOn spawnOn = SpawnOn.all;
    public bool spawnAsChild;
    public int numberOfSpawns = 1;
    public float normalOffset;
    public bool stickToBigTargets;
    public bool stickToAllTargets;
    public bool scaleFromDamage;
    public int stacks;
}

// Card Gun objects carry deltas (multipliers default 1, additions 0); the player's gun gets its base values from GameRunner.
public class Gun : MonoBehaviour
{
    public Player player;
    public Holdable holdable;
    public float damage = 1f;
    public float bulletDamageMultiplier = 1f;
    public float attackSpeed = 1f;
    public float attackSpeedMultiplier = 1f;
    public float reloadTime = 1f;
    public float reloadTimeAdd;
    public float projectileSpeed = 1f;
    public float projectielSimulatonSpeed = 1f;
    public float gravity = 1f;
    public float spread;
    public float evenSpread;
    public float drag;
    public float dragMinSpeed = 1f;
    public float destroyBulletAfter;
    public float speedMOnBounce = 1f;
    public float dmgMOnBounce = 1f;
    public float knockback = 1f;
    public float timeBetweenBullets;
    public int ammo;
    public int reflects;
    public int numberOfProjectiles;
    public int bursts;
    public int smartBounce;
    public int randomBounces;
    public bool ignoreWalls;
    public bool unblockable;
    public bool isReloading;
    public Color projectileColor = Color.black;
    public Transform shootPosition;
    public ProjectilesToSpawn[] projectiles = new ProjectilesToSpawn[0];
    public ObjectsToSpawn[] objectsToSpawn = new ObjectsToSpawn[0];
    public Action<GameObject> ShootPojectileAction;
    public Action AttackAction;
    public float sinceAttack = 1000f;

    private void Update() { sinceAttack += Time.deltaTime; }

    public float ReloadTime() => reloadTime;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Attack(float charge, bool forceAttack = false, float damageM = 1f, float recoilMultiplier = 1f, bool useAmmo = true)
    {
        if (!forceAttack && sinceAttack < attackSpeed * attackSpeedMultiplier) return false;
        GunAmmo gunAmmo = GetComponentInChildren<GunAmmo>();
        if (useAmmo && gunAmmo != null && !gunAmmo.CanShoot()) return false;
        sinceAttack = 0f;
        DoAttack(charge, forceAttack, damageM, recoilMultiplier, useAmmo);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DoAttack(float charge, bool forceAttack = false, float damageM = 1f, float recoilMultiplier = 1f, bool useAmmo = true)
    {
        AttackAction?.Invoke();
        int shots = Mathf.Max(1, bursts);
        FireBurst(damageM, useAmmo);
        if (shots > 1) StartCoroutine(MoreBursts(shots - 1, damageM, useAmmo));
    }

    private IEnumerator MoreBursts(int count, float damageM, bool useAmmo)
    {
        for (int i = 0; i < count; i++)
        {
            yield return new WaitForSeconds(Mathf.Max(0.02f, timeBetweenBullets));
            FireBurst(damageM, useAmmo);
        }
    }

    private void FireBurst(float damageM, bool useAmmo)
    {
        if (projectiles == null || projectiles.Length == 0 || projectiles[0].objectToSpawn == null) return;
        int n = Mathf.Max(1, numberOfProjectiles);
        Vector3 aim = player != null && player.data != null ? player.data.aimDirection : transform.forward;
        aim.z = 0f;
        if (aim.sqrMagnitude < 0.0001f) aim = Vector3.right;
        Vector3 from = shootPosition != null ? shootPosition.position : transform.position;
        float seed = UnityEngine.Random.value;
        for (int i = 0; i < n; i++)
        {
            float angle = n > 1 ? Mathf.Lerp(-0.5f, 0.5f, i / (float)(n - 1)) * (spread + evenSpread + 0.1f) * 90f : 0f;
            if (spread > 0f) angle += UnityEngine.Random.Range(-spread, spread) * 45f;
            Vector3 dir = Quaternion.AngleAxis(angle, Vector3.forward) * aim.normalized;
            GameObject bullet = Instantiate(projectiles[0].objectToSpawn, from, Quaternion.LookRotation(dir));
            BulletInit(bullet, n, damageM, seed, useAmmo);
        }
        if (useAmmo) GetComponentInChildren<GunAmmo>()?.Shoot();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BulletInit(GameObject bullet, int usedNumberOfProjectiles, float damageM, float randomSeed, bool useAmmo = true)
    {
        ProjectileHit hit = bullet.GetComponent<ProjectileHit>();
        if (hit != null)
        {
            hit.ownPlayer = player;
            hit.ownWeapon = gameObject;
            hit.damage = 55f * damage * bulletDamageMultiplier * damageM;
            hit.SetColor(projectileColor);
            hit.unblockable = unblockable;
            hit.bounces = reflects;
            hit.objectsToSpawn = objectsToSpawn;
        }
        SpawnedAttack sa = bullet.GetComponent<SpawnedAttack>();
        if (sa != null) sa.spawner = player;
        MoveTransform move = bullet.GetComponent<MoveTransform>();
        if (move != null)
        {
            move.gravity *= gravity;
            move.drag = drag;
            move.dragMinSpeed = dragMinSpeed;
            move.SetSimulationSpeed(projectielSimulatonSpeed);
            move.velocity = bullet.transform.rotation * (move.localForce * projectileSpeed) + move.worldForce * gravity;
            move.started = true;
        }
        RayCastTrail trail = bullet.GetComponent<RayCastTrail>();
        if (trail != null && ignoreWalls) trail.mask = 0;
        if (destroyBulletAfter > 0f) Destroy(bullet, destroyBulletAfter);
        if (objectsToSpawn != null)
            foreach (ObjectsToSpawn o in objectsToSpawn)
            {
                if (o == null || o.AddToProjectile == null) continue;
                GameObject add = Instantiate(o.AddToProjectile, bullet.transform.position, bullet.transform.rotation, bullet.transform);
                add.SetActive(true);
            }
        ShootPojectileAction?.Invoke(bullet);
    }

    public void FullReset()
    {
        damage = 1f; bulletDamageMultiplier = 1f; attackSpeed = 0.3f; attackSpeedMultiplier = 1f; reloadTime = 1f; reloadTimeAdd = 0f;
        projectileSpeed = 1f; projectielSimulatonSpeed = 1f; gravity = 1f; spread = 0f; evenSpread = 0f; drag = 0f; dragMinSpeed = 1f;
        destroyBulletAfter = 0f; speedMOnBounce = 1f; dmgMOnBounce = 1f; reflects = 0; numberOfProjectiles = 1; bursts = 0;
        smartBounce = 0; randomBounces = 0; ignoreWalls = false; unblockable = false; ammo = 0;
        projectileColor = Color.black;
        objectsToSpawn = new ObjectsToSpawn[0];
        GunAmmo a = GetComponentInChildren<GunAmmo>();
        if (a != null) { a.maxAmmo = 3; a.reloadTimeMultiplier = 1f; a.reloadTimeAdd = 0f; a.ReloadAmmo(false); }
    }
}

public class GunAmmo : MonoBehaviour
{
    public int maxAmmo = 3;
    public float reloadTime = 2f;
    public float reloadTimeMultiplier = 1f;
    public float reloadTimeAdd;
    private int currentAmmo = 3;
    private float reloadCounter;
    private Gun gun;

    private void Awake() { gun = GetComponentInParent<Gun>(); currentAmmo = maxAmmo; }

    public int CurrentAmmo => currentAmmo;

    public bool CanShoot() => gun == null || !gun.isReloading && currentAmmo > 0;

    public void Shoot()
    {
        currentAmmo--;
        if (currentAmmo <= 0) { currentAmmo = 0; StartReload(); }
    }

    private void StartReload()
    {
        if (gun == null || gun.isReloading) return;
        gun.isReloading = true;
        reloadCounter = ReloadTime();
    }

    public float ReloadTime()
    {
        float add = reloadTimeAdd + (gun != null ? gun.reloadTimeAdd : 0f);
        return Mathf.Max(0.1f, (reloadTime + add) * reloadTimeMultiplier * (gun != null ? gun.reloadTime : 1f));
    }

    private void Update()
    {
        if (gun == null || !gun.isReloading) return;
        reloadCounter -= Time.deltaTime;
        if (reloadCounter <= 0f) ReloadAmmo(true);
    }

    /// <summary>
    /// playSound is ignored in this stub, which plays nothing; the game's GunAmmo plays its reload
    /// sound when it is true.
    /// </summary>
    public void ReloadAmmo(bool playSound = true)
    {
        if (gun != null) gun.isReloading = false;
        currentAmmo = Mathf.Max(1, maxAmmo);
        ReDrawTotalBullets();
    }

    private void ReDrawTotalBullets()
    {
        if (currentAmmo > maxAmmo) currentAmmo = Mathf.Max(1, maxAmmo);
    }
}

public class WeaponHandler : MonoBehaviour
{
    public Gun gun;
    private CharacterData data;

    private void Awake() { data = GetComponent<CharacterData>(); }

    private void Update()
    {
        // The character takes the polled aim after GeneralInput.Update and its patches have run.
        if (data != null && data.input != null) data.aimDirection = data.input.aimDirection;
        if (data == null || data.dead || data.input == null || gun == null) return;
        if (data.stunHandler != null && data.stunHandler.isStunned) return;
        if (data.input.shootWasPressed || data.input.shootIsPressed && gun.sinceAttack >= gun.attackSpeed * gun.attackSpeedMultiplier) Attack();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Attack()
    {
        if (gun == null) return;
        gun.Attack(0f);
    }
}

public enum HasToReturn { canContinue, hasToReturn, negative }

public class HitInfo
{
    public Vector2 point;
    public Vector2 normal;
    public Collider2D collider;
    public Transform transform;
    public Rigidbody2D rigidbody;
    public Vector2 centroid;
    public float distance;

    public static HitInfo GetHitInfo(RaycastHit2D hit) => new HitInfo
    {
        point = hit.point, normal = hit.normal, collider = hit.collider, transform = hit.transform,
        rigidbody = hit.rigidbody, centroid = hit.point, distance = hit.distance
    };
}

public abstract class RayHitEffect : MonoBehaviour
{
    public abstract HasToReturn DoHitEffect(HitInfo hit);
}

// The vanilla poison bullet's on-hit effect: damage over time on the player hit.
public class RayHitPoison : RayHitEffect
{
    public float time = 2f;
    public float interval = 0.5f;
    public Color color = new Color(0.3f, 1f, 0.2f);

    public override HasToReturn DoHitEffect(HitInfo hit)
    {
        if (hit == null || hit.transform == null) return HasToReturn.canContinue;
        HealthHandler h = hit.transform.GetComponentInParent<HealthHandler>();
        ProjectileHit ph = GetComponentInParent<ProjectileHit>();
        if (h == null || ph == null) return HasToReturn.canContinue;
        Vector2 dir = ph.Direction();
        h.TakeDamageOverTime(dir * ph.damage * 0.5f, hit.point, time, interval, color, ph.ownWeapon, ph.ownPlayer, true);
        return HasToReturn.canContinue;
    }
}

public class ProjectileHit : MonoBehaviour
{
    public Player ownPlayer;
    public GameObject ownWeapon;
    public float damage = 55f;
    public float dealDamageMultiplierr = 1f;
    public float force = 500f;
    public int bounces;
    public bool unblockable;
    public bool destroyOnHit = true;
    public List<RayHitEffect> effects = new List<RayHitEffect>();
    public ObjectsToSpawn[] objectsToSpawn = new ObjectsToSpawn[0];
    public List<GameObject> spawned = new List<GameObject>();
    private Color projectileColor = Color.black;
    private float sinceReflect = 1000f;

    public void SetColor(Color c) { projectileColor = c; }

    public Vector2 Direction()
    {
        MoveTransform m = GetComponent<MoveTransform>();
        Vector2 v = m != null ? (Vector2)m.velocity : (Vector2)transform.forward;
        return v.sqrMagnitude > 0.0001f ? v.normalized : Vector2.up;
    }

    private void Start() { CollectEffects(); }

    private void Update() { sinceReflect += Time.deltaTime; }

    private void CollectEffects()
    {
        foreach (RayHitEffect e in GetComponentsInChildren<RayHitEffect>())
            if (!effects.Contains(e)) effects.Add(e);
    }

    public void Reflected() { sinceReflect = 0f; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hit(HitInfo hit, bool forceCall = false)
    {
        if (hit == null) return;
        CollectEffects();
        Player victim = hit.transform != null ? hit.transform.GetComponentInParent<Player>() : null;
        Vector2 dir = Direction();
        if (victim != null && !unblockable && victim.data.block != null && victim.data.block.IsBlocking())
        {
            victim.data.block.blocked(gameObject, dir, hit.point);
            return;
        }
        bool stop = false;
        foreach (RayHitEffect e in effects.ToArray())
            if (e != null && e.DoHitEffect(hit) == HasToReturn.hasToReturn) stop = true;
        if (stop) return;
        if (victim != null && !victim.data.dead)
        {
            HealthHandler hh = victim.data.healthHandler;
            // An unblockable bullet's damage goes through the victim's block too.
            if (unblockable) hh.TakeDamage(dir * damage * dealDamageMultiplierr, hit.point, ownWeapon, ownPlayer, true, true);
            else hh.CallTakeDamage(dir * damage * dealDamageMultiplierr, hit.point, ownWeapon, ownPlayer, true);
            hh.CallTakeForce(dir * force * Mathf.Sqrt(damage / 55f), ForceMode2D.Impulse, false, true, 0f);
        }
        SpawnEffects(hit, victim, dir);
        if (victim != null && destroyOnHit) Destroy(gameObject);
    }

    private void SpawnEffects(HitInfo hit, Player victim, Vector2 dir)
    {
        if (objectsToSpawn == null) return;
        foreach (ObjectsToSpawn o in objectsToSpawn)
        {
            if (o == null || o.effect == null) continue;
            if (o.spawnOn == ObjectsToSpawn.SpawnOn.player && victim == null) continue;
            if (o.spawnOn == ObjectsToSpawn.SpawnOn.notPlayer && victim != null) continue;
            Vector2 face = o.direction == ObjectsToSpawn.Direction.normal && hit.normal != Vector2.zero ? hit.normal : dir;
            Quaternion rot = o.direction == ObjectsToSpawn.Direction.identity ? Quaternion.identity : Quaternion.LookRotation(face);
            for (int i = 0; i < Mathf.Max(1, o.numberOfSpawns); i++)
            {
                Vector3 at = hit.point + hit.normal * o.normalOffset;
                bool stick = victim != null && (o.stickToAllTargets || o.stickToBigTargets || o.spawnAsChild);
                GameObject go = stick ? Instantiate(o.effect, at, rot, victim.transform) : Instantiate(o.effect, at, rot);
                go.SetActive(true);
                SpawnedAttack sa = go.GetComponent<SpawnedAttack>() ?? go.AddComponent<SpawnedAttack>();
                sa.spawner = ownPlayer;
                spawned.Add(go);
            }
        }
    }
}

// Finds the shot player by id and initialises a bullet made by PhotonNetwork.Instantiate.
public class ProjectileInit : MonoBehaviour
{
    private Gun GunOf(int senderID)
    {
        Player p = PlayerManager.instance.GetPlayerWithID(senderID);
        if (p == null) p = PlayerManager.instance.players.Find(x => x != null && x.data.view != null && x.data.view.OwnerActorNr == senderID);
        return p != null ? p.data.weaponHandler.gun : null;
    }

    public void OFFLINE_Init(int senderID, int nrOfProj, float dmgM, float randomSeed)
        => GunOf(senderID)?.BulletInit(gameObject, nrOfProj, dmgM, randomSeed, true);

    public void OFFLINE_Init_noAmmoUse(int senderID, int nrOfProj, float dmgM, float randomSeed)
        => GunOf(senderID)?.BulletInit(gameObject, nrOfProj, dmgM, randomSeed, false);

    /// <summary>
    /// These carry no PunRPC attribute in this stub and are ordinary methods that forward to the
    /// offline init; in the game they are RPC targets called over Photon.
    /// </summary>
    public void RPCA_Init(int senderID, int nrOfProj, float dmgM, float randomSeed) => OFFLINE_Init(senderID, nrOfProj, dmgM, randomSeed);
    public void RPCA_Init_noAmmoUse(int senderID, int nrOfProj, float dmgM, float randomSeed) => OFFLINE_Init_noAmmoUse(senderID, nrOfProj, dmgM, randomSeed);
}

public class ProjectileCollision : MonoBehaviour
{
    public float health = 1f;
}

public class MoveTransform : MonoBehaviour
{
    public Vector3 velocity;
    public Vector3 localForce = new Vector3(0f, 0f, 40f);
    public Vector3 worldForce;
    public float gravity = 30f;
    public float drag;
    public float dragMinSpeed = 1f;
    public float multiplier = 1f;
    public int simulateGravity;
    public bool allowStop;
    public bool started;
    private float simulationSpeed = 1f;

    public void SetSimulationSpeed(float s) { simulationSpeed = s; }

    private void Start()
    {
        if (!started) velocity += transform.rotation * localForce + worldForce;
        started = true;
    }

    private void Update()
    {
        float dt = Time.deltaTime * simulationSpeed;
        if (simulateGravity == 0) velocity += Vector3.down * gravity * dt * multiplier;
        float m = velocity.magnitude;
        if ((m > 2f || allowStop) && m > dragMinSpeed) velocity -= velocity * Mathf.Clamp01(drag * Mathf.Min(Time.deltaTime, 0.02f) * simulationSpeed * Mathf.Clamp01(multiplier));
        transform.position += velocity * dt * multiplier;
        if (velocity.sqrMagnitude > 0.0001f) transform.rotation = Quaternion.LookRotation(velocity);
    }
}

// Sweeps the bullet's path each frame: players within reach, colliders on `mask`, the floor and arena edges.
public class RayCastTrail : MonoBehaviour
{
    public LayerMask mask = ~(1 << LayerMask.NameToLayer("Player")); // walls only: players are swept separately below
    public LayerMask playerMask = 0;
    public float size = 0.3f;
    private Vector3 lastPos;
    private bool started;
    private float born;

    private void Start() { lastPos = transform.position; started = true; born = Time.time; }

    private void LateUpdate()
    {
        if (!started) return;
        ProjectileHit ph = GetComponent<ProjectileHit>();
        Vector3 pos = transform.position;
        Vector2 a = lastPos, b = pos;
        lastPos = pos;
        if (ph == null || (b - a).sqrMagnitude < 1e-8f) return;
        float age = Time.time;
        foreach (Player p in PlayerManager.instance.players.ToArray())
        {
            if (p == null || p.data.dead) continue;
            // The shooter is safe from a young bullet (first 0.25 s) and from one still next to them.
            if (p == ph.ownPlayer && (Time.time - born < 0.25f || Vector2.Distance(a, p.transform.position) < 2f)) continue;
            Vector2 c = p.transform.position;
            Vector2 ab = b - a;
            float t = Mathf.Clamp01(Vector2.Dot(c - a, ab) / ab.sqrMagnitude);
            Vector2 closest = a + ab * t;
            float r = GameRunner.PlayerRadius(p) + size;
            if (Vector2.Distance(closest, c) > r) continue;
            ph.Hit(new HitInfo { point = closest, normal = (closest - c).normalized, transform = p.transform, collider = p.GetComponent<Collider2D>(), centroid = closest, distance = t * ab.magnitude });
            return;
        }
        if ((int)mask != 0)
        {
            foreach (RaycastHit2D h in Physics2D.LinecastAll(a, b, mask))
            {
                if (h.collider == null || h.transform.GetComponentInParent<Player>() != null || h.transform.IsChildOf(transform)) continue;
                if (h.transform.GetComponentInParent<ProjectileHit>() != null) continue;
                Wall(ph, HitInfo.GetHitInfo(h));
                return;
            }
        }
        Vector2 half = GameRunner.ArenaHalfSize;
        if ((int)mask != 0 && b.y < GameRunner.FloorY) Wall(ph, new HitInfo { point = new Vector2(b.x, GameRunner.FloorY), normal = Vector2.up });
        else if (Mathf.Abs(b.x) > half.x + 5f || Mathf.Abs(b.y) > half.y + 10f) Destroy(gameObject);
    }

    private void Wall(ProjectileHit ph, HitInfo hit)
    {
        ph.Hit(hit);
        MoveTransform m = GetComponent<MoveTransform>();
        if (ph.bounces > 0 && m != null)
        {
            ph.bounces--;
            ph.Reflected();
            m.velocity = Vector2.Reflect(m.velocity, hit.normal);
            transform.position = (Vector3)(hit.point + hit.normal * 0.05f);
            lastPos = transform.position;
        }
        else Destroy(gameObject);
    }
}

public class SpawnedAttack : MonoBehaviour
{
    public Player spawner;
    public int attackLevel;
    public float attackID;

    /// <summary>
    /// Always true in this stub, with no ownership check; the game's SpawnedAttack asks whether the
    /// spawning player's view belongs to the local client.
    /// </summary>
    public bool IsMine() => true;
}

public class Homing : MonoBehaviour
{
    public float amount = 1f;
    public float scalingDrag = 1f;
    public float drag = 1f;
    public float spread = 1f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        MoveTransform move = GetComponentInParent<MoveTransform>();
        if (move == null) return;
        ProjectileHit ph = GetComponentInParent<ProjectileHit>();
        Player owner = ph != null ? ph.ownPlayer : null;
        Player target = PlayerManager.instance.GetClosestPlayer(transform.position, true);
        if (target != null && owner != null && target.teamID == owner.teamID)
            target = PlayerManager.instance.GetClosestPlayerInTeam(transform.position, owner.teamID == 0 ? 1 : 0, true);
        if (target == null || target == owner) return;
        Vector3 to = (target.transform.position - transform.position).normalized;
        float speed = move.velocity.magnitude;
        move.velocity = Vector3.RotateTowards(move.velocity, to * speed, amount * 3f * Time.deltaTime, 0f);
    }
}

// Pushes the player it sits on along its start direction for a while.
public class Thruster : MonoBehaviour
{
    public float force = 2000f;
    public float physicsForce = 1f;
    public float time = 2f;
    private Vector2 startForward;
    private float age;

    private void Start()
    {
        Vector3 f = transform.forward;
        startForward = new Vector2(f.x, f.y).normalized;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FixedUpdate()
    {
        age += Time.fixedDeltaTime;
        if (age > time) { Destroy(gameObject); return; }
        Player p = GetComponentInParent<Player>();
        if (p == null || p.data.dead) return;
        p.data.healthHandler.TakeForce(startForward * force * physicsForce, ForceMode2D.Force, false, true, 0f);
    }
}

// Damages and pushes the players around it once, when it starts.
public class Explosion : MonoBehaviour
{
    public float range = 4f;
    public float damage = 30f;
    public float force = 2000f;
    public bool ignoreTeam;
    public bool ignoreWalls = true;
    public Action<Damagable> DealDamageEvent;
    public Action<Damagable> HitTargetAction;

    private void Start() { DoExplosionEffects(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DoExplosionEffects()
    {
        SpawnedAttack sa = GetComponent<SpawnedAttack>();
        Player owner = sa != null ? sa.spawner : null;
        float scale = Mathf.Max(0.01f, transform.localScale.x);
        foreach (Player p in PlayerManager.instance.players.ToArray())
        {
            if (p == null || p.data.dead) continue;
            Vector2 to = p.transform.position - transform.position;
            if (to.magnitude > range * scale) continue;
            Vector2 dir = to.sqrMagnitude > 0.0001f ? to.normalized : Vector2.up;
            if (owner == null || ignoreTeam || p.teamID != owner.teamID)
            {
                p.data.healthHandler.CallTakeDamage(dir * damage, p.transform.position, gameObject, owner, true);
                DealDamageEvent?.Invoke(p.data.healthHandler);
            }
            p.data.healthHandler.CallTakeForce(dir * force, ForceMode2D.Impulse, false, false, 0f);
            HitTargetAction?.Invoke(p.data.healthHandler);
        }
    }
}

public class Saw : MonoBehaviour
{
    public float spinSpeed = 360f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() { transform.Rotate(0f, 0f, spinSpeed * Time.deltaTime); }
}

public class BeamAttack : MonoBehaviour
{
    public float force = 1000f;
    public float damage = 10f;
    public float range = 5f;

    /// <summary>
    /// Update is empty in this stub, so the beam never affects any player and DoOverTimeEffects is
    /// never started; the game's BeamAttack acts on players within range.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() { }

    private IEnumerator DoOverTimeEffects(Player target)
    {
        for (int i = 0; i < 5 && target != null && !target.data.dead; i++)
        {
            target.data.healthHandler.TakeForce((target.transform.position - transform.position).normalized * force, ForceMode2D.Force);
            yield return new WaitForSeconds(0.1f);
        }
    }
}

public class RemoveAfterSeconds : MonoBehaviour
{
    public float seconds = 3f;
    /// <summary>
    /// shrink is ignored in this stub, which only destroys the object when the time runs out; the
    /// game's RemoveAfterSeconds scales the object down first when it is set.
    /// </summary>
    public bool shrink;
    private float counter;

    private void Update()
    {
        counter += Time.deltaTime;
        if (counter >= seconds) Destroy(gameObject);
    }
}

// Spawns its objects once, when it starts (the Shockwave blast hangs here).
public class SpawnObjects : MonoBehaviour
{
    public GameObject[] objectToSpawn = new GameObject[0];
    public bool spawnOnStart;

    private void Start() { if (spawnOnStart) Spawn(); }

    public void Spawn()
    {
        foreach (GameObject o in objectToSpawn)
        {
            if (o == null) continue;
            GameObject go = Instantiate(o, transform.position, Quaternion.identity);
            go.SetActive(true);
            SpawnedAttack sa = go.GetComponent<SpawnedAttack>() ?? go.AddComponent<SpawnedAttack>();
            sa.spawner = GetComponentInParent<Player>();
        }
    }
}

public class NetworkPhysicsObject : MonoBehaviour
{
    public Photon.Pun.PhotonView photonView;
    public int sendFreq = 5;
    public float collisionThreshold = 10f;
    public float shakeAmount = 1f;
    public float maxShake = 1f;
    public float playerColThreshold = 1f;
    public float dmgAmount = 1f;
    public float forceAmount = 1f;
    public float speed = 1f;
    public float bulletPushMultiplier = 1f;
    public float sleepThreshold = 1f;

    // The engine has no physics: this moves the object's dynamic body by gravity and velocity and rests it on the
    // flat floor (bouncing by its material), telling the object of the landing through OnCollisionEnter2D.
    private void FixedUpdate()
    {
        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (rb == null || !rb.simulated || rb.bodyType != RigidbodyType2D.Dynamic) return;
        float dt = Time.fixedDeltaTime;
        rb.velocity += Physics2D.gravity * rb.gravityScale * dt;
        Vector3 p = transform.position + (Vector3)(rb.velocity * dt);
        Collider2D col = GetComponent<Collider2D>();
        float half = col != null ? col.bounds.extents.y : 0f;
        if (p.y - half <= GameRunner.FloorY && rb.velocity.y <= 0f)
        {
            p.y = GameRunner.FloorY + half;
            PhysicsMaterial2D mat = col != null ? col.sharedMaterial : null;
            Vector2 v = rb.velocity;
            rb.velocity = new Vector2(Mathf.MoveTowards(v.x, 0f, (mat != null ? mat.friction : 0.4f) * -Physics2D.gravity.y * dt),
                v.y < -1f ? -v.y * (mat != null ? mat.bounciness : 0f) : 0f);
            if (v.y < -1f) SendMessage("OnCollisionEnter2D", new Collision2D { relativeVelocity = v });
        }
        transform.position = p;
    }
}

public class EnableEvent : MonoBehaviour { }

public class Rotate : MonoBehaviour
{
    public float speed = 90f;

    private void Update() { transform.Rotate(0f, 0f, speed * Time.deltaTime); }
}
