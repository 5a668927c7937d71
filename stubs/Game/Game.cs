// Stand-in for the game Lethal Company: the types and members the mod uses, each doing the plain
// thing its name says, plus what the host needs to act as a player (marked HOST): hosting a save,
// the vanilla items and moons the mod names, landing on a moon, grabbing and placing items.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class Item : ScriptableObject
{
    public string itemName;
    public GameObject spawnPrefab;
    public int minValue;
    public int maxValue;
    public int creditsWorth;
    public float weight = 1f;
}

public class AllItemsList : ScriptableObject
{
    public List<Item> itemsList = new List<Item>();
}

[Serializable]
public class UnlockableItem
{
    public string unlockableName;
    public GameObject prefabObject;
    // HOST: the price the store asks, set when a content library adds the unlockable.
    public int price;
}

public class UnlockablesList : ScriptableObject
{
    public List<UnlockableItem> unlockables = new List<UnlockableItem>();
}

public class ScanNodeProperties : MonoBehaviour
{
    public string headerText;
}

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public int scrapValue;
    public PlayerControllerB playerHeldBy;
    public bool heldByPlayerOnServer;
    public Transform parentObject;

    /// <summary>
    /// Only the value is stored here; the game's SetScrapValue also updates the item's scan node
    /// with the new value.
    /// </summary>
    public void SetScrapValue(int setValueTo) => scrapValue = setValueTo;
    public virtual void GrabItem() { }
    public virtual void OnHitGround() { }
    public virtual void ItemActivate(bool used, bool buttonDown = true) { }
    public void GrabItemOnClient() => GrabItem();
    public void ChangeOwnershipOfPropServerRpc(ulong NewOwner) { }
}

public class LungProp : GrabbableObject
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { }
}

public class InteractTrigger : MonoBehaviour
{
    public string hoverTip;
    public UnityEvent<PlayerControllerB> onInteract = new UnityEvent<PlayerControllerB>();

    // HOST: the player standing at playerTransform interacts with this trigger.
    public void Interact(Transform playerTransform) => MainThread.Run(() => onInteract.Invoke(playerTransform.GetComponent<PlayerControllerB>()));
}

public interface IHittable
{
    bool Hit(int force, Vector3 hitDirection, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1);
}

// InjectionLibrary gives this type the public Awake of the mod's IAwake interface.
public class TerrainObstacleTrigger : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() { }
}

public class SandSpiderWebTrap : MonoBehaviour, IHittable
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Hit(int force, Vector3 hitDirection, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
    {
        Destroy(gameObject);
        return true;
    }
}

public class SandSpiderAI : NetworkBehaviour
{
    public bool isEnemyDead;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void KillEnemy(bool destroy = false) => isEnemyDead = true;
}

public class CentipedeAI : NetworkBehaviour
{
    public bool isEnemyDead;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void KillEnemy(bool destroy = false) => isEnemyDead = true;
}

public class RandomMapObject : MonoBehaviour
{
    public List<GameObject> spawnablePrefabs = new List<GameObject>();
}

public class SpawnableOutsideObject : ScriptableObject
{
    public GameObject prefabToSpawn;
}

public class SpawnableOutsideObjectWithRarity(SpawnableOutsideObject spawnableObject, AnimationCurve randomAmount)
{
    public SpawnableOutsideObject spawnableObject = spawnableObject;
    public AnimationCurve randomAmount = randomAmount;
}

public class SelectableLevel : ScriptableObject
{
    public string PlanetName;
    public SpawnableOutsideObjectWithRarity[] spawnableOutsideObjects = [];

    // HOST: the moons, made once like the game's assets.
    public static readonly SelectableLevel[] Moons =
        new[] { "41 Experimentation", "220 Assurance", "61 March" }.Select(n => new SelectableLevel { name = n.Split(' ')[1], PlanetName = n }).ToArray();
}

public class TerminalNode : ScriptableObject
{
    public string displayText;
}

public class TerminalKeyword : ScriptableObject
{
    public string word;
    public TerminalNode specialKeywordResult;
}

public class TerminalNodesList : ScriptableObject
{
    public TerminalKeyword[] allKeywords;
}

public class Terminal : MonoBehaviour
{
    // The terminal's nodes are assets, made once: keyword 7 opens the store page.
    static readonly TerminalNodesList nodes = new TerminalNodesList
    {
        allKeywords = new[] { "help", "moons", "bestiary", "storage", "other", "scan", "sigurd", "store" }.Select(w => new TerminalKeyword
        {
            word = w,
            specialKeywordResult = new TerminalNode { displayText = w == "store" ? "Welcome to the store.\n\n* Flashlight    //    Price: $15\n* Shovel    //    Price: $30\n\nSHIP UPGRADES:\n* Loud horn    //    Price: $100\n* Teleporter    //    Price: $375\n\nThe selection of ship decor rotates per-quota.\n" : w },
        }).ToArray()
    };

    public TerminalNodesList terminalNodes = nodes;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake() { }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; private set; }
    public bool isHostingGame;
    public string currentSaveFileName;
    public PlayerControllerB localPlayerController;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveGameValues()
    {
        // Only the bought upgrades are saved here; the game's SaveGameValues also stores values
        // such as credits and the quota.
        if (isHostingGame) ES3.Save("UnlockedShipObjects", StartOfRound.Instance.bought.ToArray(), currentSaveFileName);
    }

    // HOST: what the game does when a player hosts a save: a new scene, the network started as
    // host, the local player spawned, the terminal, the round manager and StartOfRound started.
    public static PlayerControllerB Host(string saveName)
    {
        Object.DestroyScene();
        NetworkManager.StartHost();
        Instance = new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
        Instance.isHostingGame = true;
        Instance.currentSaveFileName = saveName;
        var player = new GameObject("Player");
        player.AddComponent<NetworkObject>();
        PlayerControllerB controller = Instance.localPlayerController = player.AddComponent<PlayerControllerB>();
        controller.localItemHolder = new GameObject("Hand").transform;
        controller.localItemHolder.SetParent(player.transform);
        player.GetComponent<NetworkObject>().Spawn();
        new GameObject("Terminal").AddComponent<Terminal>();
        new GameObject("RoundManager").AddComponent<RoundManager>();
        var round = new GameObject("StartOfRound");
        round.AddComponent<NetworkObject>();
        StartOfRound start = round.AddComponent<StartOfRound>();
        round.GetComponent<NetworkObject>().Spawn();
        start.Start();
        return controller;
    }
}

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance { get; private set; }
    // HOST: content libraries add their items and unlockables here when the game starts.
    public static Action<StartOfRound> ContentLoading;

    // HOST: the vanilla items the mod names, each with a blank prefab, made once like assets.
    public static readonly List<Item> VanillaItems = new[]
    {
        "Metal sheet", "Golden cup", "Ring", "Big bolt", "Large axle", "V-type engine", "Garbage lid", "Cookie pan", "Red soda",
        "Stop sign", "Yield sign", "Bell", "Cash register", "Magnifying glass", "Zap gun", "Radar-booster", "Homemade flashbang",
        "Bottles", "Toilet paper", "Painting", "Tragedy", "Comedy", "Gold bar", "Key", "Apparatus",
    }.Select(n =>
    {
        var item = new Item { name = n, itemName = n, minValue = 20, maxValue = 60, weight = 1.1f };
        item.spawnPrefab = new GameObject(n, asset: true);
        item.spawnPrefab.AddComponent<NetworkObject>();
        ((GrabbableObject)item.spawnPrefab.AddComponent(n == "Apparatus" ? typeof(LungProp) : typeof(GrabbableObject))).itemProperties = item;
        item.spawnPrefab.AddComponent<ScanNodeProperties>().headerText = n;
        return item;
    }).ToList();

    public AllItemsList allItemsList;
    public UnlockablesList unlockablesList;
    internal readonly List<string> bought = new List<string>();

    void Awake()
    {
        Instance = this;
        allItemsList = new AllItemsList { itemsList = new List<Item>(VanillaItems) };
        unlockablesList = new UnlockablesList();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        ContentLoading?.Invoke(this);
        string save = GameNetworkManager.Instance.currentSaveFileName;
        if (IsServer && ES3.KeyExists("UnlockedShipObjects", save))
            foreach (string name in ES3.Load<string[]>("UnlockedShipObjects", save)) BuyShipUnlockable(name);
        LoadAttachedVehicle();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadAttachedVehicle() { }

    // HOST: a bought ship upgrade spawns in the ship, and the save will hold it.
    public GameObject BuyShipUnlockable(string name)
    {
        UnlockableItem unlockable = unlockablesList.unlockables.FirstOrDefault(u => u.unlockableName == name);
        if (unlockable == null) return null;
        bought.Add(name);
        GameObject placed = Instantiate(unlockable.prefabObject, new Vector3(0, 0, -5 * bought.Count), Quaternion.identity);
        placed.GetComponent<NetworkObject>().Spawn();
        return placed;
    }
}

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance { get; private set; }
    public Transform spawnedScrapContainer;
    public float scrapValueMultiplier = 1f;

    void Awake()
    {
        Instance = this;
        spawnedScrapContainer = new GameObject("Spawned scrap").transform;
    }

    public void DestroyTreeOnLocalClient(Vector3 pos)
    {
        foreach (TerrainObstacleTrigger tree in FindObjectsOfType<TerrainObstacleTrigger>())
            if (Math.Abs(tree.transform.position.x - pos.x) + Math.Abs(tree.transform.position.z - pos.z) < 1f) Destroy(tree.gameObject);
    }

    // The level's map objects stand in local 2, where the mod's transpiler reads them.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnMapObjects()
    {
        int spawned = 0;
        float height = transform.position.y;
        RandomMapObject[] spots = FindObjectsOfType<RandomMapObject>();
        for (int i = 0; i < spots.Length; i++)
        {
            Vector3 at = spots[i].transform.position;
            GameObject hazard = Instantiate(spots[i].spawnablePrefabs[Random.Range(0, spots[i].spawnablePrefabs.Count)], new Vector3(at.x, height, at.z), Quaternion.identity);
            hazard.GetComponent<NetworkObject>()?.Spawn(true);
            spawned++;
        }
    }

    // HOST: landing on a moon: its trees, a web, a spider, a centipede, the apparatus, the map
    // objects inside and the level's outside objects spawn.
    public List<GameObject> LandOn(SelectableLevel level)
    {
        var spawned = new List<GameObject>();
        GameObject Place(string name, Vector3 at, params Type[] components)
        {
            var g = new GameObject(name);
            g.transform.position = at;
            foreach (Type type in components) g.AddComponent(type);
            g.GetComponent<NetworkObject>()?.Spawn(true);
            spawned.Add(g);
            return g;
        }
        for (int i = 0; i < 3; i++) Place("Tree", new Vector3(10 * i, 0, 20), typeof(TerrainObstacleTrigger));
        Place("Web", new Vector3(0, 1, 30), typeof(SandSpiderWebTrap));
        Place("Spider", new Vector3(5, 0, 30), typeof(NetworkObject), typeof(SandSpiderAI));
        Place("Centipede", new Vector3(10, 0, 30), typeof(NetworkObject), typeof(CentipedeAI));
        GameObject apparatus = Instantiate(StartOfRound.VanillaItems.Single(i => i.name == "Apparatus").spawnPrefab, new Vector3(0, 0, 40), Quaternion.identity);
        apparatus.GetComponent<NetworkObject>().Spawn();
        spawned.Add(apparatus);
        foreach (string hazard in new[] { "Landmine", "Turret" })
        {
            var prefab = new GameObject(hazard, asset: true);
            prefab.AddComponent<NetworkObject>();
            Place("Map object spot", new Vector3(spawned.Count, 0, 50), typeof(RandomMapObject)).GetComponent<RandomMapObject>().spawnablePrefabs.Add(prefab);
        }
        int before = Object.scene.Count;
        SpawnMapObjects();
        spawned.AddRange(Object.scene.Skip(before).Where(g => g.transform.parent is null));
        int n = 0;
        foreach (SpawnableOutsideObjectWithRarity outside in level.spawnableOutsideObjects)
            for (int k = (int)outside.randomAmount.Evaluate(Random.Range(0f, 1f)); k > 0; k--, n++)
                spawned.Add(Instantiate(outside.spawnableObject.prefabToSpawn, new Vector3(-10 - 3 * n, 0.5f, 0), Quaternion.identity));
        return spawned;
    }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public GrabbableObject[] ItemSlots = new GrabbableObject[4];
        public int currentItemSlot;
        public bool isHoldingObject;
        public GrabbableObject currentlyHeldObjectServer;
        public ulong actualClientId;
        public float carryWeight = 1f;
        public Transform localItemHolder;
        public int health = 100;
        public float drunkness;
        public float drunknessInertia = 1f;
        public float drunknessSpeed;

        public int FirstEmptyItemSlot() => Array.FindIndex(ItemSlots, slot => slot == null);

        /// <summary>
        /// Only health drops here, floored at zero; in the game, damage that brings health to zero
        /// kills the player.
        /// </summary>
        public void DamagePlayer(int damageNumber, bool hasDamageSFX = true, bool callRPC = true) => health = Math.Max(0, health - damageNumber);

        public void GrabObjectClientRpc(bool grabValidated, NetworkObjectReference grabbedObject)
        {
            if (!grabValidated || !grabbedObject.TryGet(out NetworkObject networkObject)) return;
            if (ItemSlots[currentItemSlot] != null) currentItemSlot = FirstEmptyItemSlot();
            if (currentItemSlot < 0) { currentItemSlot = 0; return; }
            var grabbed = networkObject.GetComponent<GrabbableObject>();
            ItemSlots[currentItemSlot] = currentlyHeldObjectServer = grabbed;
            isHoldingObject = true;
            grabbed.playerHeldBy = this;
        }

        public void DespawnHeldObject()
        {
            GrabbableObject held = Release();
            held?.NetworkObject.Despawn();
        }

        // HOST: grabbing an item as the game grabs it.
        public void Grab(GrabbableObject item)
        {
            GrabObjectClientRpc(true, item.NetworkObject);
            if (currentlyHeldObjectServer != item) return;
            carryWeight += Mathf.Clamp(item.itemProperties.weight - 1f, 0f, 10f);
            item.parentObject = localItemHolder;
            item.GrabItemOnClient();
        }

        // HOST: the held item is put down: placed under parent (a station) or on the ground.
        public GrabbableObject Place(Transform parent, Vector3 position)
        {
            GrabbableObject held = Release();
            if (held == null) return null;
            held.playerHeldBy = null;
            held.parentObject = null;
            held.transform.SetParent(parent);
            held.transform.position = position;
            held.OnHitGround();
            return held;
        }

        GrabbableObject Release()
        {
            if (!isHoldingObject) return null;
            GrabbableObject held = currentlyHeldObjectServer;
            ItemSlots[currentItemSlot] = currentlyHeldObjectServer = null;
            isHoldingObject = false;
            if (held) carryWeight -= Mathf.Clamp(held.itemProperties.weight - 1f, 0f, 10f);
            return held;
        }
    }
}
