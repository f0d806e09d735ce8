// The plugin loaded once for every test (it holds static state), as the example loads it, and the game's hands.
using System;
using System.Linq;
using ModdingUtils.Utils;
using UnityEngine;
using Xunit;

[CollectionDefinition("Plugin")]
public class PluginCollection : ICollectionFixture<PluginFixture> { }

public class PluginFixture
{
    public static int LoadLogEnd;

    public PluginFixture()
    {
        Debug.Echo = false;
        Program.Load();
        LoadLogEnd = Debug.History.Count;
    }
}

public static class Kit
{
    // Two new players (team 0 and 1) after the earlier test's game is ended and its players are gone.
    public static (Player, Player) Fresh()
    {
        GameRunner.EndGame();
        foreach (OutOfBoundsHandler o in UnityEngine.Object.FindObjectsOfType<OutOfBoundsHandler>()) UnityEngine.Object.Destroy(o.gameObject);
        foreach (Player p in PlayerManager.instance.players.ToArray()) if (p != null) UnityEngine.Object.Destroy(p.gameObject);
        PlayerManager.instance.players.Clear();
        foreach (KeyCode k in Enum.GetValues(typeof(KeyCode))) Input.SetKey(k, false);
        EngineLoop.Step(1);
        Player a = GameRunner.MakePlayer(0), b = GameRunner.MakePlayer(1);
        GameRunner.StartGame();
        return (a, b);
    }

    public static CardInfo Card(string title) =>
        Program.PluginCards().Single(c => string.Equals(c.cardName, title, StringComparison.OrdinalIgnoreCase));

    public static void Give(Player p, string title) => Cards.instance.AddCardToPlayer(p, Card(title), false, "", 0f, 0f, true);

    // One point of `frames` frames in which p1 aims and fires at p2, blocks now and then and presses the keys (Program.Drive).
    public static void Point(Player p1, Player p2, int frames, params KeyCode[] keys) =>
        GameRunner.PlayPoint(frames, i => Program.Drive(p1, p2, keys.ToList(), i, null, null));

    public static int Errors(int from, int to = int.MaxValue) =>
        Debug.History.Skip(from).Take(to - from).Count(e => e.Key == LogType.Error || e.Key == LogType.Exception);
}
