// Stand-in for Mono.Android's Android.Views.MotionEvent (Android platform): a touch with its action and position.
namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        ButtonPress = 11,
        ButtonRelease = 12
    }

    public enum MetaKeyStates
    {
        None = 0
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        private MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            X = x;
            Y = y;
        }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState)
        {
            return new MotionEvent(action, x, y);
        }

        public MotionEventActions Action { get; }

        public float X { get; }

        public float Y { get; }
    }
}
