// One loaded game for every test: the plug-in is loaded once (Harmony runs a class patched twice
// twice), with a .cfg that edits some values; each test hosts a save of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using TellaVex;
using Unity.Netcode;
using UnityEngine;
using Object = UnityEngine.Object;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class World
{
    internal static readonly List<string> Log = new List<string>();
    internal static readonly string Cfg;

    static World()
    {
        // The tests run the game's main thread on a pool thread that sleeps in Time.Step; spare pool
        // threads let an awaited Task.Delay's timer post back in time instead of waiting for one.
        System.Threading.ThreadPool.SetMinThreads(16, 16);
        Paths.GameRootPath = Directory.CreateTempSubdirectory("lorrolor").FullName;
        ES3.SaveFolder = Path.Combine(Paths.GameRootPath, "saves");
        Cfg = Path.Combine(Paths.ConfigPath, "ObleDor.CraftCore.cfg");
        Directory.CreateDirectory(Paths.ConfigPath);
        File.WriteAllText(Cfg, """
            [Prices]
            Workbench = 99
            [Store Setup]
            Hammer Price = 25
            [Custom Tools]
            Works as Hammer = Stop sign, Yield sign
            [Custom Ingredients]
            Craft as Custom Ingredient = Cash register;71, Bell;70
            Craft as Log = Cookie pan
            [Custom Crafting Recipes]
            Custom Workbench Recipes = Rope : 1 : 0 : 56;2 : 5
            Custom Crucible Recipes = Iron frame|Metal bar : 1 :  : 64;1 : 5
            Custom Sawmill Recipes = Stick : 3 : 0 : 25;1 : 5
            Custom Crusher Recipes = Paper : 1 : x : 61;1 : 5
            [Hazard Spawn]
            Rake Trap By Key = Assurance:3, Experimentation:5
            """);
        BepInEx.Logging.Logger.Logged += Log.Add;
        Chainloader.Load(typeof(Plugin).Assembly);
    }

    internal static PlayerControllerB Host(string save = null) => GameNetworkManager.Host(save ?? Guid.NewGuid().ToString("N"));

    internal static Item Item(string name) => StartOfRound.Instance.allItemsList.itemsList.Single(i => i.itemName == name);

    internal static GrabbableObject Give(this PlayerControllerB player, string name, int value = 20)
    {
        var item = Object.Instantiate(Item(name).spawnPrefab, player.transform.position, Quaternion.identity).GetComponent<GrabbableObject>();
        item.NetworkObject.Spawn();
        item.SetScrapValue(value);
        player.Grab(item);
        return item;
    }

    internal static void Put(this PlayerControllerB player, Component station, params string[] items)
    {
        foreach (string name in items)
        {
            player.Give(name);
            player.Place(station.transform, station.transform.position);
        }
    }

    internal static T Named<T>(string name, Component under = null) where T : Component
        => (under ? under.GetComponentsInChildren<T>(true) : Object.FindObjectsOfType<T>()).First(c => c.name == name);

    internal static void Interact(this PlayerControllerB player, string trigger, Component under = null) => Named<InteractTrigger>(trigger, under).Interact(player.transform);

    internal static T Buy<T>(string name) where T : Component => StartOfRound.Instance.BuyShipUnlockable(name).GetComponent<T>();

    // The live items of that name, other than those the player holds.
    internal static List<GrabbableObject> Items(string name)
        => Object.FindObjectsOfType<GrabbableObject>().Where(g => g.itemProperties.itemName == name && !g.playerHeldBy).ToList();

    internal static List<short> Ids(this Component item) => item.GetComponent<Ingredient>()?.ingredient;
}
