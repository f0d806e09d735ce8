// Stand-in for ModdingUtils.MonoBehaviours: ReversibleEffect (stat changes undone on destroy) and InAirJumpEffect.
using UnityEngine;

namespace ModdingUtils.MonoBehaviours
{
    /// <summary>
    /// Carries only the damage and projectile-speed multipliers, whereas the ModdingUtils class has
    /// many more gun fields.
    /// </summary>
    public class GunStatModifier
    {
        public float damage_mult = 1f;
        public float projectileSpeed_mult = 1f;
    }

    /// <summary>
    /// Carries only the movement-speed and jump multipliers, whereas the ModdingUtils class covers
    /// many more character stats.
    /// </summary>
    public class CharacterStatModifiersModifier
    {
        public float movementSpeed_mult = 1f;
        public float jump_mult = 1f;
    }

    // Applies its modifiers to the player it sits on at Start and undoes them when destroyed.
    public class ReversibleEffect : MonoBehaviour
    {
        public Player player;
        public Gun gun;
        public CharacterStatModifiers characterStatModifiers;
        public GunStatModifier gunStatModifier = new GunStatModifier();
        public CharacterStatModifiersModifier characterStatModifiersModifier = new CharacterStatModifiersModifier();
        private GunStatModifier appliedGun;
        private CharacterStatModifiersModifier appliedStats;

        public virtual void OnStart() { }
        public virtual void OnOnDestroy() { }

        private void Awake()
        {
            player = GetComponentInParent<Player>();
            if (player != null && player.data != null)
            {
                gun = player.data.weaponHandler != null ? player.data.weaponHandler.gun : player.GetComponentInChildren<Gun>();
                characterStatModifiers = player.data.stats;
            }

        }

        private void Start()
        {
            OnStart();
            ApplyModifiers();
        }

        private void OnDestroy()
        {
            OnOnDestroy();
            ClearModifiers();
        }

        public void ApplyModifiers()
        {
            ClearModifiers();
            if (gun != null)
            {
                appliedGun = new GunStatModifier { damage_mult = gunStatModifier.damage_mult, projectileSpeed_mult = gunStatModifier.projectileSpeed_mult };
                gun.damage *= appliedGun.damage_mult;
                gun.projectileSpeed *= appliedGun.projectileSpeed_mult;
            }
            if (characterStatModifiers != null)
            {
                var m = characterStatModifiersModifier;
                appliedStats = new CharacterStatModifiersModifier { movementSpeed_mult = m.movementSpeed_mult, jump_mult = m.jump_mult };
                characterStatModifiers.movementSpeed *= appliedStats.movementSpeed_mult;
                characterStatModifiers.jump *= appliedStats.jump_mult;
            }
        }

        public void ClearModifiers()
        {
            if (appliedGun != null && gun != null)
            {
                if (appliedGun.damage_mult != 0f) gun.damage /= appliedGun.damage_mult;
                if (appliedGun.projectileSpeed_mult != 0f) gun.projectileSpeed /= appliedGun.projectileSpeed_mult;
            }
            if (appliedStats != null && characterStatModifiers != null)
            {
                if (appliedStats.movementSpeed_mult != 0f) characterStatModifiers.movementSpeed /= appliedStats.movementSpeed_mult;
                if (appliedStats.jump_mult != 0f) characterStatModifiers.jump /= appliedStats.jump_mult;
            }
            appliedGun = null;
            appliedStats = null;
        }
    }

    // Extra jumps in the air: each press (or, continuous, each interval while held) spends costPerJump.
    public class InAirJumpEffect : MonoBehaviour
    {
        public float jumps, currentJumps, costPerJump = 1f, interval = 0.1f, jumpMult = 1f;
        public bool continuousTrigger, resetOnWallGrab = true;
        private float sinceJump;
        private CharacterData data;

        public void AddJumps(float add) { jumps += add; currentJumps += add; }
        public void SetJumpMult(float mult) => jumpMult = mult;
        public void SetCostPerJump(float cost) => costPerJump = cost;
        public void SetContinuousTrigger(bool enabled) => continuousTrigger = enabled;
        public void SetResetOnWallGrab(bool reset) => resetOnWallGrab = reset;
        public void SetInterval(float seconds) => interval = seconds;

        private void Awake() { data = GetComponentInParent<CharacterData>(); }

        private void Update()
        {
            if (data == null) return;
            sinceJump += Time.deltaTime;
            if (data.isGrounded || (resetOnWallGrab && data.isWallGrab)) { currentJumps = jumps; return; }
            var jump = data.playerActions != null ? data.playerActions.Jump : null;
            if (jump == null) return;
            bool trigger = continuousTrigger ? jump.IsPressed : jump.WasPressed;
            if (!trigger || sinceJump < interval || currentJumps < costPerJump) return;
            currentJumps -= costPerJump;
            sinceJump = 0f;
            data.jump.Jump(true, jumpMult);
        }
    }
}
