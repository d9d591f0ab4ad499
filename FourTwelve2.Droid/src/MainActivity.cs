/*
 * Hosts the Xamarin.Forms app in an Android activity that locks the screen to landscape, keeps it
 * on and hides the navigation bar. OnCreate hooks global exception handlers, records API level and
 * display metrics and restores the AdYear value into static App fields, then loads App.
 * OnSaveInstanceState writes AdYear back into the bundle so a recreated activity can read it.
 * HideNavigation runs during creation on older devices and again on every window focus change.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace FourTwelve2.Droid
{
    [Activity(Label = "Four Twelve", Icon = "@drawable/icon", Theme = "@style/mytheme", MainLauncher = false, 
                ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.UserLandscape,
        LaunchMode = LaunchMode.SingleTop)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            App.ApiLevel = (int)Build.VERSION.SdkInt;
            // Taken off first, so an activity created again adds each handler only once.
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException -= TaskSchedulerOnUnobservedTaskException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
            TabLayoutResource = FourTwelve2.Droid.Resource.Layout.Tabbar;
            ToolbarResource = FourTwelve2.Droid.Resource.Layout.Toolbar;
            // On API levels below 30 (Android 11), navigation is hidden and the fullscreen and
            // keep-screen-on flags are set before base.OnCreate. On newer devices nothing is
            // hidden until the first focus change.
            if (App.ApiLevel < (int) BuildVersionCodes.R)
            {
                HideNavigation();
                Window.AddFlags(WindowManagerFlags.Fullscreen | WindowManagerFlags.KeepScreenOn);
            }

            base.OnCreate(savedInstanceState);

            Platform.Init(this, savedInstanceState);
            // A fresh launch has no bundle, so AdYear is 0. OnSaveInstanceState only stores the
            // key when AdYear is above 0, so a missing key also reads back as the default 0.
            App.AdYear = savedInstanceState != null ? savedInstanceState.GetInt("adyear", 0) : 0;

            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            var dm = Resources.DisplayMetrics;
            // Any failure while reading the metrics is swallowed, and the App fields keep their
            // earlier values.
            try
            {
                App.ScreenDpi = (int) dm.DensityDpi;
                App.Density = dm.Density;
                App.ScaledDensity = dm.ScaledDensity;
            }
            catch (System.Exception)
            {
            }

            // The activity is stored on App before new App() runs inside LoadApplication.
            App.MainActivity = this;
            LoadApplication(new App());
            _ = Xamarin.Essentials.Platform.AppContext;
            _ = Xamarin.Essentials.Platform.CurrentActivity;
        }


        protected override void OnSaveInstanceState(Bundle outState)
        {
            if (App.AdYear > 0)
            {
                outState.PutInt("adyear",  App.AdYear);
            }
            base.OnSaveInstanceState(outState);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Xamarin.Essentials receives the permission result first, so its pending permission
            // requests can finish before the base activity handles the callback.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);
            // Runs on both focus gain and focus loss, so the bars are hidden again after a dialog
            // or swipe has shown them.
            HideNavigation();
        }

        private void HideNavigation()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                // Hide the navigation buttons programmatically for Android 11
                var insetsController = this.Window.InsetsController;
                if (insetsController != null)
                {
                    // A swipe shows the bars only for a short time, after which they hide again by
                    // themselves.
                    insetsController.SystemBarsBehavior = (int) WindowInsetsControllerBehavior.ShowTransientBarsBySwipe;
                    insetsController.Hide(WindowInsets.Type.NavigationBars());
                }
            }
            else
            {
                // Older Android
                int uiOptions = (int) Window.DecorView.SystemUiVisibility;
                // The new flags are ORed into the current visibility bits, so flags that are
                // already set stay on. ImmersiveSticky lets a swipe show the bars briefly without
                // clearing the hidden state.
                uiOptions |= (int) SystemUiFlags.LowProfile;
                uiOptions |= (int) SystemUiFlags.Fullscreen;
                uiOptions |= (int) SystemUiFlags.HideNavigation;
                uiOptions |= (int) SystemUiFlags.LayoutHideNavigation;
                uiOptions |= (int) SystemUiFlags.LayoutStable;
                uiOptions |= (int) SystemUiFlags.LayoutFullscreen;
                uiOptions |= (int) SystemUiFlags.ImmersiveSticky;
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility) uiOptions;
            }
        }

        static void TaskSchedulerOnUnobservedTaskException(object sender,
            UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            // Wraps the task's exception with a message naming where it came from.
            LogUnhandledException(
                new Exception(
                    "TaskSchedulerOnUnobservedTaskException",
                    unobservedTaskExceptionEventArgs.Exception));
        }

        static void CurrentDomainOnUnhandledException(
            object sender,
            UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            // The "as" cast gives null when ExceptionObject is not an Exception, so the wrapper
            // can end up with no inner exception.
            LogUnhandledException(
                new Exception(
                    "CurrentDomainOnUnhandledException",
                    unhandledExceptionEventArgs.ExceptionObject as Exception));
        }

        private static void LogUnhandledException(Exception exception)
        {
        }

    }
}
