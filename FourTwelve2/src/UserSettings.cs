using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: Dependency(typeof(FourTwelve2.UserSettings))]

namespace FourTwelve2
{
    /// <summary>
    /// The user's settings and what the statistics server last said, kept in the application's
    /// properties. The language defaults to the device culture (see Languages.GetFallbackCulture).
    /// </summary>
    public sealed class UserSettings : IUserSettings
    {
        private const int DefaultSendInterval = 3;

        private static T Get<T>(string key, T defaultValue)
        {
            return Application.Current.Properties.TryGetValue(key, out object value) && value is T typed ? typed : defaultValue;
        }

        private static void Set(string key, object value)
        {
            Application.Current.Properties[key] = value;
            _ = Application.Current.SavePropertiesAsync();
        }

        /// <summary>Every setting has its default in its getter; only the user id is made once.</summary>
        public void EnsureDefaultValues()
        {
            EnsureUserId();
        }

        public string GetSelectedLanguage() => Get("Language", Languages.GetFallbackCulture(CultureInfo.CurrentUICulture.Name));

        public void SaveSelectedLanguage(string culture) => Set("Language", culture);

        public bool GetIsDisabledUndo() => Get("DisabledUndo", false);

        public void SetIsDisabledUndo(bool disabled) => Set("DisabledUndo", disabled);

        public bool GetSoundsEnabled() => Get("SoundsEnabled", true);

        public void SetSoundsEnabled(bool enabled) => Set("SoundsEnabled", enabled);

        public bool GetIsDarkStyleEnabled() => Get("DarkStyle", true);

        public void SetIsDarkStyleEnabled(bool enabled) => Set("DarkStyle", enabled);

        public bool GetCrossStyleEnabled() => Get("CrossStyle", true);

        public void SetCrossStyleEnabled(bool enabled) => Set("CrossStyle", enabled);

        public bool GetAccessibilityEnabled() => Get("Accessibility", false);

        public void SetAccessibilityEnabled(bool enabled) => Set("Accessibility", enabled);

        public int GetFontSizePercent() => Get("FontSizePercent", 100);

        public void SetFontSizePercent(int percent) => Set("FontSizePercent", percent);

        /// <summary>The number of counted games after which statistics are sent.</summary>
        public int GetSendInterval() => Get("SendInterval", DefaultSendInterval);

        public void SetSendInterval(int sendInterval) => Set("SendInterval", sendInterval);

        public int GetServerMsgId() => Get("ServerMsgId", 0);

        public void SetServerMsgId(int msgId) => Set("ServerMsgId", msgId);

        public string GetServerMsg() => Get<string>("ServerMsg", null);

        public void SetServerMsg(string msg) => Set("ServerMsg", msg);

        /// <summary>Whether the next ad between games is an interstitial rather than the donation
        /// page.</summary>
        public bool GetIsShowingInterstitial() => Get("ShowingInterstitial", true);

        public void SetIsShowingInterstitial(bool enabled) => Set("ShowingInterstitial", enabled);

        /// <summary>Whether purchases are restored from the store at the next start, as on a
        /// first start.</summary>
        public bool GetRestorePurchases() => Get("RestorePurchases", true);

        public void SetRestorePurchases(bool enabled) => Set("RestorePurchases", enabled);

        /// <summary>Ads that a user who bought something still wants to see.</summary>
        public bool GetIsVoluntaryAdsEnabled() => Get("VoluntaryAds", false);

        public void SetIsVoluntaryAdsEnabled(bool enabled) => Set("VoluntaryAds", enabled);

        public string EnsureUserId()
        {
            var userId = Get<string>("UserId", null);
            if (string.IsNullOrEmpty(userId))
            {
                userId = Guid.NewGuid().ToString("N");
                Set("UserId", userId);
            }
            return userId;
        }

        /// <summary>True once for each app version.</summary>
        public bool ShowWhatsNew()
        {
            var version = DependencyService.Get<IDeviceService>()?.GetAppVersion();
            if (Get<string>("WhatsNewVersion", null) == version)
            {
                return false;
            }
            Set("WhatsNewVersion", version);
            return true;
        }

        /// <summary>Android has no in-app review sheet; the game page opens the store page.</summary>
        public void AskForReview()
        {
        }

        /// <summary>Android keeps the app's settings in the app; the game page opens them.</summary>
        public Task OpenSettingsAsync() => Task.CompletedTask;
    }
}
