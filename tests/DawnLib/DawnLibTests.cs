// DawnLib loaded before the plug-in: a process of its own, since Harmony runs a class patched
// twice twice. Rake traps are disabled in this process's .cfg.
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using Dawn;
using LethalLevelLoader;
using TellaVex;
using Xunit;

public class DawnLibTests
{
    [Fact]
    public void Job2_LoadThroughDawnLib()
    {
        Paths.GameRootPath = Directory.CreateTempSubdirectory("lorrolor").FullName;
        ES3.SaveFolder = Path.Combine(Paths.GameRootPath, "saves");
        Directory.CreateDirectory(Paths.ConfigPath);
        File.WriteAllText(Path.Combine(Paths.ConfigPath, "ObleDor.CraftCore.cfg"), "[Hazard Spawn]\nRake Traps Enabled = false\n[Store Setup]\nSaw Price = 30\n");
        Chainloader.Load(typeof(DawnLib).Assembly, typeof(Plugin).Assembly);

        Assert.Equal(24, DawnLib.Items.Count);
        Assert.Equal(new[] { ("lorrolorcrafting:Workbench", 120), ("lorrolorcrafting:Crucible", 150) }, DawnLib.Unlockables.Select(u => (u.Key, u.Value.Cost)));
        DawnItemInfo silk = DawnLib.Items["lorrolorcrafting:Silk"], saw = DawnLib.Items["lorrolorcrafting:Saw"];
        Assert.Equal((true, null, null), (silk.IsScrap, silk.GlobalWeight, silk.Cost));
        Assert.Equal((30, 30), (saw.GlobalWeight, saw.Cost));
        Assert.Empty(Plugin.extMod.ExtendedItems);
        Assert.Empty(PatchedContent.ExtendedMods);

        GameNetworkManager.Host("dawn");
        Assert.Contains(saw.Item, StartOfRound.Instance.allItemsList.itemsList);
        Assert.Equal(30, saw.Item.creditsWorth);
        Assert.Equal(120, StartOfRound.Instance.unlockablesList.unlockables[0].price);
        Assert.All(SelectableLevel.Moons, m => Assert.Empty(m.spawnableOutsideObjects));

        // Loaded again, the first item's key is taken: it and every later item go through
        // LethalLevelLoader, and so does the extended mod.
        DawnLib.Unlockables.Clear();
        Chainloader.Load(typeof(Plugin).Assembly);
        Assert.Equal(24, DawnLib.Items.Count);
        Assert.Equal(24, Plugin.extMod.ExtendedItems.Count);
        Assert.Empty(Plugin.extMod.ExtendedUnlockableItems);
        Assert.Equal(2, DawnLib.Unlockables.Count);
        Assert.Contains(Plugin.extMod, PatchedContent.ExtendedMods);
    }
}
