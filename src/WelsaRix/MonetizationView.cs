/*
 * A HUD module that shows the coin balance, the coin cap and regen tick info. On show, it listens
 * for UpdateWallet, sets the Animator to the end trigger, starts a loop that refreshes cap and
 * tick every 0.2 s, and shows the stored coins. Each UpdateWallet payload is a CoinsAnimValues.
 * After its delay, CoinAnimation tweens the displayed number, fires the gain or spend trigger, and
 * stores the end value in AppCoreDatas.Coins when the tween completes. On hide, the running tween
 * is finished at once and the triggers and scroller are reset.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Utils;
using Localization;

namespace WelsaRix
{
    public class MonetizationView : ControllerView
    {
        [Header("Coins")]
        [SerializeField]
        GameObject _tickInfoContainer;
        // Cap
        [SerializeField]
        private Text _coinCapValue;
        [SerializeField]
        private RectTransform _slash;
        // Balance
        [SerializeField]
        private Text _coinValue;
        // Tickets
        [SerializeField]
        private TextScroller _textScroller;
        [SerializeField]
        private LocalizedText _tickInfoText;

        private Animator _animator;
        /// <summary>
        /// Seconds between refreshes of the cap and regen tick display.
        /// </summary>
        private const float _refreshTimerValue = 0.2f;
        /// <summary>
        /// Duration used by the next CoinAnimation. After each completed tween it goes back to
        /// _baseTweenDuration, so a TweenDuration change lasts for one animation.
        /// </summary>
        private float _tweenDuration = 1.25f;

        //HUD animations
        private string _coinGainTrigger = "CoinGain";
        private string _coinSpendTrigger = "CoinSpend";
        private string _coinAnimEndTrigger = "CoinAnimationEnd";
        private string _tickAnimParam = "TickOn";
        /// <summary>
        /// Remembers the last gain or spend trigger so that completion or hide can reset it.
        /// </summary>
        private string _animatorTrigger = string.Empty;

        // UI
        private float _baseTweenDuration = 1.25f;
        /// <summary>
        /// LeanTween id of the latest coin tween; -1 until the first one starts.
        /// </summary>
        private int _currentTween = -1;

        public float TweenDuration
        {
            get
            {
                return _tweenDuration;
            }
            set
            {
                _tweenDuration = value;
            }
        }

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.MonetizationView;
            _type = ControllerView.ViewType.Module;

            _baseTweenDuration = _tweenDuration;

            _animator = GetComponent<Animator>();
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            _RegisterEvent(EventSignal.UpdateWallet, _UpdateWallet);
            _animator.SetTrigger(_coinAnimEndTrigger);
            // Loops for as long as the coroutine runs, refreshing every _refreshTimerValue
            // seconds.
            StartCoroutine(_CheckUITimer());
            UpdateCoinValue();
        }

        IEnumerator _CheckUITimer()
        {
            while (true)
            {
                _HandleBalanceDisplay();
                _HandleRegenTick();
                yield return new WaitForSeconds(_refreshTimerValue);
            }
        }

        protected override bool _IsAnimateInLockInput()
        {
            return false;
        }

        protected override bool _IsAnimateOutLockInput()
        {
            return false;
        }

        void _UpdateWallet(object obj)
        {
            CoinsAnimValues coinsAnim = obj as CoinsAnimValues;
            // The payload must be a CoinsAnimValues; with another type, "as" gives null and the
            // field access throws. Sound plays only when there is no delay, so a delay of 0.5
            // gives a silent animation.
            UIManager.Instance.DelayTimeCall(coinsAnim.delayAnim, () => CoinAnimation(coinsAnim.startValue, coinsAnim.endValue, coinsAnim.delayAnim == 0));
        }

        protected override void _OnPreHide(ControllerView contrViewToHide)
        {
            // Ends any running tween at once, storing its end value, and shows the stored balance,
            // so a hidden HUD does not keep counting.
            LeanTween.cancel(_currentTween, true);
            // The cancel above ran the completion callback, which already stored the end value, so
            // this shows that value.
            UpdateCoinValue();

            if (_animatorTrigger != string.Empty)
            {
                _animator.ResetTrigger(_animatorTrigger);
            }
            _animator.SetTrigger(_coinAnimEndTrigger);
            _textScroller.StopScrolling();
        }

        public void CoinAnimation(int startValue, int endValue, bool playSound = true)
        {
            // Stops the previous tween without its completion, so its end value is never stored.
            // The new tween starts from the caller's startValue, not from the number on screen.
            LeanTween.cancel(_currentTween);

            // Without an Animator nothing happens: neither the displayed nor the stored coins
            // change.
            if (_animator)
            {
                // Equal values count as a gain.
                bool isSpending = (endValue < startValue);

                _animatorTrigger = isSpending ? _coinSpendTrigger : _coinGainTrigger;
                _animator.SetTrigger(_animatorTrigger);

                if (playSound)
                    AudioManagerScript.Instance.Play(isSpending ? SoundIDEnum.CurrencyFootSpend : SoundIDEnum.CurrencyFootGain);

                LTDescr ltDesc = LeanTween.value(gameObject, val =>
                {
                    // Tween coin value
                    _coinValue.text = ((int)val).FormatCoinPrice();
                }, startValue, endValue, _tweenDuration).setOnComplete(() =>
                {
                    // Restores the base duration, ending any TweenDuration override.
                    _tweenDuration = _baseTweenDuration;
                    _coinValue.text = endValue.FormatCoinPrice();

                    // The stored coin total is updated only when the tween completes (or the view
                    // hides); a tween cancelled by a new one leaves it unchanged.
                    AppCoreDatas.Instance.Coins = endValue;

                    _animator.ResetTrigger(_animatorTrigger);
                    _animator.SetTrigger(_coinAnimEndTrigger);

                });
                // Kept so that the next CoinAnimation or _OnPreHide can cancel this tween.
                _currentTween = ltDesc.uniqueId;
            }
        }

        public void UpdateCoinValue()
        {
            _coinValue.text = AppCoreDatas.Instance.Coins.FormatCoinPrice();
        }

        void _HandleBalanceDisplay()
        {
            // The cap value and its slash are shown together or hidden together, following
            // IsOfferedDisplayed.
            bool isCoinCapRemaining = AppCoreDatas.Instance.IsOfferedDisplayed();
            _coinCapValue.text = AppCoreDatas.Instance.CoinRegenValue.regenCoinsCap.FormatCoinPrice();
            _coinCapValue.gameObject.SetActive(isCoinCapRemaining);
            _slash.gameObject.SetActive(isCoinCapRemaining);
        }

        void _HandleRegenTick()
        {
            string regenTickFormatted = RegenManager.Instance.GetRegenTickFormatted();

            // An empty or null regen string hides the tick info and stops the scroller.
            bool displayTickInfo = !string.IsNullOrEmpty(regenTickFormatted);

            // The "TickOn" bool follows whether tick info is shown.
            _animator.SetBool(_tickAnimParam, displayTickInfo);
            _tickInfoContainer.gameObject.SetActive(displayTickInfo);

            if(!displayTickInfo)
            {
                _textScroller.StopScrolling();
                return;
            }

            _tickInfoText.SetText(regenTickFormatted);

            // Starts scrolling only when no scroll is running, so the 0.2 s refresh does not
            // restart it.
            if (_textScroller.scrollingCoroutine == null)
                _textScroller.StartScrolling();
        }

        /// <summary>
        /// UpdateWallet payload. The tween runs from startValue to endValue after delayAnim is
        /// passed to UIManager.DelayTimeCall, and a delay of 0 also enables the sound.
        /// </summary>
        public class CoinsAnimValues
        {
            public int startValue;
            public int endValue;
            public float delayAnim;

            public CoinsAnimValues(int startValue, int endValue, float delayAnim = 0)
            {
                this.startValue = startValue;
                this.endValue = endValue;
                this.delayAnim = delayAnim;
            }
        }
    }
}
