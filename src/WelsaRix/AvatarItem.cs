/*
 * A scroller cell that shows one avatar by ID and reports that ID to a callback when clicked.
 * Initialize starts an asynchronous avatar load and keeps the returned resource path, and
 * OnDisable frees that resource and drops the event registration. While enabled, the cell listens
 * for the AvatarDownloaded signal. When the downloaded name matches its own ID, it loads the image
 * again and removes the loading indicator that OnAvatarStartDownloaded put up.
 */
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelsaRix
{
    public class AvatarItem : EnhancedScrollerCellView
    {
        [SerializeField]
        private RawImage _avatarImage;

        private Button _avatarButton;

        private int _IDAvatar = 0;
        private UnityAction<int> _callbackClick;
        /// <summary>
        /// Path of the loaded avatar resource, kept so OnDisable can release it; null means there
        /// is nothing to release.
        /// </summary>
        private string _avatarPath = null;
        /// <summary>
        /// Non-null only while a loading indicator is up for this cell.
        /// </summary>
        private Transform _loading = null;
        public int IDAvatar
        {
            get
            {
                return _IDAvatar;
            }
        }

        #region UNITY FUNCTIONS

        void Start()
        {
            _avatarButton = (Button)GetComponent(typeof(Button));
            _avatarButton.onClick.AddListener(() =>
            {
                _callbackClick(_IDAvatar);
            });
        }

        void OnEnable()
        {
            // Registration follows the enabled state, so cells that are disabled by scrolling or
            // hidden by null data do not react to downloads.
            EventManager.Instance.RegisterEvent(this, EventSignal.AvatarDownloaded, _OnAvatarDownloaded);
        }

        void OnDisable()
        {
            EventManager.Instance.UnregisterEvent(this);

            // Releasing on disable keeps textures of cells scrolled away or hidden from staying in
            // memory, and clearing the path prevents a second release.
            if (_avatarPath != null)
            { // We free our avatar image texture from memory when we don´t need it anymore
                ResourceManager.Instance.DestroyResource(ResourceManager.avatarGroupId, _avatarPath);
                _avatarPath = null;
            }
        }

        #endregion UNITY FUNCTIONS

        #region EVENT FUNCTIONS

        private void _OnAvatarDownloaded(object arg)
        {
            var textureName = arg as string;
            var myID = _IDAvatar.ToString();
            // The signal carries the downloaded avatar's name as a string, so a cell with ID 12
            // reacts only to "12".
            if (textureName == null || myID != textureName)
            {
                return;
            }

            // Loading again now picks up the downloaded image, and the returned path replaces the
            // stored one.
            _avatarPath = AvatarPlayerData.Instance.LoadAvatarAsync(myID, _avatarImage);
            if (_loading != null)
            {
                // The indicator is removed through UIManager by its user kind, not through the
                // stored transform.
                UIManager.Instance.DesactiveLoadingPrefab(ControllerView.Manager.LoadingPrefabUser.AvatarItem);
                _loading = null;
            }
        }

        #endregion EVENT FUNCTIONS

        #region Data Initialization

        public void Initialize(AvatarDCData avatarDCData)
        {
            gameObject.SetActive(avatarDCData != null);
            if (avatarDCData != null)
            {
                _IDAvatar = avatarDCData.ID;
                name = _IDAvatar.ToString();
                _callbackClick = avatarDCData.callbackClicked;

                _avatarPath = AvatarPlayerData.Instance.LoadAvatarAsync(_IDAvatar.ToString(), _avatarImage);
            }
            else
            {
                _avatarPath = null;
            }
        }

        public void SetDataDCID(AvatarDCData avatarDCData)
        {
            gameObject.SetActive(avatarDCData != null);
            // Initialize repeats the active check, so the only difference from calling Initialize
            // directly is that null data leaves _avatarPath untouched here.
            if (avatarDCData != null)
            {
                Initialize(avatarDCData);
            }
        }

        public void OnAvatarStartDownloaded()
        {
            // Keeping the returned transform tells _OnAvatarDownloaded that it has an indicator to
            // remove.
            _loading = UIManager.Instance.ActiveLoadingPrefab(ControllerView.Manager.LoadingPrefabUser.AvatarItem, transform);
        }

        #endregion Data Initialization
    }
}
