// J16 summons and pets: Summons gives an extra pick from the pets you lack; a pet follows and attacks; pets stay out of draws.
using System;
using System.Linq;
using EvtaLix.Effects;
using HarmonyLib;
using ModdingUtils.Utils;
using UnityEngine;
using Xunit;

[Collection("Plugin")]
public class J16_SummonTests
{
    static readonly string[] Pets = { "Baby Dragon", "Fairy", "Robot", "Puppy", "Frog", "Bat", "Pet Rock", "Hornet", "Evil Eye",
        "Raven", "Terraprisma", "Magic Mirror", "Cat", "Chicken", "Ghost", "Flying Saucer" };

    static Transform Sprite<T>() where T : Summon =>
        UnityEngine.Object.FindObjectsOfType<Transform>().SingleOrDefault(t => t.name == "Zen_Pet_" + typeof(T).Name);

    [Fact]
    public void Summons_pick_adds_a_pick_from_the_pets_you_lack_and_the_pet_follows_its_owner()
    {
        var (p1, p2) = Kit.Fresh();
        int log = Debug.History.Count;
        // p1 already holds every pet but the robot (held as cards only, so no other companion walks along).
        p1.data.currentCards.AddRange(Pets.Where(t => t != "Robot").Select(Kit.Card));
        GameRunner.PickPhase(p => { if (p == p1) Kit.Give(p1, "Summons"); });

        // The extra pick went through CardChoice with the pet hand: the only pet p1 lacked.
        Assert.Equal("Robot", p1.data.currentCards.Last().cardName);
        Assert.Equal(Pets.Length + 1, p1.data.currentCards.Count);
        Assert.Empty(p2.data.currentCards);
        Assert.NotNull(p1.GetComponentInChildren<PetRobot>());

        // The robot walks along when its owner moves, and lasers the enemy it can see.
        GameRunner.PlayPoint(120, i =>
        {
            if (i == 0) p1.transform.position += Vector3.right * 6f;
            p2.transform.position = p1.transform.position + Vector3.right * 5f;
        });
        Assert.True(Vector2.Distance(Sprite<PetRobot>().position, p1.transform.position) < 5f);
        Assert.True(p2.data.health < p2.data.maxHealth);
        Assert.Equal(0, Kit.Errors(log));
    }

    [Fact]
    public void Pets_are_hidden_from_normal_draws_and_only_the_summon_hand_offers_them()
    {
        var (p1, _) = Kit.Fresh();
        CardInfo robot = Kit.Card("Robot");
        Assert.DoesNotContain(CardChoice.instance.cards, c => Pets.Contains(c.cardName));
        Assert.False(Cards.instance.PlayerIsAllowedCard(p1, robot));
        Assert.True(Cards.instance.PlayerIsAllowedCard(p1, Kit.Card("Summons")));

        // Normal draws (CardChoice.SpawnUniqueCard, with the plugin's patches) never offer a pet.
        CardChoice.instance.pickrID = p1.playerID;
        for (int i = 0; i < 60; i++)
        {
            GameObject drawn = Traverse.Create(CardChoice.instance).Method("SpawnUniqueCard", Vector3.zero, Quaternion.identity).GetValue<GameObject>();
            Assert.DoesNotContain(drawn.GetComponent<CardInfo>().cardName, Pets);
            UnityEngine.Object.Destroy(drawn);
        }

        // Holding every pet: Summons still offers one (the fallback is the whole pet list).
        foreach (string pet in Pets) Kit.Give(p1, pet);
        int before = p1.data.currentCards.Count;
        GameRunner.PickPhase(p => { if (p == p1) Kit.Give(p1, "Summons"); });
        Assert.Equal(before + 2, p1.data.currentCards.Count);
        Assert.Contains(p1.data.currentCards.Last().cardName, Pets);
    }

    [Fact]
    public void Pet_attacks_respect_sight_and_block_and_the_pet_leaves_with_its_card()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Robot");
        Kit.Give(p1, "Puppy");
        // Out of the robot's range (18) and the puppy's (8): nothing happens.
        GameRunner.PlayPoint(150, i => p2.transform.position = p1.transform.position + Vector3.right * 25f);
        Assert.Equal(p2.data.maxHealth, p2.data.health);

        // In range (behind p1, where the walking pets trail) while p2 blocks all the time: the robot's laser is
        // stopped; the puppy's bite when p1 blocks is blocked too, but its stun lands.
        bool stunned = false;
        GameRunner.PlayPoint(100, i =>
        {
            p2.transform.position = p1.transform.position + Vector3.left * 3f;
            p2.data.block.sinceBlock = 0f;
            p1.data.input.blockHeld = i == 30;
            stunned |= p2.data.stunHandler.isStunned;
        });
        Assert.True(stunned);
        Assert.Equal(p2.data.maxHealth, p2.data.health);

        // Removing the card takes the companion away.
        Cards.instance.RemoveCardFromPlayer(p1, p1.data.currentCards.FindIndex(c => c.cardName == "Robot"));
        EngineLoop.Step(2);
        Assert.Null(p1.GetComponentInChildren<PetRobot>());
        Assert.Null(Sprite<PetRobot>());
        Assert.NotNull(Sprite<PetPuppy>());
    }
}
