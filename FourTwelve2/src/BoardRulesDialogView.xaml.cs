/*
 * Shows a rules dialog of three radio groups (rows to close, crosses needed, misses allowed) and
 * keeps a PlayRules object in step with them. Initialize must run first: it styles labels and
 * radios, checks the radio matching each rule value and colors them, with the change handler muted
 * meanwhile. Afterwards each user pick writes its value into the shared rules object, recolors the
 * radio, and broadcasts the rules' game label through MessagingCenter under "BoardRulesChanged".
 */
using FourTwelve2.Resources;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FourTwelve2
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BoardRulesDialogView : ContentView
	{
		/// <summary>
		/// Held by reference, so picks change the object the caller passed in, or a fresh one when
		/// it passed null.
		/// </summary>
		PlayRules _playRules;
		/// <summary>
		/// True while Initialize sets IsChecked in code, so OnRadioCheckedChanged ignores those
		/// events.
		/// </summary>
		bool _isInitializing;
		/// <summary>
		/// Resting background for unchecked radios that IsDefaultRadio marks; set in Initialize
		/// before any coloring reads it.
		/// </summary>
		Color _defaultBgColor;

		public BoardRulesDialogView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Reapplies the three label texts from AppTexts without touching radios or rules.
		/// </summary>
		public void UpdateText()
		{
			LblCrosses.Text = AppTexts.LblCrossesToClose;
			LblRows.Text = AppTexts.LblRowsToClose;
			LblMisses.Text = AppTexts.Missed + " (1-8)";
		}

		internal void Initialize(PlayRules playRules, FourTwelve2.FontSizes fontSizes)
		{
			_isInitializing = true;
			_defaultBgColor = Color.FromHex("#505050");
			_playRules = playRules ?? new PlayRules();

			LblCrosses.FontSize = fontSizes.ButtonMedium;
			LblRows.FontSize = fontSizes.ButtonMedium;
			LblMisses.FontSize = fontSizes.ButtonMedium;

			LblCrosses.Text = AppTexts.LblCrossesToClose;
			LblRows.Text = AppTexts.LblRowsToClose;
			LblMisses.Text = AppTexts.Missed + " (1-8)";

			RadioButton[] radios = {
				radio10, radio11, radio12, radio13,
				radio20, radio21, radio22, radio23,
				radio30, radio31, radio32, radio33, radio34, radio35, radio36, radio37
			};

			radio10.Content = "  😎";
			radio11.Content = "  😎 😎";
			radio12.Content = "  😎 😎 😎";
			radio13.Content = "  😎 😎 😎 😎";

			radio20.Content = "  3•X + X = 😎";
			radio21.Content = "  4•X + X = 😎";
			radio22.Content = "  5•X + X = 😎";
			radio23.Content = "  6•X + X = 😎";

			radio30.Content = "  😞";
			radio31.Content = "  😞 😞";
			radio32.Content = "  😞 😞 😞";
			radio33.Content = "  😞 😞 😞 😞";
			radio34.Content = "  😞 x5";
			radio35.Content = "  😞 x6";
			radio36.Content = "  😞 x7";
			radio37.Content = "  😞 x8";


			LblCrosses.TextColor = Color.White;
			LblRows.TextColor = Color.White;
			CrossesCell.BackgroundColor = Color.FromHex("#444");
			RowsCell.BackgroundColor = CrossesCell.BackgroundColor;
			MissesCell.BackgroundColor = CrossesCell.BackgroundColor;

			CrossesCell.Margin = new Thickness(0, 0, 0, 2);
			RowsCell.Margin = CrossesCell.Margin;
			MissesCell.Margin = CrossesCell.Margin;

			foreach (RadioButton r in radios)
			{
				r.BackgroundColor = Color.Gray;
				r.TextColor = Color.White;
				r.FontSize = fontSizes.ButtonMedium;
				r.CheckedChanged += OnRadioCheckedChanged;
			}
			// Each Set*Group checks only the radio whose fixed number equals the rule value; a
			// value outside a group's range, such as 9 misses, leaves that group with none
			// checked.
			SetRowsGroup(_playRules.RowsToGameOver);
			SetCrossesGroup(_playRules.MinCrossesBeforeCloseRow);
			SetMissesGroup(_playRules.MissesToGameOver);
			// Colors are applied after all checks, because the muted handler set none.
			SetRadioBackground(radios);
			_isInitializing = false;
		}

		void SetRowsGroup(int rows)
		{
			radio10.IsChecked = (rows == 1);
			radio11.IsChecked = (rows == 2);
			radio12.IsChecked = (rows == 3);
			radio13.IsChecked = (rows == 4);
		}

		void SetCrossesGroup(int crosses)
		{
			radio20.IsChecked = (crosses == 3);
			radio21.IsChecked = (crosses == 4);
			radio22.IsChecked = (crosses == 5);
			radio23.IsChecked = (crosses == 6);
		}

		void SetMissesGroup(int misses)
		{

			radio30.IsChecked = (misses == 1);
			radio31.IsChecked = (misses == 2);
			radio32.IsChecked = (misses == 3);
			radio33.IsChecked = (misses == 4);
			radio34.IsChecked = (misses == 5);
			radio35.IsChecked = (misses == 6);
			radio36.IsChecked = (misses == 7);
			radio37.IsChecked = (misses == 8);
		}

		/// <summary>
		/// Fires both for the radio losing its check and for the one gaining it; the loser only
		/// gets its resting color back.
		/// </summary>
		void OnRadioCheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			if (_isInitializing)
			{
				return;
			}

			RadioButton radio = (RadioButton)sender;

			if (!radio.IsChecked)
			{
				if (IsDefaultRadio(radio))
				{
					radio.BackgroundColor = _defaultBgColor;
				}
				else
				{
					radio.BackgroundColor = Color.Gray;
				}
				return;
			}

			// The rule value comes from the radio's Value, not its caption; a group name outside
			// the three cases changes no rule yet still highlights and broadcasts.
			int value = Convert.ToInt32(radio.Value);
			switch (radio.GroupName)
			{
				case "rows":
					_playRules.RowsToGameOver = value;
					break;
				case "crosses":
					_playRules.MinCrossesBeforeCloseRow = value;
					break;
				case "misses":
					_playRules.MissesToGameOver = value;
					break;
			}
			radio.BackgroundColor = Color.DarkSlateBlue;
			MessagingCenter.Send<BoardRulesDialogView, string>(this, "BoardRulesChanged", _playRules.ToGameLabel());
		}

		/// <summary>
		/// Marks radio11, radio22 and radio33, that is 2 rows, 5 crosses and 4 misses, for the
		/// darker resting color.
		/// </summary>
		bool IsDefaultRadio(RadioButton radio)
		{
			return radio == radio11 || radio == radio22 || radio == radio33;
		}

		/// <summary>
		/// Checked radios take DarkSlateBlue; the others take their resting color.
		/// </summary>
		void SetRadioBackground(RadioButton[] radios)
		{
			foreach (RadioButton r in radios)
			{
				if (r.IsChecked)
				{
					r.BackgroundColor = Color.DarkSlateBlue;
					continue;
				}

				if (IsDefaultRadio(r))
				{
					r.BackgroundColor = _defaultBgColor;
				}
				else
				{
					r.BackgroundColor = Color.Gray;
				}
			}
		}
	}
}
