// Stand-in for Xamarin.Forms.Platform.Android's Forms class (Xamarin.Forms for Android): Init makes Xamarin.Forms run on
// the simulated phone (platform services over MineTra.Stubs.Phone, device info, system resources) and collects the
// [assembly: ExportRenderer] registrations, which GetRendererType answers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public enum AndroidTitleBarVisibility
    {
        Default,
        Never
    }

    public static class Forms
    {
        private static readonly Dictionary<Type, Type> m_Renderers = new Dictionary<Type, Type>();
        private static bool m_IsInitialized;

        public static void Init(Context activity, Bundle bundle)
        {
            if (m_IsInitialized)
                return;

            Device.PlatformServices = new PhonePlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<Xamarin.Forms.Internals.ISystemResourcesProvider>(new PhoneResourcesProvider());

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                foreach (var export in assembly.GetCustomAttributes<ExportRendererAttribute>())
                    m_Renderers[export.ElementType] = export.RendererType;
            }

            m_IsInitialized = true;
        }

        public static void SetTitleBarVisibility(AndroidTitleBarVisibility visibility)
        {
        }

        // The renderer registered for an element type or, as in Xamarin.Forms, for its nearest base type; null if none.
        public static Type GetRendererType(Type elementType)
        {
            for (var type = elementType; type != null; type = type.BaseType)
            {
                if (m_Renderers.TryGetValue(type, out var renderer))
                    return renderer;
            }

            return null;
        }
    }
}
