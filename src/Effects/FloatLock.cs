/*
 * Lifts the player it is attached to by up to 1.2 units and pins them there. Start records the
 * starting height and picks the lift. Hold then zeroes vertical velocity and sets the height in
 * Update, FixedUpdate and LateUpdate, so physics and movement can't shift the player between
 * calls. It has no end of its own; the Fairy destroys it.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using BepInEx;
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Utils.UI;
using UnboundLib.Networking;
using EvtaLix.Cards;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class FloatLock : MonoBehaviour
    {
        private Player p;
        private float startY;
        private float y;
        private float age;

        private void Start()
        {
            p = GetComponent<Player>();
            // If attached to something without a Player, it removes itself.
            if (p == null) { Destroy(this); return; }
            startY = p.transform.position.y;
            // look for a ceiling above and stay 1.2 below it so the lift never pushes into it
            float setY = 1.2f;
            RaycastHit2D g = Physics2D.Raycast(p.transform.position, Vector2.up, setY + 1.2f, ZenUtil.GroundMask);
            // A ceiling within 2.4 units shrinks the lift to leave 1.2 units of room: a ceiling
            // 2.0 above gives 0.8, and one within 1.2 gives 0.
            if (g.collider != null) setY = Mathf.Max(0f, g.distance - 1.2f);
            y = startY + setY;
        }

        private void Hold()
        {
            if (p == null) return;
            Traverse vel = Traverse.Create(p.data.playerVel).Field("velocity");
            Vector2 v = vel.GetValue<Vector2>();
            if (v.y != 0f) vel.SetValue(new Vector2(v.x, 0f));
            // rise smoothly over 0.3s, then nail it
            Vector3 pos = p.transform.position;
            // Smoothstep eases from startY to y over the first 0.3 s and then holds y. Horizontal
            // position and velocity are left alone.
            float want = Mathf.Lerp(startY, y, Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(age / 0.3f)));
            if (pos.y != want) p.transform.position = new Vector3(pos.x, want, pos.z);
        }

        private void Update()
        {
            age += Time.deltaTime;
            Hold();
            if (UnityEngine.Random.value < 0.3f && p != null) ZenFx.Puff(p.transform.position + Vector3.down * 0.8f, TinkerBell.Dust, 1, 0.6f, 0.08f, 0.5f);
        }

        private void FixedUpdate() { Hold(); }
        private void LateUpdate() { Hold(); }
    }
}
