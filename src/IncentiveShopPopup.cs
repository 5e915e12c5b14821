/*
 * Popup that sends the player to the shop in one of two variants, incentive or winback, chosen by
 * incentiveOrWinbackType before showing. _OnInitialize wires the buttons, scroll-snap events and
 * page dots once, and captures the start position. _OnPreShow swaps the content and button labels
 * on every opening and restores that position. Update auto-advances the carousel every
 * _timeNextPage seconds, wrapping to the first page, and pauses while a page change is in
 * progress. Opening, closing and going to the shop are all reported through DNAManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.UI.Extensions;
using UnityEngine.EventSystems;
using Localization;

public class IncentiveShopPopup : WelsaRix.ControllerView
{
  [Header("Button")]
  [SerializeField] Button _validateButton;
  [SerializeField] Button _noThanksButton;
  [Header("Scrolling")]
  [SerializeField] HorizontalScrollSnap _horizontalScrollSnap;
  [SerializeField] Transform _parentListPageShowedItems;
  [Header("EmptyDot")]
  [SerializeField] Texture _emptyDotTexture;
  [SerializeField] Material _emptyDotMaterial;
  [Header("FullDot")]
  [SerializeField] Texture _fullDotTexture;
  [SerializeField] Material _fullDotMaterial;
  [Header("Timer until next page")]
  [SerializeField] int _timeNextPage = 5;

  /// <summary>
  /// _canSwitchPageAutomaticly is cleared when a page change starts and set when it ends.
  /// _cheatSwitchPageAutomaticly, set on every show, makes the next Update set it back to true, so
  /// auto switching resumes even if the popup was hidden during a change.
  /// </summary>
  private bool _canSwitchPageAutomaticly = true, _cheatSwitchPageAutomaticly = true;

  [Header("Winback / Incentive")]
  [SerializeField] RectTransform _winbackCont;
  [SerializeField] Text _winbackNicknameText;
  [SerializeField] RectTransform _incentiveCont;
  /// <summary>
  /// Read by _OnPreShow to pick containers and labels and by Update every frame, so it has to be
  /// set before the popup is shown.
  /// </summary>
  [HideInInspector] public IncentiveOrWinbackType incentiveOrWinbackType = IncentiveOrWinbackType.NONE;
  public enum IncentiveOrWinbackType { NONE, INCENTIVE, WINBACK };

  /// <summary>
  /// Seconds accumulated since the last page switch; reset when a switch starts or the auto switch
  /// fires.
  /// </summary>
  private float _timer;
  private RectTransform _rectTransform;
  /// <summary>
  /// Captured once at initialization and restored on every show, so any earlier movement of the
  /// popup is undone.
  /// </summary>
  private Vector2 _anchoredPositionInit;

  protected override void _OnInitialize()
  {
    _id = WelsaRix.ControllerViewID.IncentiveShopPopup;
    _type = WelsaRix.ControllerView.ViewType.Popup;
    _validateButton.onClick.AddListener(() =>
    {
      WelsaRix.AudioManagerScript.Instance.Play(WelsaRix.SoundIDEnum.Snap);
      WelsaRix.UIManager.Instance.ShowView(WelsaRix.ControllerViewID.ShopView);

      // The shop action is tagged by variant; NONE and INCENTIVE both report
      // OpenShopFromIncentive.
      WelsaRix.DNAManager.PopupActionType actionType = WelsaRix.DNAManager.PopupActionType.OpenShopFromIncentive;
      if (incentiveOrWinbackType == IncentiveOrWinbackType.WINBACK)
      {
        actionType = WelsaRix.DNAManager.PopupActionType.OpenShopFromWinBack;
      }

      WelsaRix.DNAManager.Instance.SendPopupAction(WelsaRix.ControllerViewID.ShopView, actionType);


    });

    _noThanksButton.onClick.AddListener(() =>
    {
      WelsaRix.AudioManagerScript.Instance.Play(WelsaRix.SoundIDEnum.SnapBack);

      WelsaRix.UIManager.Instance.HideView(this);
      WelsaRix.DNAManager.Instance.SendPopupAction(Id, WelsaRix.DNAManager.PopupActionType.ClosePopup);
    });

    // Dots follow the snapped page; starting a change pauses auto switching and restarts the
    // timer, and ending one allows it again.
    _horizontalScrollSnap.OnSelectionPageChangedEvent.AddListener((pageShowed) => { _CurrentPageShowed(pageShowed); });
    _horizontalScrollSnap.OnSelectionChangeStartEvent.AddListener(() => { _canSwitchPageAutomaticly = false; _timer = 0; });
    _horizontalScrollSnap.OnSelectionChangeEndEvent.AddListener((pageShowed) => { _canSwitchPageAutomaticly = true; });
    // Marks the starting page's dot before any selection event has fired.
    _CurrentPageShowed(_horizontalScrollSnap.StartingScreen);

    _rectTransform = GetComponent<RectTransform>();
    _anchoredPositionInit = _rectTransform.anchoredPosition;
  }

  protected override WelsaRix.ControllerView.PopupCustomBack _GetCustomBackgroundType()
  {
    return WelsaRix.ControllerView.PopupCustomBack.None;
  }

  protected override void _OnPreShow(WelsaRix.ControllerView contrViewToHide)
  {

    _SwapIncentiveWinback();

    _rectTransform.anchoredPosition = _anchoredPositionInit;
    _cheatSwitchPageAutomaticly = true;

    WelsaRix.DNAManager.Instance.SendPopupAction(WelsaRix.ControllerViewID.IncentiveShopPopup, WelsaRix.DNAManager.PopupActionType.OpenPopup);
  }

  protected override void _OnPreHide(WelsaRix.ControllerView contrViewToShow)
  {
    WelsaRix.UIManager.Instance.GetController<WelsaRix.HeaderView>(WelsaRix.ControllerViewID.HeaderView).ManageButtonsDisplay();

  }

  protected override bool _OnBack(bool fromKey)
  {
    WelsaRix.UIManager.Instance.HideView(this);
    return true;
  }

  public void PlayAnimationSlide(bool slideIn)
  {
    string animName = slideIn ? "CustomSlideIn" : "CustomSlideOut";
    StartCoroutine(PlayCustomAnimation(animName));
  }

  /// <summary>
  /// Dot i gets the full texture and material only when i equals pageShowed, and every other child
  /// gets the empty pair. The children of _parentListPageShowedItems must therefore match the pages
  /// in order, and each needs a RawImage.
  /// </summary>
  private void _CurrentPageShowed(int pageShowed)
  {
    for (int i = 0; i < _parentListPageShowedItems.childCount; i++)
    {
      RawImage dotRawImage = _parentListPageShowedItems.GetChild(i).GetComponent<RawImage>();
      bool isSelected = i == pageShowed;
      dotRawImage.texture = isSelected ? _fullDotTexture : _emptyDotTexture;
      dotRawImage.material = isSelected ? _fullDotMaterial : _emptyDotMaterial;
    }
  }
  void Update()
  {
    // The winback variant never auto-advances; Update stops before touching the timer.
    if (incentiveOrWinbackType == IncentiveOrWinbackType.WINBACK) return;

    if (_cheatSwitchPageAutomaticly)
    {
      _cheatSwitchPageAutomaticly = false;
      _canSwitchPageAutomaticly = true;
    }
    if (!_canSwitchPageAutomaticly) return;

    _timer += Time.deltaTime;
    // Example: with _timeNextPage 5, the switch happens on the first frame where the accumulated
    // time exceeds 5 seconds; _timer restarts from 0 and drops any surplus.
    if (_timer > _timeNextPage)
    {
      _timer = 0;
      // On the last page, where CurrentPage equals ChildObjects.Length - 1, it wraps to page 0;
      // otherwise it moves one screen on. With three pages the order is 0, 1, 2, 0.
      if (_horizontalScrollSnap.CurrentPage == (_horizontalScrollSnap.ChildObjects.Length - 1))
      {
        _horizontalScrollSnap.ChangePage(0);
      }
      else
      {
        _horizontalScrollSnap.NextScreen();
      }
    }
  }

  private void _SwapIncentiveWinback()
  {
    // These are the incentive localization ids; winback replaces the validate id and keeps the
    // no-thanks id.
    int validateLocId = 3613;
    int noThanksLocId = 3614;
    int titleLocId = 3609;

    bool isWinback = incentiveOrWinbackType == IncentiveOrWinbackType.WINBACK;
    _winbackCont.gameObject.SetActive(isWinback);
    _incentiveCont.gameObject.SetActive(!isWinback);

    if (isWinback) {
      titleLocId = 3618;
      validateLocId = 3619;

      // The player name is the single argument formatted into the localized nickname string.
      List<object> args = new List<object>();
      args.Add(WelsaRix.AppCoreDatas.Instance.PlayerName);
      _winbackNicknameText.text = Localization.LocalizationManager.Instance.GetLocalizedString(3623, args);
    }

    // Each label is a child named Text under the button's parent, not under the button itself, and
    // it must carry a LocalizedText.
    _validateButton.transform.parent.gameObject.FindGameObject("Text").GetComponent<LocalizedText>().SetLocId(validateLocId);
    _noThanksButton.transform.parent.gameObject.FindGameObject("Text").GetComponent<LocalizedText>().SetLocId(noThanksLocId);
  }

}
