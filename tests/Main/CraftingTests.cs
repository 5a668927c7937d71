/*
 * Drives the crafting stations of one shared loaded game through World's helpers: items are placed
 * on a station or held, a trigger is interacted with, and the loose items left in the scene are
 * counted. Each test hosts a fresh save, and Job21 edits the shared recipe lists and restores them
 * before it returns.
 */
using System.Linq;
using TellaVex;
using UnityEngine;
using Xunit;
using Random = UnityEngine.Random;

public class CraftingTests
{
    [Fact]
    public void Job7_WorkbenchCraftsWhatMatchesARecipe()
    {
        var player = World.Host();
        var bench = World.Buy<Workbench>("Workbench");
        // A lone Log on a bench with no tools crafts nothing, so the Log is still there afterward.
        player.Put(bench, "Log");
        player.Interact("Craft");
        Assert.Equal("Log", World.Items("Log").Single().itemProperties.itemName);

        player.Give("Saw");
        // Handing over the Saw as an upgrade is what lets the next Craft turn the Log into a
        // Plank.
        player.Interact("Upgrade");
        player.Interact("Craft");
        GrabbableObject plank = World.Items("Plank").Single();
        Assert.Empty(World.Items("Log"));
        // The Plank appears at the bench's spawn point and is worth 25, not the 20 that Give set
        // on the Log.
        Assert.Equal((bench.spawnPos.position, 25), (plank.transform.position, plank.scrapValue));

        // Two Logs together match no recipe, so both stay and the earlier Plank is still the only
        // one.
        player.Put(bench, "Log", "Log");
        player.Interact("Craft");
        Assert.Equal(2, World.Items("Log").Count);
        Assert.Single(World.Items("Plank"));
    }

    [Fact]
    public void Job8_WorkbenchTakesEachToolItCanOnce()
    {
        var player = World.Host();
        var bench = World.Buy<Workbench>("Workbench");
        player.Give("Saw");
        player.Interact("Upgrade");
        // The Saw adds tool 1 once, turns on its upgrade model and is used up: it is neither held
        // nor left loose in the scene.
        Assert.Equal(new short[] { 1 }, bench.tools);
        Assert.True(bench.upgrades[1].activeSelf);
        Assert.False(player.isHoldingObject);
        Assert.Empty(World.Items("Saw"));

        // A second Saw, an engine whose prefab carries tool 6 (see Job4) and a plain Log are each
        // refused, so the player keeps holding them; each one is despawned so that the next Give
        // starts with an empty hand.
        foreach (string refused in new[] { "Saw", "V-type engine", "Log" })
        {
            var held = player.Give(refused);
            player.Interact("Upgrade");
            Assert.Same(held, player.currentlyHeldObjectServer);
            player.DespawnHeldObject();
        }
        Assert.Equal(new short[] { 1 }, bench.tools);
        Assert.False(bench.upgrades[2].activeSelf);
    }

    [Fact]
    public void Job9_CrucibleMeltsAfterTheDelay()
    {
        var player = World.Host();
        var crucible = World.Buy<Crucible>("Crucible");
        player.Put(crucible, "Big bolt", "Big bolt");
        // Melting removes the bolts at once, but the ingots only appear after a second of game
        // time has passed.
        player.Interact("Melt");
        Assert.Empty(World.Items("Big bolt"));
        Assert.Empty(World.Items("Iron ingot"));
        Time.Step(1f);
        Assert.Equal(2, World.Items("Iron ingot").Count);

        // Earlier products are despawned between runs so that each later Single check sees only
        // the new output.
        World.Items("Iron ingot").ForEach(i => i.NetworkObject.Despawn());
        player.Put(crucible, "Golden cup");
        player.Interact("Melt");
        Time.Step(1f);
        // A Golden cup melts into one Gold bar worth 20.
        Assert.Equal(20, World.Items("Gold bar").Single().scrapValue);

        World.Items("Gold bar").Single().NetworkObject.Despawn();
        // Tragedy melts by a recipe with two products and yields one of each.
        player.Put(crucible, "Tragedy");
        player.Interact("Melt");
        Time.Step(1f);
        Assert.Single(World.Items("Iron frame"));
        Assert.Single(World.Items("Metal bar"));
    }

    [Fact]
    public void Job10And11_SawmillAndCrusherRefineTheHeldItem()
    {
        var player = World.Host();
        // Only the held item is needed: the Log is used up, and the two Planks come out parented
        // under the Sawmill object.
        World.Buy<Workbench>("Workbench");
        World.Buy<Crucible>("Crucible");
        player.Give("Log");
        player.Interact("Sawmill");
        Assert.False(player.isHoldingObject);
        Assert.Equal(2, World.Items("Plank").Count);
        Assert.All(World.Items("Plank"), p => Assert.Equal("Sawmill", p.transform.parent.name));

        // A Saw has no sawmill recipe, so it stays in hand and the Plank count does not change.
        var saw = player.Give("Saw");
        player.Interact("Sawmill");
        Assert.Same(saw, player.currentlyHeldObjectServer);
        Assert.Equal(2, World.Items("Plank").Count);

        player.DespawnHeldObject();
        // The Crusher works the same way and turns Toilet paper into Paper under the Crusher
        // object.
        player.Give("Toilet paper");
        player.Interact("Crusher");
        Assert.Equal("Crusher", World.Items("Paper").Single().transform.parent.name);
    }

    [Fact]
    public void Job14_AnAxeFellsTreesForDrops()
    {
        var player = World.Host();
        RoundManager.Instance.LandOn(SelectableLevel.Moons[0]);
        // Seeding makes the random drops repeatable.
        Random.InitState(1);
        var tree = World.Named<TerrainObstacleTrigger>("Tree");
        // Hits with an empty hand and with a Saw both return false and leave the tree standing.
        Assert.False(((IHittable)tree.GetComponent<TreeHit>()).Hit(1, Vector3.zero, player, true));
        player.Give("Saw");
        Assert.False(((IHittable)tree.GetComponent<TreeHit>()).Hit(1, Vector3.zero, player, true));
        Assert.True(tree);

        player.Give("Axe");
        // Only the Axe fells it: Hit returns true and the tree object is destroyed, which Unity's
        // bool check reports as false.
        Assert.True(((IHittable)tree.GetComponent<TreeHit>()).Hit(1, Vector3.zero, player, true));
        Assert.False(tree);
        // One Log and one Herb drop, each with a value from 10 to 29, and each raised 3 units
        // above the tree's base.
        var drops = World.Items("Log").Concat(World.Items("Herb")).ToList();
        Assert.Equal(2, drops.Count);
        Assert.All(drops, d => Assert.InRange(d.scrapValue, 10, 29));
        Assert.All(drops, d => Assert.Equal(tree.transform.position.y + 3, d.transform.position.y));
    }

    [Fact]
    public void Job15_WebsAndMobsDropSilk()
    {
        var player = World.Host();
        RoundManager.Instance.LandOn(SelectableLevel.Moons[1]);
        // The web, the spider and the centipede each drop one Silk, at x positions 0, 5 and 10.
        World.Named<SandSpiderWebTrap>("Web").Hit(1, Vector3.zero, player);
        World.Named<SandSpiderAI>("Spider").KillEnemy();
        World.Named<CentipedeAI>("Centipede").KillEnemy();
        Assert.Equal(new[] { 0f, 5f, 10f }, World.Items("Silk").Select(s => s.transform.position.x).OrderBy(x => x));
    }

    [Fact]
    public void Job21_AddOnRecipesCraftAtTheirStations()
    {
        var player = World.Host();
        var bench = World.Buy<Workbench>("Workbench");
        // RegisterRecipe appends to the shared station lists, so the finally block removes the
        // last entry of each list and leaves later tests the lists they expect.
        Plugin.RegisterRecipe(Plugin.workbench, World.Item("Lamp"), [[25, 2]], [], 2, 2);
        Plugin.RegisterRecipe(Plugin.sawmill, [World.Item("Rope"), World.Item("Engine")], [[56, 1]], []);
        try
        {
            // Two Sticks make the Lamp from the added workbench recipe.
            player.Put(bench, "Stick", "Stick");
            player.Interact("Craft");
            Assert.Single(World.Items("Lamp"));
            // Silk held at the Sawmill yields both products of the added two-product recipe.
            player.Give("Silk");
            player.Interact("Sawmill");
            Assert.Single(World.Items("Rope"));
            Assert.Single(World.Items("Engine"));
        }
        finally
        {
            Plugin.workbench.RemoveAt(Plugin.workbench.Count - 1);
            Plugin.sawmill.RemoveAt(Plugin.sawmill.Count - 1);
        }
    }
}
