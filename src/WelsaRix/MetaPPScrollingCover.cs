/*
 * Fills a set of cover Animators with random song thumbnails and reveals them one at a time.
 * OnEnable gives each cover's RawImage, found at child 0 of child 0, the texture of a random
 * downloaded song not used before. It then starts a coroutine that activates the next cover every
 * _delayAnim seconds. OnDisable resets the index and deactivates every cover, so the reveal starts
 * over on the next enable.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

namespace WelsaRix
{
    public class MetaPPScrollingCover : MonoBehaviour
    {
        [SerializeField]
        private Animator[] _objectScrollingCover;
        /// <summary>
        /// Index of the next cover to reveal; reset to 0 in OnDisable.
        /// </summary>
        private int _indexArray;
        private const string _coverFlowUnlockedAnim = "CoverflowUnlockedAlone";
        [SerializeField]
        private float _delayAnim = 0.3f;

        /// <summary>
        /// Song ids already given a cover, used as a set. The shown code only adds to it, so ids
        /// stay excluded across enables.
        /// </summary>
        private Dictionary<string, byte> _alreadyContains = new Dictionary<string, byte>();

        void OnEnable()
        {
            for (int index = 0; index < _objectScrollingCover.Length; index++)
            {
                RawImage currentTexture = _objectScrollingCover[index].transform.GetChild(0).GetChild(0).GetComponent<RawImage>();
                _RetrieveExistingImage(currentTexture);
            }

            StartCoroutine(_ScrollingCoverDelay());
        }

        void OnDisable()
        {
            StopCoroutine(_ScrollingCoverDelay());
            _indexArray = 0;
            for (int index = 0; index < _objectScrollingCover.Length; index++)
            {
                _objectScrollingCover[index].gameObject.SetActive(false);
            }
        }

        private void _RetrieveExistingImage(RawImage randomSongTexture)
        {
            SongData songData = SongData.Instance;
            string randomSongId = string.Empty;

            int tryCounter = 0;
            do
            {
                randomSongId = songData.GetRandomSong();
            } while ((_alreadyContains.ContainsKey(randomSongId) || !DownloadManager.Instance.IsFileDownloaded(randomSongId)) && ++tryCounter < 50);

            if (!_alreadyContains.ContainsKey(randomSongId))
            {
                _alreadyContains.Add(randomSongId, 0);

                ResourceManager.Instance.LoadTextureAsync(ResourceManager.coversGroupId, SongData.Instance.GetSongThumbFileName(randomSongId), randomSongTexture);
            }
        }

        /// <summary>
        /// Each run waits _delayAnim, activates one cover and starts a new run for the next. With
        /// four covers and 0.3 s, they appear at 0.3, 0.6, 0.9 and 1.2 s.
        /// </summary>
        private IEnumerator _ScrollingCoverDelay()
        {
            if (_indexArray >= _objectScrollingCover.Length)
            {
                yield return null;
            }
            else
            {
                yield return new WaitForSeconds(_delayAnim);

                Animator objectScrolling = _objectScrollingCover[_indexArray];
                objectScrolling.gameObject.SetActive(true);
                _indexArray++;

                StartCoroutine(_ScrollingCoverDelay());
            }
        }
    }
}
