/*
 * Fills one shop row with up to three ShopItem views whose item sizes add up to at most three. It
 * clones the prefab when a slot is missing and reuses slots across SetData calls. While enabled,
 * it also reacts to avatar download signals: it sends the row's avatar indexes for sort order and
 * updates the matching slot when a download starts or ends.
 */
using System.Collections.Generic;
using WelsaRix;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Grid container shop.
/// </summary>
[RequireComponent(typeof(LayoutElement))]
public class GridContainerShop : BaseObjectCoverflowScroll {
    /// <summary>
    /// Prefab cloned by SetData for each slot the row still lacks; the clones stay in
    /// _shopItemArray and are reused by later SetData calls.
    /// </summary>
    [SerializeField] ShopItem _shopItem;
    /// <summary>
    /// Running total of item sizes placed during one SetData pass; it is reset to zero at the end
    /// so the next row starts empty.
    /// </summary>
    int _currentPlaceItem;
    const int _MAX_ELEMENT_LINE = 3;
    int elementActivate;
    [Header("Child shop item")]
    List<ShopItem> _shopItemArray = new List<ShopItem>();

    HorizontalLayoutGroup _horizontalLayoutGroup;

    /// <summary>
    /// Registrations are made with this object as owner, and OnDisable unregisters by that owner,
    /// so the signals reach the row only while it is enabled.
    /// </summary>
    void OnEnable() {
        EventManager.Instance.RegisterEvent(this, EventSignal.DownloadContentStart, _OnAvatarDownload);
        EventManager.Instance.RegisterEvent(this, EventSignal.AvatarDownloadSort, _OnAvatarDownloadSort);
        EventManager.Instance.RegisterEvent(this, EventSignal.AvatarDownloaded, _OnAvatarDownloaded);
    }

    void OnDisable() {
        EventManager.Instance.UnregisterEvent(this);
    }

    /// <summary>
    /// Sets the data.
    /// </summary>
    /// <param name="data">Data.</param>
    public override void SetData(ref List<BaseScrollerObject> data, int startingIndex) {

        elementActivate = 0;

        // Example with sizes 1, 2 and 1 from startingIndex: the running total goes 1, 3, 4, so the
        // first two items fill slots 0 and 1, and the third is skipped, leaving slot 2 with null
        // data.
        for (int i = 0; i < _MAX_ELEMENT_LINE; i++) {

            // Every existing slot is first given null data, so a slot that gets nothing in this
            // pass does not keep the previous row's item.
            if (i < _shopItemArray.Count && _shopItemArray.Count != 0) {
                _shopItemArray[i].SetData(null);
            }

            if (startingIndex + i < data.Count) {
                BaseScrollerObject temp = data[startingIndex + i];

                if (temp is ShopManager.ShopItem) {

                    ShopManager.ShopItem shopDataItem = (ShopManager.ShopItem)temp;
                    _HandleHorizontalLayoutGroup(shopDataItem.ContainAvatar);


                    _currentPlaceItem += shopDataItem.size;
                    if (_currentPlaceItem <= _MAX_ELEMENT_LINE) {

                        //check if we need to instantiate a new ShopItem
                        if (i > _shopItemArray.Count - 1 || _shopItemArray.Count == 0) {
                            ShopItem newShopItemScript = Instantiate(_shopItem);
                            newShopItemScript.gameObject.SetParent(gameObject);
                            _shopItemArray.Add(newShopItemScript);
                        }

                        elementActivate++;
                        _shopItemArray[i].SetData(temp);
                    }
                }
            }
        }
        _currentPlaceItem = 0;
    }

    /// <summary>
    /// Turns off the layout group's control of child width and height when an avatar item arrives
    /// while elementActivate is below three. The component is looked up once and cached, and
    /// nothing in this class turns the flags back on.
    /// </summary>
    void _HandleHorizontalLayoutGroup(bool isAvatar) {
        if (isAvatar && elementActivate != _MAX_ELEMENT_LINE) {
            if (_horizontalLayoutGroup == null) {
                _horizontalLayoutGroup = GetComponent<HorizontalLayoutGroup>();
            }

            _horizontalLayoutGroup.childControlHeight = false;
            _horizontalLayoutGroup.childControlWidth = false;
        }
    }

    /// <summary>
    /// The id list is created only when an avatar item is found, so a row without avatars makes no
    /// DownloadManager call.
    /// </summary>
    void _OnAvatarDownloadSort(object arg) {

        //get pictoID list and ask DownloadManager to set sortValue on every avatar downloading
        List<int> id = null;
        for (int i = 0; i < _shopItemArray.Count; ++i) {
            ShopManager.ShopItem item = _shopItemArray[i].Item;

            if (item != null && item.ContainAvatar) {
                if (id == null) {
                    id = new List<int>();
                }

                id.Add(item.AvatarIndex);
            }
        }

        if (id != null) {
            DownloadManager.Instance.DownloadAvatarsSetSortValues(id);
        }
    }

    void _OnAvatarDownloaded(object arg) {

        // The argument is the id as text and is compared with AvatarIndex.ToString(), so "42"
        // matches index 42; only the first matching slot is initialized.
        string pictoID = arg as string;
        if (pictoID == null) {
            return;
        }

        for (int i = 0; i < _shopItemArray.Count; ++i) {

            ShopItem shopItem = _shopItemArray[i];
            ShopManager.ShopItem item = shopItem.Item;

            if (item != null && item.ContainAvatar) {
                if (item.AvatarIndex.ToString() == pictoID) {
                    shopItem.InitiliazeAvatarItem();
                    return;
                }
            }
        }
    }

    void _OnAvatarDownload(object arg) {

        if (!gameObject.activeInHierarchy) {
            return;
        }

        DownloadFileData downloadFileData = arg as DownloadFileData;

        // The lookup walks the child transforms rather than _shopItemArray.
        ShopItem shopItem = _FindShopAvatarItem(downloadFileData.id);
        if (shopItem != null) {
            shopItem.OnAvatarStartDownloaded();
        }

    }

    ShopItem _FindShopAvatarItem(string avatarID) {
        for (int i = 0; i < transform.childCount; ++i) {
            Transform child = transform.GetChild(i);
            if (child == null) {
                continue;
            }

            ShopItem shopItem = child.GetComponent<ShopItem>();
            if (shopItem == null) {
                continue;
            }

            if (shopItem.Item != null && shopItem.Item.ContainAvatar) {
                if (shopItem.Item.AvatarIndex.ToString() == avatarID) {
                    return shopItem;
                }
            }
        }
        return null;
    }

}
