// Stand-in for the game engine's networking (UnityEngine.Networking): one host, so nothing is sent and no reader is ever made. Not the engine.
namespace UnityEngine.Networking
{
    public static class NetworkServer { public static bool active = true; }
    public class NetworkClient { public static bool active = true; }

    public class NetworkWriter
    {
        public void Write(byte value) { }
        public void Write(Vector3 value) { }
    }

    public class NetworkReader
    {
        public byte ReadByte() => default;
        public Vector3 ReadVector3() => default;
    }
}
