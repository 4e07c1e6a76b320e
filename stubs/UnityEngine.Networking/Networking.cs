// Stand-in for the game engine's networking (UnityEngine.Networking): one host, values kept in memory. Not the engine.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public static class NetworkServer { public static bool active = true; }
    public class NetworkClient { public static bool active = true; }

    public class NetworkWriter
    {
        internal readonly List<object> values = new List<object>();
        internal void Put(object value) => values.Add(value);
        public void Write(byte value) => Put(value);
        public void Write(Vector3 value) => Put(value);
    }

    public class NetworkReader
    {
        readonly List<object> values = new List<object>();
        int next;
        internal T Take<T>() => (T)values[next++];
        public byte ReadByte() => Take<byte>();
        public Vector3 ReadVector3() => Take<Vector3>();
    }
}
