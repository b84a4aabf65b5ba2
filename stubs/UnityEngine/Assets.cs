// Stand-in for Unity's asset types: ScriptableObject, StateMachineBehaviour, Sprite, Texture,
// Texture2D (pixels held in memory; LoadImage/EncodeToPNG read and write 8-bit PNG, and hand back the
// bytes they were given while the pixels are unchanged), RenderTexture, Material, TextAsset,
// AudioClip and Font: blank placeholders that hold what is set on them.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class ScriptableObject : Object { }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Sprite() { }
        /// <summary>
        /// The pivot is ignored in this stub, whereas a Unity sprite keeps it.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public class Material : Object { }
    public class AudioClip : Object { }
    public class Font : Object { }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset(byte[] bytes) { m_Bytes = bytes ?? Array.Empty<byte>(); }
        public string text => Encoding.UTF8.GetString(m_Bytes);
        public byte[] bytes => m_Bytes;
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        internal Color[] m_Pixels;
        internal byte[] m_Loaded;
        public TextureFormat format { get; internal set; }

        public Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            base.width = width;
            base.height = height;
            format = textureFormat;
            m_Pixels = new Color[width * height];
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Pixels.Length == 0) return Color.clear;
            x = ((x % width) + width) % width;
            y = ((y % height) + height) % height;
            return m_Pixels[y * width + x];
        }
        /// <summary>
        /// The miplevel is ignored, because only the full-size level is held, whereas Unity returns
        /// the smaller mip level.
        /// </summary>
        public Color[] GetPixels(int miplevel = 0) => (Color[])m_Pixels.Clone();
        public void SetPixels(Color[] colors, int miplevel = 0)
        {
            // An array of the wrong length is copied as far as both arrays reach, with no error,
            // whereas Unity rejects an array shorter than the texture.
            Array.Copy(colors, m_Pixels, Math.Min(colors.Length, m_Pixels.Length));
            m_Loaded = null;
        }
        /// <summary>
        /// Does nothing in this stub, whereas Unity uploads the pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture() : this(256, 256, 0) { }
        public RenderTexture(int width, int height, int depth) { base.width = width; base.height = height; }
        public Texture2D ToTexture2D() => new Texture2D(width, height);
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null) return false;
            // Data that is not a decodable PNG is accepted only when its first three bytes look
            // like a JPEG; such data is not decoded, so size and pixels stay as they were even
            // though true is returned, whereas Unity decodes the JPEG and resizes the texture.
            if (Png.Decode(data, out int w, out int h, out var px))
            {
                tex.width = w;
                tex.height = h;
                tex.m_Pixels = px;
                tex.format = TextureFormat.RGBA32;
            }
            else if (data.Length < 3 || data[0] != 0xFF || data[1] != 0xD8 || data[2] != 0xFF) return false;
            tex.m_Loaded = data;
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex) => tex.m_Loaded ?? Png.Encode(tex.width, tex.height, tex.m_Pixels);
    }

    // Minimal PNG: 8-bit, non-interlaced, grey/RGB/palette/grey-alpha/RGBA in; RGBA out.
    // Unity's pixel rows start at the bottom, PNG's at the top.
    static class Png
    {
        static readonly byte[] Sig = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static readonly uint[] Crc = new uint[256];
        static Png()
        {
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                Crc[n] = c;
            }
        }

        static int BE(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
        static void WriteBE(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }

        static void Chunk(Stream s, string type, byte[] data)
        {
            WriteBE(s, (uint)data.Length);
            var body = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type).CopyTo(body, 0);
            data.CopyTo(body, 4);
            s.Write(body);
            uint c = 0xFFFFFFFF;
            foreach (var b in body) c = Crc[(c ^ b) & 0xFF] ^ (c >> 8);
            WriteBE(s, ~c);
        }

        static byte B(float f) => (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f);

        public static byte[] Encode(int w, int h, Color[] px)
        {
            var raw = new MemoryStream();
            for (int y = h - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < w; x++) { var c = px[y * w + x]; raw.Write(new[] { B(c.r), B(c.g), B(c.b), B(c.a) }); }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
            var o = new MemoryStream();
            o.Write(Sig);
            var hdr = new MemoryStream();
            WriteBE(hdr, (uint)w); WriteBE(hdr, (uint)h);
            hdr.Write(new byte[] { 8, 6, 0, 0, 0 });
            Chunk(o, "IHDR", hdr.ToArray());
            Chunk(o, "IDAT", z.ToArray());
            Chunk(o, "IEND", Array.Empty<byte>());
            return o.ToArray();
        }

        public static bool Decode(byte[] d, out int w, out int h, out Color[] px)
        {
            w = h = 0; px = null;
            if (d.Length < 8 || !d.AsSpan(0, 8).SequenceEqual(Sig)) return false;
            int depth = 0, type = 0, interlace = 0;
            byte[] pal = null, trns = null;
            var idat = new MemoryStream();
            for (int i = 8; i + 8 <= d.Length;)
            {
                int len = BE(d, i);
                string t = Encoding.ASCII.GetString(d, i + 4, 4);
                if (len < 0 || i + 12 + len > d.Length) return false;
                var body = d.AsSpan(i + 8, len);
                if (t == "IHDR") { w = BE(d, i + 8); h = BE(d, i + 12); depth = d[i + 16]; type = d[i + 17]; interlace = d[i + 20]; }
                else if (t == "PLTE") pal = body.ToArray();
                else if (t == "tRNS") trns = body.ToArray();
                else if (t == "IDAT") idat.Write(body);
                else if (t == "IEND") break;
                i += 12 + len;
            }
            int bpp = type switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (depth != 8 || bpp == 0 || interlace != 0 || w <= 0 || h <= 0 || (type == 3 && pal == null)) return false;
            var data = new MemoryStream();
            try { idat.Position = 0; using var zs = new ZLibStream(idat, CompressionMode.Decompress); zs.CopyTo(data); }
            catch (InvalidDataException) { return false; }
            var raw = data.ToArray();
            int stride = w * bpp;
            if (raw.Length < h * (stride + 1)) return false;
            var prev = new byte[stride];
            var cur = new byte[stride];
            px = new Color[w * h];
            for (int y = 0; y < h; y++)
            {
                int f = raw[y * (stride + 1)];
                Array.Copy(raw, y * (stride + 1) + 1, cur, 0, stride);
                for (int x = 0; x < stride; x++)
                {
                    int a = x >= bpp ? cur[x - bpp] : 0, b = prev[x], c = x >= bpp ? prev[x - bpp] : 0;
                    int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                    cur[x] += (byte)(f switch { 1 => a, 2 => b, 3 => (a + b) / 2, 4 => pa <= pb && pa <= pc ? a : pb <= pc ? b : c, _ => 0 });
                }
                for (int x = 0; x < w; x++)
                {
                    int o = x * bpp;
                    byte r, g, bl, al = 255;
                    switch (type)
                    {
                        case 0: r = g = bl = cur[o]; break;
                        case 4: r = g = bl = cur[o]; al = cur[o + 1]; break;
                        case 3:
                            int k = cur[o];
                            if (k * 3 + 2 >= pal.Length) return false;
                            r = pal[k * 3]; g = pal[k * 3 + 1]; bl = pal[k * 3 + 2];
                            if (trns != null && k < trns.Length) al = trns[k];
                            break;
                        default: r = cur[o]; g = cur[o + 1]; bl = cur[o + 2]; if (type == 6) al = cur[o + 3]; break;
                    }
                    px[(h - 1 - y) * w + x] = new Color(r / 255f, g / 255f, bl / 255f, al / 255f);
                }
                (prev, cur) = (cur, prev);
            }
            return true;
        }
    }
}
