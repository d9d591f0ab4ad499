/*
 * Wraps one Google Mobile Ads interstitial for the shared Xamarin.Forms code, which reaches it
 * through DependencyService. A reused InterstitialCallbackInherit holds the loaded ad. PrepareAd,
 * a ShowAd call with no ad ready, or a closed ad asks NextAd to load the next one, but only after
 * IAdsService reports that initialization has finished. Load, close and failure callbacks come
 * back through OnAdLoaded, OnAdClosed and OnAdFailed, which raise the public events on the thread
 * pool. Two flags are shared: _cantPresentAd makes every later ShowAd return false, and
 * _calledShowAd decides whether a failure is reported through AdFailed.
 */
using System;
using System.Threading.Tasks;
using Android.Gms.Ads;
using Android.Gms.Ads.Interstitial;
using Android.Runtime;
using Xamarin.Forms;
using InterstitialAd = Android.Gms.Ads.Interstitial.InterstitialAd;

[assembly: Dependency( typeof( FourTwelve2.Droid.AdInterstitial ) )]

namespace FourTwelve2.Droid
{
    /// <summary>
    /// Events are raised on the thread pool, so handlers run asynchronously and not on the calling
    /// thread.
    /// </summary>
    [Preserve( AllMembers = true )]
    public class AdInterstitial : IAdInterstitial
    {
        public event EventHandler AdFailed;
        public event EventHandler AdSucceeded;
        public event EventHandler AdDismissed;


        /// <summary>
        /// Set by any load failure or caught exception; no code in this class clears it, so after
        /// one failure ShowAd keeps returning false.
        /// </summary>
        private bool _cantPresentAd;
        /// <summary>
        /// Set on the first ShowAd and never reset, so load failures before that call stay silent
        /// and all later ones raise AdFailed.
        /// </summary>
        private bool _calledShowAd;

        // Constructor used by resolver (forms)
        public AdInterstitial( int dummy )
        {
        }

        public AdInterstitial()
        {
            InitializeAd();
        }


        private static string GetAdUnitId()
        {
            return "YOUR_INTERSTITIAL_AD_UNIT_ID";
        }

        private InterstitialCallbackInherit _interstitialCallback;

        private void InitializeAd()
        {
            try
            {
                _interstitialCallback = new InterstitialCallbackInherit()
                {
                    Loaded = OnAdLoaded,
                    Closed = OnAdClosed,
                    Failed = OnAdFailed
                };
            }
            catch
            {
                _cantPresentAd = true; // catch InterstitialAdUnav...
            }
        }

        /// <summary>
        /// Returns without loading when the SDK has not finished initializing, so a PrepareAd made
        /// too early has no effect and must be repeated. Renew drops the previous ad, so IsLoaded
        /// stays false until the new load callback arrives.
        /// </summary>
        private void NextAd() // only if Ads are initialized
        {
            try
            {
                IAdsService adsService = Xamarin.Forms.DependencyService.Get<IAdsService>( DependencyFetchTarget.GlobalInstance );
                if( !adsService.HasInitCompleted() ) return;

                AdRequest adRequest = new AdRequest.Builder().Build();
                string adUnitId = GetAdUnitId();

                InterstitialAd.Load( global::Android.App.Application.Context, adUnitId, adRequest, _interstitialCallback.Renew() );
            }
            catch
            {
                _cantPresentAd = true; // catch InterstitialAdUnav...
            }
        }


        private void OnAdFailed()
        {
            _cantPresentAd = true;
            if( _calledShowAd )
            {
                Task.Run( () => AdFailed?.Invoke( this, EventArgs.Empty ) ); // Async
            }
        }

        private void OnAdClosed()
        {
            // The next ad starts loading before listeners hear of the dismissal, so it may be
            // ready by the time they call ShowAd again.
            NextAd();
            Task.Run( () => AdDismissed?.Invoke( this, EventArgs.Empty ) ); // Async
        }

        private void OnAdLoaded()
        {
            Task.Run( () => AdSucceeded?.Invoke( this, EventArgs.Empty ) ); // Async
        }

        private void Interstitial_ScreenDismissed( object sender, EventArgs e )
        {
            Task.Run( () => AdDismissed?.Invoke( this, EventArgs.Empty ) ); // Async
        }


        /// <summary>
        /// Returns true only when a loaded ad was handed to the SDK to show. Otherwise it starts a
        /// load and returns false, so a caller can retry later.
        /// </summary>
        public bool ShowAd()
        {
            try
            {
                _calledShowAd = true;

                if( _cantPresentAd ) return false;

                if( _interstitialCallback.IsLoaded )
                {
                    _interstitialCallback.Show( (global::Android.App.Activity)App.MainActivity );
                    return true;
                }

                // Ad was not ready to show.
                NextAd();
            }
            catch
            {
                _cantPresentAd = true; // catch InterstitialAdUnav...
            }
            return false;
        }

        public void PrepareAd()
        {
            NextAd();
        }
    }
}
