/*
 * Serializes a list of renderers, which the material mixer reads as its track binding.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solid.Timeline
{
    public class MaterialTrackInfo : MonoBehaviour
    {
        [SerializeField]
        List<Renderer> renderers;
        public List<Renderer> Renderers { get { return renderers; } set { renderers = value; } }
    }

}
