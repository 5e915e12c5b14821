/*
 * Runs the persistent header: back, shop and dancer-card buttons plus the footer and background
 * pieces. ManageButtonsDisplay recomputes their visibility from the current page, master status
 * and tutorial progress each time the view shows, the master changes or a player joins. The shown
 * state of each button is kept as bit flags in _buttonsState, seeded at start from what is active
 * in the scene. On the dance page, a back press from the UI opens a five-second countdown popup to
 * quit the song or leave the room. Confirming goes through a second countdown popup, then an
 * interstitial ad, and only after the ad are the stop messages sent through ConnectionManager and
 * DNAManager.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Localization;

namespace WelsaRix
{
	public class HeaderView : ControllerView
	{

#region Inspector
		[Header("Background")]
		[SerializeField]
		private GameObject[]				_backgroundObject;

		[Header("Room View")]
		[SerializeField]
		private RoomView					_roomView;

		[Header("Footer")]
		[SerializeField]
		private RectTransform				_footer;

		[Header("Back Button")]
		[SerializeField]
		private RectTransform				_backButton;
		[SerializeField]
		private Button						_backButtonAnim;
	
		[Header("Dancer Card Button")]
		[SerializeField]
		private RectTransform				_dancerCardButton;

		[Header("Shop Button")]
		[SerializeField]
		private RectTransform				_shopButton;
		[SerializeField]
		private Button						_shopButtonAnim;
		[SerializeField]
		private Button						_walletShopButton;
		[SerializeField]
		private RectTransform				_shopNotif;

		[Header("Coin prefab instantiation")]
		[SerializeField]
		private GameObject					_coinPrefabParent;
		[SerializeField]
		private GameObject					_coinPrefab;


#endregion

#region Private member
		private Animator 					_backAnimation;
		private Animator 					_shopButtonAnimator;
		private bool						_shopNotifAlreadyDisplayed;
		private ButtonState 				_buttonsState;
		
		private ControllerViewID[] _noShopViews = new ControllerViewID[]
		{
			ControllerViewID.RecapScoreView, 
			ControllerViewID.DanceView,
			ControllerViewID.SearchView
		};

#endregion
#region method
		
		/// <summary>
		/// Powers of two so the flags combine in _buttonsState; a button counts as shown when its
		/// bit is set.
		/// </summary>
		enum ButtonState
		{
			BackOn = 1,
			ShopOn = 2,
			DancerCardOn = 4
		}

		public bool IsBackShowed { get { return (_buttonsState & ButtonState.BackOn) > 0; } }

		protected override void _OnInitialize()
		{
			_id = ControllerViewID.HeaderView;
			_type = ViewType.Module;

			// _InitButtonState reads the buttons' activeSelf as set in the scene, so it must run
			// before anything shows or hides them.
			_AddEvent();
			_InitButtonState();
		}

		private void _InstantiateCoin()
		{
			var coin = Instantiate (_coinPrefab);

			BasicFunc.SetParent(coin,_coinPrefabParent);

		}

		private void _AddEvent()
		{
			_backButtonAnim.onClick.AddListener(()=>{
				UIManager.Instance.ManageBack();
			});
			_shopButtonAnim.onClick.AddListener(()=>{
				_ShowShop();
			});
			_walletShopButton.onClick.AddListener(()=>{
				_ShowShop();
			});
			_dancerCardButton.GetComponent<Button>().onClick.AddListener(()=>{
				UIManager.Instance.ShowView(ControllerViewID.DancerCardPopup);
			});

			// Animators are cached from the clickable buttons, not from the RectTransforms whose
			// objects are toggled.
			_backAnimation = _backButtonAnim.GetComponent<Animator>();
			_shopButtonAnimator = _shopButtonAnim.GetComponent<Animator>();
		}

		private void _ShowShop()
		{
			// Marks the shop notification as seen, then opens the shop and records the header as
			// the source for DNAManager.
			_shopNotifAlreadyDisplayed = true;
			UIManager.Instance.ShowShopView();
			DNAManager.Instance.shopViewSource = DNAManager.ShopViewSource.HeaderView;
			AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1f);
		}


		private void _InitButtonState()
		{
			if (_backButton.gameObject.activeSelf)
			{
				_buttonsState |= ButtonState.BackOn;
			}

			if (_shopButton.gameObject.activeSelf)
			{
				_buttonsState |= ButtonState.ShopOn;
			}

			if (_dancerCardButton.gameObject.activeSelf)
			{
				_buttonsState |= ButtonState.DancerCardOn;
			}
		}

		protected override void _OnPreShow(ControllerView contrViewToHide)
		{
			// Subscribes on every show so that a joining player refreshes the buttons.
			_RegisterEvent(EventSignal.PlayerJoined, _PlayerJoined);
			ManageButtonsDisplay();
		}

		protected override bool _OnBack(bool fromKey)
		{
			var ui = UIManager.Instance;

			// Only a back press made on the dance page and not from the key is handled here, and
			// returning true marks it handled. Any other back returns false so normal handling
			// goes on.
			if (!fromKey && ui.CurrentPage == ControllerViewID.DanceView)
			{
				var metaPopup = ui.GetController<MetaPopup>(ControllerViewID.MetaPopup);

				UnityAction quitSong = () => _HandleRoomQuitPopup(() => _EndSong(false), (int)LocalisationParams.IG_FORCEQUIT); 
				UnityAction quitRoom = () => _HandleRoomQuitPopup(() => _EndSong(true), (int)LocalisationParams.IG_FORCELEFT);    

				_DisplaypopupQuitRoomLeaveSong(quitSong, quitRoom, (int)LocalisationParams.IG_FORCEQUIT);

				// The back animator's Default flag is set to whether the meta popup is not
				// showing.
				_backAnimation.SetBool("Default", !metaPopup.IsShowed);

				return true;
			}

			return false;
		}

		protected override bool _OnMasterChanged(ControllerChange controlChange)
		{
			ManageButtonsDisplay();
			return true;
		}

		private void _PlayerJoined(object obj)
		{
			ManageButtonsDisplay();
		}

		public void RoomView(bool display)
		{
			_roomView.gameObject.SetActive(display);
		}

		private void _DisplaypopupQuitRoomLeaveSong(UnityAction quitSong, UnityAction quitRoom, int locIDText)
		{
			AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1f);

			var metaPopup = UIManager.Instance.GetController<MetaPopup>(ControllerViewID.MetaPopup);
			var uiManager = UIManager.Instance;
			var locManager = LocalizationManager.Instance;

			string timerString 	= locManager.GetLocalizedString((int)LocalisationParams.FORCE_PIC_9);
			string textPopUp 	= locManager.GetLocalizedString(2773);
			string quitRoomButtonString = locManager.GetLocalizedString((int)LocalisationParams.OK_QUITROOM_BUTTON_78);

			MetaPopup.CoutdownTimer timer = new MetaPopup.CoutdownTimer ();
			timer.textToUpdate = timerString;
			timer.timeDuration = 5f;

			// Non-masters get no quit-song button, so their popup offers only leaving the room.
			GenericButton quitSongButton = null ;

			if(AppCoreDatas.Instance.PlayerIsMaster)
			{
				quitSongButton = uiManager.CreateTemplateButton(quitSong, locManager.GetLocalizedString((int)LocalisationParams.NO_BUTTON_57), GenericButton.ButtonPopupType.No);
			}
			GenericButton quitRoomButton = uiManager.CreateTemplateButton(quitRoom, quitRoomButtonString, GenericButton.ButtonPopupType.QuitRoom);

			metaPopup.SetCountdownPopup(textPopUp, quitSongButton, quitRoomButton, timerString, timer);
			metaPopup.CloseTouchedScreen = true;
			UIManager.Instance.ShowView(metaPopup);
		}

		private void _HandleRoomQuitPopup(UnityAction callbackYes, int locIDText)
		{
			AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1f);

			var metaPopup = UIManager.Instance.GetController<MetaPopup>(ControllerViewID.MetaPopup);
			var locManager = LocalizationManager.Instance;

			System.Collections.Generic.List<object> parameters = new System.Collections.Generic.List<object>();
			parameters.Add(AppCoreDatas.Instance.roomNumber);

			string timerString = locManager.GetLocalizedString((int)LocalisationParams.FORCE_PIC_9);
			// The popup text is formatted with the room number. A master ending a coin-paid song
			// also sees the refund text two lines below.
			string popupText = locManager.GetLocalizedString(locIDText, parameters);

			var songId = GameManager.Instance.CurrentSongID;
			var songdata = SongData.Instance;
			if(AppCoreDatas.Instance.PlayerIsMaster && songdata.GetSongType(songId) == SongData.SongType.PayCoins)
			{
				string refundText = locManager.GetLocalizedString((int)LocalisationParams.FORCE_COINS_POPUP);
				popupText += "\n \n" + refundText;
			}

			MetaPopup.CoutdownTimer timer = new MetaPopup.CoutdownTimer ();
			timer.textToUpdate = timerString;
			timer.timeDuration = 5f;

			// Cancel just hides the meta popup; confirming runs callbackYes, which ends the song
			// or leaves the room.
			metaPopup.SetCoutdownPopup(popupText, _CallbackCancel, callbackYes, timerString, timer);
			metaPopup.CloseTouchedScreen = true;
			UIManager.Instance.ShowView(metaPopup);
		}

		private void _CallbackCancel()
		{
			AudioManagerScript.Instance.Play(SoundIDEnum.SnapBack, 1f);

			UIManager.Instance.HideView (ControllerViewID.MetaPopup);
		}

		private void _EndSong(bool leaveRoom)
		{
			AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall, 1f);

			// An ad to a player who has not paid, then the end of the song.
			AdManager.Instance.RequestInterstitialAd();
			AdManager.Instance.ShowAdvertisement(DNAManager.AdsPlacementFrom.PostGameLaunch, () => _AdFinished(leaveRoom));
		}

		private void _AdFinished(bool leaveRoom)
		{
			DNAManager.LevelStopReason levelStopReason = DNAManager.LevelStopReason.PlayerQuitSong;

			AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1f);

			UIManager.Instance.HideView(ControllerViewID.DynamicPopup);

			// Quitting the song sends a song stop and logs PlayerQuitSong. Leaving logs
			// PlayerLeaveRoom, sends the leave-room message and resets the UI.
			if (!leaveRoom)
			{
				ConnectionManager.Instance.SendSongStop();
				DNAManager.Instance.SendLevelStop(null, levelStopReason);

			}
			else
			{
				levelStopReason = DNAManager.LevelStopReason.PlayerLeaveRoom;

				DNAManager.Instance.SendLevelStop(null, levelStopReason);

				ConnectionManager.Instance.SendLeaveRoomObject();

				UIManager.Instance.ResetPlayerLeaveRoom();
			}
		}


		public void ManageButtonsDisplay()
		{
			var appCoreData = AppCoreDatas.Instance;
			var isMaster = appCoreData.PlayerIsMaster;
			var UIM = UIManager.Instance;
			var isCurrentPageIsLobbyView = UIM.CurrentPage == ControllerViewID.LobbyView;
			var isCurrentPageIsSongLoadingView = UIM.CurrentPage == ControllerViewID.SongLoadingView;
			var isCurrentPageIsDanceView = UIM.CurrentPage == ControllerViewID.DanceView;
			var isCurrentPageIsRecapScoreView = UIM.CurrentPage == ControllerViewID.RecapScoreView;
			var isCurrentPageIsShopView = UIM.CurrentPage == ControllerViewID.ShopView;
			var swapLimitedFTUEAlreadyDone = UIM.IsFTUECoverflowLimitedDone();
			var ftueSongCompleteDone = UIM.IsFTUESongCompleteDone() ;
			var isPlayerMaster = AppCoreDatas.Instance.PlayerIsMaster;

			// The shop notification is always hidden here.
			_shopNotif.gameObject.SetActive(false);

			// Non-masters lose the back button on the lobby and song-loading pages. The dance page
			// hides it until the song-complete tutorial is done, and the recap page always hides
			// it. Example: a master on the lobby passes every clause, so back shows.
			var isBackDisplayed 	 	=   
				(!isCurrentPageIsLobbyView || isMaster || isCurrentPageIsShopView) 
				&& (!isCurrentPageIsSongLoadingView || isMaster) 
				&& (!isCurrentPageIsDanceView || ftueSongCompleteDone)
				&& !isCurrentPageIsRecapScoreView;

			_backButton.gameObject.SetActive(_ManageButtonState(ButtonState.BackOn, isBackDisplayed));
			
			// The shop shows only off the dance, recap and shop pages, and only after the
			// limited-coverflow tutorial. The wallet button stays visible but becomes
			// non-interactive whenever the shop button is hidden.
			var isShopDisplayed 		=
			    !isCurrentPageIsDanceView && !isCurrentPageIsRecapScoreView
				&& swapLimitedFTUEAlreadyDone && !isCurrentPageIsShopView;

			var isDancerCardDisplayed = 
				(!isCurrentPageIsDanceView && !isCurrentPageIsRecapScoreView);
			_dancerCardButton.gameObject.SetActive(_ManageButtonState(ButtonState.DancerCardOn, isDancerCardDisplayed));

			bool shopButtonOn = _ManageButtonState(ButtonState.ShopOn, isShopDisplayed);
			_shopButton.gameObject.SetActive(shopButtonOn);
			_walletShopButton.interactable = shopButtonOn;

			// Background objects are hidden on the recap page, and the footer is hidden on the
			// dance page.
			for (var i = 0; i < _backgroundObject.Length; ++i)
			{
				var backgroundObjet = _backgroundObject[i];
				backgroundObjet.SetActive(!isCurrentPageIsRecapScoreView);
			}

			_footer.gameObject.SetActive(!isCurrentPageIsDanceView);
		}

		/// <summary>
		/// Sets or clears the button's bit and returns the requested state either way. Example:
		/// with _buttonsState BackOn|ShopOn (3), turning ShopOn off gives 3 &amp; ~2 = 1.
		/// </summary>
		private bool _ManageButtonState (ButtonState buttonState, bool on)
		{
			// Early returning if state already OK
			if (on == (_buttonsState & buttonState) > 0)
			{
				return on;
			}

			if (on)
				_buttonsState |= buttonState;
			else
				_buttonsState &= ~buttonState;

			return on;
		}
#endregion
	}
}
