/*
 * Runs one hand of blackjack as a timed mini-game and draws it with immediate-mode GUI. Begin
 * deals four rank indices. Each Tick then advances a small state machine: a timed deal, the
 * player's turn, the dealer's paced draws, and a held result, after which Score becomes 1 or 0 and
 * Finished is set. Draw renders the table from the same fields and only raises click flags, which
 * the next Tick consumes, so input passes from Draw to Tick. Static helpers score, pack and unpack
 * hands, and BotPlay resolves a whole hand at once with the same scoring.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Blackjack mini-game. The player draws toward 21 (busting loses) while the dealer draws to 17;
    /// a Win or a Natural counts as won. The bot plays the same rules through BotPlay.
    /// </summary>
    internal class BlackjackGame : MiniGame
    {
        /// <summary>
        /// Deal reveals the opening cards over time, Player waits for hit or stand, Dealer takes
        /// one action per DealerGap, and Done holds the verdict on screen before finishing.
        /// </summary>
        private enum Step { Deal, Player, Dealer, Done }

        private Step step;
        /// <summary>
        /// Cards are stored as rank indices 0 to 12, where 0 is the ace and 10 to 12 are the face
        /// cards; suits are not tracked.
        /// </summary>
        private readonly List<int> me = new List<int>();
        private readonly List<int> dealer = new List<int>();
        /// <summary>
        /// Seconds since the current step began; it is reset on entering Player and Dealer, and it
        /// paces both the deal and each dealer action.
        /// </summary>
        private float t;
        private float decideLeft = DecideTime;
        private float doneAt;
        /// <summary>
        /// How many of the four opening cards have been revealed, 1 to 4, counted in deal order:
        /// player, dealer, player, dealer.
        /// </summary>
        private int dealt;
        private bool holeShown;
        /// <summary>
        /// Set by the on-screen buttons in Draw and cleared by the next Player tick, so a click
        /// acts on one tick only.
        /// </summary>
        private bool hitClicked, standClicked;
        /// <summary>
        /// Outcome code from the constants below; -1 means no outcome has been decided yet.
        /// </summary>
        private int outcome = -1;

        /// <summary>
        /// Outcome codes; only Win and Natural count as won, as Won checks.
        /// </summary>
        public const int Lose = 0, Win = 1, Push = 2, Bust = 3, Natural = 4;
        /// <summary>
        /// Four cards at DealGap apart gives the 1.2-second opening deal that Tick waits for.
        /// </summary>
        public const float DecideTime = 15f, DealGap = 0.3f, DealerGap = 0.7f, ShowTime = 1.8f;
        /// <summary>
        /// Cap on the player's hand; it also matches the seven cards Pack can hold.
        /// </summary>
        public const int MaxCards = 7;

        private static readonly string[] Ranks =
            { "A", "2", "3", "4", "5", "6", "7", "8", "9", "10", "J", "Q", "K" };
        private static readonly string[] Suits = { "S", "H", "D", "C" };
        internal static readonly Color Felt = new Color(0.18f, 0.80f, 0.60f);

        /// <summary>
        /// Deals alternately to player, dealer, player, dealer, which is the order Shown and Draw
        /// assume when revealing cards during the deal.
        /// </summary>
        public override void Begin()
        {
            me.Clear();
            dealer.Clear();
            me.Add(Draw());
            dealer.Add(Draw());
            me.Add(Draw());
            dealer.Add(Draw());
            dealt = 0;
            t = 0;
        }

        private static int Draw()
        {
            // Integer Random.Range excludes its upper bound, so this yields 0 to 12, one index per
            // rank; every draw is independent of the cards already dealt.
            return Random.Range(0, 13);
        }

        public override void Tick(float dt)
        {
            t += dt;
            // Once finished, the game only keeps counting time.
            if (Finished)
            {
                return;
            }
            switch (step)
            {
                case Step.Deal:
                    // One more card appears every DealGap, the first at t = 0. For example, t =
                    // 0.65 gives floor(2.17) + 1 = 3 cards, and the count stops at 4 from t = 0.9
                    // on.
                    dealt = Mathf.Min(4, Mathf.FloorToInt(t / DealGap) + 1);
                    Score = Total(Shown(me, dealt, true));
                    // After the last card has been shown for 0.3 seconds, a two-card 21 skips the
                    // player's turn entirely.
                    if (t >= 1.2f)
                    {
                        if (Total(me) == 21)
                        {
                            StartDealer();
                        }
                        else
                        {
                            step = Step.Player;
                            t = 0;
                        }
                    }
                    break;
                case Step.Player:
                    decideLeft -= dt;
                    // Fraction of decision time left: 1 at the start of the turn, falling to 0 or
                    // below at timeout.
                    Frac = decideLeft / DecideTime;
                    Score = Total(me);
                    bool hit = hitClicked || Input.GetKeyDown(KeyCode.H);
                    // Running out of decision time counts as standing.
                    bool stand = standClicked || Input.GetKeyDown(KeyCode.S) || decideLeft <= 0f;
                    hitClicked = standClicked = false;
                    // If hit and stand arrive on the same tick, stand wins.
                    if (hit && !stand)
                    {
                        me.Add(Draw());
                        int v = Total(me);
                        // Going over 21 ends the hand at once as Bust, without any dealer draws;
                        // the hole card is revealed for the result screen.
                        if (v > 21)
                        {
                            holeShown = true;
                            End(Bust);
                        }
                        else if (v == 21 || me.Count >= MaxCards)
                        {
                            // Reaching 21 or the seventh card ends the turn automatically.
                            StartDealer();
                        }
                    }
                    else if (stand)
                    {
                        StartDealer();
                    }
                    break;
                case Step.Dealer:
                    // The dealer acts once per DealerGap, so each draw is visible before the next
                    // one.
                    if (t >= DealerGap)
                    {
                        t = 0;
                        // Total counts an ace as 11 whenever that does not bust, so the dealer
                        // stands on a soft 17 such as ace plus six.
                        if (Total(dealer) < 17)
                        {
                            // A player natural against a dealer hand without one is settled at
                            // once, with no further dealer draws; otherwise the dealer keeps
                            // drawing below 17.
                            if (!Natural21(me) || Natural21(dealer))
                            {
                                dealer.Add(Draw());
                            }
                            else
                            {
                                End(Decide());
                            }
                        }
                        else
                        {
                            End(Decide());
                        }
                    }
                    break;
                case Step.Done:
                    // Measured in real time, so the result stays up for ShowTime seconds
                    // regardless of Time.timeScale.
                    if (Time.unscaledTime >= doneAt)
                    {
                        // The final Score becomes 1 for Win or Natural and 0 for Lose, Push or
                        // Bust.
                        Score = outcome == Win || outcome == Natural ? 1 : 0;
                        Finished = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Reveals the hole card and restarts t, so the first dealer action waits a full DealerGap.
        /// </summary>
        private void StartDealer()
        {
            step = Step.Dealer;
            holeShown = true;
            t = 0;
        }

        /// <summary>
        /// Reached only from the Dealer step, so the player has not bust. For example, player 20
        /// against dealer 22 gives Win, 19 against 19 gives Push, and ace plus king against a
        /// dealer 20 gives Natural.
        /// </summary>
        private int Decide()
        {
            int p = Total(me), d = Total(dealer);
            if (Natural21(me) && !Natural21(dealer))
            {
                return Natural;
            }
            if (d > 21 || p > d)
            {
                return Win;
            }
            return p == d ? Push : Lose;
        }

        /// <summary>
        /// Freezes the hand. It records the outcome, schedules the end of the result display, and
        /// publishes the packed hands in A and B and the outcome in C. Score shows the player's
        /// total until the Done step replaces it.
        /// </summary>
        private void End(int o)
        {
            outcome = o;
            step = Step.Done;
            doneAt = Time.unscaledTime + ShowTime;
            A = Pack(me);
            B = Pack(dealer);
            C = o;
            Score = Total(me);
        }

        private static bool Natural21(List<int> h)
        {
            // A natural is exactly two cards totalling 21, that is, an ace with any ten-valued
            // card; reaching 21 by hitting does not count.
            return h.Count == 2 && Total(h) == 21;
        }

        /// <summary>
        /// Filters a hand to the cards already dealt. The first two cards get deal positions 0 and
        /// 2 for the player and 1 and 3 for the dealer, and each appears once dealtCount exceeds
        /// its position; later cards always appear. With dealtCount 3, the player sees both cards.
        /// </summary>
        private static List<int> Shown(List<int> h, int dealtCount, bool player)
        {
            List<int> map = new List<int>();
            for (int i = 0; i < h.Count; i++)
            {
                int order = i < 2 ? i * 2 + (player ? 0 : 1) : 99;
                if (order < dealtCount || i >= 2)
                {
                    map.Add(h[i]);
                }
            }
            return map;
        }

        public static int Value(int rank)
        {
            // The ace counts 11 here and Total lowers it to 1 when needed; index 1 is a two, and
            // indices 9 to 12 are all worth 10.
            return rank == 0 ? 11 : Mathf.Min(rank + 1, 10);
        }

        public static int Total(List<int> h)
        {
            int sum = 0, aces = 0;
            foreach (int r in h)
            {
                sum += Value(r);
                if (r == 0)
                {
                    aces++;
                }
            }
            // Aces are demoted from 11 to 1 one at a time, only as many as needed: ace, ace, nine
            // starts at 31 and drops to 21 after one demotion.
            while (sum > 21 && aces > 0)
            {
                sum -= 10;
                aces--;
            }
            return sum;
        }

        /// <summary>
        /// Puts the card count in bits 0 to 2 and each rank in its own 4-bit field from bit 3 up.
        /// Only the first seven cards are kept, so the value uses at most 31 bits and stays
        /// non-negative. For example, ace plus king gives 2 | 0 &lt;&lt; 3 | 12 &lt;&lt; 7 = 1538.
        /// </summary>
        public static int Pack(List<int> h)
        {
            int count = Mathf.Min(7, h.Count);
            int v = count;
            for (int i = 0; i < count; i++)
            {
                v |= (h[i] & 15) << (3 + i * 4);
            }
            return v;
        }

        public static List<int> Unpack(int v)
        {
            List<int> h = new List<int>();
            // A negative value yields an empty hand.
            if (v < 0)
            {
                return h;
            }
            int count = v & 7;
            for (int i = 0; i < count; i++)
            {
                h.Add((v >> (3 + i * 4)) & 15);
            }
            return h;
        }

        /// <summary>The bot plays the whole hand: [won, playerHand, dealerHand, outcome].</summary>
        public static int[] BotPlay()
        {
            // Unlike Begin, this deals two cards to the player and then two to the dealer.
            List<int> me = new List<int> { Draw(), Draw() }, dealer = new List<int> { Draw(), Draw() };
            int o;
            if (Natural21(me))
            {
                // A double natural is a push; a lone player natural wins without any further
                // drawing.
                o = Natural21(dealer) ? Push : Natural;
            }
            else
            {
                // The bot follows a fixed strategy: hit below 17, capped at MaxCards, the same
                // threshold the dealer uses.
                while (Total(me) < 17 && me.Count < MaxCards)
                {
                    me.Add(Draw());
                }
                if (Total(me) > 21)
                {
                    o = Bust;
                }
                else
                {
                    while (Total(dealer) < 17)
                    {
                        dealer.Add(Draw());
                    }
                    int p = Total(me), d = Total(dealer);
                    // Same comparison as Decide. A dealer natural needs no special case because
                    // the player has none here, so a dealer 21 beats any lower total.
                    o = d > 21 || p > d ? Win : (p == d ? Push : Lose);
                }
            }
            // Result layout: won flag 1 or 0, packed player hand, packed dealer hand, outcome
            // code.
            return new[] { Won(o) ? 1 : 0, Pack(me), Pack(dealer), o };
        }

        public static string VerdictImg(int o)
        {
            // Maps an outcome code to a verdict image name; Lose and any unlisted code, such as
            // -1, fall through to Lose.
            switch (o)
            {
                case Win:
                    return "Win";
                case Push:
                    return "Push";
                case Bust:
                    return "Bust";
                case Natural:
                    return "Natural";
            }
            return "Lose";
        }

        public static bool Won(int o)
        {
            return o == Win || o == Natural;
        }

        /// <summary>Synthetic suit for a card; the game tracks ranks only.</summary>
        private static int SuitOf(int rank, int index, bool dealerHand)
        {
            // Gives a stable pseudo-suit, so a card keeps the same suit from frame to frame. For
            // example, rank 0 at index 1 in the dealer hand gives (0 + 1 + 2) % 4 = 3, the fourth
            // entry of Suits.
            return (rank + index + (dealerHand ? 2 : 0)) % 4;
        }

        /// <summary>One playing card, face up or face down.</summary>
        public static void DrawCard(Rect r, int rank, int suit, bool hidden)
        {
            float rad = r.width * 0.12f;
            // Ground shadow.
            Ui.Round(new Rect(r.x, r.y + 4f, r.width, r.height), new Color(0f, 0f, 0f, 0.35f), rad);
            // A face-down card shows nested rounded frames and a centred emblem instead of its
            // rank and suit.
            if (hidden)
            {
                Ui.Round(r, new Color(0.75f, 0.16f, 0.22f), rad);
                Ui.Round(new Rect(r.x + 6f, r.y + 6f, r.width - 12f, r.height - 12f), new Color(0.9f, 0.3f, 0.35f), rad * 0.7f);
                Ui.Round(new Rect(r.x + 10f, r.y + 10f, r.width - 20f, r.height - 20f), new Color(0.75f, 0.16f, 0.22f), rad * 0.5f);
                float q = r.width * 0.42f;
                Ui.Img(new Rect(r.center.x - q / 2f, r.center.y - q / 2f, q, q), "Ui_Mg_Suit_D.png", new Color(1f, 0.85f, 0.85f, 0.9f));
                return;
            }
            Ui.Round(r, new Color(0.97f, 0.96f, 0.93f), rad);
            // Suits at indices 1 and 2 are drawn in red ink, the others in near-black.
            Color ink = suit == 1 || suit == 2 ? new Color(0.85f, 0.15f, 0.20f) : new Color(0.10f, 0.10f, 0.14f);
            // Built on first use and shared by every card; size and colour are set again on each
            // call because one style serves all card sizes.
            if (rankSt == null)
            {
                rankSt = new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold, alignment = TextAnchor.UpperLeft, clipping = TextClipping.Overflow };
            }
            rankSt.fontSize = Mathf.RoundToInt(r.width * 0.3f);
            rankSt.normal.textColor = ink;
            // The rank index is clamped so that out-of-range values still pick a label.
            GUI.Label(new Rect(r.x + r.width * 0.09f, r.y + r.width * 0.04f, r.width, r.width * 0.4f),
                Ranks[Mathf.Clamp(rank, 0, 12)], rankSt);
            float ix = r.width * 0.20f;
            Ui.Img(new Rect(r.x + r.width * 0.10f, r.y + r.width * 0.42f, ix, ix), "Ui_Mg_Suit_" + Suits[suit] + ".png", ink);
            float big = r.width * 0.50f;
            Ui.Img(new Rect(r.center.x - big / 2f + r.width * 0.06f, r.y + r.height * 0.50f - big * 0.3f, big, big),
                "Ui_Mg_Suit_" + Suits[suit] + ".png", ink);
        }

        /// <summary>
        /// A hand fanned out around its center. The card pitch tightens when a hand runs long.
        /// </summary>
        public static void DrawHand(float cx, float y, List<int> h, bool dealerHand, bool hideSecond,
            float cw, int showCount = 99)
        {
            // showCount limits how many cards are drawn during the deal; the default of 99 shows
            // the whole hand.
            int n = Mathf.Min(h.Count, showCount);
            if (n <= 0)
            {
                return;
            }
            float ch = cw * 1.4f;
            // Cards sit slightly apart until the row would exceed 560 pixels, and then they
            // overlap: with cw 84, two cards use a pitch of 90.72 and seven cards a pitch of 80.
            float step = Mathf.Min(cw * 1.08f, 560f / Mathf.Max(1, n));
            // Total width of the row, used to centre it: two cards at cw 84 span 174.72, starting
            // 87.36 pixels left of cx.
            float span = step * (n - 1) + cw;
            for (int i = 0; i < n; i++)
            {
                // Only the second card can be hidden, which is the dealer's hole card.
                DrawCard(new Rect(cx - span / 2f + i * step, y, cw, ch),
                    h[i], SuitOf(h[i], i, dealerHand), hideSecond && i == 1);
            }
        }

        /// <summary>A total in a tinted pill, centered on cx.</summary>
        public static void DrawTotal(float cx, float y, string text, Color c)
        {
            if (totalSt == null)
            {
                totalSt = new GUIStyle(GUI.skin.label) { fontSize = 16, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, clipping = TextClipping.Overflow };
            }
            // The pill is at least 56 pixels wide, or else the text width plus 12 pixels of
            // padding per side; a 14-pixel radius on a 28-pixel-high pill rounds its ends fully.
            float wide = Mathf.Max(56f, totalSt.CalcSize(new GUIContent(text)).x + 24f);
            Rect pill = new Rect(cx - wide / 2f, y, wide, 28f);
            Ui.Round(pill, new Color(c.r, c.g, c.b, 0.18f), 14f);
            totalSt.normal.textColor = c;
            GUI.Label(pill, text, totalSt);
        }

        public override void Draw(Rect a, GUIStyle mid, GUIStyle small)
        {
            float ch = 84f;
            // The bottom 96 pixels of the area are reserved for the buttons and the timer bar.
            Rect felt = new Rect(a.x, a.y, a.width, a.height - 96f);
            Ui.Round(felt, new Color(0.05f, 0.32f, 0.22f, 1f), 22f);
            Ui.Round(new Rect(felt.x + 3f, felt.y + 3f, felt.width - 6f, felt.height - 6f),
                new Color(0.07f, 0.42f, 0.29f, 1f), 20f);
            Ui.Img(new Rect(felt.center.x - 260f, felt.center.y - 140f, 520f, 280f), Ui.GlowTex,
                new Color(0.3f, 1f, 0.7f, 0.12f));

            // During the deal, the dealer's cards are the second and fourth dealt and the player's
            // are the first and third; after the deal, 99 shows every card.
            int dealerDealt = step == Step.Deal ? (dealt >= 4 ? 2 : (dealt >= 2 ? 1 : 0)) : 99;
            int playerDealt = step == Step.Deal ? (dealt >= 3 ? 2 : (dealt >= 1 ? 1 : 0)) : 99;
            bool holeFace = !holeShown;

            GUI.Label(new Rect(felt.x + 22f, felt.y + 14f, 200f, 20f), "DEALER",
                new GUIStyle(small) { alignment = TextAnchor.MiddleLeft, normal = { textColor = new Color(1f, 1f, 1f, 0.6f) } });
            DrawHand(felt.center.x, felt.y + 34f, dealer, true, holeFace, ch, dealerDealt);
            if (dealerDealt > 0)
            {
                // While the hole card is hidden, only the up card's value is shown; for example, a
                // king shows as 10 + ?.
                DrawTotal(felt.center.x, felt.y + 34f + ch * 1.4f + 8f,
                    holeFace ? (Value(dealer[0]) + " + ?") : Total(dealer).ToString(), Color.white);
            }

            // Places the player's row so that the cards and the total pill below them fit above
            // the felt's bottom edge.
            float py = felt.yMax - ch * 1.4f - 56f;
            GUI.Label(new Rect(felt.x + 22f, py - 22f, 200f, 20f), "YOU",
                new GUIStyle(small) { alignment = TextAnchor.MiddleLeft, normal = { textColor = new Color(1f, 1f, 1f, 0.6f) } });
            DrawHand(felt.center.x, py, me, false, false, ch, playerDealt);
            if (playerDealt > 0)
            {
                // During the deal, the total counts only the cards already revealed; it turns red
                // above 21 and gold at exactly 21.
                int shown = Total(Shown(me, step == Step.Deal ? dealt : 99, true));
                DrawTotal(felt.center.x, py + ch * 1.4f + 8f, shown.ToString(), shown > 21 ? new Color(1f, 0.45f, 0.45f) : (shown == 21 ? new Color(1f, 0.85f, 0.35f) : Color.white));
            }

            // The verdict banner stays up for the whole Done step, tinted gold when the outcome
            // counts as won.
            if (step == Step.Done)
            {
                Ui.Round(new Rect(felt.center.x - 220f, felt.center.y - 40f, 440f, 80f), new Color(0f, 0f, 0f, 0.55f), 20f);
                Ui.ImgH("Ui_Mg_T_" + VerdictImg(outcome) + ".png", felt.center.x, felt.center.y - 28f, 56f,
                    Won(outcome) ? new Color(1f, 0.84f, 0.42f) : Color.white, true);
            }

            float by = a.yMax - 84f;
            float bw = (a.width - 16f) / 2f;
            // The buttons are live only on the player's turn; a click just raises a flag for the
            // next Tick to consume.
            bool canPlay = step == Step.Player;
            if (Button(new Rect(a.x, by, bw, 56f), "Hit", Felt, canPlay))
            {
                hitClicked = true;
            }
            if (Button(new Rect(a.x + bw + 16f, by, bw, 56f), "Stand", new Color(1f, 0.79f, 0.3f), canPlay))
            {
                standClicked = true;
            }
            if (step == Step.Player)
            {
                // Fully qualified because, inside this class, Draw refers to the class's own
                // methods.
                EvtaLix.Effects.Draw.Bar(new Rect(a.x, a.yMax - 16f, a.width, 8f), decideLeft / DecideTime, Felt);
            }
            GUI.Label(new Rect(a.x, a.yMax - 16f, a.width, 18f), "", small);
        }

        /// <summary>
        /// Static, so the lazily built styles are shared by all instances.
        /// </summary>
        private static GUIStyle rankSt, totalSt;

        private static bool Button(Rect b, string img, Color c, bool enabled)
        {
            // Hovering lightens only an enabled button, by 15 percent toward white.
            bool hover = enabled && b.Contains(Event.current.mousePosition);
            Color fill = enabled ? (hover ? Color.Lerp(c, Color.white, 0.15f) : c) : new Color(1f, 1f, 1f, 0.08f);
            Ui.Round(new Rect(b.x, b.y + 4f, b.width, b.height),
                enabled ? new Color(c.r, c.g, c.b, 0.35f) : new Color(0f, 0f, 0f, 0f), 16f);
            Ui.Round(b, fill, 16f);
            Ui.ImgH("Ui_Mg_T_" + img + ".png", b.center.x, b.y + 12f, 32f,
                enabled ? new Color(0.043f, 0.05f, 0.075f) : new Color(1f, 1f, 1f, 0.3f), true);
            // An invisible GUI.Button laid over the drawn shape supplies the click; when the
            // button is disabled it is never called, so no click registers.
            return enabled && GUI.Button(b, GUIContent.none, GUIStyle.none);
        }
    }
}
