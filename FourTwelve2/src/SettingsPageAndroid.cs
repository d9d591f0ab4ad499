/*
 * Builds a Xamarin.Forms settings page in code. A fixed title row holds a back label that pops the
 * modal page, and below it a scrollable grid holds a language picker, five switches, a font-size
 * picker and a tappable app-info line. OnAppearing loads the stored values from IUserSettings into
 * the controls, and the _inOnAppearing flag makes the change handlers ignore those loads, so
 * loading never writes settings back. After that, each switch toggle or font-size choice is saved
 * through IUserSettings and the page is restyled in place. A language choice switches
 * AppTexts.Culture and relabels the controls. Choosing a language and closing the page both send
 * the selected language name through MessagingCenter.
 */
using FourTwelve2.Resources;
using MvvmHelpers.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FourTwelve2
{
	public class SettingsPageAndroid : ContentPage
	{
		private Label _appInfoLabel;
		/// <summary>
		/// Counts taps on the app-info label; when it reaches 7 the label is rebuilt with the full
		/// user id.
		/// </summary>
		private int _tappedInfoCount;

		private Grid PageGrid { get; set; }
		private Grid SettingsGrid { get; set; }
		private ScrollView ScrollV { get; set; }
		private Picker LangPicker { get; set; }
		private Switch DarkStyleSwitch { get; set; }
		private Switch UndoEnabledSwitch { get; set; }
		private Switch CrossesSwitch { get; set; }
		private Switch AccessibilitySwitch { get; set; }
		private Switch SoundEffectsSwitch { get; set; }
		private Label TitleLbl { get; set; }
		private Label BackLbl { get; set; }
		private Label LangLbl { get; set; }
		private Label DarkStyleLbl { get; set; }
		private Label CrossesLbl { get; set; }
		private Label UndoLbl { get; set; }
		private Label AccessibilityLbl { get; set; }
		private Label SoundEffectsLbl { get; set; }
		private Label FontSizeLbl { get; set; }
		private Picker FontSizePicker { get; set; }
		private Slider FontSizeSlid { get; set; }
		private FBColors FbColors { get; set; }
		private FontSizes FontSizes { get; set; }

		private string[] FontSizePercents = new string[] { "25%", "50%", "75%", "100%", "125%", "150%", "175%" };
		/// <summary>
		/// Parallel to FontSizePercents: a picker index maps to the same position here, so both
		/// lists must keep the same order and length.
		/// </summary>
		private List<int> FontSizePercentInts = new List<int>() { 25,    50,    75,   100,    125,    150,    175 };

		/// <summary>
		/// The colors must be stored before CreateContent runs, because building the controls reads
		/// FbColors for backgrounds and text colors.
		/// </summary>
		public SettingsPageAndroid(FBColors fbColors, FontSizes fontSizes)
		{
			FbColors = fbColors;
			FontSizes = fontSizes;

			Content = CreateContent();
		}

		/// <summary>
		/// Builds a two-row outer grid. The title and back labels share the Auto-height first row,
		/// and the back label is aligned to Start so it sits over the title's left edge. The
		/// settings scroll view fills the second row.
		/// </summary>
		private View CreateContent()
		{
			int rowCount = 0;

			Grid grid = PageGrid = new Grid()
			{
				BackgroundColor = FbColors.Background,
				Padding = new Thickness(0),
				RowSpacing = 0,
				ColumnSpacing = 0
			};

			grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto), });
			grid.RowDefinitions.Add(new RowDefinition() { });

			// Get the native size for the Label style named "Title"
			var smallFontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label));
			var boxSize = Math.Min(Device.GetNamedSize(NamedSize.Medium, typeof(Label)), smallFontSize);

			var Gray = Color.DimGray;
			var colorBlue = GameColors.GetColor(GameColor.Blue);

			Label titleLabel = TitleLbl = new Label
			{
				Text = $"{ AppTexts.SettingsMenu } Four Twelve",
				FontFamily = Globals.DefaultFont,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = smallFontSize,
				BackgroundColor = GameColors.GetColor(GameColor.Blue),
				TextColor = Color.White,
				Padding = new Thickness(10, 6, 10, 10)
			};

			Label backLabel = BackLbl = new Label
			{
				Text = "<",
				HorizontalOptions = LayoutOptions.Start,
				FontSize = smallFontSize,
				FontFamily = Globals.DefaultFont,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				BackgroundColor = titleLabel.BackgroundColor,
				TextColor = Color.White,
				Padding = new Thickness(20, 6, 20, 10)
			};

			var tapGestureBackRecognizer = new TapGestureRecognizer();
			// Tapping "<" runs CloseSettings through an AsyncCommand.
			tapGestureBackRecognizer.Command = new AsyncCommand(CloseSettings);
			backLabel.GestureRecognizers.Add(tapGestureBackRecognizer);

			grid.Children.Add(titleLabel, 0, rowCount);
			grid.Children.Add(backLabel, 0, rowCount);

			rowCount++;

			ScrollView sv = ScrollV = new ScrollView
			{
				BackgroundColor = FbColors.Background,
				Content = CreateSettingsContent()
			};

			// Columns 0 to 1 and rows 1 to 2 select exactly the second row of the single column.
			grid.Children.Add(sv, 0, 1, 1, 2);

			return grid;
		}

		/// <summary>
		/// Creates one row per setting, with the control in column 1 and its text label in column
		/// 3. The 5-unit absolute columns act as gaps between the star-sized columns. Eight rows
		/// are defined and seven are filled, and the app-info row spans columns 0 to 3.
		/// </summary>
		private View CreateSettingsContent()
		{
			Grid grid = SettingsGrid = new Grid()
			{
				BackgroundColor = FbColors.Background,
				Padding = new Thickness(0),
				RowSpacing = 0,
				ColumnSpacing = 0
			};

			grid.RowDefinitions.Add(new RowDefinition() { });
			grid.RowDefinitions.Add(new RowDefinition() { });
			grid.RowDefinitions.Add(new RowDefinition() { });
			grid.RowDefinitions.Add(new RowDefinition() { });
			grid.RowDefinitions.Add(new RowDefinition() { });
			grid.RowDefinitions.Add(new RowDefinition() { });
			grid.RowDefinitions.Add(new RowDefinition() { });
			grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star), });
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.8, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Absolute) });
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Absolute) });
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });

			var Gray = Color.DimGray;
			var colorBlue = GameColors.GetColor(GameColor.Blue);

			// Get the native size for the Label style named "Title"
			var smallFontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label));
			// The base text size is the smaller of the platform's Medium and Title label sizes,
			// and pickers use 80% of it. RenewFontSizes later recomputes it from the same named
			// sizes.
			var boxSize = Math.Min(Device.GetNamedSize(NamedSize.Medium, typeof(Label)), smallFontSize);

			int rowCount = 0;
			{
				var lblLang = LangLbl = new Label();
				FillLabel(lblLang, AppTexts.Language, boxSize);
				grid.Children.Add(lblLang, 3, rowCount);

				var pickerLang = LangPicker = new Picker();
				// The handler is attached before any items exist, so the items and selection set
				// in OnAppearing raise it; that is why it checks _inOnAppearing.
				pickerLang.SelectedIndexChanged += LangPicker_SelectedIndexChanged;
				pickerLang.VerticalOptions = LayoutOptions.Center;
				pickerLang.FontFamily = Globals.DefaultFont;
				pickerLang.TextColor = FbColors.Foreground;
				pickerLang.FontSize = boxSize * 0.8;
				pickerLang.BackgroundColor = FbColors.Background;

				grid.Children.Add(pickerLang, 1, rowCount);

				rowCount++;
			}
			{
				var lblSwitch = DarkStyleLbl = new Label();
				FillLabel(lblSwitch, AppTexts.LabelDarkStyle, boxSize);
				grid.Children.Add(lblSwitch, 3, rowCount);

				var settingSwitch = DarkStyleSwitch = new Switch();
				// The AutomationId is the key Switch_Toggled matches on, so it must equal one of
				// its case labels. DimGray becomes the on color and blue the thumb color until
				// RenewColors replaces both.
				FillSwitch(settingSwitch, Gray, colorBlue, "darkstyle");
				grid.Children.Add(settingSwitch, 1, rowCount);
				rowCount++;
			}
			{
				var lblSwitch = CrossesLbl = new Label();
				FillLabel(lblSwitch, AppTexts.LabelCrosses, boxSize);
				grid.Children.Add(lblSwitch, 3, rowCount);

				var settingSwitch = CrossesSwitch = new Switch();
				FillSwitch(settingSwitch, Gray, colorBlue, "crosses");
				grid.Children.Add(settingSwitch, 1, rowCount);
				rowCount++;
			}
			{
				var lblSwitch = UndoLbl = new Label();
				FillLabel(lblSwitch, AppTexts.LabelDisableUndo, boxSize);
				grid.Children.Add(lblSwitch, 3, rowCount);

				var settingSwitch = UndoEnabledSwitch = new Switch();
				FillSwitch(settingSwitch, Gray, colorBlue, "disableundo");
				grid.Children.Add(settingSwitch, 1, rowCount);
				rowCount++;
			}
			{
				var lblSwitch = AccessibilityLbl = new Label();
				FillLabel(lblSwitch, AppTexts.LabelAccessibility, boxSize);
				grid.Children.Add(lblSwitch, 3, rowCount);

				var settingSwitch = AccessibilitySwitch = new Switch();
				FillSwitch(settingSwitch, Gray, colorBlue, "accessibility");
				grid.Children.Add(settingSwitch, 1, rowCount);
				rowCount++;
			}
            {
				var lblSwitch = SoundEffectsLbl = new Label();
				FillLabel(lblSwitch, AppTexts.LabelSoundEffects, boxSize);
				grid.Children.Add(lblSwitch, 3, rowCount);

				var settingSwitch = SoundEffectsSwitch = new Switch();
				FillSwitch(settingSwitch, Gray, colorBlue, "soundeffects");
				grid.Children.Add(settingSwitch, 1, rowCount);
				rowCount++;
			}
			{
				var lblSize = FontSizeLbl = new Label();
				// The plain text set here is superseded by the FormattedText below: three letters
				// "A" at 125%, 100% and 75% of boxSize.
				FillLabel(lblSize, "Schriftgröße", boxSize);
				
				var formattedString = new FormattedString();
                formattedString.Spans.Add(new Span { Text = "A", FontSize =boxSize * 1.25 });
                formattedString.Spans.Add(new Span { Text = "A", FontSize = boxSize * 1  });
                formattedString.Spans.Add(new Span { Text = "A", FontSize = boxSize * 0.75});

				lblSize.FormattedText = formattedString;
				grid.Children.Add(lblSize, 3, rowCount);

				var picker = FontSizePicker = new Picker();
				picker.SelectedIndexChanged += FontSizePicker_SelectedIndexChanged;
				picker.VerticalOptions = LayoutOptions.Center;
				picker.FontFamily = Globals.DefaultFont;
				picker.TextColor = FbColors.Foreground;
				picker.FontSize = boxSize * 0.8;
				picker.BackgroundColor = FbColors.Background;

				grid.Children.Add(picker, 1, rowCount);
				rowCount++;
			}
			{
				var lblAppInfo = _appInfoLabel = new Label();
				// Each tap goes to OnAppInfoTapped, which only changes the label on the seventh
				// tap.
				var tapGestureInfoRecognizer = new TapGestureRecognizer() { Command = new MvvmHelpers.Commands.Command(OnAppInfoTapped) };
				lblAppInfo.GestureRecognizers.Add(tapGestureInfoRecognizer);

				FillLabel(lblAppInfo, GetAppInformation(), boxSize);
				lblAppInfo.TextColor = Color.Gray;
				lblAppInfo.FontSize = 12;
				lblAppInfo.Padding = new Thickness(10, 0, 2, 0);
				// Spans columns 0 through 3 of its row instead of taking the usual control and
				// label cells.
				grid.Children.Add(lblAppInfo, 0, 4, rowCount, rowCount + 1);
				rowCount++;
			}

			return new ScrollView()
			{
				Content = grid
			};
		}

		/// <summary>
		/// Only the seventh tap rebuilds the text; from then on GetAppInformation shows the whole
		/// user id, and further taps change nothing.
		/// </summary>
		private void OnAppInfoTapped(object obj)
		{
			_tappedInfoCount++;
			if(_tappedInfoCount == 7)
			{
				_appInfoLabel.Text = GetAppInformation();
			}
		}

		/// <summary>
		/// Builds one line holding the version, user id, ad age range and screen metrics. A missing
		/// service gives null or a fallback value rather than an error, and any exception makes the
		/// label empty.
		/// </summary>
		private string GetAppInformation()
		{
			try
			{
				string appVersion = DependencyService.Get<IDeviceService>()?.GetAppVersion();
				string userId = DependencyService.Get<IUserSettings>()?.EnsureUserId() ?? string.Empty;

				// Hide part of the userId
				string userTxt = userId;
				// Before the seventh tap, an id of 16 or more characters is shortened. For
				// example, a 20-character id becomes its first 8 characters, a hyphen and its last
				// 4, 13 characters in all. Shorter ids are shown whole.
				if (_tappedInfoCount < 7 && userId.Length >= 16)
				{
					var span = userId.AsSpan();
					userTxt = span.Slice(0, 8).ToString() + "-" + span.Slice(userId.Length - 4, 4).ToString();
				}

				int adYear = App.AdYear;
				// AgeRange.Unknown is used when no IAdsService is registered.
				var ageRange = DependencyService.Get<IAdsService>()?.GetAgeRange(adYear) ?? AgeRange.Unknown;
				var adsConfiguration = $"User: {userTxt.ToUpperInvariant()}  Ads: {ageRange}";

				var screen = $"{App.ScreenDpi} {App.Density:F3} {App.ScaledDensity:F3}";
				var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
				var scrInfo = $"Screen: {mainDisplayInfo.Width} {mainDisplayInfo.Height} {screen}";

				return $"Version: {appVersion}  {adsConfiguration}  {scrInfo}";
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}

		private async Task CloseSettings()
		{
			// Closes the page by popping the top modal page.
			await Navigation.PopModalAsync();
		}

		private void FillLabel(Label label, string text, double labelSize)
		{
			label.Text = text;
			label.FontFamily = Globals.DefaultFont;
			label.VerticalOptions = LayoutOptions.Center;
			label.FontSize = labelSize;
			label.TextColor = FbColors.Foreground;
			label.Padding = new Thickness(10);
		}

		/// <summary>
		/// Wires every switch to the same Toggled handler, which tells them apart by automationId.
		/// </summary>
		private void FillSwitch(Switch settingSwitch, Color onColor, Color thumbColor, string automationId)
		{
			settingSwitch.AutomationId = automationId;
			settingSwitch.VerticalOptions = LayoutOptions.Center;
			settingSwitch.Margin = new Thickness(10);
			settingSwitch.ThumbColor = thumbColor;
			settingSwitch.OnColor = onColor;
			settingSwitch.Toggled += Switch_Toggled;
		}
		private void Switch_Toggled(object sender, ToggledEventArgs e)
		{
			// Setting IsToggled in OnAppearing raises Toggled; returning here keeps those loads
			// from being saved again and from calling RenewColors once per switch.
			if (_inOnAppearing)
			{
				return;
			}

			var settingSwitch = (Switch)sender;
			var userSettings = DependencyService.Get<IUserSettings>();
			switch (settingSwitch.AutomationId)
			{
				case ("darkstyle"):
					{
						userSettings.SetIsDarkStyleEnabled(DarkStyleSwitch.IsToggled);
						// The dark style is the only switch that restyles this page right away.
						RenewColors();
						break;
					}
				case ("crosses"):
					{
						userSettings.SetCrossStyleEnabled(CrossesSwitch.IsToggled);
						break;
					}
				case ("accessibility"):
					{
						userSettings.SetAccessibilityEnabled(AccessibilitySwitch.IsToggled);
						break;
					}
				case ("soundeffects"):
					{
						userSettings.SetSoundsEnabled(SoundEffectsSwitch.IsToggled);
						break;
					}
				case ("disableundo"):
					{
						// The switch shows undo as enabled while the stored flag means undo is
						// disabled, so the value is inverted here and again in OnAppearing.
						userSettings.SetIsDisabledUndo(!UndoEnabledSwitch.IsToggled);
						break;
					}
				default:
					{
						break;
					}
			}
		}

		private bool _inOnAppearing = false;

		/// <summary>
		/// Reloads every control from IUserSettings each time the page appears. The handlers are
		/// muted during the load, so the font size and colors that they would apply are applied
		/// explicitly at the end.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
			_inOnAppearing = true;

			// Assigning ItemsSource and SelectedItem raises SelectedIndexChanged, which returns
			// early while the flag is set.
			LangPicker.ItemsSource = Languages.SupportedLanguages;
			var userSettings = DependencyService.Get<IUserSettings>();
			string actLanguage = Languages.GetLanguageById(userSettings.GetSelectedLanguage());
			LangPicker.SelectedItem = actLanguage;

			DarkStyleSwitch.IsToggled = userSettings.GetIsDarkStyleEnabled();
			CrossesSwitch.IsToggled = userSettings.GetCrossStyleEnabled();
			AccessibilitySwitch.IsToggled = userSettings.GetAccessibilityEnabled();
			UndoEnabledSwitch.IsToggled = !userSettings.GetIsDisabledUndo();
			SoundEffectsSwitch.IsToggled = userSettings.GetSoundsEnabled();

			var fontSizePercent = userSettings.GetFontSizePercent();
			// Clamps the stored value to 25..175, so 300 becomes 175, index 6. An in-range value
			// that is not a multiple of 25, such as 110, gives IndexOf -1 and falls back to the
			// 100% entry.
			fontSizePercent = Math.Min(175, Math.Max(25, fontSizePercent));
			FontSizePicker.ItemsSource = FontSizePercents;
			int fontIndex = FontSizePercentInts.IndexOf(fontSizePercent);
			if(fontIndex < 0)
            {
				fontIndex = FontSizePercentInts.IndexOf(100);
			}
			FontSizePicker.SelectedIndex = fontIndex;
			// This is applied directly because the SelectedIndexChanged raised above returned
			// without resizing.
			RenewFontSizes(FontSizePercentInts[fontIndex]);
			RenewColors();
			// Clearing the flag lets later user changes reach the handlers.
			_inOnAppearing = false;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// Sends the selected language name under the key "WaitingForSettingsPage" when the
			// page goes away.
			MessagingCenter.Send(this, "WaitingForSettingsPage", Culture);
		}

		private void LangPicker_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_inOnAppearing)
				return;

			// Languages turns the displayed language name into a culture id. Only AppTexts.Culture
			// is changed, and RefreshCulture then reads the new texts from it.
			AppTexts.Culture = new System.Globalization.CultureInfo(Languages.GetCultureId(LangPicker.SelectedItem as string));
			RefreshCulture();

			MessagingCenter.Send(this, "WaitingForSettingsPage", Culture);
		}

		private void FontSizePicker_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_inOnAppearing)
			{
				return;
			}
			int percent = 100;
			// SelectedIndex is -1 when nothing is selected, and 100% is used then.
			int index = FontSizePicker.SelectedIndex;
			if (index >= 0)
			{
				percent = FontSizePercentInts[index];
			}

			var userSettings = DependencyService.Get<IUserSettings>();
			// If no IUserSettings is registered, nothing is saved, but the sizes on screen still
			// change.
			userSettings?.SetFontSizePercent(percent);
			RenewFontSizes(percent);
		}

		private void RefreshCulture()
		{
			// Rereads the localized texts for the labels that have one; the font-size sample
			// letters and the app-info line stay as they are.
			TitleLbl.Text = AppTexts.SettingsMenu + " FourTwelve";
			LangLbl.Text = AppTexts.Language;
			UndoLbl.Text = AppTexts.LabelDisableUndo;
			DarkStyleLbl.Text = AppTexts.LabelDarkStyle;
			CrossesLbl.Text = AppTexts.LabelCrosses;
			AccessibilityLbl.Text = AppTexts.LabelAccessibility;
			SoundEffectsLbl.Text = AppTexts.LabelSoundEffects;
		}

		/// <summary>
		/// The display name of the selected language, or null if nothing is selected.
		/// </summary>
		private string Culture
		{
			get
			{
				return LangPicker.SelectedItem as string;
			}
		}

		/// <summary>
		/// Picks FBColors.Dark or FBColors.Light from the dark-style switch and reapplies the
		/// colors to the title, the pickers, the labels, the switches and the backgrounds. FbColors
		/// is replaced, so later reads use the new palette.
		/// </summary>
		private void RenewColors()
        {
			var darkStyleSwitch = DarkStyleSwitch.IsToggled;
			var fbColors = FbColors = darkStyleSwitch ? FBColors.Dark : FBColors.Light;
			var pageColorBlue = darkStyleSwitch ? GameColorsDark.Blue : GameColorsLight.Blue;

			this.TitleLbl.BackgroundColor = pageColorBlue;
			this.BackLbl.BackgroundColor = pageColorBlue;
			this.LangPicker.TextColor = fbColors.Foreground;
			this.FontSizePicker.TextColor = fbColors.Foreground;
			this.LangPicker.BackgroundColor = fbColors.Background;
			this.FontSizePicker.BackgroundColor = fbColors.Background;

			foreach (var label in new[] { LangLbl, DarkStyleLbl, CrossesLbl, AccessibilityLbl, SoundEffectsLbl, UndoLbl, FontSizeLbl })
			{
				label.TextColor = fbColors.Foreground;
			}
			// The on color is light on the dark background and dim on the light one, and the thumb
			// takes the page's blue.
			var onColor = darkStyleSwitch ? Color.Gainsboro : Color.DimGray;
			var thumbColor = pageColorBlue;

			foreach (var settingSwitch in new[] { AccessibilitySwitch, CrossesSwitch, DarkStyleSwitch, SoundEffectsSwitch, UndoEnabledSwitch })
			{
				settingSwitch.ThumbColor = thumbColor;
				settingSwitch.OnColor = onColor;
			}

			this.PageGrid.BackgroundColor = fbColors.Background;
			this.SettingsGrid.BackgroundColor = fbColors.Background;
			this.ScrollV.BackgroundColor = fbColors.Background;
		}

		/// <summary>
		/// The size is recomputed from the platform named sizes each time rather than from the
		/// current sizes, so repeated calls don't compound. For example, a base of 18 at 150% gives
		/// labels of 27 and pickers of 21.6.
		/// </summary>
		private void RenewFontSizes(int percent)
		{
			// Get the native size for the Label style named "Title"
			double smallFontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label));
			var boxSize = Math.Min(Device.GetNamedSize(NamedSize.Medium, typeof(Label)), smallFontSize);

			boxSize = boxSize * percent / 100;

			LangPicker.FontSize = boxSize * 0.8;
			FontSizePicker.FontSize = boxSize * 0.8;
			foreach (var label in new[] { LangLbl, DarkStyleLbl, CrossesLbl, AccessibilityLbl, SoundEffectsLbl, UndoLbl, FontSizeLbl })
			{
				label.FontSize = boxSize;
			}

			// The span sizes are set apart from the label's FontSize, so the sample letters are
			// rebuilt at the new size.
			var formattedString = new FormattedString();

			formattedString.Spans.Add(new Span { Text = "A", FontSize = boxSize * 1.25 });
			formattedString.Spans.Add(new Span { Text = "A", FontSize = boxSize * 1 });
			formattedString.Spans.Add(new Span { Text = "A", FontSize = boxSize * 0.75 });

			FontSizeLbl.FormattedText = formattedString;
		}
	}
}
