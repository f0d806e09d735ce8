/*
 * Finds RarityLib's "Epic" rarity by reflection, so nothing breaks when that library is absent.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace EvtaLix.Cards
{
    internal static class EpicRarity
    {
        internal const string Tag = "<color=#e10032>Epic</color>";

        internal static CardInfo.Rarity? Get()
        {
            try
            {
                var m = Type.GetType("RarityLib.Utils.RarityUtils, RarityLib")?.GetMethod("GetRarity", new[] { typeof(string) });
                if (m != null)
                {
                    var r = (CardInfo.Rarity)m.Invoke(null, new object[] { "Epic" });
                    // A result equal to the enum's zero value counts as not found; a missing type
                    // or method, or any exception, also yields null.
                    if (r != default) return r;
                }
            }
            catch { }
            return null;
        }
    }
}
