// Stand-in for UnityEngine Material and Shader: a material keeps colours, textures, floats and vectors by property name; new Material(Material) copies them; shader globals are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        // Names map to ids for the whole run, as in Unity; the map holds no game state.
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly List<string> names = new List<string>();
        private static readonly Dictionary<int, Vector4> globalVectors = new Dictionary<int, Vector4>();

        static Shader()
        {
            EngineLoop.Resetting += () => globalVectors.Clear();
        }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
            {
                id = names.Count;
                ids[name] = id;
                names.Add(name);
            }
            return id;
        }

        public static void SetGlobalVector(string name, Vector4 value)
        {
            globalVectors[PropertyToID(name)] = value;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();

        /// <summary>
        /// The shader is ignored and the material starts with no properties, whereas in Unity the
        /// material uses that shader.
        /// </summary>
        public Material(Shader shader)
        {
        }

        public Material(Material source)
        {
            name = source.name;
            enableInstancing = source.enableInstancing;
            foreach (KeyValuePair<int, object> pair in source.values)
            {
                values[pair.Key] = pair.Value;
            }
        }

        public bool enableInstancing { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return Get<Vector2>(Shader.PropertyToID("_MainTex_Offset")); }
            set { values[Shader.PropertyToID("_MainTex_Offset")] = value; }
        }

        public void SetColor(string name, Color value)
        {
            values[Shader.PropertyToID(name)] = value;
        }

        public Color GetColor(string name)
        {
            return Get<Color>(Shader.PropertyToID(name));
        }

        public void SetTexture(string name, Texture value)
        {
            SetTexture(Shader.PropertyToID(name), value);
        }

        public void SetTexture(int nameID, Texture value)
        {
            values[nameID] = value;
        }

        public Texture GetTexture(string name)
        {
            return Get<Texture>(Shader.PropertyToID(name));
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(Shader.PropertyToID(name), value);
        }

        public void SetFloat(int nameID, float value)
        {
            values[nameID] = value;
        }

        public float GetFloat(string name)
        {
            return Get<float>(Shader.PropertyToID(name));
        }

        public void SetInt(string name, int value)
        {
            SetFloat(name, value);
        }

        public void SetVector(string name, Vector4 value)
        {
            SetVector(Shader.PropertyToID(name), value);
        }

        public void SetVector(int nameID, Vector4 value)
        {
            values[nameID] = value;
        }

        private T Get<T>(int nameID)
        {
            return values.TryGetValue(nameID, out object value) && value is T typed ? typed : default;
        }
    }

    public class ShaderVariantCollection : Object
    {
        /// <summary>
        /// Does nothing here; in Unity WarmUp prewarms the collection's shader variants.
        /// </summary>
        public void WarmUp()
        {
        }
    }

    public static class RenderSettings
    {
        static RenderSettings()
        {
            EngineLoop.Resetting += () =>
            {
                ambientLight = default;
                fog = false;
                fogColor = default;
                fogStartDistance = 0f;
                fogEndDistance = 300f;
            };
        }

        public static Color ambientLight { get; set; }

        public static bool fog { get; set; }

        public static Color fogColor { get; set; }

        public static float fogStartDistance { get; set; }

        public static float fogEndDistance { get; set; } = 300f;
    }
}
