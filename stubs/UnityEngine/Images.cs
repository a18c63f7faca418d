// Stand-in for Unity textures, sprites, cameras and screen capture: PNG/JPEG decoding with StbImageSharp, PNG encoding with StbImageWriteSharp, a blank screen.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    /// <summary>
    /// Every texture keeps its pixels in one Color32 array: LoadImage fills it, EncodeToPNG writes
    /// it out, ReadPixels only blackens it and GetPixels32 hands out a copy. Screen captures go
    /// through that same path.
    /// </summary>
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
        }

        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
            return true;
        }

        // Rows are kept bottom-up, as Unity does; image files hold them top-down.
        public bool LoadImage(byte[] data)
        {
            ImageResult img;
            try
            {
                img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            Resize(img.Width, img.Height);
            for (int i = 0; i < pixels.Length; i++)
            {
                int s = ((height - 1 - i / width) * width + i % width) * 4;
                pixels[i] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
            }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            byte[] raw = new byte[pixels.Length * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                Color32 c = pixels[(height - 1 - i / width) * width + i % width];
                raw[i * 4] = c.r;
                raw[i * 4 + 1] = c.g;
                raw[i * 4 + 2] = c.b;
                raw[i * 4 + 3] = c.a;
            }
            using (MemoryStream ms = new MemoryStream())
            {
                new ImageWriter().WritePng(raw, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }

        // A renderer is not rebuilt: the screen reads as opaque black.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            for (int y = Math.Max(destY, 0); y < Math.Min(destY + (int)source.height, height); y++)
            {
                for (int x = Math.Max(destX, 0); x < Math.Min(destX + (int)source.width, width); x++) pixels[y * width + x] = new Color32(0, 0, 0, 255);
            }
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])pixels.Clone();
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public int depth;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// Pivot and pixelsPerUnit are dropped in this stub. Unity's Sprite keeps them and reports
        /// them through its pivot and pixelsPerUnit properties.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public static class ScreenCapture
    {
        // Writes a blank PNG of the screen size; a relative name is taken under persistentDataPath.
        public static void CaptureScreenshot(string filename)
        {
            string path = Path.IsPathRooted(filename) ? filename : Path.Combine(Application.persistentDataPath, filename);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            Texture2D t = new Texture2D(Screen.width, Screen.height);
            t.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            File.WriteAllBytes(path, t.EncodeToPNG());
        }
    }
}

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public RenderTexture targetTexture;
        public static Camera main
        {
            get
            {
                // When no enabled camera is tagged MainCamera, this stub falls back to the first
                // camera found, whether or not it is tagged or enabled. Unity returns null in that
                // case.
                Camera[] all = Object.FindObjectsOfType<Camera>();
                foreach (Camera c in all) if (c.enabled && c.CompareTag("MainCamera")) return c;
                return all.Length > 0 ? all[0] : null;
            }
        }
        /// <summary>A renderer is not rebuilt: a render draws nothing.</summary>
        public void Render() { }
    }
}

namespace UnityEngine.Android
{
    public static class Permission { }
}
