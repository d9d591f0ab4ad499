/*
 * Declares the enums and service interfaces that the shared code and the platform projects have in
 * common. Platform classes such as DeviceService and OfflinePurchases register themselves with
 * DependencyService, and the pages fetch them by interface. Enum members without explicit values
 * are numbered from 0 in order, so each enum's first member is its default value.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FourTwelve2 {
	/// <summary>
	/// Passed to IAdsService.MayPresentAds to ask whether one kind of ad may be shown.
	/// </summary>
	public enum AdType {
		Banner,
		Interstitial
	}

	public enum AgeRange {
		Unknown,
		G,
		PG,
		T,
		MA
	}

	public enum BlockType {
		Body,
		Title,
		NewLine
	}

	public enum ColorCode {
		Default,
		Body,
		Title,
		Emphasize
	}

	/// <summary>
	/// The values are explicit so that each member keeps its number. ExtensionVariantChoice lists
	/// the same names in the same order, so A to E carry equal numbers in both. Rnd, which is 6,
	/// has no matching variant.
	/// </summary>
	public enum ExtensionVariant {
		Default = 0,
		A = 1,
		B = 2,
		C = 3,
		D = 4,
		E = 5
	}

	public enum ExtensionVariantChoice {
		Default,
		A,
		B,
		C,
		D,
		E,
		Rnd
	}

	public enum GameColor {
		Red,
		Yellow,
		Green,
		Blue
	}

	public enum GameExtension {
		None,
		Con2,
		Zino
	}

	/// <summary>
	/// Alt3 to Alt7 are 3 to 7. OfflinePurchases.SetModelUsed turns such a number into a feature
	/// name, so 3 gives Feat503.
	/// </summary>
	public enum GameModel {
		Default,
		Alt1,
		Alt2,
		Alt3,
		Alt4,
		Alt5,
		Alt6,
		Alt7
	}

	/// <summary>
	/// For the screen lock, the base page treats every state except GameOver as a running game.
	/// </summary>
	public enum GameState {
		NewGame,
		GameStarted,
		GameOver
	}

	/// <summary>
	/// PlayStep returns one of these per tap, and None means the tap changed nothing, so the page
	/// skips all updates. All three undo transitions play the same sound, and GameOver plays none.
	/// </summary>
	public enum GameTransition {
		None,
		SetCross,
		SetConnectedCross,
		SetMissed,
		UndoCross,
		UndoConnectecCross,
		UndoMissed,
		ClosedRow,
		ExtraCross,
		GameOver
	}

	public static class Globals {
		public const string DefaultFont = "";
	}

	/// <summary>
	/// When ShowAd returns false, the base page turns interstitials off and shows its full-page
	/// fallback instead.
	/// </summary>
	public interface IAdInterstitial {
		void PrepareAd ();
		bool ShowAd ();
		event System.EventHandler AdFailed;
		event System.EventHandler AdSucceeded;
		event System.EventHandler AdDismissed;
	}

	public interface IAdsService {
		void Initialize (int adyear);
		bool MayPresentAds (FourTwelve2.AdType adType);
		bool HasInitCompleted ();
		FourTwelve2.AgeRange GetAgeRange (int adyear);
	}

	public interface IAudioService {
		void PlaySound (FourTwelve2.Sound sound);
		void Sleep ();
		void Resume ();
		void Reset ();
	}

	/// <summary>
	/// In DeviceService, LockScreen keeps the display on and UnlockScreen lets it turn off; neither
	/// locks the device.
	/// </summary>
	public interface IDeviceService {
		void LockScreen ();
		void UnlockScreen ();
		string GetAppVersion ();
	}

	/// <summary>
	/// EnableFeatures takes product ids, not feature names. It returns true only when some feature
	/// was newly enabled.
	/// </summary>
	public interface IFeatureService {
		bool IsFeatureEnabled (string feature);
		bool EnableFeatures (string [] purchasedIds);
	}

	public interface IGameService {
		System.Threading.Tasks.Task<bool> SendStatisticAsync (FourTwelve2.GameStatistic statistic, FourTwelve2.IFeatureService featureService);
	}

	public interface IOfflinePurchases {
		void Load ();
		System.Threading.Tasks.Task AppendPurchaseAsync (FourTwelve2.PurchaseDetails purchaseDetails);
		System.Threading.Tasks.Task AppendPendingPurchaseAsync (FourTwelve2.PurchaseDetails purchaseDetails);
		bool Save ();
		string [] CheckPurchased (FourTwelve2.IFeatureService featureService, string [] nonCosumableProductIds);
		string [] HasAnyPurchased (FourTwelve2.IFeatureService featureService, string [] productIds);
		System.Collections.Generic.List<FourTwelve2.PurchaseDetails> UpdatePurchases (FourTwelve2.IFeatureService featureService, System.Collections.Generic.List<FourTwelve2.PurchaseDetails> purchaseDetailsCollection);
		void SetModelUsed (int gameModel);
		bool CanMakePayments ();
		string [] CheckPendingPurchases (string [] productIds);
		void Backup ();
		void Restore ();
		void DiscardBackup ();
	}

	/// <summary>
	/// App hands its own start, sleep and resume to a main page that implements this.
	/// </summary>
	public interface IStandardPage {
		System.Threading.Tasks.Task OnStart ();
		void OnSleep ();
		System.Threading.Tasks.Task OnResume ();
	}

	public interface IUserSettings {
		string GetSelectedLanguage ();
		void SaveSelectedLanguage (string culture);
		void AskForReview ();
		bool GetIsDisabledUndo ();
		void SetIsDisabledUndo (bool disabled);
		bool GetSoundsEnabled ();
		void SetSoundsEnabled (bool enabled);
		global::System.Threading.Tasks.Task OpenSettingsAsync ();
		string EnsureUserId ();
		void EnsureDefaultValues ();
		bool GetIsDarkStyleEnabled ();
		void SetIsDarkStyleEnabled (bool enabled);
		bool GetCrossStyleEnabled ();
		void SetCrossStyleEnabled (bool enabled);
		bool GetAccessibilityEnabled ();
		void SetAccessibilityEnabled (bool enabled);
		bool ShowWhatsNew ();
		void SetSendInterval (int sendInterval);
		int GetSendInterval ();
		bool GetIsShowingInterstitial ();
		void SetIsShowingInterstitial (bool enabled);
		int GetFontSizePercent ();
		void SetFontSizePercent (int percent);
		int GetServerMsgId ();
		void SetServerMsgId (int msgId);
		string GetServerMsg ();
		void SetServerMsg (string msg);
		bool GetRestorePurchases ();
		void SetRestorePurchases (bool enabled);
		bool GetIsVoluntaryAdsEnabled ();
		void SetIsVoluntaryAdsEnabled (bool enabled);

		enum MessageId {
			NoServerNews,
			UpdateAvailable,
			UpdateSoonAvailable,
			BugfixAvailable,
			BugfixSoonAvailable,
			WorkingOnBugfixPlural,
			WorkingOnBugfixSingular,
			ThankYouForBuying,
			Text
		}
	}

	public enum NumberModel {
		Ascending,
		Descending,
		Alt1,
		Alt2,
		Alt3,
		Alt4,
		Alt5,
		Alt6,
		Alt7,
		Alt8,
		Alt9,
		Alt10
	}

	/// <summary>
	/// The base page plays HidePoints when the total is tapped and DoubleCross for a connected
	/// cross.
	/// </summary>
	public enum Sound {
		Cross,
		ExtraCross,
		Missed,
		Undo,
		RowClosed,
		HidePoints,
		DoubleCross
	}
}
