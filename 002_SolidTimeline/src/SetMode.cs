namespace Solid.Timeline
{

    /// <summary>
    /// How a playable should act on a value.
    /// </summary>
    public enum SetMode
    {
        /// <summary>
        /// Don't touch the value.
        /// </summary>
        None,
        /// <summary>
        /// Set to a value.
        /// </summary>
        Absolute,
        /// <summary>
        /// Relative to other values.
        /// </summary>
        Relative
    }
}
