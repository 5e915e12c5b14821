using UnityEngine;

namespace WelsaRix
{
    /// <summary>
    /// The recap after the song's end: the header, then the steps one after the other (score and
    /// stars, the level gauge, the coins), then back to the cover flow.
    /// </summary>
    public class RecapScoreView : ControllerView
    {
        [SerializeField] HeaderStep _headerStep;
        [SerializeField] StepRecapScoreScoreStars _scoreStars;
        [SerializeField] StepRecapScoreSongProgress _songProgress;
        [SerializeField] StepRecapScoreCoinsStar _coinsStar;

        SongEnd _songEnd;

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.RecapScoreView;
            _type = ViewType.Screen;
            // Kept by the view's object, as a hide drops the listeners the view itself holds.
            EventManager.Instance.RegisterEvent(gameObject, EventSignal.SongEnd, (object obj) => _songEnd = obj as SongEnd);
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            XpDetails xp = _songEnd.xpDetails;
            SongLevel previous = _Level(xp.start.level, xp.start.xp, xp.start.startBracket, xp.start.endBracket);
            SongLevel current = _Level(xp.end.level, xp.end.xp, xp.end.startBracket, xp.end.endBracket);
            RewardsSongEnd rewards = new RewardsSongEnd();
            foreach (Reward reward in _songEnd.rewards)
            {
                if (reward.type == "coins")
                    rewards.mapCompletionCoin += reward.value;
            }

            _headerStep.InitValues();
            _scoreStars.ResetBaseValue();
            _songProgress.ResetBaseValue(previous);
            _coinsStar.ResetBaseValue(current.level);
            _scoreStars.StartStep(() =>
                _songProgress.SetStep(() =>
                    _coinsStar.SetStep(_BackToCoverFlow, rewards.mapCompletionCoin),
                    current, previous, rewards));
        }

        /// <summary>The cover flow, which then tries the not-enough-coins popup (when the wallet cannot pay a song) and the rate-us popup.</summary>
        void _BackToCoverFlow()
        {
            UIManager uim = UIManager.Instance;
            CoverFlowView coverFlow = uim.GetController<CoverFlowView>(ControllerViewID.CoverFlowView);
            if (uim.ShouldDisplayNotEnoughtPP(false))
                coverFlow.SetNotEnoughCoinState();
            coverFlow.SetRateUsState();
            uim.ShowView(coverFlow);
        }

        protected override bool _OnBack(bool fromKey)
        {
            return true;
        }

        /// <summary>The gauge counts levels from 0, up to the levels the scene shows.</summary>
        static SongLevel _Level(int level, int xp, int startBracket, int endBracket)
        {
            return new SongLevel
            {
                level = System.Math.Min(level - 1, AppCoreDatas.Instance.maxLevel),
                xp = xp,
                completed = endBracket > startBracket ? (float)(xp - startBracket) / (endBracket - startBracket) : 0f,
            };
        }
    }
}
