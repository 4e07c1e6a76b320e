// Stand-in for the game engine (UnityEngine): materials, textures, sprites, meshes, renderers, lights, cameras as plain data. Not the engine.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum TextureWrapMode { Clamp }
    public enum RenderTextureFormat { ARGB32 }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }
    public enum RenderingPath { DeferredShading = 3 }

    public class Shader : Object { }

    public class Material : Object
    {
        public Shader shader;
        Dictionary<string, object> props = new Dictionary<string, object>();
        public Material(Shader shader) => this.shader = shader;
        public Material(Material source)
        {
            name = source.name; shader = source.shader;
            props = new Dictionary<string, object>(source.props);
        }
        /// <summary>
        /// True here only for names set on this material or copied from a source material; Unity
        /// answers from the shader's properties.
        /// </summary>
        public bool HasProperty(string name) => props.ContainsKey(name);
        public void SetColor(string name, Color value) => props[name] = value;
        public void SetTexture(string name, Texture value) => props[name] = value;
    }

    public class Texture : Object
    {
        public int width, height;
        public TextureWrapMode wrapMode;
    }

    public class Texture2D : Texture
    {
        public TextureFormat format;
        internal Color[] pixels;
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height; format = textureFormat; pixels = new Color[width * height];
        }
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public void Apply() { }
        /// <summary>
        /// Leaves the pixels unchanged here; Unity copies them from the active render texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int n = tex.format == TextureFormat.RGB24 ? 3 : 4, w = tex.width, h = tex.height;
            var raw = new byte[(w * n + 1) * h];
            int i = 0;
            for (int y = h - 1; y >= 0; y--)
            {
                raw[i++] = 0;
                for (int x = 0; x < w; x++)
                {
                    Color c = tex.pixels[y * w + x];
                    raw[i++] = B(c.r); raw[i++] = B(c.g); raw[i++] = B(c.b);
                    if (n == 4) raw[i++] = B(c.a);
                }
            }
            var z = new MemoryStream();
            z.WriteByte(0x78); z.WriteByte(0x9C);
            using (var d = new DeflateStream(z, CompressionLevel.Optimal, true)) d.Write(raw, 0, raw.Length);
            uint a = 1, b = 0;
            foreach (byte v in raw) { a = (a + v) % 65521; b = (b + a) % 65521; }
            BE(z, b << 16 | a);
            var hdr = new MemoryStream();
            BE(hdr, (uint)w); BE(hdr, (uint)h); hdr.Write(new byte[] { 8, (byte)(n == 3 ? 2 : 6), 0, 0, 0 }, 0, 5);
            var o = new MemoryStream();
            o.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            Chunk(o, "IHDR", hdr.ToArray()); Chunk(o, "IDAT", z.ToArray()); Chunk(o, "IEND", new byte[0]);
            return o.ToArray();
        }
        static byte B(float f) => (byte)Mathf.Round(Mathf.Clamp01(f) * 255f);
        static void BE(Stream s, uint v) { for (int k = 24; k >= 0; k -= 8) s.WriteByte((byte)(v >> k)); }
        static void Chunk(Stream o, string type, byte[] data)
        {
            byte[] td = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            BE(o, (uint)data.Length); o.Write(td, 0, td.Length); BE(o, Crc(td));
        }
        internal static uint Crc(byte[] d)
        {
            uint c = ~0u;
            foreach (byte v in d) { c ^= v; for (int k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320u & (uint)-(int)(c & 1)); }
            return ~c;
        }
    }

    public class Sprite : Object
    {
        /// <summary>
        /// Ignores every argument and returns an empty sprite; Unity builds one from the texture
        /// region.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite();
    }

    public class Mesh : Object { }

    public class Renderer : Component { public Material sharedMaterial; public Bounds bounds; }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; }
    public class MeshFilter : Component { }
    public class TrailRenderer : Renderer { public Color startColor = Color.white, endColor = Color.white; }
    public class SpriteRenderer : Renderer { public Color color = Color.white; }

    public class Light : Behaviour { public Color color = Color.white; }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor;
        public RenderingPath renderingPath;
        public RenderTexture targetTexture;
        /// <summary>
        /// Draws nothing here; Unity renders the view into targetTexture.
        /// </summary>
        public void Render() { }
    }
}
