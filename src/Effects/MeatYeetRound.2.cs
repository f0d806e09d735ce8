using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using ModdingUtils.MonoBehaviours;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
	/// <summary>
	/// Meat Yeet. Your bullets fly as a hotdog: a sprite follows the round while the round's
	/// own visuals are hidden, and its hit trail is widened to the hotdog's size. Points the
	/// way it's going; a sharp turn gives it a good sideways spin.
	///
	/// Each shooter keeps only a couple of these rounds alive at once (more with Copy Cat);
	/// the oldest is killed when a new one would go over the limit.
	/// </summary>
	public class MeatYeetRound : BulletMod
	{
		public const float HotdogSize = 3.4f; // size of the hotdog sprite
		public const float HitboxScale = 2f;
		public const float MaxLife = 30f;     // hard cap on how long a round may live

		private Transform dog;
		private float angle;
		private float spin; // degrees/second, decays - a direction change kicks it
		private float jiggle;
		private Vector2 lastDir;

		public const float SpinDrag = 2.2f; // exponential decay rate of the direction-change spin

		protected override void OnBulletStart()
		{
			KeepAlive();
			// Rounds are kept per shooter id in oldest-first order.
			if (!current.TryGetValue(shooter.playerID, out var mine))
			{
				mine = new List<MeatYeetRound>();
				current[shooter.playerID] = mine;
			}
			// Clears destroyed entries and this round itself, so a repeated start does not count
			// it twice.
			mine.RemoveAll(m => m == null || m == this);
			// The cap is two live rounds, or four with Copy Cat; the loop kills the oldest until
			// there is room for this one.
			int allowed = (Copies >= 2) ? 4 : 2;
			while (mine.Count >= allowed)
			{
				MeatYeetRound first = mine[0];
				mine.RemoveAt(0);
				if (first != null) first.Kill(); // the oldest round goes first
			}
			mine.Add(this);

			SpriteRenderer meat = ZenSprites.MakeSprite("Zen_Hotdog",
				ZenSprites.Load("Spr_Hotdog.png", HotdogSize), transform.position, Color.white, 15);
			dog = meat.transform;
			dog.SetParent(transform, true);
			HideDefaultVisuals(dog); // show the dog, not the round under it

			// wider hit: the whole dog counts
			RayCastTrail ray = bullet.GetComponentInChildren<RayCastTrail>();
			// This scales the hit trail's width, not the sprite.
			if (ray != null) ray.size *= HitboxScale;

			ZenCleanup.OnReset += Kill; // every round of a level goes at the reset
		}

		protected override void OnBulletUpdate()
		{
			if (dog != null)
			{
				Vector2 v = move.velocity;
				// At almost zero speed the last direction is kept, so the sprite does not flip
				// around at random.
				Vector2 dir = v.sqrMagnitude > 0.01f ? (Vector2)v.normalized : lastDir;
				if (lastDir.sqrMagnitude < 0.0001f) { lastDir = dir; angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg; }

				// a sharp change of direction kicks in a spin, bigger for sharper turns
				if (Vector2.Angle(lastDir, dir) > 35f)
				{
					// The sign of the 2D cross product says which way it turned and sets the spin
					// direction.
					float side = Mathf.Sign(lastDir.x * dir.y - lastDir.y * dir.x);
					if (side == 0f) side = 1f;
					// A 90 degree turn adds 700 + 540 = 1240 degrees per second of spin.
					spin += side * (700f + Vector2.Angle(lastDir, dir) * 6f);
					jiggle = 1f;
				}
				lastDir = dir;

				spin = Mathf.Lerp(spin, 0f, SpinDrag * Time.deltaTime);
				angle += spin * Time.deltaTime;
				// Under 120 degrees per second the sprite is pulled back toward the direction of
				// travel at up to 360 degrees per second.
				if (Mathf.Abs(spin) < 120f) // catch up with the path when the twirl has run down
				{
					float target = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
					angle = Mathf.MoveTowardsAngle(angle, target, 360f * Time.deltaTime);
				}
				jiggle = Mathf.MoveTowards(jiggle, 0f, Time.deltaTime * 1.6f);
				float wobble = Mathf.Sin(age * 38f) * 0.35f * jiggle;

				dog.position = bullet.transform.position;
				dog.rotation = Quaternion.Euler(0f, 0f, angle);
				dog.localScale = new Vector3(1f + wobble, 1f - wobble * 0.8f, 1f);
			}
			// safety net: a round never outlives its shooter, nor MaxLife.
			if (shooter == null || shooter.data.dead || age > MaxLife) Kill();
		}

		private void OnDestroy()
		{
			ZenCleanup.OnReset -= Kill;
			// The entry is removed on destroy as well, so the per-shooter count stays right
			// however the round ends.
			if (shooter != null && current.TryGetValue(shooter.playerID, out var mine)) mine.Remove(this);
		}

		private static readonly Dictionary<int, List<MeatYeetRound>> current = new Dictionary<int, List<MeatYeetRound>>();
	}
}
