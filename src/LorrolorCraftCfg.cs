/*
 * Holds the plugin's BepInEx settings as static entries and fills them all in one call to
 * SetupConfig. Each Bind returns the value already saved in the config file under that section and
 * key, or else the given default. Every field stays null until SetupConfig runs, so it must be
 * called before any of them is read. The sections cover prices, item values, custom tools and
 * ingredients, custom recipes, rake hazards, scrap spawn weights and store entries.
 */
using BepInEx.Configuration;

internal static class LorrolorCraftCfg
{
    /// <summary>
    /// Store prices for the two crafting stations, bound under the "Prices" section.
    /// </summary>
    internal static ConfigEntry<int> workbench0Cost;
    internal static ConfigEntry<int> crucible0Cost;
    /// <summary>
    /// Value entries bound under "Item Value"; the two float entries default to 10 and 0.25, and
    /// the two int entries default to 0 and 20.
    /// </summary>
    internal static ConfigEntry<float> craftMin;
    internal static ConfigEntry<float> craftMax;
    internal static ConfigEntry<int> refineMin;
    internal static ConfigEntry<int> refineMax;
    /// <summary>
    /// Entries that let other items act as tools; each defaults to an empty string, meaning no
    /// extra items.
    /// </summary>
    internal static ConfigEntry<string> hammerList;
    internal static ConfigEntry<string> sawList;
    internal static ConfigEntry<string> axeList;
    /// <summary>
    /// Entries that let other items act as ingredient types, each an empty string by default.
    /// </summary>
    internal static ConfigEntry<string> ingredientList;
    internal static ConfigEntry<string> logList;
    internal static ConfigEntry<string> plankList;
    internal static ConfigEntry<string> metalSheetList;
    internal static ConfigEntry<string> metalBarList;
    internal static ConfigEntry<string> goldMeltList;
    internal static ConfigEntry<string> ironMeltList;
    internal static ConfigEntry<string> aluminiumMeltList;
    internal static ConfigEntry<string> brassMeltList;
    internal static ConfigEntry<string> copperMeltList;
    internal static ConfigEntry<string> paperScrapList;
    /// <summary>
    /// Extra recipe text for each of the four crafting stations, all bound under "Custom Crafting
    /// Recipes".
    /// </summary>
    internal static ConfigEntry<string> workbenchCraftList;
    internal static ConfigEntry<string> crucibleCraftList;
    internal static ConfigEntry<string> sawmillCraftList;
    internal static ConfigEntry<string> crusherCraftList;
    /// <summary>
    /// Rake trap settings: an on/off switch, a damage amount, and spawn weights that are global, by
    /// moon tag, and by moon key.
    /// </summary>
    internal static ConfigEntry<bool> rakeEnable;
    internal static ConfigEntry<int> rakeDamage;
    internal static ConfigEntry<int> rakeSpawnGlobal;
    internal static ConfigEntry<string> rakeSpawnByTag;
    internal static ConfigEntry<string> rakeSpawnByKey;
    /// <summary>
    /// Weights for spawning the crafting resources and tools as scrap.
    /// </summary>
    internal static ConfigEntry<int> resource0Spawn;
    internal static ConfigEntry<int> tool0Spawn;
    internal static ConfigEntry<int> hammer0Spawn;
    internal static ConfigEntry<int> saw0Spawn;
    internal static ConfigEntry<int> axe0Spawn;
    /// <summary>
    /// Store prices for the three tools, where -1 keeps an item out of the store.
    /// </summary>
    internal static ConfigEntry<int> hammer0Cost;
    internal static ConfigEntry<int> saw0Cost;
    internal static ConfigEntry<int> axe0Cost;

    /// <summary>
    /// Call once with the plugin's ConfigFile before reading any field; calling it again binds the
    /// same keys once more.
    /// </summary>
    internal static void SetupConfig(ConfigFile config)
    {
        workbench0Cost = config.Bind("Prices", "Workbench", 120, "Modify the price for the workbench.");
        crucible0Cost = config.Bind("Prices", "Crucible", 150, "Modify the price for the crucible.");

        // The section and key strings identify each entry in the saved file, so changing them
        // leaves values that users have already saved under the old names unread.
        craftMin = config.Bind("Item Value", "Crafting Value Minimum", 10f, "Multiplier handling changed. This is no longer used.");
        craftMax = config.Bind("Item Value", "Crafting Value Maximum MULTIPLIER", 0.25f, "Multiplier handling changed. This is no longer used.");
        refineMin = config.Bind("Item Value", "Refine Value Minimum", 0, "Multiplier handling changed. This is no longer used.");
        refineMax = config.Bind("Item Value", "Refine Value Maximum", 20, "Multiplier handling changed. This is no longer used.");

        hammerList = config.Bind("Custom Tools", "Works as Hammer", string.Empty, "This is hammer.");
        sawList = config.Bind("Custom Tools", "Works as Saw", string.Empty, "This is saw.");
        axeList = config.Bind("Custom Tools", "Works as Axe", string.Empty, "This item can chop down trees. (Not 100% drop rate!)");
        // Unlike the other ingredient entries, this one pairs each item with an ingredient id,
        // using commas between items and a semicolon before the id.
        ingredientList = config.Bind("Custom Ingredients", "Craft as Custom Ingredient", string.Empty, "This is [Custom Ingredient]. Format: Item0;IngredientID, Item1;IngredientID");
        logList = config.Bind("Custom Ingredients", "Craft as Log", string.Empty, "This is log.");
        plankList = config.Bind("Custom Ingredients", "Craft as Plank", string.Empty, "This is plank.");
        metalSheetList = config.Bind("Custom Ingredients", "Craft as Metal Sheet", string.Empty, "This is metal sheet.");
        metalBarList = config.Bind("Custom Ingredients", "Craft as Metal Bar", string.Empty, "This is metal bar.");
        goldMeltList = config.Bind("Custom Ingredients", "Craft as Meltable Gold", string.Empty, "This is meltable as gold.");
        ironMeltList = config.Bind("Custom Ingredients", "Craft as Meltable Iron", string.Empty, "This is meltable as iron.");
        aluminiumMeltList = config.Bind("Custom Ingredients", "Craft as Meltable Aluminium", string.Empty, "This is meltable as aluminium.");
        brassMeltList = config.Bind("Custom Ingredients", "Craft as Meltable Brass", string.Empty, "This is meltable as brass.");
        copperMeltList = config.Bind("Custom Ingredients", "Craft as Meltable Copper", string.Empty, "This is meltable as copper.");
        paperScrapList = config.Bind("Custom Ingredients", "Recyclable to Paper", string.Empty, "This is paper scrap.");

        // The four recipe entries differ only in key and share the same format text.
        workbenchCraftList = config.Bind("Custom Crafting Recipes", "Custom Workbench Recipes", string.Empty, "Add custom recipes. \n Format: Product1|Product2 : ProductAmount : ToolID0|ToolID1 : IngredientID1;Amount|IngredientID2;Amount : Priority, [SecondRecipe] \n Examples: Aluminium Sheet : 0 : 50;1 : 5");
        crucibleCraftList = config.Bind("Custom Crafting Recipes", "Custom Crucible Recipes", string.Empty, "Add custom recipes. \n Format: Product1|Product2 : ProductAmount : ToolID0|ToolID1 : IngredientID1;Amount|IngredientID2;Amount : Priority, [SecondRecipe] \n Examples: Aluminium Sheet : 0 : 50;1 : 5");
        sawmillCraftList = config.Bind("Custom Crafting Recipes", "Custom Sawmill Recipes", string.Empty, "Add custom recipes. \n Format: Product1|Product2 : ProductAmount : ToolID0|ToolID1 : IngredientID1;Amount|IngredientID2;Amount : Priority, [SecondRecipe] \n Examples: Aluminium Sheet : 0 : 50;1 : 5");
        crusherCraftList = config.Bind("Custom Crafting Recipes", "Custom Crusher Recipes", string.Empty, "Add custom recipes. \n Format: Product1|Product2 : ProductAmount : ToolID0|ToolID1 : IngredientID1;Amount|IngredientID2;Amount : Priority, [SecondRecipe] \n Examples: Aluminium Sheet : 0 : 50;1 : 5");

        rakeEnable = config.Bind("Hazard Spawn", "Rake Traps Enabled", true, "Modify if rake traps spawn.");
        rakeDamage = config.Bind("Hazard Spawn", "Rake Trap Damage", 40, "Modify the damage for rake traps.");
        rakeSpawnGlobal = config.Bind("Hazard Spawn", "Rake Trap Global", 8, "Modify the weights for rake traps spawning on any moon.");
        // The defaults are comma-separated name:weight pairs, here two moon tags with weights 4
        // and 10.
        rakeSpawnByTag = config.Bind("Hazard Spawn", "Rake Trap By Tag", "canyon:4,marsh:10", "Modify the weights for rake traps spawning on moons with certain tags.");
        // Uses the same name:weight form as the tag entry, with a single moon key weighted 5 by
        // default.
        rakeSpawnByKey = config.Bind("Hazard Spawn", "Rake Trap By Key", "Experimentation:5", "Modify the weights for rake traps spawning on moons by certain keys.");

        // Weights for scrap spawning: 30 for general resources and tools and for saws and axes,
        // and 40 for hammers.
        resource0Spawn = config.Bind("Scrap Spawn", "General Resource Global Spawns", 30, "Modify the weights for resources to spawn as scrap.");
        tool0Spawn = config.Bind("Scrap Spawn", "General Tool Global Spawns", 30, "Modify the weights for tools to spawn as scrap.");
        hammer0Spawn = config.Bind("Scrap Spawn", "Hammer Global Spawns", 40, "Modify the weights for hammers to spawn as scrap.");
        saw0Spawn = config.Bind("Scrap Spawn", "Saw Global Spawns", 30, "Modify the weights for saw to spawn as scrap.");
        axe0Spawn = config.Bind("Scrap Spawn", "Axe Global Spawns", 30, "Modify the weights for axe to spawn as scrap.");

        // All three tool prices default to -1, so by default no tool is put in the store until a
        // user sets a price.
        hammer0Cost = config.Bind("Store Setup", "Hammer Price", -1, "Modify the price for hammers in the store. Set -1 to not register into the store.");
        saw0Cost = config.Bind("Store Setup", "Saw Price", -1, "Modify the price for saws in the store. Set -1 to not register into the store.");
        axe0Cost = config.Bind("Store Setup", "Axe Price", -1, "Modify the price for axes in the store. Set -1 to not register into the store.");
    }
}
