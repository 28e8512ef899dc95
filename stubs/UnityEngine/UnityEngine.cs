// Stand-in for the Unity engine (UnityEngine.dll) and its renderer: only the members that DradeNix.cs
// calls, and SetPixels for a caller to fill a texture. Textures keep their pixels in memory, rows
// bottom to top as Unity's GetPixels returns them; the render target is one such texture.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace UnityEngine {
    public static class Debug {
        public static void Log(object message) {
            Console.WriteLine(message);
        }
    }

    public enum KeyCode {
        Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32, Quote = 39,
        Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        LeftWindows = 311, SysReq = 317, Menu = 319
    }

    public struct Color {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }
    }

    public struct Rect {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }
    }

    public enum FilterMode { Trilinear = 2 }

    public enum TextureFormat { ARGB32 = 5 }

    public class Object {
        // frees what the object holds; Unity does it at the end of the frame, this stand-in at once
        public static void Destroy(Object obj) {
            Texture texture = obj as Texture;
            if (texture != null)
                texture.m_pixels = null;
        }
    }

    public class Texture : Object {
        internal int m_width;
        internal int m_height;
        internal Color[] m_pixels;

        internal void Allocate(int width, int height) {
            m_width = width;
            m_height = height;
            m_pixels = new Color[width * height];
        }
    }

    public class RenderTexture : Texture {
        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth) {
            Allocate(width, height);
        }
    }

    public class Texture2D : Texture {
        public FilterMode filterMode;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) {
            Allocate(width, height);
        }

        public bool Resize(int width, int height) {
            Allocate(width, height);
            return true;
        }

        public void SetPixels(Color[] colors) {
            Array.Copy(colors, m_pixels, m_pixels.Length);
        }

        public Color[] GetPixels() {
            return (Color[])m_pixels.Clone();
        }

        public void Apply(bool updateMipmaps) {
        }

        // copies the rect (from the bottom left) of the active render target to destX, destY
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) {
            RenderTexture target = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++) {
                for (int x = 0; x < (int)source.width; x++) {
                    m_pixels[(destY + y) * m_width + destX + x] = target.m_pixels[((int)source.y + y) * target.m_width + (int)source.x + x];
                }
            }
        }

        public byte[] EncodeToPNG() {
            Bitmap bitmap = new Bitmap(m_width, m_height);
            for (int y = 0; y < m_height; y++) {
                for (int x = 0; x < m_width; x++) {
                    Color clr = m_pixels[y * m_width + x];
                    bitmap.SetPixel(x, m_height - 1 - y, System.Drawing.Color.FromArgb((int)(255 * clr.a), (int)(255 * clr.r), (int)(255 * clr.g), (int)(255 * clr.b)));
                }
            }
            MemoryStream stream = new MemoryStream();
            bitmap.Save(stream, ImageFormat.Png);
            return stream.ToArray();
        }
    }

    public static class GL {
        internal static float s_left = 0, s_right = 1, s_bottom = 0, s_top = 1;

        public static void LoadPixelMatrix(float left, float right, float bottom, float top) {
            s_left = left; s_right = right; s_bottom = bottom; s_top = top;
        }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) {
            if (clearColor) {
                Color[] pixels = RenderTexture.active.m_pixels;
                for (int i = 0; i < pixels.Length; i++)
                    pixels[i] = backgroundColor;
            }
        }
    }

    public static class Graphics {
        public static void SetRenderTarget(RenderTexture rt) {
            RenderTexture.active = rt;
        }

        // stretches the texture, nearest pixel and upright, over the rect given in GL's pixel matrix units
        public static void DrawTexture(Rect screenRect, Texture texture) {
            RenderTexture target = RenderTexture.active;
            float x0 = (screenRect.x - GL.s_left) / (GL.s_right - GL.s_left) * target.m_width;
            float x1 = (screenRect.x + screenRect.width - GL.s_left) / (GL.s_right - GL.s_left) * target.m_width;
            float ya = (screenRect.y - GL.s_bottom) / (GL.s_top - GL.s_bottom) * target.m_height;
            float yb = (screenRect.y + screenRect.height - GL.s_bottom) / (GL.s_top - GL.s_bottom) * target.m_height;
            float y0 = Math.Min(ya, yb), y1 = Math.Max(ya, yb);
            for (int y = 0; y < target.m_height; y++) {
                for (int x = 0; x < target.m_width; x++) {
                    float u = (x + 0.5f - x0) / (x1 - x0);
                    float v = (y + 0.5f - y0) / (y1 - y0);
                    if (u < 0 || u >= 1 || v < 0 || v >= 1)
                        continue;
                    target.m_pixels[y * target.m_width + x] = texture.m_pixels[(int)(v * texture.m_height) * texture.m_width + (int)(u * texture.m_width)];
                }
            }
        }
    }
}
