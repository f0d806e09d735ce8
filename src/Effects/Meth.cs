/*
 * A per-player movement speed multiplier grows while the local player keeps moving, and Harmony
 * applies it to PlayerMovement.Move. Meth runs on each client but writes to the shared static
 * boost dictionary only for a player that is mine and active, keyed by playerID. The patch reads
 * that dictionary, multiplies stats.movementSpeed for one Move call and writes the saved value
 * back afterwards. Every exit path of Meth, whether retired, not mine, inactive, disabled or
 * destroyed, removes the entry, so the patch then leaves speed untouched.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Speed ramp: moving for 8s straight grows the movement speed multiplier from x1 up
    // to MaxSpeed / CardSpeed; standing still for 1s resets the ramp.
    // The multiplier rides a static read by a movement patch.
    public class Meth : StackingEffect
    {
        public const float RampTime = 8f;
        public const float MaxSpeed = 5f;
        public const float CardSpeed = 1.05f;
        public const float StillToReset = 1f;

        internal static readonly Dictionary<int, float> boost = new Dictionary<int, float>();

        private Player player;
        private float ramp;
        private float still;
        private float puff;

        private void Start()
        {
            player = GetComponentInParent<Player>();
        }

        /// <summary>
        /// Lerps from 1 to 5 / 1.05 ≈ 4.76 as t goes from 0 to 8s; at t = 4 it gives 1 + 0.5 × 3.76
        /// ≈ 2.88.
        /// </summary>
        private float Extra(float t) => Mathf.Lerp(1f, MaxSpeed / CardSpeed,
            Mathf.Clamp01(t / RampTime));

        private void Update()
        {
            if (player == null)
            {
                return;
            }
            // Removing the entry here keeps a stale multiplier from being applied to a player this
            // client no longer drives.
            if (Retired || !ZenUtil.IsMine(player) || !ZenUtil.IsActive(player))
            {
                ramp = 0f;
                still = 0f;
                boost.Remove(player.playerID);
                return;
            }
            float dt = Time.deltaTime;
            // Either horizontal velocity above 1 or horizontal input above 0.1 counts as moving;
            // the input check guards against a null input object.
            bool moving = Mathf.Abs(ZenUtil.GetVelocity(player).x) > 1f ||
                          (player.data.input != null && Mathf.Abs(player.data.input.direction.x) > 0.1f);
            if (moving)
            {
                still = 0f;
                ramp = Mathf.Min(RampTime, ramp + dt);
            }
            else
            {
                // Pauses shorter than StillToReset keep the ramp, so a 0.5s stop loses nothing,
                // but the ramp does not grow meanwhile.
                still += dt;
                if (still >= StillToReset)
                {
                    ramp = 0f;
                }
            }
            boost[player.playerID] = Extra(ramp);
            // A faint track of smoke from the treads once the ramp is past halfway.
            if (moving && ramp > RampTime / 2f)
            {
                puff -= dt;
                if (puff <= 0f)
                {
                    // The ramp is past halfway here, so the interval runs from 0.08s at ramp 4
                    // down to 0.04s at ramp 8.
                    puff = Mathf.Lerp(0.12f, 0.04f, ramp / RampTime);
                    ZenFx.Puff(player.transform.position + Vector3.down * 0.5f,
                        new Color(0.75f, 0.85f, 0.95f, 0.5f), 1, 1.5f, 0.1f, 0.3f);
                }
            }
        }

        /// <summary>
        /// Disabling resets the ramp and drops the entry, but still keeps its value.
        /// </summary>
        private void OnDisable()
        {
            ramp = 0f;
            if (player != null)
            {
                boost.Remove(player.playerID);
            }
        }

        private void OnDestroy()
        {
            if (player != null)
            {
                boost.Remove(player.playerID);
            }
        }
    }

    // Scales the movement speed for the duration of Move and restores it in the
    // Finalizer, on every path out.
    [HarmonyPatch(typeof(PlayerMovement), "Move")]
    internal static class MethMovePatch
    {
        private static void Prefix(PlayerMovement __instance, out float __state)
        {
            __state = -1f;
            // With no boosted players the patch returns before any component lookup.
            if (Meth.boost.Count == 0)
            {
                return;
            }
            CharacterData data = __instance.GetComponent<CharacterData>();
            if (data == null || data.player == null || data.stats == null)
            {
                return;
            }
            float extra;
            // Values at or barely above 1 are skipped, leaving the -1 sentinel so the Finalizer
            // does nothing.
            if (!Meth.boost.TryGetValue(data.player.playerID, out extra) || extra <= 1.0001f)
            {
                return;
            }
            // The unscaled speed is saved so the Finalizer can restore it exactly.
            __state = data.stats.movementSpeed;
            data.stats.movementSpeed *= extra;
        }

        private static void Finalizer(PlayerMovement __instance, float __state)
        {
            if (__state < 0f)
            {
                return;
            }
            CharacterData data = __instance.GetComponent<CharacterData>();
            if (data != null && data.stats != null)
            {
                // The saved value is written back instead of dividing by extra, so repeated Move
                // calls never compound the multiplier.
                data.stats.movementSpeed = __state;
            }
        }
    }

    /// <summary>
    /// Has no members and serves only as a component type.
    /// </summary>
    public class MiniGameReward : MonoBehaviour
    {
    }
}
