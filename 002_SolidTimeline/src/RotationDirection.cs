namespace Solid.Timeline
{
    /// <summary>
    /// The direction of a rotation.
    /// </summary>
    public enum RotationDirection
    {
        /// <summary>
        /// Clockwise orientation
        /// </summary>
        Clockwise,
        /// <summary>
        /// Counterclockwise orientation
        /// </summary>
        Counterclockwise
    }

}
