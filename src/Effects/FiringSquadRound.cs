using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Each shot joins the shooter's formation and is placed in it once, on
    // its first update.
    public class FiringSquadRound : BulletMod
    {
        protected override void OnBulletStart()
        {
            // Joining happens at start, so the formation has its shots before the first arrange.
            Formation.Join(shooter, bullet);
        }

        protected override void OnBulletUpdate()
        {
            Formation.Arrange(bullet);
            enabled = false;        // placed once
        }
    }
}
