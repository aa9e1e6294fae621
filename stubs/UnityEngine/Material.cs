// Stand-in for UnityEngine.Material and MaterialPropertyBlock: keep the shader properties set on
// them and give them back; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    // Named shader values as Unity keeps them: colours and vectors share one store.
    internal class ShaderValues
    {
        internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        internal readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        internal readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        internal void CopyFrom(ShaderValues o)
        {
            foreach (var p in o.floats) floats[p.Key] = p.Value;
            foreach (var p in o.vectors) vectors[p.Key] = p.Value;
            foreach (var p in o.textures) textures[p.Key] = p.Value;
        }

        internal void SetColor(string name, Color c) { vectors[name] = new Vector4(c.r, c.g, c.b, c.a); }
        internal Color GetColor(string name, Color fallback)
        {
            return vectors.TryGetValue(name, out Vector4 v) ? new Color(v.x, v.y, v.z, v.w) : fallback;
        }
        internal float GetFloat(string name) { return floats.TryGetValue(name, out float f) ? f : 0f; }
        internal Vector4 GetVector(string name) { return vectors.TryGetValue(name, out Vector4 v) ? v : new Vector4(0f, 0f, 0f, 0f); }
        internal Texture GetTexture(string name) { return textures.TryGetValue(name, out Texture t) ? t : null; }
    }

    public class Material : Object
    {
        internal readonly ShaderValues values = new ShaderValues();
        internal Renderer instanceOwner;

        public Shader shader { get; set; }

        public Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            values.CopyFrom(source.values);
        }

        /// <summary>
        /// Always the _Color entry in this stub; Unity uses the colour property that the shader
        /// marks as its main colour, and falls back to _Color.
        /// </summary>
        public Color color { get => values.GetColor("_Color", Color.white); set => values.SetColor("_Color", value); }
        /// <summary>
        /// Always _MainTex here; Unity uses the texture property that the shader marks as its main
        /// texture, and falls back to _MainTex.
        /// </summary>
        public Texture mainTexture { get => values.GetTexture("_MainTex"); set => values.textures["_MainTex"] = value; }

        public void SetColor(string name, Color value) { values.SetColor(name, value); }
        public void SetFloat(string name, float value) { values.floats[name] = value; }
        public void SetTexture(string name, Texture value) { values.textures[name] = value; }
        public void SetVector(string name, Vector4 value) { values.vectors[name] = value; }
        public Color GetColor(string name) { return values.GetColor(name, new Color(0f, 0f, 0f, 0f)); }
        public float GetFloat(string name) { return values.GetFloat(name); }
        public Texture GetTexture(string name) { return values.GetTexture(name); }
        public Vector4 GetVector(string name) { return values.GetVector(name); }

        public void CopyPropertiesFromMaterial(Material mat) { values.CopyFrom(mat.values); }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly ShaderValues values = new ShaderValues();

        public void SetColor(string name, Color value) { values.SetColor(name, value); }
        public void SetFloat(string name, float value) { values.floats[name] = value; }
        public void SetTexture(string name, Texture value) { values.textures[name] = value; }
        public void SetVector(string name, Vector4 value) { values.vectors[name] = value; }
        public Color GetColor(string name) { return values.GetColor(name, new Color(0f, 0f, 0f, 0f)); }
        public float GetFloat(string name) { return values.GetFloat(name); }
        public Texture GetTexture(string name) { return values.GetTexture(name); }
        public Vector4 GetVector(string name) { return values.GetVector(name); }
        public void Clear() { values.floats.Clear(); values.vectors.Clear(); values.textures.Clear(); }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Vector4> globals = new Dictionary<string, Vector4>();

        /// <summary>
        /// Fixed true in this stub; Unity reports whether the shader can run on the current
        /// graphics device.
        /// </summary>
        public bool isSupported => true;

        public static void SetGlobalVector(string name, Vector4 value) { globals[name] = value; }
        public static Vector4 GetGlobalVector(string name) { return globals.TryGetValue(name, out Vector4 v) ? v : new Vector4(0f, 0f, 0f, 0f); }
    }
}
