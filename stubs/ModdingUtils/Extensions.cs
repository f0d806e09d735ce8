// Stand-in for ModdingUtils.Extensions: extra data attached to a CardInfo.
using System.Runtime.CompilerServices;

namespace ModdingUtils.Extensions
{
    public class CardInfoAdditionalData
    {
        // False: a reassign (cards given again after a wipe) does not run the card's OnAddCard.
        public bool canBeReassigned = true;
    }

    public static class CardInfoExtension
    {
        private static readonly ConditionalWeakTable<CardInfo, CardInfoAdditionalData> data = new ConditionalWeakTable<CardInfo, CardInfoAdditionalData>();
        public static CardInfoAdditionalData GetAdditionalData(this CardInfo cardInfo) => data.GetOrCreateValue(cardInfo);
    }
}
