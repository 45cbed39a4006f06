// Stand-in for Xamarin.Forms.Platform.Android's ExportRendererAttribute (Xamarin.Forms for Android): names the renderer
// of an element type; Forms.Init collects them.
using System;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target)
            : base(handler, target)
        {
            ElementType = handler;
            RendererType = target;
        }

        internal Type ElementType { get; }

        internal Type RendererType { get; }
    }
}
