/*
 * Coverflow card that offers coins for watching a rewarded video. The button shows a loading view
 * and asks AdManager to play a video with two callbacks: one that reports a successful reward to
 * the server, and one that hides the loading view and then requests the next video. OnEnable
 * refreshes the card from AdManager.displayRewardVideo and subscribes to the eligibility event,
 * and OnDisable unsubscribes, so the card only reacts while enabled.
 */
using System.Collections.Generic;
using WelsaRix;
using Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils;

public class RewardedVideoShop : BaseObjectCoverflowScroll
{
    private RewardedVideoData _rewardedVideoData;

    [Header("UI")]
    [SerializeField] private LocalizedText _secondSubHeader=null;
    [SerializeField] private Button _rewardedVideoBtn=null;
    [SerializeField] private LocalizedText _expectedVideoCoinReward=null;

    private Animator _animator;


    private void Awake()
    {
        // The Animator must sit on the button object itself, since the CanPlay flag is set on it
        // later.
        _animator = _rewardedVideoBtn.GetComponent<Animator>();
    }

    private void Start()
    {
        _rewardedVideoBtn.onClick.AddListener(() =>
        {
            UIManager.Instance.ShowView(ControllerViewID.LoadingView, null);
            
             AdManager.Instance.ShowRewardVideo(DNAManager.AdsPlacementFrom.PostGameLaunch,_CallbackRewardReceived,_CallbackVideoWatched);
        });
        
        // Set only once in Start, so a later change to the reward amount is not shown until the
        // card is rebuilt.
        _expectedVideoCoinReward.SetText("+"+StringProcessor.FormatCoinPrice(AppCoreDatas.Instance.VideoRewardValue.videoRewardAmount));
    }

    private void _CallbackRewardReceived(bool videoWatchedSuccess)
    {
        if (videoWatchedSuccess)
        {
            // Only a successful watch is reported to the server; a failed one does nothing.
            ConnectionManager.Instance.SendUpdateVideoRewardStatus();
        }
        else
        {
        }
    }

    private void _CallbackVideoWatched()
    {
        // The next video is requested only after the loading view has finished hiding.
        UIManager.Instance.HideView(ControllerViewID.LoadingView, null,()=>
        {
            // After video is finished, we call AdManager to re-init what need to be reinit
             AdManager.Instance.RequestRewardVideo();
         });
    }

    public override void SetData(BaseScrollerObject data)
    {
        base.SetData(data);
        // Throws InvalidCastException if the scroller passes any other BaseScrollerObject subtype.
        _rewardedVideoData = (RewardedVideoData)data;
    }

    public void OnEnable()
    {
        // Refreshes at once because eligibility events raised while the card was disabled were
        // missed.
        _HandleDisplayRewardedVideo();
        EventManager.Instance.RegisterEvent(this, EventSignal.ElligibleVideoReward,_HandleDisplayRewardedVideo);
    }
    
    private void OnDisable()
    {
        EventManager.Instance.UnregisterEvent(this);
    }

    private void _HandleDisplayRewardedVideo(object elligibleVideoReward=null)
    {
        var canDisplayVideo = AdManager.Instance.displayRewardVideo;
        // Text 3430 shows the number of videos left, but it is replaced below when the state is
        // TOO_MUCH_COIN.
        _secondSubHeader.SetText(LocalizationManager.Instance.GetLocalizedString(3430, new List<object> {AppCoreDatas.Instance.HowMuchVideoLeft}));
        _rewardedVideoBtn.interactable = canDisplayVideo == AdManager.DisplayRewardVideo.CAN_PLAY;

        if (canDisplayVideo == AdManager.DisplayRewardVideo.TOO_MUCH_COIN)
        {
            _secondSubHeader.SetText(LocalizationManager.Instance.GetLocalizedString(3431, null));
        }
        
        // Deferred until the animator is active. The combined condition is true only for CAN_PLAY,
        // the same rule as the button's interactable state.
        UIManager.Instance.WaitUntil(() => _animator.isActiveAndEnabled,
           ()=> _animator.SetBool("CanPlay", canDisplayVideo != AdManager.DisplayRewardVideo.TOO_MUCH_COIN && canDisplayVideo == AdManager.DisplayRewardVideo.CAN_PLAY));
        
    }
}
