// Stand-in for the engine (UnityEngine): materials, property blocks, renderers and the scene's render settings, holding what the host or the project writes.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum MaterialPropertyType
    {
        Float,
        Int,
        Vector,
        Matrix,
        Texture,
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public int width { get; }
        public int height { get; }
    }

    public class Sprite : Object { }

    /// <summary>Named shader properties by kind; a colour is stored as a vector.</summary>
    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        internal readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        internal readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public bool isEmpty => floats.Count + vectors.Count + textures.Count == 0;

        public void Clear()
        {
            floats.Clear();
            vectors.Clear();
            textures.Clear();
        }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            Clear();
            foreach (var pair in other.floats) floats[pair.Key] = pair.Value;
            foreach (var pair in other.vectors) vectors[pair.Key] = pair.Value;
            foreach (var pair in other.textures) textures[pair.Key] = pair.Value;
        }

        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetColor(string name, Color value) => vectors[name] = value;
        public void SetVector(string name, Vector4 value) => vectors[name] = value;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var value) ? value : 0f;
        public Color GetColor(string name) => vectors.TryGetValue(name, out var value) ? value : Vector4.zero;
        public Vector4 GetVector(string name) => vectors.TryGetValue(name, out var value) ? value : Vector4.zero;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var value) ? value : null;
        public bool HasFloat(string name) => floats.ContainsKey(name);
        public bool HasVector(string name) => vectors.ContainsKey(name);
        public bool HasTexture(string name) => textures.ContainsKey(name);
    }

    public class Material : Object
    {
        private readonly MaterialPropertyBlock properties = new MaterialPropertyBlock();

        public Material() { }

        /// <summary>A copy of the source material's properties.</summary>
        public Material(Material source)
        {
            name = source.name;
            properties.CopyFrom(source.properties);
        }

        /// <summary>
        /// Here HasProperty, HasFloat and HasTexture see only values set on this material or copied
        /// from its source, and a null or empty name gives false. GetPropertyNames likewise lists
        /// only set names, and gives none for Int or Matrix. Unity asks the material's shader
        /// instead, so a property the shader declares but nobody set is present there and absent
        /// here.
        /// </summary>
        public bool HasProperty(string name) => !string.IsNullOrEmpty(name) && (properties.HasFloat(name) || properties.HasVector(name) || properties.HasTexture(name));
        public bool HasFloat(string name) => !string.IsNullOrEmpty(name) && properties.HasFloat(name);
        public bool HasTexture(string name) => !string.IsNullOrEmpty(name) && properties.HasTexture(name);

        public void SetFloat(string name, float value) => properties.SetFloat(name, value);
        public void SetColor(string name, Color value) => properties.SetColor(name, value);
        public void SetVector(string name, Vector4 value) => properties.SetVector(name, value);
        public void SetTexture(string name, Texture value) => properties.SetTexture(name, value);
        public float GetFloat(string name) => properties.GetFloat(name);
        public Color GetColor(string name) => properties.GetColor(name);
        public Vector4 GetVector(string name) => properties.GetVector(name);
        public Texture GetTexture(string name) => properties.GetTexture(name);

        /// <summary>The names of the material's properties of one kind; colours are vectors.</summary>
        public string[] GetPropertyNames(MaterialPropertyType type) =>
            (type == MaterialPropertyType.Float ? properties.floats.Keys
            : type == MaterialPropertyType.Vector ? properties.vectors.Keys
            : type == MaterialPropertyType.Texture ? properties.textures.Keys
            : Enumerable.Empty<string>()).ToArray();
    }

    public class Renderer : Component
    {
        private readonly MaterialPropertyBlock block = new MaterialPropertyBlock();

        private Material[] materials = new Material[0];

        /// <summary>A copy of the renderer's materials, as the engine gives.</summary>
        public Material[] sharedMaterials
        {
            get => (Material[])materials.Clone();
            set => materials = (Material[])value.Clone();
        }

        public Material sharedMaterial
        {
            get => materials.Length > 0 ? materials[0] : null;
            set { if (materials.Length > 0) materials[0] = value; else materials = new[] { value }; }
        }

        public void SetSharedMaterials(List<Material> materials) => this.materials = materials.ToArray();

        /// <summary>Fills the given block with exactly what was last set.</summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(block);

        /// <summary>Null clears the renderer's block.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
                block.Clear();
            else
                block.CopyFrom(properties);
        }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
    }
}
