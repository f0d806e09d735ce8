/*
 * Drops networked barbells onto an enemy when the owner blocks, and plays a clank when a barbell
 * hits something hard. Register builds a disabled, persistent prototype with physics, damage and
 * sync components, and adds it to Photon's prefab pool under PrefabName so
 * PhotonNetwork.Instantiate can spawn it. Register must run before the first block. Each Maximus
 * tracks up to three of its live barbells, and each barbell is destroyed after five seconds or on
 * reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnboundLib;
using EvtaLix.Core;
namespace EvtaLix.Effects
{
    public class Maximus : BlockAbility
    {
        public const string PrefabName = "Zen_Barbell";
        public const int MaxBells = 3;
        public const float Life = 5f;
        public const float DropHeight = 15f;
        public const float DropSpeed = 50f;
        public const float Width = 4.8f;
        private static bool registered;
        private readonly List<GameObject> bells = new List<GameObject>();

        protected override float BaseCooldown { get { return 0f; } }

        /// <summary>
        /// Runs only once. The flag is set before setup, so a failure is logged and not retried.
        /// </summary>
        internal static void Register()
        {
            if (registered) return;
            registered = true;
            try
            {
                GameObject proto = new GameObject(PrefabName);
                proto.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(proto);
                proto.layer = 0;
                SpriteRenderer sr = proto.AddComponent<SpriteRenderer>();
                sr.sprite = ZenSprites.Load("Spr_Barbell.png", Width);
                BoxCollider2D box = proto.AddComponent<BoxCollider2D>();
                box.size = new Vector2(4.656f, 1.2960001f);
                Rigidbody2D rb = proto.AddComponent<Rigidbody2D>();
                rb.mass = 100000f;
                rb.gravityScale = 1f;
                rb.angularDrag = 0.05f;
                PhotonView pv = proto.AddComponent<PhotonView>();
                SetEnum(pv, "Synchronization", 3);
                SetEnum(pv, "OwnershipTransfer", 0);
                NetworkPhysicsObject nob = proto.AddComponent<NetworkPhysicsObject>();
                nob.photonView = pv;
                nob.sendFreq = 2;
                nob.collisionThreshold = 0f;
                nob.shakeAmount = 0f;
                nob.maxShake = 0f;
                nob.playerColThreshold = 1f;
                nob.dmgAmount = 0.5f;
                nob.forceAmount = 1500f;
                nob.speed = 100f;
                nob.bulletPushMultiplier = 1f;
                nob.sleepThreshold = 1f;
                DamageBox dmg = proto.AddComponent<DamageBox>();
                dmg.soundPlaySawDamage = false;
                dmg.towardsCenterOfMap = false;
                dmg.awayFromMe = true;
                dmg.damage = DropSpeed;
                dmg.force = 10000f;
                dmg.setFlyingFor = 1f;
                dmg.shake = 5f;
                dmg.cd = 0.3f;
                dmg.ignoreBlock = true;
                proto.AddComponent<BarbellClank>();
                PhotonNetwork.PrefabPool.RegisterPrefab(PrefabName, proto);
            }
            catch (Exception e)
            {
                Debug.LogError("[EvtaLix] Maximus barbell setup failed: " + e);
            }
        }

        /// <summary>
        /// Sets an instance field by name through reflection, converting the int to the field's
        /// enum type. A missing field or any error is silently ignored.
        /// </summary>
        private static void SetEnum(object target, string field, int value)
        {
            try
            {
                var f = target.GetType().GetField(field, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (f != null) f.SetValue(target, Enum.ToObject(f.FieldType, value));
            }
            catch { }
        }

        /// <summary>
        /// Prunes destroyed barbells first. At three live barbells, the oldest is removed over the
        /// network before a new one spawns. Every path returns false.
        /// </summary>
        protected override bool OnBlockOwner()
        {
            bells.RemoveAll(b => b == null);
            if (bells.Count >= MaxBells)
            {
                GameObject oldest = bells[0];
                bells.RemoveAt(0);
                if (oldest != null) PhotonNetwork.Destroy(oldest);
            }
            // Targets the first enemy ZenUtil.Enemies returns within a radius large enough to
            // cover any map. With no enemy, nothing spawns.
            Player target = ZenUtil.Enemies(player, player.transform.position, 99999f, false).FirstOrDefault();
            if (target == null) return false;
            // Spawns 15 units above the target and launches it downward at 50 units per second.
            Vector3 at = target.transform.position + new Vector3(0f, DropHeight, 0f);
            GameObject bell = PhotonNetwork.Instantiate(PrefabName, at, UnityEngine.Quaternion.identity, 0);
            if (bell == null) return false;
            Rigidbody2D rb = bell.GetComponent<Rigidbody2D>();
            if (rb != null) rb.velocity = new Vector2(0f, -DropSpeed);
            bells.Add(bell);
            // The timed removal skips a barbell that is already destroyed, so a barbell evicted or
            // reset earlier is not destroyed twice.
            Plugin.Instance.ExecuteAfterSeconds(Life, () => { if (bell == null) return; bells.Remove(bell); PhotonNetwork.Destroy(bell); });
            return false;
        }

        protected override void ResetSpawns()
        {
            // Only the owner's client destroys the networked barbells, but every instance clears
            // its list.
            if (player != null && ZenUtil.IsMine(player)) foreach (GameObject bell in bells) if (bell != null) PhotonNetwork.Destroy(bell);
            bells.Clear();
        }
    }
    public class BarbellClank : MonoBehaviour
    {
        private float last = -1f;

        private void OnCollisionEnter2D(Collision2D c)
        {
            if (c == null) return;
            float impact = c.relativeVelocity.magnitude;
            // Ignores impacts slower than 4 and any clank within 0.12 s of the previous one.
            if (impact < 4f || Time.time - last < 0.12f) return;
            last = Time.time;
            // Volume grows with impact up to 50. For example, impact 50 gives (0.15+0.35) × 0.4 =
            // 0.2, and impact 4 gives (0.15+0.028) × 0.4 ≈ 0.071. Pitch varies randomly by a few
            // percent.
            ZenAudio.Play("Sfx_Clank.wav", (0.15f + Mathf.Clamp01(impact / 50f) * 0.35f) * 0.4f, UnityEngine.Random.Range(0.92f, 1.08f));
        }
    }
}
