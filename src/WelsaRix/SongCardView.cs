/*
 * Runs the song card module shown for the current song: it shows the title, builds one selectable
 * coach item per coach, and switches the layout between the master and the other players. Only the
 * master can start; _PayPerPlay launches at once in a VIP room or for free songs, asks for VIP or
 * coins through a popup, or plays a coin animation before sending the coin purchase.
 * _authorizeStartBtn blocks repeated starts while a launch is under way. Events registered on show
 * react to wallet, download, map loading and room VIP changes, and hiding deactivates coach items
 * for reuse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils;
using Localization;

namespace WelsaRix
{
public class SongCardView : ControllerView
{
    #region Serializable fields
    [Header("Play Buttons")]
    [SerializeField] Button _startButton = null;
    [SerializeField] Animator _animationContButton = null;
    [SerializeField] LocalizedText _pppPriceText = null;
    [SerializeField] GameObject _bottomBar = null;

    [Header("UI Handle button")]
    [SerializeField] GameObject _priceTag = null;
    [SerializeField] Image _songTagObject = null;
    [SerializeField] Sprite[] _songSprite;

    [Header("Coin prefab instantiation")]
    [SerializeField] GameObject _coinPrefabParent = null;
    [SerializeField] GameObject _coinPrefab = null;

    [Header("Coach Selection")]
    [Range(0, 4)] public int maxCoachPerLine = 4;
    [SerializeField] ToggleGroup _coachToggleGroup = null;
    [SerializeField] GameObject _coachItemPrefab = null;
    /// <summary>
    /// Line containers, filled in order; there must be enough of them for the song's coach count,
    /// and their children are the reusable coach items.
    /// </summary>
    [SerializeField] GameObject[] _lines = null;
    [SerializeField] Text _instructionText = null;
    [SerializeField] LocalizedText _slaveMasterRoomTxt = null;

    [Header("Song infos")]
    [SerializeField] TextScroller _songTitleScrolling = null;
    [SerializeField] LocalizedText _songTitle = null;

    [Header("Never Dance Alone")]
    [SerializeField] GameObject _neverDanceAloneObj = null;
    #endregion

    #region Private fields
    Animator _animatorSongCardView = null;
    Toggle _neverDanceAloneToggle;
    Animator _neverDanceAloneAnimator;
    /// <summary>
    /// Last read state of the never-dance-alone toggle; seeded from AppCoreDatas.ghostOn on each
    /// show.
    /// </summary>
    bool _isNeverDanceAloneToggled = true;

    const string _pppExclusiveTriggerName = "isPPPExclusive";
    const string _vipExclusiveTriggerName = "isVIPExclusive";
    const string _clearedForPlayTriggerName = "isClearedForPlay";
    const string _freeTriggerName = "isFree";
    #endregion

    /// <summary>
    /// Guards _PayPerPlay against repeated starts; cleared when a launch or coin purchase begins,
    /// set again on show, in _SendSongLaunched and when coins are short.
    /// </summary>
    bool _authorizeStartBtn = false;

    #region ControllerView implementation
    /// <summary>
    /// Sets the view id and type, spawns the coin object, caches components, and wires the start
    /// button and the toggle.
    /// </summary>
    protected override void _OnInitialize()
    {
        _id = ControllerViewID.SongCardView;
        _type = ViewType.Module;
        _InstantiateCoin();         
        _animatorSongCardView = GetComponent<Animator>();
        _neverDanceAloneToggle = _neverDanceAloneObj.GetComponent<Toggle>();
        _neverDanceAloneAnimator = _neverDanceAloneObj.GetComponent<Animator>();

        // The click sound plays at once through a plain listener, while the start itself goes
        // through UIManager's delayed click action; that action allows multiple clicks, so
        // _authorizeStartBtn is what stops a second launch.
        _startButton.onClick.AddListener(delegate
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
        });
        UIManager.Instance.AddDelayedButtonClickAction(_startButton, delegate
        {
            _PayPerPlay();
        }, allowMultipleButtonClicks: true);

        // The new toggle value is ignored and read again from the toggle; passing true makes user
        // changes play the checkbox sound, unlike the silent sync in _OnPreShow.
        _neverDanceAloneToggle.onValueChanged.AddListener(delegate (bool isValueChanged) {
            _OnNeverDanceAloneValueChanged(true);
        });        
    }

    /// <summary>
    /// Creates one coin object from _coinPrefab and places it under _coinPrefabParent.
    /// </summary>
    void _InstantiateCoin()
    {
        GameObject currentCoin = Instantiate(_coinPrefab);
        currentCoin.SetParent(_coinPrefabParent);
    }

    /// <summary>
    /// Order matters here: song info and coaches are built before the master or other-player
    /// layout, and the toggle is synced from ghostOn before _OnNeverDanceAloneValueChanged sends
    /// its state.
    /// </summary>
    protected override void _OnPreShow(ControllerView contrViewTohide)
    {
        _RegisterEvent(EventSignal.WalletChange, _LaunchSongLoadingView);
        _RegisterEvent(EventSignal.SongDownloaded, _OnSongDownloaded);
        _RegisterEvent(EventSignal.MapIsLoading, _LaunchSongLoadingView);
        _RegisterEvent(EventSignal.RoomVIPUpdated, _HandleRoomVIPStatusChanged);

        _UpdateSongInfos();
        _DisplayCoach();
        _HandleMasterSlaveUI();

        // Reopens the start button for this showing of the card.
        _authorizeStartBtn = true;

        _isNeverDanceAloneToggled = AppCoreDatas.Instance.ghostOn;
        _neverDanceAloneToggle.isOn = _isNeverDanceAloneToggled;
        // Called without sound, so restoring the saved state is silent but still sends the ghosts
        // setting.
        _OnNeverDanceAloneValueChanged();

        UIManager.Instance.CoinsParticules1.gameObject.SetActive(true);

        UIManager uim = UIManager.Instance;

        // The multiple-coach FTUE starts only when it is not yet done and the current song has
        // more than one coach.
        if (!uim.IsFTUEMultipleCoachDone() && SongData.Instance.GetCoachCount(GameManager.Instance.CurrentSongID) > 1)
        {
            _ManageMultipleCoachFTUE();
        }
    }

    /// <summary>
    /// Returns false, leaving the back action unhandled here, while the shop view is showing.
    /// Otherwise it hides any pending FTUE, tells the connection the song is deselected, hides this
    /// card and returns true.
    /// </summary>
    protected override bool _OnBack(bool fromKey)
    {
        UIManager uim = UIManager.Instance;
        bool isShopViewShowed = uim.GetController<ShopView>(ControllerViewID.ShopView).IsShowed;
        if (isShopViewShowed)
        {
            return false;
        }

        //Hide the Ftue if needed
        if (!UIManager.Instance.IsFTUEMultipleCoachDone())
        {
            UIManager.Instance.HideFTUEView();
        }

        //If the current page is not coverFlow anymore, we don't want the controller to go on the coverflow view
        bool isCoverFlowPage = uim.CurrentPage == ControllerViewID.CoverFlowView;
        // The cover expand view is hidden only for the master, and only while the coverflow page
        // is current.
        if (isCoverFlowPage && AppCoreDatas.Instance.PlayerIsMaster)
        {
            UIManager.Instance.HideView(ControllerViewID.CoverExpandView);
        }

        ConnectionManager.Instance.SendDeSelectSongObject();
        UIManager.Instance.HideView(this);
        return true;
    }

    /// <summary>
    /// Undoes what showing set up: coach items are deactivated and unchecked for reuse, scrolling
    /// stops, the start button animation returns to its static state, and the coin particles are
    /// turned off.
    /// </summary>
    protected override void _OnPreHide(ControllerView contrViewToShow)
    {
        _HideInstanciateCoach();
        _songTitleScrolling.StopScrolling();

        _animationContButton.SetTrigger("OnlyBumpBtnStatic");
        UIManager.Instance.CoinsParticules1.gameObject.SetActive(false);

        UIManager.Instance.HideFTUEView();
    }
    #endregion

    #region Song mechanic
    /// <summary>
    /// Sets the localized title text only when the field is assigned, but starts scrolling in every
    /// case.
    /// </summary>
    void _UpdateSongInfos()
    {
        if (_songTitle)
        {
            _songTitle.SetText(SongData.Instance.GetSong(GameManager.Instance.CurrentSongID).name);
        }
        _songTitleScrolling.StartScrolling();
    }

    /// <summary>
    /// Rebuilds the master or other-player layout whenever the master changes, and reports the
    /// change as handled.
    /// </summary>
    protected override bool _OnMasterChanged(WelsaRix.ControllerChange controllChange)
    {
        _HandleMasterSlaveUI();
        return true;
    }

    void _HandleMasterSlaveUI()
    {
        string currentSongID = GameManager.Instance.CurrentSongID;
        SongData songData = SongData.Instance;

        bool isMaster = AppCoreDatas.Instance.PlayerIsMaster;
        // Each branch resets the opposite trigger before setting its own, so a trigger the
        // Animator has not yet consumed cannot flip the layout back.
        if (isMaster)
        {
            _animatorSongCardView.ResetTrigger("Slave");
            _animatorSongCardView.SetTrigger("Master");

            // The never-dance-alone control is shown to the master only after the song-complete
            // FTUE is done; while it is inactive, _OnNeverDanceAloneValueChanged does nothing.
            _neverDanceAloneObj.SetActive(UIManager.Instance.IsFTUESongCompleteDone());

            _HandleMasterBtns(songData, currentSongID);
        }
        else     
        {
            // Other players see a localized message with the master's name inserted as its
            // parameter.
            List<object> parameters = new List<object>() { AppCoreDatas.Instance.MasterName };
            string slaveTextLocalization = LocalizationManager.Instance.GetLocalizedString((int)LocalizedTextID.SlaveClickSongView, parameters);
            _slaveMasterRoomTxt.SetText(slaveTextLocalization);

            _animatorSongCardView.ResetTrigger("Master");
            _animatorSongCardView.SetTrigger("Slave");            
        }
    }

    /// <summary>
    /// Sets the price tag and song tag for the master according to song type. Free songs use the
    /// first sprite and VIP songs the second; coin songs hide the tag and leave the price tag to
    /// the room VIP state. With no current song, the tag stays visible and its sprite is left as it
    /// was.
    /// </summary>
    void _HandleMasterBtns(SongData songData, string songID)
    {
        _songTagObject.gameObject.SetActive(true);
        if (string.IsNullOrEmpty(songID))
        {
            return;
        }
        SongData.SongType songType = songData.GetSongType(songID);
        switch (songType)
        {
        case SongData.SongType.Free:
            _priceTag.SetActive(false);
            _songTagObject.sprite = _songSprite[0];
            break;
        case SongData.SongType.PayCoins:
            //Bug managment
            _HandleRoomVIPStatusChanged(AppCoreDatas.Instance.IsRoomVIP);
            _songTagObject.gameObject.SetActive(false);
            break;
        case SongData.SongType.Vip:
            _priceTag.SetActive(false);
            _songTagObject.sprite = _songSprite[1];
            break;
        default:
            break;
        }
    }

    /// <summary>
    /// Handler for RoomVIPUpdated, whose argument is cast to bool. Only coin songs react: in a VIP
    /// room the price tag is hidden, otherwise it shows the formatted SongData price.
    /// </summary>
    void _HandleRoomVIPStatusChanged(object o)
    {
        string songID = GameManager.Instance.CurrentSongID;
        if (string.IsNullOrEmpty(songID))
        {
            return;
        }
        SongData.SongType songType = SongData.Instance.GetSongType(songID);
        if (songType == SongData.SongType.PayCoins)
        {
            bool isRoomVip = (bool)o;
            _priceTag.SetActive(!isRoomVip);
            if (!isRoomVip)
            {
                double songCost = SongData.Instance.Price;
                string priceString = StringProcessor.FormatCoinPrice(songCost);
                _pppPriceText.SetText(priceString);                
            }
        }

    }
    #endregion

    #region PayPerPlay
    /// <summary>
    /// Start button action, ignored unless starting is allowed and this player is master. In a VIP
    /// room the song launches whatever its type. Otherwise a VIP song opens the VIP popup, a coin
    /// song checks the wallet, and a free song launches directly.
    /// </summary>
    void _PayPerPlay()
    {
        if(!_authorizeStartBtn || !AppCoreDatas.Instance.PlayerIsMaster)
        {
            return;
        }

        UIManager uim = UIManager.Instance;
        GameManager gameManager = GameManager.Instance;

        bool isRoomVip = AppCoreDatas.Instance.IsRoomVIP;

        if(isRoomVip)
        {
            // Blocked before sending so that a second delayed click cannot launch twice;
            // _SendSongLaunched opens it again.
            _authorizeStartBtn = false;
            ConnectionManager.Instance.SendSongLaunched(gameManager.CurrentSongID);
            _SendSongLaunched();
        }
        else
        {
            SongData songData = SongData.Instance;
            SongData.SongType songType = songData.GetSongType(gameManager.CurrentSongID);

            if (songType == SongData.SongType.Vip)
            {
                MetaPopup meta = uim.GetController<MetaPopup>(ControllerViewID.MetaPopup);
                //Ask to be vip
                _DisplayPPNotEnoughtCoinOrNotVIP((int)LocalizedTextID.triggerVIPInstruction);
            }
            else if (songType == SongData.SongType.PayCoins)
            {
                // Locked while the wallet check and the coin animation run. Example: with a price
                // of 100 and 80 coins, the coin popup opens and the button unlocks again; with 150
                // coins the animation runs and the purchase is sent from its callback.
                _authorizeStartBtn = false;
                int songPrice = SongData.Instance.Price;
                if (AppCoreDatas.Instance.Coins < songPrice)
                {
                    //Ask to be purchase coin
                    _DisplayPPNotEnoughtCoinOrNotVIP((int)LocalizedTextID.triggerCoinInstruction);
                    _authorizeStartBtn = true;
                }
                else
                {
                    // The purchase request and the launch happen only when the particle animation
                    // reports completion, which is also where the coin sound is stopped.
                    _ParticlesAndCoinTween(songPrice, delegate ()
                    {                        
                        _animationContButton.SetTrigger("OnlyBumpBtnStatic");
                        //Buy Song with coin
                        string itemId = gameManager.CurrentSongID;
                        DNAManager.Instance.storeCoinsAction = DNAManager.StoreCoinsAction.SongPurchase;
                        DNAManager.Instance.itemID = gameManager.CurrentSongID;
                        ConnectionManager.Instance.VirtualPayPerPlayPurchase(itemId);
                        AudioManagerScript.Instance.Stop(SoundIDEnum.Shop_Coins_Loose);
                        _SendSongLaunched();
                    });
                }
            }
            else if (songType == SongData.SongType.Free)
            {
                _authorizeStartBtn = false;
                ConnectionManager.Instance.SendSongLaunched(gameManager.CurrentSongID);
                _SendSongLaunched();
            }
        }
    }

    /// <summary>
    /// Plays the coin-spend feedback: it bumps the start button, emits particles using the header's
    /// coin container and the start button background as the two transforms, and calls the callback
    /// when the particles finish.
    /// </summary>
    void _ParticlesAndCoinTween(double itemPrice, UnityAction callbackFinishedParticleCoin)
    {
        _animationContButton.SetTrigger("OnlyBumpBtnBumping");
        ControllerView headerView = UIManager.Instance.GetController(ControllerViewID.HeaderView);
        Transform coinGainObjectTransform = headerView.gameObject.FindGameObject("CoinGainContainer").transform;

        Transform coinLooseObjectTransform = _startButton.gameObject.FindGameObject("BtnCont").gameObject.FindGameObject("Background").transform;

        AudioManagerScript.Instance.Play(SoundIDEnum.Shop_Coins_Loose);
        var currentParticles = UIManager.Instance.CoinsParticules1;
        currentParticles.Emits(0, coinGainObjectTransform, coinLooseObjectTransform, callbackFinishedParticleCoin);

        // The wallet counter tween reuses the particle duration so both end together. For example,
        // 500 coins and a price of 100 animate the counter from 500 to 400.
        float particlesDuration = currentParticles.values[0].duration;

        MonetizationView monetizationView = UIManager.Instance.GetController(ControllerViewID.MonetizationView).GetComponent<MonetizationView>();
        monetizationView.TweenDuration = particlesDuration;
        monetizationView.CoinAnimation(AppCoreDatas.Instance.Coins, AppCoreDatas.Instance.Coins - (int)itemPrice);
    }


    /// <summary>
    /// Opens a two-button popup with the given localized text, after its markers are removed and
    /// its new lines replaced. The first button closes the popup; the second hides it and, once it
    /// is hidden, opens the shop and records this card as the shop source.
    /// </summary>
    void _DisplayPPNotEnoughtCoinOrNotVIP(int localizedTextContent)
    {
        UIManager uim = UIManager.Instance;
        MetaPopup meta = uim.GetController<MetaPopup>(ControllerViewID.MetaPopup);
        string textContent = LocalizationManager.Instance.GetLocalizedString(localizedTextContent);
        string textAfterRemovingMarkers = StringProcessor.RemoveMarkers(textContent);
        string textAfterAddingNewLine = StringProcessor.RemplaceNewLine(textAfterRemovingMarkers);
        List<int> buttonText = new List<int>()
        {
            (int)LocalizedTextID.PopupClose,
            (int)LocalizedTextID.PopupSongNotPPPTextBtn
        };
        meta.SetTwoButtonsPopup(textAfterAddingNewLine,
                                delegate {
                                    AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
                                    uim.HideView(meta);
                                }, 
                                //Go To shop
                                delegate
                                    {
                                        AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
                                        uim.HideView( meta, 
                                                      onViewHidden: delegate 
                                                      {
                                                        UIManager.Instance.ShowShopView();
                                                        DNAManager.Instance.shopViewSource = DNAManager.ShopViewSource.SongCardView;
                                                      });
                                    }, 
                                buttonText);
        uim.ShowView(meta);
    }

    /// <summary>
    /// Shared launch step: reopens the start button, shows the loading view, hides the bottom bar
    /// holding the coach items, and plays the continue sound.
    /// </summary>
    void _SendSongLaunched()
    {
        _authorizeStartBtn = true;
        UIManager.Instance.ShowView(ControllerViewID.LoadingView);
        _bottomBar.SetActive(false);
        AudioManagerScript.Instance.Play(SoundIDEnum.ContinueEnabled);
    }

    /// <summary>
    /// Handler for WalletChange and MapIsLoading. It marks the limited coverflow FTUE done and
    /// removes its cat, then shows the song loading view; if the loading view is showing, it waits
    /// for that view to finish hiding first.
    /// </summary>
    void _LaunchSongLoadingView(object obj = null)
    {
        UIManager uim = UIManager.Instance;
        uim.SaveFTUECoverflowLimitedDone();
        CoverFlowView coverflow = uim.GetController<CoverFlowView>(ControllerViewID.CoverFlowView);
        coverflow.RemoveFTUECat();
        LoadingView loadingView = uim.GetController<LoadingView>(ControllerViewID.LoadingView);
        if (loadingView.IsShowed)
        {
            uim.HideView(loadingView, onViewHidden:_LoadingViewFinished);
        }
        else
        {
            _LoadingViewFinished();
        }
    }

    void _LoadingViewFinished()
    {
        UIManager.Instance.ShowView(ControllerViewID.SongLoadingView);
    }

    /// <summary>
    /// Skipped while the toggle is not active in the hierarchy, so nothing is read or sent then.
    /// Otherwise it caches the toggle state, drives the animator, optionally plays a checkbox
    /// sound, and sends the state to the connection.
    /// </summary>
    void _OnNeverDanceAloneValueChanged(bool shouldPlaySound = false)
    {
        if (!_neverDanceAloneToggle.gameObject.activeInHierarchy)
        {
            return;
        }

        _isNeverDanceAloneToggled = _neverDanceAloneToggle.isOn;
        _neverDanceAloneAnimator.SetBool("isOn", _isNeverDanceAloneToggled);

        if (shouldPlaySound)
        {
            if (_isNeverDanceAloneToggled)
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.Checkbox_On);
            }
            else
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.Checkbox_Off);
            }
        }

        // The flag sent is the inverse of the toggle: toggle on sends false for ghosts disabled.
        ConnectionManager.Instance.SendGhostsDisable(GameManager.Instance.CurrentSongID, !_isNeverDanceAloneToggled);
    }

    /// <summary>
    /// Rebuilds the coach items when the downloaded song is the current one; downloads of other
    /// songs are ignored.
    /// </summary>
    void _OnSongDownloaded(object arg)
    {
        string songID = arg as string;
        if (songID == GameManager.Instance.CurrentSongID)
        {
            _HideInstanciateCoach();
            _DisplayCoach();
        }
    }
    #endregion

    #region Coach Instantiate
    /// <summary>
    /// The bottom bar is shown only when the song has at least one coach.
    /// </summary>
    void _DisplayCoach()
    {
        int coachAmount = _InstantiateCoachV();        
        _bottomBar.SetActive(coachAmount > 0);
    }

    /// <summary>
    /// Places one coach item per coach, filling each line up to maxCoachPerLine before moving to
    /// the next. It reuses existing children, instantiates the rest, then highlights one item.
    /// Returns the song's coach count, even when it stops early on a missing line.
    /// </summary>
    int _InstantiateCoachV()
    {
        int coachAmount = SongData.Instance.GetCoachCount(GameManager.Instance.CurrentSongID);
        int instantiateCoachAmount = CountChildLineCoach();
        // Example: 5 coaches with 4 per line gives ceil(1.25) = 2 lines, holding four items and
        // then one; 0 coaches gives 0 lines and no highlight.
        int numberOfLines = Mathf.CeilToInt(1.0f * coachAmount / maxCoachPerLine);

        int placedCoaches = 0;

        List<GameObject> instancedCoaches = new List<GameObject>();
        //Create lines
        for (int line = 0; line < numberOfLines; line++)
        {
            GameObject currentLine = _lines[line];
            if (currentLine == null)
            {
                Debug.LogError("SongCardView: missing Line" + line + " prefab!");
                return coachAmount;
            }

            bool shouldUpdateCoach = false;
            //Create coachs
            for (int coach = 0; coach < maxCoachPerLine; ++coach)
            {
                // Once every coach is placed, the method highlights and returns from inside the
                // loop. A single coach was already highlighted below, which is why the count is
                // checked here.
                if (placedCoaches >= coachAmount)
                {
                    if (coachAmount > 1)
                    {
                        _HighlightCoach(instancedCoaches, coachAmount);
                    }
                    return coachAmount;
                }
                GameObject currentCoach;

                // Existing children are reused by their index in the line.
                if (placedCoaches + 1 > instantiateCoachAmount || instantiateCoachAmount == 0)
                {
                    currentCoach = Instantiate(_coachItemPrefab);
                    shouldUpdateCoach = true;
                }
                else
                {
                    currentCoach = currentLine.transform.GetChild(coach).gameObject;
                    currentCoach.SetActive(true);
                    shouldUpdateCoach = false;
                }
                instancedCoaches.Add(currentCoach);
                CoachInSelection current = currentCoach.GetComponent<CoachInSelection>();
                current.CoachSetup(currentLine.transform, placedCoaches, _coachToggleGroup, _PlayCoachSelectionAudio, shouldUpdateCoach);

                placedCoaches++;

                // A single coach is highlighted right after it is placed.
                if (coachAmount == 1)
                {
                    _HighlightCoach(instancedCoaches, coachAmount);
                }
            }
        }

        // Reached only when the last line is exactly full, for example 4 coaches with 4 per line.
        if (coachAmount > 1)
        {
            _HighlightCoach(instancedCoaches, coachAmount);
        }
        return coachAmount;
    }

    /// <summary>
    /// Shows the instruction text only when there are several coaches, and then picks one at
    /// random. Random.Range with ints excludes the upper bound, so the index runs from 0 to
    /// numberCoach - 1. The picked toggle is switched on only for a single coach or after the
    /// multiple-coach FTUE is done.
    /// </summary>
    void _HighlightCoach(List<GameObject> coachList, int numberCoach)
    {
        int selectedCoachId = 0;
        bool isMultiple = numberCoach != 1;
        _instructionText.gameObject.SetActive(isMultiple);

        if (isMultiple)
        {
            selectedCoachId = UnityEngine.Random.Range(0, numberCoach);
        }

        GameObject currentCoachObj = coachList[selectedCoachId];

        if (numberCoach == 1 || UIManager.Instance.IsFTUEMultipleCoachDone())
        {
            currentCoachObj.GetComponent<Toggle>().isOn = true;
        }
    }

    /// <summary>
    /// Maps coach indices 0 to 5 to the Player1 to Player6 sounds; any other index plays nothing.
    /// </summary>
    void _PlayCoachSelectionAudio(int coachID)
    {
        switch (coachID)
        {
            case 0:
                {
                    AudioManagerScript.Instance.Play(SoundIDEnum.Player1);
                    break;
                }
            case 1:
                {
                    AudioManagerScript.Instance.Play(SoundIDEnum.Player2);
                    break;
                }
            case 2:
                {
                    AudioManagerScript.Instance.Play(SoundIDEnum.Player3);
                    break;
                }
            case 3:
                {
                    AudioManagerScript.Instance.Play(SoundIDEnum.Player4);
                    break;
                }
            case 4:
                {
                    AudioManagerScript.Instance.Play(SoundIDEnum.Player5);
                    break;
                }
            case 5:
                {
                    AudioManagerScript.Instance.Play(SoundIDEnum.Player6);
                    break;
                }
        }
    }
    /// <summary>
    /// Deactivates and unchecks every coach item but keeps it as a child, so CountChildLineCoach
    /// still counts it for reuse.
    /// </summary>
    void _HideInstanciateCoach()
    {
        foreach (GameObject line in _lines)
        {
            int childCount = line.transform.childCount;
            for (int i = childCount - 1; i >= 0; i--)
            {
                line.transform.GetChild(i).gameObject.SetActive(false);
                line.transform.GetChild(i).GetComponent<Toggle>().isOn = false;
            }
        }
    }

    /// <summary>
    /// Total number of coach items across all lines, active or not.
    /// </summary>
    int CountChildLineCoach()
    {
        int sum = 0;
        for (int i = 0; i < _lines.Length; ++i)
        {
            sum += _lines[i].transform.childCount;
        }
        return sum;
    }
    #endregion

    #region FTUE
    /// <summary>
    /// Finds the FTUEExtraInfo under this card, including inactive objects; if there is none,
    /// nothing happens. Otherwise it records this card as its original parent, locks the screen for
    /// the multiple-coach FTUE, and hands the info to the FTUE background view.
    /// </summary>
    void _ManageMultipleCoachFTUE()
    {
        //FTUE Multiple Coach
        FTUEExtraInfo ftueExtraInfo = this.gameObject.GetComponentInChildren<FTUEExtraInfo>(true);
        if (ftueExtraInfo == null)
        {
            return;
        }

        ftueExtraInfo.originalParentObj = this.gameObject;

        UIManager.Instance.ManageLockFTUEScreen(ControllerView.Manager.FTUEID.MultipleCoach, true);
        FTUEBackgroundView ftueBG = UIManager.Instance.GetController<FTUEBackgroundView>(ControllerViewID.FTUEBackgroundView);

        ftueBG.FtueExtraInfoObj = ftueExtraInfo;
    }

    #endregion
}
}
