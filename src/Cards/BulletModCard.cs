/*
 * A base for cards whose only bullet change is a single spawned object of type T. SetupCard sets
 * whether copies may stack, replaces the gun's spawn list, then calls the SetupGun hook.
 */
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    public abstract class BulletModCard<T> : ZenCard where T : BulletMod
    {
        public override void SetupCard(
            CardInfo cardInfo, Gun gun, ApplyCardStats cardStats,
            CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = AllowMultiple;
            // This replaces any earlier spawn list with a one-element array.
            gun.objectsToSpawn = new[] { BulletTemplates.Spawn<T>() };
            // This runs last, so a subclass's changes are applied after the spawn list is set.
            SetupGun(gun, statModifiers);
        }

        protected virtual void SetupGun(Gun gun, CharacterStatModifiers stats)
        {
        }

        /// <summary>
        /// By default only one copy is allowed; subclasses override this to stack.
        /// </summary>
        protected virtual bool AllowMultiple => false;
    }
}
