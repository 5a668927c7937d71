// Stand-in for LethalLevelLoader: extended mods, items, unlockables and levels with content tags.
// A registered mod's items and unlockables join the game's lists when the game starts.
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace LethalLevelLoader
{
    public class ExtendedMod : ScriptableObject
    {
        public List<ExtendedItem> ExtendedItems = new List<ExtendedItem>();
        public List<ExtendedUnlockableItem> ExtendedUnlockableItems = new List<ExtendedUnlockableItem>();
    }

    public class ExtendedItem : ScriptableObject
    {
        public Item Item;
        public bool IsBuyableItem;
        public LevelMatchingProperties LevelMatchingProperties;
        public static ExtendedItem Create(Item item) => new ExtendedItem { name = item.name, Item = item };
    }

    public class LevelMatchingProperties : ScriptableObject
    {
        public List<StringWithRarity> levelTags = new List<StringWithRarity>();
    }

    public class StringWithRarity(string name, int rarity)
    {
        public string Name = name;
        public int Rarity = rarity;
    }

    public class ExtendedUnlockableItem : ScriptableObject
    {
        public UnlockableItem UnlockableItem;
        public int ItemCost;
    }

    public class ContentTag : ScriptableObject
    {
        public string contentTagName;
    }

    public class ExtendedLevel : ScriptableObject
    {
        public SelectableLevel SelectableLevel;
        public List<ContentTag> ContentTags;
        public string NumberlessPlanetName;
    }

    public static class PatchedContent
    {
        static readonly Dictionary<string, string[]> tags = new() { ["Experimentation"] = ["Vanilla", "Wasteland"], ["Assurance"] = ["Vanilla", "Canyon"], ["March"] = ["Vanilla", "Marsh"] };

        /// <summary>
        /// The levels are built once, on first use of this class, from SelectableLevel.Moons, and
        /// their tags come from the fixed table above, keyed by the planet name's second word.
        /// LethalLevelLoader itself gathers its levels while the game loads.
        /// </summary>
        public static List<ExtendedLevel> ExtendedLevels { get; } = SelectableLevel.Moons.Select(level => new ExtendedLevel
        {
            SelectableLevel = level,
            NumberlessPlanetName = level.PlanetName.Split(' ')[1],
            ContentTags = tags[level.PlanetName.Split(' ')[1]].Select(t => new ContentTag { contentTagName = t }).ToList(),
        }).ToList();

        public static List<ExtendedMod> ExtendedMods { get; } = new List<ExtendedMod>();

        static PatchedContent() => StartOfRound.ContentLoading += Join;

        public static void RegisterExtendedMod(ExtendedMod mod) => ExtendedMods.Add(mod);

        static void Join(StartOfRound round)
        {
            foreach (ExtendedMod mod in ExtendedMods)
            {
                round.allItemsList.itemsList.AddRange(mod.ExtendedItems.Select(e => e.Item).Except(round.allItemsList.itemsList));
                foreach (ExtendedUnlockableItem unlockable in mod.ExtendedUnlockableItems.Where(u => !round.unlockablesList.unlockables.Contains(u.UnlockableItem)))
                {
                    unlockable.UnlockableItem.price = unlockable.ItemCost;
                    round.unlockablesList.unlockables.Add(unlockable.UnlockableItem);
                }
            }
        }
    }

    public static class LethalLevelLoaderNetworkManager
    {
        public static void RegisterNetworkPrefab(GameObject prefab) => NetworkManager.NetworkPrefabs.Add(prefab);
    }
}
