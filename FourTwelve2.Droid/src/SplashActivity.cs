using System;
using System.Threading.Tasks;
using AndroidX.AppCompat.App;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace FourTwelve2.Droid
{
    [Activity( Label = "Four Twelve", Icon = "@drawable/icon", Theme = "@style/splashscreen",
        MainLauncher = true, NoHistory = true, ScreenOrientation = ScreenOrientation.UserLandscape )]

    public class SplashActivity : AppCompatActivity
    {
        private static readonly string TAG = "[412] Splash";

        protected override void OnCreate( Bundle savedInstanceState )
        {
            if( App.ApiLevel < (int)BuildVersionCodes.R )
            {
                HideNavigation();
                Window.AddFlags( WindowManagerFlags.Fullscreen | WindowManagerFlags.KeepScreenOn );
            }

            base.OnCreate( savedInstanceState );

            LogDebug( TAG, "SplashActivity.OnCreate" );

            Xamarin.Essentials.Platform.Init( this, savedInstanceState );
            Xamarin.Forms.Forms.Init( this, savedInstanceState );
        }


        protected override void OnResume()
        {
            base.OnResume();
            new Task( new Action( () =>
                          {
                              SimulateStartup();
                          } ) ).Start();
        }


        public override void OnBackPressed()
        {
            // disable back button:  this {do not} call base.OnBackPressed();
        }

        async void SimulateStartup()
        {
            LogDebug( TAG, "Performing some startup work that takes a bit of time." );
            await Task.Delay( 0 ); // Simulate a bit of startup work.
            LogDebug( TAG, "Startup work finished - starting MainActivity." );
            StartActivity( new Intent( global::Android.App.Application.Context, typeof( MainActivity ) ) );
        }


        // possibly deprecated since API level 30
        public override void OnWindowFocusChanged( bool hasFocus )
        {
            base.OnWindowFocusChanged( hasFocus );
            // android metadata UI will show its bars again after the onCreate() execution is complete
            HideNavigation();
        }


        private void HideNavigation()
        {
            if( Build.VERSION.SdkInt >= BuildVersionCodes.R )
            {
                var insetsController = Window.InsetsController;
                if( insetsController != null )
                {
                    insetsController.SystemBarsBehavior = (Int32)WindowInsetsControllerBehavior.ShowTransientBarsBySwipe;

                    // https://developer.android.com/reference/android/view/WindowInsetsController.html#hide(int)
                    insetsController.Hide( WindowInsets.Type.NavigationBars() );
                }
            }
            else
            {
                int ui = (int)Window.DecorView.SystemUiVisibility;

                // Hide the nav bar | status bar and keep them hidden
                ui |= (int)SystemUiFlags.LowProfile;
                ui |= (int)SystemUiFlags.Fullscreen;
                ui |= (int)SystemUiFlags.HideNavigation;
                ui |= (int)SystemUiFlags.LayoutHideNavigation;
                ui |= (int)SystemUiFlags.LayoutStable;
                ui |= (int)SystemUiFlags.LayoutFullscreen;
                ui |= (int)SystemUiFlags.ImmersiveSticky;

                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)ui;
            }
        }

        private static void LogDebug( string tag, string msg )
        {
#if DEBUG
            System.Diagnostics.Debug.WriteLine( $"{DateTime.UtcNow} {tag} {msg}" );
#endif
        }
    }
}
