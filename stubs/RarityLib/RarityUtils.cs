// Stand-in for RarityLib: extra card rarities beyond Common/Uncommon/Rare, as new CardInfo.Rarity values.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RarityLib.Utils
{
    public class Rarity
    {
        public string name;
        public float relativeRarity;
        public Color color;
        public Color colorOff;
        public CardInfo.Rarity value;
        public Rarity(string name, float relativeRarity, Color color, Color colorOff, CardInfo.Rarity value)
        { this.name = name; this.relativeRarity = relativeRarity; this.color = color; this.colorOff = colorOff; this.value = value; }
    }

    public static class RarityUtils
    {
        // Index = the CardInfo.Rarity value.
        private static readonly List<Rarity> rarities = new List<Rarity>
        {
            new Rarity("Common", 1f, new Color(0.3f, 0.3f, 0.3f), new Color(0.15f, 0.15f, 0.15f), CardInfo.Rarity.Common),
            new Rarity("Uncommon", 0.4f, new Color(0.2f, 0.6f, 1f), new Color(0.1f, 0.3f, 0.5f), CardInfo.Rarity.Uncommon),
            new Rarity("Rare", 0.1f, new Color(1f, 0.2f, 0.75f), new Color(0.5f, 0.1f, 0.4f), CardInfo.Rarity.Rare),
        };

        public static IReadOnlyList<Rarity> Rarities => rarities;

        // Returns the rarity's value; a name already added returns the existing value.
        public static int AddRarity(string name, float relativeRarity, Color color, Color colorOff)
        {
            var existing = rarities.FirstOrDefault(r => r.name == name);
            if (existing != null) return (int)existing.value;
            var value = (CardInfo.Rarity)rarities.Count;
            rarities.Add(new Rarity(name, relativeRarity, color, colorOff, value));
            return (int)value;
        }

        public static CardInfo.Rarity GetRarity(string rarity)
        {
            var r = rarities.FirstOrDefault(x => x.name == rarity);
            if (r == null) throw new KeyNotFoundException("no rarity named " + rarity);
            return r.value;
        }

        public static Rarity GetRarityData(CardInfo.Rarity rarity)
        {
            int i = (int)rarity;
            if (i < 0 || i >= rarities.Count) throw new KeyNotFoundException("no rarity " + i);
            return rarities[i];
        }
    }
}
