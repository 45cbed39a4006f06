// Stand-in for Mono.Android's Android.Runtime.GeneratedEnumAttribute (Android platform): a marker.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
