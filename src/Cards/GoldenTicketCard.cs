/*
 * Golden Ticket card: a stackable Rare card. On add, it gifts one card of the rarity returned by
 * LegendaryGift.Legendary(), or a Rare card when that call returns null. Like the other gifting
 * cards, OnAddCard returns early when IsReAdd() is true.
 */
using Photon.Pun;
using UnboundLib;
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Gives a random Legendary card. Stacks, so you can run multiple copies
public class GoldenTicketCard : ZenCard
{
    public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // Can be taken more than once
        cardInfo.allowMultiple = true;
        AllowReAdd(cardInfo);
    }

    // Picking it up hands you a random Legendary
    public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
    {
        if (IsReAdd()) return;
        // The rarity is read once, before the gift call. The filter lambda captures this value, so
        // every candidate card is tested against the same rarity.
        CardInfo.Rarity? legendary = LegendaryGift.Legendary();
        // Only the Rare fallback excludes GoldenTicketCard, because that is the branch whose
        // rarity matches this card's own.
        CardGifts.Give(player, 1, (CardInfo c) => legendary.HasValue ?
            c.rarity == legendary.Value :
            c.rarity == CardInfo.Rarity.Rare && c.GetComponent<GoldenTicketCard>() == null);
    }

    protected override string GetTitle() => "Golden Ticket";
    protected override string GetDescription() => "Gives you a random <color=#FFF885>Legendary</color> card";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    protected override CardInfoStat[] GetStats() =>
    [
        Stat(true, "<color=#FFF885>Legendary</color>", "+1"),
    ];
}
