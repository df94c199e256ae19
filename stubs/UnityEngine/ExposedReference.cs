// Stand-in for the engine (UnityEngine): exposed references resolved against a table such as a director.
using System;

namespace UnityEngine
{
    public struct PropertyName : IEquatable<PropertyName>
    {
        private readonly string name;
        public PropertyName(string name) { this.name = name ?? ""; }
        public static implicit operator PropertyName(string name) => new PropertyName(name);
        public bool Equals(PropertyName other) => (name ?? "") == (other.name ?? "");
        public override bool Equals(object other) => other is PropertyName p && Equals(p);
        public override int GetHashCode() => (name ?? "").GetHashCode();
        public override string ToString() => name ?? "";
    }

    public interface IExposedPropertyTable
    {
        void SetReferenceValue(PropertyName id, Object value);
        Object GetReferenceValue(PropertyName id, out bool idValid);
    }

    [Serializable]
    public struct ExposedReference<T> where T : Object
    {
        public PropertyName exposedName;
        public Object defaultValue;

        /// <summary>The table's value for exposedName, else the default value.</summary>
        public T Resolve(IExposedPropertyTable resolver)
        {
            if (resolver != null)
            {
                var value = resolver.GetReferenceValue(exposedName, out bool valid);
                if (valid)
                    return value as T;
            }
            return defaultValue as T;
        }
    }
}
