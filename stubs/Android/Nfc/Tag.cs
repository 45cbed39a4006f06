// Stand-in for Mono.Android's Android.Nfc.Tag and TagLostException (Android platform): a tag at the phone, made by the
// Host around the simulated device (MineTra.Stubs.ITagDevice).
using MineTra.Stubs;

namespace Android.Nfc
{
    public sealed class Tag : Java.Lang.Object
    {
        public Tag(ITagDevice device)
        {
            Device = device;
        }

        internal ITagDevice Device { get; }

        public byte[] GetId()
        {
            return Device.Id;
        }
    }

    public class TagLostException : Java.IO.IOException
    {
        public TagLostException(string message)
            : base(message)
        {
        }
    }
}
