// Stand-in for the Unity engine (not the engine itself): textures, materials and sprites as plain objects; nothing is drawn.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        ETC_RGB4 = 34,
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Shadowmap = 3,
        RGB565 = 4,
        ARGB4444 = 5,
        ARGB1555 = 6,
        Default = 7,
    }

    public class Texture : Object
    {
        internal int _width;
        internal int _height;

        public virtual int width
        {
            get { return _width; }
            set { _width = value; }
        }

        public virtual int height
        {
            get { return _height; }
            set { _height = value; }
        }

        public IntPtr GetNativeTexturePtr()
        {
            // Always gives a zero pointer in this stub, unlike Unity, which returns the texture's
            // native graphics resource.
            return IntPtr.Zero;
        }
    }

    /// <summary>No pixels are decoded: LoadImage reads the size from the PNG or JPEG header.</summary>
    public class Texture2D : Texture
    {
        Color32[] _pixels;

        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// The mipChain argument is ignored and no mip levels exist here. In Unity, true gives the
        /// texture a full mipmap chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            _width = width;
            _height = height;
            this.format = format;
            name = string.Empty;
        }

        /// <summary>False when the bytes are not a PNG or JPEG image, as the engine answers.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            int w, h;
            if (!ReadSize(data, out w, out h)) return false;
            _width = w;
            _height = h;
            return true;
        }

        public void SetPixels32(Color32[] colors)
        {
            _pixels = colors;
        }

        public void Apply()
        {
        }

        static bool ReadSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            // PNG: signature, then the IHDR chunk with width and height big-endian.
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return true;
            }
            // JPEG: walk the segments to the first start-of-frame.
            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte marker = d[i + 1];
                    if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
                    int len = (d[i + 2] << 8) | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        h = (d[i + 5] << 8) | d[i + 6];
                        w = (d[i + 7] << 8) | d[i + 8];
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTextureFormat format;
        public int depth;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            _width = width;
            _height = height;
            this.depth = depth;
            this.format = format;
            name = string.Empty;
        }

        /// <summary>
        /// Does nothing in this stub. In Unity, Release frees the render texture's hardware
        /// resources.
        /// </summary>
        public void Release()
        {
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : string.Empty };
        }
    }
}
