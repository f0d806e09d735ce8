/*
 * Spawns hopping books that chase an enemy and bite them. The owner's client picks an enemy and
 * broadcasts an RPC, so every client spawns a book above the owner. Books sit in a static list and
 * are found across clients by owner id plus a per-owner index, which the shot and bite RPCs use.
 * Each client moves and animates its own copy and destroys enemy bullets that touch it. The
 * shooter's client reports a bullet's damage, and the owner's client alone deals the bite and then
 * broadcasts it. A book leaves the list when destroyed: by a reset, its lifetime, lost hit points,
 * a finished bite or being displaced past MaxBooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using BepInEx;
using UnityEngine;
using UnityEngine.UI;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Utils.UI;
using UnboundLib.Networking;
using EvtaLix.Cards;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class BookOfMonsters : BlockAbility
    {
        public const float Damage = 50f;
        public const int MaxBooks = 3;
        public const float Speed = 9f;
        public const float Life = 8f;
        public const float Size = 1.3f;

        /// <summary>
        /// Entries are removed in MonsterBook.OnDestroy; destroyed entries still listed compare
        /// equal to null, which is why lookups and RPCA_Spawn skip nulls.
        /// </summary>
        internal static readonly List<MonsterBook> books = new List<MonsterBook>();

        /// <summary>
        /// Each spawn sends the current value and then increments it, so the indices 0, 1, 2 and so
        /// on name this owner's books identically on every client.
        /// </summary>
        private int nextIndex;

        protected override float BaseCooldown { get { return 0f; } }

        protected override bool OnBlockOwner()
        {
            // FirstOrDefault takes the first enemy the query returns; with no enemy nothing
            // spawns.
            Player target = ZenUtil.Enemies(player, player.transform.position, 99999f, false).FirstOrDefault();
            if (target == null) return false;
            Vector2 spot = (Vector2)player.transform.position + Vector2.up * 0.8f;
            NetworkingManager.RPC(typeof(BookOfMonsters), nameof(RPCA_Spawn), player.playerID, nextIndex++, target.playerID, spot.x, spot.y);
            return false;
        }

        /// <summary>
        /// Runs on every client; where the owner can't be found locally, the spawn is skipped on
        /// that client.
        /// </summary>
        [UnboundRPC]
        private static void RPCA_Spawn(int ownerId, int index, int targetId, float x, float y)
        {
            Player o = ZenUtil.GetPlayer(ownerId);
            if (o == null) return;
            books.RemoveAll(b => b == null);
            // the oldest ones make room for the new one
            List<MonsterBook> mine = books.Where(b => b.OwnerId == ownerId).ToList();
            // Books are appended in spawn order, so mine lists the oldest first, and the loop
            // poofs the first Count - MaxBooks + 1 of them. With 3 existing and MaxBooks 3, only i
            // = 0 runs, so one goes and 3 remain after the add; with 2 existing, 0 <= -1 fails and
            // none go.
            for (int i = 0; i <= mine.Count - MaxBooks; i++) mine[i].Poof();

            SpriteRenderer sr = ZenSprites.MakeSprite("Zen_MonsterBook", ZenSprites.Load("Spr_MonsterBook.png", Size), new Vector2(x, y), Color.white, 15);
            MonsterBook b2 = sr.gameObject.AddComponent<MonsterBook>();
            // The target id is resolved locally and may be null; Update then picks a new target.
            b2.Init(o, ZenUtil.GetPlayer(targetId), index, sr);
            books.Add(b2);
            ZenFx.Puff(new Vector2(x, y), new Color(0.35f, 0.15f, 0.3f, 0.9f), 8, 4f, 0.15f, 0.4f);
        }

        /// <summary>
        /// Plays the bite on the matching book on every client; the owner's client has already
        /// dealt the damage before sending this.
        /// </summary>
        [UnboundRPC]
        private static void RPCA_Chomp(int ownerId, int index, int victimId)
        {
            Player v = ZenUtil.GetPlayer(victimId);
            foreach (MonsterBook b in books)
                if (b != null && b.OwnerId == ownerId && b.Index == index) { b.Chomp(v); return; }
        }

        /// <summary>
        /// Called only from the shooter's client, so each bullet's damage is sent by one client.
        /// </summary>
        internal static void SendShot(int ownerId, int index, float damage)
        {
            NetworkingManager.RPC(typeof(BookOfMonsters), nameof(RPCA_Shot), ownerId, index, damage);
        }

        /// <summary>
        /// Applies the reported damage to the matching book on every client, keeping hit points in
        /// step; it iterates over a copy of the list.
        /// </summary>
        [UnboundRPC]
        private static void RPCA_Shot(int ownerId, int index, float damage)
        {
            foreach (MonsterBook b in books.ToArray())
                if (b != null && b.OwnerId == ownerId && b.Index == index) { b.TakeShot(damage); return; }
        }

        internal static void SendChomp(Player owner, int index, Player victim)
        {
            NetworkingManager.RPC(typeof(BookOfMonsters), nameof(RPCA_Chomp), owner.playerID, index, victim.playerID);
        }

        /// <summary>
        /// Poofs this owner's books on the local client.
        /// </summary>
        protected override void ResetSpawns()
        {
            if (player == null) return;
            foreach (MonsterBook b in books.ToArray())
                if (b != null && b.OwnerId == player.playerID) b.Poof();
        }
    }

    // Hops along the floor towards a foe, bites on contact, then vanishes.
    // 100 hp each; enemy shots that touch a book are stopped by it.
    public class MonsterBook : MonoBehaviour
    {
        public const float ChompTime = 0.8f;

        /// <summary>
        /// With Index, this is the key the RPCs match on; both are set in Init.
        /// </summary>
        internal int OwnerId;
        internal int Index;
        public const float MaxHp = 100f;

        private float hp = MaxHp;
        /// <summary>
        /// Negative while hopping. From the bite on it counts seconds of the chomp, and any value
        /// &gt;= 0 makes Chomp ignore later calls.
        /// </summary>
        private float chompAge = -1f;
        private Player owner;
        private Player target;
        private Player victim;
        private SpriteRenderer sr;
        private Sprite shut;
        private Sprite open;
        private float age;
        private float hopPhase;
        private float vy;
        private Vector2 chompOffset;
        /// <summary>
        /// Set by Poof, so repeated Poof or TakeShot calls do nothing and Update destroys the
        /// object.
        /// </summary>
        private bool gone;
        /// <summary>
        /// Stops the owner's client from dealing the bite again, since the chomp only starts once
        /// RPCA_Chomp runs.
        /// </summary>
        private bool bitSent;
        private float flash;   // brief red flicker when a shot connects

        // Bullets aren't on any physics layer this build, so it has to watch for
        // them itself - the shots are found once per frame.
        private static ProjectileHit[] bullets = new ProjectileHit[0];
        /// <summary>
        /// The first book to call CheckShots in a new frame refreshes the shared bullet array and
        /// clears used for all books.
        /// </summary>
        private static int bulletsFrame = -1;
        /// <summary>
        /// Instance ids of bullets already claimed this frame. Destroy only takes effect at the end
        /// of the frame, so a claimed bullet still appears for the other books, and this set stops
        /// it from hitting more than one.
        /// </summary>
        private static readonly HashSet<int> used = new HashSet<int>();

        private void CheckShots()
        {
            if (bulletsFrame != Time.frameCount)
            {
                bulletsFrame = Time.frameCount;
                bullets = UnityEngine.Object.FindObjectsOfType<ProjectileHit>();
                used.Clear();
            }
            Vector2 me = transform.position;
            float r = 0.9f;
            foreach (ProjectileHit b in bullets)
            {
                // Bullets with no owner or from the owner's own team pass through.
                if (b == null || b.ownPlayer == null || b.ownPlayer.teamID == owner.teamID) continue;
                if (used.Contains(b.GetInstanceID())) continue;
                if (Vector2.Distance(b.transform.position, me) > r) continue;
                used.Add(b.GetInstanceID());
                // only the shooter's client reports the damage; everyone sees it pop
                if (ZenUtil.IsMine(b.ownPlayer)) BookOfMonsters.SendShot(OwnerId, Index, b.damage);
                ZenFx.Puff(b.transform.position, new Color(0.75f, 0.7f, 0.55f, 0.9f), 4, 3f, 0.1f, 0.3f);
                Destroy(b.transform.root.gameObject);
            }
        }

        /// <summary>
        /// At 100 hp, a 55 damage shot leaves 45 and a red flash for 0.12 s; a second 55 shot
        /// reaches -10 and the book poofs.
        /// </summary>
        internal void TakeShot(float dmg)
        {
            if (gone) return;
            hp -= dmg;
            flash = 0.12f;
            if (hp <= 0f) Poof();
        }

        public void Init(Player o, Player t, int index, SpriteRenderer r)
        {
            owner = o;
            target = t;
            OwnerId = o.playerID;
            Index = index;
            sr = r;
            shut = r.sprite;
            open = ZenSprites.Load("Spr_MonsterBookBite.png", BookOfMonsters.Size);
            // The first Update starts with this upward speed, so a new book opens with a hop.
            vy = 8f;
            // OnDestroy unhooks Kill and drops the book from the shared list.
            ZenCleanup.OnReset += Kill;
        }

        private void OnDestroy()
        {
            ZenCleanup.OnReset -= Kill;
            BookOfMonsters.books.Remove(this);
        }

        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        internal void Poof()
        {
            if (gone) return;
            gone = true;
            ZenFx.Puff(transform.position, new Color(0.75f, 0.7f, 0.55f, 0.9f), 10, 4f, 0.14f, 0.5f);
            Destroy(gameObject);
        }

        /// <summary>
        /// The offset is the book's position relative to the victim, clamped to length 1: a book at
        /// (3, 0) biting a victim at (0, 0) rides at (1, 0) from them.
        /// </summary>
        internal void Chomp(Player v)
        {
            if (chompAge >= 0f) return;
            chompAge = 0f;
            victim = v;
            chompOffset = v != null ? Vector2.ClampMagnitude((Vector2)transform.position - (Vector2)v.transform.position, 1f) : Vector2.zero;
            ZenFx.Puff(transform.position, new Color(0.7f, 0.05f, 0.05f), 10, 5f, 0.16f, 0.45f);
        }

        private void Update()
        {
            if (owner == null || gone) { Destroy(gameObject); return; }
            float dt = Time.deltaTime;
            age += dt;

            // During a bite the book rides the victim with a shake and a tilt, flips between open
            // and shut sprites, and poofs after ChompTime; lifetime, shots and movement are
            // skipped.
            if (chompAge >= 0f)
            {
                chompAge += dt;
                Vector2 onTopOf = victim != null ? (Vector2)victim.transform.position + chompOffset : (Vector2)transform.position;
                transform.position = onTopOf + new Vector2(UnityEngine.Mathf.Sin(chompAge * 55f) * 0.12f, 0f);
                transform.rotation = Quaternion.Euler(0f, 0f, UnityEngine.Mathf.Sin(chompAge * 40f) * 25f);
                sr.sprite = UnityEngine.Mathf.Sin(chompAge * 30f) > 0f ? open : shut;
                if (UnityEngine.Random.value < 0.3f) ZenFx.Puff(transform.position, new Color(0.7f, 0f, 0f), 1, 3f, 0.1f, 0.4f);
                if (chompAge > ChompTime) Poof();
                return;
            }

            // A book that never bites poofs after Life (8 s).
            if (age > BookOfMonsters.Life) { Poof(); return; }

            CheckShots();
            if (gone) return;

            if (flash > 0f)
            {
                flash -= dt;
                sr.color = flash > 0f ? new Color(1f, 0.45f, 0.45f) : Color.white;
            }

            // With no enemy found, goal becomes the book's own position and it stops moving
            // sideways.
            if (target == null || !ZenUtil.IsActive(target))
            {
                target = ZenUtil.Enemies(owner, transform.position, 99999f, false).FirstOrDefault();
            }

            Vector2 p = transform.position;
            Vector2 goal = target != null ? (Vector2)target.transform.position : p;
            // walk along the floor towards them
            float dx = goal.x - p.x;
            // The step is capped at the remaining distance, so it never overshoots: with dx 0.05
            // and dt 0.016, Speed * dt is 0.144 and the book moves 0.05.
            p.x += UnityEngine.Mathf.Sign(dx) * UnityEngine.Mathf.Min(UnityEngine.Mathf.Abs(dx), BookOfMonsters.Speed * dt);
            // hop: gravity, bounce off the floor, and hop up at walls
            RaycastHit2D ground = Physics2D.Raycast(p + Vector2.up * 0.3f, Vector2.down, 1.05f, ZenUtil.GroundMask);
            if (ground.collider != null && vy <= 0f)
            {
                p.y = ground.point.y + 0.65f;
                vy = 9f + UnityEngine.Random.Range(0f, 3f);
            }
            else
            {
                vy -= 30f * dt;
                p.y += vy * dt;
            }
            // When the target is more than 3.5 units above or below, the book moves vertically
            // towards it at 5.4 units/s and stops falling.
            if (target != null && UnityEngine.Mathf.Abs(goal.y - p.y) > 3.5f)
            {
                p.y = UnityEngine.Mathf.MoveTowards(p.y, goal.y, 5.4f * dt);
                vy = UnityEngine.Mathf.Max(vy, 0f);
            }
            // A book inside ground is pushed up at 9 units/s, which carries it over walls.
            if (Physics2D.OverlapCircle(p, 0.39000002f, ZenUtil.GroundMask) != null) p.y += 9f * dt;
            transform.position = p;

            hopPhase += dt;
            sr.sprite = UnityEngine.Mathf.Sin(hopPhase * 16f) > 0.5f ? open : shut;
            transform.localScale = new Vector3(dx >= 0f ? 1f : -1f, 1f, 1f);
            // Tilt is 2 degrees per unit of vertical speed, clamped to ±20: vy 12 gives 24,
            // clamped to 20, mirrored when facing left.
            transform.rotation = Quaternion.Euler(0f, 0f, UnityEngine.Mathf.Clamp(vy * 2f, -20f, 20f) * (dx >= 0f ? 1f : -1f));

            if (bitSent || !ZenUtil.IsMine(owner) || target == null) return;
            // Reach is the target's hit radius plus 0.585 (Size 1.3 × 0.45).
            if (Vector2.Distance(p, target.transform.position) > ZenUtil.HitRadius(target) + BookOfMonsters.Size * 0.45f) return;
            bitSent = true;
            ZenUtil.Damage(owner, target, BookOfMonsters.Damage, (Vector2)target.transform.position - p);
            // Damage is dealt here, before the RPC, so other clients only play the animation.
            BookOfMonsters.SendChomp(owner, Index, target);
        }
    }
}
