// Stand-in for the Google Mobile Ads SDK (Android.Gms.Ads) as the app calls it: initialization
// completes and calls the listener, banner and interstitial loads succeed with blank ads, and
// showing an interstitial dismisses it. Each prints what it did. Called members only.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Ads.Initialization;
using StandIn;

namespace Android.Gms.Ads.Initialization
{
    public interface IInitializationStatus
    {
    }

    public interface IOnInitializationCompleteListener
    {
        void OnInitializationComplete(IInitializationStatus status);
    }
}

namespace Android.Gms.Ads.Identifier
{
    public class AdvertisingIdClient : Java.Lang.Object
    {
    }
}

namespace Android.Gms.Ads
{
    public class RequestConfiguration : Java.Lang.Object
    {
        public const string MaxAdContentRatingG = "G";
        public const string MaxAdContentRatingPg = "PG";
        public const string MaxAdContentRatingT = "T";
        public const string MaxAdContentRatingMa = "MA";
        public const int TagForChildDirectedTreatmentTrue = 1;
        public const int TagForUnderAgeOfConsentFalse = 0;
        public const int TagForUnderAgeOfConsentTrue = 1;

        public string MaxAdContentRating { get; private set; } = "";
        public int TagForChildDirectedTreatment { get; private set; } = -1;
        public int TagForUnderAgeOfConsent { get; private set; } = -1;

        public Builder ToBuilder() => new Builder(this);

        public class Builder : Java.Lang.Object
        {
            readonly RequestConfiguration _config = new RequestConfiguration();

            public Builder()
            {
            }

            internal Builder(RequestConfiguration from)
            {
                _config.MaxAdContentRating = from.MaxAdContentRating;
                _config.TagForChildDirectedTreatment = from.TagForChildDirectedTreatment;
                _config.TagForUnderAgeOfConsent = from.TagForUnderAgeOfConsent;
            }

            /// <summary>
            /// The ids are ignored, unlike the SDK, which keeps them in the built configuration.
            /// </summary>
            public Builder SetTestDeviceIds(IList<string> ids)
            {
                return this;
            }

            public Builder SetMaxAdContentRating(string rating)
            {
                _config.MaxAdContentRating = rating;
                return this;
            }

            public Builder SetTagForChildDirectedTreatment(int tag)
            {
                _config.TagForChildDirectedTreatment = tag;
                return this;
            }

            public Builder SetTagForUnderAgeOfConsent(int tag)
            {
                _config.TagForUnderAgeOfConsent = tag;
                return this;
            }

            /// <summary>
            /// This returns the builder's own object, so setters called after Build still change
            /// the configuration already built. The SDK builds a separate object.
            /// </summary>
            public RequestConfiguration Build() => _config;
        }
    }

    public static class MobileAds
    {
        sealed class Status : IInitializationStatus
        {
        }

        public static RequestConfiguration RequestConfiguration { get; set; }

        public static void Initialize(Context context, IOnInitializationCompleteListener listener)
        {
            RequestConfiguration config = RequestConfiguration ?? new RequestConfiguration();
            Host.Print($"ads: initialized, max rating {config.MaxAdContentRating}, child-directed {config.TagForChildDirectedTreatment}, under age of consent {config.TagForUnderAgeOfConsent}");
            Host.Post(() => listener.OnInitializationComplete(new Status()));
        }
    }

    public class MobileAdsInitProvider : Java.Lang.Object
    {
    }

    public class AdActivity : Java.Lang.Object
    {
    }

    public class AdRequest : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdError : Java.Lang.Object
    {
    }

    public class LoadAdError : AdError
    {
    }

    public class AdSize : Java.Lang.Object
    {
        public int Width { get; private set; }

        public static AdSize GetCurrentOrientationAnchoredAdaptiveBannerAdSize(Context context, int width) => new AdSize { Width = width };
    }

    public abstract class AdListener : Java.Lang.Object
    {
        public virtual void OnAdLoaded()
        {
        }

        public virtual void OnAdClosed()
        {
        }

        public virtual void OnAdFailedToLoad(LoadAdError error)
        {
        }
    }

    public abstract class FullScreenContentCallback : Java.Lang.Object
    {
        public virtual void OnAdDismissedFullScreenContent()
        {
        }

        public virtual void OnAdFailedToShowFullScreenContent(AdError error)
        {
        }
    }

    /// <summary>A banner: each load succeeds with a blank ad.</summary>
    public class AdView : Android.Views.ViewGroup
    {
        public AdView(Context context)
            : base(context)
        {
        }

        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Every load succeeds and OnAdFailedToLoad is never called, whereas the SDK can fail, for
        /// example when no ad is available.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
            Host.Print($"ads: banner {AdUnitId} loaded (blank, {AdSize?.Width} dp wide)");
            IsLoaded = true;
            Host.Post(() => AdListener?.OnAdLoaded());
        }

        /// <summary>
        /// This does nothing, whereas the SDK pauses processing tied to the ad view.
        /// </summary>
        public void Pause()
        {
        }

        public void Resume()
        {
        }
    }
}

namespace Android.Gms.Ads.Interstitial
{
    public abstract class InterstitialCallback : Java.Lang.Object
    {
        public virtual void OnAdLoaded(InterstitialAd interstitialAd)
        {
        }

        public virtual void OnAdFailedToLoad(LoadAdError error)
        {
        }
    }

    /// <summary>Each load succeeds with a blank ad; showing it dismisses it at once.</summary>
    public class InterstitialAd : Java.Lang.Object
    {
        readonly string _adUnitId;

        InterstitialAd(string adUnitId)
        {
            _adUnitId = adUnitId;
        }

        public FullScreenContentCallback FullScreenContentCallback { get; set; }

        public static void Load(Context context, string adUnitId, AdRequest request, InterstitialCallback callback)
        {
            Host.Print($"ads: interstitial {adUnitId} loaded (blank)");
            Host.Post(() => callback.OnAdLoaded(new InterstitialAd(adUnitId)));
        }

        /// <summary>
        /// Nothing is shown: dismissal is posted at once, whereas the SDK keeps the ad on screen
        /// until the user closes it.
        /// </summary>
        public void Show(Android.App.Activity activity)
        {
            Host.Print($"ads: interstitial {_adUnitId} shown and dismissed");
            FullScreenContentCallback callback = FullScreenContentCallback;
            Host.Post(() => callback?.OnAdDismissedFullScreenContent());
        }
    }
}
