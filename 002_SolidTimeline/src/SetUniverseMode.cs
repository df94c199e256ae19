namespace Solid.Timeline
{
    /// <summary>
    /// How a playable should act on a set/close/far clipping plane.
    /// </summary>
    public enum SetUniverseMode
    {
        /// <summary>
        /// Don't change the plane.
        /// </summary>
        None,
        /// <summary>
        /// Set the plane into global coordinates.
        /// </summary>
        Global,
        /// <summary>
        /// Set the plane into local coordinates.
        /// </summary>
        Local,
    }
}
