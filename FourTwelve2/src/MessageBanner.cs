/*
 * Shows one line of text in a centred label, chosen by a counter of shows. At counts 1, 11, 21 and
 * so on it shows the message id kept in the user settings, or else a buy or thanks text. At counts
 * 2, 9, 16 and so on it shows a fixed announcement, and at all other counts nothing. ShowMessage
 * sets the text and advances the counter, while RenewCulture recomputes the text without advancing
 * it.
 */
using System;
using FourTwelve2.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FourTwelve2
{
	public class MessageBanner : ContentView
	{
		Label _label;
		private FBColors _fbColors;
		/// <summary>
		/// Starts at 0, so the first show is empty; only its remainders by 10 and 7 are read.
		/// </summary>
		private int _requestCount;
		public bool HasNoPurchase { get; set; }
		public bool IsAdsEnabled { get; set; }

		public MessageBanner(FBColors fbColors)
		{
			_fbColors = fbColors;
			_label = new Label
			{
				HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(10),
				TextColor = _fbColors.Foreground, FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label))
			};

			Content = _label;
		}

		internal bool HasImportantMessage()
		{
			var userSettings = DependencyService.Get<IUserSettings>();
		    // True for any stored server message id, even at counts where GetMessageText does not
		    // read it.
		    return userSettings.GetServerMsgId() != 0 || _requestCount % 10 == 1;
		}

		private string GetMessageText()
        {
            string text = null;

            try
            {
                if (_requestCount% 10 == 1)
                {
                    IUserSettings userSettings = DependencyService.Get<IUserSettings>();
                    switch (userSettings.GetServerMsgId())
                    {
                        case (int) IUserSettings.MessageId.NoServerNews:
                            break;
                        case (int) IUserSettings.MessageId.UpdateAvailable:
                            text = AppTexts.UpdateAvailable;
                            break;
                        case (int) IUserSettings.MessageId.UpdateSoonAvailable:
                            text = AppTexts.UpdateSoonAvailable;
                            break;
                        case (int) IUserSettings.MessageId.BugfixAvailable:
                            text = AppTexts.BugfixAvailable;
                            break;
                        case (int) IUserSettings.MessageId.BugfixSoonAvailable:
                            text = AppTexts.BugfixSoonAvailable;
                            break;
                        case (int) IUserSettings.MessageId.WorkingOnBugfixPlural:
                            text = AppTexts.WorkingOnBugfixPlural;
                            break;
                        case (int) IUserSettings.MessageId.WorkingOnBugfixSingular:
                            text = AppTexts.WorkingOnBugfixSingular;
                            break;
                        case (int) IUserSettings.MessageId.ThankYouForBuying:
                            text = AppTexts.ThankYouForBuying;
                            break;
                        case (int)IUserSettings.MessageId.Text:
                            text = userSettings.GetServerMsg();
                            break;
                        default:
                            // An unknown id gives an empty string, not null, so the fallback below
                            // is skipped; NoServerNews and a null Text stay null and reach it.
                            text = string.Empty;
                            break;
                    }
                }

                if (text == null) // last chance, no message from server upto now
                {
                    if (_requestCount % 10 == 1) // first and every 10. call, no server messages
                    {
                        text = HasNoPurchase ? AppTexts.BuySomething : IsAdsEnabled ? AppTexts.ThankYouForBuying : string.Empty;
                    }
                    else if (_requestCount% 7 == 2) // every 7. call, announcement twitter
                    {
                        // Count 51 also has remainder 2 by 7 but takes the branch above.
                        text = "Twitter: @FourTwelveApp";
                    }
                    else // all other cases
                    {
                        text = string.Empty;
                    }
                }
            }
            catch (Exception)
            {
            }
            // Any exception is swallowed and the text set so far, possibly null, is returned.
            return text;

        }

		internal void ShowMessage()
		{
			var text = GetMessageText();
            ShowMessage(text);
		}

        internal void ShowMessage(string text)
        {
            _label.Text = text;
            // Read again at each show, so a new foreground colour in _fbColors reaches the label
            // with the next message.
            if (_label.TextColor != _fbColors.Foreground)
            {
                _label.TextColor = _fbColors.Foreground;
            }

            _requestCount++;
        }

	    internal void RenewCulture()
	    {
            // Uses the counter that ShowMessage already advanced, without moving it: after a show
            // at count 1 this gives the count 2 announcement.
            var text = GetMessageText();
            _label.Text = text;
        }
	}
}
