// Stand-in for DawnLib: a plug-in the host can load, and a registry of items and unlockables
// defined by namespaced key (a key defined twice throws). Definitions join the game's lists when
// the game starts.
using System;
using System.Collections.Generic;
using BepInEx;
using Unity.Netcode;
using UnityEngine;

namespace Dawn
{
    [BepInPlugin("com.github.teamxiaolan.dawnlib", "DawnLib", "1.0.0")]
    public class DawnLibPlugin : BaseUnityPlugin { }

    public class NamespacedKey<T>
    {
        public string Namespace { get; private set; }
        public string Key { get; private set; }
        public static NamespacedKey<T> From(string @namespace, string key) => new NamespacedKey<T> { Namespace = @namespace, Key = key };
        public override string ToString() => $"{Namespace}:{Key}";
    }

    public class DawnItemInfo
    {
        public Item Item;
        public bool IsScrap;
        public int? GlobalWeight;
        public int? Cost;
    }

    public class DawnUnlockableItemInfo
    {
        public UnlockableItem UnlockableItem;
        public int Cost;
    }

    public class ItemInfoBuilder(DawnItemInfo info)
    {
        public ItemInfoBuilder DefineScrap(Action<ScrapBuilder> build)
        {
            info.IsScrap = true;
            build(new ScrapBuilder(info));
            return this;
        }

        public ItemInfoBuilder DefineShop(Action<ShopBuilder> build)
        {
            build(new ShopBuilder(info));
            return this;
        }
    }

    public class ScrapBuilder(DawnItemInfo info)
    {
        public ScrapBuilder SetWeights(Action<WeightBuilder> build)
        {
            build(new WeightBuilder(info));
            return this;
        }
    }

    public class WeightBuilder(DawnItemInfo info)
    {
        public WeightBuilder SetGlobalWeight(int weight)
        {
            info.GlobalWeight = weight;
            return this;
        }
    }

    public class ShopBuilder(DawnItemInfo info)
    {
        public ShopBuilder OverrideCost(int cost)
        {
            info.Cost = cost;
            return this;
        }
    }

    public class UnlockableInfoBuilder(DawnUnlockableItemInfo info)
    {
        public UnlockableInfoBuilder SetCost(int cost)
        {
            info.Cost = cost;
            return this;
        }
    }

    public static class DawnLib
    {
        public static Dictionary<string, DawnItemInfo> Items { get; } = new Dictionary<string, DawnItemInfo>();
        public static Dictionary<string, DawnUnlockableItemInfo> Unlockables { get; } = new Dictionary<string, DawnUnlockableItemInfo>();

        static DawnLib() => StartOfRound.ContentLoading += Join;

        public static void RegisterNetworkPrefab(GameObject prefab) => NetworkManager.NetworkPrefabs.Add(prefab);

        public static DawnItemInfo DefineItem(NamespacedKey<DawnItemInfo> key, Item item, Action<ItemInfoBuilder> build)
        {
            var info = new DawnItemInfo { Item = item };
            build(new ItemInfoBuilder(info));
            Items.Add(key.ToString(), info);
            return info;
        }

        public static DawnUnlockableItemInfo DefineUnlockable(NamespacedKey<DawnUnlockableItemInfo> key, UnlockableItem unlockable, Action<UnlockableInfoBuilder> build)
        {
            var info = new DawnUnlockableItemInfo { UnlockableItem = unlockable };
            build(new UnlockableInfoBuilder(info));
            Unlockables.Add(key.ToString(), info);
            return info;
        }

        static void Join(StartOfRound round)
        {
            foreach (DawnItemInfo info in Items.Values)
            {
                if (round.allItemsList.itemsList.Contains(info.Item)) continue;
                if (info.Cost.HasValue) info.Item.creditsWorth = info.Cost.Value;
                round.allItemsList.itemsList.Add(info.Item);
            }
            foreach (DawnUnlockableItemInfo info in Unlockables.Values)
            {
                if (round.unlockablesList.unlockables.Contains(info.UnlockableItem)) continue;
                info.UnlockableItem.price = info.Cost;
                round.unlockablesList.unlockables.Add(info.UnlockableItem);
            }
        }
    }
}
