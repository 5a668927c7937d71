// The host's part: loads the plug-in through the stand-in chainloader (DawnLib first with
// --dawnlib), hosts a save (--save NAME) and reads player actions from standard input, one a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using TellaVex;
using Unity.Netcode;
using UnityEngine;
using Object = UnityEngine.Object;

// The save name is the argument after --save; when --save is missing or is the last argument,
// FirstOrDefault gives null and LCSaveFile1 is used.
string save = args.SkipWhile(a => a != "--save").Skip(1).FirstOrDefault() ?? "LCSaveFile1";
// With --dawnlib both assemblies go to the chainloader, which orders their plug-ins by
// BepInDependency; without it only the mod's plug-in assembly is scanned.
Chainloader.Load(args.Contains("--dawnlib") ? [typeof(Dawn.DawnLib).Assembly, typeof(Plugin).Assembly] : [typeof(Plugin).Assembly]);
// Hosting follows loading because Host runs StartOfRound.Start, which raises ContentLoading for
// plug-ins already subscribed and then rebuys saved upgrades from the unlockables list.
PlayerControllerB player = GameNetworkManager.Host(save);
Console.WriteLine($"Hosting save {save}. Actions: store, buy, land, give, put, interact, use, drop, hit, kill, wait, look, save.");

string line;
while ((line = Console.ReadLine()) != null)
{
    // At most two parts are kept, the action word and everything after it, so "give Gold bar 40"
    // splits into "give" and "Gold bar 40".
    string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    string name = words.Length > 1 ? words[1] : "";
    // The snapshot is taken before the action so that only the lines the action changed are
    // printed after it.
    List<string> before = Look();
    try
    {
        Console.WriteLine($"> {line.Trim()}");
        switch (words[0])
        {
            case "store":
                Console.WriteLine(Object.FindObjectsOfType<Terminal>()[0].terminalNodes.allKeywords[7].specialKeywordResult.displayText);
                break;
            case "buy":
                GameObject bought = StartOfRound.Instance.BuyShipUnlockable(name) ?? throw new Exception($"no ship upgrade {name}");
                Console.WriteLine($"{bought.name} bought for ${StartOfRound.Instance.unlockablesList.unlockables.First(u => u.unlockableName == name).price}");
                break;
            case "land":
                SelectableLevel moon = SelectableLevel.Moons.FirstOrDefault(m => m.name.Equals(name, StringComparison.OrdinalIgnoreCase)) ?? throw new Exception($"no moon {name}");
                // Spawned objects are counted by name, so the three trees print as one line,
                // spawned 3 x Tree.
                foreach (var group in RoundManager.Instance.LandOn(moon).GroupBy(g => g.name)) Console.WriteLine($"spawned {group.Count()} x {group.Key}");
                break;
            case "give":
                string[] parts = name.Split(' ');
                // A trailing integer is the value only when other words come before it: "Gold bar
                // 40" gives the item Gold bar worth 40, while "Key" gets a value drawn from the
                // item's minValue and maxValue.
                bool valued = parts.Length > 1 && int.TryParse(parts[^1], out _);
                string itemName = valued ? string.Join(' ', parts[..^1]) : name;
                Item item = StartOfRound.Instance.allItemsList.itemsList.FirstOrDefault(i => i.itemName.Equals(itemName, StringComparison.OrdinalIgnoreCase)) ?? throw new Exception($"no item {itemName}");
                // This is checked before anything is spawned, so full hands leave no new item
                // lying in the scene.
                if (player.FirstEmptyItemSlot() < 0) throw new Exception("hands are full");
                GameObject given = Object.Instantiate(item.spawnPrefab, player.transform.position, Quaternion.identity);
                given.GetComponent<NetworkObject>().Spawn();
                given.GetComponent<GrabbableObject>().SetScrapValue(valued ? int.Parse(parts[^1]) : UnityEngine.Random.Range(item.minValue, item.maxValue));
                player.Grab(given.GetComponent<GrabbableObject>());
                break;
            case "put":
                Crafter station = Object.FindObjectsOfType<Crafter>().FirstOrDefault(c => c.name.Equals(name, StringComparison.OrdinalIgnoreCase)) ?? throw new Exception($"no station {name}");
                // Place gives null when nothing is held; otherwise the held item is parented to
                // the station at the station's position.
                if (player.Place(station.transform, station.transform.position) == null) throw new Exception("nothing in hand");
                break;
            case "interact":
                (Find<InteractTrigger>(name) ?? throw new Exception($"no trigger {name}")).Interact(player.transform);
                break;
            case "use":
                (player.currentlyHeldObjectServer ?? throw new Exception("nothing in hand")).ItemActivate(true);
                break;
            case "drop":
                if (player.Place(null, player.transform.position) == null) throw new Exception("nothing in hand");
                break;
            case "hit":
                IHittable target = Find<IHittable>(name) ?? throw new Exception($"nothing to hit named {name}");
                // The return value of Hit picks the message, and a target that returns false is
                // reported as not giving.
                Console.WriteLine(target.Hit(1, Vector3.zero, player, true) ? $"{name} was hit" : $"{name} did not give");
                break;
            case "kill":
                SandSpiderAI spider = Find<SandSpiderAI>(name);
                CentipedeAI centipede = Find<CentipedeAI>(name);
                // Both enemy types are searched by the same name, and each one that is found is
                // killed.
                if (spider == null && centipede == null) throw new Exception($"no enemy {name}");
                spider?.KillEnemy();
                centipede?.KillEnemy();
                break;
            case "wait":
                // The seconds are parsed with the invariant culture, so 1.5 means one and a half
                // whatever the machine's locale.
                Time.Step(float.Parse(name, CultureInfo.InvariantCulture));
                break;
            case "look":
                Look().ForEach(Console.WriteLine);
                break;
            case "save":
                GameNetworkManager.Instance.SaveGameValues();
                Console.WriteLine($"saved {save}");
                break;
            default:
                throw new Exception($"unknown action {words[0]}");
        }
    }
    catch (Exception e)
    {
        // An exception thrown inside a method invoked through reflection arrives wrapped in
        // TargetInvocationException, so the inner exception's message is shown instead.
        Console.WriteLine($"error: {(e is System.Reflection.TargetInvocationException ? e.InnerException : e).Message}");
        // A failed action prints no diff, even if it changed something before it threw.
        continue;
    }
    if (words[0] == "look") continue;
    List<string> after = Look();
    // Lines only in the old snapshot print with -, lines only in the new one with +, so an item
    // that moved shows as one of each.
    List<string> changes = Diff(before, after, "-").Concat(Diff(after, before, "+")).ToList();
    Console.WriteLine(changes.Count > 0 ? string.Join('\n', changes) : "(nothing happened)");
}

// Lines of `a` that `b` lacks, counted as a multiset.
static IEnumerable<string> Diff(List<string> a, List<string> b, string mark)
{
    // Each line of a removes at most one matching copy from rest, so a = [x, x] against b = [x]
    // yields a single line for x.
    var rest = new List<string>(b);
    foreach (string l in a) if (!rest.Remove(l)) yield return $"{mark} {l}";
}

// Every Transform whose name matches case-insensitively is tried in turn, and the first one
// carrying a T gives the result; when none carries one, the result is the default, null.
static T Find<T>(string name) => Object.FindObjectsOfType<Transform>().Where(t => t.name.Equals(name, StringComparison.OrdinalIgnoreCase))
    .Select(t => t.GetComponent<T>()).FirstOrDefault(c => c != null);

// The player, each station and stack, and every item with its value, ingredient ids and tool.
List<string> Look()
{
    var lines = new List<string>
    {
        $"player: health {player.health}, drunkness {player.drunkness}, carry weight {player.carryWeight:0.##}, slots [{string.Join(", ", player.ItemSlots.Select(s => s ? s.GetComponent<ScanNodeProperties>().headerText : "-"))}]",
    };
    foreach (Crafter station in Object.FindObjectsOfType<Crafter>()) lines.Add($"{station.name}: tools [{string.Join(", ", station.tools)}]");
    foreach (Stack stack in Object.FindObjectsOfType<Stack>()) lines.Add($"{stack.name}: {stack.GetComponent<InteractTrigger>().hoverTip.Replace('\n', ' ')}");
    foreach (GrabbableObject g in Object.FindObjectsOfType<GrabbableObject>())
    {
        Ingredient ingredient = g.GetComponent<Ingredient>();
        string place = g.playerHeldBy ? "in hand" : g.transform.parent ? $"on {g.transform.parent.name}" : $"at {g.transform.position}";
        // The scan header is preferred to the item name, and ids and tool are added only for items
        // that carry an Ingredient.
        lines.Add($"item {g.GetComponent<ScanNodeProperties>()?.headerText ?? g.itemProperties.itemName} {place}, value {g.scrapValue}"
            + (ingredient ? $", ids [{string.Join(", ", ingredient.ingredient)}], tool {ingredient.tool}" : ""));
    }
    return lines;
}
