// Stand-in for the Unity engine: textures and sprites, kept as pixel arrays (nothing is drawn).
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>Base of images the engine holds.</summary>
    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }

        public TextureWrapMode wrapMode { get; set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>An image of width x height RGBA pixels, kept in memory; row 0 is the bottom row.</summary>
    public class Texture2D : Texture
    {
        private Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            Allocate(width, height);
        }

        public TextureFormat format { get; private set; }

        public override int width
        {
            get => base.width;
            set => throw new UnityException("Texture2D width is set by Reinitialize or LoadImage.");
        }

        public override int height
        {
            get => base.height;
            set => throw new UnityException("Texture2D height is set by Reinitialize or LoadImage.");
        }

        private void Allocate(int w, int h)
        {
            base.width = w;
            base.height = h;
            pixels = new Color32[Math.Max(0, w * h)];
        }

        /// <summary>A texture that stands for native image memory (its pixels are not read).</summary>
        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex)
        {
            return new Texture2D(width, height, format, mipChain, linear);
        }

        public Color GetPixel(int x, int y)
        {
            // Out-of-range coordinates are always clamped to the edge here, whatever wrapMode
            // says; Unity instead clamps or repeats them according to the texture's wrap mode, so
            // with the default Repeat mode Unity gives GetPixel(-1, 0) from the right edge, while
            // this stub gives pixel (0, 0).
            x = Math.Max(0, Math.Min(width - 1, x));
            y = Math.Max(0, Math.Min(height - 1, y));
            return pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[y * width + x] = color;
            }
        }

        /// <summary>The colour at normalised coordinates (u, v), blended from the four nearest pixels (clamped at the edges).</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            // Like GetPixel, this ignores wrapMode and always clamps at the edges, so under Repeat
            // the samples near a border blend with the same edge pixel instead of the opposite
            // side as in Unity.
            var x = u * width - 0.5f;
            var y = v * height - 0.5f;
            var x0 = (int)Math.Floor(x);
            var y0 = (int)Math.Floor(y);
            var fx = x - x0;
            var fy = y - y0;
            var bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            var top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }

        /// <summary>
        /// Copies a rectangle of the active render target into the texture at (destX, destY). Nothing is ever drawn
        /// into a render target here, so the copied pixels are clear.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (var j = 0; j < (int)source.height; j++)
            {
                for (var i = 0; i < (int)source.width; i++)
                {
                    SetPixel(destX + i, destY + j, Color.clear);
                }
            }
        }

        public Color[] GetPixels() => GetPixels(0, 0, width, height);

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var result = new Color[blockWidth * blockHeight];
            for (var j = 0; j < blockHeight; j++)
            {
                for (var i = 0; i < blockWidth; i++)
                {
                    result[j * blockWidth + i] = pixels[(y + j) * width + x + i];
                }
            }
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != pixels.Length)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            for (var i = 0; i < colors.Length; i++)
            {
                pixels[i] = colors[i];
            }
        }

        public void SetPixels32(Color32[] colors)
        {
            SetPixels32(0, 0, width, height, colors);
        }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            for (var j = 0; j < blockHeight; j++)
            {
                for (var i = 0; i < blockWidth; i++)
                {
                    pixels[(y + j) * width + x + i] = colors[j * blockWidth + i];
                }
            }
        }

        /// <summary>Would upload the pixels to the graphics card; there is none, so nothing happens.</summary>
        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        /// <summary>Sets a new size with blank pixels.</summary>
        public bool Resize(int w, int h)
        {
            Allocate(w, h);
            return true;
        }

        /// <summary>Copies raw pixel bytes in the texture's format (RGB24, RGBA32, ARGB32, BGRA32, R8).</summary>
        public void LoadRawTextureData(IntPtr data, int size)
        {
            var bytes = new byte[size];
            System.Runtime.InteropServices.Marshal.Copy(data, bytes, 0, size);
            var bytesPerPixel = format == TextureFormat.RGB24 ? 3 : format == TextureFormat.R8 || format == TextureFormat.Alpha8 ? 1 : 4;
            // Data shorter than the texture needs is taken silently here: only the whole pixels it
            // holds are copied and the rest keep their old values, whereas Unity reports an error
            // when too little data is provided.
            var count = Math.Min(pixels.Length, size / bytesPerPixel);
            for (var i = 0; i < count; i++)
            {
                var o = i * bytesPerPixel;
                switch (format)
                {
                    case TextureFormat.RGB24:
                        pixels[i] = new Color32(bytes[o], bytes[o + 1], bytes[o + 2], 255);
                        break;
                    case TextureFormat.ARGB32:
                        pixels[i] = new Color32(bytes[o + 1], bytes[o + 2], bytes[o + 3], bytes[o]);
                        break;
                    case TextureFormat.BGRA32:
                        pixels[i] = new Color32(bytes[o + 2], bytes[o + 1], bytes[o], bytes[o + 3]);
                        break;
                    case TextureFormat.R8:
                    case TextureFormat.Alpha8:
                        pixels[i] = new Color32(bytes[o], bytes[o], bytes[o], 255);
                        break;
                    default:
                        pixels[i] = new Color32(bytes[o], bytes[o + 1], bytes[o + 2], bytes[o + 3]);
                        break;
                }
            }
        }

        /// <summary>
        /// Takes the size of a PNG or JPEG image from its header and resizes to it (the pixels are left blank: images
        /// are not decoded). False, with the texture unchanged, when the bytes are neither.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (!ImageHeader.TryReadSize(data, out var w, out var h))
            {
                return false;
            }
            Allocate(w, h);
            return true;
        }

        /// <summary>The pixels as a PNG file (8-bit RGBA, no filtering).</summary>
        public byte[] EncodeToPNG() => PngWriter.Write(width, height, pixels);

        /// <summary>The pixels as a JPEG file.</summary>
        public byte[] EncodeToJPG() => JpegWriter.Write(width, height, pixels);

        /// <summary>The pixels as an uncompressed 32-bit TGA file.</summary>
        public byte[] EncodeToTGA()
        {
            var data = new byte[18 + pixels.Length * 4];
            data[2] = 2;
            data[12] = (byte)width;
            data[13] = (byte)(width >> 8);
            data[14] = (byte)height;
            data[15] = (byte)(height >> 8);
            data[16] = 32;
            data[17] = 8;
            for (var i = 0; i < pixels.Length; i++)
            {
                var p = pixels[i];
                data[18 + i * 4] = p.b;
                data[19 + i * 4] = p.g;
                data[20 + i * 4] = p.r;
                data[21 + i * 4] = p.a;
            }
            return data;
        }

    }

    /// <summary>A texture the camera renders into (nothing is rendered here).</summary>
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth)
        {
            this.format = format;
        }

        public int depth { get; set; }

        public int antiAliasing { get; set; } = 1;

        public bool useMipMap { get; set; }

        public bool autoGenerateMips { get; set; } = true;

        public RenderTextureFormat format { get; set; }

        public static RenderTexture active { get; set; }

        public bool Create() => true;

        public void Release()
        {
        }
    }

    /// <summary>A region of a texture used as a 2D image.</summary>
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        /// <summary>
        /// This keeps the pivot exactly as passed to Create, which is normalised (0 to 1 across the
        /// rect), while Unity's Sprite.pivot gives it in pixels within the rect; a pivot of (0.5,
        /// 0.5) on a 64x64 rect reads back as (0.5, 0.5) here and (32, 32) in Unity.
        /// </summary>
        public Vector2 pivot { get; private set; }

        public float pixelsPerUnit { get; private set; } = 100f;

        /// <summary>
        /// The centre is always the origin here, ignoring the pivot; in Unity the bounds are placed
        /// relative to the pivot, so only a centred pivot gives the same box in both.
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : string.Empty };
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }
    }

    /// <summary>Pixel formats of Texture2D.</summary>
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        R16 = 9,
        BGRA32 = 14,
        RG16 = 62,
        R8 = 63,
        ASTC_4x4 = 48,
        NV12 = 1000
    }

    /// <summary>Pixel formats of RenderTexture.</summary>
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        Default = 7
    }

    /// <summary>How a texture is sampled between pixels.</summary>
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    /// <summary>How a texture repeats outside [0, 1].</summary>
    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    /// <summary>Reads the pixel size from a PNG or JPEG header.</summary>
    internal static class ImageHeader
    {
        public static bool TryReadSize(byte[] data, out int width, out int height)
        {
            width = 0;
            height = 0;
            if (data == null)
            {
                return false;
            }
            // PNG: 8-byte signature, then the IHDR chunk with big-endian width and height.
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
                height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
                return width > 0 && height > 0;
            }
            // JPEG: walk the segments to a start-of-frame marker (SOF0..SOF15 but DHT, JPG and DAC).
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                var i = 2;
                while (i + 9 < data.Length)
                {
                    if (data[i] != 0xFF)
                    {
                        return false;
                    }
                    var marker = data[i + 1];
                    if (marker == 0xFF)
                    {
                        i++;
                        continue;
                    }
                    var length = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = (data[i + 5] << 8) | data[i + 6];
                        width = (data[i + 7] << 8) | data[i + 8];
                        return width > 0 && height > 0;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }
    }

    /// <summary>Writes RGBA pixels (bottom row first) as a PNG file.</summary>
    internal static class PngWriter
    {
        private static readonly uint[] crcTable = MakeCrcTable();

        public static byte[] Write(int width, int height, Color32[] pixels)
        {
            var raw = new byte[height * (width * 4 + 1)];
            var o = 0;
            for (var y = height - 1; y >= 0; y--)
            {
                raw[o++] = 0;
                for (var x = 0; x < width; x++)
                {
                    var p = pixels[y * width + x];
                    raw[o++] = p.r;
                    raw[o++] = p.g;
                    raw[o++] = p.b;
                    raw[o++] = p.a;
                }
            }
            byte[] compressed;
            using (var buffer = new MemoryStream())
            {
                using (var z = new ZLibStream(buffer, CompressionLevel.Optimal, true))
                {
                    z.Write(raw, 0, raw.Length);
                }
                compressed = buffer.ToArray();
            }
            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                var header = new byte[13];
                BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(0), (uint)width);
                BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(4), (uint)height);
                header[8] = 8;
                header[9] = 6;
                WriteChunk(png, "IHDR", header);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            var lengthBytes = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(lengthBytes, (uint)data.Length);
            s.Write(lengthBytes, 0, 4);
            var typeAndData = new byte[4 + data.Length];
            for (var i = 0; i < 4; i++)
            {
                typeAndData[i] = (byte)type[i];
            }
            Array.Copy(data, 0, typeAndData, 4, data.Length);
            s.Write(typeAndData, 0, typeAndData.Length);
            var crc = 0xFFFFFFFFu;
            foreach (var b in typeAndData)
            {
                crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            var crcBytes = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(crcBytes, crc ^ 0xFFFFFFFFu);
            s.Write(crcBytes, 0, 4);
        }

        private static uint[] MakeCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }
    }
}
