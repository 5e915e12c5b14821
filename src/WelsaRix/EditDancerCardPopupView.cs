/*
 * A popup for editing the player's dancer card name, avatar and flag. Initialization wires the
 * input fields, toggles and save button, loads flag textures from Resources, and makes the view
 * the delegate of two EnhancedScrollers, one for avatars and one for flags, each fed rows of four
 * items. Each showing records the current avatar, flag and name so that backing out can restore
 * them, rebuilds the avatar list and reloads both scrollers. Until the FTUE song step is done, a
 * separate name field and animator triggers guide the player through naming and picking, and back
 * closes nothing.
 */
using EnhancedUI.EnhancedScroller;
using Localization;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelsaRix
{
    public class EditDancerCardPopupView : ControllerView, IEnhancedScrollerDelegate
    {
        #region INPUT VARIABLES

        [Header("Elements")]
        [SerializeField]
        private InputField _playerEditName;

        [SerializeField]
        private Text _playerLevel;

        [Header("Toggles")]
        [SerializeField]
        private Toggle _avatarToggle;

        [SerializeField]
        private Toggle _flagToggle;

        [Header("Buttons")]
        [SerializeField]
        private Button _backBtn;

        [SerializeField]
        private Button _saveBtn;

        [Header("Grid")]
        [SerializeField]
        private GameObject _avatarGrid;

        [SerializeField]
        private GameObject _flagGrid;

        [SerializeField]
        private GridContainerEditDC _gridContainerPrefab;

        [Header("Input validation")]
        [SerializeField]
        private GameObject _inputValidation;

        [SerializeField]
        private GameObject _inputValidationFTUE;

        [Header("FTUE Instructions")]
        [SerializeField]
        private InputField _FTUENameInputField;

        [SerializeField]
        private LocalizedText _FTUEText;

        #endregion INPUT VARIABLES

        #region VARIABLES

        /// <summary>
        /// The three _previous values are captured in _OnPreShow and written back by
        /// _ClosePopup(true) when the player backs out.
        /// </summary>
        private string _previousFlag = string.Empty;
        private string _previousPlayerName = string.Empty;
        private RectTransform _previousRectTransformGrid;
        private Text _placeholderText;
        private Texture[] _flagArray = null;
        private UnityAction _onPreHideFTUETask = null;
        private Animator _animatorEditDC;
        private int _previousIndexAvatar;
        /// <summary>
        /// Set when a scroll drag ends, so _OnIdle purges unreferenced avatar textures once the
        /// scroller has rested for 2 seconds.
        /// </summary>
        private bool _destroyNoRef = false;
        private float _dragTime;
        private EnhancedScroller _avatarScroller;
        private EnhancedScroller _flagScroller;
        /// <summary>
        /// _avatarDatas starts empty and is rebuilt at each showing, while _flagDatas is built once
        /// in _OnInitialize.
        /// </summary>
        private List<AvatarDCData> _avatarDatas = new List<AvatarDCData>();
        private List<FlagDCData> _flagDatas;
        /// <summary>
        /// Items per grid row; GetNumberOfCells and GetCellView both use it to map rows onto list
        /// ranges.
        /// </summary>
        private const int MAX_OBJECT_IN_GRID = 4;

        // Animator trigger names [Edit Dancer Card Animator]
        private const string EDIT_DC = "EditDancerCard";

        private const string FTUE_NICKNAME = "FTUENickname";
        private const string FTUE_AVATAR_FLAG = "FTUEAvatarFlag";
        private const string FTUE_FINAL_STEP = "FTUEFinalStep";

        #endregion VARIABLES

        #region UNITY FUNCTIONS

        /// <summary>
        /// A task set here runs once at the next hide and is then cleared.
        /// </summary>
        public UnityAction OnPreHideSpecialTask
        {
            get { return _onPreHideFTUETask; }
            set { _onPreHideFTUETask = value; }
        }

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.EditDancerCardPopup;
            _type = ViewType.Popup;

            _animatorEditDC = GetComponent<Animator>();
            _placeholderText = _playerEditName.placeholder.GetComponent<Text>();

            _playerEditName.onValueChanged.AddListener((string playerName) => {
                // Outside the FTUE the warning follows the main field as the player types; during
                // the FTUE only the FTUE field's own warning is driven.
                if (UIManager.Instance.IsFTUESongCompleteDone())
                {
                    _inputValidation.SetActive(UIManager.Instance.IsStringIsWhiteSpace(playerName));
                }
            });

            _FTUENameInputField.onValueChanged.AddListener((string playerName) => {
                // Mirrors the FTUE field into the main name field, so the value saved on close
                // matches what was typed.
                _playerEditName.text = playerName;
                _inputValidationFTUE.SetActive(UIManager.Instance.IsStringIsWhiteSpace(_FTUENameInputField.text));
            });

            _FTUENameInputField.onEndEdit.AddListener((string playerName) =>
            {
                bool isNameEmpty = UIManager.Instance.IsStringIsWhiteSpace(_FTUENameInputField.text);

                _inputValidationFTUE.SetActive(isNameEmpty);
                // A non-blank name ends the naming step: the name is stored at once and the avatar
                // and flag step starts.
                if (!isNameEmpty)
                {
                    AppCoreDatas.Instance.PlayerName = playerName;
                    _HandleStepTwoFTUE();
                }
            });

            _previousRectTransformGrid = _avatarGrid.GetComponent<RectTransform>();
            // Every texture in the flag folder becomes one selectable flag named after its
            // texture; a click sets FlagID directly, so the choice applies before saving.
            _flagArray = Resources.LoadAll<Texture>(AppCoreDatas.Instance.downloadRessourceFolderPathFlags);
            _flagDatas = _flagArray.Select(flag => new FlagDCData { flagTexture = flag, name = flag.name, callbackClicked = flagName => AppCoreDatas.Instance.FlagID = flagName }).ToList();
            _avatarScroller = _avatarGrid.GetComponent<EnhancedScroller>();
            _flagScroller = _flagGrid.GetComponent<EnhancedScroller>();
            _avatarScroller.Delegate = this;
            _flagScroller.Delegate = this;
            _EventInitialize();
        }

        private void _EventInitialize()
        {
            _avatarToggle.onValueChanged.AddListener(delegate (bool isOn)
            {
                if (isOn)
                {
                    AudioManagerScript.Instance.Play(SoundIDEnum.UI_Tab_Right, 1f);
                }
                _InitializeToggleAvatar(isOn);
            });

            _flagToggle.onValueChanged.AddListener(delegate (bool isOn)
            {
                if (isOn)
                {
                    // While the FTUE runs, opening the flag tab advances the tutorial animation to
                    // its final step.
                    if (!UIManager.Instance.IsFTUESongCompleteDone())
                    {
                        _animatorEditDC.SetTrigger(FTUE_FINAL_STEP);
                    }

                    AudioManagerScript.Instance.Play(SoundIDEnum.UI_Tab_Right, 1f);
                }

                _flagToggle.GetComponent<Animator>().SetBool("Activation", isOn);
                _flagGrid.SetActive(_flagToggle.isOn);
            });

            // The click only plays the sound, while closing goes through UIManager's delayed
            // button action.
            _saveBtn.onClick.AddListener(delegate
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1f);
            });
            UIManager.Instance.AddDelayedButtonClickAction(_saveBtn, delegate
            {
                // The save path validates the name, so a blank name keeps the popup open with its
                // warning shown.
                _ClosePopup(false);
            }, true);
        }

        private void _InitializeToggleAvatar(bool isOn)
        {
            _avatarToggle.GetComponent<Animator>().SetBool("Activation", isOn);
            _avatarGrid.SetActive(isOn);

            var gridRectTransform = _avatarGrid.GetComponent<RectTransform>();
            var otherGridRectTransform = _flagGrid.GetComponent<RectTransform>();
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            if (_previousRectTransformGrid == null)
            {
                _previousRectTransformGrid = _avatarGrid.GetComponent<RectTransform>();
            }
            // FTUE handling runs before the main field is filled, so the main field shows the
            // stored name while the FTUE field holds an upper-cased copy.
            _HandleFirstConnection();
            var playerName = AppCoreDatas.Instance.PlayerName;
            _playerEditName.text = playerName;

            // The avatar and flag click callbacks write AppCoreDatas directly, so this snapshot is
            // what lets a cancelled edit be undone.
            _previousIndexAvatar = AppCoreDatas.Instance.AvatarID;
            _previousFlag = AppCoreDatas.Instance.FlagID;
            _previousPlayerName = playerName;

            // The avatars the player may pick: the unlocked ones, which hold the base avatars.
            _avatarDatas = AppCoreDatas.Instance.UnlockedAvatars.Select(id => new AvatarDCData { ID = id, callbackClicked = avatarID => AppCoreDatas.Instance.AvatarID = avatarID }).ToList();
            // Both scrollers rebuild their rows through GetNumberOfCells and GetCellView.
            _avatarScroller.ReloadData();
            _flagScroller.ReloadData();

            _playerLevel.text = AppCoreDatas.Instance.PlayerLevel.ToString();
        }

        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            if (_onPreHideFTUETask != null)
            {
                _onPreHideFTUETask();
                _onPreHideFTUETask = null;
            }
            // _HandleFirstConnection adds a new back listener at each showing, so removing them
            // here keeps them from stacking up.
            _backBtn.onClick.RemoveAllListeners();
        }

        protected override IEnumerator _OnIdle()
        {
            // Waits one fixed-update step, then focuses whichever name field the current mode
            // uses.
            yield return new WaitForFixedUpdate();
            var playerName = AppCoreDatas.Instance.PlayerName;
            if (UIManager.Instance.IsFTUESongCompleteDone())
            {
                _playerEditName.Select();
            }
            else
            {
                _FTUENameInputField.Select();
            }

            var rm = ResourceManager.Instance;
            // Runs for as long as the view stays idle, checking every 0.5 seconds.
            while (true)
            {
                // Purges when the scroller has rested over 2 seconds after a drag, or sooner if
                // unreferenced avatar textures exceed avatarMaxCount; a new drag cancels a pending
                // timed purge.
                if ((_destroyNoRef && Time.realtimeSinceStartup - _dragTime > 2.0f) ||
                    rm.CountResourcesNoRef(ResourceManager.avatarGroupId) > AppCoreDatas.avatarMaxCount)
                {
                    rm.DestroyAllResourcesNoRef(ResourceManager.avatarGroupId);
                    _destroyNoRef = false;
                }
                yield return new WaitForSeconds(0.5f);
            }
        }

        #endregion UNITY FUNCTIONS

        #region UI LOGIC

        public void OnScrollBeginDrag()
        {
            _destroyNoRef = false;
        }

        public void OnScrollEndDrag()
        {
            // The drag end time starts the 2-second wait checked in _OnIdle.
            _destroyNoRef = true;
            _dragTime = Time.realtimeSinceStartup;
        }

        #endregion UI LOGIC

        #region GRIDS DELEGATE

        /// <summary>One GridContainerEditDC row for each MAX_OBJECT_IN_GRID avatars or flags.</summary>
        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            int count = scroller == _avatarScroller ? _avatarDatas.Count : _flagDatas.Count;
            // Rounds up, so 9 avatars give (9 + 3) / 4 = 3 rows with one item in the last, and 0
            // items give 0 rows.
            return (count + MAX_OBJECT_IN_GRID - 1) / MAX_OBJECT_IN_GRID;
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            // Every row has the prefab's height.
            return _gridContainerPrefab.GetComponent<RectTransform>().rect.size.y;
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            // The scroller hands back recycled rows, so SetData overwrites all four slots; row 2
            // covers items 8 to 11.
            var row = (GridContainerEditDC)scroller.GetCellView(_gridContainerPrefab);
            if (scroller == _avatarScroller)
                row.SetData(ref _avatarDatas, dataIndex * MAX_OBJECT_IN_GRID, MAX_OBJECT_IN_GRID);
            else
                row.SetData(ref _flagDatas, dataIndex * MAX_OBJECT_IN_GRID, MAX_OBJECT_IN_GRID);
            return row;
        }

        #endregion GRIDS DELEGATE

        #region VIEW OVERRIDE

        protected override PopupCustomBack _GetCustomBackgroundType()
        {
            return PopupCustomBack.Generic;
        }

        protected override bool _CustomShowSound()
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall, 1f);
            return true;
        }

        protected override bool _CustomHideSound()
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall, 1f);
            return true;
        }

        protected override void _ReleaseResources()
        {
            var rm = ResourceManager.Instance;
            // Frees unreferenced avatar textures first, then unreferenced resources through the
            // call without a group.
            rm.DestroyAllResourcesNoRef(ResourceManager.avatarGroupId);
            rm.DestroyAllResourcesNoRef();
        }

        private void _HandleFirstConnection()
        {
            var um = UIManager.Instance;
            var ftueStepDone = um.IsFTUESongCompleteDone();
            
            // The back button only appears once the FTUE song step is done.
            _backBtn.gameObject.SetActive(ftueStepDone);

            if (!ftueStepDone)
            {
                // The FTUE field starts with the stored name upper-cased, and its change listener
                // copies it into the main field.
                _FTUENameInputField.text = AppCoreDatas.Instance.PlayerName.ToUpper();
                _HandleStepOneFTUE();
            } else {
                _backBtn.onClick.AddListener(() =>
                {
                    UIManager.Instance.ManageBack(false);
                });
            }
            // Setting isOn fires the listener only when the value changes, so the direct call
            // applies the avatar tab state either way.
            _avatarToggle.isOn = true;
            _InitializeToggleAvatar(true);
        }

        private void _HandleStepOneFTUE()
        {
            // The FTUE text switches by localization ID, 2830 for the naming step and 3189 for the
            // avatar and flag step.
            _FTUEText.SetLocId(2830, null);
            _animatorEditDC.SetTrigger(FTUE_NICKNAME);
            _FTUENameInputField.Select();
        }

        private void _HandleStepTwoFTUE()
        {
            _FTUEText.SetLocId(3189, null);
            _avatarToggle.isOn = true;
            _animatorEditDC.SetTrigger(FTUE_AVATAR_FLAG);
        }

        protected override bool _OnBack(bool fromKey) {

            // It returns true either way; during the FTUE no close happens.
            if (UIManager.Instance.IsFTUESongCompleteDone())
            {
                _ClosePopup(true);
            }
            return true;
        }

        /// <summary>
        /// With true it restores the snapshot, hides and returns false. With false it hides and
        /// sends the edit only for a non-blank name, returning true; a blank name shows the warning
        /// and returns false.
        /// </summary>
        private bool _ClosePopup(bool unsavePreviousInfos)
        {
            var um = UIManager.Instance;
            if (unsavePreviousInfos)
            {
                AppCoreDatas.Instance.AvatarID = _previousIndexAvatar;
                AppCoreDatas.Instance.FlagID = _previousFlag;
                AppCoreDatas.Instance.PlayerName = _previousPlayerName;
                um.HideView(this);
                return false;
            }
            else
            {
                bool isNameEmpty = um.IsStringIsWhiteSpace(_playerEditName.text);

                _inputValidation.SetActive(isNameEmpty);
                if (!isNameEmpty)
                {
                    AppCoreDatas.Instance.PlayerName = _playerEditName.text;
                    // The server update and the popup action are sent only after the name is
                    // stored.
                    WSManager.Instance.SendUpdateDancercardObject(DNAManager.PlayerDCAction.EditDancerCard);
                    DNAManager.Instance.SendPopupAction(_id, DNAManager.PopupActionType.Yes, string.Empty);
                    um.HideView(this);
                    return true;
                }
                return false;
            }
        }

        #endregion VIEW OVERRIDE
    }
}
