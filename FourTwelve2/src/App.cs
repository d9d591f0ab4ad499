using System;
using System.Globalization;
using FourTwelve2.Resources;
using Xamarin.Forms;

namespace FourTwelve2
{
    /// <summary>
    /// The application: the language from the saved setting or the device culture, the game page
    /// as main page (the error page when it can't be built or started), and start, sleep and
    /// resume handed on to the page.
    /// </summary>
    public class App : Application
    {
        public static int ApiLevel { get; set; }

        /// <summary>The birth year the age prompt gave; 0 until it was asked.</summary>
        public static int AdYear { get; set; }

        public static int ScreenDpi { get; set; }

        public static float Density { get; set; }

        public static float ScaledDensity { get; set; }

        /// <summary>The Android activity; the shared code can't name Android types.</summary>
        public static object MainActivity { get; set; }

        public App()
        {
            var userSettings = DependencyService.Get<IUserSettings>();
            userSettings.EnsureDefaultValues();
            AppTexts.Culture = new CultureInfo(userSettings.GetSelectedLanguage());

            try
            {
                MainPage = new FourTwelveAndroidPage();
            }
            catch (Exception ex)
            {
                SwallowException(ex);
                MainPage = new ErrorPage();
            }
        }

        protected override async void OnStart()
        {
            try
            {
                if (MainPage is IStandardPage page)
                {
                    await page.OnStart();
                }
            }
            catch (Exception ex)
            {
                SwallowException(ex);
                MainPage = new ErrorPage();
            }
        }

        protected override void OnSleep()
        {
            (MainPage as IStandardPage)?.OnSleep();
        }

        protected override async void OnResume()
        {
            if (MainPage is IStandardPage page)
            {
                await page.OnResume();
            }
        }

        public static void SwallowException(Exception ex)
        {
            ConsoleLog.WriteLine(ex.ToString());
        }
    }
}
