using UnityEngine;
using UnboundLib;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
	/// <summary>
	/// Spite. When you die, your body bursts into crimson energy bolts - three per stack -
	/// fanned out at whoever killed you (or the nearest enemy), with damage based on your own
	/// gun. Each bolt homes in on the target so it can't slip past.
	/// </summary>
	public class Spite : StackingEffect
	{
		public const int Shots = 3;
		public const float Speed = 22f;
		public const float DamageFactor = 0.5f; // of your gun's damage

		internal static readonly Color Red = new Color(1f, 0.25f, 0.2f, 1f);
    }

    /// <summary>
	/// Wires Spite to the death and carries out the bounty. Hooks DeathWatch; the victim's
	/// game decides, and an RPC reproduces the explosion and the shots everywhere.
	/// </summary>
	public static class DeathCards
	{
		public static void Register()
		{
			DeathWatch.OnDied += OnDied;
		}

		private static T Find<T>(Player p) where T : Component
		{
			T[] found = p.GetComponentsInChildren<T>(true);
			return (found.Length > 0) ? found[0] : null;
		}

		private static void OnDied(Player victim, Vector2 where, Player killer)
		{
			// Only the victim's client sends the RPC, so the bolts are fired once for all players.
			if (!ZenUtil.IsMine(victim)) return;   // the victim's game decides (HP/holder are synced anyway)

			Spite spite = Find<Spite>(victim);
			if (spite != null)
			{
				// A killer on the same team or no longer active is not used; the first enemy near
				// the body is targeted instead.
				Player target = (killer != null && killer.teamID != victim.teamID && ZenUtil.IsActive(killer)) ? killer : null;
				if (target == null)
				{
					foreach (Player enemy in ZenUtil.Enemies(victim, where, 100f))
					{
						target = enemy;
						break;
					}
				}
				if (target != null)
				{
					// base 55 * your own gun's projectile damage * 0.5, capped
					var killerGun = victim.data.weaponHandler.gun;
					// Example: gun damage 1 with multiplier 1 gives 55 × 0.5 = 27.5, clamped to
					// between 8 and 120.
					float damage = Mathf.Clamp(55f * killerGun.damage * killerGun.bulletDamageMultiplier * Spite.DamageFactor, 8f, 120f);
					int bolts = Spite.Shots * spite.Stacks;
					NetworkingManager.RPC(typeof(DeathCards), nameof(RPCA_Spite), victim.playerID, where.x, where.y, target.playerID, bolts, damage);
				}
			}
		}

		[UnboundRPC]
		private static void RPCA_Spite(int victimId, float x, float y, int targetId, int shots, float damage)
		{
			Player victim = ZenUtil.GetPlayer(victimId);
			Player target = ZenUtil.GetPlayer(targetId);
			if (victim == null || target == null) return;
			Vector2 from = new Vector2(x, y);
			Vector2 toTarget = ((Vector2)target.transform.position - from).normalized;

			// a flash where the body was
			ZenFx.Burst(from, Spite.Red, 0.4f, 3f, 0.4f);

			for (int i = 0; i < shots; i++)
			{
				// Bolts spread 9 degrees apart around the aim line, e.g. three bolts at -9, 0 and
				// +9 degrees.
				float fan = (i - (shots - 1) / 2f) * 9f * Mathf.Deg2Rad;
				Vector2 dir = new Vector2(
					toTarget.x * Mathf.Cos(fan) - toTarget.y * Mathf.Sin(fan),
					toTarget.x * Mathf.Sin(fan) + toTarget.y * Mathf.Cos(fan));
				ZenBolt bolt = ZenBolt.Fire(victim, from, dir * Spite.Speed, damage, Spite.Red, 0.45f);
				bolt.homeOn = target;   // be sure of it
				bolt.homing = 2.5f;
				bolt.life = 5f;
			}
		}
	}
}
