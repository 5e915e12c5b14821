/*
 * Animates one coin step of the score recap and shows the avatar reward. ResetBaseValue clears the
 * coin text and fills the avatar text and image. SetStep then counts the coin text up with a tween
 * and calls its callback after computedWaitAfterAnimations. The loaded avatar is released on
 * disable, and a matching AvatarDownloaded event reloads it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils;
using Localization;

namespace WelsaRix
{
[RequireComponent(typeof(Animator))]
public class StepRecapScoreCoinsStar : MonoBehaviour
{
    #region Serializable fields
    [SerializeField]
    Text _danceCompleteReward = null;

    /// <summary>
    /// Delay in seconds, set from outside, between the end of the coin tween and the step callback.
    /// </summary>
    [HideInInspector]
    public float computedWaitAfterAnimations;

    [Header("Avatar Txt / reward")]
    [SerializeField]
    RawImage _avatarReward = null;
    [SerializeField]
    LocalizedText _avatarRewardTxt = null;
    #endregion

    Animator _animator = null;
    string _avatarPath;


    //TWEEN INFORMATION
    [SerializeField]
    private LeanTweenType _tweenScoreType = LeanTweenType.linear;
    [SerializeField]
    private float _tweenScoreDuration = 5f;

    void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Releases the avatar resource using the path returned by the last LoadAvatarAsync call.
    /// </summary>
    void OnDisable()
    {
        ResourceManager.Instance.DestroyResource(ResourceManager.avatarGroupId, _avatarPath);
    }

    void Start()
    {
        EventManager.Instance.RegisterEvent(this, EventSignal.AvatarDownloaded, _OnAvatarDownloaded);
    }

    //Reset each component on the recap score
    public void ResetBaseValue(int currentSongLevel)
    {
        _danceCompleteReward.text = string.Empty;
        _SetAvatarTextAndReward(currentSongLevel);
    }

    /// <summary>
    /// Plays the increment sound and the Receiving trigger, then tweens from 0 to coinReward over
    /// _tweenScoreDuration with the serialized easing, feeding UpdateCoinsReward along the way. On
    /// completion it swaps to the final sound, sets Idle, and calls OnStepComplete after
    /// computedWaitAfterAnimations.
    /// </summary>
    public void SetStep(UnityAction OnStepComplete, int coinReward)
    {
        AudioManagerScript.Instance.Play(SoundIDEnum.RecapCoinsIncrement);
        _animator.SetTrigger("Receiving");

        LeanTween.value(gameObject, UpdateCoinsReward, 0.0f, coinReward, _tweenScoreDuration).setEase(_tweenScoreType)
            .setOnComplete(delegate ()
            {

                AudioManagerScript.Instance.Stop(SoundIDEnum.RecapCoinsIncrement);
                AudioManagerScript.Instance.Play(SoundIDEnum.RecapCoinsFinal);
                _animator.SetTrigger("Idle");

                UIManager.Instance.DelayTimeCall(computedWaitAfterAnimations, delegate () {
                    OnStepComplete();
                });
            });
    }
    /// <summary>
    /// The text parameter is the number of levels left; for example, maxLevel 10 and level 7 give
    /// 3. The avatar is the one tied to the current song, and its load path is kept for OnDisable
    /// and later reloads.
    /// </summary>
    void _SetAvatarTextAndReward(int currentScoreLevel)
    {
        List <object> parameters = new List<object>()
        {
            AppCoreDatas.Instance.maxLevel - currentScoreLevel
        };
        string text = LocalizationManager.Instance.GetLocalizedString((int)LocalizedTextID.AvatarEndSongText, parameters);
        _avatarRewardTxt.SetText(text);

        AvatarPlayerData avatarPlayerData = AvatarPlayerData.Instance;  
        
        string avatarId = avatarPlayerData.GetAvatarFromSongID(GameManager.Instance.CurrentSongID).ToString();

        _avatarPath = avatarPlayerData.LoadAvatarAsync(avatarId, _avatarReward);
    }

    public void UpdateCoinsReward(float val)
    {
        // Rounds the tweened float to the nearest integer for display.
        _danceCompleteReward.text = Mathf.RoundToInt(val).ToString();
    }

    /// <summary>
    /// Reloads the avatar only when the downloaded id matches the current song's avatar; arguments
    /// that are not strings are ignored.
    /// </summary>
    void _OnAvatarDownloaded(object arg)
    {
        string avatarId = arg as string;
        if (avatarId == null)
        {
            return;
        }

        AvatarPlayerData avatarPlayerData = AvatarPlayerData.Instance;

        string avatarIdToLoad = avatarPlayerData.GetAvatarFromSongID(GameManager.Instance.CurrentSongID).ToString();
        
        if(avatarId == avatarIdToLoad)
        {
            _avatarPath = avatarPlayerData.LoadAvatarAsync(avatarId, _avatarReward);
        }
    }
}
}
