using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
	/// <summary>
	/// Stalker Round. Flies normally for a moment, then freezes in mid-air and stares with a
	/// blinking eye, then relaunches faster at an enemy. With Copy Cat it stops to stare once
	/// more along the way.
	/// </summary>
	public class StalkerRound : BulletMod
	{
		public const float StalkAfter = 0.6f;       // seconds of flight before it stops
		public const float StalkDistance = 9f;      // or this much distance flown
		public const float StareTime = 1f;
		public const float RelaunchSpeedMult = 1.3f;
		public const float LifeAfterRelaunch = 2.5f;

		private enum Phase
		{
			Flying,
			Staring,
			Hunting,
		}

		private Phase phase;
		private Vector3 freezeAt;
		private float phaseTime;
		private SpriteRenderer eye;
		private float flown;
		private int relaunches;

		protected override void OnBulletStart()
		{
			KeepAlive();
		}

		protected override void OnBulletUpdate()
		{
			phaseTime += Time.deltaTime;
			if (shooter == null) { Kill(); return; }

			// Distance is only counted while flying, so either the time or the distance limit
			// starts the stare.
			if (phase == Phase.Flying) flown += move.velocity.magnitude * Time.deltaTime;

			if (phase == Phase.Flying && (phaseTime >= StalkAfter || flown >= StalkDistance))
			{
				phase = Phase.Staring;
				phaseTime = 0f;
				freezeAt = bullet.transform.position;
				eye = ZenSprites.MakeSprite("Zen_StalkerEye", ZenSprites.Load("Spr_Eye.png", 0.6f), freezeAt, Color.white, 16);
				eye.transform.SetParent(transform, true);
				return;
			}

			if (phase == Phase.Staring)
			{
				if (eye != null)
					eye.color = new Color(1f, 1f, 1f, Mathf.Repeat(phaseTime * 6f, 1f) > 0.2f ? 1f : 0.3f);

				if (phaseTime >= StareTime)
				{
					Player target = null;
					// Takes the first enemy the search returns within 60 units; if there is none
					// the round is killed, not left hanging.
					foreach (Player enemy in ZenUtil.Enemies(shooter, freezeAt, 60f))
					{
						target = enemy;
						break;
					}
					if (target == null) { Kill(); return; }

					phase = Phase.Hunting;
					phaseTime = 0f;
					if (eye != null) Destroy(eye.gameObject);
					Vector3 dir = (target.transform.position - freezeAt).normalized;
					// Relaunch speed comes from the starting speed, not the current one, which is
					// zero while it stares.
					move.velocity = dir * startSpeed * RelaunchSpeedMult;
					ZenFx.Burst(freezeAt, new Color(1f, 0.2f, 0.2f, 0.8f), 0.2f, 1.4f, 0.2f);
				}
				return;
			}

			if (phase == Phase.Hunting && phaseTime >= LifeAfterRelaunch) { Kill(); return; }

			// Copy Cat: one more, shorter stare on the way
			if (phase == Phase.Hunting && Copies >= 2 && relaunches < 1 && phaseTime >= 0.45f)
			{
				relaunches++;
				phase = Phase.Staring;
				// phaseTime starts at 0.5, so the second stare lasts half of StareTime.
				phaseTime = 0.5f;
				freezeAt = bullet.transform.position;
				eye = ZenSprites.MakeSprite("Zen_StalkerEye", ZenSprites.Load("Spr_Eye.png", 0.6f), freezeAt, Color.white, 16);
				eye.transform.SetParent(transform, true);
			}
		}

		/// <summary>
		/// This runs in LateUpdate so the freeze wins over any movement applied earlier in the
		/// frame.
		/// </summary>
		private void LateUpdate()
		{
			if (!Live || phase != Phase.Staring || bullet == null) return;
			// hold it in place while it stares
			bullet.transform.position = freezeAt;
			move.velocity = Vector3.zero;
		}
	}
}
