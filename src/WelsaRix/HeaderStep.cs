/*
 * Header for a step sequence whose label depends on the server score. A score of zero or less
 * picks a fixed "no score" text; otherwise one of seven texts is chosen at random. It then plays
 * the Show animation. OnComplete freezes the animator and runs the stored callback, and Reset
 * restores speed and plays the Reset trigger. Without an Animator the callback runs immediately.
 */
using UnityEngine;
using Localization;
using UnityEngine.Events;

namespace WelsaRix
{
    public class HeaderStep : MonoBehaviour
    {
        #region Atributes
        [Header("HEADER")]
        [SerializeField]
        LocalizedText _text;

        public Animator animator;

        UnityAction _onComplete;

        int[] locs = new int[] { 2678, 3437, 3438, 3439, 3440, 3441, 3442 }; // SCORE LOCS
        #endregion

        #region UNITY
        void Awake()
        {
            // Replaces any Animator assigned in the inspector with the one on this object.
            animator = GetComponent<Animator>();
        }
        #endregion

        public void InitValues(UnityAction onComplete = null, bool startStep = false)
        {
            _onComplete = onComplete;

            // NO SCORE WHEN ZERO OR LESS
            if (GameManager.Instance.ScoreFromServer <= 0)
            {
                _text.SetLocId(3444);  // NO SCORE
            }
            else // ANY SCORE
            {
                // Random.Range with int arguments excludes the upper bound, so the index is 0 to 6
                // over the seven ids.
                _text.SetLocId(locs[Random.Range(0, locs.Length)]);
            }

            // Without an Animator nothing would reach OnComplete, so the callback runs here
            // instead.
            if (GetComponent<Animator>() == null)
            {
                if (_onComplete != null) _onComplete();
                return;
            }

            animator.SetTrigger("Show");
        }

        public void OnComplete()
        {
            // Speed 0 holds the animation where it is until Reset sets it back to 1.
            animator.speed = 0;
            if (_onComplete != null) _onComplete();
        }

        public void Reset()
        {
            animator.SetTrigger("Reset");
            animator.speed = 1;
        }
    }
}
