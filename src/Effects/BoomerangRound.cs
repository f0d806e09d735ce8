using Photon.Pun;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Rides along on a bullet: once the shot has flown out for a moment it starts homing on the
    /// shooter. With more than one copy on the shot it makes the trip twice, so reaching the shooter
    /// the first time sends it back out, aimed where they aim at that instant.
    ///
    /// The turn rides in MoveTransform's velocity, and where the shooter stands is read fresh every
    /// frame, so the round tracks them as they move.
    /// </summary>
    public class BoomerangRound : MonoBehaviour
    {
        /// <summary>Carry before turning.</summary>
        public const float OutTime = 0.4f;
        /// <summary>How quickly the round lets go of its old heading and leans into the homing one.</summary>
        public const float TurnStrength = 5f;
        /// <summary>Within this of the shooter the return trip counts as met.</summary>
        public const float CatchRadius = 1.6f;
        /// <summary>Given up on after this.</summary>
        public const float MaxLife = 4f;

        private MoveTransform move;
        private Player shooter;
        private float age;
        private float speed;
        private int trips = 1;
        private bool removed;

        private void Start()
        {
            // An unparented instance does nothing, move stays null, and Update returns at once.
            // The BoomerangTemplate object is one such instance.
            if (transform.parent == null)
            {
                return;
            }
            move = GetComponentInParent<MoveTransform>();
            SpawnedAttack attack = GetComponentInParent<SpawnedAttack>();
            shooter = attack != null ? attack.spawner : null;
            if (shooter == null)
            {
                // If SpawnedAttack names no shooter, the projectile's own player is used instead.
                ProjectileHit hit = GetComponentInParent<ProjectileHit>();
                if (hit != null)
                {
                    shooter = hit.ownPlayer;
                }
            }
            if (move == null || shooter == null)
            {
                // Clearing move turns Update into a no-op for this instance.
                move = null;
                return;
            }
            // Only the first BoomerangRound on a shot steers it; further copies grant the second trip.
            var all = move.transform.root.GetComponentsInChildren<BoomerangRound>(true);
            if (all.Length > 1 && all[0] != this)
            {
                move = null;
                return;
            }
            trips = Mathf.Max(1, all.Length) >= 2 ? 2 : 1;
            // The speed floor of 20 lets a slow shot still make it back.
            speed = Mathf.Max(20f, move.velocity.magnitude);
            // The shot's own removal timer is switched off; MaxLife bounds it instead.
            var removeAfter = GetComponentInParent<RemoveAfterSeconds>();
            if (removeAfter != null)
            {
                removeAfter.enabled = false;
            }
        }

        private void Update()
        {
            if (move == null || removed)
            {
                return;
            }
            age += Time.deltaTime;
            // Steering goes through MoveTransform alone; the transform is left to it to place.
            if (shooter == null || age > MaxLife)
            {
                Remove();
                return;
            }
            if (age < OutTime)
            {
                return;
            }
            Vector3 toMe = shooter.transform.position - move.transform.position;
            Vector3 wanted = toMe.normalized * speed;
            // The lerp factor is clamped to 1. At 60 fps it closes about 5/60, roughly 8%, of the
            // heading gap each frame; a frame of 0.2 s or longer snaps straight to the homing
            // heading.
            move.velocity = Vector3.Lerp(move.velocity, wanted, Mathf.Clamp01(TurnStrength * Time.deltaTime));
            if (toMe.magnitude <= CatchRadius)
            {
                if (trips > 1)
                {
                    trips--;
                    // Resetting age restarts both the OutTime carry and the MaxLife limit for the
                    // second trip.
                    age = 0f;
                    // The second trip leaves heading at wherever they are aiming right now.
                    move.velocity = ZenUtil.AimDirection(shooter) * speed;
                    return;
                }
                Remove();
            }
        }

        /// <summary>
        /// Ends the shot. The owner destroys it, across the network when it carries a PhotonView.
        /// </summary>
        private void Remove()
        {
            if (removed)
            {
                return;
            }
            // The flag is set on every client. Clients that don't own the shot stop steering and
            // wait for the owner's destroy to arrive.
            removed = true;
            GameObject shot = move != null ? move.transform.root.gameObject : transform.root.gameObject;
            // Deactivated at once, so the shot hits nothing more before the destroy takes effect.
            shot.SetActive(false);
            // When the shooter is gone, each client destroys its own copy of the shot.
            if (shooter == null || ZenUtil.IsMine(shooter))
            {
                if (PhotonNetwork.OfflineMode || shot.GetComponent<PhotonView>() == null)
                {
                    Destroy(shot);
                }
                else
                {
                    PhotonNetwork.Destroy(shot);
                }
            }
        }
    }
}
