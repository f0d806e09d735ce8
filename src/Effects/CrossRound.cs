using HarmonyLib;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects;

public class CrossRound : BulletMod, IStraightShot
{
    protected override void OnBulletStart()
    {
        Formation.Join(shooter, bullet);
    }

    protected override void OnBulletUpdate()
    {
        // The formation is arranged once, on the first update. Disabling afterward stops it from
        // repositioning the bullet again.
        Formation.Arrange(bullet);
        enabled = false;
    }
}
