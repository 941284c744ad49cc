// Stand-in for R2API: prefab clone, sound banks, language, skin icon and networked messages (a sent
// message is written to bytes and read back, this process being the client too). Written from this
// plug-in's callers; not R2API's code.
using System;
using System.Collections.Generic;
using R2API.Networking;
using R2API.Networking.Interfaces;
using UnityEngine;
using UnityEngine.Networking;

namespace R2API
{
    public static class PrefabAPI
    {
        /// <summary>A copy of the object that stays out of the scene, as a prefab.</summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            GameObject clone = UnityEngine.Object.Clone(g, null, false);
            clone.name = nameToSet;
            return clone;
        }
    }

    public static class SoundAPI
    {
        public static class SoundBanks
        {
            public static readonly List<byte[]> banks = new List<byte[]>();
            public static uint Add(byte[] bank) { banks.Add(bank); return (uint)banks.Count; }
        }
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value) => RoR2.Language.strings[key] = value;
    }

    /// <summary>Only the type is named by the plug-in.</summary>
    public static class DamageTypeAPI { }

    public static class Skins
    {
        /// <summary>A blank sprite: no icon is drawn here.</summary>
        public static Sprite CreateSkinIcon(Color top, Color right, Color bottom, Color left) => new Sprite { name = "skinIcon" };
    }
}

namespace R2API.Networking
{
    public enum NetworkDestination : byte { Clients = 1, Server = 2 }

    public static class NetworkingAPI
    {
        internal static readonly HashSet<Type> registered = new HashSet<Type>();
        public static bool RegisterMessageType<TMessage>() where TMessage : INetMessage, new() => registered.Add(typeof(TMessage));
    }
}

namespace R2API.Networking.Interfaces
{
    public interface ISerializableObject
    {
        void Serialize(NetworkWriter writer);
        void Deserialize(NetworkReader reader);
    }
    public interface INetMessage : ISerializableObject
    {
        void OnReceived();
    }
}

/// <summary>Sends a message: it is written to bytes and, this process being the client too, read back into a new message of the registered type, which then receives it.</summary>
public static class NetMessageExtensions
{
    public static void Send(this INetMessage message, NetworkDestination destination)
    {
        Type type = message.GetType();
        if (!NetworkingAPI.registered.Contains(type)) throw new InvalidOperationException("Message type " + type.Name + " is not registered.");
        var writer = new NetworkWriter();
        message.Serialize(writer);
        var received = (INetMessage)Activator.CreateInstance(type);
        received.Deserialize(new NetworkReader(writer.ToArray()));
        received.OnReceived();
    }
}
