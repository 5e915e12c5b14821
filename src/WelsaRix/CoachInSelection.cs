using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelsaRix
{
    /// <summary>
    /// One coach toggle of the song card. Turning it on plays the coach's sound and selects the
    /// coach on the screen (selectCoach).
    /// </summary>
    [RequireComponent(typeof(Toggle))]
    public class CoachInSelection : MonoBehaviour
    {
        [SerializeField] private RawImage _coachImage;

        private int _coachIndex;
        private UnityAction<int> _onCoachSelected;
        private string _imagePath;

        /// <summary>
        /// A new toggle (updateCoach) is put in its line and group and starts listening; a reused
        /// one only takes its new index.
        /// </summary>
        public void CoachSetup(Transform line, int coachIndex, ToggleGroup toggleGroup, UnityAction<int> onCoachSelected, bool updateCoach)
        {
            _coachIndex = coachIndex;
            _onCoachSelected = onCoachSelected;
            name = "Coach" + coachIndex;

            Toggle toggle = GetComponent<Toggle>();
            if (updateCoach)
            {
                BasicFunc.SetParent(gameObject, line.gameObject);
                toggle.group = toggleGroup;
                toggle.onValueChanged.AddListener(_OnValueChanged);
            }

            ResourceManager resourceManager = ResourceManager.Instance;
            resourceManager.DestroyResource(ResourceManager.coversGroupId, _imagePath, false);
            _imagePath = resourceManager.LoadTextureAsync(ResourceManager.coversGroupId, SongData.Instance.GetSongCoachImageFileName(GameManager.Instance.CurrentSongID, coachIndex), _coachImage);
        }

        void _OnValueChanged(bool isOn)
        {
            if (!isOn)
            {
                return;
            }
            _onCoachSelected(_coachIndex);
            ConnectionManager.Instance.SendSelectCoachObject(_coachIndex);
        }
    }
}
