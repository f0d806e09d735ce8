using System;
using System.Linq;
using UnboundLib.Networking;
using UnityEngine;
using Xunit;

// The host's hands during a phase hook: act(n) runs before each frame's Update while the hooks step frames.
public class PhaseHands : MonoBehaviour
{
    public Action<int> act;
    int n;
    void FixedUpdate() => act?.Invoke(n++);

    public static void During(Action<int> act, Action phase)
    {
        var go = new GameObject("PhaseHands");
        go.AddComponent<PhaseHands>().act = act;
        try { phase(); }
        finally
        {
            UnityEngine.Object.Destroy(go);
            foreach (KeyCode k in Enum.GetValues(typeof(KeyCode))) Input.SetKey(k, false);
            Event.current = new Event { type = EventType.Repaint };
        }
    }
}

[Collection("Plugin")]
public class J21_MiniGameTests
{
    static Type MiniGames => typeof(EvtaLix.Plugin).Assembly.GetType("EvtaLix.Effects.MiniGames");

    // The owner's result arriving as the owner's client sends it (kind, score, a, b, c).
    static void SendResult(Player p, int kind, int score, int a, int b, int c) =>
        NetworkingManager.RPC(MiniGames, "RPCA_Result", p.playerID, kind, score, a, b, c);

    [Fact]
    public void Bench_press_after_the_pick_mashing_space_gives_twenty_percent_max_health_per_rep()
    {
        var (a, b) = Kit.Fresh();
        int from = Debug.History.Count;
        float start = Time.time;
        PhaseHands.During(i => Input.SetKey(KeyCode.Space, i % 2 == 0),
            () => GameRunner.PickPhase(p => { if (p == a) Kit.Give(a, "Bench Press"); }));
        float reps = (a.data.maxHealth / 90f - 1f) / 0.2f;           // the card costs 10%: 90 before the reps
        Assert.True(reps >= 5f, "reps " + reps);
        Assert.Equal(Mathf.Round(reps), reps, 3);
        Assert.InRange(Time.time - start, 10f, 12f);                  // Space started it at once: 5 s play + 5 s result
        Assert.Equal(100f, b.data.maxHealth);
        Assert.Equal(0, Kit.Errors(from));
    }

    [Fact]
    public void The_start_button_starts_at_once_an_idle_owner_auto_starts_after_ten_seconds_and_gains_nothing()
    {
        var (a, _) = Kit.Fresh();
        float start = Time.time;
        // The IMGUI start button (GUI scale 1080/760) lies at the card's bottom, centre x 960, y ~808 px.
        PhaseHands.During(i =>
            {
                if (i == 3) Event.current = new Event { type = EventType.MouseDown, mousePosition = new Vector2(960f, 808f) };
                Input.SetMouseButton(0, i > 20 && i % 2 == 0);     // clicks lift the bar too
            },
            () => GameRunner.PickPhase(p => { if (p == a) Kit.Give(a, "Bench Press"); }));
        Assert.InRange(Time.time - start, 10f, 12f);
        Assert.True(a.data.maxHealth > 180f, "clicked reps: " + a.data.maxHealth);

        (a, _) = Kit.Fresh();
        start = Time.time;
        GameRunner.PickPhase(p => { if (p == a) Kit.Give(a, "Stack Up"); });
        Assert.InRange(Time.time - start, 30f, 32f);                  // 10 s wait, 15 s play, 5 s result
        Assert.Equal(1.15f, a.data.block.cdMultiplier, 3);            // no lines: only the card's cost
    }

    [Fact]
    public void Card_prizes_follow_the_result_slots_by_match_and_blackjack_by_outcome()
    {
        // (kind, a, b, c) → the rarities of the cards the game awards (as its result screen lists them).
        var cases = new (string card, int kind, int a, int b, int c, string[] want)[]
        {
            ("Slot Machine", 3, 4, 4, 4, new[] { "Legendary" }),             // 7 7 7
            ("Slot Machine", 3, 1, 1, 1, new[] { "Exotic" }),                // three of a kind
            ("Slot Machine", 3, 2, 2, 0, new[] { "Rare" }),                  // a pair
            ("Slot Machine", 3, 0, 1, 2, new[] { "Common", "Uncommon" }),    // nothing
            ("Blackjack", 6, -1, -1, 1, new[] { "Legendary" }),              // Win
            ("Blackjack", 6, -1, -1, 4, new[] { "Legendary" }),              // Natural
            ("Blackjack", 6, -1, -1, 2, new[] { "Uncommon" }),               // Push
            ("Blackjack", 6, -1, -1, 3, new[] { "Uncommon" }),               // Bust
        };
        var awarded = (System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, int>>)
            MiniGames.GetField("rewardCards", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
        foreach (var k in cases)
        {
            var (p, _) = Kit.Fresh();
            int from = Debug.History.Count;
            // Read on the result screen, 1 s in: a prize may itself start another game that clears the list.
            string[] got = null;
            PhaseHands.During(i =>
                {
                    if (i == 5) SendResult(p, k.kind, 0, k.a, k.b, k.c);
                    if (i == 65) got = awarded.Select(kv => Program.RarityName(p.data.currentCards.First(c => c.cardName == kv.Key).rarity)).ToArray();
                },
                () => GameRunner.PickPhase(q => { if (q == p) Kit.Give(p, k.card); }));
            Assert.True(k.want.SequenceEqual(got), $"{k.card} {k.a}{k.b}{k.c}: {string.Join(",", got)}");
            Assert.Equal(0, Kit.Errors(from));
        }
    }

    [Fact]
    public void Stat_results_pay_per_point_and_a_second_copy_plays_its_own_game()
    {
        var (p, _) = Kit.Fresh();
        GunAmmo ammo = p.data.weaponHandler.gun.GetComponentInChildren<GunAmmo>();
        int ammo0 = ammo.maxAmmo;
        PhaseHands.During(i => { if (i == 5) SendResult(p, 4, 4, -1, -1, -1); },
            () => GameRunner.PickPhase(q => { if (q == p) Kit.Give(p, "Shooting Gallery"); }));
        Assert.Equal(ammo0 + 4, ammo.maxAmmo);                        // +1 ammo per target

        PhaseHands.During(i => { if (i == 5 || i == 500) SendResult(p, i == 5 ? 2 : 5, 10, -1, -1, -1); },
            () => GameRunner.PickPhase(q => { if (q == p) { Kit.Give(p, "Stack Up"); Kit.Give(p, "Active Reload"); } }));
        Assert.Equal(1.15f * Mathf.Pow(0.96f, 10), p.data.block.cdMultiplier, 3);   // -4% per line
        Assert.Equal(1, p.data.block.additionalBlocks);                              // 10+ lines: +1 block
        Assert.Equal(1.15f * Mathf.Pow(1f / 1.06f, 10), p.data.weaponHandler.gun.reloadTime, 3);   // +6% speed per perfect
    }
}
