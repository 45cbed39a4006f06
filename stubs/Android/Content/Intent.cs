// Stand-in for Mono.Android's Android.Content.Intent and IntentFilter (Android platform): plain objects that keep
// their action, data, type, flags, target activity and extras.
using System;
using System.Collections.Generic;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
        ClearTop = 0x04000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";

        private readonly Dictionary<string, Java.Lang.Object> m_Extras = new Dictionary<string, Java.Lang.Object>();

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; set; }

        public ActivityFlags Flags { get; private set; }

        // The activity this intent names (the stand-in's form of the component).
        public Type ComponentType { get; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, Java.Lang.Object value)
        {
            m_Extras[name] = value;
            return this;
        }

        public Java.Lang.Object GetParcelableExtra(string name)
        {
            return m_Extras.TryGetValue(name, out var value) ? value : null;
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        /// <summary>
        /// The action is dropped in this stub, unlike Android's IntentFilter, which keeps it as the
        /// filter's first action.
        /// </summary>
        public IntentFilter(string action)
        {
        }
    }
}
