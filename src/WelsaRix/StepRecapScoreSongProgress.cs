/*
 * Animates the song level gauge of the end-of-song recap, where each level fills _CAP_VALUE of the
 * circle and the current level's completion adds a proportional part. ResetBaseValue sets each
 * level box's base trigger, the starting fill, the avatar reward image and the song cover. SetStep
 * queues fill targets on _stackLevel and tweens the gauge toward them in order. Reaching a level
 * boundary triggers the box and coin reward animations, and the box's finished callback, wired in
 * Awake, pops and tweens the next target. When no target remains, onComplete runs after a delay.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    public class StepRecapScoreSongProgress : MonoBehaviour
    {
        #region Variables

        private const float _CAP_VALUE = 0.1775f;
        [Header("Avatar if the player goes to lvl max")]
        [SerializeField] private RawImage _coverSong;
        /// <summary>
        /// Index of the level box that gets the next level-up animation; starts at the previous
        /// level and advances on each level-up.
        /// </summary>
        private int _lvlUpFollowIndex;

        [Header("Callbacks when the level recap score anim are done")]
        [SerializeField] private List<HandleLevelAnimationRecapScore> _handleLevelRecapScore = new List<HandleLevelAnimationRecapScore>();
        [SerializeField] private HandleLevelAnimationRecapScore _handleLevelRecapScoreLastLevel;

        [Header("Circle fill")]
        [SerializeField] private Image _fillLevelImage;

        [Header("Coin win if lvl up")]
        [SerializeField] private Animator _coinAnimation;
        [SerializeField] private Text _coinWonTxt;

        [Header("Avatar if the player goes to lvl max")]
        [SerializeField] private RawImage _avatarReward;

        [Header("DEBUG MODE ONLY IN EDITOR")]
        [SerializeField] private bool _DEBUG_MOD;

        private UnityEngine.Events.UnityAction _onStepSongProgressFinished;
        /// <summary>
        /// Pending gauge targets, pushed in descending order so they pop out ascending.
        /// </summary>
        private System.Collections.Generic.Stack<float> _stackLevel = new System.Collections.Generic.Stack<float>();

        /// <summary>
        /// Running coin total shown, and the start value of the next coin tween.
        /// </summary>
        private int lastCoinWon;

        private int _maxLevel;
        private int _indexCoinsArray;
        private int _indexSoundGauge;

        private const string TRIGGER_LVL_UP_REACHING = "Reaching";
        private const string TRIGGER_LVL_UP_REACHED = "Reached";
        private const string TRIGGER_LVL_UP_NOT_REACHED = "NotReached";
        private const string TRIGGER_LVL_UP_ALMOST_REACHED = "AlmostReached";
        private const string TRIGGER_LVL_UP_COINS = "SongLevelUp";

        private RewardsSongEnd _rewardSongEnd;

        private Transform _coinParticulesStart;
        private Transform _coinParticulesEnd;
        private string _avatarPath;

        #endregion Variables

        #region Setup

        private void Awake()
        {
            for (int i = 0; i < _handleLevelRecapScore.Count; i++)
            {
                // Each box reports the end of its level-up animation here, which continues the
                // gauge with the next queued target.
                _handleLevelRecapScore[i].callbackFinishedAnim = _FinishedLevelUpAnimation;
            }
        }

        private void Start()
        {
            // Coin particle start and end points are found by object name under the parent and in
            // the header view.
            GameObject coinParticules = base.transform.parent.gameObject.FindGameObject("LevelUpSongRewardCont");
            _coinParticulesStart = coinParticules.FindGameObject("CoinRender").transform;
            ControllerView view = UIManager.Instance.GetController(ControllerViewID.HeaderView);
            _coinParticulesEnd = view.gameObject.FindGameObject("CoinGainContainer").transform;
        }

        private void OnDisable()
        {
            // Releases the avatar loaded in ResetBaseValue, using the path stored there.
            ResourceManager.Instance.DestroyResource(ResourceManager.avatarGroupId, _avatarPath);
        }

        private void _FinishedLevelUpAnimation()
        {
            _ManageTweenLevelUp(_fillLevelImage.fillAmount, _stackLevel.Pop());
        }

        #region BaseProgress

        [SerializeField] private LeanTweenType _tweenFillType = LeanTweenType.linear;
        [SerializeField] private float _tweenOneLevelDuration = 1f;

        [SerializeField] private LeanTweenType _tweenCoinFill = LeanTweenType.linear;
        [SerializeField] private float _tweenCoinDuration = 0.8f;

        [Header("Step wait time until next step")]
        [SerializeField] private float _waitSecondAfterAnimations = 1.25f;

        public void ResetBaseValue(SongLevel previousScore)
        {
            // Every box starts NotReached, the boxes below the previous level become Reached, and
            // the box at the previous level becomes AlmostReached if a level remains. The last
            // level also sets the separate last-level handler. The list needs at least _maxLevel
            // entries.
            _maxLevel = AppCoreDatas.Instance.maxLevel;
            //let's check wich box must be animation and to which state
            for (int i = 0; i < _maxLevel; i++)
            {
                // show all level not reached
                if (i == _maxLevel - 1)
                {
                    _handleLevelRecapScoreLastLevel.activateBaseTrigger = TRIGGER_LVL_UP_NOT_REACHED;
                }
                _handleLevelRecapScore[i].activateBaseTrigger = TRIGGER_LVL_UP_NOT_REACHED;
            }


            //show level actual user
            for (int i = 0; i < previousScore.level; i++)
            {
                if (i == _maxLevel - 1)
                {
                    _handleLevelRecapScoreLastLevel.activateBaseTrigger = TRIGGER_LVL_UP_REACHED;
                }

                _handleLevelRecapScore[i].activateBaseTrigger = TRIGGER_LVL_UP_REACHED;
            }

            //next level need to acheived
            if (previousScore.level < _maxLevel)
            {
                if (previousScore.level == _maxLevel - 1)
                {
                    _handleLevelRecapScoreLastLevel.activateBaseTrigger = TRIGGER_LVL_UP_ALMOST_REACHED;
                }
                _handleLevelRecapScore[previousScore.level].activateBaseTrigger = TRIGGER_LVL_UP_ALMOST_REACHED;
            }

            string currentSongID = GameManager.Instance.CurrentSongID;
            string avatarId = AvatarPlayerData.Instance.GetAvatarFromSongID(currentSongID).ToString();
            if (!string.IsNullOrEmpty(avatarId))
            {
                // The returned path is kept so OnDisable can release this avatar.
                _avatarPath = AvatarPlayerData.Instance.LoadAvatarAsync(avatarId, _avatarReward);
            }
            else
            {
                Debug.LogError($"Avatar not found for song ID : {currentSongID}");
            }
            //We give the saved amount of xp
            float fillAmount = _ConvertFillAmountPercentage(previousScore.level, previousScore.completed);
            _fillLevelImage.fillAmount = fillAmount;
            // Coin and sound indexes restart here, so ResetBaseValue must run before each SetStep.
            _indexCoinsArray = 0;
            lastCoinWon = 0;
            _indexSoundGauge = 0;


            string thumbFilename = SongData.Instance.GetSongThumbFileName(GameManager.Instance.CurrentSongID);
            ResourceManager.Instance.LoadTextureAsync(ResourceManager.coversGroupId, thumbFilename, _coverSong);
        }

        public void SetStep(UnityEngine.Events.UnityAction onComplete, SongLevel currentScore, SongLevel previousScore, RewardsSongEnd rewardSongEnd)
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.RecapGaugeShow);
            _maxLevel = AppCoreDatas.Instance.maxLevel;
            _onStepSongProgressFinished = onComplete;
            _rewardSongEnd = rewardSongEnd;

            // Clamped so no level-boundary target is queued past the last level.
            if (currentScore.level > _maxLevel)
            {
                currentScore.level = _maxLevel;
            }

            _ManageAnimStepTwoInitial(currentScore, previousScore);
        }

        private void _ManageAnimStepTwoInitial(SongLevel currentScore, SongLevel previousScore)
        {
            int totalLevelUp = currentScore.level - previousScore.level;
            _lvlUpFollowIndex = previousScore.level;
            float fillAmount = _ConvertFillAmountPercentage(currentScore.level, currentScore.completed);
            // The final fill is pushed first so it pops last. With previous level 1 at 0.5 and
            // current level 3 at 0.2, the previous fill is 0.26625 and the final 0.568. Then
            // 0.5325 and 0.355 are pushed, so the gauge goes to 0.355, then 0.5325, then 0.568.
            _stackLevel.Push(fillAmount);

            float previousFillAmount = _ConvertFillAmountPercentage(previousScore.level, previousScore.completed);
            _fillLevelImage.fillAmount = previousFillAmount;

            for (int i = currentScore.level; i > previousScore.level; i--)
            {
                float amountFill = _CAP_VALUE * i;
                _stackLevel.Push(amountFill);
            }
            _ManageTweenLevelUp(previousFillAmount, _stackLevel.Pop());
        }

        public void UpdateCoinsReward(float val)
        {
            // The coin text is truncated to a whole number on each tween update.
            _coinWonTxt.text = ((int)val).ToString();
        }

        /// <summary>
        /// Example: level 2 with completion 0.5 gives 0.355 + 0.08875 = 0.44375.
        /// </summary>
        private float _ConvertFillAmountPercentage(float playerLevel, float percentageCompletion)
        {
            float mathLvlMultiply = _CAP_VALUE * playerLevel;

            //it will transform the lvl compéted % into "floating value" to eventually meath any lvl up 
            float completedFill = percentageCompletion * _CAP_VALUE;

            return mathLvlMultiply + completedFill;
        }

        /// <summary>
        /// lvlUp records whether more targets remain after this one, meaning this segment ends on a
        /// level boundary. Tween time scales with the distance in levels: 0.26625 to 0.355 is half
        /// a level, so 0.5 s with the default one-second level duration.
        /// </summary>
        private void _ManageTweenLevelUp(float startValue, float endValue)
        {
            bool lvlUp = !(_stackLevel.Count == 0);
            _PlayGaugeSound(true);
            _indexSoundGauge++;

            float distance = endValue - startValue;
            float distanceToNextLevel = distance / _CAP_VALUE;
            float timeToTween = (_tweenOneLevelDuration) * distanceToNextLevel;


            LeanTween.value(gameObject, (float val) =>
            {
                _fillLevelImage.fillAmount = val;
            }, startValue, endValue, timeToTween).setEase(_tweenFillType).setOnComplete(() =>
            {
                _OnTweenLevelSliderDone(lvlUp);
            });
        }

        private void _PlayGaugeSound(bool play)
        {
            // Only the first three segments have a gauge sound; later ones play none, while
            // stopping always stops all three.
            switch (_indexSoundGauge)
            {
                case 0: if (play) AudioManagerScript.Instance.Play(SoundIDEnum.RecapBigGaugeIncreaseStep1); break;
                case 1: if (play) AudioManagerScript.Instance.Play(SoundIDEnum.RecapBigGaugeIncreaseStep2); break;
                case 2: if (play) AudioManagerScript.Instance.Play(SoundIDEnum.RecapBigGaugeIncreaseStep3); break;
            }

            if (!play)
            {
                AudioManagerScript.Instance.Stop(SoundIDEnum.RecapBigGaugeIncreaseStep1);
                AudioManagerScript.Instance.Stop(SoundIDEnum.RecapBigGaugeIncreaseStep2);
                AudioManagerScript.Instance.Stop(SoundIDEnum.RecapBigGaugeIncreaseStep3);
            }
        }

        private void _OnTweenLevelSliderDone(bool lvlUp)
        {
            _PlayGaugeSound(false);
            // With targets left, the next box is prepared and the level-up plays; the next tween
            // then starts from the box's finished callback.
            if (_stackLevel.Count > 0)
            {
                _HandleLevelAnimation();
                if (lvlUp)
                {
                    _HandleLvlUp();
                }
                else
                {
                    _ManageTweenLevelUp(_fillLevelImage.fillAmount, _stackLevel.Pop());
                }
            }
            else
            {
                // After the last segment, the step completes _waitSecondAfterAnimations seconds
                // later.
                UIManager.Instance.DelayTimeCall(_waitSecondAfterAnimations, _onStepSongProgressFinished);
            }
        }

        private void _HandleLvlUp()
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.RecapSongLevelUpShow);
            AudioManagerScript.Instance.Play(SoundIDEnum.RecapSongLevelUp);

            // _lvlUpFollowIndex advances after the trigger, so successive level-ups animate
            // successive boxes.
            _handleLevelRecapScore[_lvlUpFollowIndex].animatorLevel.SetTrigger(TRIGGER_LVL_UP_REACHING);
            _coinAnimation.SetTrigger(TRIGGER_LVL_UP_COINS);
            _TweenCoinValue();
            _lvlUpFollowIndex++;
        }


        private void _HandleLevelAnimation()
        {
            // When nextLevel equals _maxLevel, the last-level handler is set to Reaching. Below
            // it, the next box, and the last-level handler when that is the final box, are set to
            // AlmostReached.
            int nextLevel = _lvlUpFollowIndex + 1;
            if (nextLevel == _maxLevel)
            {
                _handleLevelRecapScoreLastLevel.animatorLevel.SetTrigger(TRIGGER_LVL_UP_REACHING);
            }
            if (nextLevel < _maxLevel)
            {
                _handleLevelRecapScore[nextLevel].animatorLevel.SetTrigger(TRIGGER_LVL_UP_ALMOST_REACHED);
                if (nextLevel == _maxLevel - 1)
                {
                    _handleLevelRecapScoreLastLevel.animatorLevel.SetTrigger(TRIGGER_LVL_UP_ALMOST_REACHED);
                }
            }
        }


        private void _TweenCoinValue()
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.RecapCoinsShow);
            int tempStampOldCoinWon = lastCoinWon;
            // Each level-up takes the next levelUpCoinList entry and tweens from the old total to
            // the new one, so entries 50 and 100 show 0 to 50, then 50 to 150. The list needs one
            // entry per level-up.
            lastCoinWon += _rewardSongEnd.levelUpCoinList[_indexCoinsArray];
            _indexCoinsArray++;
            LeanTween.value(gameObject, UpdateCoinsReward, tempStampOldCoinWon, lastCoinWon, _tweenCoinDuration).setEase(_tweenCoinFill).setOnComplete(_CoinValueUpdated);
        }

        private void _CoinValueUpdated()
        {
            AudioManagerScript.Instance.Stop(SoundIDEnum.RecapCoinsShow);
        }
        #endregion BaseProgress

        #endregion Setup
    }
}
