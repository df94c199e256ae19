/*
 * Names one float property and the start and end values a clip tweens it between.
 */
namespace Solid.Timeline
{
    [System.Serializable]
    public class RendererFloatTweenInfo
    {
        public float StartValue;
        public float EndValue;
        public string PropertyName;
        public bool OverrideStart;
        public bool OverrideEnd;
    }
}
