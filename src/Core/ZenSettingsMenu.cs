/*
 * Adds an EvtaLix page to Unbound's mod menu, with an SFX volume slider and five toggles bound to
 * Plugin config entries. Build creates the controls and keeps them in static fields. Sync, passed
 * as the action for the menu's button, copies the stored config values back into those controls. A
 * missing config entry reads as on, and a toggle writes its entry only when the value actually
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using BepInEx.Configuration;
using Unbound = UnboundLib.Unbound;
using MenuHandler = UnboundLib.Utils.UI.MenuHandler;

namespace EvtaLix.Core
{
    // EvtaLix options, shown in the pause menu under Modded Options.
    internal static class ZenSettingsMenu
    {
        /// <summary>
        /// These stay null until Build has run, which is why Sync checks each one.
        /// </summary>
        private static Toggle allToggle, fontToggle, fxToggle, artToggle, bgToggle;
        private static Slider volumeSlider;

        internal static void Register()
        {
            try
            {
                // If registration throws, the error is logged as a warning and the mod runs
                // without this page.
                Unbound.RegisterMenu("EvtaLix", new UnityAction(Sync), Build, null, true);
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning($"[{EvtaLix.Plugin.ModName}] settings menu failed: {ex.Message}");
            }
        }

        // Missing config entries default to on.
        private static bool Get(ConfigEntry<bool> entry) { return entry == null || entry.Value; }

        // No-op when nothing changed, so syncing the toggles on open doesn't
        // write the config file.
        private static void Set(ConfigEntry<bool> entry, bool on)
        {
            // A null entry is ignored, so a missing setting is never created from here.
            if (entry != null && entry.Value != on) entry.Value = on;
        }

        private static void Build(GameObject menu)
        {
            MenuHandler.CreateText("EvtaLix", menu, out _, 60);
            MenuHandler.CreateText(" ", menu, out _, 30);

            // SFX volume for the mod's own sounds, shown as 0-100 and stored as 0-1.
            float volume = Plugin.SoundVolume != null ? Plugin.SoundVolume.Value : 0.6f;
            // The slider shows whole percent. A stored 0.6, also the default when SoundVolume is
            // absent, shows as 60; moving the slider to 45 stores 0.45.
            MenuHandler.CreateSlider("SFX Volume", menu, 30, 0f, 100f, Mathf.Round(volume * 100f),
                v => { if (Plugin.SoundVolume != null) Plugin.SoundVolume.Value = v / 100f; }, out volumeSlider, true);

            MenuHandler.CreateText(" ", menu, out _, 20);
            MenuHandler.CreateText("CARD VISUALS", menu, out _, 34);

            // Master switch for the whole custom system. Off means vanilla cards.
            bool all = Get(Plugin.CardStyle);
            // Each toggle writes its own entry as soon as it changes.
            allToggle = MenuHandler.CreateToggle(all, "All custom card visuals", menu, on =>
            {
                Set(Plugin.CardStyle, on);
            }, 30).GetComponent<Toggle>();

            // The non-default card font.
            bool font = Get(Plugin.CardFont);
            fontToggle = MenuHandler.CreateToggle(font, "Custom card font", menu, on => { Set(Plugin.CardFont, on); }, 30).GetComponent<Toggle>();

            // The card background.
            bool bg = Get(Plugin.CardBackground);
            bgToggle = MenuHandler.CreateToggle(bg, "Card background", menu, on => { Set(Plugin.CardBackground, on); }, 30).GetComponent<Toggle>();

            // Card animations, which need the background.
            bool fx = Get(Plugin.CardEffects);
            fxToggle = MenuHandler.CreateToggle(fx, "Card animations", menu, on => { Set(Plugin.CardEffects, on); }, 30).GetComponent<Toggle>();

            bool art = Get(Plugin.CardArtwork);
            artToggle = MenuHandler.CreateToggle(art, "Card artwork", menu, on => { Set(Plugin.CardArtwork, on); }, 30).GetComponent<Toggle>();

            // The toggles do not switch one another; the dependencies between settings are only
            // stated in this text.
            MenuHandler.CreateText("\"All custom card visuals\" off turns off the font, background and animations. Animations need the background. \"Card artwork\" works on its own.", menu, out _, 22);
        }

        private static void Sync()
        {
            try
            {
                // Reads through Get, so a missing entry shows as on, just as it does in Build.
                if (allToggle != null) allToggle.isOn = Get(Plugin.CardStyle);
                if (fontToggle != null) fontToggle.isOn = Get(Plugin.CardFont);
                if (bgToggle != null) bgToggle.isOn = Get(Plugin.CardBackground);
                if (fxToggle != null) fxToggle.isOn = Get(Plugin.CardEffects);
                if (artToggle != null) artToggle.isOn = Get(Plugin.CardArtwork);
                // Rounds the same way Build does, so the slider shows whole percent.
                if (volumeSlider != null && Plugin.SoundVolume != null)
                    volumeSlider.value = Mathf.Round(Plugin.SoundVolume.Value * 100f);
            }
            catch { }
        }
    }
}
