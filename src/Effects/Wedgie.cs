using System.Linq;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // WEDGIE — BLOCK ability (9s). Grabs the first enemy target. A hand
    // drops onto their head, hauls them upward at a steady 7.5 u/s for
    // 1.4 seconds, then the underwear snaps for 20% max health and
    // launches them upward.
    public class Wedgie : BlockAbility
    {
        /// <summary>
        /// Total effect runs HandDrop + PullTime = 1.7 s before the snap.
        /// </summary>
        public const float CooldownSeconds = 9f;
        public const float SnapDamage = 0.2f;
        public const float HandDrop = 0.3f;      // hand + underwear appear
        public const float PullTime = 1.4f;      // steady climb
        /// <summary>
        /// Unobstructed climb is 7.5 × 1.4 = 10.5 units over the pull.
        /// </summary>
        public const float PullSpeed = 7.5f;
        public const float SnapPop = 230f;       // the underwear-snap velocity

        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => new Color(0.95f, 0.95f, 1f, 1f);

        protected override bool OnBlockOwner()
        {
            Player victim = null;
            // The huge radius makes range effectively unlimited; whichever player Targets yields
            // first is taken.
            foreach (Player e in ZenUtil.Targets(player, player.transform.position, 99999f, false))
            {
                victim = e;
                break;
            }
            // Returning false leaves the cooldown untouched, so blocking with no enemy costs
            // nothing.
            if (victim == null) return false;
            // Sent by ids so every client builds its own copy of the effect.
            NetworkingManager.RPC(typeof(Wedgie), nameof(RPCA_Wedgie), player.playerID, victim.playerID);
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Wedgie(int ownerId, int victimId)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            Player victim = ZenUtil.GetPlayer(victimId);
            // Either id may not resolve on this client; then nothing is shown here.
            if (victim == null || owner == null) return;
            GameObject fx = new GameObject("Zen_Wedgie");
            fx.transform.SetParent(ZenSprites.Root, false);
            fx.AddComponent<WedgieFx>().Init(owner, victim);
        }
    }

    /// <summary>Grabbing hand + underwear visuals; the yank climbs, then ends in one snap.</summary>
    public class WedgieFx : MonoBehaviour
    {
        private Player victim;
        private SpriteRenderer hand;
        private SpriteRenderer undies;
        private LineRenderer band, stripe;   // the waistband and its thinner stripe
        private float age, lockX;
        private float stretch;               // 0..3.2, tracked each frame while pulling
        private bool snapped;
        private Vector2 handFlyVel;
        private Vector2 undiesFlyVel;
        private float undiesSpin;
        private Player owner;

        public void Init(Player o, Player v)
        {
            owner = o;
            victim = v;
            // Every exit must undo this: Snap removes it, and OnDestroy removes it only if Snap
            // never ran.
            ZenUtil.NoShoot.Add(v.playerID);  // the hand glues their trigger finger there
            // Captured once; the victim is held on this x (plus wobble) for the whole yank.
            lockX = v.transform.position.x;
            Vector3 top = v.transform.position;
            hand = ZenSprites.MakeSprite("Zen_WedgieHand",
                ZenSprites.Load("Spr_GrabHand.png", 1.6f), top + Vector3.up * 14f, Color.white, 18);
            hand.transform.SetParent(transform, true);
            undies = ZenSprites.MakeSprite("Zen_Undies",
                ZenSprites.Load("Spr_Underwear.png", 1.4f), top, Color.white, 17);
            undies.transform.SetParent(transform, true);
            band = MakeLine(0.42f, new Color(0.98f, 0.98f, 1f, 1f), 16);
            stripe = MakeLine(0.12f, new Color(0.27f, 0.47f, 0.86f, 1f), 17);
        }

        private LineRenderer MakeLine(float width, Color c, int order)
        {
            GameObject g = new GameObject("Zen_WedgieBand");
            g.transform.SetParent(transform, false);
            LineRenderer l = g.AddComponent<LineRenderer>();
            l.useWorldSpace = true;
            l.material = ZenSprites.LineMaterial;
            l.positionCount = 2;
            l.startWidth = width; l.endWidth = width * 0.7f;
            l.startColor = c; l.endColor = c;
            l.sortingLayerName = "MostFront"; l.sortingOrder = order;
            l.enabled = false;
            return l;
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (victim == null) { Destroy(gameObject); return; }
            // An inactive victim ends the effect early; Snap then skips damage and launch.
            if (!ZenUtil.IsActive(victim) && !snapped) { Snap(); }

            if (!snapped)
            {
                Vector2 head = victim.transform.position;
                float r = ZenUtil.HitRadius(victim);
                Vector2 waist = head + Vector2.down * r * 0.35f;
                // Waist sits 0.35 of the hit radius below the head centre.
                undies.transform.position = waist; // The laundry is always exactly at the waist. No floating away.

                if (age < Wedgie.HandDrop)
                {
                    // The hand firmly clamps onto their head (swooping in first)
                    float k = age / Wedgie.HandDrop;
                    // k² eases in: halfway through the drop (k = 0.5) the hand has covered only a
                    // quarter of the 14-unit fall.
                    hand.transform.position = Vector2.Lerp(head + Vector2.up * 14f,
                        head + Vector2.up * (r + 1.3f), k * k);
                    // Pins the victim horizontally while the hand lands, without moving them
                    // vertically.
                    ZenUtil.Teleport(victim, new Vector2(lockX, head.y));
                    return; // Feet are still firmly planted on the ground for now
                }
                float t = age - Wedgie.HandDrop; // Time to be pulled upward
                // Snap returns straight away; the fade branch starts next frame.
                if (t >= Wedgie.PullTime) { Snap(); return; }

                float move = Wedgie.PullSpeed * Time.deltaTime;
                // Casting from the head centre by radius plus this frame's step (+0.05) stops the
                // climb under a ceiling instead of pushing the victim into it.
                bool blocked = Physics2D.Raycast(head, Vector2.up, r + move + 0.05f,
                    ZenUtil.GroundMask).collider != null;
                float y = blocked ? head.y : head.y + move;
                // ±0.12 sideways wobble at 9 rad/s.
                float wob = Mathf.Sin(t * 9f) * 0.12f;
                ZenUtil.Teleport(victim, new Vector2(lockX + wob, y));

                // Taffy stretching pulls
                stretch = Mathf.Lerp(0f, 3.2f, t / Wedgie.PullTime);

                // Hand remains above their head
                Vector2 c = new Vector2(lockX, y);
                // The hand drifts up by stretch, so by the end it is 3.2 units farther above the
                // head.
                Vector2 handPos = c + Vector2.up * (r + 1.3f + stretch);
                hand.transform.position = handPos + new Vector2(Mathf.Sin(t * 30f) * 0.04f, 0f);

                // Underwear follows the waist
                Vector2 waistPos = new Vector2(lockX + wob, y) + Vector2.down * r * 0.35f;
                undies.transform.position = waistPos;

                // Tight squash and stretch deformation to underwear at elastic tension
                undies.transform.localScale = new Vector3(1f - stretch * 0.06f,
                                                          1f + stretch * 0.12f, 1f);

                // Connect the band from the hand to the waistband
                // Hand anchor is just below the hand sprite
                Vector2 handAnchor = handPos + Vector2.down * 0.55f;
                // Undies anchor is top edge of waistband
                Vector2 undieAnchor = waistPos + Vector2.up * 0.25f;

                // Lines are created disabled and shown only once pulling starts, so they never
                // draw before their ends are set.
                band.enabled = stripe.enabled = true;
                band.SetPosition(0, undieAnchor); band.SetPosition(1, handAnchor);
                stripe.SetPosition(0, undieAnchor); stripe.SetPosition(1, handAnchor);

                // Band tightens and thins under tension
                float width = Mathf.Lerp(0.42f, 0.16f, t / Wedgie.PullTime);
                band.startWidth = width; band.endWidth = width * 0.7f;
                stripe.startWidth = width * 0.3f; stripe.endWidth = width * 0.2f;
            }
            else
            {
                // Hand flies up, underwear falls and spins
                hand.transform.position += (Vector3)(handFlyVel * Time.deltaTime);
                
                // Separate freely falling spinning underwear
                undiesFlyVel += Vector2.down * 30f * Time.deltaTime;
                // Underwear falls under 30 u/s² gravity; the hand keeps a constant upward speed.
                undies.transform.position += (Vector3)(undiesFlyVel * Time.deltaTime);
                undies.transform.Rotate(0, 0, undiesSpin * Time.deltaTime);
                
                // Both sprites fade over 0.9 s from the snap, then the whole effect is destroyed.
                float a = 1f - Mathf.Clamp01((age - snapAt) / 0.9f);
                hand.color = new Color(1, 1, 1, a);
                undies.color = new Color(1, 1, 1, a);
                if (a <= 0f) Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            if (victim != null && !snapped) ZenUtil.NoShoot.Remove(victim.playerID);
        }

        private float snapAt;

        private void Snap()
        {
            // Set first so Update never calls Snap a second time.
            snapped = true;
            if (victim != null) ZenUtil.NoShoot.Remove(victim.playerID);
            // 20% of MAX health — dealt by the owner's client
            if (owner != null && victim != null && ZenUtil.IsMine(owner) && ZenUtil.IsActive(victim))
                ZenUtil.Damage(owner, victim, victim.data.maxHealth * Wedgie.SnapDamage, Vector2.up);
            snapAt = age;
            band.enabled = stripe.enabled = false;
            // The hand and underwear separate and fly independently
            handFlyVel = Vector2.up * 30f;
            undiesFlyVel = new Vector2(UnityEngine.Random.Range(-6f, 6f), 14f);
            undiesSpin = UnityEngine.Random.Range(-720f, 720f);
            // Undo the stretch squash before the underwear flies off.
            undies.transform.localScale = Vector3.one;
            if (ZenUtil.IsActive(victim))
            {
                ZenUtil.SetVelocity(victim, Vector2.up * Wedgie.SnapPop);
                ZenFx.Burst(undies.transform.position, new Color(1f, 1f, 1f, 0.8f),
                    0.3f, 2.5f, 0.2f);
                ZenFx.Puff(undies.transform.position,
                    new Color(0.3f, 0.5f, 0.9f), 8, 7f, 0.15f, 0.4f);
            }
        }
    }
}
