using Android.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency( typeof( FourTwelve2.Droid.DeviceService ) )]

namespace FourTwelve2.Droid
{
    /// <summary>
    /// Keeps the screen on while a game runs, and tells the app's version.
    /// </summary>
    public class DeviceService : IDeviceService
    {
        public void LockScreen()
        {
            ( (global::Android.App.Activity)App.MainActivity )?.Window.AddFlags( WindowManagerFlags.KeepScreenOn );
        }

        public void UnlockScreen()
        {
            ( (global::Android.App.Activity)App.MainActivity )?.Window.ClearFlags( WindowManagerFlags.KeepScreenOn );
        }

        public string GetAppVersion()
        {
            return $"{AppInfo.VersionString} ({AppInfo.BuildString})";
        }
    }
}
