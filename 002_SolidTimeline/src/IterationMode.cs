/*
 * Declares a two-value enum with members Linear and PingPong.
 */
namespace Solid.Timeline
{
    public enum IterationMode
    {
        Linear,
        PingPong
    }
}
