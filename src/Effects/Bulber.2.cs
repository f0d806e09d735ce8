using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
	/// <summary>
	/// Bulber. Press the key while standing on ground and it rips a boulder out from under
	/// your feet, lifts it above you and flings it at your crosshair - twice the size with two
	/// stacks.
	///
	/// Two parts: the boulder flight itself (BoulderProjectile, flown the same way by everyone)
	/// and the enemy who gets hit by it flinging away - that's an impulse on their player,
	/// sent as an RPC so it reaches every client.
	/// </summary>
	public class Bulber : KeyAbility
	{
		public const float CooldownSeconds = 5f;
		public const float Damage = 40f;
		public const float Knockback = 300f;
		public const float KnockUp = 70f;
		public const float Speed = 30f;
		public const float Gravity = 10f;
		public const float RiseTime = 0.35f;
		public const float Size = 4.2f;
		public const float MaxGroundDistance = 3f;

		protected override float BaseCooldown { get { return CooldownSeconds; } }
		protected override Color PipColor { get { return new Color(0.75f, 0.6f, 0.45f, 1f); } }
		protected override KeyCode Key { get { return Plugin.BulberKey.Value; } }

		internal static readonly Color Dirt = new Color(0.55f, 0.4f, 0.25f, 1f);

		protected override bool OnActivateOwner()
		{
			// lift the ground right under the feet; nothing happens if there's none close by
			RaycastHit2D ground = Physics2D.Raycast(player.transform.position, Vector2.down, MaxGroundDistance, ZenUtil.GroundMask);
			// Returning false means no activation when there is no ground within MaxGroundDistance
			// below the player.
			if (ground.collider == null) return false;
			Vector2 aim = ZenUtil.AimPoint(player);
			float size = Size * (Stacks >= 2 ? 2f : 1f);
			// Only the owner sends the ground point, aim and size, so every client builds the same
			// boulder from the same numbers.
			NetworkingManager.RPC(typeof(Bulber), nameof(RPCA_Rip), player.playerID, ground.point.x, ground.point.y, aim.x, aim.y, size);
			return true;
		}

		[UnboundRPC]
		private static void RPCA_Rip(int ownerId, float gx, float gy, float tx, float ty, float size)
		{
			Player owner = ZenUtil.GetPlayer(ownerId);
			if (owner == null) return;
			Vector2 ground = new Vector2(gx, gy);
			SpriteRenderer boulder = ZenSprites.MakeSprite("Zen_Boulder",
				ZenSprites.Load("Spr_Boulder.png", size), ground, Color.white, 14);
			boulder.gameObject.AddComponent<BoulderProjectile>().Init(owner, ground, new Vector2(tx, ty), size);
			ZenFx.Puff(ground, Dirt, 10, 6f, 0.25f, 0.6f);
		}

		[UnboundRPC]
		private static void RPCA_Smack(int victimId, float dx, float dy)
		{
			Player victim = ZenUtil.GetPlayer(victimId);
			if (victim == null) return;
			// The push runs on every client; the hit direction is scaled by Knockback and a fixed
			// KnockUp is added, e.g. (1,0) gives (300,70).
			ZenUtil.AddVelocity(victim, new Vector2(dx, dy) * Knockback + Vector2.up * KnockUp);
			ZenFx.Burst(victim.transform.position, Dirt, 0.4f, 2.6f, 0.3f);
			ZenFx.Puff(victim.transform.position, new Color(0.5f, 0.5f, 0.5f), 8, 7f, 0.22f, 0.5f);
		}

		internal static void Smack(Player victim, Vector2 direction)
		{
			// Runs only on the thrower's client, from BoulderProjectile, and sends the knockback
			// to everyone.
			NetworkingManager.RPC(typeof(Bulber), nameof(RPCA_Smack), victim.playerID, direction.x, direction.y);
		}
	}

	/// <summary>
	/// A big slab of ground flying towards the crosshair and batting anyone it passes through.
	/// The thrower's game decides the hit; the target's player takes the push.
	/// </summary>
	public class BoulderProjectile : MonoBehaviour
	{
		private Player owner;
		private Vector2 groundPoint, target;
		private float size = Bulber.Size;
		private Vector2 velocity;
		private float age;
		private bool launched;
		/// <summary>
		/// Player ids already hit, so one throw damages each enemy no more than once.
		/// </summary>
		private readonly HashSet<int> alreadyHit = new HashSet<int>();

		public void Init(Player thrower, Vector2 ground, Vector2 aim, float boulderSize)
		{
			size = boulderSize;
			owner = thrower;
			groundPoint = ground;
			target = aim;
		}

		private void Update()
		{
			// Destroyed as soon as the owner is gone or inactive, whatever phase it is in.
			if (owner == null || !ZenUtil.IsActive(owner)) { Destroy(gameObject); return; }
			age += Time.deltaTime;

			if (!launched)
			{
				// tear it out of the ground
				float t = Mathf.Clamp01(age / Bulber.RiseTime);
				Vector2 hold = (Vector2)owner.transform.position + Vector2.up * (1.3f + size * 0.5f);
				// Ease-out lift: at t=0.5 it is already 75% of the way up.
				transform.position = Vector2.Lerp(groundPoint, hold, 1f - (1f - t) * (1f - t));
				transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(age * 40f) * 6f * (1f - t));
				if (t >= 1f)
				{
					launched = true;
					Vector2 dir = target - (Vector2)transform.position;
					// Fallback for an aim point right on the boulder, where normalizing would give
					// no direction.
					if (dir.sqrMagnitude < 0.01f) dir = Vector2.right;
					velocity = dir.normalized * Bulber.Speed;
				}
				return;
			}

			Vector2 from = transform.position;
			velocity += Vector2.down * Bulber.Gravity * Time.deltaTime;
			Vector2 to = from + velocity * Time.deltaTime;
			transform.Rotate(0f, 0f, -velocity.x * 25f * Time.deltaTime);

			RaycastHit2D wall = Physics2D.CircleCast(from, size * 0.35f, velocity.normalized,
				Vector2.Distance(from, to), ZenUtil.GroundMask);
			// Walls are ignored for the first 0.4 seconds, 0.05 past RiseTime, so it does not
			// shatter on the ground it was just torn from.
			if (wall.collider != null && age > 0.4f) { Shatter(wall.point); return; }
			transform.position = to;

			// Only the thrower's client checks hits; other clients fly the boulder only for looks.
			if (ZenUtil.IsMine(owner))
			{
				foreach (Player enemy in ZenUtil.Enemies(owner, to, size + 2f))
				{
					if (alreadyHit.Contains(enemy.playerID)) continue;
					// The hit test uses the boulder's radius plus the enemy's hit radius, so
					// larger boulders reach farther.
					if (Vector2.Distance(to, enemy.transform.position) > size * 0.5f + ZenUtil.HitRadius(enemy)) continue;
					alreadyHit.Add(enemy.playerID);
					Vector2 dir = velocity.normalized;
					ZenUtil.Damage(owner, enemy, Bulber.Damage, dir);
					Bulber.Smack(enemy, dir);
				}
			}
			// Hard lifetime of 4 seconds counted from the start of the rise.
			if (age > 4f) Shatter(to);
		}

		private void Shatter(Vector2 at)
		{
			ZenFx.Puff(at, new Color(0.45f, 0.42f, 0.4f), 12, 8f, 0.3f, 0.7f);
			ZenFx.Puff(at, Bulber.Dirt, 6, 5f, 0.2f, 0.5f);
			Destroy(gameObject);
		}
	}
}
