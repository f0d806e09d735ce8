/*
 * Decides which mini games to run after each pick and plays them one at a time, keeping every
 * client's screen in step. The pick-end hook counts each player's mini game cards and starts the
 * Run coroutine once per game owed, waiting for each to finish before the next. On the owner's
 * client, Update drives the game and sends begin, progress and result RPCs. The handlers move a
 * single set of static fields through Ready, Playing and Result, and OnGUI draws the screen that
 * suits that phase and whether this client owns the game. Because that state is shared and static,
 * Run resets it at each start, and every handler drops messages whose owner is not the current
 * one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using Photon.Pun;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Cards;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Runs the mini games that mini game cards grant: one game for every mini game card a player
    /// has newly picked, played once the pick is over.
    ///
    /// Only the owner's own client reads input and plays the game. It sends its progress to everyone
    /// else every <see cref="ProgressRate"/> seconds and the result once; everyone else shows a
    /// watching screen with the last figure they were sent. The result RPC is ignored once a result
    /// has arrived, so it applies only once.
    ///
    /// The host decides the result for an AI player, and ends a game that never reports back after
    /// <see cref="Safety"/> seconds, so the pick is never held forever.
    /// </summary>
    public class MiniGames : MonoBehaviour, IZenPersistent
    {
        /// <summary>
        /// Kind ids run 1 to 6 with no gaps, because AfterPick loops from Bench to Blackjack. They
        /// must also stay below 16 so that the key AfterPick builds stays unique for each player
        /// and kind.
        /// </summary>
        public const int    Bench = 1, Tetris = 2, Slots = 3, Gallery = 4, Reload = 5, Blackjack = 6;
        /// <summary>
        /// Every figure is in seconds. They set the start countdown, how long the result screen
        /// stays up, the host's give-up time and the progress send interval, which at 0.2 is about
        /// five updates a second.
        /// </summary>
        public const float  ReadyLimit = 10, ResultTime = 5, Safety = 45f, ProgressRate = 0.2f;

        /// <summary>
        /// Maps a player-and-kind key to the number of that player's cards of that kind that have
        /// already been played. GameStart clears it, so a new match counts from zero.
        /// </summary>
        static readonly Dictionary<long, int> used = new Dictionary<long, int>();
        /// <summary>
        /// Names and tiers of cards awarded by the current game, in the order they arrive. Run
        /// clears it, and the result screen fills the reward slots from it.
        /// </summary>
        static readonly List<KeyValuePair<string, int>> rewardCards = new List<KeyValuePair<string, int>>();
        static MiniGames  instance; static bool registered;

        enum Phase { None, Ready, Playing, Result }
        /// <summary>
        /// ownerId is -1 whenever no game is running. Each RPC handler compares its owner argument
        /// against it, so a message for an older game is discarded.
        /// </summary>
        static Phase phase; static int ownerId = -1, kind;
        static int liveScore, resScore, resA, resB, resC; static float liveFrac;
        static float phaseTime, resultLeft; static string rewardText = "";
        static MiniGame game; static bool beginSent, resultSent;
        /// <summary>
        /// Calling this again does nothing, so the component and its hooks are only added once. The
        /// GameObject survives scene loads, so the hooks and the static state last for the whole
        /// session.
        /// </summary>
        public static void Register()
        {
            if (registered) return;
            registered = true;
            var go = new GameObject("Zen_MiniGames");
            Object.DontDestroyOnLoad(go);
            instance = go.AddComponent<MiniGames>();
            // Runs once the pick is over and the picked cards are in the players' hands, and holds
            // the game until every mini game it starts has finished.
            GameModeManager.AddHook(GameModeHooks.HookPlayerPickEnd, AfterPick);
            // A hook has to return a coroutine, so the reset runs straight away and hands back the
            // empty None.
            GameModeManager.AddHook(GameModeHooks.HookGameStart, _ =>
            {
                used.Clear(); MiniBonuses.Clear();
                return None();
            });
        }
        /// <summary>
        /// A coroutine that finishes immediately, for hooks that have nothing to wait on.
        /// </summary>
        static System.Collections.IEnumerator None() { yield break; }

        /// <summary>0 when this card is not a mini-game, else its kind.</summary>
        public static int KindOf(CardInfo c)
        {
            if (c == null) return 0;
            var m = c.GetComponent<IMiniGameCard>();
            // The chosen card is a Template copy, which can carry a different behaviour from its
            // source, so either one is accepted.
            if (m == null && c.sourceCard != null) m = c.sourceCard.GetComponent<IMiniGameCard>();
            return m == null ? 0 : m.MiniGame;
        }

        /// <summary>True for a mini game card and for every card a mini game awards, which must never
        /// themselves be offered as the reward for another mini game.</summary>
        public static bool Excluded(CardInfo c)
        {
            return c != null && (KindOf(c) != 0
                                 || c.GetComponent<MiniGameReward>() != null
                                 || (c.sourceCard != null && c.sourceCard.GetComponent<MiniGameReward>() != null));
        }

        public static string Title(int k)
        {
            switch (k)
            {
                case Bench:    return "BENCH PRESS";
                case Tetris:   return "STACK UP";
                case Slots:    return "SLOT MACHINE";
                case Gallery:  return "SHOOTING GALLERY";
                case Reload:   return "ACTIVE RELOAD";
                case Blackjack:return "BLACKJACK";
                default:       return "MINIGAME";
            }
        }

        /// <summary>
        /// Runs mini games strictly one after another: each yield on Run waits for that game's
        /// whole coroutine, including its result screen. Players go in list order and kinds in
        /// ascending order.
        /// </summary>
        static System.Collections.IEnumerator AfterPick(IGameModeHandler gm)
        {
            foreach (var player in PlayerManager.instance.players.ToArray())
            {
                var cards = player != null ? player.data.currentCards : null;
                if (cards == null) continue;
                for (var k = Bench; k <= Blackjack; k++)
                {
                    // Example: player 2 with Slots (3) gives the key 2*16+3 = 35. Since kinds stay
                    // under 16, no two pairs produce the same key.
                    var key = (long)player.playerID * 16 + k;
                    var have = cards.Count(c => KindOf(c) == k);
                    used.TryGetValue(key, out var done);
                    // The player holds fewer cards than have been played, for instance after
                    // losing some. The count is lowered to match and no game is run, so a card
                    // picked again later will play once more.
                    if (have < done) { used[key] = have; continue; }
                    // Runs one game for each card beyond those already counted. For example, with
                    // done 1 and have 3, this loops twice.
                    while (have > done)
                    {
                        // The count goes up before the game runs, so a game that times out or ends
                        // early is still counted as played.
                        used[key] = ++done;
                        // A player that has gone no longer plays it.
                        if (player == null) break;
                        yield return instance.Run(player, k);
                    }
                }
            }

            // Mulligans wait until every mini game of this pick is over.
            yield return Mulligan.RunPending();
        }

        /// <summary>
        /// Resets the shared state for a new game, then runs once per frame until the result
        /// screen's time is up or the session is left. On every client, a game ends only when
        /// RPCA_Result switches phase to Result.
        /// </summary>
        IEnumerator Run(Player owner, int k)
        {
            phase = Phase.Ready; ownerId = owner.playerID; kind = k;
            liveScore = 0; liveFrac = 0; phaseTime = 0; resultLeft = 0; rewardText = "";
            rewardCards.Clear();
            // startClicked can be left set from an earlier click, and it would start this game
            // straight away if it were not cleared here.
            beginSent = resultSent = false; startClicked = false;
            // An AI player is watched for a moment and then decided by the host, so a bot never
            // stalls the pick; the Safety timeout stays as the last resort for a game that never
            // reports back.
            var bot = IsBot(owner);
            // Only the owner's own client builds a real game. Every other client, and every client
            // watching a bot, keeps game null and shows the watching screen.
            game = !bot && ZenUtil.IsMine(owner) ? MiniGame.Create(k) : null;
            // A bot goes straight to Playing with no start screen. phaseTime counts from 0 here,
            // which the 2-second wait below depends on.
            if (bot) phase = Phase.Playing;
            var botDone = false;
            float total = 0;
            while (PhotonNetwork.OfflineMode || PhotonNetwork.InRoom)
            {
                var dt = Time.unscaledDeltaTime; total += dt; phaseTime += dt;
                // A hard limit so the coroutine cannot run forever, even if no host ever sends a
                // result.
                if (total > 60f) break;                                            // safety when left alone

                // Only the host rolls the bot's result. It goes out as an RPC so that every client
                // applies the same figures; botDone stops it being sent twice.
                if (bot && !botDone && phaseTime > 2f && Host())
                {
                    botDone = true;
                    var plan = BotResult(k);
                    NetworkingManager.RPC(typeof(MiniGames), "RPCA_Result", ownerId, kind, plan[0], plan[1], plan[2], plan[3]);
                }

                // Once the result is in, the result screen counts down from ResultTime. At zero
                // the loop ends and the hook carries on.
                if (phase == Phase.Result)
                {
                    resultLeft -= dt;
                    if (resultLeft <= 0) break;
                }
                else if (total > Safety && Host())
                {
                    // Ends a game that never reported back: score 0, with -1 for the three extra
                    // values.
                    NetworkingManager.RPC(typeof(MiniGames), "RPCA_Result", ownerId, kind, 0, -1, -1, -1);
                    // Pushing total far negative keeps this timeout and the 60-second limit from
                    // firing again. From here the loop ends through the Result countdown once the
                    // RPC arrives.
                    total = -999;
                }

                yield return null;
            }
            // Clearing phase hides every screen, because OnGUI returns at once on None.
            phase = Phase.None; game = null; ownerId = -1;
            // A short real-time pause before the next game or the mulligans. It ignores time
            // scale, just as the loop above does.
            yield return new WaitForSecondsRealtime(0.25f);
        }

        /// <summary>
        /// Offline play counts as host, so the bot results and the timeout still happen with no
        /// room.
        /// </summary>
        static bool Host() => PhotonNetwork.OfflineMode || PhotonNetwork.IsMasterClient;

        /// <summary>
        /// Counts a player as a bot when any component on it or its children, inactive ones
        /// included, has a type name that starts with PlayerAI. Any exception while scanning counts
        /// as not a bot.
        /// </summary>
        public static bool IsBot(Player p)
        {
            if (p == null) return false;
            try
            {
                foreach (var c in p.GetComponentsInChildren<MonoBehaviour>(true))
                    if (c != null && c.GetType().Name.StartsWith("PlayerAI")) return true;
            }
            catch { }
            return false;
        }

        // A deliberately small, readable decision for each game. These are not crafted to be
        // perfect, and they are not meant to be.
        static int[] BotResult(int k)
        {
            switch (k)
            {
                // Every result has the shape {score, a, b, c}, matching RPCA_Result, and -1 marks
                // an unused value. Range on integers excludes its maximum, so Bench scores 3 to 8.
                case Bench:   return new[] { UnityEngine.Random.Range(3, 9), -1, -1, -1 };
                case Tetris:  return new[] { UnityEngine.Random.Range(3, 10), -1, -1, -1 };
                case Gallery:  return new[] { UnityEngine.Random.Range(4, 12), -1, -1, -1 };
                case Reload:  return new[] { UnityEngine.Random.Range(1, 5), -1, -1, -1 };
                case Blackjack: return BlackjackGame.BotPlay();
                // The other two reels copy the first one now and then.
                case Slots:
                {
                    var left = UnityEngine.Random.Range(0, SlotGame.Icons.Length);
                    // Each of the other reels copies the left one 22% of the time and is otherwise
                    // rolled freely, so it can still match by chance.
                    var n = UnityEngine.Random.value < 0.22f ? left : UnityEngine.Random.Range(0, SlotGame.Icons.Length);
                    var m = UnityEngine.Random.value < 0.22f ? left : UnityEngine.Random.Range(0, SlotGame.Icons.Length);
                    // The score is the Match value for the three reels, and the reels themselves
                    // go out as a, b and c so the result screen can draw them.
                    return new[] { SlotGame.Match(left, n, m), left, n, m };
                }
                default:      return new[] { 0, -1, -1, -1 };
            }
        }

        // ---------------------------------------------------------------- owner-side play

        static bool Mine()
        {
            // True only on the client that owns the current game. Update uses this to decide
            // whether to read input at all.
            var p = ZenUtil.GetPlayer(ownerId);
            return p != null && ZenUtil.IsMine(p);
        }

        /// <summary>
        /// Drives the game on the owner's client only. Watchers and bot games have game null and
        /// return at once.
        /// </summary>
        void Update()
        {
            if (phase == Phase.None || game == null || !Mine()) return;
            var dt = Time.unscaledDeltaTime;

            if (phase == Phase.Ready)
            {
                // The game starts after ReadyLimit seconds, on Space or Return, or on the start
                // button. beginSent means only one begin is sent, whichever comes first.
                if ((phaseTime > ReadyLimit || Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || startClicked) && !beginSent)
                {
                    beginSent = true;
                    // Begin goes to all clients, so every client moves to Playing through the same
                    // handler and the owner's game.Begin runs from RPCA_Begin, not from here.
                    NetworkingManager.RPC(typeof(MiniGames), "RPCA_Begin", ownerId);
                }
                return;
            }

            if (phase != Phase.Playing) return;
            // Ticks with unscaled time, so the game keeps its speed when the game's time scale
            // changes.
            game.Tick(dt);

            // Throttles progress to one message every ProgressRate seconds, and sends none once
            // the result has gone.
            if (Time.unscaledTime >= progressDue && !resultSent)
            {
                progressDue = Time.unscaledTime + ProgressRate;
                // Only the others need this: the owner draws its own game, while watchers draw
                // liveScore and liveFrac from these messages.
                NetworkingManager.RPC_Others(typeof(MiniGames), "RPCA_Progress", ownerId, game.Score, game.Frac);
            }
            if (game.Finished && !resultSent)
            {
                resultSent = true;
                // Sent once, with the game's own score and its three extra values. The owner
                // applies it through RPCA_Result like everyone else.
                NetworkingManager.RPC(typeof(MiniGames), "RPCA_Result", ownerId, kind, game.Score, game.A, game.B, game.C);
            }
        }

        /// <summary>
        /// The earliest time the next progress message may go out. It starts at 0, so the first
        /// Playing frame sends straight away.
        /// </summary>
        static float progressDue;
        /// <summary>
        /// Set by the start button in OnGUI and read by Update on the next frame. RPCA_Begin and
        /// Run both clear it.
        /// </summary>
        static bool  startClicked;

        // ---------------------------------------------------------------- RPCs

        [UnboundRPC] static void RPCA_Begin(int owner)
        {
            // A begin for a different owner, or one that comes after play has already started, is
            // ignored, so a repeated message cannot restart the game.
            if (owner != ownerId || phase != Phase.Ready) return;
            phase = Phase.Playing; phaseTime = 0; startClicked = false;
            // Every client switches phase, but only the owner that built a game starts it.
            if (game != null && Mine()) game.Begin();
        }

        [UnboundRPC] static void RPCA_Progress(int owner, int score, float frac)
        {
            // Progress is only taken during play, so a late message cannot overwrite the figures
            // of the result screen.
            if (owner != ownerId || phase != Phase.Playing) return;
            liveScore = score; liveFrac = frac;
        }

        [UnboundRPC] static void RPCA_Result(int owner, int k, int score, int a, int b, int c)
        {
            // The first result for the current owner wins. Any later one, such as the host's
            // timeout arriving after the real result, is dropped, so the reward is given only
            // once.
            if (owner != ownerId || phase == Phase.Result) return;
            phase = Phase.Result; resultLeft = ResultTime;
            // A negative score is treated as 0. liveScore is set as well, so any screen still
            // reading it shows the final figure.
            resScore = Mathf.Max(0, score); resA = a; resB = b; resC = c; liveScore = resScore;
            // Every client that takes this result builds the reward text and calls Give with the
            // same figures.
            rewardText = Rewards.Describe(k, resScore, a, b, c);
            Rewards.Give(ZenUtil.GetPlayer(owner), k, resScore, a, b, c);
        }

        /// <summary>Records a card the mini game awarded, with its tier, for the result screen.</summary>
        [UnboundRPC] internal static void RPCA_RewardCard(int owner, string name, int tier)
        {
            // Cards named empty or for another owner are skipped. The list is only cleared when
            // the next Run starts.
            if (owner != ownerId || string.IsNullOrEmpty(name)) return;
            rewardCards.Add(new KeyValuePair<string, int>(name, tier));
        }

        // ---------------------------------------------------------------- drawing

        GUIStyle pill, h2, body, sub, label, small, rowTitle, btn;

        /// <summary>
        /// The styles are built once, on the first OnGUI call, since they copy GUI.skin. The null
        /// check on pill is what stops a rebuild.
        /// </summary>
        void Styles()
        {
            if (pill != null) return;
            pill     = new GUIStyle(GUI.skin.label) { fontSize = 12, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, clipping = TextClipping.Overflow };
            h2       = new GUIStyle(pill) { fontSize = 30, alignment = TextAnchor.MiddleLeft }; h2.normal.textColor = Color.white;
            body     = new GUIStyle(pill) { fontSize = 16, fontStyle = FontStyle.Normal, alignment = TextAnchor.MiddleLeft, wordWrap = true };
            body.normal.textColor = new Color(0.89f, 0.91f, 0.94f);
            sub      = new GUIStyle(body) { fontSize = 15 }; sub.normal.textColor = new Color(0.60f, 0.64f, 0.71f);
            label    = new GUIStyle(pill) { fontSize = 11, alignment = TextAnchor.MiddleLeft };
            label.normal.textColor = new Color(0.54f, 0.58f, 0.65f);
            small    = new GUIStyle(body) { fontSize = 13, wordWrap = false }; small.normal.textColor = new Color(0.54f, 0.58f, 0.65f);
            rowTitle = new GUIStyle(body) { fontSize = 20, fontStyle = FontStyle.Bold, wordWrap = false }; rowTitle.normal.textColor = Color.white;
            btn      = new GUIStyle(GUIStyle.none);
        }

        // ---------------------------------------------------------------- drawing

        static readonly Color CardBg = new Color(0.07f, 0.08f, 0.118f, 0.98f);
        static readonly Color Line   = new Color(1, 1, 1, 0.08f);
        static readonly Color Soft   = new Color(1, 1, 1, 0.04f);

        /// <summary>Scaled so the card never overflows a small window while still reading at 4K.</summary>
        internal static float GuiScale => Mathf.Clamp(Screen.height / 760f, 0.5f, 3f);

        /// <summary>
        /// Draws one full-screen card each frame while a game is active, in virtual units scaled by
        /// GuiScale and centred on the screen.
        /// </summary>
        void OnGUI()
        {
            if (phase == Phase.None) return;
            Styles();
            // A lower GUI.depth draws on top, so this overlay sits above GUI drawn at a higher
            // depth.
            GUI.depth = -1100;
            var p = ZenUtil.GetPlayer(ownerId);
            var who = p != null ? NameOf(p) : "Someone";
            var mine = p != null && ZenUtil.IsMine(p);
            var g = GuiScale;
            var oldMatrix = GUI.matrix;
            // Scales all drawing by g. The matrix is put back at the end, so other OnGUI code is
            // unaffected.
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(g, g, 1));
            // Screen size in virtual units. For example, at 1920x1080 g is about 1.42, which gives
            // about 1351x760.
            var sw = Screen.width / g; var sh = Screen.height / g;
            var accent = Accent(kind);
            Draw.Box(new Rect(0, 0, sw, sh), new Color(0.024f, 0.03f, 0.047f, 0.6f));

            // The owner's Ready phase shows the start card. Ready for others, or Playing when this
            // client has no game (a watcher or a bot), shows the watching card. The owner's play
            // shows the game itself, and Result shows the result card.
            if      (phase == Phase.Ready  &&  mine) StartScreen(sw, sh, accent);
            else if (phase == Phase.Ready  || (phase == Phase.Playing && (!mine || game == null))) Watching(sw, sh, accent, who);
            else if (phase == Phase.Playing) PlayScreen(sw, sh, accent);
            else                             ResultScreen(sw, sh, accent, who, mine);
            GUI.matrix = oldMatrix;
        }

        static Color Tint(Color c, float a) => new Color(c.r, c.g, c.b, a);

        /// <summary>The shared card frame, the accent pills and the icon well with the game's title.</summary>
        float Header(Rect card, Color acc, string leftPill, string rightPill, string tagline, bool rightDot = true)
        {
            // A shadow six units lower, then a border made by painting Line under a fill inset one
            // unit on every side.
            Ui.Round(new Rect(card.x, card.y + 6, card.width, card.height), new Color(0, 0, 0, 0.45f), 24);
            Ui.Round(card, Line, 24);
            Ui.Round(new Rect(card.x + 1, card.y + 1, card.width - 2, card.height - 2), CardBg, 23);

            // Content is inset 36 units on each side and 32 from the top.
            var x = card.x + 36; var top = card.y + 32; var w = card.width - 72;
            var pillW = Ui.TextW(leftPill, pill) + 24;
            Ui.Round(new Rect(x, top, pillW, 28), Tint(acc, 0.13f), 14);
            GUI.Label(new Rect(x, top, pillW, 28), leftPill, new GUIStyle(pill) { normal = { textColor = acc } });

            var rw = Ui.TextW(rightPill, pill) + (rightDot ? 40 : 24);
            var rp = new Rect(x + w - rw, top, rw, 28);
            Ui.Round(rp, new Color(1, 1, 1, 0.06f), 14);
            if (rightDot) Ui.Round(new Rect(rp.x + 12, rp.y + 10, 8, 8), acc, 4);
            GUI.Label(new Rect(rp.x + (rightDot ? 26 : 12), rp.y, rw - (rightDot ? 34 : 24), 28), rightPill,
                      new GUIStyle(pill) { fontSize = 13, normal = { textColor = new Color(0.79f, 0.81f, 0.86f) } });

            top += 50;
            var icon = new Rect(x, top, 64, 64);
            Ui.Round(icon, Tint(acc, 0.33f), 18);
            Ui.Round(new Rect(icon.x + 1, icon.y + 1, 62, 62), new Color(0.1f, 0.11f, 0.15f, 1), 17);
            Ui.Round(new Rect(icon.x + 1, icon.y + 1, 62, 62), Tint(acc, 0.13f), 17);
            Ui.Img(new Rect(icon.x + 16, icon.y + 16, 32, 32), "Ui_Mg_Icon_" + IconOf(kind) + ".png", acc);
            Ui.ImgH("Ui_Mg_T_" + TitleImg(kind) + ".png", x + 82, top - 2, 52, Color.white, false);
            GUI.Label(new Rect(x + 84, top + 44, w - 84, 22), tagline, sub);
            // Returns card.y + 168: the pills take 50, the icon 64 and the gap 22. ResultScreen's
            // height sum relies on this 168.
            return top + 64 + 22;
        }

        void Footer(float x, float y, float w, float frac, string text, Color bar)
        {
            var tw = Ui.TextW(text, small);
            // The track gives up the text's width plus 12 units, and the text sits at the right
            // edge.
            var track = new Rect(x, y + 7, w - tw - 12, 6);
            Ui.Round(track, new Color(1, 1, 1, 0.08f), 3);
            // Once there is any progress, the fill is at least 6 wide, so a small fraction stays
            // visible against the rounded ends.
            if (frac > 0.001f) Ui.Round(new Rect(track.x, track.y, Mathf.Max(6, track.width * Mathf.Clamp01(frac)), 6), bar, 3);
            GUI.Label(new Rect(x + w - tw, y, tw + 4, 20), text, small);
        }

        void StartScreen(float sw, float sh, Color acc)
        {
            // A card of fixed size, 640x598, centred. It holds three rule rows when Rules has
            // three lines.
            var card = new Rect((sw - 640) / 2, (sh - 598) / 2, 640, 598);
            var x = card.x + 36; var w = 640 - 72;
            var top = Header(card, acc, "MINIGAME", "Your turn", Tagline(kind));

            var rules = Rules(kind);
            for (var i = 0; i < rules.Length; i++)
            {
                var row = new Rect(x, top, w, 52);
                Ui.Round(row, Soft, 14);
                Ui.Round(new Rect(row.x + 14, row.y + 12, 28, 28), new Color(1, 1, 1, 0.08f), 14);
                GUI.Label(new Rect(row.x + 14, row.y + 12, 28, 28), (i + 1).ToString(), new GUIStyle(pill) { fontSize = 13, normal = { textColor = Color.white } });
                GUI.Label(new Rect(row.x + 56, row.y, w - 70, 52), rules[i], body);
                top += 62;
            }
            top += 12;

            // Reward
            var prize = new Rect(x, top, w, 70);
            Ui.Round(prize, Tint(acc, 0.25f), 16);
            Ui.Round(new Rect(prize.x + 1, prize.y + 1, prize.width - 2, prize.height - 2), new Color(0.09f, 0.10f, 0.14f, 1), 15);
            Ui.Round(new Rect(prize.x + 1, prize.y + 1, prize.width - 2, prize.height - 2), Tint(acc, 0.12f), 15);
            Ui.Img(new Rect(prize.x + 18, prize.y + 22, 26, 26), "Ui_Mg_Icon_" + PrizeIcon(kind) + ".png", acc);
            GUI.Label(new Rect(prize.x + 58, prize.y + 14, w - 70, 16), kind == Slots || kind == Blackjack ? "PRIZES" : "REWARD", new GUIStyle(label) { normal = { textColor = acc } });
            GUI.Label(new Rect(prize.x + 58, prize.y + 30, w - 70, 28), Prize(kind), new GUIStyle(rowTitle) { fontSize = 18 });
            top += 92;

            // Start
            var startBtn = new Rect(x, top, w, 60);
            var hover = startBtn.Contains(Event.current.mousePosition);
            Ui.Round(new Rect(startBtn.x, startBtn.y + 4, startBtn.width, startBtn.height), Tint(acc, 0.35f), 16);
            Ui.Round(startBtn, hover ? Color.Lerp(acc, Color.white, 0.15f) : acc, 16);
            Ui.ImgH("Ui_Mg_T_Start.png", startBtn.center.x, startBtn.y + 13, 36, new Color(0.043f, 0.05f, 0.075f), true);
            // Clicking only sets a flag. Update sends the begin on its next frame, just as it does
            // for Space.
            if (GUI.Button(startBtn, GUIContent.none, btn)) startClicked = true;
            top += 72;

            // Example: after 3.2 seconds, 6.8 remain, so the text reads 7s and the bar shows 0.68.
            var left = Mathf.Max(0, ReadyLimit - phaseTime);
            Footer(x, top, w, left / ReadyLimit, "Space to start  ·  auto-starts in " + Mathf.CeilToInt(left) + "s", new Color(1, 1, 1, 0.35f));
        }

        void Watching(float sw, float sh, Color acc, string who)
        {
            // The watching card is a fixed 560x330 with its own frame, since it does not use
            // Header.
            var card = new Rect((sw - 560) / 2, (sh - 330) / 2, 560, 330);
            var x = card.x + 36; var w = 560 - 72;

            Ui.Round(new Rect(card.x, card.y + 6, 560, 330), new Color(0, 0, 0, 0.45f), 24);
            Ui.Round(card, Line, 24);
            Ui.Round(new Rect(card.x + 1, card.y + 1, 558, 328), CardBg, 23);

            var top = card.y + 32;
            var eyeRect = new Rect(x, top, 112, 28);
            Ui.Round(eyeRect, new Color(1, 1, 1, 0.06f), 14);
            Ui.Img(new Rect(eyeRect.x + 12, eyeRect.y + 6, 16, 16), "Ui_Mg_Icon_Eye.png", new Color(0.79f, 0.81f, 0.86f));
            GUI.Label(new Rect(eyeRect.x + 32, eyeRect.y, 76, 28), "WATCHING", new GUIStyle(pill) { normal = { textColor = new Color(0.79f, 0.81f, 0.86f) } });
            var playing = phase == Phase.Playing;
            var statusRect = new Rect(x + w - 74, top, 74, 28);
            Ui.Round(statusRect, Tint(acc, 0.13f), 14);
            Ui.Round(new Rect(statusRect.x + 12, statusRect.y + 10, 8, 8), acc, 4);
            GUI.Label(new Rect(statusRect.x + 26, statusRect.y, 42, 28), playing ? "Live" : "Ready", new GUIStyle(pill) { fontSize = 13, normal = { textColor = acc } });
            top += 50;

            var ic = new Rect(x, top, 56, 56);
            Ui.Round(ic, Tint(acc, 0.13f), 16);
            Ui.Img(new Rect(ic.x + 14, ic.y + 14, 28, 28), "Ui_Mg_Icon_" + IconOf(kind) + ".png", acc);
            GUI.Label(new Rect(x + 72, top + 2, w - 72, 34), who + (playing ? " is playing " : " is getting ready for ") + TitleCase(kind),
                      new GUIStyle(h2) { fontSize = 22 });
            GUI.Label(new Rect(x + 72, top + 32, w - 72, 22), "The pick continues when they finish.", new GUIStyle(sub) { fontSize = 14 });
            top += 78;

            // Slots shows reels with -1 values, animated by time, because watchers are not sent
            // the reels until the result. Blackjack shows a hand while getting ready, and the
            // other games show the last score.
            if (kind == Slots)
                SlotGame.DrawReels(new Rect(x, top + 4, w, 96), new[] { -1, -1, -1 }, Time.unscaledTime, 0.55f);
            else if (kind == Blackjack && !playing)
                // Still getting ready: a concealed hand stands in for the deal.
                BlackjackGame.DrawHand(card.center.x, top, new List<int> { 0, 12 }, false, true, 64f, 99);
            else
            {
                const int numS = 110;
                // This first call is placed at the origin with its last flag set, and only its
                // return is kept: the number's width, used to centre the number and unit together.
                var nW = Ui.Number(playing ? liveScore : 0, 0, 0, numS, Color.white, false, true);
                var unit = Unit(kind, playing ? liveScore : 0);
                var uW = Ui.TextW(unit, label) + 4;
                var wAll = nW + 10 + uW;
                // Draws the number for real, starting half the combined width left of centre.
                Ui.Number(playing ? liveScore : 0, card.center.x - wAll / 2, top - 10, numS, Color.white, false, false);
                GUI.Label(new Rect(card.center.x - wAll / 2 + nW + 10, top + 58, uW, 20), unit, label);
            }
            top += 118;

            Footer(x, top, w, playing ? Mathf.Clamp01(liveFrac) : 0, playing ? "Playing..." : "Waiting to start...", acc);
        }

        void PlayScreen(float sw, float sh, Color acc)
        {
            var card = new Rect((sw - 760) / 2, (sh - 600) / 2, 760, 600);
            Ui.Round(new Rect(card.x, card.y + 6, 760, 600), new Color(0, 0, 0, 0.45f), 24);
            Ui.Round(card, Line, 24);
            Ui.Round(new Rect(card.x + 1, card.y + 1, 758, 598), CardBg, 23);

            // A compact title and a play area that nearly fills the card, so the player spends the
            // whole mini game looking at the game instead of around it.
            Ui.Img(new Rect(card.x + 36, card.y + 28, 26, 26), "Ui_Mg_Icon_" + IconOf(kind) + ".png", acc);
            Ui.ImgH("Ui_Mg_T_" + TitleImg(kind) + ".png", card.x + 72, card.y + 20, 40, Color.white, false);
            // The play area is the card less 36 at each side, 80 at the top and 30 at the bottom:
            // 688x490.
            var area = new Rect(card.x + 36, card.y + 80, 760 - 72, 600 - 110);
            game.Draw(area, new GUIStyle(rowTitle) { fontSize = 22, alignment = TextAnchor.MiddleCenter },
                      new GUIStyle(sub) { alignment = TextAnchor.MiddleCenter });
        }

        void ResultScreen(float sw, float sh, Color acc, string who, bool mine)
        {
            // The height is built up from its parts, and the rows must be known first because they
            // set the height of the rewards block.
            var rows = RewardRows().ToList();
            // Blackjack and Slots award cards, shown as cards in the REWARDS row: Blackjack one,
            // Slots one for a match and two otherwise. The other games show their summary rows.
            var isBj = kind == Blackjack;
            var cardReward = kind == Slots || isBj;
            var limitCount = 0;
            if (isBj) limitCount = 1;
            else if (cardReward) limitCount = SlotGame.Match(resA, resB, resC) == 0 ? 2 : 1;
            // Height of the top area for each layout: Blackjack needs two hands and a verdict,
            // Slots the reels and a verdict, and the rest a large number with its unit.
            var playH = isBj ? 300f : cardReward ? 214f : 156f;
            // Rows are 68 tall with 10 between them. Example: Tetris at 10 lines or more has two
            // rows, 26+136+10 = 172.
            var cardH = cardReward ? 122f : 26 + rows.Count * 68 + Mathf.Max(0, rows.Count - 1) * 10;
            // 168 is where Header ends. Example: Bench with one row gives 168+156+22+94+22+20 =
            // 482, so the card is 510 tall.
            var pickTop = 168f + playH + 22 + cardH + 22 + 20;
            var h = pickTop + 28;
            var card = new Rect((sw - 640) / 2, (sh - h) / 2, 640, h);
            var x = card.x + 36; var w = 640 - 72;
            var top = Header(card, acc, "MINIGAME", mine ? "You" : who, "Results");

            if (isBj)
            {
                // resA and resB carry the player's and the dealer's hands in packed form, and resC
                // the outcome that VerdictImg and Won read.
                var player = BlackjackGame.Unpack(resA);
                var dealer = BlackjackGame.Unpack(resB);
                GUI.Label(new Rect(x, top, 120, 16), "DEALER  " + BlackjackGame.Total(dealer), label);
                BlackjackGame.DrawHand(card.center.x, top + 20, dealer, true, false, 64f, 99);
                GUI.Label(new Rect(x, top + 120, 120, 16), "YOU  " + BlackjackGame.Total(player), label);
                BlackjackGame.DrawHand(card.center.x, top + 140, player, false, false, 64f, 99);
                Ui.ImgH("Ui_Mg_T_" + BlackjackGame.VerdictImg(resC) + ".png", card.center.x, top + 246, 44,
                        BlackjackGame.Won(resC) ? new Color(1f, 0.84f, 0.42f) : Color.white, true);
            }
            else if (cardReward)
            {
                // The reels stand still at the values sent in the result.
                SlotGame.DrawReels(new Rect(x, top + 10, w, 150), new[] { resA, resB, resC }, 0f, 0.8f);
                Ui.ImgH("Ui_Mg_T_" + SlotGame.VerdictImg(resA, resB, resC) + ".png", card.center.x, top + 166, 44, new Color(1f, 0.84f, 0.42f), true);
            }
            else
            {
                // A glow behind the large score, in the accent colour at 35% alpha.
                Ui.Img(new Rect(card.center.x - 130, top - 10, 260, 170), Ui.GlowTex, Tint(acc, 0.35f));
                Ui.Number(resScore, card.center.x, top + 2, 136, Color.white, true, false);
                GUI.Label(new Rect(x, top + 132, w, 18), Unit(kind, resScore), new GUIStyle(label) { alignment = TextAnchor.MiddleCenter, fontSize = 13 });
            }
            top += playH + 22;

            GUI.Label(new Rect(x, top, w, 16), "REWARDS", label);
            top += 26;
            if (cardReward)
            {
                // Each awarded card in its tier's colour, with the tier's name above the card's.
                // A card not yet dealt shows the tier it is about to get.
                var cardW = limitCount == 1 ? w : (w - 14) / 2;
                // Two slots share the width with a gap of 14, so each is 277 wide.
                for (var i = 0; i < limitCount; i++)
                {
                    var slot = new Rect(x + i * (cardW + 14), top, cardW, 96);
                    // Cards can arrive after the result, so a slot with no card yet shows its
                    // expected tier with "..." in place of a name.
                    var placed = i < rewardCards.Count;
                    var t = placed ? rewardCards[i].Value : ExpectedTier(i);
                    var tint = TierColor(t);
                    Ui.Round(new Rect(slot.x - 4, slot.y - 4, slot.width + 8, slot.height + 8), Tint(tint, 0.18f), 20);
                    Ui.Round(slot, tint, 16);
                    Ui.Round(new Rect(slot.x + 2, slot.y + 2, slot.width - 4, slot.height - 4), new Color(0.09f, 0.10f, 0.14f, 1), 14);
                    GUI.Label(new Rect(slot.x + 18, slot.y + 16, slot.width - 36, 16), TierName(t).ToUpper(), new GUIStyle(label) { normal = { textColor = tint } });
                    GUI.Label(new Rect(slot.x + 18, slot.y + 36, slot.width - 36, 44), placed ? rewardCards[i].Key : "...", new GUIStyle(rowTitle) { fontSize = 22, wordWrap = true });
                }
                top += 96;
            }
            else
            {
                foreach (var r in rows)
                {
                    var row = new Rect(x, top, w, 68);
                    Ui.Round(row, Tint(acc, 0.25f), 16);
                    Ui.Round(new Rect(row.x + 1, row.y + 1, w - 2, 66), new Color(0.09f, 0.10f, 0.14f, 1), 15);
                    Ui.Round(new Rect(row.x + 1, row.y + 1, w - 2, 66), Tint(acc, 0.12f), 15);
                    Ui.Round(new Rect(row.x + 16, row.y + 14, 40, 40), new Color(0, 0, 0, 0.25f), 12);
                    Ui.Img(new Rect(row.x + 25, row.y + 23, 22, 22), "Ui_Mg_Icon_" + r[0] + ".png", acc);
                    GUI.Label(new Rect(row.x + 70, row.y + 12, w - 86, 26), r[1], rowTitle);
                    GUI.Label(new Rect(row.x + 70, row.y + 38, w - 86, 18), r[2], new GUIStyle(small) { normal = { textColor = new Color(0.67f, 0.70f, 0.76f) } });
                    top += 78;
                }
                // Removes the gap after the last row, matching the count of rows minus one in
                // cardH.
                top -= 10;
            }
            top += 22;
            // The bar empties from full as resultLeft counts down to zero. Run's loop ends the
            // screen at that moment.
            Footer(x, top, w, resultLeft / ResultTime, "Continuing in " + Mathf.CeilToInt(Mathf.Max(0, resultLeft)) + "s", new Color(1, 1, 1, 0.35f));
        }

        /// <summary>
        /// Each row is an icon name, a title and a detail line. Slots and Blackjack have no case
        /// and yield nothing, since they use the card slots.
        /// </summary>
        IEnumerable<string[]> RewardRows()
        {
            var n = resScore;
            switch (kind)
            {
                case Bench:
                    if (n <= 0) yield return new[] { "Heart", "No gains this time", "Mash faster next time!" };
                    else        yield return new[] { "Heart", "+" + Mathf.RoundToInt(Rewards.BenchPct(n)) + "% Max Health", n + (n == 1 ? " rep" : " reps") + " × 20%" };
                    yield break;
                case Tetris:
                    if (n <= 0) { yield return new[] { "Shield", "No lines this time", "Drop it cleaner next time!" }; yield break; }
                    yield return new[] { "Shield", "-" + Mathf.RoundToInt(Rewards.StackPct(n)) + "% Block Cooldown", n + (n == 1 ? " line" : " lines") + " × 4%" };
                    // A second row, shown only at 10 lines or more, matching the bonus in the
                    // Prize text.
                    if (n >= 10) yield return new[] { "Bolt", "+1 Block", 10 + "+ lines bonus" };
                    yield break;
                case Gallery:
                    if (n <= 0) yield return new[] { "Ammo", "No hits this time", "Aim for the middle!" };
                    else        yield return new[] { "Ammo", "+" + n + " Ammo", n + (n == 1 ? " target hit" : " targets hit") };
                    yield break;
                case Reload:
                    if (n <= 0) yield return new[] { "Reload", "No perfect reloads", "Wait for the white zone!" };
                    else        yield return new[] { "Reload", "+" + Mathf.RoundToInt(Rewards.ReloadPct(n)) + "% Reload Speed", n + (n == 1 ? " perfect" : " perfects") + ", +6% each" };
                    yield break;
            }
        }

        // The icon set names the stacking game Stack.
        static string IconOf(int k)
        {
            switch (k)
            {
                case Blackjack: return "Blackjack";
                case Gallery:   return "Gallery";
                case Slots:     return "Slot";
                case Tetris:    return "Stack";
                case Bench:     return "Bench";
                default:        return "Reload";
            }
        }
        /// <summary>
        /// Title images are named like the icons, so the stacking game's title image is also Stack.
        /// </summary>
        static string TitleImg(int k) => IconOf(k);
        static string PrizeIcon(int k)
        { return (k == Slots || k == Blackjack) ? "Card" : k == Tetris ? "Shield" : k == Bench ? "Heart" : k == Gallery ? "Ammo" : "Reload"; }
        static string TitleCase(int k)
        { switch (k) { case Blackjack: return "Blackjack"; case Gallery: return "Shooting Gallery"; case Slots: return "Slot Machine"; case Tetris: return "Stack Up"; case Bench: return "Bench Press"; default: return "Active Reload"; } }
        static string Tagline(int k)
        { switch (k) { case Bench: return "Mash to lift. Every rep counts."; case Tetris: return "Drop it clean. Stack it high."; case Slots: return "Stop the reel. Pray for sevens."; case Gallery: return "Quick hands. Clean shots."; case Reload: return "Hit the zone. Reload like a pro."; case Blackjack: return "Beat the dealer. Don't go bust."; default: return ""; } }

        /// <summary>The tier a card placed at each index of the REWARDS row will carry, before it
        /// has actually been dealt, so the empty slots already show the colour and level they are
        /// about to be filled with.</summary>
        int ExpectedTier(int i)
        {
            // These tiers follow the Prize text: a Blackjack win shows Legendary and anything else
            // Uncommon.
            if (kind == Blackjack)
                return BlackjackGame.Won(resC) ? 4 : 1;
            var tier = SlotGame.Match(resA, resB, resC);
            // A Match of 1, 2 or 3 shows Rare, Exotic or Legendary. No match shows Common for the
            // first slot and Uncommon for the second.
            return tier == 3 ? 4
                 : tier == 2 ? 3
                 : tier == 1 ? 2
                 : (i == 0 ? 0 : 1);
        }

        // Maps a card rarity to a tier, 0 (Common) to 4 (Legendary). Exotic and Legendary come from
        // other mods, so they are looked up at run time and may be missing.
        internal static int Tier(CardInfo.Rarity r)
        {
            // Both lookups return nullable values. Each one is only compared when present, and
            // Legendary is checked first.
            var legendary = LegendaryGift.Legendary();
            var exotic = EvtaLix.Cards.ExoticRarity.Get();
            if (legendary != null && r == legendary.Value) return 4;
            if (exotic != null && r == exotic.Value) return 3;
            if (r == CardInfo.Rarity.Rare) return 2;
            if (r == CardInfo.Rarity.Uncommon) return 1;
            return 0;
        }

        /// <summary>
        /// Tiers above 4 read as Legendary, and anything below 1 reads as Common.
        /// </summary>
        static string TierName(int t) { return t == 4 ? "Legendary" : t == 3 ? "Exotic" : t == 2 ? "Rare" : t == 1 ? "Uncommon" : "Common"; }
        static Color TierColor(int t)
        {
            return t == 4 ? new Color(0.96f, 0.78f, 0.30f)
                 : t == 3 ? new Color(0.42f, 0.52f, 0.97f)
                 : t == 2 ? new Color(0.94f, 0.40f, 0.67f)
                 : t == 1 ? new Color(0.33f, 0.78f, 0.96f)
                 : new Color(0.80f, 0.82f, 0.86f);
        }

        static string[] Rules(int k)
        {
            switch (k)
            {
                case Bench:
                    return new[] { "Mash Space or click to push the bar up.", "Each time the bar reaches the top is one rep.", "The bar gets heavier. You have 5 seconds." };
                case Tetris:
                    return new[] { "Click or press Space to drop the sliding block.", "Anything hanging off the edge falls off.", "Faster every line. Miss the stack and it's over." };
                case Slots:
                    return new[] { "Click or press Space to stop the first reel.", "The other two reels stop by themselves.", "Match symbols to win better cards." };
                case Gallery:
                    return new[] { "Click the targets before they disappear.", "They get smaller and faster as you go.", "You have 6 seconds." };
                case Reload:
                    return new[] { "A marker slides across the bar.", "Click or press Space when it's in the white zone.", "Each hit is faster. A miss jams you. 6 seconds." };
                case Blackjack:
                    return new[] { "Get closer to 21 than the dealer without going over.", "Click HIT (H) for another card, STAND (S) to keep your hand.", "The dealer draws until 17. A tie counts as a loss." };
                default: return new string[0];
            }
        }

        static string Prize(int k)
        {
            switch (k)
            {
                case Bench:  return "+20% max health for every rep";
                case Tetris: return "-4% block cooldown per line  ·  10+ lines: +1 block";
                case Slots:  return "Pair: Rare  ·  Three of a kind: Exotic  ·  7 7 7: Legendary";
                case Gallery:return "+1 ammo for every target you hit";
                case Reload: return "+6% reload speed for every perfect reload";
                case Blackjack: return "Win: Legendary  ·  Lose or tie: Uncommon";
                default:     return "";
            }
        }

        internal static Color Accent(int k)
        {
            switch (k)
            {
                case Blackjack: return BlackjackGame.Felt; // real card baize
                case Reload:  return new Color(0.776f, 0.796f, 0.878f);
                case Gallery: return new Color(0.373f, 0.839f, 0.541f);
                case Tetris:  return new Color(0.353f, 0.663f, 1.0f);
                case Bench:   return new Color(1.0f,   0.478f, 0.349f);
                default:      return new Color(1.0f,   0.788f, 0.302f); // Slot Machine
            }
        }

        // Blackjack counts a hand total rather than reps, hits or lines.
        static string Unit(int k, int n)
        {
            if (k == Blackjack) return "HAND TOTAL";
            // Every kind other than Bench, Gallery and Reload falls back to LINE, so the Tetris
            // unit is LINE.
            var one = k == Bench ? "REP" : k == Gallery ? "HIT" : k == Reload ? "PERFECT" : "LINE";
            // Only exactly one is singular, so 0 reads as REPS or LINES.
            return n == 1 ? one : one + "S";
        }

        static string NameOf(Player p)
        {
            // Labels count from 1: playerID 0 shows as Bot 1 or Player 1.
            if (IsBot(p)) return "Bot " + (p.playerID + 1);
            // Uses the nickname of the Photon owner of the player's view. An empty name, or any
            // exception along the way, falls back to the numbered label.
            try { var o = p.data.view != null && p.data.view.Owner != null ? p.data.view.Owner.NickName : null; if (!string.IsNullOrEmpty(o)) return o; } catch { }
            return "Player " + (p.playerID + 1);
        }
    }
}
