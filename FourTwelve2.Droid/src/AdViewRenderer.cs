/*
 * Android renderer that hosts an AdMob banner AdView for each AdControlView. OnElementChanged
 * builds the AdView once, sized as an anchored adaptive banner for the full screen width, and
 * chooses the ad unit by IsOnMainPage. It loads at once only when the control is off the main
 * page; later loads come from the control's AdRequested event. LoadAdOrText either hides the
 * banner so the control can show its important message, or loads an ad. InnerAdListener reports
 * load results back, and the control state and view visibility follow them. Once the control
 * raises Disconnected or the renderer is disposed, the _disconnected and _disposed flags turn
 * every handler into a no-op.
 */
using System;
using Android.Content;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using Android.Gms.Ads;
using Xamarin.Forms;
using Android.Views;

[assembly: ExportRenderer( typeof( FourTwelve2.AdControlView ), typeof( FourTwelve2.Droid.AdViewRenderer ) )]

namespace FourTwelve2.Droid
{
    public class AdViewRenderer : ViewRenderer<AdControlView, AdView>
    {
        private AdControlView _adControl;
        private bool _disconnected;
        private bool _disposed;

        public AdViewRenderer( Context context )
            :base( context )
        {
        }


        /// <summary>
        /// Disconnect runs first so the control and the AdView drop their handlers. _disposed is
        /// set in finally, so base.Dispose still runs if Disconnect throws, and a second call
        /// returns at once.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( _disposed ) return;

            try
            {
                Disconnect();
            }
            catch( Exception )
            {
                // Swallow exceptions thrown by framework-event
            }
            finally
            {
                _disposed = true;
                base.Dispose( disposing );
            }
        }



        /// <summary>
        /// A null control gets the general banner unit; only a control flagged IsOnMainPage gets
        /// the main-page unit.
        /// </summary>
        private string GetBannerId( AdControlView adControl )
        {
            if( adControl == null || !adControl.IsOnMainPage )
            {
                return "YOUR_BANNER_AD_UNIT_ID";
            }

            return "YOUR_MAIN_PAGE_BANNER_AD_UNIT_ID";
        }

        private AdView CreateNativeAdControl( string bannerId )
        {
            // The banner is as wide as the screen, in dp: 2400 px at density 3 gives 800 dp.
            float adWidthDp = this.Resources.DisplayMetrics.WidthPixels / this.Resources.DisplayMetrics.Density;
            // The width is rounded to the nearest whole dp, for example 392.7 becomes 393, and the
            // SDK chooses the banner height for that width in the current orientation.
            AdSize adSize = AdSize.GetCurrentOrientationAnchoredAdaptiveBannerAdSize( Context, (int)Math.Round( adWidthDp ) );

            LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams( ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent );

            AdView adview = new AdView( Context );
                adview.AdSize = adSize;
                adview.AdUnitId = bannerId;
                adview.LayoutParameters = layoutParams;
                // The listener keeps a reference to this renderer; Unsubscribe(AdView) clears it
                // again.
                adview.AdListener = new InnerAdListener( this );
            return adview;
        }


        protected override void OnElementChanged( ElementChangedEventArgs<AdControlView> e )
        {
            // Returns before calling base, so a disposed renderer ignores element changes
            // completely.
            if( _disposed ) return;

            base.OnElementChanged( e );

            if( e.OldElement != null )
            {
                Unsubscribe( Control );
                Unsubscribe( e.OldElement );
                _adControl = null;
            }

            if( e.NewElement != null )
            {
                _adControl = e.NewElement;

                // The native view is created only when none exists yet, so a replacement element
                // reuses the existing AdView and its original ad unit.
                if( Control == null )
                {
                    string bannerId = GetBannerId( _adControl );

                    AdView adView = CreateNativeAdControl( bannerId );
                    SetNativeControl( adView );

                    SafeSetBackgroundColor( _adControl );

                    // A main-page banner waits for the control's AdRequested event before loading.
                    if (!_adControl.IsOnMainPage)
                    {
                        // do not load ads on the main page
                        LoadAdOrText(adView);
                    }
                }

                // Subscribe runs for every new element after the native view exists, so
                // AdRequested always finds a Control to pass to LoadAdOrText.
                Subscribe( _adControl );
            }
        }


        private void SafeSetBackgroundColor( AdControlView adControl )
        {
            // it might throw an exception if renderer already disposed
            try
            {
                this.SetBackgroundColor( adControl.BackgroundColor.ToAndroid() );
            }
            catch( Exception )
            {
                // Swallow 
            }
        }


        /// <summary>
        /// The important message takes priority. When one is present, the banner is made Invisible
        /// (it keeps its layout space) and the control shows the message. Otherwise the banner is
        /// made visible and an ad is requested. All errors are swallowed.
        /// </summary>
        private void LoadAdOrText( AdView adView )
        {
            if( _disconnected || _disposed ) return;

            try
            {
                if( _adControl != null )
                {
                    if( _adControl.HasImportantMessage() )
                    {
                        if( Control != null && Control.Visibility != ViewStates.Invisible )
                        {
                            Control.Visibility = ViewStates.Invisible;
                        }

                        _adControl.ShowImportantMessage();
                    }
                    else
                    {
                        if( Control != null && Control.Visibility != ViewStates.Visible )
                        {
                            Control.Visibility = ViewStates.Visible;
                        }

                        LoadAdIntern( adView );
                    }
                }
            }
            // it might throw an exception if renderer already disposed
            catch( Exception )
            {
                // Swallow 
            }
        }


        /// <summary>
        /// When the SDK has not finished initializing, this returns without a request and does not
        /// retry; the next AdRequested tries again.
        /// </summary>
        private void LoadAdIntern( AdView adView )
        {
            if( _disconnected || _disposed ) return;
            if( adView == null ) return;

            try
            {
                IAdsService adsService = Xamarin.Forms.DependencyService.Get<IAdsService>( DependencyFetchTarget.GlobalInstance );
                if( !adsService.HasInitCompleted() ) return;

                AdRequest adRequest = new AdRequest.Builder().Build();

                adView.LoadAd( adRequest );
            }
            // it might throw an exception if renderer already disposed
            catch( Exception )
            {
                // Swallow 
            }
        }


        private void Subscribe( AdControlView adControl )
        {
            // After a disconnect the handlers are not attached again, even if a new element
            // arrives.
            if( _disconnected || _disposed ) return;

            if( adControl != null )
            {
                adControl.AdRequested += OnAdControl_AdRequested;
                adControl.AdPaused += OnAdControl_AdPaused;

                adControl.Disconnected += OnAdControl_Disconnected;
            }
        }

        private void Unsubscribe( AdControlView adControl )
        {
            if( adControl != null )
            {
                adControl.AdRequested -= OnAdControl_AdRequested;
                adControl.AdPaused -= OnAdControl_AdPaused;

                adControl.Disconnected -= OnAdControl_Disconnected;
            }
        }

        /// <summary>
        /// With the listener cleared, load results for this AdView no longer reach the renderer.
        /// </summary>
        private void Unsubscribe( AdView adView )
        {
            if( adView != null )
            {
                adView.AdListener = null; // listener.Dispose() unnecessary
            }
        }


        private void OnAdControl_Disconnected( object sender, EventArgs e )
        {
            Disconnect();
        }


        /// <summary>
        /// Runs at most once: it returns if the renderer is already disposed or disconnected, and
        /// sets _disconnected in finally even when unsubscribing throws. It is reached from Dispose
        /// and from the control's Disconnected event.
        /// </summary>
        private void Disconnect()
        {
            if( _disposed ) return;
            if( _disconnected ) return;

            try
            {
                Unsubscribe( Control );
                Unsubscribe( _adControl );
                _adControl = null;
            }
            finally
            {
                _disconnected = true;
            }
        }


        private void OnAdControl_AdRequested( object sender, EventArgs e )
        {
            if( _disconnected || _disposed ) return;

            LoadAdOrText( Control );
        }


        /// <summary>
        /// true pauses the AdView and false resumes it; nothing happens when there is no native
        /// view yet.
        /// </summary>
        private void OnAdControl_AdPaused( object sender, bool paused )
        {
            if( _disconnected || _disposed ) return;

            try
            {
                if( Control != null )
                {
                    if( paused )
                    {
                        Control.Pause();
                    }
                    else
                    {
                        Control.Resume();
                    }
                }
            }
            // it might throw an exception if renderer already disposed
            catch( Exception )
            {
                // Swallow 
            }
        }




        /// <summary>
        /// Reports the failure to the control and hides the banner, keeping its space in the
        /// layout.
        /// </summary>
        private void OnFailedToReceive()
        {
            if( _disconnected || _disposed ) return;
         
            try
            {
                _adControl?.SetFailed();

                if( Control != null )
                {
                    Control.Visibility = ViewStates.Invisible;
                }
            }
            // it might throw an exception if renderer already disposed
            catch( Exception )
            {
                // Swallow 
            }
        }

        private void OnScreenDismissed()
        {
        }


        /// <summary>
        /// Mirror of OnFailedToReceive: it tells the control the ad arrived and makes the banner
        /// visible.
        /// </summary>
        private void OnAdReceived()
        {
            if( _disconnected || _disposed ) return;

            try
            {
                _adControl?.SetReceived();

                if( Control != null )
                {
                    Control.Visibility = ViewStates.Visible;
                }
            }
            // it might throw an exception if renderer already disposed
            catch( Exception )
            {
                // Swallow 
            }
        }

        /// <summary>
        /// Forwards the SDK's loaded, failed and closed callbacks to the owning renderer. Closed
        /// reaches OnScreenDismissed, which does nothing.
        /// </summary>
        private sealed class InnerAdListener : AdListener
        {
            private AdViewRenderer _owner;

            public InnerAdListener( AdViewRenderer owner )
            {
                _owner = owner;
            }

            public override void OnAdLoaded()
            {
                _owner.OnAdReceived();
            }

            public override void OnAdFailedToLoad( LoadAdError p0 )
            {
                _owner.OnFailedToReceive();
            }

            public override void OnAdClosed()
            {
                _owner.OnScreenDismissed();
            }
        }
    }
}
