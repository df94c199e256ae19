/*
 * A material value entry that also targets a material slot by index, with a validity flag for that
 * index set during track validation.
 */
using System;
using UnityEngine;

namespace Solid.Timeline
{
    [Serializable]
    public class RendererMaterialClipValueInfo : MaterialClipValueInfo
    {
        public int Index;
        /// <summary>
        /// Private and without SerializeField, so it is not saved; GatherProperties recomputes it.
        /// </summary>
        private bool isIndexValid;

        public bool IsIndexValid
        {
            get
            {
                return isIndexValid;
            }

            set
            {
                isIndexValid = value;
            }
        }

        /// <summary>
        /// Green when the slot index was found on a bound renderer, red otherwise.
        /// </summary>
        public Color GetIndexColor()
        {
            return IsIndexValid ? Color.green : Color.red;
        }
    }
}
