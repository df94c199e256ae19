/*
 * Pairs a material property name with a value of any type.
 */
namespace Solid.Timeline
{
    public class RenderMaterialValue<T>
    {
        public string PropertyName;
        public T Value;
    }
}
