using FourTwelve2.Resources;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace FourTwelve2
{
    internal sealed class ProductCellView : ContentView
    {
        private AnimatedPriceView _priceView;
        private View _buyBoxView;
        private Image _image;
        private Label _descriptionLabel;

        private Label _buyOkLabel;
        private Frame _buyOkFrame;

        private ActivityIndicator _isBusyIndicator;

        private const double _labelLarge = 20d;
        private const double _buttonLarge = 20d;

        private const double _labelCaption = 12d;
        private const double _labelDescription = 17d;

        private Product CurrentProduct { get; set; } = null;

        public ProductCellView()
        {
        }

        private View CreateContent(Product product)
        {
            // A recycled cell keeps none of the last product's views.
            _image = null; _descriptionLabel = null;
            _isBusyIndicator = null; _buyBoxView = null; _priceView = null;
            var grid =
                new Grid
                {
                    MinimumWidthRequest = 500,
                    WidthRequest = 500,
                    BackgroundColor = Color.FromRgb(255, 200, 0),

                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) }
                    },

                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(90, GridUnitType.Absolute) }
                    },
                };

            var effectFrame =
                new Frame
                {
                    BorderColor = Color.Transparent,
                    BackgroundColor = Color.LightGray,
                    MinimumWidthRequest = 350,
                    WidthRequest = 350,
                    Padding = 0,
                    CornerRadius = 20
                };

            effectFrame.SizeChanged += EffectFrame_SizeChanged;

            var showContent = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) }
                },
            };

            var tapImageBtn = new Command(ToggleProductInfo);
            var gestureToggleInfo = new TapGestureRecognizer { Command = tapImageBtn };

            var fillRect = new BoxView
            {
                BackgroundColor = Color.White,
                CornerRadius = 20,
                Margin = new Thickness(3, 3, 3, 0)
            };

            showContent.Children.Add(fillRect);

            if (!string.IsNullOrEmpty(product?.ImageFile))
            {
                _image = new Image
                {
                    Source = ImageSource.FromFile(product.ImageFile),
                    Margin = new Thickness(10),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                Grid.SetRowSpan(_image, 2);
                showContent.Children.Add(_image);
            }


            if (product?.IsDonate == true)
            {
                var text = new Span
                {
                    Text = product.Description,
                    FontSize = _labelDescription,
                    TextColor = Color.Black
                };
                var end = new Span
                {
                    Text = "\n",
                    FontSize = _labelDescription
                };
                var endofMessage = new Span
                {
                    Text = AppTexts.Merci,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = _labelDescription,
                    TextColor = Color.Black
                };

                var formatted = new FormattedString
                {
                    Spans = { text, end, endofMessage }
                };

                var descLabel = new Label
                {
                    Margin = new Thickness(6),
                    FormattedText = formatted,
                    LineBreakMode = LineBreakMode.WordWrap,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = _labelDescription,
                    TextColor = Color.Black
                };

                var scrollV = new ScrollView
                {
                    Content =  descLabel
                };

                showContent.Children.Add(scrollV, 0, 1);
            }
            else if (!string.IsNullOrEmpty(product?.Description))
            {
                var label = new Label
                {
                    Margin = new Thickness(6),
                    Text = product.Description,
                    LineBreakMode = LineBreakMode.WordWrap,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = _labelDescription,
                    TextColor = Color.Black
                };

                var scrollV = new ScrollView
                {
                    Content = label
                };

                if (_image != null)
                {
                    var buttonInfo = new Label
                    {
                        Text = "ℹ",
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(1, 3, _labelCaption, 0),
                        FontSize = 24
                    };
                    showContent.Children.Add(buttonInfo);
                    label.Opacity = 0;
                    buttonInfo.GestureRecognizers.Add(gestureToggleInfo);
                    fillRect.GestureRecognizers.Add(gestureToggleInfo);
                }

                showContent.Children.Add(scrollV, 0, 1);
                _descriptionLabel = label;
            }

            var nameShadowLabel = new Label
            {
                Opacity = 0.25,
                Margin = new Thickness(13, 12, 0, 0),
                Text = product?.Name,
                FontFamily = Globals.DefaultFont,
                FontSize = _labelLarge,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start
            };
            showContent.Children.Add(nameShadowLabel);

            var nameHighlightLabel = new Label
            {
                TextColor = Color.White,
                Margin = new Thickness(5, 7, 0, 0),
                Text = product?.Name,
                FontFamily = Globals.DefaultFont,
                FontSize = _labelLarge,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start
            };
            showContent.Children.Add(nameHighlightLabel);

            var nameLabel = new Label
            {
                Margin = new Thickness(4, 6, 0, 0),
                TextColor = Color.Black,
                Text = product?.Name,
                FontFamily = Globals.DefaultFont,
                FontSize = _labelLarge,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start
            };

            nameLabel.GestureRecognizers.Add(gestureToggleInfo);

            showContent.Children.Add(nameLabel);

            effectFrame.Content = showContent;
            grid.Children.Add(effectFrame, 1, 1);

            _buyOkLabel = new Label
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                Text = (product?.IsPurchasePending ?? true) ? "🔄" : "✅",
                FontSize = _buttonLarge,
                Margin = new Thickness(0, 0, 0, 6),
                IsVisible = false,
                TextColor = Color.Black,
                BackgroundColor = Color.White,
                Padding = new Thickness(3, 1)
            };
            _buyOkFrame = new Frame { CornerRadius = 20, Content = _buyOkLabel, BackgroundColor = Color.White, BorderColor = Color.White, VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(3, 0, 3, 3), Padding = 0, HasShadow = false, IsVisible = false, Opacity = 0.8 };

            showContent.Children.Add(_buyOkFrame, 0, 1);

            if (product?.CanBuy ?? false)
            {
                _isBusyIndicator = new ActivityIndicator
                {
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(3, 0, 3, 6),
                    Color = Color.Black
                };
                showContent.Children.Add(_isBusyIndicator, 0, 1);
                var buyButton = new Button
                {
                    Text = product.IsDonate? AppTexts.DonateVerb : AppTexts.BuyVerb,
                    FontFamily = Globals.DefaultFont,
                    TextColor = Color.Blue,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = _buttonLarge,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    BackgroundColor = Color.White,
                    Opacity = 0.8,
                    CornerRadius = 20,
                    Margin = new Thickness(3, 0, 3, 3)


                };
                buyButton.Command = product?.BuyCommand;
                buyButton.CommandParameter = product;
                _buyBoxView = buyButton;

                showContent.Children.Add(buyButton, 0, 1);


                var tapCommandProductInfo = new Command(() =>
                {
                    TogglePriceAnimation();
                });
                var tapGRProductInfo = new TapGestureRecognizer { Command = tapCommandProductInfo };
                showContent.GestureRecognizers.Add(tapGRProductInfo);
                effectFrame.GestureRecognizers.Add(tapGRProductInfo);



                _priceView = new AnimatedPriceView(product?.Price)
                {
                    InputTransparent = true
                };

                Grid.SetRow(_priceView, 1);
                Grid.SetRowSpan(_priceView, 2);
                Grid.SetColumnSpan(_priceView, 2);
                Grid.SetColumn(_priceView, 1);

                grid.Children.Add(_priceView);
            }
            else if (product != null)
            {
                _buyOkLabel.IsVisible = true;
                if (_buyOkFrame != null) _buyOkFrame.IsVisible = true;
            }



            return grid;
        }

        /// <summary>
        /// Swaps the description and the image.
        /// </summary>
        private void ToggleProductInfo(object obj)
        {
            if (_descriptionLabel != null && _image != null)
            {
                if (Math.Abs(_descriptionLabel.Opacity) < 0.01)
                {
                    _descriptionLabel.FadeTo(1, 250, Easing.CubicIn);

                    _image.FadeTo(0, 250, Easing.CubicOut);

                }
                else
                {

                    _image.FadeTo(1, 250, Easing.CubicIn);
                    _descriptionLabel.FadeTo(0, 250, Easing.CubicOut);

                }
            }
        }

        protected override void OnBindingContextChanged()
        {
            var oldProduct = CurrentProduct;

            if (oldProduct != null)
            {
                UnhookHandlers(oldProduct);
            }

            var product = this.BindingContext as Product;
            CurrentProduct = product;
            this.Content = this.CreateContent(product);


            if (product != null)
                HookHandlers(product);

        }


        private void HookHandlers(Product product)
        {
            product.PropertyChanged += OnProductPropertyChanged;

            _priceView?.StartAnimation();


        }

        private void UnhookHandlers(Product product)
        {
            _priceView?.StopAnimation();

            product.PropertyChanged -= OnProductPropertyChanged;
        }

        private void OnProductPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Product product = (Product)sender;

            if (e.PropertyName == nameof(Product.IsBusy))
            {
                this.ToggleIsBusy(product);
            }
        }

        private void ToggleIsBusy(Product product)
        {
            if (_isBusyIndicator != null)
            {
                bool isBusy = product.IsBusy;

                _isBusyIndicator.IsRunning = isBusy;
                _buyBoxView.IsVisible = !isBusy && product.CanBuy;
                _priceView.IsVisible = _buyBoxView.IsVisible;

                if (isBusy)
                    _priceView.StopAnimation();

                _buyOkLabel.IsVisible = product != null
                    && !isBusy
                    && !_buyOkLabel.IsVisible
                    && product.CanBuy == false;
                if (_buyOkFrame != null) _buyOkFrame.IsVisible = _buyOkLabel.IsVisible;
            }
        }

        void EffectFrame_SizeChanged(object sender, EventArgs e)
        {
            if (_priceView != null)
            {
                var f = (Frame)sender;

                var y = f.Height - _buyBoxView.Height / 2 - 10;

                var x = (f.Width - 20);


                _priceView.SetTranslation(x, y);
            }
        }

        private void TogglePriceAnimation()
        {


            _priceView.ToggleAnimationAsync().ConfigureAwait(false);
        }

        private void OnPriceTapped()
        {
            TogglePriceAnimation();
        }
    }
}
