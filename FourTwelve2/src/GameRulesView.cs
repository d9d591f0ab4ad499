/*
 * Renders the game instructions for the current UI language as one formatted label inside a dark
 * scroll view. UpdateText fetches text blocks for a two-letter language code and turns each body
 * or title block into a styled span. It remembers the code it built for, so repeat calls skip the
 * rebuild. RenewAppearance clears that memory to force a rebuild. Span colors come from fixed
 * fields, chosen per block in SetColor.
 */
using System;
using FourTwelve2.Resources;
using Xamarin.Forms;

namespace FourTwelve2
{
    public class GameRulesView : ContentView
    {
        private readonly ScrollView _scrollView;
        private readonly Label _label;
        /// <summary>
        /// Two-letter code the current text was built for; null means nothing has been built yet or
        /// a rebuild is forced.
        /// </summary>
        private string? _buildForCulture;
        private readonly double _sizeTitle;
        /// <summary>
        /// Line height multiplier applied only to body spans; title spans keep the default line
        /// height.
        /// </summary>
        private const double _lineH = 1.3;
        private readonly Color _titleColor;
        private readonly Color _bodyColor;
        private readonly Color _emphasizeColor;

        public GameRulesView()
        {
            _sizeTitle = Device.GetNamedSize(NamedSize.Large, typeof(Label));

            _titleColor = Color.Coral;
            _bodyColor = Color.White;
            _emphasizeColor = Color.LightCoral;

            _label = new Label()
            {
                TextColor = Color.White,
                Margin = new Thickness(10)
            };

            _scrollView = new ScrollView
            {
                Content = _label,
                BackgroundColor = Color.FromHex("#333") ,
                Padding = new Thickness(0)
            };

            Content = _scrollView;
        }

        public void RenewAppearance()
        {
            _buildForCulture = null;
            UpdateText();
        }

        public void UpdateText()
        {
            // Runs before the cache check, so the view returns to the top on every call, even when
            // the existing text is reused; the task is not awaited.
            _ = _scrollView.ScrollToAsync(0, 0, false);

            // A null culture falls back to "de", so an unset culture builds the German text.
            var culture = AppTexts.Culture?.TwoLetterISOLanguageName ?? "de";

            if (_buildForCulture != null && _buildForCulture == culture)
            {
                return;
            }

            var texts = GameInstructions.GetInstructions(culture);

            var fs = new FormattedString();

            foreach (var block in texts)
            {
                // Blocks of any other type are dropped and produce no span.
                switch (block.BlockType)
                {
                    case BlockType.Body:
                        AddBody(fs, block);
                        break;
                    case BlockType.Title:
                        AddTitle(fs, block);
                        break;
                }
            }

            _label.FormattedText = fs;
            _buildForCulture = culture;
        }

        private void AddBody(FormattedString fs, TextBlock block)
        {
            var span = new Span()
            {
                LineHeight = _lineH,
                Text = block.Text,
                FontAttributes = block.FontAttributes
            };

            SetColor(span, block);

            fs.Spans.Add(span);
        }

        private void AddTitle(FormattedString fs, TextBlock block)
        {
            var span = new Span()
            {
                Text = block.Text,
                FontSize = _sizeTitle
            };

            SetColor(span, block);

            fs.Spans.Add(span);
        }

        private void SetColor(Span span, TextBlock block)
        {
            // ColorCode.Default resolves by block type: a body block gets the body color and a
            // title block gets the title color. Any other value leaves the span's own color unset.
            switch (block.Color)
            {
                case ColorCode.Default when block.BlockType == BlockType.Body:
                case ColorCode.Body:
                    span.TextColor = _bodyColor;
                    break;
                case ColorCode.Default when block.BlockType == BlockType.Title:
                case ColorCode.Title:
                    span.TextColor = _titleColor;
                    break;
                case ColorCode.Emphasize:
                    span.TextColor = _emphasizeColor;
                    break;
            }
        }
    }
}
