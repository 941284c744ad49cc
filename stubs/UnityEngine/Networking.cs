// Stand-in for Unity's networking layer (UnityEngine.Networking): single player, this process is
// both server and client; a message is written to bytes and read back. Not the Unity engine.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Networking
{
    public struct NetworkInstanceId
    {
        public uint Value { get; }
        public NetworkInstanceId(uint value) { Value = value; }
        public override string ToString() => Value.ToString();
    }

    public class NetworkIdentity : Behaviour
    {
        private static uint nextId = 1;
        internal static readonly Dictionary<uint, GameObject> spawned = new Dictionary<uint, GameObject>();
        public NetworkInstanceId netId { get; private set; }

        private void Awake()
        {
            // Ids are assigned at Awake from a counter that Reset does not rewind, while Unity
            // assigns netId on spawn.
            netId = new NetworkInstanceId(nextId++);
            spawned[netId.Value] = gameObject;
        }

        public static GameObject Find(NetworkInstanceId id) => spawned.TryGetValue(id.Value, out var go) && go ? go : null;
        internal static void Reset() => spawned.Clear();
    }

    public static class NetworkServer
    {
        /// <summary>
        /// Unity's is false until a server is started; here it is always true.
        /// </summary>
        public static bool active => true;
    }

    public class NetworkWriter
    {
        internal readonly MemoryStream stream = new MemoryStream();
        private readonly BinaryWriter writer;
        public NetworkWriter() { writer = new BinaryWriter(stream); }
        public void Write(NetworkInstanceId id) => writer.Write(id.Value);
        public void Write(Vector3 v) { writer.Write(v.x); writer.Write(v.y); writer.Write(v.z); }
        public void Write(int v) => writer.Write(v);
        public byte[] ToArray() { writer.Flush(); return stream.ToArray(); }
    }

    public class NetworkReader
    {
        private readonly BinaryReader reader;
        public NetworkReader(byte[] buffer) { reader = new BinaryReader(new MemoryStream(buffer)); }
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(reader.ReadUInt32());
        public Vector3 ReadVector3() => new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        public int ReadInt32() => reader.ReadInt32();
    }
}
