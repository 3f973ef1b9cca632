// Stand-in for the engine (UnityEngine): UnityEngine.Networking, single-process networking (always the server), writer/reader round trip
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public static partial class NetworkServer
    {
        // The stand-in runs as host: server and client in one process. Tests may set it false for client paths.
        public static bool active { get; set; } = true;
        /// <summary>
        /// Only destroys the local object. UNet's NetworkServer.Destroy also tells clients to
        /// destroy it.
        /// </summary>
        public static void Destroy(GameObject obj) => Object.Destroy(obj);
        /// <summary>
        /// Empty here, whereas UNet registers the object and spawns it on connected clients.
        /// </summary>
        public static void Spawn(GameObject obj) { }
    }

    public partial class NetworkIdentity : MonoBehaviour
    {
    }

    public partial class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter w;

        public NetworkWriter() { w = new BinaryWriter(stream); }

        public byte[] ToArray() { w.Flush(); return stream.ToArray(); }
        public void Write(bool v) => w.Write(v);
        public void Write(byte v) => w.Write(v);
        public void Write(int v) => w.Write(v);
        public void Write(uint v) => w.Write(v);
        public void Write(float v) => w.Write(v);
        public void Write(string v) => w.Write(v ?? "");
        public void Write(Vector3 v) { w.Write(v.x); w.Write(v.y); w.Write(v.z); }
    }

    public partial class NetworkReader
    {
        readonly BinaryReader r;

        public NetworkReader(byte[] buffer) { r = new BinaryReader(new MemoryStream(buffer)); }
        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }

        public bool ReadBoolean() => r.ReadBoolean();
        public byte ReadByte() => r.ReadByte();
        public int ReadInt32() => r.ReadInt32();
        public uint ReadUInt32() => r.ReadUInt32();
        public float ReadSingle() => r.ReadSingle();
        public string ReadString() => r.ReadString();
        public Vector3 ReadVector3() => new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
    }
}
