using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelsaRix
{
    /// <summary>
    /// The selected song of the cover flow, opened wide: title, artist and cover, the favourite
    /// button and the preview video (getPreviewVideo, played by the video preview on previewVideo).
    /// </summary>
    public class CoverExpandView : ControllerView
    {
        [SerializeField] private Text _songTitle;
        [SerializeField] private Text _songArtist;
        [SerializeField] private RawImage _cover;
        [SerializeField] private Button _favoriteButton;
        [SerializeField] private Button _previewButton;

        private string _coverPath;

        /// <summary>Set when the cover flow leaves: the next hide skips its animation.</summary>
        public bool BypassAnimOut { get; set; }

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.CoverExpandView;
            _type = ViewType.Module;

            _favoriteButton.onClick.AddListener(() => EventManager.Instance.SendEvent(EventSignal.Favorite));
            _previewButton.onClick.AddListener(_PlayPreview);
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            ShowCurrentSong();
        }

        /// <summary>Fills the title, artist and cover of the current song, also while shown.</summary>
        public void ShowCurrentSong()
        {
            string songId = GameManager.Instance.CurrentSongID;
            SongInfo song = SongData.Instance.GetSong(songId);
            _songTitle.text = song != null ? song.name : songId;
            _songArtist.text = song != null ? song.artist : string.Empty;
            ResourceManager resourceManager = ResourceManager.Instance;
            resourceManager.DestroyResource(ResourceManager.coversGroupId, _coverPath, false);
            _coverPath = resourceManager.LoadTextureAsync(ResourceManager.coversGroupId, SongData.Instance.GetSongCoverFileName(songId), _cover);
        }

        protected override IEnumerator _OnAnimateOut(UnityAction onComplete)
        {
            if (BypassAnimOut)
            {
                BypassAnimOut = false;
                onComplete();
                yield break;
            }
            yield return StartCoroutine(base._OnAnimateOut(onComplete));
        }

        void _PlayPreview()
        {
            VideoPreviewHandler preview = AppCoreDatas.Instance.videoPreviewHandler;
            preview.TextureStoredCover = _cover.texture;
            preview.gameObject.SetActive(true);
            preview.LaunchVideo(false);
            ConnectionManager.Instance.SendGetPreviewVideo(GameManager.Instance.CurrentSongID);
        }
    }
}
