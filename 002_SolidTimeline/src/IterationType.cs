/*
 * Declares a two-value enum with members ByNumber and ByTime.
 */
namespace Solid.Timeline
{
    public enum IterationType
    {
        ByNumber,
        ByTime
    }
}
