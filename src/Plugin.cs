/*
 * Registers a crafting mod's content when the game starts. It loads an asset bundle that sits
 * beside the plugin, reads its unlockables and items, and passes each one to one of two
 * registration back ends: DawnLib when that plugin is present, LethalLevelLoader otherwise, chosen
 * through the alt flag. Awake also fills four static recipe lists through RegisterRecipe and
 * registers two network prefabs. RakeTrap is a networked hazard whose hit and dismantle actions go
 * from a client to the server by ServerRpc and then to every client by ClientRpc, driving an
 * animator flag or despawning the object. Recipe is a plain data holder for the recipe lists.
 */
using System;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;

using BepInEx;
using BepInEx.Bootstrap;

using Unity;
using Unity.Netcode;
using UnityEngine;

using HarmonyLib;

using GameNetcodeStuff;

using LethalLevelLoader;

namespace TellaVex
{
    /// <summary>
    /// The soft dependency makes BepInEx load DawnLib before this plugin when DawnLib is installed,
    /// and still load this plugin when it is not.
    /// </summary>
    [BepInPlugin(GUID, NAME, VERSION)]
    [BepInDependency("com.github.teamxiaolan.dawnlib", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Harmony instance keyed by the plugin GUID; Awake uses it to apply the patches in two
        /// patch classes.
        /// </summary>
        private readonly Harmony harmony = new Harmony(GUID);
        private const string GUID = "ObleDor.CraftCore";
        private const string NAME = "ObleDor - Crafting Progression Core";
        private const string VERSION = "1.2.8";

        /// <summary>
        /// Used both as the bundle's file name next to the plugin DLL and as the namespace part of
        /// every DawnLib key.
        /// </summary>
        public const string NAMESPACE = "lorrolorcrafting";

        internal static BepInEx.Logging.ManualLogSource mls;
        public static AssetBundle bundle;
        /// <summary>
        /// Unlockables read from the bundle; Awake registers the first two entries.
        /// </summary>
        public UnlockableItem[] unlockList;

        /// <summary>
        /// Awake addresses these items by index, both for registration and for recipe products, so
        /// the bundle's item order must stay fixed.
        /// </summary>
        public static List<Item> itemList;
        public static List<GameObject> hazardInside = new List<GameObject>();

        /// <summary>
        /// One recipe list per crafting station, filled once in Awake and exposed statically.
        /// </summary>
        public static List<Recipe> workbench = new List<Recipe>();
        public static List<Recipe> crucible = new List<Recipe>();
        public static List<Recipe> sawmill = new List<Recipe>();
        public static List<Recipe> crusher = new List<Recipe>();

        public static Plugin instance;
        /// <summary>
        /// Copied from config once in Awake, so RakeTrap.Hit keeps using the value read at startup.
        /// </summary>
        internal static int rakeDamage;
        /// <summary>
        /// LethalLevelLoader container; Item and Unlockable add to its lists only while alt is
        /// false.
        /// </summary>
        internal static ExtendedMod extMod;
        /// <summary>
        /// True when DawnLib registration is used. Set from the chainloader in Awake, and cleared
        /// if the first item registration throws.
        /// </summary>
        bool alt;

        /// <summary>
        /// Order matters here. Config must load before rakeDamage and the cost and spawn values are
        /// read. alt and extMod must be ready before any Item or Unlockable call. extMod is handed
        /// to LethalLevelLoader only after every entry has been added to it.
        /// </summary>
        void Awake()
        {
            instance = this;
            LorrolorCraftCfg.SetupConfig(Config);
            mls = BepInEx.Logging.Logger.CreateLogSource(NAME);
            mls = Logger;

            // The bundle file is expected in the same folder as this assembly.
            var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            bundle = AssetBundle.LoadFromFile(Path.Combine(path, NAMESPACE));

            // Everything below depends on these two lists. unlockList needs at least 2 entries and
            // itemList at least 24, because indices up to 23 are read.
            unlockList = bundle.LoadAsset<UnlockablesList>("Assets/LorrolorCrafting/Asset/Unlockable.asset").unlockables.ToArray();
            itemList = bundle.LoadAsset<AllItemsList>("Assets/LorrolorCrafting/Asset/Item.asset").itemsList;

            rakeDamage = LorrolorCraftCfg.rakeDamage.Value;

            if (Chainloader.PluginInfos.ContainsKey("com.github.teamxiaolan.dawnlib"))
                alt = true;

            harmony.PatchAll(typeof(HarmonyPatches));
            harmony.PatchAll(typeof(SavePatches));
            extMod = bundle.LoadAsset<ExtendedMod>("Assets/LorrolorCrafting/LorrolorCrafting.asset");

            // Unlockables 0 and 1 take their prices from config.
            Unlockable(unlockList[0], LorrolorCraftCfg.workbench0Cost.Value);
            Unlockable(unlockList[1], LorrolorCraftCfg.crucible0Cost.Value);

            // The first item doubles as a probe. If registering it throws, alt is cleared and the
            // same item is registered again through LethalLevelLoader, and every later Item call
            // follows that choice.
            try { Item(itemList[0], 0, -1); }
            catch { alt = false; Item(itemList[0], 0, -1); }
            // Items given a config cost become buyable. Calls with 0 and -1 get neither a spawn
            // weight nor a store entry. Calls that pass only a weight, such as item 12, keep the
            // default cost of -1.
            Item(itemList[1], LorrolorCraftCfg.hammer0Spawn.Value, LorrolorCraftCfg.hammer0Cost.Value);
            Item(itemList[2], LorrolorCraftCfg.saw0Spawn.Value, LorrolorCraftCfg.saw0Cost.Value);
            Item(itemList[3], 0, -1); Item(itemList[4], 0, -1); Item(itemList[5], 0, -1); Item(itemList[6], 0, -1);
            Item(itemList[7], LorrolorCraftCfg.axe0Spawn.Value, LorrolorCraftCfg.axe0Cost.Value);
            Item(itemList[8], 0, -1); Item(itemList[9], 0, -1); Item(itemList[10], 0, -1); Item(itemList[11], 0, -1);
            Item(itemList[12], LorrolorCraftCfg.resource0Spawn.Value);
            Item(itemList[13], 0, -1); Item(itemList[14], 0, -1); Item(itemList[15], 0, -1);
            Item(itemList[16], LorrolorCraftCfg.tool0Spawn.Value);
            Item(itemList[17], LorrolorCraftCfg.resource0Spawn.Value);
            Item(itemList[18], LorrolorCraftCfg.resource0Spawn.Value);
            Item(itemList[19], 0, -1); Item(itemList[20], 0, -1); Item(itemList[21], 0, -1);
            Item(itemList[22], LorrolorCraftCfg.resource0Spawn.Value);
            Item(itemList[23], LorrolorCraftCfg.resource0Spawn.Value);

            // Arguments after the product are the ingredient arrays, the tool indices, then min,
            // max, product quantity, priority, minValue and maxValue. For example, itemList[7]
            // below takes [27, 2] and [25, 1], no tools, min and max 3, one product, priority 5,
            // minValue 5 and maxValue 0.25.
            RegisterRecipe(workbench, itemList[4], [[19, 1]], [1], 1, 1, 1, 5, 5, 0.25f);
            RegisterRecipe(workbench, itemList[5], [[20, 1]], [1], 1, 1, 2, 5, 5, 0.25f);
            RegisterRecipe(workbench, itemList[2], [[27, 2]], [], 2, 2, 1, 5, 5, 0.25f);
            RegisterRecipe(workbench, itemList[7], [[27, 2], [25, 1]], [], 3, 3, 1, 5, 5, 0.25f);
            RegisterRecipe(workbench, itemList[1], [[30, 1], [25, 1]], [], 2, 2, 1, 5, 5, 0.25f);
            RegisterRecipe(workbench, itemList[16], [[27, 1], [30, 2]], [], 3, 3, 1, 5, 5, 0.25f);
            RegisterRecipe(workbench, itemList[13], [[32, 5]], [0], 5, 5, 1, 5, 10, 0.25f);
            RegisterRecipe(workbench, itemList[14], [[32, 1]], [0, 2], 1, 1, 1, 5, 5, 0.25f);
            RegisterRecipe(workbench, itemList[15], [[34, 1]], [0, 2], 1, 1, 1, 5, 5, 0.25f);
            RegisterRecipe(workbench, itemList[17], [[38, 1]], [0, 2], 1, 1, 1, 5, 5, 0.25f);
            RegisterRecipe(workbench, itemList[18], [[56, 1]], [0, 3], 1, 1, 1, 5, 5, 0.25f);
            RegisterRecipe(workbench, itemList[19], [[27, 2], [32, 1], [57, 1]], [0, 2, 3, 6], 4, 4, 1, 5, 10, 0.25f);
            RegisterRecipe(workbench, itemList[20], [[58, 1], [39, 2], [20, 2]], [0, 2, 3, 7], 5, 5, 1, 5, 10, 0.5f);
            RegisterRecipe(workbench, itemList[21], [[58, 1], [32, 2], [27, 2], [20, 4]], [0, 2, 3], 9, 9, 1, 5, 10, 0.5f);
            RegisterRecipe(workbench, itemList[22], [[61, 1]], [], 1,1,1,5,5,0.25f);
            RegisterRecipe(workbench, itemList[23], [[60, 1]], [], 1, 1, 1, 5, 5, 0.25f);

            // Each crucible series repeats one product with ingredient counts one to four and sets
            // min, max and product quantity to that same count. So [31, 2] yields two of
            // itemList[9].
            RegisterRecipe(crucible, itemList[9], [[31, 1]], [], 1, 1, 1, 5, 5, 0.1f);
            RegisterRecipe(crucible, itemList[9], [[31, 2]], [], 2, 2, 2, 5, 5, 0.1f);
            RegisterRecipe(crucible, itemList[9], [[31, 3]], [], 3, 3, 3, 5, 5, 0.1f);
            RegisterRecipe(crucible, itemList[9], [[31, 4]], [], 4, 4, 4, 5, 5, 0.1f);
            RegisterRecipe(crucible, itemList[10], [[33, 1]], [], 1, 1, 1, 5, 5, 0.1f);
            RegisterRecipe(crucible, itemList[10], [[33, 2]], [], 2, 2, 2, 5, 5, 0.1f);
            RegisterRecipe(crucible, itemList[10], [[33, 3]], [], 3, 3, 3, 5, 5, 0.1f);
            RegisterRecipe(crucible, itemList[10], [[33, 4]], [], 4, 4, 4, 5, 5, 0.1f);
            RegisterRecipe(crucible, itemList[11], [[35, 1]], [], 1, 1, 1, 5, 5, 0.1f);
            RegisterRecipe(crucible, itemList[11], [[35, 2]], [], 2, 2, 2, 5, 5, 0.1f);
            RegisterRecipe(crucible, itemList[11], [[35, 3]], [], 3, 3, 3, 5, 5, 0.1f);
            RegisterRecipe(crucible, itemList[11], [[35, 4]], [], 4, 4, 4, 5, 5, 0.1f);
            // A second route to itemList[11]: eight of input 62 give one product, with min and max
            // both 8.
            RegisterRecipe(crucible, itemList[11], [[62, 8]], [], 8, 8, 1, 5, 5, 0.1f);
            RegisterRecipe(crucible, itemList[12], [[37, 1]], [], 1, 1, 1, 5, 5, 0.1f);
            RegisterRecipe(crucible, itemList[12], [[37, 2]], [], 2, 2, 2, 5, 5, 0.1f);
            RegisterRecipe(crucible, itemList[12], [[37, 3]], [], 3, 3, 3, 5, 5, 0.1f);
            RegisterRecipe(crucible, itemList[12], [[37, 4]], [], 4, 4, 4, 5, 5, 0.1f);

            // Sawmill counterparts of the first two workbench recipes, with no tools and a product
            // quantity of 2.
            RegisterRecipe(sawmill, itemList[4], [[19, 1]], [], 1, 1, 2, 5, 10, 1.25f);
            RegisterRecipe(sawmill, itemList[5], [[20, 1]], [], 1, 1, 2, 5, 5, 0.5f);

            RegisterRecipe(crusher, itemList[22], [[61, 1]], [], 1, 1, 1, 5, 10, 0.3f);

            // Both prefabs are registered through LethalLevelLoader's network manager whichever
            // back end alt selects.
            LethalLevelLoaderNetworkManager.RegisterNetworkPrefab(bundle.LoadAsset<GameObject>("Assets/LorrolorCrafting/Prefab/CyneRaSpawn.prefab"));
            LethalLevelLoaderNetworkManager.RegisterNetworkPrefab(bundle.LoadAsset<GameObject>("Assets/LorrolorCrafting/Prefab/Hazard/RakeTrap0.prefab"));

            // Only the LethalLevelLoader path registers extMod, and only after all its lists are
            // complete.
            if (!alt)
                PatchedContent.RegisterExtendedMod(extMod);
        }

        /// <summary>
        /// Wraps the single product in a one-element array and otherwise matches the array
        /// overload. Nothing is checked here: the recipe keeps references to the passed arrays.
        /// Defaults are min and max 3, one product, priority 0, minValue 0 and maxValue 0.
        /// </summary>
        public static void RegisterRecipe(List<Recipe> addToCookerRecipes, Item product, short[][] ingredientsAndCount, short[] tools, short min = 3, short max = 3, short productQuantity = 1, short priority = 0,
            int minValue = 0, float maxValue = 0f)
        {
            addToCookerRecipes.Add
            (
                new Recipe
                {
                    ingredients = ingredientsAndCount,
                    min = min,
                    max = max,
                    product = [product],
                    quantity = productQuantity,
                    priority = priority,
                    tools = tools,
                    minValue = minValue,
                    maxValue = maxValue
                }
            );
        }

        /// <summary>
        /// Stores the product array as given, so a recipe can name several products.
        /// </summary>
        public static void RegisterRecipe(List<Recipe> addToCookerRecipes, Item[] product, short[][] ingredientsAndCount, short[] tools, short min = 3, short max = 3, short productQuantity = 1, short priority = 0, 
            int minValue=0, float maxValue=0f)
        {
            addToCookerRecipes.Add
            (
                new Recipe
                {
                    ingredients = ingredientsAndCount,
                    min = min,
                    max = max,
                    product = product,
                    quantity = productQuantity,
                    priority = priority,
                    tools = tools,
                    minValue = minValue,
                    maxValue = maxValue
                }
            );
        }

        /// <summary>
        /// Registers one item through the back end that alt selects. A weight of 0 means no spawn
        /// rarity and a cost of -1 means not buyable. For example, weight 10 and cost 30 give
        /// Vanilla and Custom level tags at rarity 10, set creditsWorth to 30 and make the item
        /// buyable.
        /// </summary>
        void Item(Item item, int weight = 0, int cost=-1)
        {
            if (!alt)
            {
                ExtendedItem extItem = ExtendedItem.Create(item);
                // Any nonzero weight adds the tags, including a negative one.
                if (weight != 0)
                    extItem.LevelMatchingProperties = new LevelMatchingProperties
                    {
                        levelTags = new List<StringWithRarity>(2) { new StringWithRarity("Vanilla", weight), new StringWithRarity("Custom", weight) }
                    };
                if (cost != -1)
                {
                    // The cost is written onto the Item asset itself, so anything that reads
                    // creditsWorth sees it.
                    item.creditsWorth = cost;
                    extItem.IsBuyableItem = true;
                }
                // extMod is registered only at the end of Awake, so it must have collected every
                // item by then.
                extMod.ExtendedItems.Add(extItem);
            }
            else ItemAlt(item, weight, cost);
        }

        /// <summary>
        /// The DawnLib key combines NAMESPACE with the item's asset name. The spawn prefab is
        /// registered for networking before the item is defined.
        /// </summary>
        void ItemAlt(Item item, int weight = 0, int cost=-1)
        {
            Dawn.NamespacedKey<Dawn.DawnItemInfo> key = Dawn.NamespacedKey<Dawn.DawnItemInfo>.From(NAMESPACE, item.name);
            Dawn.DawnLib.RegisterNetworkPrefab(item.spawnPrefab);
            Dawn.DawnLib.DefineItem(key, item, itemInfo =>
            {
                // Unlike Item, only a positive weight counts here. Zero or a negative weight takes
                // the branch that defines scrap without setting any weight.
                if (weight > 0)
                {
                    itemInfo.DefineScrap(scrap =>
                    {
                        scrap.SetWeights(setWeight =>
                        {
                            setWeight.SetGlobalWeight(weight);
                        });
                    });
                }
                else
                {
                    itemInfo.DefineScrap(scrap =>
                    {
                        scrap.SetWeights(setWeight =>
                        {
                        });
                    });
                }
                // Uses the same -1 sentinel as Item; any other value overrides the shop price.
                if (cost != -1)
                    itemInfo.DefineShop(shop => shop.OverrideCost(cost));
            });
        }

        /// <summary>
        /// Same routing as Item, but the cost is always applied because this path has no sentinel.
        /// </summary>
        void Unlockable(UnlockableItem unlock, int cost)
        {
            if(!alt)
                extMod.ExtendedUnlockableItems.Add(new LethalLevelLoader.ExtendedUnlockableItem { UnlockableItem = unlock, ItemCost = cost });
            else UnlockableAlt(unlock, cost);
        }

        /// <summary>
        /// The key is built from unlockableName, and prefabObject is registered for networking
        /// before the unlockable is defined.
        /// </summary>
        void UnlockableAlt(UnlockableItem unlock, int cost)
        {
            Dawn.DawnLib.RegisterNetworkPrefab(unlock.prefabObject);
            Dawn.DawnLib.DefineUnlockable(Dawn.NamespacedKey<Dawn.DawnUnlockableItemInfo>.From(NAMESPACE, unlock.unlockableName), unlock, info => info.SetCost(cost));
        }
    }

    /// <summary>
    /// Networked trap. Hit and Hit2 set the animator's play flag on every client, going through the
    /// server first. Dismantle requests an item spawn and then despawns the trap on the server.
    /// </summary>
    public class RakeTrap : NetworkBehaviour
    {
        /// <summary>
        /// Assigned in the prefab; HitClientRpc writes its play bool.
        /// </summary>
        [SerializeField]
        private Animator animator;

        const string play = "play";

        /// <summary>
        /// Damage is applied directly to the given player, with callRPC set, while the animation
        /// change goes through the server. Sending the ServerRpc returns without waiting for it to
        /// arrive.
        /// </summary>
        public void Hit(PlayerControllerB player)
        {
            HitServerRpc(true);
            player.DamagePlayer(Plugin.rakeDamage, hasDamageSFX: true, callRPC: true);
        }
        /// <summary>
        /// Clears the flag that Hit set.
        /// </summary>
        public void Hit2() => HitServerRpc(false);

        [ServerRpc(RequireOwnership = false)]
        void HitServerRpc(bool state)
        {
            NetworkManager networkManager = base.NetworkManager;
            // If networking is not running, the call does nothing on any machine.
            if(networkManager == null || !networkManager.IsListening)
            {
                return;
            }
            // Sending side: a client or host that is not inside the handler serializes the bool
            // and sends it under the id registered in __initializeRpcs, and skips the body in this
            // pass.
            if (__rpc_exec_stage != __RpcExecStage.Server && (networkManager.IsClient || networkManager.IsHost))
            {
                ServerRpcParams serverRpcParams = default(ServerRpcParams);
                FastBufferWriter bufferWriter = __beginSendServerRpc(2237943435u, serverRpcParams, RpcDelivery.Reliable);
                bufferWriter.WriteValueSafe(in state, default(FastBufferWriter.ForPrimitives));
                __endSendServerRpc(ref bufferWriter, 2237943435u, serverRpcParams, RpcDelivery.Reliable);
            }
            // Receiving side: reached only when the handler has set the Server stage. The stage is
            // cleared before the body runs, so HitClientRpc is sent rather than treated as
            // received.
            if(__rpc_exec_stage == __RpcExecStage.Server && (networkManager.IsServer || networkManager.IsHost))
            {
                __rpc_exec_stage = __RpcExecStage.None;
                HitClientRpc(state);
            }
        }
        [ClientRpc]
        void HitClientRpc(bool state)
        {
            NetworkManager networkManager = base.NetworkManager;
            if (networkManager == null || !networkManager.IsListening)
            {
                return;
            }
            // The server or host sends the state out. The body then runs on each client when its
            // handler re-enters this method with the Client stage.
            if (__rpc_exec_stage != __RpcExecStage.Client && (networkManager.IsServer || networkManager.IsHost))
            {
                ClientRpcParams clientRpcParams = default(ClientRpcParams);
                FastBufferWriter bufferWriter = __beginSendClientRpc(3834622412u, clientRpcParams, RpcDelivery.Reliable);
                bufferWriter.WriteValueSafe(in state, default(FastBufferWriter.ForPrimitives));
                __endSendClientRpc(ref bufferWriter, 3834622412u, clientRpcParams, RpcDelivery.Reliable);
            }
            if (__rpc_exec_stage == __RpcExecStage.Client && (networkManager.IsClient || networkManager.IsHost))
            {
                __rpc_exec_stage = __RpcExecStage.None;
                // This flag is the only effect: Hit sets it to true and Hit2 sets it to false.
                animator.SetBool(play, state);
            }
        }

        /// <summary>
        /// Random.Range with int arguments excludes the upper bound, so the first argument is 5, 6
        /// or 7. The spawn point is one unit above the trap. The spawn and the despawn are two
        /// separate server calls.
        /// </summary>
        public void Dismantle()
        {
            GlobalSpawner.Instance.SpawnItemServerRpc(UnityEngine.Random.Range(5,8), transform.position.x, transform.position.y + 1, transform.position.z);
            DismantleServerRpc();
        }

        [ServerRpc(RequireOwnership = false)]
        void DismantleServerRpc()
        {
            NetworkManager networkManager = base.NetworkManager;
            if (networkManager == null || !networkManager.IsListening)
            {
                return;
            }
            if (__rpc_exec_stage != __RpcExecStage.Server && (networkManager.IsClient || networkManager.IsHost))
            {
                ServerRpcParams serverRpcParams = default(ServerRpcParams);
                FastBufferWriter bufferWriter = __beginSendServerRpc(3820099073u, serverRpcParams, RpcDelivery.Reliable);
                __endSendServerRpc(ref bufferWriter, 3820099073u, serverRpcParams, RpcDelivery.Reliable);
            }
            if (__rpc_exec_stage == __RpcExecStage.Server && (networkManager.IsServer || networkManager.IsHost))
            {
                __rpc_exec_stage = __RpcExecStage.None;
                // Passing true destroys the GameObject on every peer as well as despawning it.
                GetComponent<NetworkObject>().Despawn(true);
            }
        }

        /// <summary>
        /// Only the hosting game places and spawns traps. On other machines a local copy that is
        /// not spawned is destroyed, while copies spawned by the network are left in place.
        /// </summary>
        void Start()
        {
            if (!GameNetworkManager.Instance.isHostingGame)
            {
                if (!IsSpawned) Destroy(gameObject);
                return;
            }
            // The ray starts 2 units above the trap and reaches 3 units down, so it finds ground
            // up to 1 unit below. On a hit the trap snaps to the point, tilts to the surface
            // normal and turns by a random yaw from -180 to 179 degrees. On a miss it keeps its
            // placement.
            if (Physics.Raycast(transform.position + Vector3.up * 2, Vector3.down, out var raycastHit, 3, 1107298561))
            {
                transform.position = raycastHit.point;
                transform.up = raycastHit.normal;
                transform.Rotate(Vector3.up * UnityEngine.Random.Range(-180, 180), Space.Self);
            }

            // The trap is spawned whether or not the ray hit.
            GetComponent<NetworkObject>().Spawn(true);
        }

        protected override void __initializeVariables()
        {
            base.__initializeVariables();
        }

        /// <summary>
        /// Binds the three message ids to their handlers. The send paths above write these same
        /// ids, so both sides must change together.
        /// </summary>
        protected override void __initializeRpcs()
        {
            base.__registerRpc(2237943435u, __rpc_handler_2237943435, "HitServerRpc");
            base.__registerRpc(3834622412u, __rpc_handler_3834622412, "HitClientRpc");
            base.__registerRpc(3820099073u, __rpc_handler_3820099073, "DismantleServerRpc");
            base.__initializeRpcs();
        }
        /// <summary>
        /// Each handler reads the payload in the order it was written, sets the stage, re-enters
        /// the RPC method so that its receiving branch runs, and then clears the stage.
        /// </summary>
        private static void __rpc_handler_2237943435(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if(networkManager == null || !networkManager.IsListening)
            {
                return;
            }
            reader.ReadValueSafe(out bool state, default(FastBufferWriter.ForPrimitives));
            target.__rpc_exec_stage = __RpcExecStage.Server;
            ((RakeTrap)target).HitServerRpc(state);
            target.__rpc_exec_stage = __RpcExecStage.None;
        }
        private static void __rpc_handler_3834622412(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if (networkManager == null || !networkManager.IsListening)
            {
                return;
            }
            reader.ReadValueSafe(out bool state, default(FastBufferWriter.ForPrimitives));
            target.__rpc_exec_stage = __RpcExecStage.Client;
            ((RakeTrap)target).HitClientRpc(state);
            target.__rpc_exec_stage = __RpcExecStage.None;
        }
        /// <summary>
        /// There is no payload to read, matching the empty message that DismantleServerRpc sends.
        /// </summary>
        private static void __rpc_handler_3820099073(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if (networkManager == null || !networkManager.IsListening)
            {
                return;
            }
            target.__rpc_exec_stage = __RpcExecStage.Server;
            ((RakeTrap)target).DismantleServerRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;
        }
        protected internal override string __getTypeName()
        {
            return "RakeTrap";
        }
    }

    /// <summary>
    /// Plain recipe data, filled here only through RegisterRecipe.
    /// </summary>
    public class Recipe
    {
        /// <summary>
        /// Each inner array is kept as passed to RegisterRecipe, for example [27, 2].
        /// </summary>
        internal short[][] ingredients;
        internal short min;
        internal short max;
        internal short quantity;
        internal short priority;
        /// <summary>
        /// Holds one element when the single-product overload created the recipe.
        /// </summary>
        internal Item[] product;
        /// <summary>
        /// Defaults to an empty array rather than null.
        /// </summary>
        internal short[] tools = [];
        internal int minValue; internal float maxValue;
    }
}
