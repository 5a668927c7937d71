/*
 * Checks held items and item stacks in one shared loaded game: stacks that take items and hand
 * them back, saves that keep bench tools and stack contents, rake traps on a moon, items that act
 * when grabbed or used, and the random form of the General tool. Each test hosts its own save,
 * except Job13, which reuses the name job13 to reload what it saved.
 */
using System.Linq;
using TellaVex;
using UnityEngine;
using Xunit;
using Random = UnityEngine.Random;

public class ItemTests
{
    [Fact]
    public void Job12_StacksAddAndGiveBack()
    {
        var player = World.Host();
        World.Buy<Workbench>("Workbench");
        // The Log stack takes a Log worth 10, then a Cookie pan worth 21, which World's cfg makes
        // craft as Log; both count as Logs, for a total value of 31.
        var stack = World.Named<Stack>("Log stack");
        player.Give("Log", 10);
        player.Interact("Log stack");
        player.Give("Cookie pan", 21);
        player.Interact("Log stack");
        Assert.False(player.isHoldingObject);
        Assert.Equal("Add or Take : [LMB]\nLog : 2\nValue : 31", stack.GetComponent<InteractTrigger>().hoverTip);
        // Under the stack, the first two child models show for the two items and the third stays
        // hidden.
        Assert.Equal(new[] { true, true, false }, stack.GetComponentsInChildren<Transform>(true).Skip(1).Select(v => v.gameObject.activeSelf));

        // Taking one of the two hands back a Log worth 15 and leaves 16 in the stack, which splits
        // the 31 between them.
        player.Interact("Log stack");
        Assert.Equal(("Log", 15), (player.currentlyHeldObjectServer.itemProperties.itemName, player.currentlyHeldObjectServer.scrapValue));
        Assert.Equal("Add or Take : [LMB]\nLog : 1\nValue : 16", stack.GetComponent<InteractTrigger>().hoverTip);

        // With a Saw held, interacting neither adds the Saw nor takes a Log: four slots stay
        // filled and the stack is unchanged.
        player.Give("Saw");
        player.Give("Saw");
        player.Give("Saw");
        player.Interact("Log stack");
        Assert.Equal(4, player.ItemSlots.Count(s => s));
        Assert.Equal("Add or Take : [LMB]\nLog : 1\nValue : 16", stack.GetComponent<InteractTrigger>().hoverTip);
    }

    [Fact]
    public void Job13_SaveAndLoadKeepToolsAndStacks()
    {
        var player = World.Host("job13");
        World.Buy<Workbench>("Workbench");
        player.Give("Saw");
        player.Interact("Upgrade");
        player.Give("Plank", 12);
        player.Interact("Plank stack");
        // Hosting the same save name again reloads it, with the bench's Saw tool, its upgrade
        // model and the stacked Plank.
        GameNetworkManager.Instance.SaveGameValues();

        World.Host("job13");
        var bench = Object.FindObjectsOfType<Workbench>().Single();
        Assert.Equal(new short[] { 1 }, bench.tools);
        Assert.True(bench.upgrades[1].activeSelf);
        Assert.Equal("Add or Take : [LMB]\nPlank : 1\nValue : 12", World.Named<InteractTrigger>("Plank stack").hoverTip);

        World.Host("job13");
        // Once the bench is gone, saving removes its key from the save.
        Object.Destroy(Object.FindObjectsOfType<Workbench>().Single().gameObject);
        GameNetworkManager.Instance.SaveGameValues();
        Assert.False(ES3.KeyExists("SelneTecWorkbench", "job13"));
    }

    [Fact]
    public void Job18_RakeTrapsLieHitAndComeApart()
    {
        var player = World.Host();
        RoundManager.Instance.LandOn(SelectableLevel.Moons[2]);
        var rakes = Object.FindObjectsOfType<RakeTrap>();
        // The landing spawns 18 rake traps, all networked and all lying at height 0.
        Assert.Equal(18, rakes.Length);
        Assert.All(rakes, r => Assert.True(r.IsSpawned && r.transform.position.y == 0));
        var rake = rakes[0];
        var animator = rake.GetComponent<Animator>();
        // Stepping on a rake starts its animation and leaves the player at 60 health; leaving
        // stops the animation.
        player.Interact("Step", rake);
        Assert.Equal((true, 60), (animator.GetBool("play"), player.health));
        player.Interact("Leave", rake);
        Assert.False(animator.GetBool("play"));

        // Seeding fixes which part the dismantled rake drops: one of Stick, Rake tine or Axe,
        // found as the only grabbable at height 1 and placed at the rake's x.
        Random.InitState(0);
        player.Interact("Dismantle", rake);
        Assert.False(rake);
        var part = Object.FindObjectsOfType<GrabbableObject>().Single(g => g.transform.position.y == 1);
        Assert.Contains(part.itemProperties.itemName, new[] { "Stick", "Rake tine", "Axe" });
        Assert.Equal(rake.transform.position.x, part.transform.position.x);
    }

    [Fact]
    public void Job19_RakeTineHurtsAndTonicDrinks()
    {
        var player = World.Host();
        // Grabbing a Rake tine costs health, down to 95.
        player.Give("Rake tine");
        Assert.Equal(95, player.health);

        var tonic = player.Give("Tonic");
        // Using the Tonic destroys it and empties the hand; drunkenness reads 1 shortly after and
        // falls back to 0 after two more seconds.
        tonic.ItemActivate(true);
        Assert.False(tonic);
        Assert.Same(null, player.currentlyHeldObjectServer);
        Time.Step(0.1f);
        Assert.Equal(1, player.drunkness);
        Time.Step(2f);
        Assert.Equal(0, player.drunkness);
    }

    [Fact]
    public void Job20_GeneralToolBecomesOneTool()
    {
        var player = World.Host();
        var tools = new System.Collections.Generic.Dictionary<string, short> { ["Wrench"] = 3, ["Drill"] = 7, ["Soldering iron"] = 8 };
        // The seed fixes which tool the General tool turns into; its scan header names that tool,
        // and its Ingredient tool must match that name's number in the table.
        Random.InitState(0);
        var tool = player.Give("General tool");
        Assert.Equal(tools[tool.GetComponent<ScanNodeProperties>().headerText], tool.GetComponent<Ingredient>().tool);
    }
}
