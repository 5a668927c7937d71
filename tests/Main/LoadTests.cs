/*
 * Checks what loading the plug-in with World's cfg produces on the LethalLevelLoader path: the
 * written config, the extended items and unlockables, the recipe lists, the network prefabs, the
 * store text and the per-moon weights. Several tests host twice to check that repeated setup adds
 * nothing twice. The hazard test adds a prefab and removes it in a finally block so the shared
 * list is restored.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using LethalLevelLoader;
using TellaVex;
using Unity.Netcode;
using UnityEngine;
using Xunit;

public class LoadTests
{
    [Fact]
    public void Job1_LoadThroughLethalLevelLoader()
    {
        World.Host();
        string cfg = File.ReadAllText(World.Cfg);
        // The written cfg holds 37 entries, mixing defaults such as Crucible = 150 with World's
        // own Workbench = 99.
        Assert.Equal(37, cfg.Split('\n').Count(l => l.Contains(" = ")));
        Assert.Contains("Crucible = 150", cfg);
        Assert.Contains("Rake Trap By Tag = canyon:4,marsh:10", cfg);
        Assert.Contains("Workbench = 99", cfg);

        // Workbench = 99 from the cfg becomes the unlockable's cost, and Hammer Price = 25 becomes
        // the Hammer's credits worth.
        Assert.Equal(24, Plugin.extMod.ExtendedItems.Count);
        Assert.Equal(new[] { ("Workbench", 99), ("Crucible", 150) }, Plugin.extMod.ExtendedUnlockableItems.Select(u => (u.UnlockableItem.unlockableName, u.ItemCost)));
        ExtendedItem silk = Plugin.extMod.ExtendedItems[0], hammer = Plugin.extMod.ExtendedItems[1], saw = Plugin.extMod.ExtendedItems[2];
        // Silk has no level matching, while the Hammer spawns on the Vanilla and Custom tags at
        // rarity 40; the Hammer is buyable and the Saw is not.
        Assert.Null(silk.LevelMatchingProperties);
        Assert.Equal(new[] { ("Vanilla", 40), ("Custom", 40) }, hammer.LevelMatchingProperties.levelTags.Select(t => (t.Name, t.Rarity)));
        Assert.True(hammer.IsBuyableItem);
        Assert.Equal(25, hammer.Item.creditsWorth);
        Assert.False(saw.IsBuyableItem);

        // The first recipe of each station is checked, including the workbench Plank recipe that
        // needs tool 1, the same tool the Saw adds in CraftingTests.
        Assert.Equal("Plank", Plugin.workbench[0].product[0].itemName);
        Assert.Equal(new short[] { 19, 1 }, Plugin.workbench[0].ingredients[0]);
        Assert.Equal(new short[] { 1 }, Plugin.workbench[0].tools);
        Assert.Equal("Iron ingot", Plugin.crucible[0].product[0].itemName);
        Assert.Equal(new[] { "Plank", "Stick" }, Plugin.sawmill.Take(2).Select(r => r.product[0].itemName));
        Assert.Equal("Paper", Plugin.crusher[0].product[0].itemName);
        Assert.Contains(NetworkManager.NetworkPrefabs, p => p.name == "CyneRaSpawn");
        Assert.Contains(NetworkManager.NetworkPrefabs, p => p.name == "RakeTrap0");
        Assert.Contains(Plugin.extMod, PatchedContent.ExtendedMods);
        Assert.Contains(World.Item("Tonic"), StartOfRound.Instance.allItemsList.itemsList);
    }

    [Fact]
    public void Job3_StoreListsTheUpgradesOnce()
    {
        World.Host();
        // Hosting twice must not list the upgrades twice: splitting on Workbench must leave
        // exactly one piece after the first.
        World.Host();
        string store = Object.FindObjectsOfType<Terminal>()[0].terminalNodes.allKeywords[7].specialKeywordResult.displayText;
        Assert.Contains("SHIP UPGRADES:\n* Workbench    //    Price: $99\n* Crucible    //    Price: $150\n* Loud horn", store);
        Assert.Single(store.Split("Workbench").Skip(1));
    }

    [Fact]
    public void Job4_RoundSetUp()
    {
        World.Host();
        // Recipe counts taken after the first host must not grow on the second.
        int workbench = Plugin.workbench.Count, crucible = Plugin.crucible.Count;
        World.Host();
        Assert.True(GlobalSpawner.Instance.IsSpawned);
        Assert.Equal(workbench, Plugin.workbench.Count);
        Assert.Equal(crucible, Plugin.crucible.Count);

        // Yield sign, listed under Works as Hammer in World's cfg, gets tool 0.
        Assert.Equal(0, World.Item("Yield sign").spawnPrefab.GetComponent<Ingredient>().tool);
        // Bell's second id, 70, comes from the Bell;70 entry in World's cfg.
        Assert.Equal(new short[] { 35, 70 }, World.Item("Bell").spawnPrefab.transform.Ids());
        Assert.Equal(new short[] { 19, 33 }, World.Item("Cookie pan").spawnPrefab.transform.Ids());
        Assert.Equal(new short[] { 49 }, World.Item("Zap gun").spawnPrefab.transform.Ids());
        Ingredient engine = World.Item("V-type engine").spawnPrefab.GetComponent<Ingredient>();
        Assert.Equal(new short[] { 31, 59 }, engine.ingredient);
        Assert.Equal(6, engine.tool);
        Assert.Contains(Plugin.workbench, r => r.product[0].itemName == "Homemade flashbang" && r.tools.SequenceEqual(new short[] { 8 }) && r.quantity == 10);
        Assert.Equal(4, Plugin.crucible.Count(r => r.product[0].itemName == "Gold bar"));
        Assert.Contains(Plugin.workbench, r => r.product[0].itemName == "Key" && r.ingredients[0][0] == 36);

        // The custom line Rope : 1 : 0 : 56;2 : 5 maps to quantity 1, tool 0, ingredient 56 with
        // count 2, and priority 5; min 2 tells this recipe apart from any other Rope recipe.
        Recipe rope = Plugin.workbench.Single(r => r.product[0].itemName == "Rope" && r.min == 2);
        Assert.Equal(new short[] { 56, 2 }, rope.ingredients[0]);
        Assert.Equal(new short[] { 0 }, rope.tools);
        Assert.Equal((1, 5), (rope.quantity, rope.priority));
        Assert.Contains(Plugin.crucible, r => r.product.Select(p => p.itemName).SequenceEqual(new[] { "Iron frame", "Metal bar" }));
        Assert.Contains(Plugin.sawmill, r => r.product[0].itemName == "Stick" && r.quantity == 3);
        // The custom crusher line gives x as its tool, so it is logged as invalid and only one
        // crusher recipe remains.
        Assert.Single(Plugin.crusher);
        Assert.Contains(World.Log, l => l.Contains("Invalid config for Custom Recipes"));
    }

    [Fact]
    public void Job5_RakeTrapWeightsOnMoons()
    {
        World.Host();
        // Each moon's weights for the rake prefab are read at curve time 0; the By Key values 5
        // and 3 show up as the last entries for Experimentation and Assurance.
        var weights = PatchedContent.ExtendedLevels.ToDictionary(l => l.NumberlessPlanetName, l => l.SelectableLevel.spawnableOutsideObjects
            .Where(o => o.spawnableObject.name == "RakeTrap0").Select(o => o.randomAmount.Evaluate(0)));
        Assert.Equal(new float[] { 8, 5 }, weights["Experimentation"]);
        Assert.Equal(new float[] { 8, 4, 3 }, weights["Assurance"]);
        Assert.Equal(new float[] { 8, 10 }, weights["March"]);
    }

    [Fact]
    public void Job6_SceneItemsGetTheirPrefabsIngredients()
    {
        World.Host();
        // Objects made in the scene before StartOfRound.Start pick up the Ingredient data of their
        // Item's prefab when Start runs.
        var bolt = new GameObject("Big bolt").AddComponent<GrabbableObject>();
        bolt.itemProperties = World.Item("Big bolt");
        var sign = new GameObject("Yield sign").AddComponent<GrabbableObject>();
        sign.itemProperties = World.Item("Yield sign");
        StartOfRound.Instance.Start();
        Assert.Equal(new short[] { 31 }, bolt.Ids());
        Assert.Equal(0, sign.GetComponent<Ingredient>().tool);
    }

    [Fact]
    public void Job16And17_ApparatusAndHazardsInside()
    {
        World.Host();
        var mine = new GameObject("Add-on mine", asset: true);
        // The add-on mine is added before landing so that every map spot lists it, and it is
        // removed in finally so later tests see the list unchanged.
        Plugin.hazardInside.Add(mine);
        try
        {
            RoundManager.Instance.LandOn(SelectableLevel.Moons[0]);
        }
        finally { Plugin.hazardInside.Remove(mine); }
        // The Apparatus carries ingredient id 48.
        Assert.Contains((short)48, World.Items("Apparatus").Single().Ids());
        Assert.All(Object.FindObjectsOfType<RandomMapObject>(), spot => Assert.Contains(mine, spot.spawnablePrefabs));
    }
}
