/*
 * On block, the owner's client picks one enemy and broadcasts an RPC carrying both player IDs.
 * Each client that resolves those IDs builds a WedgieFx, which pins the victim's X, lifts them for
 * the pull and draws the hand, underpants and band. The victim enters ZenUtil.NoShoot in Init and
 * leaves it in Snap, or in OnDestroy if the effect ends before snapping. Only the owner's client
 * deals the snap damage. Afterwards the hand and underpants fly off and fade over 0.9 seconds
 * before the object destroys itself.
 */
using System.Collections.Generic;
using System.Linq;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Wedgie: on block, grab the nearest enemy by the underpants and haul them upward; they can't
    /// shoot meanwhile. When the band snaps (after the pull, or sooner if they go down) they take
    /// 20% of max HP in damage and are launched upward.
    /// </summary>
    public class Wedgie : BlockAbility
    {
        /// <summary>
        /// Base cooldown before stacking; through ZenAbility.Cooldown two stacks give 9 × 0.8 = 7.2
        /// seconds.
        /// </summary>
        public const float CooldownSeconds = 9f;
        /// <summary>
        /// Fraction of max health, so a victim with 100 max health takes 20 at the snap.
        /// </summary>
        public const float SnapDamage = 0.2f;
        public const float HandDrop = 0.3f;
        /// <summary>
        /// Length of the pull after the 0.3-second reach, so an uninterrupted snap happens at age
        /// 1.7 seconds.
        /// </summary>
        public const float PullTime = 1.4f;
        /// <summary>
        /// Upward speed in units per second; at 60 frames per second each frame lifts the victim
        /// about 0.125.
        /// </summary>
        public const float PullSpeed = 7.5f;
        /// <summary>
        /// Set as the victim's upward velocity at the snap, replacing rather than adding to their
        /// motion.
        /// </summary>
        public const float SnapPop = 230f;

        protected override float BaseCooldown { get { return CooldownSeconds; } }
        protected override Color PipColor { get { return new Color(0.95f, 0.95f, 1f, 1f); } }

        protected override bool OnBlockOwner()
        {
            Player best = null;
            foreach (Player e in ZenUtil.Enemies(player, player.transform.position, 99999f, false))
            {
                best = e;
                break;          // nearest first
            }
            if (best == null) { return false; }     // no enemy: no cooldown spent
            // Player IDs are sent instead of objects, and each client resolves them with
            // GetPlayer; returning true lets TryActivate start the cooldown.
            NetworkingManager.RPC(typeof(Wedgie), "RPCA_Wedgie", player.playerID, best.playerID);
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Wedgie(int ownerId, int victimId)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            Player victim = ZenUtil.GetPlayer(victimId);
            // If either ID doesn't resolve on this client, no effect is built here and the victim
            // never enters NoShoot here.
            if (victim == null || owner == null) { return; }
            GameObject go = new GameObject("Zen_Wedgie");
            go.transform.SetParent(ZenSprites.Root, false);
            go.AddComponent<WedgieFx>().Init(owner, victim);
        }
    }

    /// <summary>Hand + underpants + stretchy band, shown on every client at the victim's position;
    /// the damage is dealt by the owner's client.</summary>
    public class WedgieFx : MonoBehaviour
    {
        private Player victim;
        private Player owner;
        private SpriteRenderer hand, undies;
        private LineRenderer band, stripe;
        private float age;
        private float lockX;
        private float stretch;
        private float snapAt;
        private bool snapped;
        private Vector2 handFlyVel, undiesFlyVel;
        private float undiesSpin;

        public void Init(Player o, Player v)
        {
            owner = o;
            victim = v;
            // Every add must be matched by a removal, which Snap or OnDestroy performs.
            ZenUtil.NoShoot.Add(v.playerID);
            // Captured once, so the victim's horizontal position stays pinned for the whole grab
            // and pull.
            lockX = v.transform.position.x;
            Vector3 p = v.transform.position;
            hand = ZenSprites.MakeSprite("Zen_WedgieHand", ZenSprites.Load("Spr_GrabHand.png", 1.6f),
                p + Vector3.up * 14f, Color.white, 18);
            // World position is kept while parenting, so destroying this object also removes the
            // hand and underpants.
            hand.transform.SetParent(base.transform, true);
            undies = ZenSprites.MakeSprite("Zen_Undies", ZenSprites.Load("Spr_Underwear.png", 1.4f),
                p, Color.white, 17);
            undies.transform.SetParent(base.transform, true);
            // Two lines: a white band with a blue stripe over it.
            band = MakeLine(0.42f, new Color(0.98f, 0.98f, 1f), 16);
            stripe = MakeLine(0.12f, new Color(0.27f, 0.47f, 0.86f), 17);
        }

        /// <summary>
        /// The band is wider at the waist end and tapers to 70% at the hand; lines stay hidden
        /// until the pull phase enables them.
        /// </summary>
        private LineRenderer MakeLine(float width, Color c, int order)
        {
            GameObject go = new GameObject("Zen_WedgieBand");
            go.transform.SetParent(base.transform, false);
            LineRenderer lr = go.AddComponent<LineRenderer>();
            lr.useWorldSpace = true;
            lr.material = ZenSprites.LineMaterial;
            lr.positionCount = 2;
            lr.startWidth = width;
            lr.endWidth = width * 0.7f;
            lr.startColor = c; lr.endColor = c;
            lr.sortingLayerName = "MostFront";
            lr.sortingOrder = order;
            lr.enabled = false;
            return lr;
        }

        private void Update()
        {
            age += Time.deltaTime;
            // If the victim is gone, OnDestroy skips the NoShoot removal because it needs the
            // victim's ID.
            if (victim == null) { Destroy(gameObject); return; }
            // After an early snap, the snapped branch below runs in this same frame.
            if (!ZenUtil.IsActive(victim) && !snapped) { Snap(); }   // knocked out mid-pull

            if (!snapped)
            {
                Vector2 p = victim.transform.position;
                float radius = ZenUtil.HitRadius(victim);
                Vector2 butt = p + Vector2.down * radius * 0.35f;
                undies.transform.position = butt;
                if (age < 0.3f)
                {
                    // Hand reaches in from above.
                    float u = age / 0.3f;
                    // Squaring u eases the hand in: at age 0.15, u is 0.5 and the hand has covered
                    // 25% of the drop.
                    hand.transform.position = Vector2.Lerp(p + Vector2.up * 14f, p + Vector2.up * (radius + 1.3f), u * u);
                    ZenUtil.Teleport(victim, new Vector2(lockX, p.y));   // no sideways slide during the grab
                }
                else
                {
                    float t = age - 0.3f;
                    // Returning here means the fly-off motion starts on the next frame.
                    if (t >= Wedgie.PullTime) { Snap(); return; }
                    // Pull up, jiggling: the elastic in action.
                    float rise = Wedgie.PullSpeed * Time.deltaTime;
                    // Casts upward from the victim's centre just past the distance this frame
                    // would lift them; if ground is hit, the victim holds their height instead of
                    // rising into a ceiling.
                    float floorY = Physics2D.Raycast(p, Vector2.up, radius + rise + 0.05f, ZenUtil.GroundMask).collider != null
                        ? p.y : p.y + rise;
                    // A sideways wobble of up to 0.12 units, added to the pinned X.
                    float jig = Mathf.Sin(t * 9f) * 0.12f;
                    ZenUtil.Teleport(victim, new Vector2(lockX + jig, floorY));
                    // Stretch grows linearly to 3.2, so at the end of the pull the underpants are
                    // scaled to 0.808 wide and 1.384 tall.
                    stretch = Mathf.Lerp(0f, 3.2f, t / Wedgie.PullTime);
                    Vector2 hold = new Vector2(lockX, floorY) + Vector2.up * (radius + 1.3f + stretch);
                    hand.transform.position = hold + new Vector2(Mathf.Sin(t * 30f) * 0.04f, 0f);
                    Vector2 buttNow = new Vector2(lockX + jig, floorY) + Vector2.down * radius * 0.35f;
                    undies.transform.position = buttNow;
                    undies.transform.localScale = new Vector3(1f - stretch * 0.06f, 1f + stretch * 0.12f, 1f);
                    // Band from the hand down to the waistband — thins as it's pulled.
                    Vector2 handGrip = hold + Vector2.down * 0.55f;
                    Vector2 waist = buttNow + Vector2.up * 0.25f;
                    band.enabled = stripe.enabled = true;
                    band.SetPosition(0, waist); band.SetPosition(1, handGrip);
                    stripe.SetPosition(0, waist); stripe.SetPosition(1, handGrip);
                    // The band thins from 0.42 to 0.16, and the stripe stays at 30% of the band's
                    // width at the waist and 20% at the hand.
                    float w = Mathf.Lerp(0.42f, 0.16f, t / Wedgie.PullTime);
                    band.startWidth = w; band.endWidth = w * 0.7f;
                    stripe.startWidth = w * 0.3f; stripe.endWidth = w * 0.2f;
                }
                return;
            }

            // Snapped: hand flying off, undies tumbling and fading.
            float now = age;
            hand.transform.position += (Vector3)(handFlyVel * Time.deltaTime);
            // Constant downward acceleration of 30 units per second squared, so the underpants arc
            // and fall.
            undiesFlyVel += Vector2.down * 30f * Time.deltaTime;
            undies.transform.position += (Vector3)(undiesFlyVel * Time.deltaTime);
            undies.transform.Rotate(0f, 0f, undiesSpin * Time.deltaTime);
            // Linear fade over 0.9 seconds from the snap; 0.45 seconds after it the alpha is 0.5.
            float fade = 1f - Mathf.Clamp01((now - snapAt) / 0.9f);
            hand.color = new Color(1f, 1f, 1f, fade);
            undies.color = new Color(1f, 1f, 1f, fade);
            if (fade <= 0f) { Destroy(gameObject); }
        }

        private void OnDestroy()
        {
            // After a snap, Snap has already removed the entry.
            if (victim != null && !snapped) { ZenUtil.NoShoot.Remove(victim.playerID); }
        }

        private void Snap()
        {
            snapped = true;
            if (victim != null) { ZenUtil.NoShoot.Remove(victim.playerID); }
            // Damage is dealt only by the owner's client and only to a victim who is still active,
            // so a knocked-out victim takes no snap damage.
            if (owner != null && victim != null && ZenUtil.IsMine(owner) && ZenUtil.IsActive(victim))
            {
                ZenUtil.Damage(owner, victim, victim.data.maxHealth * Wedgie.SnapDamage, Vector2.up);
            }
            snapAt = age;
            band.enabled = stripe.enabled = false;
            handFlyVel = Vector2.up * 30f;
            undiesFlyVel = new Vector2(Random.Range(-6f, 6f), 14f);
            undiesSpin = Random.Range(-720f, 720f);
            undies.transform.localScale = Vector3.one;
            // The launch and particles need an active victim, but the hand and underpants fly off
            // either way.
            if (ZenUtil.IsActive(victim))
            {
                ZenUtil.SetVelocity(victim, Vector2.up * Wedgie.SnapPop);
                ZenFx.Burst(undies.transform.position, new Color(1f, 1f, 1f, 0.8f), 0.3f, 2.5f, 0.2f);
                ZenFx.Puff(undies.transform.position, new Color(0.3f, 0.5f, 0.9f), 8, 7f, 0.15f, 0.4f);
            }
        }
    }
}
