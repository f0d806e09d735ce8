/*
 * Loads the mod under BepInEx. In Awake it binds the ability keys and sound volume, then applies
 * every Harmony patch class found in the assembly. In Start it sets up the cleanup events, death
 * tracking and global effect hooks, then registers each card class with UnboundLib. Unity calls
 * Awake before Start, so the config entries and patches exist before any effect or card is
 * registered. The config entries are kept in static fields so other code can reach them without
 * the plugin instance.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace EvtaLix
{
    /// <summary>
    /// BepInEx loads hard dependencies before this plugin and skips it if one is missing;
    /// BepInProcess limits loading to Rounds.exe.
    /// </summary>
    [BepInPlugin(ModId, ModName, Version)]
    // Rarity Lib is a soft dependency: the plugin still loads without it.
    [BepInDependency("root.rarity.lib", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.willis.rounds.unbound", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("pykess.rounds.plugins.moddingutils", BepInDependency.DependencyFlags.HardDependency)]
    [BepInProcess("Rounds.exe")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also serves as the Harmony instance ID, so this plugin's patches are grouped under it.
        /// </summary>
        public const string ModId = "com.zen.rounds.evtalix";
        public const string ModName = "EvtaLix";
        public const string Version = "1.6.0";
        public const string ModInitials = "Zen";
        /// <summary>
        /// Assigned at the start of Awake and never cleared.
        /// </summary>
        internal static Plugin Instance;
        /// <summary>
        /// Each entry is read and written through BepInEx's config file; Config.Bind returns any
        /// value already saved there, otherwise the default given below.
        /// </summary>
        internal static ConfigEntry<KeyCode> BulberKey, SeraphKey, SharknadoKey, MjolnirKey, SonicKey, TurretKey, FlickKey,
            TinkerKey, BananaKey, CreamyKey, KameKey, FantasticKey, MagikarpKey, PokeballKey, FalconKey;
        /// <summary>
        /// Bound under the Audio section; its description gives 0 as off and 1 as full.
        /// </summary>
        internal static ConfigEntry<float> SoundVolume;

        void Awake()
        {
            Instance = this;
            // Key bind for active ability cards.
            BulberKey = Config.Bind("Controls", "Bulber key", KeyCode.Q, "Key that rips a boulder out of the ground (Bulber card).");
            // Default keys overlap: Q is shared by Bulber and Sonic, E by Seraph and Magikarp, R
            // by Tinker Bell and Banana Bomb, and Mouse2 by Turret Buddy, Flick, Mr. Fantastic and
            // Mjolnir; the descriptions tell players to change one when they hold both cards.
            SeraphKey = Config.Bind("Controls", "Seraph key", KeyCode.E, "Key that starts the Seraph ascension (Seraph card). ");
            SharknadoKey = Config.Bind("Controls", "Sharknado key", KeyCode.Z, "Key that summons the Sharknado (once per round).");
            SonicKey = Config.Bind("Controls", "Sonic key", KeyCode.Q, "Key that starts/stops the Sonic roll. Same as Bulber by default - change one if you have both.");
            TurretKey = Config.Bind("Controls", "Turret Buddy key", KeyCode.Mouse2, "Places your turret (Turret Buddy card). Same as Mjolnir by default - change one if you have both.");
            FlickKey = Config.Bind("Controls", "Flick key", KeyCode.Mouse2, "Pulls out the flick hand, press again to flick (Flick card). Same as Mjolnir/Turret Buddy by default - change one if you have both.");
            TinkerKey = Config.Bind("Controls", "Tinker Bell key", KeyCode.R, "Sends the fairy at the closest enemy (Tinker Bell card). Same as Banana Bomb by default.");
            CreamyKey = Config.Bind("Controls", "Creamy key", KeyCode.X, "Drops the chairs on every enemy, once per point (Creamy card).");
            BananaKey = Config.Bind("Controls", "Banana Bomb key", KeyCode.R, "Lobs the banana, press again to split it (Banana Bomb card). Same as Tinker Bell by default.");
            KameKey = Config.Bind("Controls", "Kamehameha key", KeyCode.C, "Charges and fires the Kamehameha beam (Kamehameha card).");
            FantasticKey = Config.Bind("Controls", "Mr. Fantastic key", KeyCode.Mouse2, "Hold and pull your cursor away to stretch your arms; press again to snap back (Mr. Fantastic card). Middle mouse by default - same as Mjolnir/Turret Buddy/Flick.");
            MagikarpKey = Config.Bind("Controls", "Magikarp key", KeyCode.E, "Throws the fish (Magikarp card). Same as Seraph by default - change one if you have both.");
            PokeballKey = Config.Bind("Controls", "Pokeball key", KeyCode.F, "Throws the capture orb (Pokeball card).");
            FalconKey = Config.Bind("Controls", "Falcon Punch key", KeyCode.V, "Winds up and throws the Falcon Punch (Falcon Punch card).");
            // Bound last although declared fourth; the order of Bind calls here does not change
            // which field gets which entry.
            MjolnirKey = Config.Bind("Controls", "Mjolnir key", KeyCode.Mouse2, "Throws Mjolnir, press again to teleport to it. Mouse2 = middle mouse / scroll-wheel click.");
            SoundVolume = Config.Bind("Audio", "Sound volume", 0.6f, "Volume of EvtaLix sound effects (Momo's monkey noises). 0 = off, 1 = full.");

            // One Harmony instance applies every patch class in the assembly.
            var harmony = new Harmony(ModId);
            // GetTypes includes nested types, so patch classes declared inside other classes are
            // found too.
            foreach (var t in typeof(Plugin).Assembly.GetTypes())
            {
                // Inherit is false, so only a class that carries the HarmonyPatch attribute itself
                // is processed.
                if (t.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0)
                {
                    // Each class is patched in its own try, so one failing patch is logged with
                    // its class name and the remaining classes are still patched.
                    try { harmony.CreateClassProcessor(t).Patch(); }
                    catch (Exception e) { Logger.LogError($"Harmony patch {t.Name} failed: {e.Message}"); }
                }
            }
        }

        void Start()
        {
            // Cleanup is registered first, before the hooks below that subscribe to ZenCleanup
            // events.
            EvtaLix.Core.ZenCleanup.Register();
            // Damage tracker: knows who killed whom.
            EvtaLix.Core.DeathWatch.Ensure();
            EvtaLix.Effects.DeathCards.Register();
            EvtaLix.Effects.Zombie.Register();
            // Creates the graveyard object and its death and reset listeners at startup, whether
            // or not anyone ever picks Necromancer.
            EvtaLix.Effects.NecroGraves.Ensure();
            EvtaLix.Effects.AmmoGamble.Register();
            // Pick-phase hooks such as this one, Mulligan and Shredder are registered here in
            // Start and not per card.
            EvtaLix.Effects.GoodPickSync.Register(); // relays a Good Girl/Good Boy pick to the other peer
            EvtaLix.Effects.Hallucinations.Register();
            EvtaLix.Effects.DoubleJeopardy.Register();
            EvtaLix.Effects.Mulligan.Register(); // redraws your hand after the pick
            EvtaLix.Effects.Shredder.Register(); // shreds your pick offerings down to one random card
            // Adds InputTricks.Clear directly to the ZenCleanup.OnReset event instead of going
            // through a Register call.
            EvtaLix.Core.ZenCleanup.OnReset += EvtaLix.Effects.InputTricks.Clear; // drops all input tricks when a map ends
            EvtaLix.Effects.Maximus.Register();
            EvtaLix.Effects.Snowball.Register();
            EvtaLix.Effects.BarChoice.Register();
            EvtaLix.Effects.Menace.Register();
            EvtaLix.Effects.PickSounds.Register();
            // Each BuildCard call hands a card class to UnboundLib to build and register; all of
            // them run after the effect hooks above.
            UnboundLib.Cards.CustomCard.BuildCard<Cards.SparkDroneCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.PhantomDaggersCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.CtrlZCard>();
            // BulberKey's description names this card, as SeraphKey's names Seraph.
            UnboundLib.Cards.CustomCard.BuildCard<Cards.BulberCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.HonkCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.NotTheBeesCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.FallingPianoCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.WedgieCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.KarenCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.OprahCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.MomoCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.SnackRunCard>();
            // Zombie.Register already ran above; this call only builds the card itself.
            UnboundLib.Cards.CustomCard.BuildCard<Cards.ZombieCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.FuckThisCard>();
            // The graveyard that this card's raises depend on was set up by NecroGraves.Ensure
            // earlier in Start.
            UnboundLib.Cards.CustomCard.BuildCard<Cards.NecromancerCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.TurtleShellCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.DialUpCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.UfoCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.ThiccumsCard>();
            // Its effect hook was registered above through AmmoGamble.Register.
            UnboundLib.Cards.CustomCard.BuildCard<Cards.AmmoGamblingCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.CorkscrewRoundsCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.OrbitRoundsCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.TumbleweedRoundsCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.RubberDuckyRoundsCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.SeraphCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.YugeBoolitCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.ThxForBlockCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.NerfGunCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.ClamSlamCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.DupeTroopCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.RatCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.HeADemonCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.AntiBlockbuildCard>();
            // SharknadoKey's description names this summon and limits it to once per round.
            UnboundLib.Cards.CustomCard.BuildCard<Cards.SharknadoCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.TopUpCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.PanaceaCard>();
            // MjolnirKey's description names this throw and its teleport on a second press.
            UnboundLib.Cards.CustomCard.BuildCard<Cards.MjolnirCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.OsirisCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.PandorasBoxCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.RedrawCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.SplitDecisionCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.TripleThreatCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.DisplacementCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.SnakeShotCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.BullseyeCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.ClawMachineCard>();
            // GoodPickSync above relays a pick of this card or of Good Girl to the other peer.
            UnboundLib.Cards.CustomCard.BuildCard<Cards.GoodBoyCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.GoodGirlCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.QuadriplegicCard>();
            // SonicKey shares the Q default with BulberKey.
            UnboundLib.Cards.CustomCard.BuildCard<Cards.SonicCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.HallucinationsCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.ShadowRoundsCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.FerrisRoundsCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.ElevatorRoundsCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.YoYoRoundsCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.DoubleJeopardyCard>();
            // Mulligan.Register above redraws the hand after the pick.
            UnboundLib.Cards.CustomCard.BuildCard<Cards.MulliganCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.TetherCard>();
            // TurretKey shares the Mouse2 default with Mjolnir, Flick and Mr. Fantastic.
            UnboundLib.Cards.CustomCard.BuildCard<Cards.TurretBuddyCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.MamasBoyCard>();
            // Shredder.Register above cuts the pick offerings down to one random card.
            UnboundLib.Cards.CustomCard.BuildCard<Cards.ShredderCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.GoldenTicketCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.ZenJackpotCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.CoeCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.SluggishRoundsCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.FlickCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.CatchEmAllCard>();
            // TinkerKey shares the R default with BananaKey.
            UnboundLib.Cards.CustomCard.BuildCard<Cards.TinkerBellCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.BookOfMonstersCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.RcHeliCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.BubbleShotCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.WrongButtonCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.OppositeDayCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.BananaBombCard>();
            // CreamyKey's description limits the chair drop to once per point.
            UnboundLib.Cards.CustomCard.BuildCard<Cards.CreamyCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.MaximusCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.YonnerCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.PufferfishCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.RaccoonCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.ZenStateCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.PickpocketCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.RareGemCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.GachaAddictCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.PrestigeCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.LaserSightCard>();
            // KameKey's description names this charge-and-fire beam.
            UnboundLib.Cards.CustomCard.BuildCard<Cards.KamehamehaCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.HellgateCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.SnowballCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.ClappingCheeksCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.PatrickCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.TortoiseCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.JuggernogCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.StaminUpCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.SpeedColaCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.DoubleTapCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.QuickReviveCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.MuleKickCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.DeadshotDaiquiriCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.ElectricCherryCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.PhdFlopperCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.VultureAidCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.ExtendoArmoCard>();
            // MagikarpKey shares the E default with SeraphKey.
            UnboundLib.Cards.CustomCard.BuildCard<Cards.MagikarpCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.KirbyCard>();
            // PokeballKey's description names the capture orb this card throws.
            UnboundLib.Cards.CustomCard.BuildCard<Cards.PokeballCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.ReverseThrusterCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.DownThrusterCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.PushPullThrusterCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.SlinkyCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.MenaceCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.PikminCard>();
            // FalconKey's description names this wind-up punch.
            UnboundLib.Cards.CustomCard.BuildCard<Cards.FalconPunchCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.PoltergeistCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.BoomerangRoundsCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.MeatYeetCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.StalkerRoundsCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.PaperAirplaneCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.NokiaCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.EmotionalDamageCard>();
            UnboundLib.Cards.CustomCard.BuildCard<Cards.AbsoluteUnitCard>();
            // This is the last card registered; Start ends here.
            UnboundLib.Cards.CustomCard.BuildCard<Cards.GottaGoFastCard>();
        }
    }
}
