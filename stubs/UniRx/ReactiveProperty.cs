// Stand-in for UniRx: its reactive property hands on to the served package R3.
namespace UniRx
{
    public class ReactiveProperty<T> : R3.ReactiveProperty<T>
    {
        public ReactiveProperty() { }
        public ReactiveProperty(T initialValue) : base(initialValue) { }
    }
}
