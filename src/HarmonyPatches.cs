/*
 * Hooks the game to feed the crafting system. The patches list extra store unlockables in the
 * terminal, tag item prefabs with ingredient IDs and tool types from config, and register recipes.
 * They also add rake traps to outdoor spawn tables and inside hazards to map object spawns, and
 * drop an item when webs break or spiders and centipedes die. On StartOfRound.Start the
 * high-priority PostStart edits prefabs once per process, and the last-priority IngredientSync
 * then copies prefab Ingredient data onto objects already in the scene. The data lives in an
 * Ingredient component that AddIngredient or AddTool creates on a prefab on first use.
 */
namespace TellaVex
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection.Emit;
    using HarmonyLib;
    using LethalLevelLoader;
    using Unity.Netcode;
    using UnityEngine;

    internal class HarmonyPatches
    {
        //Control the Store
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Terminal), "Awake")]
        private static void PostText(Terminal __instance)
        {
            // Any failure here, such as keyword 7 not existing or lacking a result node, is caught
            // and only logged, leaving the store text unchanged.
            try
            {
                TerminalNode BuyingNode = __instance.terminalNodes.allKeywords[7].specialKeywordResult;
                // Inserts only into the node that has the upgrades header and does not yet mention
                // Workbench, so once that word is in the text, later Awake calls leave it alone.
                if (BuyingNode.displayText.Contains("SHIP UPGRADES:") && !BuyingNode.displayText.Contains("Workbench"))
                {
                    string CustomText = "";
                    foreach (ExtendedUnlockableItem storeItem in Plugin.extMod.ExtendedUnlockableItems)
                    {
                        // Each entry becomes a line such as "* Name    //    Price: $30" for an
                        // ItemCost of 30.
                        CustomText += $"\n* {storeItem.UnlockableItem.unlockableName}    //    Price: ${storeItem.ItemCost}";
                    }
                    // The list goes right after the header text, so the extra entries appear first
                    // under ship upgrades.
                    BuyingNode.displayText = BuyingNode.displayText.Insert(BuyingNode.displayText.IndexOf("SHIP UPGRADES:") + "SHIP UPGRADES:".Length, CustomText);
                }
            }
            catch
            {
                Plugin.mls.LogError("Could not find vanilla store terminal node!");
            }
        }
        /// <summary>
        /// Priority.Last makes this postfix run after PostStart (Priority.High), so prefabs already
        /// carry the Ingredient data configured there.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(StartOfRound), "Start")]
        [HarmonyPriority(Priority.Last)]
        private static void IngredientSync()
        {
            // Objects created before the prefabs were tagged lack that data, so each one whose
            // prefab has an Ingredient takes the prefab's values.
            foreach (GrabbableObject rootObj in UnityEngine.Object.FindObjectsOfType(typeof(GrabbableObject)))
            {
                if (rootObj.itemProperties != null &&
                rootObj.itemProperties.spawnPrefab != null &&
                rootObj.itemProperties.spawnPrefab.TryGetComponent<Ingredient>(out Ingredient sourceItem))
                {
                    if (rootObj.TryGetComponent<Ingredient>(out Ingredient currentItem))
                    {
                        // Assigns the prefab's list object itself, so this object and the prefab
                        // share one list; in this branch the tool stays as it was.
                        currentItem.ingredient = sourceItem.ingredient;
                    }
                    else
                    {
                        Ingredient targetItem = rootObj.gameObject.AddComponent<Ingredient>();
                        // A new component gets both the shared ingredient list and the prefab's
                        // tool.
                        targetItem.ingredient = sourceItem.ingredient;
                        targetItem.tool = sourceItem.tool;
                    }
                }
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(StartOfRound), "Start")]
        [HarmonyPriority(Priority.High)]
        private static void PostStart(StartOfRound __instance)
        {
            // Only the host instantiates and network-spawns this prefab, on every
            // StartOfRound.Start, so clients receive it through the network spawn.
            if (GameNetworkManager.Instance.isHostingGame)
            {
                GameObject thisObject = UnityEngine.Object.Instantiate
                    (
                        Plugin.bundle.LoadAsset<GameObject>("Assets/LorrolorCrafting/Prefab/CyneRaSpawn.prefab"), Vector3.zero, Quaternion.identity
                    );
                thisObject.GetComponent<NetworkObject>().Spawn();
            }
            // Everything below edits shared prefabs and level data, so it runs only on the first
            // Start in the process; repeating it would add duplicate ingredient IDs and extra rake
            // entries.
            if (loaded)
            {
                return;
            }
            // Each list is a comma-separated string of exact, case-sensitive item names with
            // spaces trimmed, and several lists also get built-in names appended.
            string[] hammerList = LorrolorCraftCfg.hammerList.Value.Split(',', StringSplitOptions.TrimEntries);
            string[] sawList = LorrolorCraftCfg.sawList.Value.Split(',', StringSplitOptions.TrimEntries);
            string[] axeList = LorrolorCraftCfg.axeList.Value.Split(',', StringSplitOptions.TrimEntries);
            string[] logList = LorrolorCraftCfg.logList.Value.Split(',', StringSplitOptions.TrimEntries);
            string[] plankList = LorrolorCraftCfg.plankList.Value.Split(',', StringSplitOptions.TrimEntries);
            string[] sheetList = LorrolorCraftCfg.metalSheetList.Value.Split(',', StringSplitOptions.TrimEntries).Concat(new string[] { "Metal sheet" }).ToArray();
            string[] barList = LorrolorCraftCfg.metalBarList.Value.Split(',', StringSplitOptions.TrimEntries);
            string[] goldMelt = LorrolorCraftCfg.goldMeltList.Value.Split(',', StringSplitOptions.TrimEntries).Concat(new string[] { "Golden cup", "Ring" }).ToArray();
            string[] ironMelt = LorrolorCraftCfg.ironMeltList.Value.Split(',', StringSplitOptions.TrimEntries).Concat(new string[] { "Big bolt", "Large axle", "V-type engine", "Garbage lid" }).ToArray();
            string[] aluminiumMelt = LorrolorCraftCfg.aluminiumMeltList.Value.Split(',', StringSplitOptions.TrimEntries).Concat(new string[] { "Cookie pan", "Red soda", "Stop sign", "Yield sign" }).ToArray();
            string[] brassMelt = LorrolorCraftCfg.brassMeltList.Value.Split(',', StringSplitOptions.TrimEntries).Concat(new string[] { "Bell", "Cash register", "Magnifying glass" }).ToArray();
            string[] copperMelt = LorrolorCraftCfg.copperMeltList.Value.Split(',', StringSplitOptions.TrimEntries);
            string[] paperScrap = LorrolorCraftCfg.paperScrapList.Value.Split(',', StringSplitOptions.TrimEntries);
            string[] ingredList = LorrolorCraftCfg.ingredientList.Value.Split(',', StringSplitOptions.TrimEntries);

            // An item found in several lists collects every matching ingredient ID, but the tool
            // is one value, so a later list wins: an item in both the hammer and axe lists ends
            // with tool 2.
            foreach (Item item in __instance.allItemsList.itemsList)
            {
                if (hammerList.Contains(item.itemName)) { AddTool(item, 0); }
                if (sawList.Contains(item.itemName)) { AddTool(item, 1); }
                if (axeList.Contains(item.itemName)) { AddTool(item, 2); }
                if (logList.Contains(item.itemName)) { AddIngredient(item, 19); }
                if (plankList.Contains(item.itemName)) { AddIngredient(item, 20); }
                if (sheetList.Contains(item.itemName)) { AddIngredient(item, 27); }
                if (barList.Contains(item.itemName)) { AddIngredient(item, 30); }
                if (goldMelt.Contains(item.itemName)) { AddIngredient(item, 41); }
                if (ironMelt.Contains(item.itemName)) { AddIngredient(item, 31); }
                if (aluminiumMelt.Contains(item.itemName)) { AddIngredient(item, 33); }
                if (brassMelt.Contains(item.itemName)) { AddIngredient(item, 35); }
                if (copperMelt.Contains(item.itemName)) { AddIngredient(item, 37); }
                if (paperScrap.Contains(item.itemName)) { AddIngredient(item, 61); }
                // Entries have the form name;id, e.g. "Name;61" adds ingredient 61 to the item
                // named Name. A malformed entry throws only when its name matches; the error is
                // logged, that item's remaining entries are skipped and later items are still
                // processed.
                try
                {
                    foreach (string craftable in ingredList)
                    {
                        string[] component = craftable.Split(';');
                        if (item.itemName == component[0])
                        {
                            AddIngredient(item, Int16.Parse(component[1], CultureInfo.InvariantCulture));
                        }
                    }
                }
                catch { Plugin.mls.LogError("Invalid config for Craft as Custom Ingredient."); }
            }

            //Random fixes
            foreach (Item item in __instance.allItemsList.itemsList) { if (item.itemName == "Zap gun") { AddIngredient(item, 49); break; } }
            // Each lookup stops at the first exact name match, and a missing name adds nothing.
            foreach (Item item in __instance.allItemsList.itemsList) { if (item.itemName == "Radar-booster") { AddIngredient(item, 50); break; } }
            // The engine gets ingredient 59 and tool 6 on top of the iron melt ID given above.
            foreach (Item item in __instance.allItemsList.itemsList)
            {
                if (item.itemName == "V-type engine")
                {
                    AddIngredient(item, 59);
                    AddTool(item, 6);
                    break;
                }
            }

            //Recipes
            foreach (Item item in __instance.allItemsList.itemsList)
            {
                if (item.itemName == "Homemade flashbang")
                {
                    // The flashbang recipe takes one input of ID 63, the ID Bottles receive below,
                    // and needs tool 8; the other numbers pass straight to Plugin.RegisterRecipe.
                    Plugin.RegisterRecipe(Plugin.workbench, item, new short[][] { new short[] { 63, 1 } }, new short[] { 8 }, 1, 1, 10, 5, 1, 0.25f);
                    break;
                }
            }
            foreach (Item item in __instance.allItemsList.itemsList) { if (item.itemName == "Bottles") { AddIngredient(item, 63); break; } }
            foreach (Item item in __instance.allItemsList.itemsList) { if (item.itemName == "Toilet paper") { AddIngredient(item, 61); break; } }
            foreach (Item item in __instance.allItemsList.itemsList) { if (item.itemName == "Painting") { AddIngredient(item, 61); break; } }
            foreach (Item item in __instance.allItemsList.itemsList) { if (item.itemName == "Tragedy") { AddIngredient(item, 64); break; } }
            foreach (Item item in __instance.allItemsList.itemsList) { if (item.itemName == "Comedy") { AddIngredient(item, 65); break; } }
            // The gold bar gets ingredient 67 and four crucible recipes taking one to four inputs
            // of ID 41, the ID the gold melt list assigns, with that count repeated in the next
            // three arguments.
            foreach (Item item in __instance.allItemsList.itemsList)
            {
                if (item.itemName == "Gold bar")
                {
                    AddIngredient(item, 67);
                    Plugin.RegisterRecipe(Plugin.crucible, item, new short[][] { new short[] { 41, 1 } }, new short[] { }, 1, 1, 1, 5);
                    Plugin.RegisterRecipe(Plugin.crucible, item, new short[][] { new short[] { 41, 2 } }, new short[] { }, 2, 2, 2, 5);
                    Plugin.RegisterRecipe(Plugin.crucible, item, new short[][] { new short[] { 41, 3 } }, new short[] { }, 3, 3, 3, 5);
                    Plugin.RegisterRecipe(Plugin.crucible, item, new short[][] { new short[] { 41, 4 } }, new short[] { }, 4, 4, 4, 5);
                    break;
                }
            }
            foreach (Item item in __instance.allItemsList.itemsList)
            {
                if (item.itemName == "Key")
                {
                    AddIngredient(item, 62);
                    Plugin.RegisterRecipe(Plugin.workbench, item, new short[][] { new short[] { 36, 1 } }, new short[] { }, 1, 1, 6, 5);
                    break;
                }
            }
            AddRecipe(Plugin.workbench, LorrolorCraftCfg.workbenchCraftList.Value);
            AddRecipe(Plugin.crucible, LorrolorCraftCfg.crucibleCraftList.Value);
            AddRecipe(Plugin.sawmill, LorrolorCraftCfg.sawmillCraftList.Value);
            AddRecipe(Plugin.crusher, LorrolorCraftCfg.crusherCraftList.Value);

            //Rake settings
            if (LorrolorCraftCfg.rakeEnable.Value)
            {
                // One trap asset is shared by every spawn entry added below.
                SpawnableOutsideObject trap = Plugin.bundle.LoadAsset<SpawnableOutsideObject>("Assets/LorrolorCrafting/Asset/Hazard/RakeTrap0.asset");
                int globalTrapWeight = LorrolorCraftCfg.rakeSpawnGlobal.Value;
                List<SpawnableOutsideObjectWithRarity> outsideObjects = new List<SpawnableOutsideObjectWithRarity>();
                foreach (ExtendedLevel level in PatchedContent.ExtendedLevels)
                {
                    // A non-zero global weight adds the trap to every level with a constant curve
                    // of that weight over the 0 to 1 range.
                    if (globalTrapWeight != 0)
                    {
                        // outsideObjects is only scratch space: it is cleared, filled with the
                        // level's current array plus the new entry, and copied back as a new
                        // array.
                        outsideObjects.Clear();
                        outsideObjects.AddRange(level.SelectableLevel.spawnableOutsideObjects.AddItem(new SpawnableOutsideObjectWithRarity(trap, AnimationCurve.Constant(0, 1, globalTrapWeight))));
                        level.SelectableLevel.spawnableOutsideObjects = outsideObjects.ToArray();
                    }
                    // For each content tag, the first config entry naming it (case-insensitive)
                    // adds one trap entry. A level with several matching tags, or also matched
                    // globally or by name, gets several entries.
                    foreach (ContentTag tag in level.ContentTags)
                    {
                        foreach (string loopTag in LorrolorCraftCfg.rakeSpawnByTag.Value.Split(',', StringSplitOptions.TrimEntries))
                        {
                            if (loopTag == string.Empty)
                            {
                                continue;
                            }

                            // An entry with no weight or a non-numeric weight throws only when its
                            // tag matches; it is logged and the loop moves on to the next entry.
                            try
                            {
                                // Entries are tag:weight, or three parts whose first part is
                                // dropped, e.g. "x:Snowy:20" becomes tag Snowy with weight 20.
                                string[] component = loopTag.Split(':');
                                if (component.Length == 3)
                                {
                                    component = new string[] { component[1], component[2] };
                                }
                                if (tag.contentTagName.ToLower() == component[0].ToLower()) //Content tag check 
                                {
                                    outsideObjects.Clear();
                                    outsideObjects.AddRange(level.SelectableLevel.spawnableOutsideObjects.AddItem(new SpawnableOutsideObjectWithRarity(trap, AnimationCurve.Constant(0, 1, Int16.Parse(component[1])))));
                                    level.SelectableLevel.spawnableOutsideObjects = outsideObjects.ToArray();
                                    break;
                                }
                            }
                            catch
                            {
                                Plugin.mls.LogError("Invalid config input for rake trap by tag. Skipping this iteration");
                            }
                        }
                    }
                    // Same format and error handling as the tag entries, but matched against the
                    // level's planet name without its number, and only the first matching entry
                    // applies.
                    foreach (string loopPlanet in LorrolorCraftCfg.rakeSpawnByKey.Value.Split(',', StringSplitOptions.TrimEntries))
                    {
                        if (loopPlanet == string.Empty)
                        {
                            continue;
                        }
                        try
                        {
                            string[] component = loopPlanet.Split(':');
                            if (component.Length == 3)
                            {
                                component = new string[] { component[1], component[2] };
                            }
                            if (level.NumberlessPlanetName.ToLower() == component[0].ToLower()) //Planet name check
                            {
                                outsideObjects.Clear();
                                outsideObjects.AddRange(level.SelectableLevel.spawnableOutsideObjects.AddItem(new SpawnableOutsideObjectWithRarity(trap, AnimationCurve.Constant(0, 1, Int16.Parse(component[1])))));
                                level.SelectableLevel.spawnableOutsideObjects = outsideObjects.ToArray();
                                break;
                            }
                        }
                        catch
                        {
                            Plugin.mls.LogError("Invalid config input for rake trap by tag. Skipping this iteration");
                        }
                    }
                }
            }
            // Set only after all the work above, so an exception escaping this method leaves it
            // false and the next Start runs everything again.
            loaded = true;
        }
        private static bool loaded = false;

        //Patch to add in things to the tree object
        [HarmonyPostfix]
        [HarmonyPatch(typeof(TerrainObstacleTrigger), "Awake")]
        private static void TreeAwake(TerrainObstacleTrigger __instance)
        {
            // Runs for each TerrainObstacleTrigger as it wakes, so every such obstacle gets this
            // layer and a TreeHit component.
            __instance.gameObject.layer = 21;
            __instance.gameObject.AddComponent<TreeHit>();
        }

        //Items harvest from mobs
        [HarmonyPostfix]
        [HarmonyPatch(typeof(SandSpiderWebTrap), "Hit")]
        private static void WebBreak(SandSpiderWebTrap __instance)
        {
            // Asks the server to spawn Plugin.itemList[0] one unit above the web, which needs
            // GlobalSpawner.Instance to have been set by its OnNetworkSpawn.
            GlobalSpawner.Instance.SpawnItemServerRpc(0, __instance.transform.position.x, __instance.transform.position.y + 1, __instance.transform.position.z);
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(SandSpiderAI), "KillEnemy")]
        private static void SpiderDie(SandSpiderAI __instance)
        {
            // Same drop as a broken web, one unit above the spider when KillEnemy runs.
            GlobalSpawner.Instance.SpawnItemServerRpc(0, __instance.transform.position.x, __instance.transform.position.y + 1, __instance.transform.position.z);
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(CentipedeAI), "KillEnemy")]
        private static void FleaDie(CentipedeAI __instance)
        {
            GlobalSpawner.Instance.SpawnItemServerRpc(0, __instance.transform.position.x, __instance.transform.position.y + 1, __instance.transform.position.z);
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(LungProp), "Start")]
        private static void PostLungProp(LungProp __instance)
        {
            // This edits the instance rather than the prefab, so ingredient 48 is appended each
            // time a LungProp starts.
            if (__instance.gameObject.TryGetComponent<Ingredient>(out Ingredient sourceItem))
            {
                sourceItem.ingredient.Add(48);
            }
            else
            {
                Ingredient targetItem = __instance.gameObject.AddComponent<Ingredient>();
                targetItem.ingredient.Add(48);
            }
        }

        //Adds more things to prefabs used for spawning hazards INSIDE
        [HarmonyTranspiler]
        [HarmonyPatch(typeof(RoundManager), "SpawnMapObjects")]
        [HarmonyPriority(Priority.First)]
        private static IEnumerable<CodeInstruction> TranspilerSMO(IEnumerable<CodeInstruction> instructions)
        {
            // Finds the first stloc.2 in SpawnMapObjects and inserts right after it a call that
            // passes argument 0 and local 2 to AddHazard. If there is no such store, the method
            // comes back unchanged.
            var code = instructions.ToList();
            for (int i = 0; i < code.Count; i++)
            {
                if (code[i].opcode == OpCodes.Stloc_2)
                {
                    code.InsertRange(i + 1, new[] //Gross, but do the thing
                    {
                        new CodeInstruction(OpCodes.Ldarg_0),
                        new CodeInstruction(OpCodes.Ldloc_2),
                        new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(HarmonyPatches), nameof(AddHazard)))
                    });
                    break;
                }
            }
            return code;
        }
        private void AddHazard(RandomMapObject[] spawns)
        {
            // Appends every inside hazard prefab to each map object's spawnable prefab list.
            for (int i = 0; i < spawns.Length; i++)
            {
                spawns[i].spawnablePrefabs.AddRange(Plugin.hazardInside);
            }
        }

        //Custom recipe
        private static void AddRecipe(List<Recipe> crafter, string recipe)
        {
            // Any parse or index error aborts this crafter's remaining recipes, while recipes
            // already registered from earlier in the string stay.
            try
            {
                // An empty config string means this crafter gets no custom recipes.
                if (recipe == string.Empty)
                {
                    return;
                }

                // Recipes are separated by ", " and fields by " : " in this order: output names
                // joined by |, a number, tool IDs joined by |, inputs as id;count joined by |, and
                // a final number. E.g. "Key : 6 : 0 : 36;1 : 5" gives output Key, tools {0},
                // inputs {{36,1}}.
                string[] recipes = recipe.Split(", ");
                foreach (string singRecipe in recipes)
                {
                    string[] component = singRecipe.Split(" : ");
                    List<Item> outputItem = new List<Item>();
                    List<short[]> inItem = new List<short[]>();
                    List<short> toolType = new List<short>();
                    short inCount = 0;

                    //Get the instruction strings
                    foreach (string items in component[0].Split('|'))
                    {
                        // Output names not found in allItemsList are skipped silently, so a
                        // misspelt name can leave the output array empty.
                        foreach (var craftItem in StartOfRound.Instance.allItemsList.itemsList)
                        {
                            if (craftItem.itemName == items)
                            {
                                outputItem.Add(craftItem);
                                break;
                            }
                        }
                    }
                    // RemoveEmptyEntries lets the tool field be empty for recipes that need no
                    // tool.
                    foreach (string tools in component[2].Split('|', StringSplitOptions.RemoveEmptyEntries))
                    {
                        toolType.Add(Int16.Parse(tools, CultureInfo.InvariantCulture));
                    }
                    foreach (string ingr in component[3].Split('|'))
                    {
                        string[] instruct = ingr.Split(';');
                        inItem.Add(new short[] { Int16.Parse(instruct[0], CultureInfo.InvariantCulture), Int16.Parse(instruct[1], CultureInfo.InvariantCulture) });
                        // inCount totals the input counts, e.g. 36;1|41;2 gives 3, and is passed
                        // twice to RegisterRecipe.
                        inCount += Int16.Parse(instruct[1], CultureInfo.InvariantCulture);
                    }

                    //Register it
                    Plugin.RegisterRecipe(crafter, outputItem.ToArray(), inItem.ToArray(), toolType.ToArray(), inCount, inCount, Int16.Parse(component[1], CultureInfo.InvariantCulture), Int16.Parse(component[4], CultureInfo.InvariantCulture));
                }
            }
            catch
            {
                Plugin.mls.LogError("Invalid config for Custom Recipes for Lorrolor Crafting Core.");
            }
        }

        //Adds ingredient to prefab
        private static void AddIngredient(Item item, short ID)
        {
            // This edits the prefab, so only objects instantiated later inherit it, and
            // IngredientSync covers objects already present; nothing stops the same ID being added
            // twice.
            if (item.spawnPrefab.TryGetComponent<Ingredient>(out Ingredient currentItem))
            {
                currentItem.ingredient.Add(ID);
            }
            else
            {
                Ingredient thisItem = item.spawnPrefab.AddComponent<Ingredient>();
                thisItem.ingredient.Add(ID);
            }
        }

        //Adds tool type to prefab
        private static void AddTool(Item item, short ID)
        {
            Ingredient thisItem;

            // Uses the same component as AddIngredient, and since the tool is a single value, a
            // later call overwrites an earlier one.
            if (item.spawnPrefab.TryGetComponent<Ingredient>(out Ingredient currentItem))
            {
                thisItem = currentItem;
            }
            else
            {
                thisItem = item.spawnPrefab.AddComponent<Ingredient>();
            }
            thisItem.tool = ID;
        }
    }
}
