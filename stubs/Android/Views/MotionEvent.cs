// Stand-in for Mono.Android's Android.Views.MotionEvent (Android platform): a touch with its action.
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
        private MotionEvent(MotionEventActions action)
        {
            Action = action;
        }

        /// <summary>
        /// Only the action is kept in this stub, unlike Android's event, which also holds the
        /// times, position and meta state.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState)
        {
            return new MotionEvent(action);
        }

        public MotionEventActions Action { get; }
    }
}
