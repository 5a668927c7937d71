// Stand-in for Unity Netcode for GameObjects: one process acting as host (server and its own
// client). A sent RPC message is handed, as bytes, to the handler registered under its id on the
// same object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager
    {
        public static NetworkManager Singleton { get; private set; }
        // Prefabs registered for spawning; registration comes before the manager starts.
        public static readonly List<GameObject> NetworkPrefabs = new List<GameObject>();
        public readonly Dictionary<ulong, NetworkObject> SpawnedObjects = new Dictionary<ulong, NetworkObject>();
        internal ulong nextId = 1;

        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public bool IsListening { get; private set; }

        // HOST: starts this process as host, replacing any manager before it.
        public static NetworkManager StartHost()
        {
            // Unlike Netcode, where StartHost is an instance method on an existing manager and
            // returns whether it started, this static one makes a fresh manager that is already
            // listening and sets it as Singleton.
            Singleton = new NetworkManager { IsServer = true, IsClient = true, IsListening = true };
            return Singleton;
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong NetworkObjectId { get; private set; }
        public bool IsSpawned { get; private set; }

        public void Spawn(bool destroyWithScene = false)
        {
            NetworkManager manager = NetworkManager.Singleton;
            NetworkObjectId = manager.nextId++;
            manager.SpawnedObjects[NetworkObjectId] = this;
            IsSpawned = true;
            foreach (NetworkBehaviour behaviour in GetComponentsInChildren<NetworkBehaviour>(true).Where(b => b.NetworkObject == this))
            {
                behaviour.InitializeForSpawn();
                behaviour.OnNetworkSpawn();
            }
        }

        public void Despawn(bool destroy = true)
        {
            NetworkManager.Singleton?.SpawnedObjects.Remove(NetworkObjectId);
            IsSpawned = false;
            if (destroy) Destroy(gameObject);
        }

        void OnDestroy()
        {
            if (IsSpawned) Despawn(false);
        }
    }

    public delegate void RpcReceiveHandler(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams);

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        protected internal enum __RpcExecStage { Send = 0, Execute = 1, None = 0, Server = 1, Client = 2 }

        protected internal __RpcExecStage __rpc_exec_stage;
        readonly Dictionary<uint, RpcReceiveHandler> handlers = new Dictionary<uint, RpcReceiveHandler>();

        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>();
        public bool IsServer => NetworkManager?.IsServer == true;
        public bool IsClient => NetworkManager?.IsClient == true;
        public bool IsHost => NetworkManager?.IsHost == true;
        public bool IsSpawned => NetworkObject?.IsSpawned == true;

        public virtual void OnNetworkSpawn() { }
        public virtual void OnDestroy() { }

        protected virtual void __initializeVariables() { }
        protected virtual void __initializeRpcs() { }
        protected internal virtual string __getTypeName() => GetType().Name;

        internal void InitializeForSpawn()
        {
            __initializeVariables();
            __initializeRpcs();
        }

        protected internal void __registerRpc(uint hash, RpcReceiveHandler handler, string rpcMethodName) => handlers[hash] = handler;

        protected internal FastBufferWriter __beginSendServerRpc(uint rpcMethodId, ServerRpcParams serverRpcParams, RpcDelivery rpcDelivery) => new FastBufferWriter(new MemoryStream());
        protected internal void __endSendServerRpc(ref FastBufferWriter bufferWriter, uint rpcMethodId, ServerRpcParams serverRpcParams, RpcDelivery rpcDelivery) => Deliver(bufferWriter, rpcMethodId);
        protected internal FastBufferWriter __beginSendClientRpc(uint rpcMethodId, ClientRpcParams clientRpcParams, RpcDelivery rpcDelivery) => new FastBufferWriter(new MemoryStream());
        protected internal void __endSendClientRpc(ref FastBufferWriter bufferWriter, uint rpcMethodId, ClientRpcParams clientRpcParams, RpcDelivery rpcDelivery) => Deliver(bufferWriter, rpcMethodId);

        /// <summary>
        /// Sending does no networking. The message bytes go at once, inside the send call, to the
        /// handler this same object registered under the id, with default params, and an id with no
        /// handler is dropped. In Netcode the message travels through the transport to the server
        /// or the clients.
        /// </summary>
        void Deliver(FastBufferWriter writer, uint id)
        {
            if (handlers.TryGetValue(id, out RpcReceiveHandler handler))
                handler(this, new FastBufferReader(writer.ToArray()), default);
        }
    }

    public struct ServerRpcParams { }
    public struct ClientRpcParams { }
    public struct __RpcParams { }
    public enum RpcDelivery { Reliable, Unreliable }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    public struct NetworkObjectReference
    {
        internal ulong id;

        public NetworkObjectReference(NetworkObject networkObject) { id = networkObject.NetworkObjectId; }
        public NetworkObjectReference(GameObject gameObject) : this(gameObject.GetComponent<NetworkObject>()) { }
        public static implicit operator NetworkObjectReference(NetworkObject networkObject) => new NetworkObjectReference(networkObject);
        public static implicit operator NetworkObjectReference(GameObject gameObject) => new NetworkObjectReference(gameObject);

        public bool TryGet(out NetworkObject networkObject, NetworkManager networkManager = null)
        {
            (networkManager ?? NetworkManager.Singleton).SpawnedObjects.TryGetValue(id, out networkObject);
            return networkObject;
        }
    }

    public struct FastBufferWriter
    {
        public struct ForPrimitives { }
        public struct ForNetworkSerializable { }

        readonly MemoryStream stream;
        readonly BinaryWriter writer;

        internal FastBufferWriter(MemoryStream stream) { this.stream = stream; writer = new BinaryWriter(stream); }
        internal byte[] ToArray() => stream.ToArray();
        internal void Write(int value) => writer.Write(value);

        public void WriteValueSafe(in bool value, ForPrimitives unused = default) => writer.Write(value);
        public void WriteValueSafe(in float value, ForPrimitives unused = default) => writer.Write(value);
        public void WriteValueSafe(in NetworkObjectReference value, ForNetworkSerializable unused = default) => writer.Write(value.id);
    }

    public struct FastBufferReader
    {
        readonly BinaryReader reader;

        internal FastBufferReader(byte[] bytes) { reader = new BinaryReader(new MemoryStream(bytes)); }
        internal int ReadInt() => reader.ReadInt32();

        public void ReadValueSafe(out bool value, FastBufferWriter.ForPrimitives unused = default) => value = reader.ReadBoolean();
        public void ReadValueSafe(out float value, FastBufferWriter.ForPrimitives unused = default) => value = reader.ReadSingle();
        public void ReadValueSafe(out NetworkObjectReference value, FastBufferWriter.ForNetworkSerializable unused = default) => value = new NetworkObjectReference { id = reader.ReadUInt64() };
    }

    public static class BytePacker
    {
        /// <summary>
        /// This writes a plain four-byte int, where Netcode's bit packing writes a variable number
        /// of bytes, so only the matching ReadValueBitPacked here can read it back.
        /// </summary>
        public static void WriteValueBitPacked(FastBufferWriter writer, int value) => writer.Write(value);
    }

    public static class ByteUnpacker
    {
        public static void ReadValueBitPacked(FastBufferReader reader, out int value) => value = reader.ReadInt();
    }
}
