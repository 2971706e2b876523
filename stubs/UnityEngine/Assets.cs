// Stand-in for Unity's asset types (Sprite, Texture2D, Material, AudioClip, TextAsset, ScriptableObject): named blanks and data.
using System;
using System.Text;

namespace UnityEngine {
    /// <summary>A data asset; Resources.Load makes one and fills it from a JSON file of the same path.</summary>
    public class ScriptableObject : Object { }

    public class Texture : Object {
        public int width;
        public int height;
    }

    /// <summary>A sprite; a blank one from Resources is 100x100 pixels.</summary>
    public class Sprite : Object {
        internal Texture2D tex;
        internal Rect spriteRect;

        public Texture2D texture { get { return tex; } }
        public Rect rect { get { return spriteRect; } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) {
            return new Sprite { tex = texture, spriteRect = rect, name = texture == null ? "" : texture.name };
        }
    }

    public class Material : Object { }

    public sealed class AudioClip : Object { }

    public class TextAsset : Object {
        readonly byte[] data;

        internal TextAsset(byte[] bytes) { data = bytes; }

        /// <summary>The file's text (UTF-8, without a byte order mark).</summary>
        public string text {
            get {
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }

        public override string ToString() { return text; }
    }
}

namespace UnityEngine {
    public enum TextureFormat { Alpha8 = 1 }

    public enum SpriteMeshType { FullRect = 0 }

    public class Texture2D : Texture {
        Color[] pixels;

        /// <summary>
        /// The format, mipChain and linear arguments are ignored here; Unity uses them for the
        /// texture's storage.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) {
            this.width = width;
            this.height = height;
        }

        public Color GetPixel(int x, int y) { int i = Index(x, y); return pixels[i]; }

        public void SetPixel(int x, int y, Color color) { int i = Index(x, y); pixels[i] = color; }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) {
            Color[] block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) block[j * blockWidth + i] = GetPixel(x + i, y + j);
            return block;
        }

        public void SetPixels(Color[] colors) {
            Index(0, 0);
            Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) {
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        /// <summary>
        /// Apply does nothing here; Unity uploads the pixels to the GPU.
        /// </summary>
        public void Apply() { }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        int Index(int x, int y) {
            if (pixels == null) pixels = new Color[width * height];
            // Coordinates outside the texture are clamped to the edge here; Unity's GetPixel
            // follows the texture's wrap mode.
            return Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1);
        }
    }
}
