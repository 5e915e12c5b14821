/*
 * A dancer card showing the dance streak and calories burned from AppCoreDatas with thousands
 * grouping, logging the calorie value each time it loads.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    public class kCalBurnedDancerCard : DancerCard
    {
        [SerializeField]
        private Text _danceStreak;

        [SerializeField]
        private Text _kCalBurned;

        public override void DancerCardLoadDatas() {
            Debug.Log("Setting In danceCard" + AppCoreDatas.Instance.KCalBurned.ToString());
            _danceStreak.text = Utils.StringProcessor.FormatThousands(AppCoreDatas.Instance.DanceStreak.ToString());
            _kCalBurned.text = Utils.StringProcessor.FormatThousands(AppCoreDatas.Instance.KCalBurned.ToString());
        }
    }
}
