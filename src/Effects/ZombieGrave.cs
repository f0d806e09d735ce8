using System.Linq;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// A grave at the victim's death spot: the headstone shakes and dirt puffs up for 3 seconds,
    /// then, if the victim is still dead and has teammates, the victim's own client raises them.
    /// </summary>
    public class ZombieGrave : MonoBehaviour
    {
        private Player victim;
        private Vector2 risePos, ground;
        private SpriteRenderer stone;
        private float age;
        private bool done;
        private float puff;

        public void Init(Player v, Vector2 where, Vector2 groundPos)
        {
            victim = v; risePos = where; ground = groundPos;
            stone = ZenSprites.MakeSprite("Zen_ZombieStone", ZenSprites.Load("Spr_Tombstone.png", 1.3f),
                ground + Vector2.up * 0.6f, new Color(0.75f, 0.95f, 0.7f), 12);
            stone.transform.SetParent(base.transform, true);
        }

        private void Update()
        {
            if (victim == null || done) { Destroy(gameObject); return; }
            age += Time.deltaTime;
            // t runs from 0 to 1 over the 3-second build-up and drives shake and puff rate.
            float t = Mathf.Clamp01(age / 3f);

            // The headstone shakes harder as the rise approaches.
            float jig = 0.03f + t * 0.12f;
            stone.transform.position = ground + Vector2.up * 0.6f
                + new Vector2(Random.Range(-jig, jig), Random.Range(-jig, jig));
            puff -= Time.deltaTime;
            if (puff <= 0f)
            {
                // The puff interval shrinks from 0.35 to 0.08 s as t goes from 0 to 1.
                puff = Mathf.Lerp(0.35f, 0.08f, t);
                ZenFx.Puff(ground, new Color(0.45f, 0.35f, 0.22f), 2, 3f + t * 4f, 0.15f, 0.4f);
                ZenFx.Puff(ground + Vector2.up * 0.4f, Zombie.Rot, 1, 1.5f, 0.12f, 0.8f);
            }
            if (age < 3f) { return; }

            // Set before the rise so it can only be sent once even if the destroy below is
            // delayed.
            done = true;
            // Only while still dead and with teammates.
            if (ZenUtil.IsMine(victim) && victim.data.dead && ZenUtil.Teammates(victim).Any())
            {
                // A death spot less than 0.5 above the ground is replaced by 1 above the ground.
                Vector2 at = risePos.y < ground.y + 0.5f ? ground + Vector2.up * 1f : risePos;
                Zombie.SendRise(victim, at);
            }
            Destroy(gameObject);
        }
    }
}
