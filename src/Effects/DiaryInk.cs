using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Leaves a faint purple line where the gun was pointed, so the diary has
    // something to write down
    public class DiaryInk : BulletMod
    {
        protected override void OnBulletStart()
        {
            // Looks on the shooter's children, so shooters without the diary just skip the record.
            var diary = shooter.GetComponentInChildren<BulletHellDiary>();
            // Uses the bullet's starting position and speed, which the diary turns into a line
            // pointing the same way.
            if (diary != null) diary.Record(bullet.transform.position, move.velocity);
        }
    }
}
