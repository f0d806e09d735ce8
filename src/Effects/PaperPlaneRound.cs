/*
 * Turns a bullet into a slow, gravity-free plane. OnBulletStart sets its heading, speed and sprite
 * once, and OnBulletUpdate then rebuilds the velocity from heading and speed every frame. From
 * StraightTime on, the heading either spins through a loop or steers towards an enemy.
 */
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
	/// <summary>
	/// Paper Plane Round. A slow, weightless plane that flies straight from the crosshair for
	/// a moment, then steers towards the nearest enemy, looping the loop every so often.
	/// Copy Cat makes it turn tighter and hit harder.
	/// </summary>
	public class PaperPlaneRound : BulletMod
	{
		public const float SpeedMult = 0.55f;
		public const float TurnRate = 110f;      // degrees/second towards the target
		public const float LoopEvery = 1.3f;
		public const float LoopDuration = 0.45f;
		public const float Life = 5f;
		public const float Size = 0.9f;
		public const float StraightTime = 0.45f;

		private float heading;
		private float speed;
		private Transform plane;
		private float turnRate = TurnRate;

		protected override void OnBulletStart()
		{
			KeepAlive();
			Vector2 dir = CrosshairDirection();
			SnapToLine(dir);
			heading = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
			// Speed is fixed here and never changes afterwards, since every frame's velocity is
			// rebuilt from it.
			speed = startSpeed * SpeedMult;
			move.gravity = 0f;

			SpriteRenderer sprite = ZenSprites.MakeSprite("Zen_PaperPlane",
				ZenSprites.Load("Spr_PaperPlane.png", Size), transform.position, Color.white, 15);
			plane = sprite.transform;
			plane.SetParent(transform, true);
			HideDefaultVisuals(plane);

			if (Copies >= 2)
			{
				turnRate = 198f;
				ProjectileHit hit = bullet.GetComponentInChildren<ProjectileHit>();
				if (hit != null) hit.damage *= 1.2f;
			}
		}

		protected override void OnBulletUpdate()
		{
			if (shooter == null || age > Life) { Kill(); return; }

			float loop = Mathf.Repeat(age, LoopEvery);
			if (age >= StraightTime)
			{
				// During the last 0.45 s of each 1.3 s cycle (loop above 0.85), the heading turns
				// at 800°/s. That is 800 × 0.45 = 360°, one full loop. The first loop runs from
				// age 0.85 to 1.3.
				if (loop > LoopEvery - LoopDuration)
				{
					heading += 800f * Time.deltaTime;
				}
				else
				{
					Player target = null;
					// Takes the first enemy Enemies yields within 30 units. With none, the heading
					// stays as it is.
					foreach (Player enemy in ZenUtil.Enemies(shooter, bullet.transform.position, 30f))
					{
						target = enemy;
						break;
					}
					if (target != null)
					{
						Vector2 toTarget = target.transform.position - bullet.transform.position;
						float want = Mathf.Atan2(toTarget.y, toTarget.x) * Mathf.Rad2Deg;
						heading = Mathf.MoveTowardsAngle(heading, want, turnRate * Time.deltaTime);
					}
				}
			}

			float rad = heading * Mathf.Deg2Rad;
			// Overwrites the round's velocity every frame, so no other change to the velocity
			// carries over.
			move.velocity = new Vector3(Mathf.Cos(rad), Mathf.Sin(rad), 0f) * speed;
			if (plane != null)
			{
				plane.position = bullet.transform.position;
				plane.rotation = Quaternion.Euler(0f, 0f, heading);
			}
		}
	}
}
