// Stands in for the game's card classes (Assembly-CSharp, global namespace): card data, stats applied on pick, the pick screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public enum PickerType { Team, Player }

/// <summary>
/// A bare UnityEngine.Object subclass with no members in this stub; the game's CardCategory is a
/// ScriptableObject.
/// </summary>
public class CardCategory : UnityEngine.Object { }

public class CardInfoStat
{
    public enum SimpleAmount { notAssigned, aLittleBitOf, Some, aLotOf, aHugeAmountOf, slightlyLower, lower, aLotLower, slightlySmaller, smaller }
    public bool positive;
    public string amount;
    public string stat;
    public SimpleAmount simepleAmount;
}

public class CardThemeColor
{
    public enum CardThemeColorType { DestructiveRed, FirepowerYellow, DefensiveBlue, TechWhite, EvilPurple, PoisonGreen, NatureBrown, ColdBlue, MagicPink, DefensiveWhite }
    public CardThemeColorType themeType;
    public Color bgColor;
    public Color targetColor;
}

public class CardInfo : MonoBehaviour
{
    public enum Rarity { Common, Uncommon, Rare }
    public string cardName = "";
    public string cardDestription = "";
    public Rarity rarity;
    public CardThemeColor.CardThemeColorType colorTheme;
    public CardInfoStat[] cardStats = new CardInfoStat[0];
    public GameObject cardArt;
    public GameObject cardBase;
    public bool allowMultiple = true;
    public CardInfo sourceCard;
    public CardCategory[] categories = new CardCategory[0];
    public CardCategory[] blacklistedCategories = new CardCategory[0];
}

// Applies the card's Gun / CharacterStatModifiers / Block fields to a player (multipliers multiply, additions add) and undoes them.
public class ApplyCardStats : MonoBehaviour
{
    private readonly Dictionary<int, List<GameObject>> added = new Dictionary<int, List<GameObject>>();

    private T Part<T>() where T : Component => GetComponent<T>() ?? GetComponentInChildren<T>(true);

    private static float Div(float a, float b) => Mathf.Abs(b) < 1e-6f ? a : a / b;

    public void ApplyTo(Player player) => Apply(player, true);
    public void RemoveFrom(Player player) => Apply(player, false);

    private void Apply(Player player, bool on)
    {
        if (player == null || player.data == null) return;
        CharacterData data = player.data;
        int sign = on ? 1 : -1;
        Func<float, float, float> mul = (v, m) => on ? v * m : Div(v, m);

        Gun c = Part<Gun>();
        Gun g = data.weaponHandler != null ? data.weaponHandler.gun : null;
        if (c != null && g != null)
        {
            g.damage = mul(g.damage, c.damage);
            g.bulletDamageMultiplier = mul(g.bulletDamageMultiplier, c.bulletDamageMultiplier);
            g.attackSpeed = mul(g.attackSpeed, c.attackSpeed);
            g.attackSpeedMultiplier = mul(g.attackSpeedMultiplier, c.attackSpeedMultiplier);
            g.reloadTime = mul(g.reloadTime, c.reloadTime);
            g.projectileSpeed = mul(g.projectileSpeed, c.projectileSpeed);
            g.projectielSimulatonSpeed = mul(g.projectielSimulatonSpeed, c.projectielSimulatonSpeed);
            g.gravity = mul(g.gravity, c.gravity);
            g.speedMOnBounce = mul(g.speedMOnBounce, c.speedMOnBounce);
            g.dmgMOnBounce = mul(g.dmgMOnBounce, c.dmgMOnBounce);
            g.knockback = mul(g.knockback, c.knockback);
            g.reloadTimeAdd += sign * c.reloadTimeAdd;
            g.spread += sign * c.spread;
            g.evenSpread += sign * c.evenSpread;
            g.drag += sign * c.drag;
            g.timeBetweenBullets += sign * c.timeBetweenBullets;
            g.reflects += sign * c.reflects;
            g.numberOfProjectiles += sign * c.numberOfProjectiles;
            g.bursts += sign * c.bursts;
            g.smartBounce += sign * c.smartBounce;
            g.randomBounces += sign * c.randomBounces;
            if (on && c.ignoreWalls) g.ignoreWalls = true;
            if (on && c.unblockable) g.unblockable = true;
            if (on && c.destroyBulletAfter > 0f) g.destroyBulletAfter = c.destroyBulletAfter;
            if (on && c.projectileColor != Color.black) g.projectileColor = c.projectileColor;
            if (c.objectsToSpawn != null && c.objectsToSpawn.Length > 0)
            {
                var list = g.objectsToSpawn != null ? g.objectsToSpawn.ToList() : new List<ObjectsToSpawn>();
                if (on) list.AddRange(c.objectsToSpawn);
                else foreach (ObjectsToSpawn o in c.objectsToSpawn) list.Remove(o);
                g.objectsToSpawn = list.ToArray();
            }
            GunAmmo ammo = g.GetComponentInChildren<GunAmmo>();
            if (ammo != null && c.ammo != 0)
            {
                ammo.maxAmmo = Mathf.Max(1, ammo.maxAmmo + sign * c.ammo);
                ammo.ReloadAmmo(false);
            }
        }

        CharacterStatModifiers s = Part<CharacterStatModifiers>();
        CharacterStatModifiers ps = data.stats;
        if (s != null && ps != null)
        {
            float oldMax = data.maxHealth;
            data.maxHealth = mul(data.maxHealth, s.health);
            data.health = oldMax > 0f ? data.health * data.maxHealth / oldMax : data.maxHealth;
            ps.movementSpeed = mul(ps.movementSpeed, s.movementSpeed);
            ps.jump = mul(ps.jump, s.jump);
            ps.gravity = mul(ps.gravity, s.gravity);
            ps.sizeMultiplier = mul(ps.sizeMultiplier, s.sizeMultiplier);
            ps.lifeSteal += sign * s.lifeSteal;
            ps.regen += sign * s.regen;
            if (data.healthHandler != null) data.healthHandler.regeneration += sign * s.regen;
            ps.secondsToTakeDamageOver += sign * s.secondsToTakeDamageOver;
            ps.numberOfJumps += sign * s.numberOfJumps;
            data.jumps = Mathf.Max(1, data.jumps + sign * s.numberOfJumps);
            data.currentJumps = data.jumps;
            ps.respawns += sign * s.respawns;
            ps.remainingRespawns = Mathf.Max(0, ps.remainingRespawns + sign * s.respawns);
            if (s.AddObjectToPlayer != null)
            {
                if (!added.TryGetValue(player.playerID, out var mine)) added[player.playerID] = mine = new List<GameObject>();
                if (on)
                {
                    GameObject go = Instantiate(s.AddObjectToPlayer, player.transform.position, Quaternion.identity, player.transform);
                    go.SetActive(true);
                    mine.Add(go);
                    ps.objectsAddedToPlayer.Add(go);
                }
                else if (mine.Count > 0)
                {
                    GameObject go = mine[mine.Count - 1];
                    mine.RemoveAt(mine.Count - 1);
                    ps.objectsAddedToPlayer.Remove(go);
                    if (go != null) Destroy(go);
                }
            }
            ps.ConfigureMassAndSize();
        }

        Block b = Part<Block>();
        Block pb = data.block;
        if (b != null && pb != null)
        {
            pb.cdMultiplier = mul(pb.cdMultiplier, b.cdMultiplier);
            pb.cdAdd += sign * b.cdAdd;
            pb.additionalBlocks += sign * b.additionalBlocks;
        }
    }
}

public class CardChoice : MonoBehaviour
{
    private static CardChoice inst;
    public static CardChoice instance
    {
        get
        {
            if (inst == null)
            {
                var go = new GameObject("CardChoice");
                DontDestroyOnLoad(go);
                inst = go.AddComponent<CardChoice>();
            }
            return inst;
        }
    }

    public CardInfo[] cards = new CardInfo[0];
    public bool IsPicking;
    public int pickrID = -1;
    public int picks;
    public int cardsToSpawn = 5;
    // Which offered card the pick takes (the host's choice); clamped to the hand.
    public int hostPickIndex;
    public List<GameObject> spawnedCards = new List<GameObject>();
    private PickerType pickerType;

    /// <summary>
    /// Unlike the game's pick, which waits for the picking player to choose a card, this stub waits
    /// a single frame after dealing the hand and then takes the card at hostPickIndex by itself.
    /// </summary>
    public IEnumerator DoPick(int picksToSet, int picketIDToSet, PickerType pType = PickerType.Player)
    {
        picks = picksToSet;
        pickrID = picketIDToSet;
        pickerType = pType;
        IsPicking = true;
        while (picks > 0)
        {
            spawnedCards.Clear();
            for (int i = 0; i < cardsToSpawn; i++)
            {
                GameObject card = SpawnUniqueCard(new Vector3(i * 8f - 16f, 0f, 0f), Quaternion.identity);
                if (card != null) spawnedCards.Add(card);
            }
            yield return null;
            if (spawnedCards.Count == 0) break;
            int[] ids = spawnedCards.Select(c => c.GetComponent<PhotonView>().ViewID).ToArray();
            GameObject chosen = spawnedCards[Mathf.Clamp(hostPickIndex, 0, spawnedCards.Count - 1)];
            RPCA_DoEndPick(ids, chosen.GetComponent<PhotonView>().ViewID, 0, pickrID);
            picks--;
        }
        IsPicking = false;
    }

    private IEnumerable<Player> Pickers()
    {
        foreach (Player p in PlayerManager.instance.players)
            if (p != null && (pickerType == PickerType.Team ? p.teamID == pickrID : p.playerID == pickrID)) yield return p;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private GameObject SpawnUniqueCard(Vector3 pos, Quaternion rot)
    {
        Player picker = Pickers().FirstOrDefault();
        var taken = new HashSet<CardInfo>(spawnedCards.Where(c => c != null).Select(c => c.GetComponent<CardInfo>().sourceCard));
        // ModdingUtils' rules decide what the picker may be offered (hidden cards, one-of cards, validation functions).
        var pool = cards.Where(c => c != null && !taken.Contains(c)
            && ModdingUtils.Utils.Cards.instance.PlayerIsAllowedCard(picker, c)).ToList();
        if (pool.Count == 0) return null;
        CardInfo pick = pool[UnityEngine.Random.Range(0, pool.Count)];
        GameObject card = Spawn(pick.gameObject, pos, rot);
        card.GetComponent<CardInfo>().sourceCard = pick;
        return card;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private GameObject Spawn(GameObject objToSpawn, Vector3 pos, Quaternion rot)
    {
        GameObject card = Instantiate(objToSpawn, pos, rot);
        card.SetActive(true);
        if (card.GetComponent<PhotonView>() == null) card.AddComponent<PhotonView>();
        CardInfo info = card.GetComponent<CardInfo>();
        if (info != null && info.sourceCard == null) info.sourceCard = objToSpawn.GetComponent<CardInfo>();
        return card;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_DoEndPick(int[] cardIDs, int targetCardID, int theInvokeID, int pickId)
    {
        PhotonView view = PhotonNetwork.GetPhotonView(targetCardID);
        CardInfo chosen = view != null ? view.GetComponent<CardInfo>() : null;
        CardInfo source = chosen != null ? (chosen.sourceCard ?? chosen) : null;
        if (source != null)
            foreach (Player p in Pickers().ToList())
                ModdingUtils.Utils.Cards.instance.AddCardToPlayer(p, source, false, "", 0f, 0f, true);
        foreach (int id in cardIDs)
        {
            PhotonView v = PhotonNetwork.GetPhotonView(id);
            if (v != null) Destroy(v.gameObject);
        }
        spawnedCards.Clear();
    }
}

public class CardChoiceVisuals : MonoBehaviour
{
    private static CardChoiceVisuals inst;
    public static CardChoiceVisuals instance
    {
        get
        {
            if (inst == null)
            {
                var go = new GameObject("CardChoiceVisuals");
                DontDestroyOnLoad(go);
                inst = go.AddComponent<CardChoiceVisuals>();
            }
            return inst;
        }
    }
    public bool isShowinig;
    public int currentPicker = -1;

    /// <summary>
    /// Show and Hide only record these two fields in this stub, and animateIn is ignored; the
    /// game's CardChoiceVisuals also displays and animates the pick-screen visuals.
    /// </summary>
    public void Show(int pickerID, bool animateIn = false) { isShowinig = true; currentPicker = pickerID; }
    public void Hide() { isShowinig = false; }
}

public class CardVisuals : MonoBehaviour
{
    private bool isSelected;
    public Action<bool> toggleSelectionAction;

    public void ChangeSelected(bool setSelected)
    {
        isSelected = setSelected;
        toggleSelectionAction?.Invoke(setSelected);
    }
}

public class CardRarityColor : MonoBehaviour { }

public class CardBarButton : MonoBehaviour
{
    private CardInfo card;

    public void SetCard(CardInfo c) { card = c; }
    public CardInfo Card => card;
}

// One player's bar of card squares (a child object with a CardBarButton per card).
public class CardBar : MonoBehaviour
{
    public void AddCard(CardInfo card)
    {
        var go = new GameObject("CardSquare", typeof(RectTransform));
        go.transform.SetParent(transform, false);
        go.AddComponent<CardBarButton>().SetCard(card);
    }

    public void ClearBar()
    {
        foreach (CardBarButton b in GetComponentsInChildren<CardBarButton>(true)) Destroy(b.gameObject);
    }

    public CardBarButton[] Buttons() => GetComponentsInChildren<CardBarButton>(true);
}
