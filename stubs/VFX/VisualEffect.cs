// Stand-in for the visual effects package (UnityEngine.VFX): an effect holds values for the
// exposed properties its asset declares, by name and type; a colour is a Vector4.
using System;
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public struct VFXExposedProperty
    {
        public string name;
        public Type type;
    }

    public class VisualEffectAsset : Object
    {
        private readonly List<VFXExposedProperty> exposed = new List<VFXExposedProperty>();

        /// <summary>The host declares an exposed property.</summary>
        public void Expose(string name, Type type) => exposed.Add(new VFXExposedProperty { name = name, type = type });

        public void GetExposedProperties(List<VFXExposedProperty> exposedProperties)
        {
            exposedProperties.Clear();
            exposedProperties.AddRange(exposed);
        }

        internal bool Declares(string name, Type type) => exposed.Exists(p => p.name == name && p.type == type);
    }

    public class VisualEffect : Behaviour
    {
        private readonly Dictionary<(string, Type), object> values = new Dictionary<(string, Type), object>();

        public VisualEffectAsset visualEffectAsset { get; set; }

        private bool Has<T>(string name) => !string.IsNullOrEmpty(name) && visualEffectAsset != null && visualEffectAsset.Declares(name, typeof(T));
        /// <summary>
        /// A declared property that was never set reads as default(T) here (0, a zero vector or
        /// null). Unity gives the value the effect's asset holds for it.
        /// </summary>
        private T Get<T>(string name) => values.TryGetValue((name, typeof(T)), out var value) ? (T)value : default;
        private void Set<T>(string name, T value)
        {
            if (Has<T>(name))
                values[(name, typeof(T))] = value;
        }

        public bool HasFloat(string name) => Has<float>(name);
        public bool HasVector2(string name) => Has<Vector2>(name);
        public bool HasVector3(string name) => Has<Vector3>(name);
        public bool HasVector4(string name) => Has<Vector4>(name);
        public bool HasTexture(string name) => Has<Texture>(name);
        public float GetFloat(string name) => Get<float>(name);
        public Vector2 GetVector2(string name) => Get<Vector2>(name);
        public Vector3 GetVector3(string name) => Get<Vector3>(name);
        public Vector4 GetVector4(string name) => Get<Vector4>(name);
        public Texture GetTexture(string name) => Get<Texture>(name);
        public void SetFloat(string name, float value) => Set(name, value);
        public void SetVector2(string name, Vector2 value) => Set(name, value);
        public void SetVector3(string name, Vector3 value) => Set(name, value);
        public void SetVector4(string name, Vector4 value) => Set(name, value);
        public void SetTexture(string name, Texture value) => Set(name, value);
    }
}
