// Stand-in for the Unity engine: textures (pixels held; PNG written and read for real), render textures and sprites.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        RGB565 = 7,
        DXT1 = 10,
    }

    public class Texture : Object
    {
        protected int m_Width, m_Height;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
    }

    public class Texture2D : Texture
    {
        private Color32[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = width; m_Height = height; format = textureFormat;
            m_Pixels = new Color32[Math.Max(0, width * height)];
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = new Color32(205, 205, 205, 255);
        }

        public TextureFormat format { get; private set; }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != m_Pixels.Length) throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of the texture");
            for (int i = 0; i < colors.Length; i++) m_Pixels[i] = colors[i];
        }

        /// <summary>
        /// Empty: in Unity it uploads changed pixels to the GPU, while here the held pixels are
        /// already what SetPixel, ReadPixels and EncodeToPNG work on.
        /// </summary>
        public void Apply() { }

        // Copies from RenderTexture.active (or the screen), whose pixels are never drawn here: they read black.
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            int w = (int)source.width, h = (int)source.height;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    SetPixel(destX + x, destY + y, new Color(0f, 0f, 0f, 1f));
        }

        // ---- ImageConversion: PNG for real ----

        public byte[] EncodeToPNG()
        {
            bool alpha = format != TextureFormat.RGB24 && format != TextureFormat.RGB565 && format != TextureFormat.DXT1;
            int bpp = alpha ? 4 : 3;
            var raw = new byte[m_Height * (1 + m_Width * bpp)];
            int o = 0;
            for (int y = m_Height - 1; y >= 0; y--)   // PNG rows go top down; the texture's go bottom up
            {
                raw[o++] = 0;
                for (int x = 0; x < m_Width; x++)
                {
                    Color32 c = m_Pixels[y * m_Width + x];
                    raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b;
                    if (alpha) raw[o++] = c.a;
                }
            }
            var ms = new MemoryStream();
            ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            PutBE(ihdr, 0, (uint)m_Width); PutBE(ihdr, 4, (uint)m_Height);
            ihdr[8] = 8; ihdr[9] = (byte)(alpha ? 6 : 2);
            WriteChunk(ms, "IHDR", ihdr);
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
            WriteChunk(ms, "IDAT", z.ToArray());
            WriteChunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }

        public bool LoadImage(byte[] data) { return LoadImage(data, false); }

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            try
            {
                // Only PNG is decoded: any data without the PNG signature gives false here,
                // whereas Unity's LoadImage also decodes JPG data.
                if (data == null || data.Length < 8 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71) return false;
                int pos = 8, w = 0, h = 0, depth = 0, type = 0, interlace = 0;
                var idat = new MemoryStream();
                byte[] palette = null;
                while (pos + 8 <= data.Length)
                {
                    int len = (int)GetBE(data, pos);
                    string kind = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                    int start = pos + 8;
                    if (kind == "IHDR")
                    {
                        w = (int)GetBE(data, start); h = (int)GetBE(data, start + 4);
                        depth = data[start + 8]; type = data[start + 9]; interlace = data[start + 12];
                    }
                    else if (kind == "PLTE") { palette = new byte[len]; Array.Copy(data, start, palette, 0, len); }
                    else if (kind == "IDAT") idat.Write(data, start, len);
                    else if (kind == "IEND") break;
                    pos = start + len + 4;
                }
                if (w <= 0 || h <= 0) return false;
                m_Width = w; m_Height = h; m_Pixels = new Color32[w * h];
                format = type == 2 ? TextureFormat.RGB24 : TextureFormat.RGBA32;
                if (depth != 8 || interlace != 0) return true;   // size known; pixels of other layouts are left blank
                int channels = type == 0 ? 1 : type == 2 ? 3 : type == 3 ? 1 : type == 4 ? 2 : 4;
                int stride = w * channels;
                byte[] raw;
                idat.Position = 0;
                using (var zs = new ZLibStream(idat, CompressionMode.Decompress))
                using (var outMs = new MemoryStream()) { zs.CopyTo(outMs); raw = outMs.ToArray(); }
                var prev = new byte[stride];
                var cur = new byte[stride];
                int p = 0;
                for (int row = 0; row < h; row++)
                {
                    int filter = raw[p++];
                    Array.Copy(raw, p, cur, 0, stride); p += stride;
                    for (int i = 0; i < stride; i++)
                    {
                        int left = i >= channels ? cur[i - channels] : 0, up = prev[i], ul = i >= channels ? prev[i - channels] : 0;
                        int v = cur[i];
                        switch (filter)
                        {
                            case 1: v += left; break;
                            case 2: v += up; break;
                            case 3: v += (left + up) >> 1; break;
                            case 4:
                                int pa = Math.Abs(up - ul), pb = Math.Abs(left - ul), pc = Math.Abs(left + up - 2 * ul);
                                v += (pa <= pb && pa <= pc) ? left : (pb <= pc ? up : ul);
                                break;
                        }
                        cur[i] = (byte)v;
                    }
                    int y = h - 1 - row;
                    for (int x = 0; x < w; x++)
                    {
                        int b = x * channels;
                        Color32 c;
                        switch (type)
                        {
                            case 0: c = new Color32(cur[b], cur[b], cur[b], 255); break;
                            case 2: c = new Color32(cur[b], cur[b + 1], cur[b + 2], 255); break;
                            case 3:
                                int pi = cur[b] * 3;
                                c = palette != null && pi + 2 < palette.Length ? new Color32(palette[pi], palette[pi + 1], palette[pi + 2], 255) : new Color32(0, 0, 0, 255);
                                break;
                            case 4: c = new Color32(cur[b], cur[b], cur[b], cur[b + 1]); break;
                            default: c = new Color32(cur[b], cur[b + 1], cur[b + 2], cur[b + 3]); break;
                        }
                        m_Pixels[y * w + x] = c;
                    }
                    var t = prev; prev = cur; cur = t;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void PutBE(byte[] b, int o, uint v)
        {
            b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
        }

        private static uint GetBE(byte[] b, int o)
        {
            return ((uint)b[o] << 24) | ((uint)b[o + 1] << 16) | ((uint)b[o + 2] << 8) | b[o + 3];
        }

        private static void WriteChunk(Stream s, string kind, byte[] payload)
        {
            var len = new byte[4]; PutBE(len, 0, (uint)payload.Length); s.Write(len, 0, 4);
            var head = System.Text.Encoding.ASCII.GetBytes(kind);
            s.Write(head, 0, 4); s.Write(payload, 0, payload.Length);
            uint crc = Crc32.Update(Crc32.Update(0xffffffffu, head), payload) ^ 0xffffffffu;
            var c = new byte[4]; PutBE(c, 0, crc); s.Write(c, 0, 4);
        }
    }

    internal static class Crc32
    {
        private static readonly uint[] s_Table = Build();

        private static uint[] Build()
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xedb88320u ^ (c >> 1) : c >> 1;
                t[n] = c;
            }
            return t;
        }

        public static uint Update(uint crc, byte[] data)
        {
            foreach (byte b in data) crc = s_Table[(crc ^ b) & 0xff] ^ (crc >> 8);
            return crc;
        }

        public static uint Of(string text)
        {
            return Update(0xffffffffu, System.Text.Encoding.UTF8.GetBytes(text)) ^ 0xffffffffu;
        }
    }

    public enum RenderTextureFormat
    {
        Default = 7,
    }

    public struct RenderBuffer
    {
        internal RenderTexture m_Owner;
        internal bool m_Depth;
    }

    public class RenderTexture : Texture
    {
        public RenderBuffer colorBuffer { get { return new RenderBuffer { m_Owner = this }; } }
        public RenderBuffer depthBuffer { get { return new RenderBuffer { m_Owner = this, m_Depth = true }; } }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width; m_Height = height; this.depth = depth; this.format = format;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        /// <summary>
        /// Create returns true without allocating anything, and Release does nothing; in Unity they
        /// create and free the texture's GPU resource.
        /// </summary>
        public bool Create() { return true; }
        public void Release() { }

        public static RenderTexture active { get; set; }

        private static readonly List<RenderTexture> s_Pool = new List<RenderTexture>();

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            for (int i = 0; i < s_Pool.Count; i++)
            {
                RenderTexture rt = s_Pool[i];
                if (rt != null && rt.width == width && rt.height == height && rt.depth == depthBuffer && rt.format == format)
                {
                    s_Pool.RemoveAt(i);
                    return rt;
                }
            }
            var n = new RenderTexture(width, height, depthBuffer, format);
            n.name = "TempBuffer";
            n.Create();
            return n;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            // Textures stay in the pool until GetTemporary hands them out again; Unity frees
            // temporary render textures that go unused for a few frames.
            if (temp != null && !s_Pool.Contains(temp)) s_Pool.Add(temp);
        }
    }

    public class Sprite : Object
    {
        /// <summary>
        /// The setter is private and nothing here sets it, so texture stays null; in Unity it is
        /// the texture the sprite was made from.
        /// </summary>
        public Texture2D texture { get; private set; }
    }
}
