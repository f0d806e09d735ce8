/*
 * Finds an "Exotic" rarity in the optional RarityLib assembly by reflection and uses it in two
 * cards. ExoticRarity.Get returns that rarity or null, and both cards call it when added and fall
 * back to Rare when it is null. Exotic Gem hands the rarity to Mulligan.Add, while Contraband asks
 * CardGifts.Give for one card of that rarity that is not itself. Both are marked stackable and
 * skip their effect when IsReAdd is true.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;
using EvtaLix.Util;

namespace EvtaLix.Cards;

internal static class ExoticRarity
{
  /// <summary>
  /// Every failure ends as null: a missing type or GetRarity(string) method, or an exception or bad
  /// cast during the call. A result equal to the zero Rarity value is also treated as not found, so
  /// callers can fall back with ??.
  /// </summary>
  internal static Rarity? Get()
  {
    try
    {
      // Type.GetType returns null rather than throwing when the named assembly is not loaded, and
      // the ?. then leaves method null.
      var type = System.Type.GetType("RarityLib.Utils.RarityUtils, RarityLib");
      var method = type?.GetMethod("GetRarity", [typeof(string)]);
      if (method == null)
        return null;
      var r = (Rarity)method.Invoke(null, ["Exotic"]);
      return r != 0 ? r : null;
    }
    catch { return null; }
  }
}

public class ExoticGemCard : ZenCard
{
  public override void SetupCard(
    CardInfo cardInfo,
    Gun gun,
    ApplyCardStats cardStats,
    CharacterStatModifiers statModifiers,
    Block block
  )
  {
    cardInfo.allowMultiple = true;
    AllowReAdd(cardInfo);
  }

  public override void OnAddCard(
    Player player,
    Gun gun,
    GunAmmo gunAmmo,
    CharacterData data,
    HealthHandler health,
    Gravity gravity,
    Block block,
    CharacterStatModifiers characterStats
  )
  {
    if (IsReAdd())
      return;
    Mulligan.Add(player, ExoticRarity.Get() ?? Rarity.Rare);
  }

  // Z

  protected override string GetTitle() => "Exotic Gem";
  protected override string GetDescription() =>
    "Shuffle the deck. Your new hand is nothing but <color=#1e00ff>Exotic</color> cards.";
  protected override Rarity GetRarity() => Rarity.Rare;
  protected override CardThemeColor.CardThemeColorType GetTheme() =>
    CardThemeColor.CardThemeColorType.ColdBlue;
  protected override CardInfoStat[] GetStats() =>
  [
    Stat(true, "Shuffle", "<color=#1e00ff>Exotic</color>")
  ];
}

public class ContrabandCard : ZenCard
{
  public override void SetupCard(
    CardInfo cardInfo,
    Gun gun,
    ApplyCardStats cardStats,
    CharacterStatModifiers statModifiers,
    Block block
  )
  {
    cardInfo.allowMultiple = true;
    AllowReAdd(cardInfo);
  }

  public override void OnAddCard(
    Player player,
    Gun gun,
    GunAmmo gunAmmo,
    CharacterData data,
    HealthHandler health,
    Gravity gravity,
    Block block,
    CharacterStatModifiers characterStats
  )
  {
    if (IsReAdd())
      return;
    var exotic = ExoticRarity.Get();
    if (!exotic.HasValue)
      Debug.LogWarning("[EvtaLix] Contraband: Exotic rarity not found, giving a Rare instead.");
    // exotic is computed once before the call, so the filter lambda compares against a fixed
    // value. Excluding cards that carry a ContrabandCard component keeps the gift from being this
    // card.
    CardGifts.Give(
      player,
      1,
      c => c.GetComponent<ContrabandCard>() == null && (exotic.HasValue ? c.rarity == exotic.Value : c.rarity == Rarity.Rare),
      "Contraband"
    );
  }

  // Z

  protected override string GetTitle() => "Contraband";
  protected override string GetDescription() =>
    "Smuggle in a random <color=#1e00ff>Exotic</color> card.";
  protected override Rarity GetRarity() => Rarity.Rare;
  protected override CardThemeColor.CardThemeColorType GetTheme() =>
    CardThemeColor.CardThemeColorType.EvilPurple;
  protected override CardInfoStat[] GetStats() =>
  [
    Stat(true, "<color=#1e00ff>Exotic</color>", "+1")
  ];
}
