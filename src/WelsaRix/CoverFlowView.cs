/*
 * Runs the song coverflow screen, where songs are browsed by category and one is picked to play.
 * _OnPreShow sets the frame rate, registers event handlers, shows the header and monetization
 * modules, runs the master or slave animations and then either a tutorial (FTUE) or a chain of
 * offer popups. A selection reaches the screen from user clicks, server messages, deep links or
 * scroller callbacks; _SetCurrentSongAndCat writes it to GameManager, and _SetCurrentSongItem
 * highlights the item and opens the expanded cover. The CoverFlowState bitmask is the state these
 * paths share: it holds scroll locks, animation positions and pending popups. While the screen is
 * idle, a coroutine frees unreferenced covers and shows a maintenance countdown.
 */
using EnhancedUI.EnhancedScroller;
using Localization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using WebSocketSharp;

namespace WelsaRix
{
    public class CoverFlowView : ControllerView
    {
        /// <summary>
        /// Each value is a distinct power of two, so several can be held at once in
        /// _coverFlowStates and combined with |; for example NotEnoughtCoinPP | RateUsPP is 48.
        /// </summary>
        protected enum CoverFlowState
        {
            /// <summary>
            /// Set by _CallbackOnboarded and consumed by the next _ManageCheckAllFTUE, which then
            /// skips every tutorial one time.
            /// </summary>
            NoFTUEThisTime = 1,
            /// <summary>
            /// While set, _ScrollAndCenterToItem only centers within _lockCatId and ignores every
            /// other category.
            /// </summary>
            LockScroll = 2,
            /// <summary>
            /// Written by both _ShowAnimScrollView and _ShowAnimSlaveView, and cleared in
            /// _OnPreHide.
            /// </summary>
            ScrollViewIn = 4,
            /// <summary>
            /// Guards _ShowAnimSearchButton so the banner trigger fires only when this flag
            /// actually changes.
            /// </summary>
            SongBannerUp = 8,
            /// <summary>
            /// Pending popup requested through SetNotEnoughCoinState and consumed once by
            /// _HandleDisplayStateUI.
            /// </summary>
            NotEnoughtCoinPP = 16,
            /// <summary>
            /// Pending popup requested through SetRateUsState and consumed once by
            /// _HandleDisplayStateUI.
            /// </summary>
            RateUsPP = 32,
        }

        /////////////////////////////////////////////////////////////////////////////////
        //Songs, Master / Slave
        [Header("Songs, Master / Slave")]
        public EnhancedScroller _scrollerCoverflow;

        /// <summary>
        /// Handles all row work: reloading, centering, tweening, favorite marks and cover updates.
        /// Its IsScrollReady gates deep-link selection.
        /// </summary>
        [Header("Scroller controller")]
        [SerializeField] private ScrollerCoverflowController _scrollerCoverflowController;

        /// <summary>
        /// Pressing it opens SearchView and plays a snap sound, as wired in _OnInitialize.
        /// </summary>
        [Header("Search")]
        //Search
        [SerializeField] private Button _searchViewButton;

        /// <summary>
        /// May be left unassigned; _ShowAnimSlaveView then triggers no slave animation.
        /// </summary>
        [Header("Slave")]
        //Slave
        [SerializeField] private Animator _slaveAnimator;

        /// <summary>
        /// While the countdown is visible, _SetMaintenanceTimeText moves the top edge of
        /// _songListMain down by 130 units.
        /// </summary>
        [Header("Timer text for the maintenance occuring")]
        [SerializeField] private RectTransform _songListMain;
        [SerializeField] private Text _maintenanceTimer;

        /////////////////////////////////////////////////////////////////////////////////
        private FPSManager.FPSValue _FPSValue = FPSManager.FPSValue.MAX_FPS;

        /// <summary>
        /// The same array is returned by GetModulesToShow and GetModulesToHide, so these modules
        /// are shown and hidden as a pair with this screen.
        /// </summary>
        readonly ControllerViewID[] _modules = { ControllerViewID.HeaderView, ControllerViewID.MonetizationView };

        /// <summary>
        /// Starts true so the first _OnPreShow reloads the rows. ReloadData(true) sets it again to
        /// defer a reload.
        /// </summary>
        bool _reloadData = true;

        /// <summary>
        /// Compared by reference in _SetCurrentSongAndCat, so a click on the same item object
        /// counts as no change.
        /// </summary>
        ChooseSongItem _curSongItem;

        /// <summary>
        /// Receives the isMaster bool and the SongBannerUp/SongBannerDown triggers.
        /// </summary>
        Animator _coverFlowAnimator;

        /// <summary>
        /// Receives the ScrollViewIn/ScrollViewOut triggers.
        /// </summary>
        Animator _listViewAnimator;

        GameObject _gameObjectScrollerCoverflow;

        /// <summary>
        /// Starts at zero, meaning no flag is set. It is only changed through the helper methods at
        /// the end of the class.
        /// </summary>
        CoverFlowState _coverFlowStates;

        /// <summary>
        /// Category that the active tutorial locks the coverflow to. It is read by
        /// _ScrollAndCenterToItem and JumpToCurrentFTUCategory.
        /// </summary>
        string _lockCatId;

        /// <summary>
        /// Also blocks the state popups in _HandleDisplayStateUI and the follow-ups in
        /// _OnNoMoreDynamicPopup.
        /// </summary>
        bool _IsOneFTUEActivated = false;

        ////Destruct
        bool _destroyNoRef = false;

        /// <summary>
        /// Time.realtimeSinceStartup at the last end of a scroll. It is compared against
        /// AppCoreDatas.coverDestroyDragDelayTime.
        /// </summary>
        float _dragTime;
        /////////////////////

        UnityAction _onPreShowCustomTask;

        /// <summary>
        /// Set by _UnselectSong when an item was selected, and cleared again when a scroll ends.
        /// </summary>
        bool _wasSongItemUnselected;

        /// <summary>
        /// Makes sure the coin regen welcome popup opens at most once for this view instance.
        /// </summary>
        bool _coinRegenPPWelcomeAlreadyDisplayed;

        /// <summary>
        /// When true at idle time, a server maintenance check runs instead of only the countdown.
        /// _CheckMaintenance clears it before asking the server.
        /// </summary>
        private bool _checkMaintenance;

        /// <summary>
        /// Tween duration for the next manual selection, where -1 means the controller's default. A
        /// deep link sets 1.0, and _OnManualSongClick resets it after one use.
        /// </summary>
        private float _scrollingTime;

        /// <summary>
        /// Set on the first _ManagedWinbackOfferPopup call, so the winback offer is considered only
        /// once per instance.
        /// </summary>
        private bool _winbackOfferPopupManaged = false;

        ////////////////
        //Propetries:
        public bool IsOneFTUEActivated
        {
            get
            {
                // What the last _ManageFTUE found; reading it starts no tutorial.
                return _IsOneFTUEActivated;
            }
        }

        public UnityEngine.Events.UnityAction OnPreShowCustomTask { set { _onPreShowCustomTask = value; } }

        public bool CheckMaintenance
        {
            get
            {
                return _checkMaintenance;
            }
            set
            {
                _checkMaintenance = value;
            }
        }

        /////////////////////////////////////////////////////////////////////////////////
        protected override void _OnInitialize()
        {
            // _id is also the page compared in ShowFromDeeplink and the return target given to
            // LobbyView.
            _id = ControllerViewID.CoverFlowView;
            _type = ViewType.Screen;

            _searchViewButton.onClick.AddListener(() =>
            {
                UIManager.Instance.ShowView(ControllerViewID.SearchView);
                AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
            });

            _gameObjectScrollerCoverflow = _scrollerCoverflow.gameObject;

            // Later code uses both animators without null checks, so the Animator components must
            // exist on this object and on the scroller object.
            _coverFlowAnimator = GetComponent<Animator>();
            _listViewAnimator = _gameObjectScrollerCoverflow.GetComponent<Animator>();
        }

        /// <summary>
        /// A null collection does nothing. If another page is current, the selection is queued as a
        /// pre-show task so it runs inside _OnPreShow after the events are registered; otherwise it
        /// runs at once.
        /// </summary>
        public override void ShowFromDeeplink(NameValueCollection2 collectionToOpen, UnityAction onUnDisplayView)
        {
            if (collectionToOpen == null)
            {
                return;
            }

            UIManager uiManager = UIManager.Instance;

            if (uiManager.CurrentPage != _id)
            {
                // Replaces any task that was queued earlier and has not run yet.
                this.OnPreShowCustomTask = () =>
                {
                    _SelectCatAndSongFromDP(collectionToOpen);
                };

                uiManager.ShowView(_id);
            }
            else
            {
                _SelectCatAndSongFromDP(collectionToOpen);
            }
        }

        private void _SelectCatAndSongFromDP(NameValueCollection2 collectionToOpen)
        {
            // Waits until the scroller reports ready, because centering needs the rows to be
            // built.
            UIManager.Instance.WaitUntil(() =>
            {
                return _scrollerCoverflowController.IsScrollReady;
            }, () =>
            {
                string categoryID = collectionToOpen.Get("categoryID");
                string songID = collectionToOpen.Get("songID");

                // Both ids are required; if either is missing the deep link selects nothing.
                if (string.IsNullOrEmpty(categoryID) || string.IsNullOrEmpty(songID))
                {
                    return;
                }

                // A fresh item is never the same object as _curSongItem, so _SetCurrentSongAndCat
                // returns true even for the song already current, and the scroll still happens.
                ChooseSongItem item = new ChooseSongItem();
                item.Category = categoryID;
                item.SongID = songID;

                // Gives the deep-link scroll a one-second tween; _OnManualSongClick sets the value
                // back to -1 after use.
                _scrollingTime = 1.0f;

                _OnManualSongClick(item);
            });
        }


        public override ControllerViewID[] GetModulesToShow()
        {
            return _modules;
        }

        /// <summary>
        /// Steps run in order: frame rate, event registration, modules, banner and master/slave
        /// animations, then the tutorial or popups, pending state popups, pairing sync, the queued
        /// task, a reload if one is pending, covers, and finally the visible rows.
        /// </summary>
        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            FPSManager.Instance.SetFPSForCurrentView(_FPSValue);

            _InitializeEvent();

            UIManager uiManager = UIManager.Instance;
            HeaderView headerView = UIManager.Instance.GetController<HeaderView>(ControllerViewID.HeaderView);
            uiManager.ShowView(headerView, contrViewToHide);
            headerView.RoomView(true);

            uiManager.ShowView(ControllerViewID.MonetizationView, contrViewToHide);

            _ShowAnimSearchButton(true);

            _ManageMasterSlaveDisplay();

            // When a deep link opened the screen, the tutorial and the offer popups are skipped
            // for this show.
            if (!NotificationManager.Instance.IsDeepLinkTriggered)
            {
                // If a tutorial started, no offer popup is tried. Otherwise the winback offer, the
                // intro price offer and dynamic popups are tried in turn, and the first one shown
                // ends the chain.
                if (!_ManageFTUE())
                {
                    bool popupDisplayed = false;
                    if (!_winbackOfferPopupManaged)
                    {
                        popupDisplayed = _ManagedWinbackOfferPopup();
                    }

                    if (!popupDisplayed)
                    {
                        popupDisplayed = _CheckDisplayIntroPricePopup();
                    }

                    if (!popupDisplayed)
                    {
                        // _OnNoMoreDynamicPopup, registered for NoMoreDynamicPPAvailable, later
                        // tries the intro price and coin regen popups.
                        DynamicPopUpManager.Instance.CheckDynPopupToDisplayRet();
                    }
                }
            }

            // Runs after _ManageFTUE, so _IsOneFTUEActivated already reflects this show.
            _HandleDisplayStateUI();

            GameManager gameManager = GameManager.Instance;
            // When paired, the remote side is told which song and category are current.
            if (AppCoreDatas.Instance.IsPaired)
            {
                ConnectionManager.Instance.SendNavRestAtSong(gameManager.CurrentSongID, gameManager.CurrentCategoryID);
            }

            gameManager.CheckSongIDViability();

            // Runs after the modules are shown and the events are registered. A queued deep-link
            // selection still waits for IsScrollReady on its own.
            if (_onPreShowCustomTask != null)
            {
                _onPreShowCustomTask();
                _onPreShowCustomTask = null;
            }

            if (_reloadData)
                ReloadData();

            AudioManagerScript.Instance.Play(SoundIDEnum.UI_CoverFlow_Enter);
            _UpdateCovers();

            // Cleared only at the end, so the next ordinary show runs the tutorial and popup chain
            // again.
            NotificationManager.Instance.IsDeepLinkTriggered = false;
            _UpdateSongsDisplayed();
        }


        /// <summary>
        /// The flag is cleared first, so each request makes one server check. A null result is
        /// ignored. Maintenance sends the user to HomeView with its maintenance display on;
        /// otherwise the notification timer restarts and the countdown coroutine runs.
        /// </summary>
        private void _CheckMaintenance()
        {
            _checkMaintenance = false;

            MasterNetManager.Instance.ManageMaintenance((maintenance, thereIsMaint) =>
            {
                if(maintenance == null)
                {
                    return;
                }

                if (thereIsMaint)
                {
                    HomeView homeView = UIManager.Instance.GetController<HomeView>(ControllerViewID.HomeView);
                    homeView.DisplayCheckMaintenance = true;
                    UIManager.Instance.ShowView(homeView);
                }
                else
                {
                    //Restart timer.
                    MasterNetManager.Instance.RefreshMaintenanceNotifTimer(false);
                    StartCoroutine(_DisplayMaintenanceTimer());
                }
            });
        }

        /// <summary>
        /// Works only while this screen is the current page, so other screens never open the popup
        /// through it.
        /// </summary>
        public bool CheckDisplayIntroPricePopup(float displayDelay = 1.0f)
        {
            if (UIManager.Instance.CurrentPage == ControllerViewID.CoverFlowView)
            {
                return _CheckDisplayIntroPricePopup(displayDelay);
            }
            return false;
        }

        /// <summary>
        /// Returns true once the popup is scheduled. After the delay it is shown only if no popup
        /// is open at that moment, so true does not promise that it appeared.
        /// </summary>
        private bool _CheckDisplayIntroPricePopup(float displayDelay = 1.0f)
        {
            if (!IAPManager.Instance.IsIntroPriceEligible)
            {
                return false;
            }

            UIManager uim = UIManager.Instance;
            IntroductoryPricePopup introPricePopup = uim.GetController<IntroductoryPricePopup>(ControllerViewID.IntroductoryPricePopup);
            if (!introPricePopup.CanShowIntroductoryPricePP())
            {
                return false;
            }

            uim.DelayTimeCall(displayDelay, () =>
            {
                if (uim.CurrentPopup == null)
                {
                    uim.ShowView(introPricePopup);
                }
            }, true);

            return true;
        }

        /// <summary>
        /// During a tutorial both pending flags are dropped. Otherwise each flag is consumed once,
        /// the not-enough-coins popup first; if it shows, the method returns and RateUsPP stays set
        /// until _OnPreHide clears it. Example: state 48 with the coin popup shown leaves state 32.
        /// </summary>
        private void _HandleDisplayStateUI()
        {
            if(IsOneFTUEActivated)
            {
                _RemoveCoverFlowState(CoverFlowState.NotEnoughtCoinPP | CoverFlowState.RateUsPP);
                return;
            }

            UIManager uim = UIManager.Instance;
            if (_IsCoverFlowState(CoverFlowState.NotEnoughtCoinPP))
            {
                _RemoveCoverFlowState(CoverFlowState.NotEnoughtCoinPP);
                if (uim.ShouldDisplayNotEnoughtPP(true))
                {
                    return;
                }
            }

            if (_IsCoverFlowState(CoverFlowState.RateUsPP))
            {
                _RemoveCoverFlowState(CoverFlowState.RateUsPP);
                if (uim.CheckAndDisplayRateUsPP())
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Called on every pre-show. Song selection, favorites, scroll begin/end, lobby and the
        /// dynamic-popup follow-up all enter the class through these handlers.
        /// </summary>
        void _InitializeEvent()
        {
            _RegisterEvent(EventSignal.PlayerJoined, _PlayerJoined);

            _RegisterEvent(EventSignal.SongNavRest, _OnServerSongClick);
            _RegisterEvent(EventSignal.SongInListClicked, _OnManualSongClick);
            _RegisterEvent(EventSignal.SongStart, _SongStart);
            _RegisterEvent(EventSignal.ShowLobby, _ShowLobby);

            _RegisterEvent(EventSignal.Favorite, _OnFavorite);

            _RegisterEvent(EventSignal.CoverflowBeginScrolling, _OnCoverflowBeginScrolling);
            _RegisterEvent(EventSignal.CoverflowEndScrolling, _OnCoverflowEndScrolling);

            _RegisterEvent(EventSignal.NoMoreDynamicPPAvailable, _OnNoMoreDynamicPopup);
        }

        /// <summary>
        /// Checks maintenance once, then loops until the coroutine stops. Covers are freed when
        /// scrolling has been still longer than coverDestroyDragDelayTime, or at any time when more
        /// than coverMaxCount unreferenced covers exist; after freeing, the drag condition is
        /// disarmed.
        /// </summary>
        protected override IEnumerator _OnIdle()
        {
            ResourceManager rm = ResourceManager.Instance;

            if (_checkMaintenance)
            {
                _CheckMaintenance();
            }
            else
            {
                StartCoroutine(_DisplayMaintenanceTimer());
            }

            while (true)
            {
                if ((_destroyNoRef && Time.realtimeSinceStartup - _dragTime > AppCoreDatas.coverDestroyDragDelayTime) || rm.CountResourcesNoRef(ResourceManager.coversGroupId) > AppCoreDatas.coverMaxCount)
                {
                    rm.DestroyAllResourcesNoRef(ResourceManager.coversGroupId);
                    _destroyNoRef = false;
                }

                yield return new WaitForSeconds(AppCoreDatas.coverDestroyRefreshTime);
            }
        }

        /// <summary>
        /// Always returns true. During the coverflow tutorial, back is swallowed. When the expanded
        /// cover was hidden with its out animation bypassed, HomeView is shown one frame later;
        /// otherwise it is shown at once.
        /// </summary>
        protected override bool _OnBack(bool fromKey)
        {
            UIManager uim = UIManager.Instance;

            if (uim.IsCoverflowFTUEActivated())
            {
                Debug.LogWarning("Coverflow: CoverflowFTUEActivated");
                return true;
            }

            if (_UnselectSong(true))
            {
                uim.DelayFrameCall(() =>
                {
                    uim.ShowView(ControllerViewID.HomeView);
                });

                return true;
            }
            else
            {
                uim.ShowView(ControllerViewID.HomeView);
                return true;
            }
        }

        public override ControllerViewID[] GetModulesToHide()
        {
            return _modules;
        }

        /// <summary>
        /// Stops the preview, hides both modules, unselects with the out animation bypassed and
        /// hides any tutorial overlay. NoFTUEThisTime and LockScroll are left as they are.
        /// </summary>
        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            DNAManager.Instance.previewVideoStop = DNAManager.PreviewVideoStopType.ChangeScreen;

            UIManager uim = UIManager.Instance;
            uim.HideView(ControllerViewID.MonetizationView, contrViewToShow);
            HeaderView headerView = UIManager.Instance.GetController<HeaderView>(ControllerViewID.HeaderView);
            uim.HideView(headerView, contrViewToShow);
            headerView.RoomView(false);

            _UnselectSong(true);
            uim.HideFTUEView(false);

            _RemoveCoverFlowState(CoverFlowState.ScrollViewIn | CoverFlowState.SongBannerUp | CoverFlowState.RateUsPP | CoverFlowState.NotEnoughtCoinPP);
        }

        /// <summary>
        /// Any popup unselects the song and hides the tutorial overlay. Loading, dynamic, meta,
        /// rate-us and coin regen popups keep the scroll and slave views in place; any other popup
        /// animates them out.
        /// </summary>
        protected override void _OnLostFocus(ControllerView popupShown)
        {
            ControllerViewID curPopId = popupShown.Id;

            UIManager.Instance.HideFTUEView(false);

            _UnselectSong(false);

            if (curPopId == ControllerViewID.DynamicPopup ||
                curPopId == ControllerViewID.LoadingView ||
                curPopId == ControllerViewID.MetaPopup ||
                curPopId == ControllerViewID.RateUsPopup || 
                curPopId == ControllerViewID.CoinRegenPopup)
            {
                return;
            }

            _ShowAnimScrollView(false);
            _ShowAnimSlaveView(false);
        }

        /// <summary>
        /// The hiding popup is passed on so the same popups skip re-animating the views. That list
        /// has no CoinRegenPopup, so after it closes the in-triggers fire. The tutorial is then
        /// checked again.
        /// </summary>
        protected override void _OnReFocus(ControllerView popupHide)
        {
            FPSManager.Instance.SetFPSForCurrentView(_FPSValue);

            _ManageMasterSlaveDisplay(popupHide);

            _ManageFTUE();
        }

        /// <summary>
        /// Does nothing without a current song. The new state is the opposite of the song's current
        /// membership: a favorited song is removed, the server is told, and the expanded cover
        /// closes if the favorites category is being browsed.
        /// </summary>
        void _OnFavorite(object obj = null)
        {
            GameManager gameManager = GameManager.Instance;
            string songID = gameManager.CurrentSongID;

            if (string.IsNullOrEmpty(songID))
            {
                return;
            }

            AppCoreDatas appCoreDatas = AppCoreDatas.Instance;
            ConnectionManager cm = ConnectionManager.Instance;
            bool newFavState = !appCoreDatas.favoriteSongIds.Contains(songID);

            if (!newFavState)
            {
                appCoreDatas.RemoveFavoriteSong(songID);
                WSManager.Instance.SendRemoveFavoriteObject(songID);

                if (gameManager.CurrentCategoryID == SongData.Instance.CAROUSEL_CATEGORY_NAME_FAVORITES)
                {
                    UIManager.Instance.HideView(ControllerViewID.CoverExpandView);
                }
            }
            else
            {
                appCoreDatas.AddFavouriteSong(songID);
                WSManager.Instance.SendAddFavoriteObject(songID);
            }
            DNAManager.Instance.SendPlayerFavoriteChanged(newFavState);

            // The controller updates the favorite mark for that song before the visible rows
            // refresh.
            _scrollerCoverflowController.UpdateFavorite(newFavState, songID);

            _UpdateSongsDisplayed();
        }

        void _UpdateSongsDisplayed()
        {
            _scrollerCoverflowController.UpdateVisibleView();
        }

        void _UpdateCovers()
        {
            _scrollerCoverflowController.UpdateCovers();
        }

        #region Song handling

        /// <summary>
        /// obj must be a ChooseSongItem. A changed selection scrolls to it with _scrollingTime and
        /// then resets that value. A click on the item already current either sends the selection
        /// when paired, or opens onboarding, whose callback sends it afterwards.
        /// </summary>
        void _OnManualSongClick(object obj)
        {
            ChooseSongItem item = obj as ChooseSongItem;

            if (_SetCurrentSongAndCat(item.Category, item.SongID, item))
            {
                _ScrollAndCenterToItem(item.Category, item.SongID, _scrollingTime);
                _scrollingTime = -1.0f;
            }
            else
            {
                if (AppCoreDatas.Instance.IsPaired)
                {
                    ConnectionManager.Instance.SendSelectSongObject(item.SongID);

                }
                else
                {
                    OnBoardingView onBoardingView = UIManager.Instance.GetController<OnBoardingView>(ControllerViewID.OnBoardingView);
                    onBoardingView.CallbackOnBoarded = _CallbackOnboarded;
                    UIManager.Instance.ShowView(onBoardingView);
                }
            }
        }

        /// <summary>
        /// Scrolls when the server names a new song, or when nothing is selected locally. The
        /// current item is unselected before the scroll.
        /// </summary>
        void _OnServerSongClick(object obj)
        {
            SongClickedData data = obj as SongClickedData;
            if (_SetCurrentSongAndCat(data.category, data.songID, null) || (_curSongItem == null))
            {
                _UnselectSong();
                _ScrollAndCenterToItem(data.category, data.songID);
            }
        }

        /// <summary>
        /// Returns false only when category and song match the current pair and either no item is
        /// given or it is the same object as _curSongItem. Otherwise the pair is stored in
        /// GameManager. Example: current ("a","1"); ("a","1",null) gives false, and
        /// ("a","1",otherItem) gives true.
        /// </summary>
        bool _SetCurrentSongAndCat(string category, string songId, ChooseSongItem chooseSongItem = null)
        {
            string currentCat = GameManager.Instance.CurrentCategoryID;
            string currentSongId = GameManager.Instance.CurrentSongID;

            if (currentCat == category)
            {
                if (currentSongId == songId)
                {
                    if (chooseSongItem != null)// if user click on the same song we re-center on him
                    {
                        if (chooseSongItem == _curSongItem)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            GameManager.Instance.SetCurrentSongID(songId, category);

            return true;
        }

        void _DisplaySongInfos(string songId)
        {
            DNAManager.Instance.previewVideoStop = DNAManager.PreviewVideoStopType.AnotherSongSelection;
        }

        /// <summary>
        /// Only the master scrolls. Under LockScroll only the locked category moves, and the
        /// current pair is first cleared to empty strings so that OnFoundItem treats the centered
        /// item as a new selection. Without a lock, the controller tweens with scrollingTime.
        /// </summary>
        void _ScrollAndCenterToItem(string catId, string songId, float scrollingTime = -1.0f)
        {
            if (AppCoreDatas.Instance.PlayerIsMaster)
            {
                if (_IsCoverFlowState(CoverFlowState.LockScroll))
                {
                    if (_lockCatId == catId)
                    {
                        _SetCurrentSongAndCat(string.Empty, string.Empty);
                        _scrollerCoverflowController.CenterHorizontaly(catId, songId, false);
                    }
                }
                else
                {
                    _scrollerCoverflowController.TweenToCategory(catId, songId, false, scrollingTime);
                }
            }
        }

        public void JumpToCurrentFTUCategory(UnityAction<int> onComplete)
        {
            _scrollerCoverflowController.JumpToCategory(_lockCatId, onComplete);
        }

        #endregion

        #region       Menus coverflow internal utils

        /// <summary>
        /// Items reported during scrolling and null items are ignored, and so is an unchanged
        /// selection. A new one is highlighted and expanded; when paired its position is sent,
        /// otherwise only the preview-stop reason is set.
        /// </summary>
        public void OnFoundItem(ChooseSongItem itemFound, bool fromScroll)
        {
            if(fromScroll)
            {
                return;
            }

            if (itemFound == null)
            {
                return;
            }

            //cf _ScrollAndCenterToItem
            if (!_SetCurrentSongAndCat(itemFound.Category, itemFound.SongID, itemFound))
            {
                return;
            }

            _SetCurrentSongItem(itemFound);

            if (AppCoreDatas.Instance.IsPaired)
            {
                ConnectionManager.Instance.SendNavRestAtSong(itemFound.SongID, itemFound.Category);
            }
            else
            {
                _DisplaySongInfos(itemFound.SongID);
            }
        }

        /// <summary>
        /// Does nothing if the same item is already selected. The old item is deselected and the
        /// new one stored. While the shop is showing, the new item is stored but neither
        /// highlighted nor expanded. An open expanded cover is refreshed before ShowView.
        /// </summary>
        void _SetCurrentSongItem(ChooseSongItem songItem)
        {
            if (songItem == _curSongItem && songItem.Selected)
            {
                return;
            }

            if (_curSongItem != null)
            {
                _curSongItem.SetSelected(false);
            }

            _curSongItem = songItem;

            if (songItem != null)
            {
                UIManager uim = UIManager.Instance;

                bool isShopShowed = uim.GetController<ShopView>(ControllerViewID.ShopView).IsShowed;

                if(isShopShowed)
                {
                    return;
                }

                songItem.SetSelected(true);

                CoverExpandView coverExpand = uim.GetController<CoverExpandView>(ControllerViewID.CoverExpandView);
                if (coverExpand.IsShowed)
                    coverExpand.ShowCurrentSong();
                uim.ShowView(coverExpand);
            }
        }

        /// <param name="coverflowWillHide">This is set to true when the coverflow is unselected while coming back to homeView</param>
        bool _UnselectSong(bool coverflowWillHide = false)
        {
            UIManager uim = UIManager.Instance;

            _wasSongItemUnselected = (_curSongItem != null);

            // A popup may requested app unselect without any selected songItem
            if (_curSongItem)
            {
                _curSongItem.SetSelected(false);
            }

            _curSongItem = null;

            bool animOutSkipped = false;
            CoverExpandView popup = uim.GetController<CoverExpandView>(ControllerViewID.CoverExpandView);
            if (popup.IsShowed)
            {
                if (coverflowWillHide)
                {
                    popup.BypassAnimOut = true;
                    animOutSkipped = true;
                }
                uim.HideView(popup);
            }
            return animOutSkipped;
        }

        #endregion

        /// <summary>
        /// obj must be a SongStart. The game starts, DanceView opens and the loading view closes.
        /// </summary>
        void _SongStart(object obj)
        {
            SongStart songStartData = (SongStart)obj;
            GameManager.Instance.GameStart(songStartData);
            UIManager uim = UIManager.Instance;
            uim.ShowView(ControllerViewID.DanceView);
            uim.HideView(ControllerViewID.LoadingView);
        }

        /////////////////
        //Destruct
        void _OnCoverflowBeginScrolling(object obj)
        {
            _destroyNoRef = false;
            _UnselectSong(false);
        }

        /// <summary>
        /// Arms cover freeing; _OnIdle waits coverDestroyDragDelayTime from this moment.
        /// </summary>
        void _OnCoverflowEndScrolling(object obj)
        {
            _destroyNoRef = true;
            _dragTime = Time.realtimeSinceStartup;

            if (_wasSongItemUnselected)
            {
                _wasSongItemUnselected = false;
            }
        }

        //////////////////

        void _PlayerJoined(object obj)
        {
            PlayerJoined playerJoinedDesc = (PlayerJoined)obj;
            if (!playerJoinedDesc.isController)
            {
                return;
            }
            var gameManager = GameManager.Instance;
            ConnectionManager.Instance.SendNavRestAtSong(gameManager.CurrentSongID, gameManager.CurrentCategoryID);
        }

        /// <summary>
        /// Releases the CoverflowLimited tutorial lock and records this screen as the place the
        /// lobby goes back to.
        /// </summary>
        void _ShowLobby(object obj = null)
        {
            UIManager.Instance.ManageLockFTUEScreen(UIManager.FTUEID.CoverflowLimited, false);

            var lobbyView = UIManager.Instance.GetController<LobbyView>(ControllerViewID.LobbyView);
            lobbyView.PreviousControllerViewIDShowed = _id;
            UIManager.Instance.ShowView(lobbyView);
        }

        /// <summary>
        /// The flag is updated, but the trigger fires whatever it was. The wait until the object is
        /// active is needed because Unity cannot start a coroutine on an inactive GameObject.
        /// </summary>
        void _ShowAnimScrollView(bool on)
        {
            _SwapCoverFlowState(CoverFlowState.ScrollViewIn, on);

            UIManager.Instance.WaitUntil(() => { return gameObject.activeSelf; }, () =>
            {
                StartCoroutine(_TrigAnimator(_listViewAnimator, on ? "ScrollViewIn" : "ScrollViewOut"));
            });
        }

        /// <summary>
        /// The flag follows master status, not isIn. The animation runs only for a slave and only
        /// when _slaveAnimator is assigned.
        /// </summary>
        void _ShowAnimSlaveView(bool isIn)
        {
            _SwapCoverFlowState(CoverFlowState.ScrollViewIn, AppCoreDatas.Instance.PlayerIsMaster);

            if (_slaveAnimator != null && !AppCoreDatas.Instance.PlayerIsMaster)
            {
                UIManager.Instance.WaitUntil(() => { return gameObject.activeSelf; }, () =>
                {
                    StartCoroutine(_TrigAnimator(_slaveAnimator, isIn ? "SlaveIn" : "SlaveOut"));
                });
            }
        }

        /// <summary>
        /// Returns early when the flag already matches. Example: a second call with true while
        /// SongBannerUp is set fires nothing.
        /// </summary>
        void _ShowAnimSearchButton(bool on)
        {
            if (!_SwapCoverFlowState(CoverFlowState.SongBannerUp, on))
            {
                return;
            }

            StartCoroutine(_TrigAnimator(_coverFlowAnimator, on ? "SongBannerUp" : "SongBannerDown"));
        }

        IEnumerator _TrigAnimator(Animator animator, string triggerName)
        {
            //We trigger this on the next frame to make sure the coverflowView is at its final place and initialized
            //(avoid a blinking effect while behing initialized on the middle screen)
            yield return null;

            animator.SetTrigger(triggerName);
        }

        /// <summary>
        /// Refreshes the master/slave display. A new master waits until the scroller's parent is
        /// active and then runs the tutorial unless a deep link is active; a slave loses any
        /// coverflow tutorial overlay. In both cases the preview stops and the expanded cover
        /// closes.
        /// </summary>
        protected override bool _OnMasterChanged(ControllerChange controlChange)
        {
            _ManageMasterSlaveDisplay();

            if (AppCoreDatas.Instance.PlayerIsMaster)
            {
                UIManager.Instance.WaitUntil(() => { return _scrollerCoverflow.transform.parent.gameObject.activeSelf; }, () =>
                {
                    if (!NotificationManager.Instance.IsDeepLinkTriggered)
                    {
                        _ManageFTUE();
                        UIManager.Instance.CheckFTUEScreen(_id);
                    }
                });
            }
            else
            {
                if (UIManager.Instance.IsCoverflowFTUEActivated())
                {
                    UIManager.Instance.HideFTUEView(false);
                }
            }

            DNAManager.Instance.previewVideoStop = DNAManager.PreviewVideoStopType.ChangeScreen;
            UIManager.Instance.HideView(ControllerViewID.CoverExpandView);

            return true;
        }
       
        /// <summary>
        /// The isMaster bool is always set, even when the animations are skipped. Callers passing
        /// null (pre-show and master change) always animate. After a loading, dynamic, meta or
        /// rate-us popup the views are left as they are.
        /// </summary>
        void _ManageMasterSlaveDisplay(ControllerView popUp = null)
        {
            ControllerViewID lastControllerIdShowed = ControllerViewID.None;
            _coverFlowAnimator.SetBool("isMaster", AppCoreDatas.Instance.PlayerIsMaster);

            if (popUp != null)
            {
                lastControllerIdShowed = popUp.Id;
            }

            if (lastControllerIdShowed == ControllerViewID.LoadingView ||
                lastControllerIdShowed == ControllerViewID.DynamicPopup ||
                lastControllerIdShowed == ControllerViewID.MetaPopup ||
                lastControllerIdShowed == ControllerViewID.RateUsPopup)
            {
                return;
            }

            Debug.Log("CoverflowView: ManageMasterSlaveDisplay " + AppCoreDatas.Instance.PlayerIsMaster);
            _ShowAnimScrollView(AppCoreDatas.Instance.PlayerIsMaster);
            _ShowAnimSlaveView(!AppCoreDatas.Instance.PlayerIsMaster);
        }

        /// <summary>
        /// Skips the tutorial at the next check and sends the current song now that the player is
        /// onboarded.
        /// </summary>
        void _CallbackOnboarded()
        {
            _AddCoverFlowState(CoverFlowState.NoFTUEThisTime);

            ConnectionManager.Instance.SendSelectSongObject(GameManager.Instance.CurrentSongID);
        }

        /// <summary>
        /// Unlocks scrolling and re-enables the scroll behavior first, so each check starts
        /// unlocked and only the tutorial that starts locks it again.
        /// </summary>
        bool _ManageFTUE()
        {
            _RemoveCoverFlowState(CoverFlowState.LockScroll);
            _scrollerCoverflowController.ActiveScrollBehavior(true);

            _IsOneFTUEActivated = _ManageCheckAllFTUE();

            return _IsOneFTUEActivated;
        }

        /// <summary>
        /// Consumes NoFTUEThisTime; slaves get no tutorial. The checks then run in fixed order:
        /// limited, unlock, free song without coins, free song rotation. The first that starts
        /// wins.
        /// </summary>
        bool _ManageCheckAllFTUE()
        {
            if (_IsCoverFlowState(CoverFlowState.NoFTUEThisTime))
            {
                _RemoveCoverFlowState(CoverFlowState.NoFTUEThisTime);
                return false;
            }

            if (!AppCoreDatas.Instance.PlayerIsMaster)
            {
                return false;
            }

            if (_ManageFTUECoverFlowLimited())
            {
                return true;
            }

            if (_ManageFTUECoverFlowUnlock())
            {
                return true;
            }

            if(_ManageFTUEFreeSongNoCoins())
            {
                return true;
            }

            if (_ManageFTUEFreeSongRotUnlock())
            {
                return true;
            }

            return false;
        }

        /////////////////////////////////////
        ///FTUE/////////
        /// 
        bool _ManageFTUECoverFlowLimited()//Remote indication
        {
            UIManager uim = UIManager.Instance;
            if (uim.IsFTUECoverflowLimitedDone())
            {
                return false;
            }

            uim.ManageLockFTUEScreen(UIManager.FTUEID.CoverflowLimited, true);
            
            _DesactiveScrollBehavior();

            _AddCoverFlowState(CoverFlowState.LockScroll);

            _lockCatId = AppCoreDatas.Instance.FTUE_CATEGORY_ID;

            FTUEExtraInfo info = _FindChildElement<FTUEExtraInfo>("FTUEInstructions");
            if (info == null)
            {
                return false;
            }
            info.originalParentObj = gameObject;

            FTUEBackgroundView ftueBG = uim.GetController<FTUEBackgroundView>(ControllerViewID.FTUEBackgroundView);
            ftueBG.FtueExtraInfoObj = info;

            uim.FtueCoverflowLimitedStarted = true;      

            return true;
        }

        /// <summary>
        /// Runs until unlock is saved as done, and returns true whenever it shows. The popup's OK
        /// button plays a sound, restores scrolling, clears LockScroll, saves the step as done and
        /// closes the popup.
        /// </summary>
        bool _ManageFTUECoverFlowUnlock()//Unlock success indication
        {
            UIManager uim = UIManager.Instance;
            if (uim.IsFTUECoverflowUnlockDone())
            {
                return false;
            }

            MetaPopup meta = uim.GetController<MetaPopup>(ControllerViewID.MetaPopup);
            string txtActLead = LocalizationManager.Instance.GetLocalizedString(3298, null);
            string txtOk = LocalizationManager.Instance.GetLocalizedString(2831, null);
            meta.SetOneButtonPopup(txtOk, () =>
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
                _scrollerCoverflowController.ActiveScrollBehavior(true);
                _RemoveCoverFlowState(CoverFlowState.LockScroll);
                uim.SaveFTUECoverflowUnlockDone();
                uim.HideView(meta);

            }, txtActLead, MetaPopup.MetaPopUpSkin.RewardCoverflowUnlocked);

            uim.ShowView(meta);
            AudioManagerScript.Instance.Play(SoundIDEnum.Crowds);

            return true;
        }

        /// <summary>
        /// Runs only when the step is not done, a free category exists and the coins are below the
        /// song price; for example 0 coins against a price of 1 proceeds. The panel's button saves
        /// the step, hides the overlay and unlocks scrolling.
        /// </summary>
        bool _ManageFTUEFreeSongNoCoins()
        {
            UIManager uim = UIManager.Instance;
            
            string freeCat = SongData.Instance.GetAnyFreeSongCat();
            if (uim.IsFTUEFreeSongNoCoinsDone() || string.IsNullOrEmpty(freeCat))
                return false;

            if (AppCoreDatas.Instance.Coins >= SongData.Instance.Price)
                return false;
            
            _DesactiveScrollBehavior();
            _AddCoverFlowState(CoverFlowState.LockScroll);
            _lockCatId = freeCat;
            FTUEBackgroundView ftueBG = uim.GetController<FTUEBackgroundView>(ControllerViewID.FTUEBackgroundView);

            FTUEExtraInfo extraInfo = _FindChildElement<FTUEExtraInfo>("FTUEInstructionsFreeSongs");
            if (extraInfo == null)
                return false;

            extraInfo.originalParentObj = gameObject;
            string fstTxt = LocalizationManager.Instance.GetLocalizedString(2833, null);
            extraInfo.Set(fstTxt, () =>
            {
                uim.SaveFTUEFreeSongNoCoinsDone();
                uim.HideFTUEView();
                _scrollerCoverflowController.ActiveScrollBehavior(true);
                _RemoveCoverFlowState(CoverFlowState.LockScroll);
            });

            ftueBG.FtueExtraInfoObj = extraInfo;
            uim.ManageLockFTUEScreen(UIManager.FTUEID.FreeSongNoCoin, true);

            return true;
        }

        /// <summary>
        /// Needs the limited tutorial done, a free category, and a rotation change reported through
        /// the CRC. The closure keeps the CRC and saves it on dismissal, so the next check compares
        /// against it.
        /// </summary>
        bool _ManageFTUEFreeSongRotUnlock()
        {
            UIManager uim = UIManager.Instance;
            uint freeSongRotationCRC;

            string freeCat = SongData.Instance.GetAnyFreeSongCat();
            if (uim.IsFTUEFreeSongRotateDone() || !uim.IsFTUECoverflowLimitedDone() || string.IsNullOrEmpty(freeCat))
                return false;
            
            if (!uim.FreeSongRotationChanged(out freeSongRotationCRC))
                return false;

            _DesactiveScrollBehavior();
            _AddCoverFlowState(CoverFlowState.LockScroll);
            _lockCatId = freeCat;
            FTUEBackgroundView ftueBG = uim.GetController<FTUEBackgroundView>(ControllerViewID.FTUEBackgroundView);

            FTUEExtraInfo extraInfo = _FindChildElement<FTUEExtraInfo>("FTUEInstructionsFreeSongs");
            if (extraInfo == null)
                return false;

            extraInfo.originalParentObj = gameObject;
            extraInfo.Set("Il y a une nouvelle chanson gratuite à jouer !", () =>
            {
                uim.SaveFTUEFreeSongRotateDone();
                uim.SaveFTUEFreeSongRotationCRC(freeSongRotationCRC);
                uim.HideFTUEView();
                _scrollerCoverflowController.ActiveScrollBehavior(true);
                _RemoveCoverFlowState(CoverFlowState.LockScroll);
            });
            
            ftueBG.FtueExtraInfoObj = extraInfo;
            uim.ManageLockFTUEScreen(UIManager.FTUEID.FreeSongRotation, true);

            return true;
        }
        //---------------------------------
        //End FTUE
        //---------------------
        /// <summary>
        /// Used by uiManager FTUE
        /// </summary>
        public RectTransform GetRowRectTransform(string catId)
        {
            return _scrollerCoverflowController.GetRowRectTransform(catId);
        }

        /// <summary>
        /// Reloads only when SongData reports that the tutorial category was actually removed.
        /// </summary>
        public void RemoveFTUECat()
        {
            if (SongData.Instance.RemoveFTUECategory())
            {
                ReloadData();
            }
        }

        /// <summary>
        /// With true, the reload waits for the next _OnPreShow. Otherwise the rows rebuild now, the
        /// default category is stored when the controller returns one, and the pending flag is
        /// cleared.
        /// </summary>
        public void ReloadData(bool nextPreShow = false)
        {
            if (nextPreShow)
            {
                _reloadData = true;
            }
            else
            {
                DefaultSongCat defaultSongCatAndCount;
                _scrollerCoverflowController.ReloadData(out defaultSongCatAndCount);

                if (defaultSongCatAndCount != null)
                {
                    SongData.Instance.defaultSongCat = defaultSongCatAndCount;
                }

                _reloadData = false;
            }
        }

        public override void OnFTUENextStep(UIManager.FTUEID ftueId, int ftueStepIndex, bool editTool)
        {
        }

        public override void OnHideFTUE(UIManager.FTUEID ftueId, bool editTool)
        {
        }

        protected void _AddCoverFlowState(CoverFlowState state)
        {
            // Bitwise OR sets the given bits and leaves the others as they are.
            _coverFlowStates |= state;
        }

        protected void _RemoveCoverFlowState(CoverFlowState state)
        {
            // AND with the complement clears only the given bits; a combined mask clears several
            // at once.
            _coverFlowStates &= ~state;
        }

        protected bool _IsCoverFlowState(CoverFlowState state)
        {
            // With a combined mask this is true if any one of the bits is set.
            return ((_coverFlowStates & state) > 0);
        }

        /// <summary>
        /// Returns true only when the flag actually changed. Example: SongBannerUp already set with
        /// on true returns false and leaves the state as it was.
        /// </summary>
        protected bool _SwapCoverFlowState(CoverFlowState state, bool on)
        {
            if (on)
            {
                if (_IsCoverFlowState(state))
                {
                    return false;
                }
                _AddCoverFlowState(state);
            }
            else
            {
                if (!_IsCoverFlowState(state))
                {
                    return false;
                }
                _RemoveCoverFlowState(state);
            }
            return true;
        }

        /// <summary>
        /// The behavior is turned on again by ActiveScrollBehavior(true) in _ManageFTUE or in the
        /// tutorial dismissal callbacks.
        /// </summary>
        void _DesactiveScrollBehavior()
        {
            //desactive scroll behavior for a couple of frames
            UIManager.Instance.DelayFrameCall(() =>
            {
                _scrollerCoverflowController.ActiveScrollBehavior(false);
            }, 3);
        }

        /// <summary>
        /// On resume, the check runs half a second later through Invoke, which finds the method by
        /// its string name, so renaming it breaks the call.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            Debug.Log("CoverflowView: in OnApplicationPause");

            Debug.Log("CoverflowView: value of pauseStatus :"+ pauseStatus + " and IsShowed :"+ IsShowed);

            if (pauseStatus == false)//Back to app
            {
                Invoke("checkPromotIAPInDeeplink", 0.5f);

            }
        }

        void checkPromotIAPInDeeplink()
        {
            if (NotificationManager.Instance.CheckPushDeeplink())
            {
                return;
            }
        }

        /// <summary>
        /// Read at the next _OnPreShow by _HandleDisplayStateUI.
        /// </summary>
        public void SetNotEnoughCoinState()
        {
            _AddCoverFlowState(CoverFlowState.NotEnoughtCoinPP);
        }

        public void SetRateUsState()
        {
            _AddCoverFlowState(CoverFlowState.RateUsPP);
        }

        /// <summary>
        /// Skipped during a tutorial. The intro price offer comes first. Otherwise, when regen
        /// coins were gained and no welcome was shown yet, it waits until the common popup view is
        /// hidden and then opens the coin regen welcome popup.
        /// </summary>
        private void _OnNoMoreDynamicPopup(object obj)
        {
            if(_IsOneFTUEActivated)
            {
                return;
            }

            if (CheckDisplayIntroPricePopup(1.0f))
            {
                return;
            }

            if (AppCoreDatas.Instance.regenCoinGained != 0 && !_coinRegenPPWelcomeAlreadyDisplayed)
            {
                UIManager uim = UIManager.Instance;
                PopUpsCommonView popupCommonView = uim.GetController<PopUpsCommonView>(ControllerViewID.PopUpsCommonView);

                uim.WaitWhile(() =>
                {
                    return popupCommonView.State != ControllerState.Hidden;
                }, () =>
                {
                    _coinRegenPPWelcomeAlreadyDisplayed = true;

                    ControllerViewID controllerId = ControllerViewID.CoinRegenPopup;
                    CoinRegenPopup coinRegenPopup = UIManager.Instance.GetController<CoinRegenPopup>(controllerId);
                    coinRegenPopup.PopupType = CoinRegenPopup.PPType.Welcome;
                    DNAManager.Instance.SendPopupAction(controllerId.ToString(), DNAManager.PopupActionType.OpenPopup);
                    UIManager.Instance.ShowView(coinRegenPopup);
                });

            }
        }

        /// <summary>
        /// Stops at once if the manager has no countdown running. Otherwise it shows the timer and
        /// refreshes the text every 0.1 seconds until the manager reports the end, then hides it.
        /// </summary>
        IEnumerator _DisplayMaintenanceTimer()
        {
            string timeStr = "";
            if (!MasterNetManager.Instance.IsRefreshingMaintNotifTimer(ref timeStr))
            {
                yield break;
            }
            
            _SetMaintenanceTimeText(true);

            while (true)
            {
                if(!MasterNetManager.Instance.IsRefreshingMaintNotifTimer(ref timeStr))
                {
                    _SetMaintenanceTimeText(false);
                    
                    yield break;
                }

                _DisplayMaintenanceTimer(timeStr);

                yield return new WaitForSeconds(0.1f);
            }
        }

        private void _SetMaintenanceTimeText(bool val)
        {
            // A top offset of -130 makes room for the timer above the song list; 0 restores the
            // full height.
            _songListMain.offsetMax = new Vector2(_songListMain.offsetMax.x, val ? -130 : 0);
            _maintenanceTimer.gameObject.SetActive(val);
        }

        private void _DisplayMaintenanceTimer(string maintenanceTime)
        {
            List<object> paramsToPopulate = new List<object>();
            paramsToPopulate.Add(maintenanceTime);

            // The countdown string fills the single parameter of the localized text.
            _maintenanceTimer.text = LocalizationManager.Instance.GetLocalizedString(3402, paramsToPopulate);
        }

        private bool _ManagedWinbackOfferPopup()
        {
            // Marked as handled before the check, so later shows skip the offer even when none was
            // shown.
            _winbackOfferPopupManaged = true;
            
            if (AppCoreDatas.Instance.WinbackOffer)
            {
                _ShowWinbackOfferPopup();
                return true;
            }

            return false;
        }

        private static void _ShowWinbackOfferPopup()
        {
            // The popup type is set to WINBACK before ShowView, so it opens as a winback offer.
            IncentiveShopPopup incentiveShopPopup = UIManager.Instance.GetController<IncentiveShopPopup>(ControllerViewID.IncentiveShopPopup);
            incentiveShopPopup.incentiveOrWinbackType = IncentiveShopPopup.IncentiveOrWinbackType.WINBACK;
            UIManager.Instance.ShowView(incentiveShopPopup);
        }
    }
}
