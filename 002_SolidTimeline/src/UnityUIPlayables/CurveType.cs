namespace UnityUIPlayables
{
    /// <summary>
    /// Marks the interpolation method a curve asset represents.
    /// </summary>
    internal enum CurveType
    {
        /// <summary>
        /// Easing method.
        /// </summary>
        Easing,
        /// <summary>
        /// Unity Curve method.
        /// </summary>
        AnimationCurve
    }
}
