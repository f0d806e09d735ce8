/*
 * Holds four bullet and death effects. StalkerRound flies normally until a target comes within 40
 * units on the shooter's client; the bullet then freezes on every client for 0.3 seconds, staring,
 * before it hunts that target at boosted speed for up to 2.5 seconds. PaperPlaneRound flies at a
 * slowed, constant speed along a heading that homes on the nearest target and breaks into a full
 * loop once per period. Once DeathCards is registered, a dead player holding Spite fires a fan of
 * homing bolts at the killer or the nearest target from where they died. The victim's client
 * chooses the target, and an RPC fires the bolts everywhere.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class StalkerRound : BulletMod
    {
        public const float SightRange = 40f;
        public const float ArmAfter = 0.08f;
        public const float StareTime = 0.3f;
        public const float HuntSpeedMult = 1.3f;
        public const float TurnRate = 540f;
        public const float HuntLife = 2.5f;

        /// <summary>
        /// Normal waits for a target, Staring holds the bullet still at freezeAt and Hunting steers
        /// at target. relocks counts returns from Hunting to Staring.
        /// </summary>
        private enum Phase { Normal, Staring, Hunting }
        private Phase phase = Phase.Normal;
        private Vector3 freezeAt;
        private float phaseTime;
        private Player target;
        private int relocks;

        protected override void OnBulletUpdate()
        {
            this.phaseTime += Time.deltaTime;
            if (this.shooter == null)
            {
                this.Kill();
                return;
            }

            if (this.phase == Phase.Normal)
            {
                // Only the shooter's own client searches, so one client picks the victim and the
                // other clients learn it through Lock.
                if (this.age < StalkerRound.ArmAfter || !ZenUtil.IsMine(this.shooter))
                {
                    return;
                }
                Player who = null;
                foreach (Player p in ZenUtil.Targets(this.shooter, (Vector2)this.bullet.transform.position,
                    StalkerRound.SightRange, true))
                {
                    who = p;
                    break;
                }
                if (who == null)
                {
                    return;
                }
                this.Lock(who);
            }
            else if (this.phase == Phase.Staring)
            {
                if (this.phaseTime < StalkerRound.StareTime)
                {
                    return;
                }
                if (this.target == null || !ZenUtil.IsActive(this.target))
                {
                    this.Kill();
                    return;
                }
                // Each client leaves Staring on its own timer. The hunt starts from freezeAt, so
                // every copy aims from the same point, at 1.3 times the launch speed and with
                // gravity off.
                this.phase = Phase.Hunting;
                this.phaseTime = 0f;
                this.move.gravity = 0f;
                Vector3 dir = (this.target.transform.position - this.freezeAt).normalized;
                this.move.velocity = dir * this.startSpeed * StalkerRound.HuntSpeedMult;
            }
            else
            {
                if (this.phaseTime >= StalkerRound.HuntLife || this.target == null
                    || !ZenUtil.IsActive(this.target))
                {
                    this.Kill();
                    return;
                }

                Vector2 v = this.move.velocity;
                Vector2 toTarget = (Vector2)(this.target.transform.position - this.bullet.transform.position);
                float cur = Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;
                float want = Mathf.Atan2(toTarget.y, toTarget.x) * Mathf.Rad2Deg;
                // Turns by at most 540 degrees per second, which is 9 degrees in a 60 fps frame.
                // The bullet never drops below the hunt speed, though a faster bullet keeps its
                // speed.
                float ang = Mathf.MoveTowardsAngle(cur, want, StalkerRound.TurnRate * Time.deltaTime) * Mathf.Deg2Rad;
                float spd = Mathf.Max(v.magnitude, this.startSpeed * StalkerRound.HuntSpeedMult);
                this.move.velocity = new Vector3(Mathf.Cos(ang), Mathf.Sin(ang), 0f) * spd;

                // With two or more copies, a hunt past 0.4 seconds whose velocity points away from
                // the target (a negative dot product) stares again once. StartStare counts this in
                // relocks on each client that applies it, which blocks a second relock.
                if (this.Copies >= 2 && this.relocks < 1 && this.phaseTime > 0.4f
                    && Vector2.Dot(toTarget, v) < 0f && ZenUtil.IsMine(this.shooter))
                {
                    this.Lock(this.target);
                }
            }
        }

        /// <summary>
        /// The owner picks the victim and the looked-at spot is handed to every client.
        /// </summary>
        private void Lock(Player who)
        {
            // Offline or without a PhotonView there is no view id to send, so the stare begins
            // locally without an RPC.
            PhotonView view = this.bullet.GetComponent<PhotonView>();
            Vector2 at = (Vector2)this.bullet.transform.position;
            if (view == null || PhotonNetwork.OfflineMode)
            {
                this.StartStare(at, who);
                return;
            }
            NetworkingManager.RPC(typeof(StalkerRound), nameof(StalkerRound.RPCA_Lock),
                new object[] { view.ViewID, at.x, at.y, who.playerID });
        }

        [UnboundLib.Networking.UnboundRPC]
        private static void RPCA_Lock(int viewId, float x, float y, int targetId)
        {
            PhotonView view = PhotonNetwork.GetPhotonView(viewId);
            if (view == null)
            {
                return;
            }
            // Returns quietly when the bullet is gone, lacks this component or is no longer Live,
            // or when the target has left.
            StalkerRound live = view.GetComponentInChildren<StalkerRound>();
            Player who = ZenUtil.GetPlayer(targetId);
            if (live == null || who == null
                || !live.Live)
            {
                return;
            }
            live.StartStare(new Vector2(x, y), who);
        }

        private void StartStare(Vector2 at, Player who)
        {
            // Entering Staring from Hunting counts as a relock. The bullet is moved to the sent
            // spot so all clients freeze it at the same place.
            if (this.phase == Phase.Hunting)
            {
                this.relocks++;
            }
            this.target = who;
            this.phase = Phase.Staring;
            this.phaseTime = 0f;
            this.freezeAt = (Vector3)at;
            this.bullet.transform.position = this.freezeAt;
            this.KeepAlive();
        }

        /// <summary>
        /// Runs after the Update pass each frame. While the bullet is staring, it re-pins the
        /// bullet and zeroes its velocity, so movement in that frame cannot shift it.
        /// </summary>
        private void LateUpdate()
        {
            if (!this.Live || this.phase != Phase.Staring || this.bullet == null)
            {
                return;
            }
            this.bullet.transform.position = this.freezeAt;
            this.move.velocity = Vector3.zero;
        }
    }

    public class PaperPlaneRound : BulletMod
    {
        public const float SpeedMult = 0.55f;
        public const float TurnRate = 110f;
        public const float LoopEvery = 1.3f;
        public const float LoopDuration = 0.45f;
        public const float Life = 5f;
        public const float Size = 0.9f;
        public const float StraightTime = 0.45f;

        private float heading;
        private float speed;
        private float turnRate = TurnRate;
        private Transform plane;

        protected override void OnBulletStart()
        {
            this.KeepAlive();
            // The plane starts aimed at the crosshair, not along the fired velocity. It flies at
            // 0.55 times the launch speed with gravity off.
            Vector2 dir = this.CrosshairDirection();
            this.SnapToLine(dir);
            this.heading = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            this.speed = this.startSpeed * PaperPlaneRound.SpeedMult;
            this.move.gravity = 0f;

            SpriteRenderer sr = ZenSprites.MakeSprite("Zen_PaperPlane",
                ZenSprites.Load("Spr_PaperPlane.png", PaperPlaneRound.Size), this.transform.position, Color.white, 15);
            this.plane = sr.transform;
            this.plane.SetParent(this.transform, true);
            HideDefaultVisuals(this.plane);

            // Two or more copies raise the turn rate by 80 percent, to 198, and damage by 20
            // percent.
            if (this.Copies >= 2)
            {
                this.turnRate = 198f;
                ProjectileHit hit = bullet.GetComponentInChildren<ProjectileHit>();
                if (hit != null)
                {
                    hit.damage *= 1.2f;
                }
            }
        }

        protected override void OnBulletUpdate()
        {
            if (this.shooter == null || this.age > PaperPlaneRound.Life)
            {
                this.Kill();
                return;
            }

            // After a short straight stretch, each loop period ends in a hard spin; otherwise it homes.
            float phase = Mathf.Repeat(this.age, PaperPlaneRound.LoopEvery);
            // The period is 1.3 seconds, and the last 0.45 of it spins at 800 degrees per second,
            // exactly 360 degrees. Age 2.0 gives phase 0.7 and homes; age 2.5 gives phase 1.2 and
            // spins.
            if (this.age >= PaperPlaneRound.StraightTime)
            {
                if (phase > PaperPlaneRound.LoopEvery - PaperPlaneRound.LoopDuration)
                {
                    this.heading += 800f * Time.deltaTime;
                }
                else
                {
                    Player target = null;
                    // Takes the first target the helper returns within 30 units. Without one the
                    // heading holds.
                    foreach (Player p in ZenUtil.Targets(this.shooter, (Vector2)this.bullet.transform.position, 30f, false))
                    {
                        target = p;
                        break;
                    }
                    if (target != null)
                    {
                        Vector2 toTarget = (Vector2)(target.transform.position - this.bullet.transform.position);
                        float desired = Mathf.Atan2(toTarget.y, toTarget.x) * Mathf.Rad2Deg;
                        this.heading = Mathf.MoveTowardsAngle(this.heading, desired,
                            this.turnRate * Time.deltaTime);
                    }
                }
            }

            float r = this.heading * Mathf.Deg2Rad;
            // Velocity is rebuilt from heading every frame, so the speed stays constant and
            // outside changes to velocity are replaced on the next update.
            this.move.velocity = new Vector3(Mathf.Cos(r), Mathf.Sin(r), 0f) * this.speed;

            if (this.plane != null)
            {
                this.plane.position = this.bullet.transform.position;
                this.plane.rotation = Quaternion.Euler(0f, 0f, this.heading);
            }
        }
    }

    public class Spite : StackingEffect
    {
        public const int Shots = 3;
        public const float Speed = 22f;
        public const float DamageFactor = 0.5f;
        internal static readonly Color Red = new Color(1f, 0.25f, 0.2f, 1f);
    }

    public static class DeathCards
    {
        public static void Register()
        {
            // Call once: each call adds another handler.
            DeathWatch.OnDied += DeathCards.OnDied;
        }

        private static T Find<T>(Player p) where T : Component
        {
            // Includes inactive children, so a disabled Spite still counts. Returns null when
            // there is none.
            T[] all = p.GetComponentsInChildren<T>(true);
            return all.Length == 0 ? null : all[0];
        }

        private static void OnDied(Player victim, Vector2 where, Player killer)
        {
            // Only the victim's own client continues, so each death sends at most one Spite RPC.
            if (!ZenUtil.IsMine(victim))
            {
                return;
            }

            Spite spite = DeathCards.Find<Spite>(victim);
            if (spite != null)
            {
                // An active killer on another team is preferred. Otherwise the first target within
                // 100 units of the death point is used, and none if no one qualifies.
                Player to = killer != null
                    && killer.teamID != victim.teamID && ZenUtil.IsActive(killer) ? killer : null;
                if (to == null)
                {
                    foreach (Player p in ZenUtil.Targets(victim, where, 100f, false))
                    {
                        to = p;
                        break;
                    }
                }
                if (to != null)
                {
                    Gun g = victim.data.weaponHandler.gun;
                    // Gun damage 1 and multiplier 1 give 55 × 1 × 1 × 0.5 = 27.5, kept within 8 to
                    // 120. Shots are three per stack, so two stacks fire six.
                    float damage = Mathf.Clamp(55f * g.damage * g.bulletDamageMultiplier * Spite.DamageFactor, 8f, 120f);
                    int shots = Spite.Shots * spite.Stacks;
                    NetworkingManager.RPC(typeof(DeathCards), nameof(DeathCards.RPCA_Spite),
                        new object[] { victim.playerID, where.x, where.y, to.playerID, shots, damage });
                }
            }
        }

        [UnboundLib.Networking.UnboundRPC]
        private static void RPCA_Spite(int victimId, float x, float y, int targetId, int shots, float damage)
        {
            Player victim = ZenUtil.GetPlayer(victimId);
            Player target = ZenUtil.GetPlayer(targetId);
            if (victim == null || target == null)
            {
                return;
            }
            Vector2 at = new Vector2(x, y);
            Vector2 aim = ((Vector2)target.transform.position - at).normalized;
            ZenFx.Burst(at, Spite.Red, 0.4f, 3f, 0.4f);
            for (int i = 0; i < shots; i++)
            {
                // Spreads the shots 9 degrees apart, centred on the aim: three shots get −9, 0 and
                // 9 degrees, and the next line rotates the aim by that angle.
                float ang = (i - (shots - 1) / 2f) * 9f * Mathf.Deg2Rad;
                Vector2 d = new Vector2(aim.x * Mathf.Cos(ang) - aim.y * Mathf.Sin(ang),
                    aim.x * Mathf.Sin(ang) + aim.y * Mathf.Cos(ang));
                // Every bolt is fired as the victim at 22 units per second and homes on the chosen
                // target.
                ZenBolt b = ZenBolt.Fire(victim, at, d * Spite.Speed, damage, Spite.Red, 0.45f);
                b.homeOn = target;
                b.homing = 2.5f;
                b.life = 5f;
            }
        }
    }
}
