using UnityEngine;
using System.Collections;
using UnityEngine.Events;
using Localization;

namespace WelsaRix
{
    /// <summary>
    /// A loading popup that stays up for at least MinDisplayTime, even when the work finishes
    /// sooner.
    /// </summary>
    public class LoadingView : ControllerView
    {
        [Header("View")]
        public LocalizedText messageText;

        private float _minDisplayTime = 0.5f;

        /// <summary>
        /// Minimum Display Time
        /// </summary>
        public float MinDisplayTime
        {
            get
            {
                return _minDisplayTime;
            }
            set
            {
                _minDisplayTime = value;
            }
        }

        #region ControllerView

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.LoadingView;
            _type = ControllerView.ViewType.Popup;

            // The animate-in cannot be interrupted, so the minimum display time is always
            // respected.
            _AddCustomBehavior(CustomBehavior.AnimInCantBeInterrup);
        }

        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            // Puts the default message back while hiding, so a custom text does not carry over to
            // the next show.
            SetUp(2682);
        }

        protected override IEnumerator _OnAnimateIn(UnityAction onComplete)
        {
            bool animDone = false;
            // The base animation runs in parallel, so the wait lasts max(animation,
            // _minDisplayTime) rather than their sum.
            StartCoroutine(base._OnAnimateIn(() => animDone = true));

            yield return new WaitForSeconds(_minDisplayTime);
            yield return new WaitUntil(() => animDone);

            onComplete();
        }

        /// <summary>
        /// Returning true swallows the back key so the user cannot dismiss the loading screen.
        /// </summary>
        protected override bool _OnBack(bool fromKey)
        {
            return true;
        }

        #endregion

        /// <summary>
        /// Setups the Loading View text with given message
        /// </summary>
        /// <param name="text">Message to display in the Loading View</param>
        public void SetUp(string text)
        {
            if (messageText != null)
            {
                messageText.SetText(text);
            }
        }

        /// <summary>
        /// Setups the Loading View text with given LocID
        /// </summary>
        /// <param name="locId">Localization id of the message to display in the Loading View</param>
        public void SetUp(int locId)
        {
            if (messageText != null)
            {
                messageText.SetLocId(locId);
            }
        }

        protected override bool _CustomShowSound()
        {
            return true;
        }

        protected override bool _CustomHideSound()
        {
            return true;
        }
    }
}
