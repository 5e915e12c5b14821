using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    /// <summary>
    /// One song cover of a cover flow row. A click sends SongInListClicked with the item; the
    /// selected item shows its selection mark.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class ChooseSongItem : MonoBehaviour
    {
        [SerializeField] private RawImage _cover;
        [SerializeField] private GameObject _selectedMark;
        [SerializeField] private GameObject _favoriteMark;

        private bool _selected;
        private string _coverPath;

        public string Category { get; set; }
        public string SongID { get; set; }

        public bool Selected
        {
            get { return _selected; }
        }

        void Awake()
        {
            GetComponent<Button>().onClick.AddListener(() =>
            {
                EventManager.Instance.SendEvent(EventSignal.SongInListClicked, this);
            });
        }

        void OnDestroy()
        {
            ResourceManager.Instance.DestroyResource(ResourceManager.coversGroupId, _coverPath, false);
        }

        /// <summary>Shows the song's cover; the one shown before is given back.</summary>
        public void LoadCover()
        {
            ResourceManager resourceManager = ResourceManager.Instance;
            resourceManager.DestroyResource(ResourceManager.coversGroupId, _coverPath, false);
            _coverPath = resourceManager.LoadTextureAsync(ResourceManager.coversGroupId, SongData.Instance.GetSongCoverFileName(SongID), _cover);
        }

        public void SetSelected(bool selected)
        {
            _selected = selected;
            _selectedMark.SetActive(selected);
        }

        public void SetFavorite(bool favorite)
        {
            _favoriteMark.SetActive(favorite);
        }
    }
}
