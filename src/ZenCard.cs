/*
 * Base for the mod's cards. It picks card art by a naming rule, reports the mod name and leaves
 * the add and remove hooks empty for subclasses. It also offers helpers for an optional extra
 * rarity and for stat lines.
 */
using System.Reflection;
using UnboundLib.Cards;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix
{
    public abstract class ZenCard : CustomCard
    {
        /// <summary>File name of the card art. Override to share art between cards.</summary>
        protected virtual string ArtName => "Card_" + GetType().Name.Replace("Card", "") + ".png";

        protected override GameObject GetCardArt() => CardArt.Load(ArtName);

        public override string GetModName() => "Zen";

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
        }

        /// <summary>Looks up a RarityLib rarity by name.
        /// Resolved at runtime so the mod still loads without RarityLib installed.</summary>
        protected static CardInfo.Rarity ExtraRarity(string name, CardInfo.Rarity fallback)
        {
            try
            {
                // Type.GetType returns null when the assembly isn't loaded, so the
                // null-conditional lookups fall through to the fallback.
                var t = System.Type.GetType("RarityLib.Utils.RarityUtils, RarityLib");
                var m = t?.GetMethod("GetRarity", new[] { typeof(string) });
                if (m != null) return (CardInfo.Rarity)m.Invoke(null, new object[] { name });
            }
            catch { }
            return fallback;
        }

        protected static CardInfoStat Stat(bool positive, string stat, string amount) => new CardInfoStat()
        {
            positive = positive,
            stat = stat,
            amount = amount,
            simepleAmount = CardInfoStat.SimpleAmount.notAssigned
        };
    }
}
