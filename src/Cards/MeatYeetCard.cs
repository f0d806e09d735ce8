/*
 * Makes a stackable rare card that rewrites the gun's stats and spawn list. It sets a very large
 * bounce count, reduced bullet gravity and higher damage, and attaches a meat round object to
 * shots. A screen-edge bounce object is appended when one is available.
 */
using System.Collections.Generic;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

/// <summary>
/// +25 % damage, 9999 bounces, lower gravity. Shooting replaces the
/// previous meat.
/// </summary>
public class MeatYeetCard : ZenCard
{
    public override void SetupCard(CardInfo cardInfo, Gun gun,
        ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        cardInfo.allowMultiple = true;

        // A bounce count of 9999 is what the card face presents as "Infinite".
        gun.reflects = 9999;
        gun.gravity = 0.6f;
        gun.damage = 1.25f;

        // The meat round, plus the screen-edge bounce when it is available.
        var objectsToSpawn = new List<ObjectsToSpawn>
        {
            BulletTemplates.Spawn<MeatYeetRound>(),
        };

        // Get may return null, in which case the gun fires with the meat round alone.
        var bounce = VanillaScreenEdge.Get();
        if (bounce != null) objectsToSpawn.Add(bounce);

        // The list is built first so the final array holds one or two entries depending on whether
        // the bounce object was found.
        gun.objectsToSpawn = objectsToSpawn.ToArray();
    }

    protected override string GetTitle() => "Meat Yeet";

    protected override string GetDescription()
        => "Yeet that meat. Shooting replaces old meat with new meat.";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.FirepowerYellow;

    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true,  "Bounces", "Infinite"),
        Stat(true,  "Damage", "+25%"),
        Stat(false, "Wieners", "2 at a time"),
    };
}
