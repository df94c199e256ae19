/*
 * Stores values of one type per renderer, per material slot and per property name, in a fixed-size
 * grid whose cell dictionaries are created on first write.
 */
using System.Collections.Generic;

namespace Solid.Timeline
{
    public class RendererValueManager<T>
    {
        private Dictionary<string, T>[,] Values;

        private int rendererCount;
        private int materialCount;

        /// <summary>
        /// The grid size is fixed here; indices outside the renderer or material count throw on any
        /// access.
        /// </summary>
        public RendererValueManager(int rendererCount, int materialCount)
        {
            this.rendererCount = rendererCount;
            this.materialCount = materialCount;
            Clear();
        }

        /// <summary>
        /// Replaces the whole grid, dropping every stored value and every cell dictionary.
        /// </summary>
        public void Clear()
        {
            Values = new Dictionary<string, T>[rendererCount, materialCount];
        }

        /// <summary>
        /// Overwrites any existing value for the property.
        /// </summary>
        public void SetValue(int rendererIndex, int materialIndex, string propertyName, T value)
        {
            if(Values[rendererIndex, materialIndex] == null)
            {
                Values[rendererIndex, materialIndex] = new Dictionary<string, T>();
            }

            if (Values[rendererIndex, materialIndex].ContainsKey(propertyName) == false)
            {
                Values[rendererIndex, materialIndex].Add(propertyName, value);
            }
            else
            {
                Values[rendererIndex, materialIndex][propertyName] = value;
            }
        }

        /// <summary>
        /// Keeps the first value written. For example, AddValue with 1 and then with 2 leaves 1,
        /// whereas SetValue would leave 2.
        /// </summary>
        public void AddValue(int rendererIndex, int materialIndex, string propertyName, T value)
        {
            if (Values[rendererIndex, materialIndex] == null)
            {
                Values[rendererIndex, materialIndex] = new Dictionary<string, T>();
            }

            if (Values[rendererIndex, materialIndex].ContainsKey(propertyName) == false)
            {
                Values[rendererIndex, materialIndex].Add(propertyName, value);
            }
        }

        /// <summary>
        /// Returns false for a cell that has never been written.
        /// </summary>
        public bool HasValue(int rendererIndex, int materialIndex, string propertyName)
        {
            if (Values[rendererIndex, materialIndex] != null && Values[rendererIndex, materialIndex].ContainsKey(propertyName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Throws if the cell or the key is missing, so HasValue should be checked first.
        /// </summary>
        public T GetValue(int rendererIndex, int materialIndex, string propertyName)
        {
            return Values[rendererIndex, materialIndex][propertyName];
        }

        /// <summary>
        /// Returns the live grid, so changes made through it affect this manager.
        /// </summary>
        public Dictionary<string, T>[,] GetValues()
        {
            return Values;
        }

        /// <summary>
        /// Empties the cell but keeps its dictionary, so HasValue returns false afterwards until
        /// the cell is written again.
        /// </summary>
        public void UnsetValue(int rendererIndex, int materialIndex)
        {
            if (Values[rendererIndex, materialIndex] != null)
            {
                Values[rendererIndex, materialIndex].Clear();
            }
        }
    }
}
