using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WebSocketSharp;

namespace WelsaRix
{
    /// <summary>
    /// The song search of the cover flow: a text field and a button for each song of the catalogue
    /// whose title or artist holds the text. Choosing one makes it the cover flow's current song as
    /// a deep link's song does; back returns to the cover flow.
    /// </summary>
    public class SearchView : ControllerView
    {
        [SerializeField] private InputField _searchField;
        [SerializeField] private Transform _results;
        [SerializeField] private Button _resultPrefab;

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.SearchView;
            _type = ViewType.Screen;
            _searchField.onEndEdit.AddListener(_Search);
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            _searchField.text = string.Empty;
            _Search(string.Empty);
        }

        protected override bool _OnBack(bool fromKey)
        {
            UIManager.Instance.ShowView(ControllerViewID.CoverFlowView);
            return true;
        }

        void _Search(string text)
        {
            foreach (Transform result in _results.Cast<Transform>().ToList())
                Destroy(result.gameObject);
            foreach (SongInfo song in SongData.Instance.SortedSongInfo.Where(s => _Holds(s.name, text) || _Holds(s.artist, text)))
            {
                Button result = Instantiate(_resultPrefab, _results, false);
                result.name = song.id;
                result.GetComponentInChildren<Text>().text = song.name;
                result.onClick.AddListener(() => _Choose(song));
                result.gameObject.SetActive(true);
            }
        }

        static bool _Holds(string value, string text)
        {
            return value != null && value.IndexOf(text.Trim(), System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        void _Choose(SongInfo song)
        {
            SongCategory row = SongData.Instance.SortedSongCategories.FirstOrDefault(category => category.songs.Contains(song.id));
            var link = new NameValueCollection2();
            link.Add("categoryID", row != null ? row.id : SongData.Instance.DefaultCategory);
            link.Add("songID", song.id);
            NotificationManager.Instance.IsDeepLinkTriggered = true;
            UIManager.Instance.GetController(ControllerViewID.CoverFlowView).ShowFromDeeplink(link, null);
        }
    }
}
