/*
 * Holds one store product's data and display flags for binding. Only IsBusy notifies bound views
 * of a change; the other properties are plain auto-properties and report nothing when set.
 */
using System.Windows.Input;
using MvvmHelpers;

namespace FourTwelve2
{
    /// <summary>
    /// A product of the products page. IsBusy is raised while a purchase runs.
    /// </summary>
    public sealed class Product : ObservableObject
    {
        private bool _isBusy;

        public string Id { get; set; }

        public string Alias { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string ImageFile { get; set; }

        public string Price { get; set; }

        public long MicrosPrice { get; set; }

        public bool CanBuy { get; set; }

        public bool IsNoMoreAvailable { get; set; }

        public bool IsDonate { get; set; }

        public bool IsPurchasePending { get; set; }

        public PurchaseDetails PurchaseDetails { get; set; }

        public ICommand BuyCommand { get; set; }

        public bool IsBusy
        {
            get => _isBusy;
            // SetProperty stores the value and raises PropertyChanged only when it differs from
            // the current one.
            set => SetProperty(ref _isBusy, value);
        }
    }
}
