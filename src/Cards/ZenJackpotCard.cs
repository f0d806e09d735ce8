using System.Linq;
using UnboundLib;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Cards;

// Like Golden Ticket, but only gives you Legendaries from Zen Card. Stacks
public class ZenJackpotCard : ZenCard
{
    public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // Can be taken more than once
        cardInfo.allowMultiple = true;
        // Pairs with the IsReAdd check in OnAddCard.
        AllowReAdd(cardInfo);
    }

    // Picking it up hands you a random Legendary from Zen Card
    public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
    {
        // The gift runs only when this is not a re-add, so one pick hands out one card.
        if (IsReAdd()) return;
        // Null falls back to Rare, as in Golden Ticket.
        CardInfo.Rarity? legendary = Effects.LegendaryGift.Legendary();
        // Unlike Golden Ticket, self-exclusion applies in both branches. Only Evtalix match.
        CardGifts.Give(player, 1, (CardInfo c) => CardGifts.IsZen(c) &&
            c.GetComponent<ZenJackpotCard>() == null &&
            (legendary.HasValue ? c.rarity == legendary.Value : c.rarity == CardInfo.Rarity.Rare));
    }

    protected override string GetTitle() => "Zen Jackpot";
    protected override string GetDescription() => "Gives you a random <color=#FFF885>Legendary</color> from Zen Card";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
    protected override CardInfoStat[] GetStats() =>
    [
        Stat(true, "<color=#FFF885>Legendary</color>", "+1"),
    ];
}
