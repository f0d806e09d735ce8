// The host's part: loads the plugin as the loader does, lists what it built, and plays a point as the game does.
//   dotnet run --project example
//   dotnet run --project example -- "Bulber" "Honk" --keys Q --frames 600
using System;
using System.Collections.Generic;
using System.Linq;
using ModdingUtils.Utils;
using RarityLib.Utils;
using UnboundLib;
using UnboundLib.Utils;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Reads the arguments, loads the plugin, prints its cards, menus and load errors, and plays a
    /// point only when at least one card title was given.
    /// </summary>
    public static int Main(string[] args)
    {
        var titles = new List<string>();
        var keys = new List<KeyCode>();
        int frames = 600;
        for (int i = 0; i < args.Length; i++)
        {
            // "--frames" or "--keys" given as the last argument has no value after it, so it falls
            // through to the title branch. Key names are trimmed and parsed ignoring case, so
            // "--keys q, e" gives Q and E. A bad number or key name throws from int.Parse or
            // Enum.Parse.
            if (args[i] == "--frames" && i + 1 < args.Length) frames = int.Parse(args[++i]);
            else if (args[i] == "--keys" && i + 1 < args.Length)
                foreach (string k in args[++i].Split(',', StringSplitOptions.RemoveEmptyEntries))
                    keys.Add((KeyCode)Enum.Parse(typeof(KeyCode), k.Trim(), true));
            else titles.Add(args[i]);
        }

        Load();
        PrintCards();
        PrintMenus();
        PrintLog("Errors logged while loading", 0, onlyErrors: true);
        if (titles.Count > 0) Play(titles, keys, frames);
        // Returns 0 whenever nothing has thrown.
        return 0;
    }

    // The loader's part: the game's world, the rarities asked of RarityLib, then the plugin's Awake and one frame for Start.
    public static void Load()
    {
        GameRunner.Boot();
        // The rarities are registered before the plugin component is added, so that cards asking
        // for "Epic" through ExtraRarity (Hydra, Phoenix Wings) can find it when the plugin wakes.
        RarityUtils.AddRarity("Epic", 0.2f, new Color(0.7f, 0.2f, 1f), new Color(0.4f, 0.1f, 0.6f));
        RarityUtils.AddRarity("Exotic", 0.1f, new Color(1f, 0.5f, 0f), new Color(0.6f, 0.3f, 0f));
        RarityUtils.AddRarity("Legendary", 0.05f, new Color(1f, 0.85f, 0.1f), new Color(0.6f, 0.5f, 0f));
        var loader = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(loader);
        loader.AddComponent<EvtaLix.Plugin>();
        EngineLoop.Step(1);
    }

    /// <summary>
    /// Keeps only cards whose category equals the plugin's ModInitials. Play calls this again for
    /// every title it looks up.
    /// </summary>
    public static List<CardInfo> PluginCards() =>
        CardManager.cards.Values.Where(c => c.category == EvtaLix.Plugin.ModInitials).Select(c => c.cardInfo).ToList();

    /// <summary>
    /// Values up to 2 print as their enum name. Larger values are looked up in RarityLib's data,
    /// which gives names such as "Epic".
    /// </summary>
    public static string RarityName(CardInfo.Rarity r) => (int)r <= 2 ? r.ToString() : RarityUtils.GetRarityData(r).name;

    static void PrintCards()
    {
        List<CardInfo> cards = PluginCards();
        Console.WriteLine("== Cards");
        foreach (CardInfo c in cards)
        {
            // Each stat gets "+ " or "- " from its positive flag, then its stat and amount, joined
            // by "; ". For example: "+ Banana damage 60; - Cooldown 8s".
            string stats = string.Join("; ", c.cardStats.Select(s => (s.positive ? "+ " : "- ") + s.stat + " " + s.amount));
            Console.WriteLine($"{c.cardName} | {RarityName(c.rarity)} | {c.colorTheme} | {stats}");
        }
        Console.WriteLine($"{cards.Count} cards built");
    }

    static void PrintMenus()
    {
        Console.WriteLine("== Settings menus");
        foreach (ModMenu m in Unbound.menus)
        {
            Console.WriteLine(m.name);
            foreach (Transform item in m.menu.transform)
            {
                Text label = item.GetComponentInChildren<Text>(true);
                Toggle toggle = item.GetComponentInChildren<Toggle>(true);
                Slider slider = item.GetComponentInChildren<Slider>(true);
                // A toggle is checked before a slider, so an item with both shows on/off. An item
                // with neither gets no bracket, and one with no Text is shown by its object name.
                string value = toggle != null ? " [" + (toggle.isOn ? "on" : "off") + "]" : slider != null ? " [" + slider.value + "]" : "";
                Console.WriteLine("  " + (label != null ? label.text : item.name) + value);
            }
        }
    }

    static void PrintLog(string heading, int from, bool onlyErrors)
    {
        // Skip(from) lets Play print only entries logged after it started. With onlyErrors, only
        // Error, Exception and Assert entries are kept.
        var lines = Debug.History.Skip(from)
            .Where(e => !onlyErrors || e.Key == LogType.Error || e.Key == LogType.Exception || e.Key == LogType.Assert).ToList();
        Console.WriteLine($"== {heading}: {lines.Count}");
        foreach (var e in lines) Console.WriteLine($"[{e.Key}] {e.Value}");
    }

    // The game's part: two players, the pick with the named cards for player 1, one point in which player 1 aims and
    // fires at player 2, blocks every so often and presses the keys, then the point's end hooks.
    public static void Play(List<string> titles, List<KeyCode> keys, int frames)
    {
        // Remembers where the history ends, so the final log shows only what this play wrote.
        int logFrom = Debug.History.Count;
        Player p1 = GameRunner.MakePlayer(0);
        Player p2 = GameRunner.MakePlayer(1);
        GameRunner.StartGame();
        var cards = new List<CardInfo>();
        foreach (string title in titles)
        {
            // Titles match ignoring case, and the first card with that title wins. An unknown
            // title is reported and skipped rather than stopping the run.
            CardInfo card = PluginCards().FirstOrDefault(c => string.Equals(c.cardName, title, StringComparison.OrdinalIgnoreCase));
            if (card == null) Console.WriteLine($"No card is titled \"{title}\"");
            else cards.Add(card);
        }
        PrintPlayers("Before");
        GameRunner.PickPhase(p =>
        {
            // Only player 1 receives the named cards; player 2 goes through the pick with none.
            if (p == p1) foreach (CardInfo c in cards) Cards.instance.AddCardToPlayer(p1, c, false, "", 0f, 0f, true);
        });

        // Ids of every object that exists before the point. Drive adds each new id as it counts
        // it, so no object is counted twice.
        var before = new HashSet<int>(UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject.GetInstanceID()));
        var spawned = new SortedDictionary<string, int>();
        GameRunner.PlayPoint(frames, i => Drive(p1, p2, keys, i, before, spawned));
        GameRunner.EndRound();
        // Releases any key Drive left held on the last frame.
        foreach (KeyCode k in keys) Input.SetKey(k, false);

        PrintPlayers("After");
        Console.WriteLine("== Objects spawned during the point");
        foreach (var kv in spawned) Console.WriteLine($"{kv.Key} x{kv.Value}");
        PrintLog("Log of the play", logFrom, onlyErrors: false);
    }

    // One frame of player 1's hands: aim at player 2 (mouse and stick), fire, block every 1.5 s, press each key every 2 s.
    public static void Drive(Player p1, Player p2, List<KeyCode> keys, int frame, HashSet<int> before, SortedDictionary<string, int> spawned)
    {
        Vector3 target = p2.transform.position;
        Input.mousePosition = Camera.main.WorldToScreenPoint(target);
        p1.data.input.aimInput = (target - p1.transform.position).normalized;
        // Fire is held for 10 frames of every 20. Block is pressed on frame 45 of every 90, and
        // each key on frames 20 and 21 of every 120.
        p1.data.input.shootHeld = frame % 20 < 10;
        p1.data.input.blockHeld = frame % 90 == 45;
        foreach (KeyCode k in keys) Input.SetKey(k, frame % 120 == 20 || frame % 120 == 21);
        // With no dictionary, Drive only steers and skips the object count.
        if (spawned == null) return;
        // A new object is counted by name when it is a root or its parent is already known. A
        // child of a new object is therefore counted on the same frame as its parent or a later
        // one. For example, a new root "Banana" with a child "Trail" gives Banana x1 and Trail x1.
        foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
            if ((t.parent == null || before.Contains(t.parent.gameObject.GetInstanceID())) && before.Add(t.gameObject.GetInstanceID()))
                spawned[t.name] = spawned.TryGetValue(t.name, out int n) ? n + 1 : 1;
    }

    static void PrintPlayers(string when)
    {
        Console.WriteLine($"== Players {when.ToLower()}");
        foreach (Player p in PlayerManager.instance.players)
        {
            CharacterData d = p.data;
            Gun g = d.weaponHandler.gun;
            // When the gun has no GunAmmo below it, ammo is printed as 0.
            GunAmmo a = g.GetComponentInChildren<GunAmmo>();
            CharacterStatModifiers s = d.stats;
            // Player numbers are shown from 1, that is playerID + 1.
            Console.WriteLine($"Player {p.playerID + 1}: health {d.health:0.#}/{d.maxHealth:0.#}{(d.dead ? " dead" : "")}, " +
                $"damage {g.damage:0.##}, attack speed {g.attackSpeed:0.##}, reload {g.reloadTime:0.##}, projectiles {g.numberOfProjectiles}, " +
                $"bursts {g.bursts}, bounces {g.reflects}, ammo {(a != null ? a.maxAmmo : 0)}, move {s.movementSpeed:0.##}, " +
                $"jump {s.jump:0.##}, jumps {s.numberOfJumps}, size {s.sizeMultiplier:0.##}, lifesteal {s.lifeSteal:0.##}, regen {s.regen:0.##}, " +
                $"respawns {s.respawns}, blocks {d.block.additionalBlocks}, block cooldown {d.block.cdMultiplier:0.##}x+{d.block.cdAdd:0.##}, " +
                $"cards [{string.Join(", ", d.currentCards.Select(c => c.cardName))}]");
        }
    }
}
