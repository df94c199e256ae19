namespace Solid.Timeline
{
    /// <summary>
    /// The type of parameter to animate.
    /// 
    /// If you want X for a position, just animate the position property rather than float for individual components.
    /// </summary>
    public enum Type
    {
        /// <summary>
        /// Color animation
        /// </summary>
        Color,
        /// <summary>
        /// Float animation
        /// </summary>
        Float
    }
}
