namespace WelsaRix
{
	/// <summary>Every view of the app, as UIManager finds, shows and hides it.</summary>
	public enum ControllerViewID
	{
		None,
		HomeView,
		CoverFlowView,
		SongCardView,
		HeaderView,
		MonetizationView,
		MetaPopup,
		LoadingView,
		SongLoadingView,
		WelcomeView,
		FTUEBackgroundView,
		EditDancerCardPopup,
		ProfileView,
		PopUpsCommonView,
		ErrorPopup,
		WrongRoomPopup,
		RateUsPopup,
		PolicyAndTermsView,
		GenericWebView,
		WebViewPopup,
		GDPRPopup,
		COPPAPopup,
		PrivacySettingsPopup,
		DynamicPopup,
		IntroductoryPricePopup,
		IncentiveShopPopup,
		ShopView,
		HeaderMiniDancerCardView,
		DancerCardPopup,
		CoverExpandView,
		CoinRegenPopup,
		LobbyView,
		OnBoardingView,
		SearchView,
		DanceView,
		RecapScoreView,
		ChromecastPopup,
		WifiDevicesView
	}

	/// <summary>Where a view stands in its show and hide cycle.</summary>
	public enum ControllerState
	{
		Hidden,
		Showing,
		Idle,
		Hiding
	}
}
