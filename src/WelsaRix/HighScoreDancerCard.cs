/*
 * A dancer card for the player's best-scoring song, showing the score, a star count, the song and
 * artist names as scrolling text, and a cover texture loaded asynchronously. It hides itself when
 * the high score's song cannot be found or lacks a name or artist. Scrolling starts one frame
 * after the data is set and stops when the card is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace WelsaRix
{
    public class HighScoreDancerCard : DancerCard
    {
        
        [SerializeField]
        private Text _score;

        [SerializeField]
        private Animator _starsController;

        [SerializeField]
        private RawImage _artistCover;

        [SerializeField]
        private TextScroller _textScrollerSong;

        [SerializeField]
        private TextScroller _textScrollerArtist;
        
        public override void DancerCardLoadDatas()
        {
            AppCoreDatas.HighScore hScore = AppCoreDatas.Instance.highScore;
            string songName = hScore.songTitle;

            SongInfo song = SongData.Instance.GetSong(songName);
            // An unknown or empty title, or a song without a name or artist, hides the whole card
            // and skips the rest.
            if (song == null || string.IsNullOrEmpty(songName) || string.IsNullOrEmpty(song.name) || string.IsNullOrEmpty(song.artist))
            { 
                gameObject.SetActive(false);
                return;
            }
            else {
                gameObject.SetActive(true);
            }

            _score.text = Utils.StringProcessor.FormatScore(hScore.highestScore);
            _textScrollerSong.ScrolledText.text = song.name;
            _textScrollerArtist.ScrolledText.text = song.artist;

            ResourceManager.Instance.LoadTextureAsync(ResourceManager.coversGroupId, SongData.Instance.GetSongThumbFileName(songName), _artistCover);

            // The animator receives the star count that GameRule derives from the score.
            _starsController.SetInteger("StarsNumber", GameRule.GetStarByScore(hScore.highestScore));

            // One frame later the layout is marked for rebuild and both texts start scrolling with
            // the new names in place.
            UIManager.Instance.DelayFrameCall(() =>
            {
                LayoutRebuilder.MarkLayoutForRebuild(GetComponent<RectTransform>());
                _textScrollerSong.StartScrolling();
                _textScrollerArtist.StartScrolling();
            });
        }

        void OnDisable()
        {
            _textScrollerArtist.StopScrolling();
            _textScrollerSong.StopScrolling();
        }
    }
}
