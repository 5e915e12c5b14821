/*
 * Runs the score part of the end-of-song recap. ResetBaseValue clears the score text, hides the
 * labels and sets up the rank display. StartStep then tweens a counter from 0 to the server score
 * and spawns a star animation each time the counter passes another star threshold. When the tween
 * ends, it shows the new-highscore label if earned and calls onComplete after a delay. Stars
 * spawned under _starsContainers are destroyed when the object is disabled.
 */
using UnityEngine;

namespace WelsaRix
{
    public class StepRecapScoreScoreStars : MonoBehaviour
    {
        #region Variables

        [Header("Header new score")]
        [SerializeField] private UnityEngine.UI.Text _scoreValue;
        [SerializeField] private UnityEngine.UI.Text _newHighscoreTxt;

        [Header("Rank & color")]
        [SerializeField] private UnityEngine.UI.Text _playerRank;
        [SerializeField] private UnityEngine.UI.Text _rankText;
        [SerializeField] private SkewedRectangle _skewedRectangle;

        [Header("Stars")]
        [SerializeField] private Transform _starsContainers;
        [SerializeField] private Animator _starPrefab;

        private int _highscore;
        private int _scoreToReach;
        /// <summary>
        /// Counter value at which the next star spawns; it starts at one star step and grows by one
        /// step per spawned star.
        /// </summary>
        private int _capStarsAnim;

        #endregion Variables

        #region Setup

        [SerializeField] private LeanTweenType _tweenScoreType = LeanTweenType.linear;
        /// <summary>
        /// Seconds for the whole count from 0 to the score, whatever the score's size.
        /// </summary>
        [SerializeField] private float _tweenScoreDuration = 10f;

        [SerializeField] private float _waitSecondAfterAnimations = 2f;

        #region BaseProgress

        public void ResetBaseValue()
        {
            _scoreValue.text = string.Empty;
            _newHighscoreTxt.gameObject.SetActive(false);
            _playerRank.gameObject.SetActive(false);
            _rankText.gameObject.SetActive(false);
            _HandleRankPlayer();
        }

        private void _HandleRankPlayer()
        {
            AppCoreDatas appCoreDatas = AppCoreDatas.Instance;
            // The rank number and label appear only when NbPlayerMap is not 1; the rank-1 jingle
            // plays either way.
            if (appCoreDatas.NbPlayerMap != 1)
            {
                _playerRank.text = appCoreDatas.PlayerRank.ToString();
                _playerRank.gameObject.SetActive(true);
            }

            _rankText.gameObject.SetActive(appCoreDatas.NbPlayerMap != 1);

            if (appCoreDatas.PlayerRank == 1)
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.Jingle_RecapScore);
            }
            _skewedRectangle.color = UIManager.Instance.ConvertArrayToColor();
        }

        private void OnDisable()
        {
            for (int i = 0; i < _starsContainers.childCount; i++)
            {
                Destroy(_starsContainers.GetChild(i).gameObject);
            }
        }

        public void StartStep(UnityEngine.Events.UnityAction onComplete)
        {
            _capStarsAnim = GameRule.GetScoreTransformStar();
            _scoreToReach = GameManager.Instance.ScoreFromServer;

            // A score of 0 or below skips the count and completes at once, with no delay and no
            // stars.
            if (_scoreToReach > 0)
            {
                _ManageTweenPoints(onComplete);
            }
            else
            {
                onComplete();
            }
        }

        private void _ManageTweenPoints(UnityEngine.Events.UnityAction onComplete)
        {
            // The song's highest score is read once, when the count starts.
            _highscore = SongData.Instance.GetHighestScoreFromID(GameManager.Instance.CurrentSongID);
            AudioManagerScript.Instance.Play(SoundIDEnum.RecapScoreIncrement);

            LeanTween.value(gameObject, _UpdateScoreValue, 0f, _scoreToReach, _tweenScoreDuration).setEase(_tweenScoreType).setOnComplete(() =>
            {
                AudioManagerScript.Instance.Stop(SoundIDEnum.RecapScoreIncrement);

                // The label shows when the new score equals or beats that stored value.
                if (_scoreToReach != 0 && _scoreToReach >= _highscore)
                {
                    _newHighscoreTxt.gameObject.SetActive(true);
                }

                // onComplete runs _waitSecondAfterAnimations seconds after the count ends.
                UIManager.Instance.DelayTimeCall(_waitSecondAfterAnimations, () =>
                {
                    onComplete();
                });
            });
        }

        private void _UpdateScoreValue(float val)
        {
            _scoreValue.text = Utils.StringProcessor.FormatScore(Mathf.FloorToInt(val));

            // Stars spawn while the counter is between the next threshold and (max stars + 1)
            // steps. With a step of 1000 and 5 max stars, the bound is 6000, and stars appear as
            // the count passes 1000, 2000 and so on. One update spawns at most one star, so a jump
            // over two thresholds yields the second only on a later update still at or above it.
            int starMaxValue = (GameRule.GetMaxStar() + 1) * GameRule.GetScoreTransformStar();
            if (val >= _capStarsAnim && val <= starMaxValue)
            {
                // The star count for the current value chooses which star sound plays.
                int numberStar = GameRule.GetStarByScore((int)val);
                _capStarsAnim += GameRule.GetScoreTransformStar();
                Animator starGo = Instantiate(_starPrefab);
                BasicFunc.SetParent(starGo.gameObject, _starsContainers.gameObject);
                starGo.gameObject.SetActive(true);
                starGo.SetTrigger("Earning");
                _SetSoundStar(numberStar);
            }
        }

        private void _SetSoundStar(int numberStars)
        {
            // Only 1 to 5 stars have a sound; any other count plays nothing.
            switch (numberStars)
            {
                case 1:
                    AudioManagerScript.Instance.Play(SoundIDEnum.RecapStar1);
                    break;

                case 2:
                    AudioManagerScript.Instance.Play(SoundIDEnum.RecapStar2);
                    break;

                case 3:
                    AudioManagerScript.Instance.Play(SoundIDEnum.RecapStar3);
                    break;

                case 4:
                    AudioManagerScript.Instance.Play(SoundIDEnum.RecapStar4);
                    break;

                case 5:
                    AudioManagerScript.Instance.Play(SoundIDEnum.RecapStar5);
                    break;
            }
        }
        #endregion BaseProgress

        #endregion Setup
    }
}
