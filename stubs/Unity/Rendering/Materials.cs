// Stand-in for UnityEngine's Material, Shader, Texture, Texture2D, RenderTexture and Sprite: values are kept, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();
        static readonly Dictionary<string, object> s_Globals = new Dictionary<string, object>();

        public static Shader Find(string name)
        {
            // Any name yields a shader, made on first request and reused after that, whereas
            // Unity's Shader.Find returns null when no shader has that name.
            if (!s_Found.TryGetValue(name, out Shader s) || s == null)
                s_Found[name] = s = new Shader { name = name };
            return s;
        }

        public static void SetGlobalFloat(string name, float value) => s_Globals[name] = value;
        public static void SetGlobalColor(string name, Color value) => s_Globals[name] = value;
        public static void SetGlobalVector(string name, Vector4 value) => s_Globals[name] = value;
        public static void SetGlobalTexture(string name, Texture value) => s_Globals[name] = value;
        public static float GetGlobalFloat(string name) => s_Globals.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public static Color GetGlobalColor(string name) => s_Globals.TryGetValue(name, out object v) && v is Color c ? c : default;
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        public Shader shader;

        Material() { }

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            if (source == null) return;
            name = source.name;
            shader = source.shader;
            foreach (var kv in source.m_Values) m_Values[kv.Key] = kv.Value;
        }

        public void SetFloat(string name, float value) => m_Values[name] = value;
        public void SetInt(string name, int value) => m_Values[name] = value;
        public void SetColor(string name, Color value) => m_Values[name] = value;
        public void SetVector(string name, Vector4 value) => m_Values[name] = value;
        public void SetTexture(string name, Texture value) => m_Values[name] = value;
        public Texture GetTexture(string name) => m_Values.TryGetValue(name, out object v) ? v as Texture : null;
    }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_Pixels = new Color[width * height];
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Pixels == null || width <= 0 || height <= 0) return default;
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return m_Pixels[y * width + x];
        }
    }

    public class RenderTexture : Texture
    {
        public int depth;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }
    }

    public class Sprite : Object { }
}
