/*
 * Plays the recap level-up animation on the attached Animator and reports when its clip ends.
 * Awake picks the clip from the avatar flag, caches the Animator and attaches an end-of-clip
 * event. OnEnable fires the optional base trigger, and the clip-end event calls the assigned
 * callback if there is one.
 */
using UnityEngine;
using UnityEngine.Events;

namespace WelsaRix
{
[RequireComponent(typeof(Animator))]
public class HandleLevelAnimationRecapScore : MonoBehaviour
{
    [HideInInspector]
    public UnityAction callbackFinishedAnim;
    [HideInInspector]
    public string activateBaseTrigger;
    [HideInInspector]
    public Animator animatorLevel;
    [SerializeField]
    private bool _isAvatarAnimator = false;

    const string TRIGGER_LVL_UP_REACHED = "Reached";
    const string TRIGGER_LVL_UP_NOT_REACHED = "NotReached";

    string _clipName = string.Empty;

    void Awake()
    {
        if (_isAvatarAnimator)
        {
            _clipName = "AvatarReachingMax";
        }
        else
        {
            _clipName = "CoinReaching";
        }
        animatorLevel = GetComponent<Animator>();
        // The handler is attached by name, so renaming _FinishedLevelUpAnimation stops the
        // callback from firing.
        ControllerView.AddEventAtClipEnd(animatorLevel, _clipName, "_FinishedLevelUpAnimation");
    }

    void OnEnable()
    {
        if (!string.IsNullOrEmpty(activateBaseTrigger))
        {
            animatorLevel.SetTrigger(activateBaseTrigger);
        }
    }

    void _FinishedLevelUpAnimation()
    {
        if (callbackFinishedAnim != null)
        {
            callbackFinishedAnim();
        }
    }
}
}
