using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
	/// <summary>
	/// Boomerang Round. Sits on a bullet:
	///
	///  - goes out for a short while, then turns around and flies straight back to the shooter;
	///  - reaching the shooter removes it.
	///
	/// The bullet is driven by its MoveTransform, and its built-in timed removal is switched
	/// off so it lasts until we're done.
	/// </summary>
	public class BoomerangRound : MonoBehaviour
	{
		// ----------------------------------------------------------------- tunables
		public const float OutTime = 0.4f; // how long it flies away before turning back
		public const float TurnStrength = 5.0f; // how snappily it swings around to face home. Higher = tighter loop.
		public const float CatchRadius = 1.6f; // within this distance of the shooter it's caught and removed
		public const float MaxLife = 4f;       // hard cap so it can never hang around forever

		private MoveTransform move;
		private Player shooter;
		private float age;
		private float speed;
		private bool removed;
		private int trips = 1;

		/// <summary>
		/// Start returns early when the component has no parent, so an unattached copy such as the
		/// template leaves move null and Update does nothing.
		/// </summary>
		private void Start()
		{
			// Several copies can end up on one bullet; only the first one does anything.
			if (transform.parent == null) return;
			move = GetComponentInParent<MoveTransform>();
			var attack = GetComponentInParent<SpawnedAttack>();
			shooter = attack != null ? attack.spawner : null;
			if (shooter == null)
			{
				var proj = GetComponentInParent<ProjectileHit>();
				if (proj != null) shooter = proj.ownPlayer;
			}
			if (move == null || shooter == null) { move = null; return; }

			// Every copy on the bullet finds the same array, so only the copy at index zero keeps
			// running; the rest clear move and stay idle.
			var mine = move.transform.root.GetComponentsInChildren<BoomerangRound>(true);
			if (mine.Length > 1 && mine[0] != this) { move = null; return; }

			// Copy Cat: two of us on one bullet means it makes a second trip.
			trips = Mathf.Max(1, mine.Length) >= 2 ? 2 : 1;

			// Floor of 20 so a bullet that starts slow or still can still make it home; the
			// homeward leg holds this speed.
			speed = Mathf.Max(20f, move.velocity.magnitude);
			// keep the bullet's own timer from removing it on the way back.
			var rac = GetComponentInParent<RemoveAfterSeconds>();
			// Without this the bullet's own timer could remove it before it comes back; MaxLife is
			// then the only time limit.
			if (rac != null) rac.enabled = false;
		}

		private void Update()
		{
			if (move == null || removed) return;
			age += Time.deltaTime;
			// A missing shooter or an age past MaxLife removes the bullet, so it always ends
			// within about 4 seconds.
			if (shooter == null || age > MaxLife) { Remove(); return; }

			// Outward leg: keep going in the direction it left the gun.
			if (age < OutTime) return;

			// Homeward leg: steer the velocity towards the shooter, keeping the speed.
			Vector3 toHome = shooter.transform.position - move.transform.position;
			Vector3 want = toHome.normalized * speed;
			// With TurnStrength 5 at 60 fps each frame moves about 8% of the way to the wanted
			// velocity, so it turns in an arc, not a snap.
			move.velocity = Vector3.Lerp(move.velocity, want, Mathf.Clamp01(TurnStrength * Time.deltaTime));

			if (toHome.magnitude <= CatchRadius)
			{
				// Copy Cat twists the return stroke too: once it's home it swings back out again.
				if (trips > 1)
				{
					trips--;
					// Setting age back to zero starts a new outward leg of OutTime before it
					// steers home again.
					age = 0f;
					move.velocity = ZenUtil.AimDirection(shooter) * speed;
					return;
				}
				Remove();
			}
		}

		private void Remove()
		{
			if (removed) return;
			removed = true;
			// take the whole bullet out, not just this component: the ProjectileHit/round effects
			// would otherwise have it hit again or keep its trail alive at the shooter.
			GameObject bullet = (move != null) ? move.transform.root.gameObject : transform.root.gameObject;
			// Only the shooter's client removes the bullet, so it is destroyed once and not by
			// every player.
			if (shooter == null || ZenUtil.IsMine(shooter))
			{
				// A networked bullet must go through PhotonNetwork.Destroy; a local or offline one
				// is destroyed directly.
				if (Photon.Pun.PhotonNetwork.OfflineMode || bullet.GetComponent<Photon.Pun.PhotonView>() == null) Destroy(bullet);
				else Photon.Pun.PhotonNetwork.Destroy(bullet);
			}
		}
	}

    /// <summary>
	/// A hidden, persistent object carrying a BoomerangRound, used as a template.
	/// </summary>
	internal static class BoomerangTemplate
	{
		private static GameObject template;

		public static GameObject Get()
		{
			if (template != null) return template;
			// The template is made once and then reused; it is parked far off screen and kept
			// across scene loads.
			template = new GameObject("Zen_BoomerangRound", typeof(BoomerangRound));
			Object.DontDestroyOnLoad(template);
			template.transform.position = new Vector3(0f, 100000f, 0f);
			return template;
		}
	}
}
