/*
 * Runs two timed mini games and the payout table behind them. Each game counts down from Time in
 * Tick, publishes the remaining fraction in Frac, raises Score on success and sets Finished when
 * time is up. Draw renders from the same fields on each GUI pass. GalleryGame also needs Draw to
 * have run before clicks count, because Tick hit-tests against the board rectangle that Draw
 * stores. Rewards turns a game kind and its scores into a MiniBonus, or, for kinds 3 and 6 on the
 * host or offline, into cards announced by RPC.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using Photon.Pun;
using EvtaLix.Cards;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Shooting gallery: targets appear at random spots on the board and shrink away. A click on a
    /// target scores a hit, and a click anywhere else counts as a miss.
    /// </summary>
    internal class GalleryGame : MiniGame
    {
        public const float Time = 6f;
        private float left = Time;
        /// <summary>
        /// Each target packs its normalized board x and y into x and y, its age in seconds into z,
        /// and its lifetime into w.
        /// </summary>
        private readonly List<Vector4> targets = new List<Vector4>();
        /// <summary>
        /// Hit bursts store the center in x and y and the age in z; they expire after 0.3 seconds.
        /// </summary>
        private readonly List<Vector3> pops = new List<Vector3>();
        private float spawnIn;
        private float flash;
        /// <summary>
        /// Set by Draw on every pass; while its width is still zero, Tick ignores clicks.
        /// </summary>
        private Rect board;
        private int misses;

        public override void Tick(float dt)
        {
            // Bursts keep aging after Finished so the last ones fade out. The loop runs backwards
            // so RemoveAt does not skip the next entry.
            for (int i = pops.Count - 1; i >= 0; i--)
            {
                Vector3 p = pops[i];
                p.z += dt;
                pops[i] = p;
                if (p.z > 0.3f) pops.RemoveAt(i);
            }
            if (Finished) return;

            left -= dt;
            Frac = left / Time;
            if (left <= 0f)
            {
                Finished = true;
                return;
            }
            flash = Mathf.Max(0f, flash - dt);

            for (int i = targets.Count - 1; i >= 0; i--)
            {
                Vector4 t = targets[i];
                t.z += dt;
                targets[i] = t;
                if (t.z >= t.w) targets.RemoveAt(i);
            }

            spawnIn -= dt;
            // A new target needs both an elapsed timer and a free slot out of three. While all
            // slots are full, spawnIn keeps going negative, so a target appears on the first frame
            // a slot frees.
            if (spawnIn <= 0f && targets.Count < 3)
            {
                // Lifetime shrinks with score: 1.25 s at 0 hits, 1.25 - 10*0.04 = 0.85 s at 10
                // hits, and a floor of 0.55 s from 18 hits on. The spawn gap likewise drops from
                // 0.45 s toward 0.18 s, which it reaches at 23 hits.
                float life = Mathf.Max(0.55f, 1.25f - Score * 0.04f);
                targets.Add(new Vector4(UnityEngine.Random.Range(0.08f, 0.92f), UnityEngine.Random.Range(0.1f, 0.9f), 0f, life));
                spawnIn = Mathf.Max(0.18f, 0.45f - Score * 0.012f);
            }

            if (!Input.GetMouseButtonDown(0) || board.width <= 0f) return;
            float scale = MiniGames.GuiScale;
            // Mouse y counts up from the bottom of the screen; flipping it and dividing by
            // GuiScale puts the click into the coordinates the board rectangle uses.
            Vector2 m = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) / scale;
            // Newer targets are tested first, and a click takes at most one target, with 4 units
            // of slack around the drawn radius. A click that hits nothing adds a miss and tints
            // the board red for 0.15 s.
            for (int i = targets.Count - 1; i >= 0; i--)
            {
                Vector4 t = targets[i];
                Vector2 c = new Vector2(board.x + t.x * board.width, board.y + t.y * board.height);
                if (Vector2.Distance(m, c) <= Radius(t) + 4f)
                {
                    Score++;
                    pops.Add(new Vector3(c.x, c.y, 0f));
                    targets.RemoveAt(i);
                    return;
                }
            }
            misses++;
            flash = 0.15f;
        }

        /// <summary>
        /// The size cap falls from 40 by 1.1 per hit down to 18. A target grows in over its first
        /// 0.08 s and shrinks toward 40% over its last 0.15 s. Example at score 10: cap 29, and a
        /// target aged 0.04 s gets 29 * 0.5 = 14.5.
        /// </summary>
        private float Radius(Vector4 t)
        {
            float max = Mathf.Max(18f, 40f - Score * 1.1f);
            float spawn = Mathf.Min(1f, t.z / 0.08f);
            float life = Mathf.Clamp01((t.w - t.z) / 0.15f);
            return max * spawn * Mathf.Lerp(0.4f, 1f, life);
        }

        public override void Draw(Rect pane, GUIStyle mid, GUIStyle small)
        {
            // The ammo figure matches Give kind 4, which pays ammo equal to the score.
            GUI.Label(new Rect(pane.x, pane.y, pane.width, 36f), $"{Score} HIT{(Score == 1 ? "" : "S")}   (+{Score} ammo)", mid);

            // Leaves 44 units for the header and 40 at the bottom for the timer bar; Tick reads
            // this rectangle for hit tests.
            board = new Rect(pane.x, pane.y + 44f, pane.width, pane.height - 84f);
            EvtaLix.Effects.Draw.Box(board, flash > 0f ? new Color(0.5f, 0.15f, 0.15f, 0.35f) : new Color(1f, 1f, 1f, 0.05f));

            // Four stacked discs at 100%, 78%, 55% and 30% of the radius, alternating white and
            // red, form each bullseye.
            Texture2D tex = ZenSprites.Circle.texture;
            foreach (Vector4 t in targets)
            {
                Vector2 c = new Vector2(board.x + t.x * board.width, board.y + t.y * board.height);
                float r = Radius(t);
                EvtaLix.Effects.Draw.Tex(new Rect(c.x - r, c.y - r, r * 2f, r * 2f), tex, new Color(0.95f, 0.95f, 0.95f));
                EvtaLix.Effects.Draw.Tex(new Rect(c.x - r * 0.78f, c.y - r * 0.78f, r * 1.56f, r * 1.56f), tex, new Color(0.9f, 0.2f, 0.2f));
                EvtaLix.Effects.Draw.Tex(new Rect(c.x - r * 0.55f, c.y - r * 0.55f, r * 1.1f, r * 1.1f), tex, new Color(0.95f, 0.95f, 0.95f));
                EvtaLix.Effects.Draw.Tex(new Rect(c.x - r * 0.3f, c.y - r * 0.3f, r * 0.6f, r * 0.6f), tex, new Color(0.9f, 0.2f, 0.2f));
            }
            foreach (Vector3 p in pops)
            {
                // A burst grows from 20 units by 120 per second and fades out fully at 0.3 s.
                float r = 20f + p.z * 120f;
                EvtaLix.Effects.Draw.Tex(new Rect(p.x - r, p.y - r, r * 2f, r * 2f), tex, new Color(1f, 0.85f, 0.3f, 1f - p.z / 0.3f));
            }

            EvtaLix.Effects.Draw.Bar(new Rect(pane.x, pane.yMax - 24f, pane.width, 16f), left / Time, MiniGames.Accent(4));
        }
    }

    /// <summary>
    /// Timing bar: a cursor sweeps back and forth, and a press inside the zone counts as a perfect.
    /// A perfect narrows the zone, speeds up the cursor and restarts it from the left. A miss
    /// freezes the game for Lockout seconds.
    /// </summary>
    internal class ReloadGame : MiniGame
    {
        public const float Time = 6f;
        public const float Lockout = 0.6f;
        private float left = Time;
        private float pos;
        private float dir = 1f;
        private float zone;
        private float zoneW = 0.22f;
        private float speed = 0.9f;
        private float locked;
        private float flash;
        private bool lastGood;

        /// <summary>
        /// Places the first zone; without this call the zone would start at 0.
        /// </summary>
        public override void Begin()
        {
            NewZone();
        }

        private void NewZone()
        {
            // Keeps the zone's right edge at or below 0.95; with zoneW 0.22 the start lands in
            // [0.25, 0.73].
            zone = UnityEngine.Random.Range(0.25f, 0.95f - zoneW);
        }

        public override void Tick(float dt)
        {
            if (Finished) return;

            left -= dt;
            Frac = left / Time;
            if (left <= 0f)
            {
                Finished = true;
                return;
            }
            flash = Mathf.Max(0f, flash - dt);
            // During a lockout the cursor stops and presses are not read, but the round timer
            // keeps running.
            if (locked > 0f)
            {
                locked -= dt;
                return;
            }

            pos += dir * speed * dt;
            if (pos >= 1f)
            {
                pos = 1f;
                dir = -1f;
            }
            if (pos <= 0f)
            {
                pos = 0f;
                dir = 1f;
            }

            if (!MiniGame.Pressed()) return;
            // The press is judged against the zone at that instant; flash shows the result text
            // for 0.3 s.
            lastGood = pos >= zone && pos <= zone + zoneW;
            flash = 0.3f;
            if (lastGood)
            {
                Score++;
                // The zone shrinks 15% per perfect, 0.22 to 0.187 to 0.159, and stops at 0.06
                // after the eighth. Speed grows 12% per perfect with no cap.
                zoneW = Mathf.Max(0.06f, zoneW * 0.85f);
                speed *= 1.12f;
                pos = 0f;
                dir = 1f;
                NewZone();
            }
            else locked = Lockout;
        }

        public override void Draw(Rect pane, GUIStyle mid, GUIStyle small)
        {
            // Example: 3 perfects give (1.06^3 - 1) * 100 = 19.1, shown as 19%.
            GUI.Label(new Rect(pane.x, pane.y, pane.width, 36f), $"{Score} PERFECT{(Score == 1 ? "" : "S")}   (+{Mathf.RoundToInt(Rewards.ReloadPct(Score))}% reload speed)", mid);

            Rect bar = new Rect(pane.x + 20f, pane.center.y - 30f, pane.width - 40f, 48f);
            EvtaLix.Effects.Draw.Box(new Rect(bar.x - 4f, bar.y - 4f, bar.width + 8f, bar.height + 8f), new Color(0f, 0f, 0f, Lockout));
            EvtaLix.Effects.Draw.Box(bar, new Color(0.25f, 0.27f, 0.32f));
            EvtaLix.Effects.Draw.Box(new Rect(bar.x + zone * bar.width, bar.y, zoneW * bar.width, bar.height), new Color(0.95f, 0.95f, 0.98f));
            float sw = zoneW * 0.3f;
            // The gold stripe covers the middle 30% of the zone, from 35% to 65% of its width;
            // scoring still uses the whole zone.
            EvtaLix.Effects.Draw.Box(new Rect(bar.x + (zone + zoneW * 0.35f) * bar.width, bar.y, sw * bar.width, bar.height), new Color(1f, 0.85f, 0.3f));
            Color cur = locked > 0f ? new Color(0.9f, 0.25f, 0.25f) : Color.Lerp(Color.white, new Color(1f, Lockout, 0.2f), 0.5f);
            EvtaLix.Effects.Draw.Box(new Rect(bar.x + pos * bar.width - 4f, bar.y - 14f, 8f, bar.height + 28f), cur);
            if (flash > 0f)
                GUI.Label(new Rect(pane.x, bar.yMax + 24f, pane.width, 34f), lastGood ? "PERFECT!" : "JAMMED!", mid);

            EvtaLix.Effects.Draw.Bar(new Rect(pane.x, pane.yMax - 24f, pane.width, 16f), left / Time, MiniGames.Accent(5));
        }
    }

    /// <summary>
    /// Converts final scores into the percentages the games display and into the multipliers Give
    /// passes to MiniBonuses.
    /// </summary>
    internal static class Rewards
    {
        public const float BenchPerRep = 0.2f;
        public const float StackPerLine = 0.96f;
        public const int TetrisBonusAt = 10;
        public const float ReloadStep = 1.06f;
        /// <summary>Reload-time multiplier per perfect: 1 / ReloadStep.</summary>
        public const float ReloadPerHit = 0.9433963f;

        /// <summary>Bench Press: the extra health from reps.</summary>
        public static float BenchPct(int reps) { return reps * BenchPerRep * 100f; }

        /// <summary>Tetris: the cooldown bonus from clearing lines.</summary>
        public static float StackPct(int lines) { return (1f - Mathf.Pow(StackPerLine, lines)) * 100f; }

        /// <summary>Reload: the reload-speed bonus from consecutive perfects.</summary>
        public static float ReloadPct(int hits) { return (Mathf.Pow(ReloadStep, hits) - 1f) * 100f; }

        /// <summary>
        /// Example: 10 lines give 1 - 0.96^10 = 0.335, shown as "-34% block cooldown, +1 block".
        /// </summary>
        public static string TetrisText(int lines)
        {
            return "-" + Mathf.RoundToInt(StackPct(lines)) + "% block cooldown" + (lines >= TetrisBonusAt ? ", +1 block" : "");
        }

        public static string Describe(int kind, int score, int a, int b, int c)
        {
            return "";
        }

        /// <summary>
        /// Hand over what a won round paid. Card prizes are only handed out
        /// by the host.
        /// </summary>
        public static void Give(Player p, int kind, int score, int a, int b, int c)
        {
            // Kind 1 multiplies health by 1 + 0.2 per rep, so 5 reps give 2.0. Kind 2 multiplies
            // cooldown by 0.96 per line and adds a block at 10 lines. Kind 5 multiplies reload by
            // 1/1.06 per perfect. Kind 4 adds ammo equal to hits. Negative scores count as zero,
            // and kinds not listed pay nothing.
            if (p == null) return;
            try
            {
                switch (kind)
                {
                    case 1: MiniBonuses.Won(p, kind, new MiniBonus { health = 1f + Mathf.Max(0, score) * BenchPerRep, cooldown = 1f }); break;
                    case 2: MiniBonuses.Won(p, kind, new MiniBonus { health = 1f, cooldown = Mathf.Pow(StackPerLine, Mathf.Max(0, score)), blocks = score >= TetrisBonusAt ? 1 : 0 }); break;
                    case 5: MiniBonuses.Won(p, kind, new MiniBonus { health = 1f, cooldown = 1f, reload = Mathf.Pow(ReloadPerHit, Mathf.Max(0, score)) }); break;
                    case 4: MiniBonuses.Won(p, kind, new MiniBonus { health = 1f, cooldown = 1f, ammo = Mathf.Max(0, score) }); break;
                    case 3:
                        // When online, a client that is not the master skips card kinds; the
                        // host's pick is the one announced to everyone.
                        if (!(PhotonNetwork.OfflineMode || PhotonNetwork.IsMasterClient)) break;
                        GiveSlotCards(p, SlotGame.Match(a, b, c));
                        break;
                    case 6:
                        if (!(PhotonNetwork.OfflineMode || PhotonNetwork.IsMasterClient)) break;
                        GiveBlackjackCard(p, BlackjackGame.Won(c));
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed reward does not reach the
                // caller.
                Debug.LogWarning("[EvtaLix] minigame reward failed: " + ex.Message);
            }
        }

        /// <summary>
        /// The prize is a card: a legendary on a win (a rare when there is
        /// none to give), an uncommon on a loss.
        /// </summary>
        private static void GiveBlackjackCard(Player p, bool won)
        {
            // Sends the chosen card's name and tier through RPCA_RewardCard; when no card was
            // picked, nothing is sent.
            Action<CardInfo> got = ci =>
            {
                if (ci == null) return;
                NetworkingManager.RPC(typeof(MiniGames), "RPCA_RewardCard", p.playerID, ci.cardName, MiniGames.Tier(ci.rarity));
            };
            // When LegendaryGift.Legendary() yields null, a win pays a Rare instead.
            CardInfo.Rarity wanted = won ? (LegendaryGift.Legendary() ?? CardInfo.Rarity.Rare) : CardInfo.Rarity.Uncommon;
            CardGifts.Give(p, 1, gq(wanted), "Blackjack", got);
        }

        /// <summary>
        /// The prize is a card, by match: a triple pays a legendary, two of a
        /// kind an exotic, a single pair a rare (falling back to a rare when
        /// there is no legendary or exotic to give). No match pays a common
        /// and, a moment later, an uncommon.
        /// </summary>
        private static void GiveSlotCards(Player p, int match)
        {
            Action<CardInfo> got = ci =>
            {
                if (ci == null) return;
                NetworkingManager.RPC(typeof(MiniGames), "RPCA_RewardCard", p.playerID, ci.cardName, MiniGames.Tier(ci.rarity));
            };
            switch (match)
            {
                case 3:
                    CardGifts.Give(p, 1, gq(LegendaryGift.Legendary() ?? CardInfo.Rarity.Rare), "Slot Machine", got);
                    break;
                case 2:
                    CardGifts.Give(p, 1, gq(ExoticRarity.Get() ?? CardInfo.Rarity.Rare), "Slot Machine", got);
                    break;
                case 1:
                    CardGifts.Give(p, 1, gq(CardInfo.Rarity.Rare), "Slot Machine", got);
                    break;
                default:
                    CardGifts.Give(p, 1, gq(CardInfo.Rarity.Common), "Slot Machine", got);
                    // The second card of a no-match comes 0.25 s later and reuses the same
                    // callback.
                    Plugin.Instance.ExecuteAfterSeconds(0.25f, () => CardGifts.Give(p, 1, gq(CardInfo.Rarity.Uncommon), "Slot Machine", got));
                    break;
            }
        }

        /// <summary>
        /// The filter keeps only cards of exactly this rarity that are no mini game card or reward.
        /// </summary>
        internal static Func<CardInfo, bool> gq(CardInfo.Rarity r) { return ci => ci.rarity == r && !MiniGames.Excluded(ci); }
    }
}
