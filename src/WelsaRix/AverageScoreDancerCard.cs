/*
 * A dancer card showing the player's average score and total dance count from AppCoreDatas,
 * formatted with thousands grouping each time it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    public class AverageScoreDancerCard : DancerCard
    {
        [SerializeField]
        private Text _averageScore;

        [SerializeField]
        private Text _totalDances;

        public override void DancerCardLoadDatas()
        {
            _averageScore.text = Utils.StringProcessor.FormatThousands(AppCoreDatas.Instance.AverageScore.ToString());
            _totalDances.text = Utils.StringProcessor.FormatThousands(AppCoreDatas.Instance.TotalDances.ToString());
        }
    }
}
