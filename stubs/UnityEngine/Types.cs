// Unity engine stand-in: value types (vectors, Color, Rect), Mathf, Input, textures, sprites and canvas components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);

        public static Vector2 one => new Vector2(1, 1);

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);

        /// <summary>
        /// Compares exactly, whereas Unity counts vectors as equal when they differ by less than a
        /// small tolerance.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;

        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);

        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

        public override bool Equals(object o) => o is Vector2 v && v == this;

        public override int GetHashCode() => (x, y).GetHashCode();

        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);

        public static Vector3 one => new Vector3(1, 1, 1);

        /// <summary>
        /// Exact comparison as for Vector2, whereas Unity uses a tolerance here too.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;

        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public override bool Equals(object o) => o is Vector3 v && v == this;

        public override int GetHashCode() => (x, y, z).GetHashCode();

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Vector2Int
    {
        public int x { get; set; }

        public int y { get; set; }

        public Vector2Int(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString() => $"({x}, {y})";
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black => new Color(0, 0, 0);

        public static Color white => new Color(1, 1, 1);

        public static Color clear => new Color(0, 0, 0, 0);

        public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;

        public static bool operator !=(Color x, Color y) => !(x == y);

        public override bool Equals(object o) => o is Color c && c == this;

        public override int GetHashCode() => (r, g, b, a).GetHashCode();

        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float x { get; set; }

        public float y { get; set; }

        public float width { get; set; }

        public float height { get; set; }
    }

    public static class Mathf
    {
        public static float Clamp01(float v) => v < 0 ? 0 : v > 1 ? 1 : v;

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    }

    public enum IMECompositionMode
    {
        Auto,
        On,
        Off,
    }

    public static class Input
    {
        public static IMECompositionMode imeCompositionMode { get; set; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// mipChain is ignored and no mip levels are kept.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            base.width = width;
            base.height = height;
            format = textureFormat;
            pixels = new Color[width * height];
        }

        public TextureFormat format { get; private set; }

        public Color GetPixel(int x, int y) => pixels[y * width + x];

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;

        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();

        /// <summary>
        /// Does nothing here, whereas Unity uploads the pixel changes to the GPU.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot argument is ignored, whereas Unity stores it on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public sealed class Canvas : Behaviour
    {
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class CanvasRenderer : Component
    {
    }
}


namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
    }

    public static class RectTransformUtility
    {
        /// <summary>Without a camera, screen space is canvas space: the point relative to the rectangle's position.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // cam is never used, and pivot, rotation and scale are not applied, whereas Unity
            // projects the point through the camera and the rectangle's full transform.
            localPoint = rect == null ? screenPoint : screenPoint - rect.anchoredPosition;
            return rect != null;
        }
    }

    public struct UILineInfo
    {
        public int startCharIdx;
        public float height;
        public float topY;
    }

    public struct UICharInfo
    {
        public Vector2 cursorPos;
        public float charWidth;
    }

    /// <summary>Lays text out in fixed-width cells (half the font size wide, one font size high) from the rectangle's top left, one line per '\n'.</summary>
    public class TextGenerator
    {
        public IList<UILineInfo> lines { get; } = new List<UILineInfo>();

        public IList<UICharInfo> characters { get; } = new List<UICharInfo>();

        internal void Populate(string text, int fontSize, Rect rect)
        {
            float width = fontSize / 2f, top = rect.y + rect.height, x = rect.x;
            lines.Add(new UILineInfo { startCharIdx = 0, height = fontSize, topY = top });
            foreach (var ch in text)
            {
                characters.Add(new UICharInfo { cursorPos = new Vector2(x, top), charWidth = ch == '\n' ? 0 : width });
                x += width;
                if (ch != '\n') continue;
                x = rect.x;
                top -= fontSize;
                lines.Add(new UILineInfo { startCharIdx = characters.Count, height = fontSize, topY = top });
            }
        }
    }
}
