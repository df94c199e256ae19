/*
 * Declares Show and Hide, each taking a float time argument.
 */
namespace Solid.Timeline
{
    public interface IWhiteFader 
    {
        void Show(float time);
        void Hide(float time);
    }
}
