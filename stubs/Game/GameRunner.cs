// Stands in for the game's own flow (players, vanilla cards and prefabs, the game-mode phases); the host's handle on the game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnboundLib.GameModes;
using UnityEngine;
using UnityEngine.Events;

public static class GameRunner
{
    public const float FloorY = -15f;
    public static readonly Vector2 ArenaHalfSize = new Vector2(35f, 20f);
    // Frames Trigger steps at most before giving up on a hook (5 minutes: several 30-45 s choices can follow one pick).
    public static int MaxHookFrames = 60 * 60 * 5;

    public static GameObject BulletPrefab { get; private set; }
    public static readonly Dictionary<string, CardInfo> VanillaCards = new Dictionary<string, CardInfo>();
    public static readonly StandInGameModeHandler Handler = new StandInGameModeHandler();
    private static GameRunnerHost host;

    public static float PlayerRadius(Player p)
    {
        CircleCollider2D c = p.GetComponent<CircleCollider2D>();
        return (c != null ? c.radius : 0.9f) * Mathf.Abs(p.transform.localScale.x);
    }

    // Makes the vanilla assets once (they are registered assets: EngineLoop.Reset keeps them) and sets the game-mode handler.
    public static void Boot()
    {
        GameModeManager.CurrentHandler = Handler;
        if (BulletPrefab != null) { EnsureDrawable(); return; }

        BulletPrefab = Asset("Bullet_Base");
        BulletPrefab.AddComponent<MoveTransform>().localForce = new Vector3(0f, 0f, 80f);
        BulletPrefab.AddComponent<ProjectileHit>();
        BulletPrefab.AddComponent<SpawnedAttack>();
        BulletPrefab.AddComponent<ProjectileInit>();
        BulletPrefab.AddComponent<RayCastTrail>();
        BulletPrefab.AddComponent<PhotonView>();
        BulletPrefab.AddComponent<SpriteRenderer>();
        BulletPrefab.AddComponent<RemoveAfterSeconds>().seconds = 8f;
        var trail = new GameObject("Trail");
        trail.transform.SetParent(BulletPrefab.transform, false);
        trail.AddComponent<TrailRenderer>();

        GameObject poison = Asset("A_Poison");
        poison.AddComponent<RayHitPoison>();
        GameObject homing = Asset("A_Homing");
        homing.AddComponent<Homing>();
        GameObject boom = Asset("A_Explosion");
        boom.AddComponent<Explosion>();
        boom.AddComponent<RemoveAfterSeconds>().seconds = 1f;
        GameObject thrust = Asset("A_Thruster");
        thrust.AddComponent<Thruster>();
        GameObject edge = Asset("A_ScreenEdge");
        edge.AddComponent<ScreenEdgeBounce>();
        GameObject blast = Asset("A_Shockwave");
        Explosion wave = blast.AddComponent<Explosion>();
        wave.range = 8f; wave.damage = 0f; wave.force = 6000f; wave.ignoreTeam = false;
        blast.AddComponent<RemoveAfterSeconds>().seconds = 1f;
        GameObject waveOnBlock = Asset("A_ShockwaveOnBlock");
        BlockTrigger bt = waveOnBlock.AddComponent<BlockTrigger>();
        waveOnBlock.AddComponent<SpawnObjects>().objectToSpawn = new[] { blast };

        Card("Poison", CardThemeColor.CardThemeColorType.PoisonGreen, new ObjectsToSpawn { AddToProjectile = poison });
        Card("Homing", CardThemeColor.CardThemeColorType.FirepowerYellow, new ObjectsToSpawn { AddToProjectile = homing }).rarity = CardInfo.Rarity.Uncommon;
        Card("Explosive Bullet", CardThemeColor.CardThemeColorType.DestructiveRed, new ObjectsToSpawn { effect = boom });
        Card("Thruster", CardThemeColor.CardThemeColorType.TechWhite, new ObjectsToSpawn { effect = thrust, stickToAllTargets = true, spawnOn = ObjectsToSpawn.SpawnOn.player }).rarity = CardInfo.Rarity.Uncommon;
        CardInfo shock = Card("Shockwave", CardThemeColor.CardThemeColorType.DefensiveBlue);
        shock.GetComponent<CharacterStatModifiers>().AddObjectToPlayer = waveOnBlock;
        shock.GetComponent<Block>().cdAdd = 0.25f;
        shock.rarity = CardInfo.Rarity.Uncommon;
        CardInfo mayhem = Card("Mayhem", CardThemeColor.CardThemeColorType.FirepowerYellow, new ObjectsToSpawn { AddToProjectile = edge });
        mayhem.GetComponent<Gun>().reflects = 5;
        Resources.Register("0 cards/Mayhem", mayhem.gameObject);
        Resources.Register("0 cards/Shockwave", shock.gameObject);

        GameObject saw = Asset("MapObject_Saw_Stat");
        saw.AddComponent<CircleCollider2D>().radius = 2f;
        saw.AddComponent<Saw>();
        saw.AddComponent<DamageBox>();
        var sprite = new GameObject("Sprite");
        sprite.transform.SetParent(saw.transform, false);
        sprite.AddComponent<SpriteRenderer>();
        sprite.AddComponent<Rotate>();
        sprite.AddComponent<EnableEvent>();
        Resources.Register("4 Map Objects/MapObject_Saw_Stat", saw);
        EnsureDrawable();
    }

    private static GameObject Asset(string name)
    {
        var go = new GameObject(name);
        Resources.Register("GameAssets/" + name, go);
        if (name == "Bullet_Base") Resources.Register(name, go);
        return go;
    }

    private static CardInfo Card(string title, CardThemeColor.CardThemeColorType theme, params ObjectsToSpawn[] spawns)
    {
        GameObject go = Asset("__VanillaCard_" + title);
        CardInfo info = go.AddComponent<CardInfo>();
        info.cardName = title;
        info.rarity = CardInfo.Rarity.Common;
        info.colorTheme = theme;
        go.AddComponent<ApplyCardStats>();
        go.AddComponent<Gun>().objectsToSpawn = spawns;
        go.AddComponent<CharacterStatModifiers>();
        go.AddComponent<Block>();
        VanillaCards[title.ToLowerInvariant()] = info;
        return info;
    }

    // The vanilla cards sit in CardChoice's drawable list (again after a Reset made a new CardChoice).
    private static void EnsureDrawable()
    {
        CardChoice choice = CardChoice.instance;
        var list = (choice.cards ?? new CardInfo[0]).ToList();
        foreach (CardInfo c in VanillaCards.Values)
            if (c.cardName != "Mayhem" && !list.Contains(c)) list.Add(c);
        choice.cards = list.ToArray();
        MapManager.instance.MakeMap();
    }

    private static GameRunnerHost Host()
    {
        if (host == null)
        {
            var go = new GameObject("GameRunnerHost");
            UnityEngine.Object.DontDestroyOnLoad(go);
            host = go.AddComponent<GameRunnerHost>();
        }
        return host;
    }

    // A player with every part the plugin looks up; team 0 starts on the left, others on the right.
    public static Player MakePlayer(int team)
    {
        Boot();
        List<Player> players = PlayerManager.instance.players;
        players.RemoveAll(p => p == null);
        int id = players.Count == 0 ? 0 : players.Max(p => p.playerID) + 1;
        var go = new GameObject("Player_" + id);
        go.layer = LayerMask.NameToLayer("Player"); // not a ground layer: ground line-of-sight checks see past players
        go.transform.position = StartPosition(team, id);
        go.transform.localScale = Vector3.one * 1.2f;
        PhotonView view = go.AddComponent<PhotonView>();
        go.AddComponent<CircleCollider2D>().radius = 0.9f;
        Player player = go.AddComponent<Player>();
        CharacterData data = go.AddComponent<CharacterData>();
        player.playerID = id; player.teamID = team; player.data = data;
        data.player = player; data.view = view;
        data.input = go.AddComponent<GeneralInput>();
        data.playerVel = go.AddComponent<PlayerVelocity>();
        go.AddComponent<Gravity>();
        data.stats = go.AddComponent<CharacterStatModifiers>();
        data.healthHandler = go.AddComponent<HealthHandler>();
        data.block = go.AddComponent<Block>();
        data.stunHandler = go.AddComponent<StunHandler>();
        data.silenceHandler = go.AddComponent<SilenceHandler>();
        data.movement = go.AddComponent<PlayerMovement>();
        data.jump = go.AddComponent<PlayerJump>();
        go.AddComponent<PlayerCollision>();
        Holding holding = go.AddComponent<Holding>();
        data.weaponHandler = go.AddComponent<WeaponHandler>();
        data.playerActions = new PlayerActions();

        GameObject gunGo = Child(go, "Gun");
        Gun gun = gunGo.AddComponent<Gun>();
        Holdable holdable = gunGo.AddComponent<Holdable>();
        holdable.rig = gunGo.AddComponent<Rigidbody2D>();
        holdable.rig.isKinematic = true;
        holdable.holder = player;
        Child(gunGo, "Ammo").AddComponent<GunAmmo>();
        gun.shootPosition = Child(gunGo, "ShootPosition").transform;
        gun.player = player; gun.holdable = holdable;
        gun.projectiles = new[] { new ProjectilesToSpawn { objectToSpawn = BulletPrefab } };
        gun.FullReset();
        holding.holdable = holdable;
        data.weaponHandler.gun = gun;
        holding.handPos = Child(go, "HandPos").AddComponent<HandPos>();
        for (int i = 0; i < 4; i++)
        {
            bool arm = i >= 2;
            float side = i % 2 == 0 ? -0.3f : 0.3f;
            GameObject limb = Child(go, (arm ? "Arm" : "Leg") + i % 2);
            LegRenderer lr = limb.AddComponent<LegRenderer>();
            lr.start = Child(limb, "Start").transform; lr.mid = Child(limb, "Mid").transform; lr.end = Child(limb, "End").transform;
            lr.end.localPosition = arm ? new Vector3(side * 2f, 0.2f, 0f) : new Vector3(side, -1f, 0f);
            lr.mid.localPosition = lr.end.localPosition * 0.5f;
            for (int d = 0; d < 3; d++)
            {
                GameObject dot = Child(limb, "Segment" + d);
                dot.transform.localPosition = lr.end.localPosition * (d / 2f);
                dot.AddComponent<SpriteRenderer>();
                lr.AddSegment(dot.transform);
            }
            if (arm) limb.AddComponent<IKArmMove>().target = lr.end;
        }
        var border = new GameObject("OutOfBoundsHandler_" + id);
        border.AddComponent<OutOfBoundsHandler>().Init(data);

        data.stats.ResetStats();
        data.maxHealth = data.health = 100f;
        players.Add(player);
        return player;
    }

    // Standing on the floor: team 0 on the left, the others on the right.
    public static Vector3 StartPosition(int team, int playerID)
        => new Vector3(team == 0 ? -10f - playerID : 10f + playerID, FloorY + 0.9f * 1.2f, 0f);

    private static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    // Steps frames; the host's one call for time passing.
    public static void Step(int frames = 1) => EngineLoop.Step(frames);

    // Runs every hook registered for the key to completion, stepping frames (at most MaxHookFrames). True if it finished.
    public static bool Trigger(string hookKey) => Run(GameModeManager.TriggerHook(hookKey));

    // Runs a coroutine on the runner's host object to completion, stepping frames.
    public static bool Run(IEnumerator routine)
    {
        bool done = false;
        Host().StartCoroutine(Wrap(routine, () => done = true));
        for (int i = 0; !done && i < MaxHookFrames; i++) EngineLoop.Step(1);
        return done;
    }

    private static IEnumerator Wrap(IEnumerator routine, Action done)
    {
        yield return routine;
        done();
    }

    public static void StartGame()
    {
        Boot();
        GameManager.instance.isPlaying = true;
        Handler.roundWinners = new int[0];
        // A new game starts with empty card bars.
        foreach (CardBar bar in UnityEngine.Object.FindObjectsOfType<CardBar>())
            foreach (CardBarButton square in bar.Buttons()) UnityEngine.Object.DestroyImmediate(square.gameObject);
        Trigger(GameModeHooks.HookGameStart);
    }

    // The pick phase: PickStart, then per player PlayerPickStart, the pick (pick(player), or one CardChoice draw), PlayerPickEnd; then PickEnd.
    public static void PickPhase(Action<Player> pick = null)
    {
        Trigger(GameModeHooks.HookPickStart);
        foreach (Player p in PlayerManager.instance.players.ToArray())
        {
            if (p == null) continue;
            Trigger(GameModeHooks.HookPlayerPickStart);
            if (pick != null) pick(p);
            else
            {
                CardChoiceVisuals.instance.Show(p.playerID, true);
                Run(CardChoice.instance.DoPick(1, p.playerID, PickerType.Player));
                CardChoiceVisuals.instance.Hide();
            }
            Trigger(GameModeHooks.HookPlayerPickEnd);
        }
        Trigger(GameModeHooks.HookPickEnd);
    }

    // Puts every player back at its start, alive and at full health.
    public static void ResetPlayers()
    {
        foreach (Player p in PlayerManager.instance.players)
        {
            if (p == null) continue;
            p.data.healthHandler.Revive(true);
            p.data.block.counter = 1000f;
            p.transform.position = StartPosition(p.teamID, p.playerID);
            p.data.playerVel.Velocity = Vector2.zero;
            p.data.weaponHandler.gun.GetComponentInChildren<GunAmmo>()?.ReloadAmmo(false);
        }
    }

    // One point: players reset, PointStart, RoundStart, BattleStart, `frames` frames (eachFrame(i) before each), winners decided, PointEnd.
    public static int[] PlayPoint(int frames, Action<int> eachFrame = null)
    {
        Boot();
        ResetPlayers();
        Trigger(GameModeHooks.HookPointStart);
        Trigger(GameModeHooks.HookRoundStart);
        Trigger(GameModeHooks.HookBattleStart);
        for (int i = 0; i < frames; i++)
        {
            eachFrame?.Invoke(i);
            EngineLoop.Step(1);
        }
        Handler.roundWinners = Winners();
        Trigger(GameModeHooks.HookPointEnd);
        return Handler.roundWinners;
    }

    public static void EndRound() => Trigger(GameModeHooks.HookRoundEnd);

    public static void EndGame()
    {
        Trigger(GameModeHooks.HookGameEnd);
        GameManager.instance.isPlaying = false;
    }

    // Teams with a living player; if several, the one with the most health left (ties: all of them).
    public static int[] Winners()
    {
        var alive = PlayerManager.instance.players.Where(p => p != null && !p.data.dead).ToList();
        if (alive.Count == 0) return new int[0];
        var byTeam = alive.GroupBy(p => p.teamID).Select(g => new { team = g.Key, hp = g.Sum(p => p.data.health / Mathf.Max(1f, p.data.maxHealth)) }).ToList();
        float best = byTeam.Max(t => t.hp);
        return byTeam.Where(t => Mathf.Abs(t.hp - best) < 1e-4f).Select(t => t.team).OrderBy(t => t).ToArray();
    }
}

public class StandInGameModeHandler : IGameModeHandler
{
    public int[] roundWinners = new int[0];

    public int[] GetRoundWinners() => roundWinners;
    public int[] GetPointWinners() => roundWinners;
}

public class GameRunnerHost : MonoBehaviour { }

// Bounces the bullet off the arena's sides and top (the Mayhem card's screen-edge bounce).
public class ScreenEdgeBounce : MonoBehaviour
{
    private void LateUpdate()
    {
        MoveTransform m = GetComponentInParent<MoveTransform>();
        if (m == null || m.transform == transform) return;
        Vector3 p = m.transform.position;
        Vector2 h = GameRunner.ArenaHalfSize;
        Vector3 v = m.velocity;
        if (Mathf.Abs(p.x) > h.x && Mathf.Sign(v.x) == Mathf.Sign(p.x)) v.x = -v.x;
        if (p.y > h.y && v.y > 0f) v.y = -v.y;
        m.velocity = v;
    }
}
