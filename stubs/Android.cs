// Stand-in for the Android classes that MainPage calls (Android.App.Activity, Android.Views.Window and
// its flags), and for Platform.CurrentActivity, which MAUI's Android build has and its net10.0 build lacks.
namespace Android.App
{
    public class Activity
    {
        public Android.Views.Window? Window { get; set; }
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        Secure = 0x2000,
    }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }

        /// <summary>
        /// Sets the bits of Flags that mask covers to those of flags and keeps the others.
        /// </summary>
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
            Flags = (Flags & ~mask) | (flags & mask);
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class AndroidPlatform
    {
        static Android.App.Activity? currentActivity;

        extension(Platform)
        {
            /// <summary>
            /// The activity the app runs in: null until the host sets it.
            /// </summary>
            public static Android.App.Activity? CurrentActivity
            {
                get => currentActivity;
                set => currentActivity = value;
            }
        }
    }
}
