using System;
using Xamarin.Forms;

namespace FourTwelve2
{
    /// <summary>
    /// The banner's place: AdViewRenderer shows the ad in it. Where no ad is shown, because none
    /// came or an important message is due, the message banner shows instead.
    /// </summary>
    public class AdControlView : ContentView
    {
        private readonly MessageBanner _messageBanner;

        public AdControlView(MessageBanner messageBanner)
        {
            _messageBanner = messageBanner;
        }

        public bool IsOnMainPage { get; set; }

        public event EventHandler AdRequested;

        public event EventHandler<bool> AdPaused;

        public event EventHandler Disconnected;

        public void NextAd()
        {
            AdRequested?.Invoke(this, EventArgs.Empty);
        }

        public void Disconnect()
        {
            Disconnected?.Invoke(this, EventArgs.Empty);
        }

        public bool HasImportantMessage()
        {
            return _messageBanner.HasImportantMessage();
        }

        public void ShowImportantMessage()
        {
            _messageBanner.ShowMessage();
            Content = _messageBanner;
        }

        public void SetFailed()
        {
            ShowImportantMessage();
        }

        public void SetReceived()
        {
            Content = null;
        }
    }
}
