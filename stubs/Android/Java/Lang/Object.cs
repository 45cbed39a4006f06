// Stand-in for Mono.Android's Java.Lang.Object and Java.Lang.RuntimeException (Android platform): plain bases.
namespace Java.Lang
{
    public class Object
    {
    }

    public class RuntimeException : System.Exception
    {
        public RuntimeException(string message)
            : base(message)
        {
        }
    }
}
