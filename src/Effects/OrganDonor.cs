/*
 * When the player holding this effect dies, Donate spawns one DonorRegen object for each teammate
 * returned by ZenUtil.Teammates. Each DonorRegen heals its teammate every frame until its time
 * runs out or the teammate is gone or inactive, and then it destroys itself.
 */
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class OrganDonor : StackingEffect
    {
        public const float RegenPerSecond = 0.2f;   // fraction of max health per second
        public const float Duration = 5f;

        private Player player;
        /// <summary>
        /// The handler is removed in OnDestroy so that a destroyed effect stays off the death
        /// event.
        /// </summary>
        private void Start() { player = GetComponentInParent<Player>(); DeathWatch.OnDied += Donate; }
        private void OnDestroy() { DeathWatch.OnDied -= Donate; }

        // When the holder dies, every living teammate regenerates for Duration.
        private void Donate(Player victim, Vector2 where, Player killer)
        {
            // Every instance hears every death, so it reacts only to its own holder and does
            // nothing once retired.
            if (Retired || victim == null || victim != player) return;
            foreach (Player mate in ZenUtil.Teammates(victim))
            {
                var go = new GameObject("Zen_DonorRegen");
                // The regen object is parented under ZenSprites.Root rather than the dead holder.
                go.transform.SetParent(ZenSprites.Root, false);
                go.AddComponent<DonorRegen>().Init(mate, Duration);
            }
        }
    }

    /// <summary>
    /// Heals a player over time.
    /// </summary>
    public class DonorRegen : MonoBehaviour
    {
        private Player mate;
        /// <summary>
        /// This default applies only if Init is never called.
        /// </summary>
        private float left = OrganDonor.Duration;
        private float sparkle;

        public void Init(Player p, float duration)
        {
            this.mate = p;
            this.left = duration;
        }

        private void Update()
        {
            if (this.mate == null || this.left <= 0f || !ZenUtil.IsActive(this.mate))
            {
                Destroy(this.gameObject);
                return;
            }

            this.left -= Time.deltaTime;
            // The heal is scaled by deltaTime, so with maxHealth 100 a teammate gains 20 health
            // per second, or 100 over the 5 seconds.
            this.mate.data.healthHandler.Heal(this.mate.data.maxHealth * OrganDonor.RegenPerSecond * Time.deltaTime);

            this.sparkle -= Time.deltaTime;
            if (this.sparkle <= 0f)
            {
                // Because sparkle starts at zero, the first frame puffs at once, and after that
                // about four puffs follow each second.
                this.sparkle = 0.25f;
                ZenFx.Puff(
                    this.mate.transform.position + Vector3.up * 0.5f,
                    new Color(0.4f, 1f, 0.5f, 0.6f), 2, 2f);
            }
        }
    }
}
