/*
 * Acts as the screen that leads to the cover flow. Its next button plays Snap at once and shows
 * CoverFlowView through UIManager's delayed click action. On show and on refocus it applies its
 * FPS setting and fires the ShowIntroStep trigger. On show, a compensation popup takes the place
 * of that trigger when the player is eligible. Hiding records the welcome step as done through
 * UIManager.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    /// <summary>
    /// First screen encountered when playing the game.
    /// </summary>
    public class WelcomeView : ControllerView 
    {

        #region Variables
        /// <summary>
        /// The list of views that will be opened when Begin button clicked 
        /// </summary>
        private readonly ControllerViewID[] _modules = { };

        /// <summary>
        /// The button to go to cover flow
        /// </summary>
        [SerializeField]
        private Button _nextBtn;

        /// <summary>
        /// FPS of the view
        /// </summary>
        private FPSManager.FPSValue _FPSValue = FPSManager.FPSValue.MIN_FPS;

        /// <summary>
        /// Animator used to reset specific states.
        /// </summary>
        private Animator _welcomeAnimator;
        #endregion

        #region Overrides
        protected override void _OnInitialize()
        {
            _id = ControllerViewID.WelcomeView;
            _type = ViewType.Screen;

            // The null check lets the view work with no next button assigned. The Snap sound is an
            // immediate listener, while navigation goes through AddDelayedButtonClickAction.
            if (_nextBtn)
            {
                var uim = UIManager.Instance;
                _nextBtn.onClick.AddListener(() => {
                    AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1f);
    
                });
                uim.AddDelayedButtonClickAction(_nextBtn, () => {
       
                        uim.ShowView(ControllerViewID.CoverFlowView);
                    }, true);
            }
            // May be null; both trigger calls check for that before use.
            _welcomeAnimator = GetComponent<Animator>();
        }

        public override ControllerViewID[] GetModulesToShow()
        {
            return _modules;
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            FPSManager.Instance.SetFPSForCurrentView(_FPSValue);
            // Compensation takes precedence: when eligible, the intro trigger is not fired on this
            // show.
            if (ConnectionManager.Instance.IsElligibleCompensation)
            {
                ConnectionManager.Instance.HandleCompensationPopup(true);
            }
            else if (_welcomeAnimator != null)
            {
                _welcomeAnimator.SetTrigger("ShowIntroStep");
            }
        }

        public override ControllerViewID[] GetModulesToHide()
        {
            return _modules;
        }

        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            // Marked on every hide, whichever view replaces this one.
            UIManager.Instance.SaveFTUEWelcomeDone();
        }

        /// <summary>
        /// Returning from a popup reapplies the FPS setting and fires the intro trigger, without
        /// the compensation check.
        /// </summary>
        protected override void _OnReFocus(ControllerView popupHide)
        {
            FPSManager.Instance.SetFPSForCurrentView(_FPSValue);
            if (_welcomeAnimator != null)
                _welcomeAnimator.SetTrigger("ShowIntroStep");
        }

        protected override PopupCustomBack _GetCustomBackgroundType()
        {
            return PopupCustomBack.Generic;
        }
        #endregion
    }
}
