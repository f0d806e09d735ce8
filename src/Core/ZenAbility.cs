/*
 * Implements player-bound abilities with a cooldown that shrinks as stacks are added. Start binds
 * the ability to the Player above it, creates the cooldown pip when one is wanted and subscribes
 * ResetSpawns to ZenCleanup.OnReset. Update counts the cooldown down and calls ResetSpawns when
 * the player stops being active. BlockAbility fires on the player's block event and KeyAbility
 * fires on a key press; both go through TryActivate, which arms the cooldown only when the
 * subclass reports that the activation happened.
 */
using UnityEngine;

namespace EvtaLix.Core
{
    public abstract class ZenAbility : StackingEffect
    {
        protected Player player;
        protected float cooldownLeft;
        private CooldownPip pip;
        private bool wasActive;

        protected abstract float BaseCooldown { get; }
        protected abstract bool OnActivateOwner();
        protected virtual Color PipColor => Color.white;
        protected virtual bool ShowPip => BaseCooldown > 0f;
        /// <summary>
        /// Each stack after the first cuts the cooldown by 20%: a base of 10 s with 3 stacks gives
        /// 10 × 0.8² = 6.4 s, and 0 or 1 stacks gives the full base.
        /// </summary>
        public float Cooldown => BaseCooldown * Mathf.Pow(0.8f, Mathf.Max(0, Stacks - 1));
        public bool Ready => cooldownLeft <= 0f;

        protected virtual void Start()
        {
            player = GetComponentInParent<Player>();
            // Without a Player parent the object is destroyed before the pip or the OnReset
            // subscription is created. OnDestroy still runs its unsubscribe, which removes nothing
            // in that case.
            if (player == null) { Destroy(gameObject); return; }
            if (ShowPip) pip = CooldownPip.Create(this, player, PipColor);
            ZenCleanup.OnReset += ResetSpawns;
        }

        protected virtual void OnDestroy()
        {
            ZenCleanup.OnReset -= ResetSpawns;
            if (pip != null) Destroy(pip.gameObject);
            ResetSpawns();
        }

        protected virtual void OnDisable()
        {
            ResetSpawns();
        }

        protected virtual void Update()
        {
            if (cooldownLeft > 0f) cooldownLeft -= Time.deltaTime;
            // Creates the pip here if Start did not, or if it has since been destroyed.
            if (pip == null && player != null && ShowPip)
                pip = CooldownPip.Create(this, player, PipColor);
            if (player == null) return;
            bool active = ZenUtil.IsActive(player);
            // Clears spawned objects only on the frame the player goes from active to inactive.
            if (wasActive && !active) ResetSpawns();
            wasActive = active;
        }

        protected virtual void ResetSpawns() { }

        protected void TryActivate()
        {
            // Only the local owner of an active player may activate.
            if (player == null || !ZenUtil.IsMine(player) || !ZenUtil.IsActive(player)) return;
            if (!Ready && !IgnoresCooldown()) return;
            // The cooldown is armed only when the subclass returns true, so a failed attempt, such
            // as one with no target, costs nothing.
            if (OnActivateOwner()) cooldownLeft = Cooldown;
        }

        protected virtual bool IgnoresCooldown() => false;
    }

    public abstract class BlockAbility : ZenAbility
    {
        private Block block;

        protected abstract bool OnBlockOwner();

        protected override void Start()
        {
            base.Start();
            if (player == null) return;
            block = player.data.block;
            // Every block raised by this player's Block component tries to activate the ability.
            // The trigger type is ignored.
            block.BlockAction += OnBlock;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (block != null) block.BlockAction -= OnBlock;
        }

        private void OnBlock(BlockTrigger.BlockTriggerType trigger)
        {
            TryActivate();
        }

        protected sealed override bool OnActivateOwner() => OnBlockOwner();
    }

    public abstract class KeyAbility : ZenAbility
    {
        protected abstract KeyCode Key { get; }

        protected override void Update()
        {
            base.Update();
            // Reacts only on the owning client, and only when ZenUtil.UsesMouse holds for that
            // player.
            if (player != null && ZenUtil.IsMine(player) && Input.GetKeyDown(Key) && ZenUtil.UsesMouse(player))
                TryActivate();
        }
    }
}
