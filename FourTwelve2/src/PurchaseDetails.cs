using System;
using Plugin.InAppBilling;
using Xamarin.Essentials;

using InAppBilling = Plugin.InAppBilling.CrossInAppBilling;
using System.Timers;
using FourTwelve2.Resources;
using Xamarin.Forms;
using Timer = System.Timers.Timer;

namespace FourTwelve2
{
    public sealed class PurchaseDetails
    {
        public string Id { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public string Payload { get; set; }
        public string State { get; internal set; }
        public string Price { get; internal set; }
        public long MicrosPrice { get; internal set; }
        public string Alias { get; internal set; }
        public bool IsDonate { get; internal set; }
    }

    public class PurchaseFailedEventArgs : EventArgs
    {
        public string Reason { get; internal set; } = null;

        
    }
}
