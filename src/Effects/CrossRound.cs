using HarmonyLib;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects;

public class CrossRound : BulletMod, IStraightShot
{
    protected override void OnBulletStart()
    {
        // A cross copy keeps the arm it was fired along, without gravity.
        if (BulletCopy.Kind(bullet) == BulletCopy.Cross) { move.gravity = 0f; return; }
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
