/*
 * Shows the home screen's loading state and counts the song total up on screen. Start subscribes
 * to three EventManager signals. Download start sets the Animator bool "Loading", and download
 * done and home entry clear it once content is loaded. A first-time download-done only records
 * _contentLoaded, so the Animator is left for the next home entry to update. TweenSongCount runs
 * once until Reset: it tweens the text from 1 to the sorted song count with a looping sound, then
 * may show an auto-compensation popup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    public class HomeLoading : MonoBehaviour
    {
        private Animator _loadingAnimator;

        [SerializeField]
        public Text _allSongText;

        private bool _contentLoaded;
        /// <summary>
        /// Seconds per 100 songs: the tween lasts 0.2 * songCount / 100, so 500 songs count up in 1
        /// second.
        /// </summary>
        private float _tweenDurationBase100 = 0.2f;
        /// <summary>
        /// Cleared by the first TweenSongCount; only Reset sets it back, so later calls return at
        /// once.
        /// </summary>
        private bool _canTween = true;

        private void Awake()
        {
            _loadingAnimator = GetComponent<Animator>();
        }

        void Start()
        {
            EventManager.Instance.RegisterEvent(this, EventSignal.DataDownloadingDone, _OnLoadingDone);
            EventManager.Instance.RegisterEvent(this, EventSignal.DataDownloadingStart, _OnLoadingStart);
            EventManager.Instance.RegisterEvent(this, EventSignal.HomeEnter, _OnHomeEnter);
            // The text starts at "1", the same value the count-up tween starts from.
            _allSongText.text = "1";
        }

        public void Reset()
        {
            _contentLoaded = false;
            _canTween = true;
        }

        void _OnLoadingStart(object obj)
        {
            _ManageLoadingFeedback(false);
        }

        void _OnLoadingDone(object obj)
        {
            // The DataDownloadingDone payload must be a boxed bool, or this cast throws.
            bool firstTime = (bool)obj;
            _contentLoaded = true;
            // The dancer card is sent on every download-done, including the first-time case that
            // returns just below.
            DNAManager.Instance.SendPlayerDancerCard(DNAManager.PlayerDCAction.AfterHello);
            if (firstTime)
            {
                return;
            }

            _ManageLoadingFeedback(_contentLoaded);
        }

        void _OnHomeEnter(object obj)
        {
            _ManageLoadingFeedback(_contentLoaded);
        }

        void _ManageLoadingFeedback(bool isDone)
        {
            // The bool is the inverse of isDone, so "Loading" is true while content is still
            // missing.
            _loadingAnimator.SetBool("Loading", !isDone);
        }

        public void TweenSongCount()
        {
            if (!_canTween)
            {
                return;
            }

            // The Animator stays disabled for the whole count and is re-enabled only in the
            // completion callback.
            _loadingAnimator.enabled = false;
            int songCount = SongData.Instance.SortedSongInfo.Count;
            int startValue = 1;
            Debug.Log("HomeLoading: TweenSongCount song count: " + songCount);
            _allSongText.text = startValue.ToString();

            _canTween = false;

            AudioManagerScript.Instance.Play(SoundIDEnum.UI_MapCountLoop);

            LeanTween.value(gameObject, val =>
            {
                // Casting truncates, so 37.9 shows as 37.
                int displayedValue = (int)val;
                _allSongText.text = displayedValue.ToString();
            }, startValue, songCount, _tweenDurationBase100 * songCount / 100.0f)
            .setEase(LeanTweenType.easeInQuad).setOnComplete(() =>
            {
                AudioManagerScript.Instance.Stop(SoundIDEnum.UI_MapCountLoop, LeanTweenType.linear);
                _loadingAnimator.enabled = true;
                if (UIManager.Instance.IsFTUEWelcomeDone())
                {
                    AudioManagerScript.Instance.Play(SoundIDEnum.ContinueEnabled);
                }
                
                if (AppCoreDatas.Instance.AutoCompensate)
                {
                    _DisplayAutoCompensationPP();
                }
            });
        }

        private void _DisplayAutoCompensationPP()
        {
            MetaPopup metaPopup = UIManager.Instance.GetController<MetaPopup>(ControllerViewID.MetaPopup);
            string textBody = Localization.LocalizationManager.Instance.GetLocalizedString(3476);
            // Passes textBody as the title and an empty message, which hides the body text. The
            // null callback makes Ok hide the popup, and the empty button text falls back to loc
            // id 2657.
            metaPopup.SetOneButtonPopup(string.Empty, null, textBody, MetaPopup.MetaPopUpSkin.NONE, string.Empty, GenericButton.ButtonPopupType.Ok);
            UIManager.Instance.ShowView(metaPopup);
        }
    }
}
