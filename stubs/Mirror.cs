// Stand-in for Mirror, the game's networking (not a network): one process stands in for the host
// and its clients. A behaviour's netId is its game object's; client handlers are registered by
// message type, and NetworkServer.SendToAll delivers a message to them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public interface NetworkMessage
    {
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public uint netId => (uint)gameObject.GetInstanceID();

        public virtual void OnStartAuthority()
        {
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public bool isNetworkActive;
    }

    public static class NetworkClient
    {
        internal static readonly Dictionary<Type, Delegate> Handlers = new();

        public static void RegisterHandler<T>(Action<T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage =>
            Handlers[typeof(T)] = handler;
    }

    public static class NetworkServer
    {
        public static void SendToAll<T>(T message) where T : struct, NetworkMessage
        {
            if (NetworkClient.Handlers.TryGetValue(typeof(T), out var handler))
                ((Action<T>)handler)(message);
        }
    }
}

namespace Mirror.RemoteCalls
{
    /// <summary>Only for the namespace, which AppearancePlus.cs imports.</summary>
    public enum RemoteCallType
    {
        Command,
        ClientRpc
    }
}
