using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace WelsaRix
{
    /// <summary>
    /// The rows of the cover flow: one row per song category (SongData's order, favourites first),
    /// one ChooseSongItem per song. Centring on a song tells the cover flow which item it found.
    /// </summary>
    public class ScrollerCoverflowController : MonoBehaviour
    {
        [SerializeField] private float _tweenDuration = 0.3f;

        private readonly Dictionary<string, RectTransform> _rows = new Dictionary<string, RectTransform>();
        private readonly List<ChooseSongItem> _items = new List<ChooseSongItem>();
        private bool _scrollReady;

        public bool IsScrollReady
        {
            get { return _scrollReady; }
        }

        /// <summary>
        /// Builds the rows again from the catalogue; the default is the first song of the first
        /// row that has one (null when no category has a song).
        /// </summary>
        public void ReloadData(out DefaultSongCat defaultSongCat)
        {
            defaultSongCat = null;
            foreach (RectTransform row in _rows.Values)
            {
                Destroy(row.gameObject);
            }
            _rows.Clear();
            _items.Clear();

            List<SongCategory> categories = SongData.Instance.SortedSongCategories;
            _scrollReady = categories != null;
            if (categories == null)
            {
                return;
            }

            foreach (SongCategory category in categories)
            {
                RectTransform row = new GameObject(category.id).GetComponent<RectTransform>();
                BasicFunc.SetParent(row.gameObject, gameObject);
                _rows[category.id] = row;
                foreach (string songId in category.songs)
                {
                    _AddItem(row, category.id, songId);
                }

                if (defaultSongCat == null && category.songs.Count > 0)
                {
                    defaultSongCat = new DefaultSongCat();
                    defaultSongCat.defaultCategory = category.id;
                    defaultSongCat.defaultSong = category.songs[0];
                }
            }
        }

        void _AddItem(RectTransform row, string categoryId, string songId)
        {
            ChooseSongItem item = new GameObject(songId).AddComponent<ChooseSongItem>();
            BasicFunc.SetParent(item.gameObject, row.gameObject);
            item.Category = categoryId;
            item.SongID = songId;
            item.SetFavorite(SongData.Instance.IsSongFavorite(songId));
            _items.Add(item);
        }

        /// <summary>Marks the song in every row, and adds it to or takes it out of the favourites row.</summary>
        public void UpdateFavorite(bool favorite, string songId)
        {
            string favoritesId = SongData.Instance.CAROUSEL_CATEGORY_NAME_FAVORITES;
            RectTransform favoritesRow;
            if (_rows.TryGetValue(favoritesId, out favoritesRow))
            {
                ChooseSongItem inFavorites = _FindItem(favoritesId, songId);
                if (favorite && inFavorites == null)
                {
                    _AddItem(favoritesRow, favoritesId, songId);
                }
                else if (!favorite && inFavorites != null)
                {
                    _items.Remove(inFavorites);
                    Destroy(inFavorites.gameObject);
                }
            }

            foreach (ChooseSongItem item in _items)
            {
                if (item.SongID == songId)
                {
                    item.SetFavorite(favorite);
                }
            }
        }

        /// <summary>Shows the rows that have songs; an empty row (no favourites yet) is hidden.</summary>
        public void UpdateVisibleView()
        {
            foreach (KeyValuePair<string, RectTransform> row in _rows)
            {
                row.Value.gameObject.SetActive(_items.Exists(item => item.Category == row.Key));
            }
        }

        public void UpdateCovers()
        {
            foreach (ChooseSongItem item in _items)
            {
                item.LoadCover();
            }
        }

        /// <summary>Centres on the song at once.</summary>
        public void CenterHorizontaly(string categoryId, string songId, bool fromScroll)
        {
            _Found(categoryId, songId, fromScroll);
        }

        /// <summary>Scrolls to the song's row and centres on it; a negative time takes the default.</summary>
        public void TweenToCategory(string categoryId, string songId, bool fromScroll, float scrollingTime)
        {
            StartCoroutine(_Tween(categoryId, songId, fromScroll, scrollingTime < 0 ? _tweenDuration : scrollingTime));
        }

        IEnumerator _Tween(string categoryId, string songId, bool fromScroll, float duration)
        {
            yield return new WaitForSeconds(duration);
            _Found(categoryId, songId, fromScroll);
        }

        /// <summary>Jumps to the row; onComplete gets its index (-1 when there is no such row).</summary>
        public void JumpToCategory(string categoryId, UnityAction<int> onComplete)
        {
            int index = -1;
            RectTransform row;
            if (_rows.TryGetValue(categoryId, out row))
            {
                index = row.GetSiblingIndex();
            }
            onComplete(index);
        }

        /// <summary>Turns the player's scrolling of the list on or off.</summary>
        public void ActiveScrollBehavior(bool active)
        {
            GetComponentInParent<CoverFlowView>()._scrollerCoverflow.enabled = active;
        }

        public RectTransform GetRowRectTransform(string categoryId)
        {
            RectTransform row;
            _rows.TryGetValue(categoryId, out row);
            return row;
        }

        void _Found(string categoryId, string songId, bool fromScroll)
        {
            GetComponentInParent<CoverFlowView>().OnFoundItem(_FindItem(categoryId, songId), fromScroll);
        }

        ChooseSongItem _FindItem(string categoryId, string songId)
        {
            return _items.Find(item => item.Category == categoryId && item.SongID == songId);
        }
    }
}
