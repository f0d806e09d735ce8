/*
 * Groups ten small perk cards. Seven are ZenCards that set multipliers or added amounts on the
 * card's gun and stat modifiers in SetupCard, and two of those also attach and detach a named
 * vanilla bullet effect through VanillaBullets when the card is added or removed. The other three
 * derive from EffectCard, set their stats in SetupStats and rely on their effect type for
 * behaviour.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

/// <summary>+25 % health.</summary>
public class JuggernogCard : ZenCard
{
    public override void SetupCard(CardInfo cardInfo, Gun gun,
        ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        cardInfo.allowMultiple = true;
        // Health is read as a multiplier, so 1.25 is the +25% line. allowMultiple lets copies
        // stack.
        statModifiers.health = 1.25f;
    }

    protected override string GetTitle() => "Juggernog";

    protected override string GetDescription() => " ";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.DestructiveRed;

    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Health", "+25%"),
    };
}

/// <summary>+25 % move speed.</summary>
public class StaminUpCard : ZenCard
{
    public override void SetupCard(CardInfo cardInfo, Gun gun,
        ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        cardInfo.allowMultiple = true;
        // A movement multiplier of 1.25 gives the +25% shown.
        statModifiers.movementSpeed = 1.25f;
    }

    protected override string GetTitle() => "Stamin-Up";

    protected override string GetDescription() => " ";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.FirepowerYellow;

    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Move speed", "+25%"),
    };
}

/// <summary>25 % faster reload.</summary>
public class SpeedColaCard : ZenCard
{
    public override void SetupCard(CardInfo cardInfo, Gun gun,
        ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        cardInfo.allowMultiple = true;
        // This scales reload time, not speed: 0.75 makes each reload take three quarters as long,
        // shown as -25%.
        gun.reloadTime = 0.75f;
    }

    protected override string GetTitle() => "Speed Cola";

    protected override string GetDescription() => " ";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.PoisonGreen;

    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Reload time", "-25%"),
    };
}

/// <summary>+1 projectile, +10 % spread.</summary>
public class DoubleTapCard : ZenCard
{
    public override void SetupCard(CardInfo cardInfo, Gun gun,
        ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        cardInfo.allowMultiple = true;
        // These are added amounts rather than multipliers, giving one extra projectile and 0.1
        // spread, shown as +1 and +10%.
        gun.numberOfProjectiles = 1;
        gun.spread = 0.1f;
    }

    protected override string GetTitle() => "Double Tap";

    protected override string GetDescription() => " ";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.FirepowerYellow;

    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true,  "Projectiles", "+1"),
        Stat(false, "Spread",      "+10%"),
    };
}

/// <summary>Extra revive at 20 % less health.</summary>
public class QuickReviveCard : EffectCard<QuickRevive>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun,
        ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // Grants one extra respawn, while a health multiplier of 0.8 gives the -20% line.
        statModifiers.respawns = 1;
        statModifiers.health = 0.8f;
    }

    protected override string GetTitle() => "Quick Revive";

    protected override string GetDescription()
        => "Come back weaker: half health, damage and bullet speed until the point ends.";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.ColdBlue;

    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true,  "Revive", "+1"),
        Stat(false, "Health", "-20%"),
    };
}

/// <summary>Explosive bullets, −25 % damage.</summary>
public class MuleKickCard : ZenCard
{
    public override void SetupCard(CardInfo cardInfo, Gun gun,
        ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        cardInfo.allowMultiple = true;
        // A damage multiplier of 0.75 trades against the explosive bullets added in OnAddCard.
        gun.damage = 0.75f;
    }

    public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo,
        CharacterData data, HealthHandler health, Gravity gravity,
        Block block, CharacterStatModifiers characterStats)
    {
        // Attaches the named explosive-bullet effect to this player's gun. OnRemoveCard passes the
        // same string, so the two names must stay identical or the effect will not be detached.
        VanillaBullets.Add(gun, "explosive bullet");
    }

    public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo,
        CharacterData data, HealthHandler health, Gravity gravity,
        Block block, CharacterStatModifiers characterStats)
    {
        VanillaBullets.Remove(gun, "explosive bullet");
    }

    protected override string GetTitle() => "Mule Kick";

    protected override string GetDescription() => " ";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.PoisonGreen;

    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true,  "Bullets", "Explosive"),
        Stat(false, "Damage",  "-25%"),
    };
}

/// <summary>Homing bullets, −25 % projectile speed, damage and reload speed.</summary>
public class DeadshotDaiquiriCard : ZenCard
{
    public override void SetupCard(CardInfo cardInfo, Gun gun,
        ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // Not stackable, so the homing effect added in OnAddCard is paired with a single removal.
        cardInfo.allowMultiple = false;
        gun.projectileSpeed = 0.75f;
        gun.damage = 0.75f;
        // A value of 1.25 lengthens reload time, which the card shows as -25% reload speed.
        gun.reloadTime = 1.25f;
    }

    public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo,
        CharacterData data, HealthHandler health, Gravity gravity,
        Block block, CharacterStatModifiers characterStats)
    {
        // This string must match the one passed to Remove in OnRemoveCard.
        VanillaBullets.Add(gun, "homing");
    }

    public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo,
        CharacterData data, HealthHandler health, Gravity gravity,
        Block block, CharacterStatModifiers characterStats)
    {
        VanillaBullets.Remove(gun, "homing");
    }

    protected override string GetTitle() => "Deadshot Daiquiri";

    protected override string GetDescription() => " ";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.TechWhite;

    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true,  "Bullets",          "Homing"),
        Stat(false, "Projectile speed", "-25%"),
        Stat(false, "Damage",           "-25%"),
        Stat(false, "Reload speed",     "-25%"),
    };
}

/// <summary>Reloading stuns, +0.5 s reload time, −20 % damage.</summary>
public class ElectricCherryCard : EffectCard<ElectricCherry>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun,
        ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        cardInfo.allowMultiple = false;
        // Adds a flat half second on top of reload time, separate from any multiplier, alongside a
        // damage multiplier of 0.8.
        gun.reloadTimeAdd = 0.5f;
        gun.damage = 0.8f;
    }

    protected override string GetTitle() => "Electric Cherry";

    protected override string GetDescription() => " ";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.ColdBlue;

    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true,  "Reload stun", "1s"),
        Stat(false, "Reload time", "+0.5s"),
        Stat(false, "Damage",      "-20%"),
    };
}

/// <summary>Explosive landing, +15 % health, −15 % damage.</summary>
public class PhdFlopperCard : EffectCard<PhdFlopper>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun,
        ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // A health multiplier of 1.15 and a damage multiplier of 0.85 give the +15% and -15%
        // lines.
        statModifiers.health = 1.15f;
        gun.damage = 0.85f;
    }

    protected override string GetTitle() => "PhD Flopper";

    protected override string GetDescription() => " ";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.EvilPurple;

    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true,  "Landing", "Explosive"),
        Stat(true,  "Health",  "+15%"),
        Stat(false, "Damage",  "-15%"),
    };
}

/// <summary>+5 ammo, −15 % reload speed.</summary>
public class VultureAidCard : ZenCard
{
    public override void SetupCard(CardInfo cardInfo, Gun gun,
        ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        cardInfo.allowMultiple = true;
        // Ammo is an added amount (+5), while a reload time of 1.15 stretches reloads, shown as
        // -15% reload speed.
        gun.ammo = 5;
        gun.reloadTime = 1.15f;
    }

    protected override string GetTitle() => "Vulture Aid";

    protected override string GetDescription() => " ";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.NatureBrown;

    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true,  "Ammo",         "+5"),
        Stat(false, "Reload speed", "-15%"),
    };
}
