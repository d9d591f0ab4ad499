// Stand-in for the Android host as the app's Android project uses it: activities and their
// lifecycle (run by StandIn.Host), bundles, intents, the build version, the window and its flags,
// display metrics, the media player (it prints the sound it plays) and the attributes the
// Xamarin.Android build reads. Called members only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIn;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace Java.Nio.Charset
{
    public abstract class Charset : Java.Lang.Object
    {
    }
}

namespace Java.Security
{
    public abstract class MessageDigest : Java.Lang.Object
    {
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        R = 30,
        Tiramisu = 33,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at API 33 here; on Android it is the device's API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public int GetInt(string key, int defaultValue) => _values.TryGetValue(key, out object v) ? (int)v : defaultValue;

        public void PutInt(string key, int value) => _values[key] = value;
    }
}

namespace Android.Graphics
{
    public readonly struct Color
    {
        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int DensityDpi => (int)(160 * Host.Density);
        public float Density => Host.Density;
        /// <summary>
        /// Equals Density here; on Android it also scales with the user's font size setting.
        /// </summary>
        public float ScaledDensity => Host.Density;
        public int WidthPixels => Host.WidthPixels;
        public int HeightPixels => Host.HeightPixels;
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum ScreenOrientation
    {
        UserLandscape = 11,
    }

    public enum LaunchMode
    {
        SingleTop = 1,
    }

    public enum Permission
    {
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public virtual Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        public virtual void StartActivity(Intent intent)
        {
            Host.StartActivity(intent.Component);
        }
    }

    public class Intent : Java.Lang.Object
    {
        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        internal Type Component { get; }
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Views;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    /// <summary>Lifecycle calls come from StandIn.Host in Android's order.</summary>
    public class Activity : Context
    {
        Bundle _savedState;

        public Window Window { get; } = new Window();

        internal bool NoHistory => GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory ?? false;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnWindowFocusChanged(bool hasFocus)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        /// <summary>A root activity goes to the background, as from Android 12 on.</summary>
        public virtual void OnBackPressed()
        {
            // Every activity does this here; from Android 12 on, a non-root activity finishes
            // instead.
            Host.MoveTaskToBack();
        }

        internal void PerformCreate(Bundle state)
        {
            OnCreate(state ?? _savedState);
        }

        internal void PerformStart() => OnStart();

        internal void PerformRestart() => OnRestart();

        /// <summary>
        /// Focus is reported at once after each resume and before each pause; on Android the window
        /// sends it separately, and a dialog can hold it while the activity stays resumed.
        /// </summary>
        internal void PerformResume()
        {
            OnResume();
            OnWindowFocusChanged(true);
        }

        internal void PerformPause()
        {
            OnWindowFocusChanged(false);
            OnPause();
        }

        internal void PerformStop()
        {
            // State is saved at every stop and before OnStop; Android skips it when the activity
            // finishes, and calls it after onStop for apps targeting Android 9 on.
            _savedState = new Bundle();
            OnSaveInstanceState(_savedState);
            OnStop();
        }

    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
        Fullscreen = 0x400,
    }

    [Flags]
    public enum SystemUiFlags
    {
        LowProfile = 1,
        HideNavigation = 2,
        Fullscreen = 4,
        LayoutStable = 0x100,
        LayoutHideNavigation = 0x200,
        LayoutFullscreen = 0x400,
        ImmersiveSticky = 0x1000,
    }

    public enum StatusBarVisibility
    {
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
    }

    public enum WindowInsetsControllerBehavior
    {
        ShowBarsBySwipe = 1,
        ShowTransientBarsBySwipe = 2,
    }

    public sealed class WindowInsets
    {
        public static class Type
        {
            public static int NavigationBars() => 2;
        }
    }

    public interface IWindowInsetsController
    {
        int SystemBarsBehavior { get; set; }
        void Hide(int types);
    }

    public class Window : Java.Lang.Object
    {
        sealed class InsetsControllerImpl : IWindowInsetsController
        {
            public int SystemBarsBehavior { get; set; }

            /// <summary>
            /// Hides nothing; on Android the given bars are hidden.
            /// </summary>
            public void Hide(int types)
            {
            }
        }

        public WindowManagerFlags Flags { get; private set; }

        public IWindowInsetsController InsetsController { get; } = new InsetsControllerImpl();

        public View DecorView { get; } = new View(null);

        public void AddFlags(WindowManagerFlags flags)
        {
            ReportKeepScreenOn(Flags, Flags | flags);
            Flags |= flags;
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            ReportKeepScreenOn(Flags, Flags & ~flags);
            Flags &= ~flags;
        }

        static void ReportKeepScreenOn(WindowManagerFlags before, WindowManagerFlags after)
        {
            bool on = after.HasFlag(WindowManagerFlags.KeepScreenOn);
            if (on != before.HasFlag(WindowManagerFlags.KeepScreenOn))
            {
                Host.Print(on ? "screen: kept on" : "screen: may turn off");
            }
        }
    }

    public class View : Java.Lang.Object
    {
        public View(Android.Content.Context context)
        {
            Context = context;
        }

        public Android.Content.Context Context { get; }

        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        public StatusBarVisibility SystemUiVisibility { get; set; }

        public ViewStates Visibility { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        /// <summary>
        /// Sets no colour, unlike Android.
        /// </summary>
        public void SetBackgroundColor(Android.Graphics.Color color)
        {
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Android.Content.Context context)
            : base(context)
        {
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int WrapContent = -2;

            /// <summary>
            /// The sizes are dropped; Android keeps them as Width and Height.
            /// </summary>
            public LayoutParams(int width, int height)
            {
            }
        }
    }
}

namespace Android.Widget
{
    public class LinearLayout : Android.Views.ViewGroup
    {
        public LinearLayout(Android.Content.Context context)
            : base(context)
        {
        }

        public new class LayoutParams : Android.Views.ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height)
                : base(width, height)
            {
            }
        }
    }
}

namespace Android.Media
{
    /// <summary>Plays a raw resource of the app by printing its name; a sound is over at
    /// once.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        readonly string _name;

        MediaPlayer(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Always false, even during Start.
        /// </summary>
        public bool IsPlaying => false;

        public event EventHandler Completion;

        public event EventHandler Error;

        /// <summary>Null where the app has no such raw resource, as on Android.</summary>
        public static MediaPlayer Create(Android.Content.Context context, int resid)
        {
            string name = RawResourceName(resid);
            return name == null ? null : new MediaPlayer(name);
        }

        public void Start()
        {
            Host.Print($"sound: {_name}");
            // Raised inside Start before it returns; Android raises it later, once playback ends,
            // on the player's looper thread.
            Completion?.Invoke(this, EventArgs.Empty);
        }

        public void SeekTo(int msec)
        {
        }

        public void Release()
        {
        }

        static string RawResourceName(int id)
        {
            var raw = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetTypes().Where(t => t.Name == "Raw" && t.DeclaringType?.Name == "Resource"));
            return raw.SelectMany(t => t.GetFields())
                .FirstOrDefault(f => f.IsLiteral && f.FieldType == typeof(int) && (int)f.GetRawConstantValue() == id)?.Name;
        }
    }
}
