/*
 * Runs a weather ability with a cooldown: Update ticks the cooldown on every machine and builds
 * the HUD only for the local owner, and Cast starts the cooldown and broadcasts an RPC. Each
 * machine that receives the RPC applies the chosen weather to its own copy of the target. The
 * Names, Tints, Info and Icons arrays are laid out in Kind order, so a Kind cast to int indexes
 * all four. A reset event sets the cooldown back to zero.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Pick a weather and a target from the HUD; it lands on that player,
    /// then the ability goes on cooldown.
    /// </summary>
    public class Weatherman : StackingEffect
    {
        /// <summary>
        /// The RPC sends Kind as an int, so the order here must stay matched to the arrays below;
        /// adding a value means adding an entry to every array.
        /// </summary>
        public enum Kind { Snow, Lightning, Twister, SolarFlare, Earthquake }
        internal static readonly string[] Names = { "Snow", "Lightning", "Twister", "Solar Flare", "Earthquake" };

        public const float Cooldown = 10f;
        internal static readonly Color[] Tints =
        {
            new Color(0.6f, 0.85f, 1f, 1f), new Color(1f, 0.88f, 0.3f, 1f),
            new Color(0.85f, 0.88f, 0.95f, 1f), new Color(1f, 0.55f, 0.15f, 1f), new Color(0.8f, 0.55f, 0.3f, 1f)
        };
        // what each one does
        internal static readonly string[] Info =
        {
            "Slows the enemy for 5s.", "Strikes the enemy for 70% of your damage and stuns them for 3s.",
            "A twister throws the enemy around for 3s.", "Sets the enemy on fire: 25% of their current HP over 3s.",
            "Silences the enemy for 3s: they can't shoot or block."
        };
        // the sprite for each variant, in the same order
        internal static readonly string[] Icons =
        {
            "Ui_Weather_Snow.png", "Ui_Weather_Lightning.png", "Ui_Weather_Twister.png",
            "Ui_Weather_SolarFlare.png", "Ui_Weather_Earthquake.png"
        };


        private Player player;
        /// <summary>
        /// A positive value blocks Cast. It can end slightly below zero after the last frame's
        /// subtraction, and Cast still treats that as ready.
        /// </summary>
        private float cooldown;
        private WeatherHud hud;

        internal float CooldownLeft => cooldown;
        internal static bool CapturingMouse;   // the HUD is up
        internal static Player LocalOwner;

        private void Start()
        {
            player = GetComponentInParent<Player>();
            ZenCleanup.OnReset += ResetCd;
        }
        private void OnDestroy()
        {
            ZenCleanup.OnReset -= ResetCd;
            if (hud != null) Destroy(hud.gameObject);
            // Clears the shared statics only when this instance belonged to the player who last
            // claimed LocalOwner.
            if (LocalOwner == player) { LocalOwner = null; CapturingMouse = false; }
        }
        private void ResetCd() => cooldown = 0f;

        private void Update()
        {
            if (player == null) return;
            // Ticks before the IsMine check because RPCA_Cast also sets the cooldown on remote
            // copies, so every machine counts it down.
            if (cooldown > 0f) cooldown -= Time.deltaTime;
            if (!player.IsMine()) return;
            // Reassigned every frame, so whichever local Weatherman ran Update most recently is
            // the owner.
            LocalOwner = player;
            if (hud == null) hud = WeatherHud.Make(this, player);
        }

        internal void Cast(Kind k, Player target)
        {
            // The cooldown is set before the RPC goes out, so a second click in the same frame is
            // rejected rather than sending again.
            if (cooldown > 0f || target == null) return;
            cooldown = Cooldown;
            NetworkingManager.RPC(typeof(Weatherman), nameof(RPCA_Cast), player.playerID, target.playerID, (int)k);
        }

        // sent to everyone, each machine applying the weather to its own copy of the target
        [UnboundRPC]
        private static void RPCA_Cast(int ownerId, int targetId, int kind)
        {
            Player owner = ZenUtil.GetPlayer(ownerId), target = ZenUtil.GetPlayer(targetId);
            if (owner == null || target == null || !target.IsActive()) return;
            Weatherman arm = ZenUtil.GetEffect<Weatherman>(owner);
            // This restarts the caster's cooldown on every machine, including the sender's, where
            // Cast already set it.
            if (arm != null) arm.cooldown = Cooldown;
            Vector2 at = target.transform.position;
            switch ((Kind)kind)
            {
                case Kind.Snow:
                    SlugSlow.Give(target, 5f, new Color(0.7f, 0.9f, 1f, 1f));
                    WeatherFx.Attach(target, Kind.Snow, 5f);
                    break;
                case Kind.Lightning:
                    // Only the caster's machine applies the damage. The stun, aura and strike
                    // visuals run on every machine.
                    if (owner.IsMine()) ZenUtil.Damage(owner, target, ZenUtil.BulletDamage(owner) * 0.7f, Vector2.down);
                    if (target.data.stunHandler != null) target.data.stunHandler.AddStun(3f);
                    SpellAura.Give(target, SpellAura.Style.Stars, 3f, new Color(1f, 0.9f, 0.4f, 1f));
                    WeatherFx.LightningStrike(at);
                    break;
                case Kind.Twister:
                    WeatherFx.Attach(target, Kind.Twister, 3f);
                    break;
                case Kind.SolarFlare:
                    // The burn is based on the target's health when the RPC arrives. For example,
                    // 80 health gives a 20-point burn.
                    WeatherFx.Attach(target, Kind.SolarFlare, 3f).Burn(owner, target.data.health * 0.25f);
                    break;
                case Kind.Earthquake:
                    // Any exception from the silence call is swallowed, so the earthquake visual
                    // is still attached.
                    try
                    {
                        if (target.data.silenceHandler != null) target.data.silenceHandler.RPCA_AddSilence(3f);
                    }
                    catch { }
                    WeatherFx.Attach(target, Kind.Earthquake, 3f);
                    break;
            }
        }
    }
}
