using UnityEngine;

namespace EvtaLix.Core
{
    /// <summary>
    /// The shared shape of a EvtaLix ability: a StackingEffect that hangs off the player with a
    /// cooldown, a pip above the player while it's ready, and cleanup hooks. Each stack beyond the
    /// first cuts the cooldown by 20%.
    /// </summary>
    public abstract class ZenAbility : StackingEffect
    {
        protected Player player;
        protected float cooldownLeft;
        private CooldownPip pip;
        private bool wasActive;

        /// <summary>Cooldown before the stack reduction. 0 = no cooldown: no pip, activates whenever.</summary>
        protected abstract float BaseCooldown { get; }

        protected virtual Color PipColor { get { return Color.white; } }

        /// <summary>Whether a ready pip is shown; by default only for abilities with a cooldown.</summary>
        protected virtual bool ShowPip { get { return BaseCooldown > 0f; } }

        public float Cooldown
        {
            get
            {
                // Each stack past the first multiplies by 0.8, so a 9 s base gives 9, 7.2 and 5.76
                // s for one, two and three stacks; zero stacks is treated like one.
                return BaseCooldown * Mathf.Pow(0.8f, Mathf.Max(0, Stacks - 1));
            }
        }
        public bool Ready { get { return cooldownLeft <= 0f; } }

        protected abstract bool OnActivateOwner();

        protected virtual void Start()
        {
            player = GetComponentInParent<Player>();
            // An ability not under a player has nothing to act on, so it removes itself.
            if (player == null) { Destroy(gameObject); return; }
            if (ShowPip) { pip = CooldownPip.Create(this, player, PipColor); }
            // Unsubscribed in OnDestroy; a subclass overriding either hook must call base or the
            // static event keeps a dead instance.
            ZenCleanup.OnReset += ResetSpawns;
        }

        protected virtual void OnDestroy()
        {
            ZenCleanup.OnReset -= ResetSpawns;
            if (pip != null) { Destroy(pip.gameObject); }
            // Spawns are cleared on destroy as well as on disable and on deactivation, so
            // ResetSpawns must tolerate being called repeatedly with nothing left.
            ResetSpawns();
        }

        /// <summary>Called when the holder's effects are removed — despawn whatever this ability left behind.</summary>
        protected virtual void ResetSpawns() { }

        protected virtual void OnDisable()
        {
            ResetSpawns();
        }

        protected virtual void Update()
        {
            if (cooldownLeft > 0f) { cooldownLeft -= Time.deltaTime; }
            // Recreate the pip if it was destroyed while the ability lives on.
            if (pip == null && player != null && ShowPip) { pip = CooldownPip.Create(this, player, PipColor); }
            if (player == null) { return; }
            bool active = ZenUtil.IsActive(player);
            // Clears spawns on the active-to-inactive edge only, once per transition rather than
            // every frame.
            if (wasActive && !active) { ResetSpawns(); }
            wasActive = active;
        }

        protected void TryActivate()
        {
            // Only the owning client decides activation; other clients learn of it through
            // whatever the subclass sends.
            if (player == null || !ZenUtil.IsMine(player) || !ZenUtil.IsActive(player)) { return; }
            if (!Ready && !IgnoresCooldown()) { return; }
            // A false return leaves the cooldown untouched, so a failed activation costs nothing.
            if (OnActivateOwner()) { cooldownLeft = Cooldown; }
        }

        /// <summary>When true, the ability activates even while cooling down.</summary>
        protected virtual bool IgnoresCooldown() { return false; }
    }

    /// <summary>An ability that fires when the owner blocks (block pressed, not necessarily a deflect).</summary>
    public abstract class BlockAbility : ZenAbility
    {
        private Block block;

        protected override void Start()
        {
            base.Start();
            // base.Start may have destroyed the object for lacking a player; the block is not
            // hooked then.
            if (player == null) { return; }
            block = player.data.block;
            block.BlockAction += OnBlock;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (block != null) { block.BlockAction -= OnBlock; }
        }

        private void OnBlock(BlockTrigger.BlockTriggerType trigger)
        {
            TryActivate();
        }

        /// <summary>
        /// Sealed so block abilities implement OnBlockOwner instead of the generic hook.
        /// </summary>
        protected sealed override bool OnActivateOwner() { return OnBlockOwner(); }

        protected abstract bool OnBlockOwner();
    }

    /// <summary>An ability that fires when the owner presses a key (mouse-and-keyboard players only).</summary>
    public abstract class KeyAbility : ZenAbility
    {
        protected abstract KeyCode Key { get; }

        protected override void Update()
        {
            base.Update();
            // Key presses are read only on the owner's client and only for mouse users.
            if (player != null && ZenUtil.IsMine(player) && Input.GetKeyDown(Key) && ZenUtil.UsesMouse(player))
            {
                TryActivate();
            }
        }
    }

    /// <summary>A small cooldown pip above a player while its ability is ready.</summary>
    public class CooldownPip : MonoBehaviour
    {
        private ZenAbility ability;
        private Player player;
        private SpriteRenderer sr;
        private Color color;
        private int slot;

        public static CooldownPip Create(ZenAbility ability, Player player, Color color)
        {
            GameObject go = new GameObject("Zen_CooldownPip");
            go.transform.SetParent(ZenSprites.Root, false);
            CooldownPip pip = go.AddComponent<CooldownPip>();
            pip.ability = ability;
            pip.player = player;
            pip.color = color;
            pip.sr = go.AddComponent<SpriteRenderer>();
            pip.sr.sprite = ZenSprites.Circle;
            pip.sr.sortingLayerName = "MostFront";
            pip.sr.sortingOrder = 20;
            go.transform.localScale = Vector3.one * 0.22f;
            // The pip's horizontal slot is this ability's index among the player's abilities; -1
            // if not found, clamped to 0 below.
            pip.slot = System.Array.IndexOf(player.GetComponentsInChildren<ZenAbility>(), ability);
            return pip;
        }

        private void LateUpdate()
        {
            // The pip lives under a shared root, not the player, so it must remove itself once
            // either is gone.
            if (ability == null || player == null)
            {
                Destroy(gameObject);
                return;
            }
            bool show = ZenUtil.IsMine(player) && ZenUtil.IsActive(player) && ability.Ready;
            sr.enabled = show;
            if (!show) { return; }
            transform.position = player.transform.position
                + new Vector3(-0.6f + Mathf.Max(0, slot) * 0.3f, 1.7f * Mathf.Max(0.7f, player.transform.localScale.x), 0f);
            sr.color = color;
        }
    }
}
