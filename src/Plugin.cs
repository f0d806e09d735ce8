/*
 * Loads as a BepInEx plugin into the game process, reads the player's settings, patches the game
 * with Harmony and registers the mod's systems and cards. Awake binds every key, audio and
 * card-visual setting into static ConfigEntry fields, then applies each Harmony patch class found
 * in the assembly. Start registers the gameplay subsystems and builds every card. Unity calls
 * Awake before Start, so settings and patches exist before any registered system or card runs.
 * Other classes read the static key entries and the visual toggle properties directly, and the
 * summon cards are collected into SummonList through build callbacks.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using EvtaLix.Cards;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix
{
    /// <summary>
    /// BepInEx loads this plugin only when both hard dependencies are installed, and it loads them
    /// first. The soft ones below only set load order when those plugins are present; they are not
    /// required.
    /// </summary>
    [BepInDependency("com.willis.rounds.unbound", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("pykess.rounds.plugins.moddingutils", BepInDependency.DependencyFlags.HardDependency)]
    // soft dep: load after RarityLib
    [BepInDependency("root.rarity.lib", BepInDependency.DependencyFlags.SoftDependency)]
    // soft dep: load after the Rarity Bundle
    [BepInDependency("com.CrazyCoders.Rounds.RarityBundle", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin(ModId, ModName, Version)]
    [BepInProcess("Rounds.exe")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also serves as the Harmony id in Awake, so every patch this plugin applies is grouped
        /// under this same string.
        /// </summary>
        public const string ModId = "com.zen.rounds.evtalix";
        public const string ModName = "EvtaLix";
        /// <summary>
        /// Passed to BepInPlugin as the version BepInEx reports for this plugin.
        /// </summary>
        public const string Version = "1.23.0";
        public const string ModInitials = "Zen";

        /// <summary>
        /// Set as the first step of Awake; it is null for any code that reads it before this
        /// component has woken.
        /// </summary>
        internal static Plugin Instance;

        /// <summary>
        /// The key bindings are static so card and effect classes can read the current key without
        /// a reference to the plugin. Each stays null until Awake binds it. Several defaults
        /// overlap: Q, E, X, R, C and middle mouse are each shared by two or more cards. Several
        /// setting descriptions tell the player to rebind one key of a pair.
        /// </summary>
        internal static ConfigEntry<KeyCode> BulberKey;
        internal static ConfigEntry<KeyCode> SeraphKey;
        internal static ConfigEntry<KeyCode> SharknadoKey;
        internal static ConfigEntry<KeyCode> MjolnirKey;
        internal static ConfigEntry<KeyCode> SonicKey;
        internal static ConfigEntry<KeyCode> TurretKey;
        internal static ConfigEntry<KeyCode> FlickKey;
        internal static ConfigEntry<KeyCode> TinkerKey;
        internal static ConfigEntry<KeyCode> CreamyKey;
        internal static ConfigEntry<KeyCode> FantasticKey;
        internal static ConfigEntry<KeyCode> MagikarpKey;
        internal static ConfigEntry<KeyCode> PokeballKey;
        internal static ConfigEntry<KeyCode> FalconKey;
        internal static ConfigEntry<KeyCode> SpiderKey;
        internal static ConfigEntry<KeyCode> MoleKey;
        internal static ConfigEntry<KeyCode> StarKey;
        internal static ConfigEntry<KeyCode> GrappleKey;
        internal static ConfigEntry<KeyCode> BananaKey;
        internal static ConfigEntry<KeyCode> KameKey;
        internal static ConfigEntry<KeyCode> GravityGunKey;
        internal static ConfigEntry<KeyCode> PoseidonKey;
        internal static ConfigEntry<KeyCode> SusanKey;
        internal static ConfigEntry<KeyCode> MechKey;

        /// <summary>
        /// A null CardStyle means Awake has not bound it yet, so the property reports visuals as on
        /// rather than throwing. Once bound, it returns the saved toggle. Turning it off makes
        /// FontOn, BackgroundOn and EffectsOn false whatever their own toggles say.
        /// </summary>
        internal static bool VisualsOn => CardStyle == null || CardStyle.Value;
        // each visual layer checks its own toggle plus every layer above it
        internal static bool FontOn => VisualsOn && (CardFont == null || CardFont.Value);
        /// <summary>
        /// Depends only on the master toggle and its own entry, so the background and the font can
        /// be switched independently of each other.
        /// </summary>
        internal static bool BackgroundOn => VisualsOn && (CardBackground == null || CardBackground.Value);
        /// <summary>
        /// Chains through BackgroundOn instead of VisualsOn. Example: CardBackground false and
        /// CardEffects true gives BackgroundOn false, so EffectsOn is false too, which matches the
        /// CardBackground description saying the animations go with it.
        /// </summary>
        internal static bool EffectsOn => BackgroundOn && (CardEffects == null || CardEffects.Value);
        /// <summary>
        /// Unlike the other toggles it does not check VisualsOn. With CardStyle off and CardArtwork
        /// on it still reports true, matching the description that artwork works with or without
        /// the other card visuals.
        /// </summary>
        internal static bool ArtOn => CardArtwork == null || CardArtwork.Value;
        /// <summary>
        /// The description defines 0 as off and 1 as full volume, and Awake binds 0.6 as the
        /// default.
        /// </summary>
        internal static ConfigEntry<float> SoundVolume;
        /// <summary>
        /// Master switch read by VisualsOn. Each of the four toggles below is read through one of
        /// the derived properties above, and a null entry counts as on.
        /// </summary>
        internal static ConfigEntry<bool> CardStyle;
        internal static ConfigEntry<bool> CardFont;
        internal static ConfigEntry<bool> CardEffects;
        internal static ConfigEntry<bool> CardArtwork;
        internal static ConfigEntry<bool> CardBackground;

        /// <summary>
        /// Runs once when Unity creates the plugin component, before Start. For each setting,
        /// Config.Bind returns the saved value when that section and key already exist in the
        /// plugin's config file; otherwise it writes the default and description given here.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            // The section and key strings identify the saved setting. Renaming "Controls" or
            // "Bulber key" would leave the player's old value behind and start again from the
            // default Q.
            BulberKey = Config.Bind("Controls", "Bulber key", KeyCode.Q,
                "Key that rips a boulder out of the ground (Bulber card).");
            SeraphKey = Config.Bind("Controls", "Seraph key", KeyCode.E,
                "Key that starts the Seraph ascension (Seraph card). ");
            SharknadoKey = Config.Bind("Controls", "Sharknado key", KeyCode.Z,
                "Key that summons the Sharknado (once per round).");
            // Shares the Q default with Bulber, Spider and Super Star; its description warns the
            // player about the overlap.
            SonicKey = Config.Bind("Controls", "Sonic key", KeyCode.Q,
                "Key that starts/stops the Sonic roll. Same as Bulber by default - change one if you have both.");
            TurretKey = Config.Bind("Controls", "Turret Buddy key", KeyCode.Mouse2,
                "Places your turret (Turret Buddy card). Same as Mjolnir by default - change one if you have both.");
            FlickKey = Config.Bind("Controls", "Flick key", KeyCode.Mouse2,
                "Pulls out the flick hand, press again to flick (Flick card). Same as Mjolnir/Turret Buddy by default - change one if you have both.");
            TinkerKey = Config.Bind("Controls", "Tinker Bell key", KeyCode.R,
                "Sends the fairy at the closest enemy (Tinker Bell card).");
            CreamyKey = Config.Bind("Controls", "Creamy key", KeyCode.X,
                "Drops the chairs on every enemy, once per point (Creamy card).");
            FantasticKey = Config.Bind("Controls", "Mr. Fantastic key", KeyCode.Mouse2,
                "Hold and pull your cursor away to stretch your arms; press again to snap back (Mr. Fantastic card). Middle mouse by default - same as Mjolnir/Turret Buddy/Flick.");
            MagikarpKey = Config.Bind("Controls", "Magikarp key", KeyCode.E,
                "Throws the fish (Magikarp card). Same as Seraph by default - change one if you have both.");
            PokeballKey = Config.Bind("Controls", "Pokeball key", KeyCode.F,
                "Throws the capture orb (Pokeball card).");
            FalconKey = Config.Bind("Controls", "Falcon Punch key", KeyCode.V,
                "Winds up and throws the Falcon Punch (Falcon Punch card).");
            SpiderKey = Config.Bind("Controls", "Spider key", KeyCode.Q,
                "Tucks your Spider legs away / brings them back. Same as Bulber and Sonic by default - change one if you have more than one.");
            MoleKey = Config.Bind("Controls", "Mole key", KeyCode.C,
                "Digs down through the platform you're standing on (Mole card).");
            StarKey = Config.Bind("Controls", "Super Star key", KeyCode.Q,
                "Starts the rainbow star power (Super Star card). Same as Bulber/Sonic/Spider by default - change one if you have more than one.");
            GrappleKey = Config.Bind("Controls", "Grapple Arm key", KeyCode.Mouse2,
                "Launches the grapple hand (Grapple Arm card). Middle mouse by default - same as Mjolnir/Turret Buddy/Flick.");
            // KeyCode.Mouse2 is Unity's code for the middle mouse button, the same default used by
            // Turret Buddy, Flick, Mr. Fantastic, Grapple Arm and Gravity Gun.
            MjolnirKey = Config.Bind("Controls", "Mjolnir key", KeyCode.Mouse2,
                "Throws Mjolnir, press again to teleport to it. Mouse2 = middle mouse / scroll-wheel click.");
            BananaKey = Config.Bind("Controls", "Banana Bomb key", KeyCode.R, "Lobs the banana, press again to split it (Banana Bomb card). Same as Tinker Bell by default.");
            KameKey = Config.Bind("Controls", "Kamehameha key", KeyCode.C, "Charges and fires the Kamehameha beam (Kamehameha card).");
            GravityGunKey = Config.Bind("Controls", "Gravity Gun key", KeyCode.Mouse2,
                "Picks up the enemy or object under your cursor, press again to throw it (Gravity Gun card). Middle mouse by default - same as Mjolnir/Turret Buddy/Flick.");
            PoseidonKey = Config.Bind("Controls", "Poseidon key", KeyCode.X,
                "Dumps water on the nearest enemy (Poseidon card). Same as Creamy by default - change one if you have both.");
            SusanKey = Config.Bind("Controls", "Susan Storm key", KeyCode.E,
                "Creates a platform under your feet (Susan Storm card). Same as Seraph/Magikarp by default - change one if you have more than one.");
            MechKey = Config.Bind("Controls", "Mecha Suit key", KeyCode.G,
                "Climbs into the mech suit (Mecha Suit card).");
            SoundVolume = Config.Bind("Audio", "Sound volume", 0.6f,
                "Volume of EvtaLix sound effects. 0 = off, 1 = full. Also in Settings > EvtaLix.");
            // All five card-visual toggles default to true, so a new config shows the full custom
            // look. Code reads them through the derived properties near the top of the class
            // rather than directly.
            CardStyle = Config.Bind("Card Visuals", "All custom card visuals", true,
                "EvtaLix' own card look: the blue starfield card, border, custom names and animations. Off = plain vanilla cards. Also in Settings > EvtaLix.");
            CardFont = Config.Bind("Card Visuals", "Custom card font", true,
                "The custom lettering for card names. Off = the game's normal font (everything else stays). Also in Settings > EvtaLix.");
            CardEffects = Config.Bind("Card Visuals", "Card animations", true,
                "Twinkling stars, border glow and the rarity shine. Off = still cards (everything else stays). Also in Settings > EvtaLix.");
            // The description says the animations go away with the background. EffectsOn enforces
            // that by chaining through BackgroundOn; this entry does not do it on its own.
            CardBackground = Config.Bind("Card Visuals", "Card background", true,
                "The blue starfield card with its border. Off = the game's normal card body (custom names and artwork stay; the animations sit on this background, so they go too). Also in Settings > EvtaLix.");
            CardArtwork = Config.Bind("Card Visuals", "Card artwork", true,
                "The picture on each EvtaLix card. Off = no picture (works with or without the other card visuals). Also in Settings > EvtaLix.");

            // Patch classes are applied one at a time rather than in a single pass. If one class
            // throws, its type name and message are logged and every later class is still patched.
            // The Harmony id is ModId, which ties these patches to this plugin.
            var harmony = new Harmony(ModId);
            foreach (var type in typeof(Plugin).Assembly.GetTypes())
            {
                // Passing false counts only attributes declared on the type itself, not ones
                // inherited from a base class. Assembly.GetTypes also returns nested types, so
                // patch classes nested inside other classes are found too.
                if (type.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0)
                {
                    // CreateClassProcessor reads the class's Harmony attributes, and Patch applies
                    // that class's patch methods to the target methods those attributes name.
                    try { harmony.CreateClassProcessor(type).Patch(); }
                    catch (System.Exception e) { Logger.LogError($"Harmony patch {type.Name} failed: {e.Message}"); }
                }
            }
        }

        /// <summary>
        /// Unity calls Start after Awake, so every setting and Harmony patch is already in place
        /// here. All subsystems are registered before any card is built, and SummonList is
        /// registered before the summon cards whose callbacks add to it.
        /// </summary>
        private void Start()
        {
            ZenCleanup.Register();
            ZenSettingsMenu.Register();
            DeathWatch.Ensure();
            DeathCards.Register();
            AmmoGamble.Register();
            GoodPickSync.Register();
            DoubleJeopardy.Register();
            Mulligan.Register();
            Shredder.Register();
            MiniGames.Register();
            // Adds InputTricks.Clear as a handler on ZenCleanup's static OnReset event, so it runs
            // each time that event is raised. Unity calls Start once per component, so the handler
            // is attached once for this plugin.
            ZenCleanup.OnReset += InputTricks.Clear;
            Maximus.Register();
            BarChoice.Register();
            Menace.Register();
            PickSounds.Register();
            CardShark.Register();
            Zombie.Register();
            NecroGraves.Ensure();
            Hallucinations.Register();
            Snowball.Register();

            // Registered before any BuildCard call, so whatever it sets up is in place before the
            // summon-card callbacks further down call SummonList.Add.
            SummonList.Register();   // the list of everything summonable

            // Each BuildCard<T> call has UnboundLib construct the card defined by class T. The
            // calls run one after another in the order listed.
            CustomCard.BuildCard<SparkDroneCard>();
            CustomCard.BuildCard<PhantomDaggersCard>();
            CustomCard.BuildCard<BulberCard>();
            CustomCard.BuildCard<HonkCard>();
            CustomCard.BuildCard<WedgieCard>();
            CustomCard.BuildCard<OprahCard>();
            CustomCard.BuildCard<MomoCard>();
            CustomCard.BuildCard<FuckThisCard>();
            CustomCard.BuildCard<TurtleShellCard>();
            CustomCard.BuildCard<UfoCard>();
            CustomCard.BuildCard<ThiccumsCard>();
            CustomCard.BuildCard<AmmoGamblingCard>();
            CustomCard.BuildCard<TumbleweedRoundsCard>();
            CustomCard.BuildCard<RubberDuckyRoundsCard>();
            CustomCard.BuildCard<SeraphCard>();
            CustomCard.BuildCard<YugeBoolitCard>();
            CustomCard.BuildCard<ThxForBlockCard>();
            CustomCard.BuildCard<NerfGunCard>();
            CustomCard.BuildCard<DupeTroopCard>();
            CustomCard.BuildCard<RatCard>();
            CustomCard.BuildCard<HeADemonCard>();
            CustomCard.BuildCard<AntiBlockbuildCard>();
            CustomCard.BuildCard<SharknadoCard>();
            CustomCard.BuildCard<TopUpCard>();
            CustomCard.BuildCard<PanaceaCard>();
            CustomCard.BuildCard<MjolnirCard>();
            CustomCard.BuildCard<OsirisCard>();
            CustomCard.BuildCard<PandorasBoxCard>();
            CustomCard.BuildCard<RedrawCard>();
            CustomCard.BuildCard<DisplacementCard>();
            CustomCard.BuildCard<ClawMachineCard>();
            CustomCard.BuildCard<GoodBoyCard>();
            CustomCard.BuildCard<GoodGirlCard>();
            CustomCard.BuildCard<QuadriplegicCard>();
            CustomCard.BuildCard<SonicCard>();
            CustomCard.BuildCard<FerrisRoundsCard>();
            CustomCard.BuildCard<YoYoRoundsCard>();
            CustomCard.BuildCard<DoubleJeopardyCard>();
            CustomCard.BuildCard<MulliganCard>();
            CustomCard.BuildCard<ShredderCard>();
            CustomCard.BuildCard<GoldenTicketCard>();
            CustomCard.BuildCard<ZenJackpotCard>();
            CustomCard.BuildCard<CoeCard>();
            CustomCard.BuildCard<SluggishRoundsCard>();
            CustomCard.BuildCard<FlickCard>();
            CustomCard.BuildCard<TinkerBellCard>();
            CustomCard.BuildCard<RcHeliCard>();
            CustomCard.BuildCard<BubbleShotCard>();
            CustomCard.BuildCard<WrongButtonCard>();
            CustomCard.BuildCard<OppositeDayCard>();
            CustomCard.BuildCard<CreamyCard>();
            CustomCard.BuildCard<MaximusCard>();
            CustomCard.BuildCard<YonnerCard>();
            CustomCard.BuildCard<ZenStateCard>();
            CustomCard.BuildCard<PickpocketCard>();
            CustomCard.BuildCard<RareGemCard>();
            CustomCard.BuildCard<GachaAddictCard>();
            CustomCard.BuildCard<LaserSightCard>();
            CustomCard.BuildCard<ClappingCheeksCard>();
            CustomCard.BuildCard<PatrickCard>();
            CustomCard.BuildCard<TortoiseCard>();
            CustomCard.BuildCard<DoubleTapCard>();
            CustomCard.BuildCard<QuickReviveCard>();
            CustomCard.BuildCard<DeadshotDaiquiriCard>();
            CustomCard.BuildCard<ElectricCherryCard>();
            CustomCard.BuildCard<PhdFlopperCard>();
            CustomCard.BuildCard<VultureAidCard>();
            CustomCard.BuildCard<ExtendoArmoCard>();
            CustomCard.BuildCard<MagikarpCard>();
            CustomCard.BuildCard<KirbyCard>();
            CustomCard.BuildCard<PokeballCard>();
            CustomCard.BuildCard<ReverseThrusterCard>();
            CustomCard.BuildCard<DownThrusterCard>();
            CustomCard.BuildCard<MenaceCard>();
            CustomCard.BuildCard<PikminCard>();
            CustomCard.BuildCard<FalconPunchCard>();
            CustomCard.BuildCard<OzempicCard>();
            CustomCard.BuildCard<MethCard>();
            CustomCard.BuildCard<SuccubusCard>();
            CustomCard.BuildCard<EncoreCard>();
            CustomCard.BuildCard<LotteryCard>();
            CustomCard.BuildCard<IronLungsCard>();
            CustomCard.BuildCard<ExpelliarmusCard>();
            CustomCard.BuildCard<SpiderCard>();
            CustomCard.BuildCard<CardSharkCard>();
            CustomCard.BuildCard<BlackMarketCard>();
            CustomCard.BuildCard<MirrorMatchCard>();
            CustomCard.BuildCard<SecretSantaCard>();
            CustomCard.BuildCard<RasputiaCard>();
            CustomCard.BuildCard<GremlinCard>();
            CustomCard.BuildCard<StupefyCard>();
            CustomCard.BuildCard<DepulsoCard>();
            CustomCard.BuildCard<ConfundoCard>();
            CustomCard.BuildCard<IncendioCard>();
            CustomCard.BuildCard<SectumsempraCard>();
            CustomCard.BuildCard<AvadaKedavraCard>();
            CustomCard.BuildCard<ProtegoCard>();
            CustomCard.BuildCard<LevicorpusCard>();
            CustomCard.BuildCard<RictusempraCard>();
            CustomCard.BuildCard<ExpectoPatronumCard>();
            CustomCard.BuildCard<ImperioCard>();
            CustomCard.BuildCard<CrucioCard>();
            CustomCard.BuildCard<OppugnoCard>();
            CustomCard.BuildCard<SortingHatCard>();
            CustomCard.BuildCard<ElderWandCard>();
            CustomCard.BuildCard<MaxAmmoCard>();
            CustomCard.BuildCard<ChimkenCard>();
            CustomCard.BuildCard<WolverineCard>();
            CustomCard.BuildCard<ForceChokeCard>();
            CustomCard.BuildCard<MoleCard>();
            CustomCard.BuildCard<SuperStarCard>();
            CustomCard.BuildCard<BreacherCard>();
            CustomCard.BuildCard<GarlicRoundsCard>();
            CustomCard.BuildCard<DividendCard>();
            CustomCard.BuildCard<SecondWindCard>();
            CustomCard.BuildCard<HoarderCard>();
            CustomCard.BuildCard<BowledOverCard>();
            CustomCard.BuildCard<CursedGunCard>();
            CustomCard.BuildCard<RagdollRoundsCard>();
            CustomCard.BuildCard<HydraCard>();
            CustomCard.BuildCard<GluttonCard>();
            CustomCard.BuildCard<DeckBuilderCard>();
            CustomCard.BuildCard<PackRatCard>();
            CustomCard.BuildCard<RubberBandCard>();
            CustomCard.BuildCard<SixthSenseCard>();
            CustomCard.BuildCard<PhoenixWingsCard>();
            CustomCard.BuildCard<FiringSquadCard>();
            CustomCard.BuildCard<RailgunCard>();
            CustomCard.BuildCard<IronWallCard>();
            CustomCard.BuildCard<ShockAbsorberCard>();
            CustomCard.BuildCard<SoftShellCard>();
            CustomCard.BuildCard<ShieldsDownCard>();
            CustomCard.BuildCard<DemigodCard>();
            CustomCard.BuildCard<RecoilKickCard>();
            CustomCard.BuildCard<NapTimeCard>();
            CustomCard.BuildCard<MagnetRoundsCard>();
            CustomCard.BuildCard<BlackHoleRoundsCard>();
            CustomCard.BuildCard<BulletHellCard>();
            CustomCard.BuildCard<RepulsorRoundsCard>();
            CustomCard.BuildCard<SawShotCard>();
            CustomCard.BuildCard<ExoticGemCard>();
            CustomCard.BuildCard<ContrabandCard>();
            CustomCard.BuildCard<MixtapeCard>();
            CustomCard.BuildCard<TremorCard>();
            CustomCard.BuildCard<NiftyFiftyCard>();
            CustomCard.BuildCard<EchoDamageCard>();
            CustomCard.BuildCard<BunkerBusterCard>();
            CustomCard.BuildCard<SlingshotCard>();
            CustomCard.BuildCard<DarkMatterCard>();
            CustomCard.BuildCard<AutocorrectCard>();
            CustomCard.BuildCard<WeathermanCard>();
            CustomCard.BuildCard<GrappleArmCard>();
            CustomCard.BuildCard<HealthPotionCard>();
            CustomCard.BuildCard<EpicGemCard>();
            CustomCard.BuildCard<EpicLootCard>();
            CustomCard.BuildCard<CopycatCurseCard>();
            CustomCard.BuildCard<BlackjackCard>();
            CustomCard.BuildCard<BlinkCard>();
            CustomCard.BuildCard<PhaseWalkCard>();
            CustomCard.BuildCard<LockOnCard>();

            CustomCard.BuildCard<PersonalSpaceCard>();
            CustomCard.BuildCard<BlackSunCard>();
            CustomCard.BuildCard<IdentityTheftCard>();
            CustomCard.BuildCard<BenchPressCard>();
            CustomCard.BuildCard<StackUpCard>();
            CustomCard.BuildCard<SlotMachineCard>();
            CustomCard.BuildCard<ShootingGalleryCard>();
            CustomCard.BuildCard<ActiveReloadCard>();
            CustomCard.BuildCard<SummonsCard>();
            // The callback receives the built CardInfo. Only these sixteen cards join the
            // summonable list. SummonsCard and PoltergeistCard are built without it.
            CustomCard.BuildCard<SummonDragonCard>(card => SummonList.Add(card));
            CustomCard.BuildCard<SummonFairyCard>(card => SummonList.Add(card));
            CustomCard.BuildCard<SummonRobotCard>(card => SummonList.Add(card));
            CustomCard.BuildCard<SummonPuppyCard>(card => SummonList.Add(card));
            CustomCard.BuildCard<SummonFrogCard>(card => SummonList.Add(card));
            CustomCard.BuildCard<SummonBatCard>(card => SummonList.Add(card));
            CustomCard.BuildCard<SummonRockCard>(card => SummonList.Add(card));
            CustomCard.BuildCard<SummonHornetCard>(card => SummonList.Add(card));
            CustomCard.BuildCard<SummonEvilEyeCard>(card => SummonList.Add(card));
            CustomCard.BuildCard<SummonRavenCard>(card => SummonList.Add(card));
            CustomCard.BuildCard<SummonTerraprismaCard>(card => SummonList.Add(card));
            CustomCard.BuildCard<SummonMirrorCard>(card => SummonList.Add(card));
            CustomCard.BuildCard<SummonCatCard>(card => SummonList.Add(card));
            CustomCard.BuildCard<SummonChickenCard>(card => SummonList.Add(card));
            CustomCard.BuildCard<SummonGhostCard>(card => SummonList.Add(card));
            CustomCard.BuildCard<SummonUfoCard>(card => SummonList.Add(card));
            CustomCard.BuildCard<PoltergeistCard>();

            // The cards from here to the end of Start are built after the summon group and take no
            // callback, so none of them joins SummonList.
            CustomCard.BuildCard<BoomerangRoundsCard>();
            CustomCard.BuildCard<MeatYeetCard>();
            CustomCard.BuildCard<StalkerRoundsCard>();
            CustomCard.BuildCard<NokiaCard>();
            CustomCard.BuildCard<EmotionalDamageCard>();
            CustomCard.BuildCard<GottaGoFastCard>();

            CustomCard.BuildCard<CtrlZCard>();
            CustomCard.BuildCard<NotTheBeesCard>();
            CustomCard.BuildCard<FallingPianoCard>();
            CustomCard.BuildCard<KarenCard>();
            CustomCard.BuildCard<SnackRunCard>();
            CustomCard.BuildCard<ZombieCard>();
            CustomCard.BuildCard<ClamSlamCard>();
            CustomCard.BuildCard<SplitDecisionCard>();
            CustomCard.BuildCard<TripleThreatCard>();
            CustomCard.BuildCard<SnakeShotCard>();
            CustomCard.BuildCard<BullseyeCard>();
            CustomCard.BuildCard<HallucinationsCard>();
            CustomCard.BuildCard<ShadowRoundsCard>();
            CustomCard.BuildCard<MamasBoyCard>();
            CustomCard.BuildCard<CatchEmAllCard>();
            CustomCard.BuildCard<PufferfishCard>();
            CustomCard.BuildCard<RaccoonCard>();
            CustomCard.BuildCard<PrestigeCard>();
            CustomCard.BuildCard<KamehamehaCard>();
            CustomCard.BuildCard<HellgateCard>();
            CustomCard.BuildCard<SnowballCard>();
            CustomCard.BuildCard<JuggernogCard>();
            CustomCard.BuildCard<StaminUpCard>();
            CustomCard.BuildCard<SpeedColaCard>();
            CustomCard.BuildCard<MuleKickCard>();
            CustomCard.BuildCard<PushPullThrusterCard>();
            CustomCard.BuildCard<SlinkyCard>();
            CustomCard.BuildCard<PaperAirplaneCard>();
            CustomCard.BuildCard<NecromancerCard>();
            CustomCard.BuildCard<DialUpCard>();
            CustomCard.BuildCard<CorkscrewRoundsCard>();
            CustomCard.BuildCard<OrbitRoundsCard>();
            CustomCard.BuildCard<ElevatorRoundsCard>();
            CustomCard.BuildCard<TetherCard>();
            CustomCard.BuildCard<TurretBuddyCard>();
            CustomCard.BuildCard<BookOfMonstersCard>();
            CustomCard.BuildCard<BananaBombCard>();
            CustomCard.BuildCard<BayMosquitoCard>();
            CustomCard.BuildCard<BigMamaCard>();
            CustomCard.BuildCard<BulletHellDiaryCard>();
            CustomCard.BuildCard<GravityGunCard>();
            CustomCard.BuildCard<HighFiveCard>();
            CustomCard.BuildCard<MechaSuitCard>();
            CustomCard.BuildCard<MimicCard>();
            CustomCard.BuildCard<MoonwalkCard>();
            CustomCard.BuildCard<OrganDonorCard>();
            CustomCard.BuildCard<ParaplegicCard>();
            CustomCard.BuildCard<PetrificusTotalusCard>();
            CustomCard.BuildCard<PlotArmorCard>();
            CustomCard.BuildCard<PoseidonCard>();
            CustomCard.BuildCard<ShadowStepCard>();
            CustomCard.BuildCard<StaticShockCard>();
            CustomCard.BuildCard<SusanStormCard>();
            // Final card built by the plugin. A card class must appear somewhere in this sequence
            // to be built; one left out is never constructed by this method.
            CustomCard.BuildCard<THCLacedBulletsCard>();
        }
    }
}
