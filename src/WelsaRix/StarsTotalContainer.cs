/*
 * A dancer card comparing stars earned with the most possible, songs times maxStars, as a slider
 * fraction and as "earned / possible" text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    public class StarsTotalContainer : DancerCard
    {
        [SerializeField]
        private Slider _sliderStars;

        [SerializeField]
        private Text _textStars;

        public override void DancerCardLoadDatas()
        {
            float songsCount = SongData.Instance.SortedSongInfo.Count;
            int maxStars = AppCoreDatas.Instance.maxStars;

            // With 100 songs and 3 maximum stars the possible total is 300, so 150 stars gives
            // 0.5.
            _sliderStars.value = 1.0f * (AppCoreDatas.Instance.TotalStars / (songsCount * maxStars));
            _textStars.text = Utils.StringProcessor.FormatThousands(AppCoreDatas.Instance.TotalStars.ToString()) + " / " + Utils.StringProcessor.FormatThousands((songsCount * maxStars).ToString());
        }
    }
}
