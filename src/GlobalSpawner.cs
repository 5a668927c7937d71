/*
 * Lets any peer ask the server to spawn one of the plugin's items at a position, then gives every
 * client the spawned object's randomized scrap value. Each RPC method first packs and sends its
 * arguments when called locally. The registered handler then unpacks them and re-enters the same
 * method in the execution stage, where the body runs. The static Instance points at the newest
 * spawned spawner.
 */
namespace TellaVex
{
    using System.Linq;
    using Unity.Netcode;
    using UnityEngine;

    public class GlobalSpawner : NetworkBehaviour
    {
        // Static (global) reference to this network behaviour, for easy access throughout your mod.
        public static GlobalSpawner Instance { get; private set; }

        public override void OnNetworkSpawn()
 {
            base.OnNetworkSpawn();

            // Destroys an earlier spawner's object so that only the latest network spawn stays
            // reachable through Instance.
            if (Instance != null)
            {
                Destroy(Instance.gameObject);
            }

            Instance = this;
        }

        [ServerRpc(RequireOwnership = false)]
        public void SpawnItemServerRpc(int itemIndex, float posX, float posY, float posZ)
    {
            NetworkManager networkManager = this.NetworkManager;

            if (networkManager == null || !networkManager.IsListening)
            {
                return;
            }

            ServerRpcParams serverRpcParams = default;
            // A local call on a client or host sends the arguments, and this write order must
            // match the reads in the handler.
            if (__rpc_exec_stage != __RpcExecStage.Server && (networkManager.IsClient || networkManager.IsHost))
            {
                FastBufferWriter bufferWriter = __beginSendServerRpc(4034897490u, serverRpcParams, RpcDelivery.Reliable);
                BytePacker.WriteValueBitPacked(bufferWriter, itemIndex);
                bufferWriter.WriteValueSafe(in posX);
                bufferWriter.WriteValueSafe(in posY);
                bufferWriter.WriteValueSafe(in posZ);
                __endSendServerRpc(ref bufferWriter, 4034897490u, serverRpcParams, RpcDelivery.Reliable);
            }

            // Returns unless the handler re-entered in the Server stage on the server or host, so
            // a plain local call only sends.
            if (__rpc_exec_stage != __RpcExecStage.Server || (!networkManager.IsServer && !networkManager.IsHost))
        {
                return;
            }

            // Cleared so the SpawnItemClientRpc call below is treated as a local call and sends.
            __rpc_exec_stage = __RpcExecStage.None;

            // ElementAtOrDefault gives null for an out-of-range index, so a bad index or an item
            // without a prefab spawns nothing.
            Item item = Plugin.itemList.ElementAtOrDefault(itemIndex);
            if (item == null || item.spawnPrefab == null)
            {
                return;
            }
            GameObject thisObject = UnityEngine.Object.Instantiate
                (
                    item.spawnPrefab, new Vector3(posX, posY, posZ), Quaternion.identity, RoundManager.Instance.spawnedScrapContainer
                );
            thisObject.GetComponent<NetworkObject>().Spawn();
            // A random pick between min and max, scaled by the round's scrap multiplier and
            // truncated by the cast, e.g. 57 × 0.4 = 22.8 → 22.
            SpawnItemClientRpc(thisObject, (int)(UnityEngine.Random.Range(item.minValue, item.maxValue) * RoundManager.Instance.scrapValueMultiplier));
        }

        [ClientRpc]
        void SpawnItemClientRpc(NetworkObjectReference netObjRef, int value)
    {
            NetworkManager networkManager = this.NetworkManager;

            if (networkManager == null || !networkManager.IsListening)
            {
                return;
            }

            ClientRpcParams clientRpcParams = default;
            if (__rpc_exec_stage != __RpcExecStage.Execute && (networkManager.IsServer || networkManager.IsHost))
            {
                FastBufferWriter bufferWriter = __beginSendClientRpc(978084037u, clientRpcParams, RpcDelivery.Reliable);
                bufferWriter.WriteValueSafe(in netObjRef, default);
                BytePacker.WriteValueBitPacked(bufferWriter, value);
                __endSendClientRpc(ref bufferWriter, 978084037u, clientRpcParams, RpcDelivery.Reliable);
            }

            // Applies the value only on a client or host re-entered in the Execute stage.
            if (__rpc_exec_stage != __RpcExecStage.Execute || (!networkManager.IsClient && !networkManager.IsHost)) {
                return;
            }

            __rpc_exec_stage = __RpcExecStage.None;
            // If the referenced object is not spawned on this peer, the value is not applied.
            if (netObjRef.TryGet(out NetworkObject thisObject))
            {
                thisObject.GetComponent<GrabbableObject>().SetScrapValue(value);
            }
        }

        protected override void __initializeVariables()
        {
            base.__initializeVariables();
        }

        /// <summary>
        /// Each handler is registered under the id its method sends with, and the ids must match
        /// for calls to reach these handlers.
        /// </summary>
        protected override void __initializeRpcs()
        {
            base.__registerRpc(4034897490u, __rpc_handler_4034897490, "SpawnItemServerRpc");
            base.__registerRpc(978084037u, __rpc_handler_978084037, "SpawnItemClientRpc");
            base.__initializeRpcs();
        }
        /// <summary>
        /// Reads in the order written and sets the Server stage so the method runs its body instead
        /// of sending again, then resets the stage.
        /// </summary>
        private static void __rpc_handler_4034897490(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if (networkManager == null || !networkManager.IsListening)
            {
                return;
            }
            ByteUnpacker.ReadValueBitPacked(reader, out int itemIndex);
            reader.ReadValueSafe(out float posX);
            reader.ReadValueSafe(out float posY);
            reader.ReadValueSafe(out float posZ);
            target.__rpc_exec_stage = __RpcExecStage.Server;
            ((GlobalSpawner)target).SpawnItemServerRpc(itemIndex, posX, posY, posZ);
            target.__rpc_exec_stage = __RpcExecStage.None;
        }
        /// <summary>
        /// Same pattern for the client call, using the Execute stage.
        /// </summary>
        private static void __rpc_handler_978084037(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if (networkManager == null || !networkManager.IsListening)
            {
                return;
            }
            reader.ReadValueSafe(out NetworkObjectReference netObjRef, default);
            ByteUnpacker.ReadValueBitPacked(reader, out int value);
            target.__rpc_exec_stage = __RpcExecStage.Execute;
            ((GlobalSpawner)target).SpawnItemClientRpc(netObjRef, value);
            target.__rpc_exec_stage = __RpcExecStage.None;
        }
        protected internal override string __getTypeName()
        {
            return "GlobalSpawner";
        }
    }
}
