/*
 * A dancer card showing songs played against the number of known songs, both as a slider fraction
 * and as "played / total" text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    public class SongsTotalContainer : DancerCard
    {
        [SerializeField]
        private Slider _sliderScore;

        [SerializeField]
        private Text _textScore;

        public override void DancerCardLoadDatas()
        {
            float songsCount = SongData.Instance.SortedSongInfo.Count;

            // songsCount is a float, so this is real division: 30 played out of 120 songs gives
            // 0.25.
            _sliderScore.value = 1.0f * (AppCoreDatas.Instance.TotalSongPlayed / songsCount);
            _textScore.text = Utils.StringProcessor.FormatThousands(AppCoreDatas.Instance.TotalSongPlayed.ToString()) + " / " + Utils.StringProcessor.FormatThousands(songsCount.ToString());
        }
    }
}
