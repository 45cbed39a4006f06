// Stand-in for Mono.Android's Java.IO.IOException (Android platform).
namespace Java.IO
{
    public class IOException : System.Exception
    {
        public IOException(string message)
            : base(message)
        {
        }
    }
}
