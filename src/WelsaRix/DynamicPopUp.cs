/*
 * Shows an in-game message from an IngameMessageData: its text, a pre-downloaded image looked up
 * by message id in DynamicPopUpManager, and an optional deep-link button. Before each show it
 * takes the cached image, if any, and marks the message as viewed. Without a cached image, _OnIdle
 * hides the popup. Opening, closing and deep-link clicks are reported to DNAManager; the close
 * event is skipped when hiding is due to a deep link. The close button frees the image and asks
 * the manager for the next popup to display. Data must be set before showing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Localization;


namespace WelsaRix
{
    public class DynamicPopUp : ControllerView
    {
        [Header("UI")]
        [SerializeField]
        Button _closeButton;
        [SerializeField]
        RawImage _popUpImage;
        [SerializeField]
        LocalizedText _dynamicPopupText;
        [SerializeField]
        Button _weblinkOpen;

        IngameMessageData _data;
        /// <summary>
        /// True only when the cached image was found for the current message; reset on every show.
        /// </summary>
        bool _loadingOk;
        /// <summary>
        /// Set when the deep-link button is used, so _OnPreHide skips the ClosePopup event for that
        /// hide.
        /// </summary>
        bool _isDeepLinkClicked;

        public IngameMessageData Data
        {
            get { return _data; }
            set { _data = value; }
        }

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.DynamicPopup;
            _type = ViewType.Popup;

            _closeButton.onClick.AddListener(() =>
            {
                // Removing the entry before destroying the texture keeps later shows from finding
                // a destroyed texture in the cache; UnloadUnusedAssets then releases freed memory.
                if (_popUpImage.texture != null)
                {
                    DynamicPopUpManager.Instance.imagesDownloaded.Remove(Data.id);
                    Destroy(_popUpImage.texture);
                    Resources.UnloadUnusedAssets();
                }
                AudioManagerScript.Instance.Play(SoundIDEnum.SnapBack, 1f);
                UIManager.Instance.HideView(this);
                // Chains to the next pending message after this one is hidden.
                DynamicPopUpManager.Instance.CheckDynPopupToDisplay();
            });
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall, 1f);

            _isDeepLinkClicked = false;
            Dictionary<string, Texture> imgDL = DynamicPopUpManager.Instance.imagesDownloaded;
            _loadingOk = false;
            if (imgDL.ContainsKey(Data.id))
            {
                _popUpImage.texture = imgDL[Data.id];

                _loadingOk = true;
                // Marking as viewed happens here and again in _OnPreHide, both only when the image
                // was found.
                DynamicPopUpManager.Instance.SaveViewedDynPopup(_data.id);
            }

            // Listeners are cleared on each show, so a reused button never runs a previous
            // message's deep link; with no deep link the button has no action.
            _weblinkOpen.onClick.RemoveAllListeners();
            if (!string.IsNullOrEmpty(Data.deepLink))
            {
                _weblinkOpen.onClick.AddListener(() =>
                {
                    _DisplayDeepLink(Data.deepLink);
                });
            }
            _dynamicPopupText.SetText(Data.text);
            DNAManager.Instance.SendPopupAction(Data.name, DNAManager.PopupActionType.OpenPopup);
        }

        protected override IEnumerator _OnIdle()
        {
            // A message whose image is not in the cache is hidden here instead of staying open
            // without its image.
            if (!_loadingOk)
                UIManager.Instance.HideView(this);
            yield break;
        }

        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall, 1f);

            if (_loadingOk)
            {
                DynamicPopUpManager.Instance.SaveViewedDynPopup(_data.id);
            }

            if (!_isDeepLinkClicked)
                DNAManager.Instance.SendPopupAction(_data.name, DNAManager.PopupActionType.ClosePopup);
        }

        protected override bool _OnBack(bool fromKey)
        {
            return false;
        }

        private void _DisplayDeepLink(string linkToParse)
        {
            _isDeepLinkClicked = true;
            // The deep link is handled only after this popup has finished hiding.
            UIManager.Instance.HideView(this, null, () =>
              {
                  DeepLinkManager.Instance.HandleDeepLink(linkToParse, () =>
                  {
                      // Reports whether PopUpsCommonView is currently not shown.
                      return !UIManager.Instance.GetController<PopUpsCommonView>(ControllerViewID.PopUpsCommonView).IsShowed;
                  }, (viewToShow) =>
                  {
                      // Receives the view chosen for the link and reports it with the click event;
                      // Data is read when this callback runs.
                      DNAManager.Instance.SendPopupAction(Data.name, DNAManager.PopupActionType.ClickDeeplink, viewToShow.ToString());
                  });
              });
        }
    }
}
