/*
 * Builds the vertical shop list for one tab as a flat list of row data and serves it to an
 * EnhancedScroller as its delegate. _ReloadCategory walks the tab's visible categories. Ordinary
 * categories get a header plus packed item lines, and VIP-message categories get an
 * expiration-date row. An ads-removed row is added when the tab has primary items and the player
 * has not paid, and the whole list is framed by separator rows. The scroller then calls
 * GetNumberOfCells, GetCellViewSize and GetCellView per index, which pick a prefab by the data's
 * runtime type. Payment and avatar purchase events registered in Awake either remove the ads row
 * or rebuild the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace WelsaRix
{
    public class ControllerShopTab : MonoBehaviour, EnhancedUI.EnhancedScroller.IEnhancedScrollerDelegate
    {
        [Header("Scroller")]
        private EnhancedUI.EnhancedScroller.EnhancedScroller _scrollerCategory;

        [Header("Prefabs")]
        public EnhancedUI.EnhancedScroller.EnhancedScrollerCellView headerShopPrefab;
        public EnhancedUI.EnhancedScroller.EnhancedScrollerCellView adsRemovedShop;
        public EnhancedUI.EnhancedScroller.EnhancedScrollerCellView expirationDatePrefab;
        public EnhancedUI.EnhancedScroller.EnhancedScrollerCellView gridContainerPrefab;

        [Header("Just used to seperate the items")]
        public EnhancedUI.EnhancedScroller.EnhancedScrollerCellView seperatorRowShopPrefab;


        [Header("Shop item")]
        public ShopItem itemCoinShop;

        private ShopManager.ShopTab _shopTab;
        private ScrollRect _scrollerVerticalCoverflow;
        private RectTransform _scrollRectTransform;
        private Transform _container;
        /// <summary>
        /// Width already used on the line being filled, in item size units; a line holds
        /// _MAX_ELEMENT_LINE units.
        /// </summary>
        private int currentPlaceItem;
        private const int _MAX_ELEMENT_LINE = 3;
        private float _widthContainerElement;
        private int _numberItemPerLine;
        private int _numberElementData;
        /// <summary>
        /// Set once an ads-removed row has been added, so the hide path returns at once when none
        /// ever was.
        /// </summary>
        private bool _wasAdded;

        /// <summary>
        /// Flat row list the scroller reads by data index: headers, separators, ads and expiration
        /// rows and individual shop items, mixed in display order.
        /// </summary>
        private List<BaseScrollerObject> _data = new List<BaseScrollerObject>();

        /// <summary>
        /// Reset at the start of each category, so a row left partly filled does not carry into
        /// the next category's items.
        /// </summary>
        private bool _isFirstOfLine = true;

        #region Base

        private void Awake()
        {
            _scrollerCategory = gameObject.GetComponent<EnhancedUI.EnhancedScroller.EnhancedScroller>();
            _scrollerVerticalCoverflow = gameObject.GetComponent<ScrollRect>();
            _scrollRectTransform = gameObject.GetComponent<RectTransform>();
            _container = _scrollerVerticalCoverflow.content.transform;

            // Payment removes the ads row; an avatar purchase rebuilds the list.
            EventManager.Instance.RegisterEvent(this, EventSignal.ShopPayedSucess, _PlayerPayedItemSucess);
            EventManager.Instance.RegisterEvent(this, EventSignal.AvatarBuyed, _PlayerBuyedAvatar);

        }

        private void _PlayerPayedItemSucess(object o)
        {
            //hide category remove ad
            _HandleShopPlayerNeverPaid(false);
        }
        
        /// <summary>
        /// Event launch when player buy an avatar (add / remove lock)
        /// </summary>
        /// <param name="o"></param>
        private void _PlayerBuyedAvatar(object o)
        {
            // Rebuilds once if any category of this tab holds an avatar item, since the event
            // changes avatar locks; the return stops the search at the first match.
            List<ShopManager.ShopCategory> shopCategories = _shopTab.categories;
            for (int i = 0; i < shopCategories.Count; i++)
            {
                ShopManager.ShopCategory shopCategory = shopCategories[i];
                //refresh only item shop avatar
                for (int j = 0; j < shopCategory.items.Count; j++)
                {
                    ShopManager.ShopItem item = shopCategory.items[j];
                    if (item.ContainAvatar)
                    {
                        _ReloadCategory();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Must be called before Start, because Start calls _ReloadCategory, which reads
        /// _shopTab.categories.
        /// </summary>
        public void Initialize(ShopManager.ShopTab shopTab)
        {
            _shopTab = shopTab;
        }

        private void Start()
        {
            // Requires an EventTrigger on the ScrollRect's object; drag start and end are relayed
            // to ShopView.
            var eventTrigger = _scrollerVerticalCoverflow.GetComponent<EventTrigger>();
            eventTrigger.AddEventListener(EventTriggerType.BeginDrag, _OnBeginDrag);
            eventTrigger.AddEventListener(EventTriggerType.EndDrag, _OnEndDrag);

            _ReloadCategory();
        }

        private void OnDisable()
        {
            // Clears the avatar resource group through ResourceManager each time the tab is
            // disabled.
            ResourceManager.Instance.DestroyAllResourcesNoRef(ResourceManager.avatarGroupId);
        }

        private void _OnBeginDrag(BaseEventData eventData)
        {
            ShopView shopView = UIManager.Instance.GetController<ShopView>(ControllerViewID.ShopView);
            shopView.OnScrollBeginDrag();
        }

        private void _OnEndDrag(BaseEventData eventData)
        {
            ShopView shopView = UIManager.Instance.GetController<ShopView>(ControllerViewID.ShopView);
            shopView.OnScrollEndDrag();
        }

        #endregion

        private void _ReloadCategory()
        {
            // The delegate is assigned on each reload before ReloadData, so the scroller queries
            // this instance for counts, sizes and views.
            _scrollerCategory.Delegate = this;
            List<ShopManager.ShopCategory> shopCategories = _shopTab.categories;
            // A fresh list replaces the old one; one separator instance is added both at the start
            // and at the end of the list.
            _data = new List<BaseScrollerObject>();
            _numberElementData = 0;
            SeperatorRowShopData seperatorRowShopData = new SeperatorRowShopData();
            _data.Add(seperatorRowShopData);

            for (int i = 0; i < shopCategories.Count; i++)
            {
                ShopManager.ShopCategory shopCategory = shopCategories[i];

                // Hidden categories add nothing and are not counted.
                if (shopCategory.hidden)
                    continue;
                _numberElementData += 1;
                // VIP-message categories show only the expiration-date row; their header and items
                // are not listed.
                if (shopCategory.vipMessage)
                {
                    _CreateSub();
                }
                else
                {
                    HeaderShopData headerItem = new HeaderShopData();
                    headerItem.name = shopCategory.name;
                    headerItem.subHeaderText = shopCategory.description;
                    _data.Add(headerItem);

                    _CreateCategory(shopCategory.items, false);
                }
            }

            // The ads-removed row goes after all categories and before the closing separator, and
            // only for tabs containing primary items.
            if (_shopTab.ContainsPrimaryItems())
            {
                //if player already paid, do not display adds ad
                _HandleShopPlayerNeverPaid(!AppCoreDatas.Instance.PayedForGame);
            }
            _data.Add(seperatorRowShopData);
            _scrollerCategory.ReloadData();
        }

        private void _CreateSub()
        {
            ExpirationDateData expirationDateData = new ExpirationDateData();
            System.Globalization.CultureInfo culture = Localization.LocalizationManager.Instance.GetCurrentCulture();
            // The date is formatted with the culture returned by the localization manager.
            string expirationDateFormated = AppCoreDatas.Instance.ExpirationDate.ToString(culture);
            expirationDateData.expirationDate = expirationDateFormated;
            _data.Add(expirationDateData);
            _numberElementData++;
        }

        /// <summary>
        /// With show true, the row is appended without a reload, and the caller's ReloadData
        /// displays it. With show false, the first ads row found is removed and the scroller
        /// reloaded here; nothing happens if no earlier call added one.
        /// </summary>
        private void _HandleShopPlayerNeverPaid(bool show)
        {
            if (show)
            {
                _wasAdded = show;
                AdsRemovedShopData adsData = new AdsRemovedShopData();

                _data.Add(adsData);
                _numberElementData++;
            }
            else
            {
                if (!_wasAdded)
                    return;

                for (int i = 0; i < _data.Count; i++)
                {
                    var d = _data[i];
                    if (d is AdsRemovedShopData adsData)
                    {
                        _data.Remove(adsData);
                        _numberElementData--;
                        _scrollerCategory.ReloadData();

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Packs items into lines of _MAX_ELEMENT_LINE size units, marking each line's first item
        /// and adding separator rows between lines. With sizes 2, 2, 1, the first item fills 2 and
        /// is marked first. The second would reach 4, so a separator is added, the line restarts at
        /// 2 and that item is marked first. The third reaches exactly 3, so a separator follows and
        /// the count resets to 0.
        /// </summary>
        private void _CreateCategory(List<ShopManager.ShopItem> shopItems, bool isPromo)
        {
            SeperatorRowShopData seperatorRowShopData = new SeperatorRowShopData();

            currentPlaceItem = 0; //start up
            _isFirstOfLine = true;

            for (int i = 0; i < shopItems.Count; i++)
            {
                ShopManager.ShopItem data = shopItems[i];
                // Cleared on every item so a flag from an earlier build does not remain.
                data.firstInRow = false;

                if (data.ContainAvatar)
                {
                    _numberItemPerLine = 3;
                }
                else
                {
                    _numberItemPerLine = 0;
                }

                //each avatat is a size of the max container, another way we cant display corectly 1 items per line with 3 items line (empty x2 space)
                if (data.ContainAvatar)
                {
                    // Avatar items are forced to size 1, so three of them fill one line.
                    data.size = 1;
                }

                currentPlaceItem += data.size;

                // An item that does not fit in what is left of the line closes it and starts the next one.
                if (currentPlaceItem > _MAX_ELEMENT_LINE)
                {
                    _isFirstOfLine = true;
                    _data.Add(seperatorRowShopData);
                    _numberElementData++;
                    currentPlaceItem = data.size;
                }

                if (_isFirstOfLine)
                {
                    data.firstInRow = true;
                    _isFirstOfLine = false;
                }
                _data.Add(data);

                // A line that sums to exactly 3 is closed by a separator.
                if (currentPlaceItem == _MAX_ELEMENT_LINE)
                {
                    _isFirstOfLine = true;

                    _numberElementData++;
                    _data.Add(seperatorRowShopData);

                    _numberElementData++;
                    currentPlaceItem = 0; //reset new value for a new line
                }
            }
            //create a new data for the grid
            if (shopItems.Count != 0)
                _numberElementData += 1;
        }

        #region EnhancedCategoryDelegate Methods

        public int GetNumberOfCells(EnhancedUI.EnhancedScroller.EnhancedScroller scroller)
        {
            return _data.Count;
        }

        /// <summary>
        /// Only the first item of a line gets the grid container's height; the other items of that
        /// line get a 1-unit cell.
        /// </summary>
        public float GetCellViewSize(EnhancedUI.EnhancedScroller.EnhancedScroller scroller, int dataIndex)
        {
            if (_data[dataIndex] is HeaderShopData)
            {
                return headerShopPrefab.GetComponent<RectTransform>().rect.size.y;
            }
            else if (_data[dataIndex] is AdsRemovedShopData)
            {
                return adsRemovedShop.GetComponent<RectTransform>().rect.size.y;
            }
            else if (_data[dataIndex] is SeperatorRowShopData)
            {
                return seperatorRowShopPrefab.GetComponent<RectTransform>().rect.size.y;
            }
            else if (_data[dataIndex] is ExpirationDateData)
            {
                return expirationDatePrefab.GetComponent<RectTransform>().rect.size.y;
            }
            else
            {
                ShopManager.ShopItem item = (ShopManager.ShopItem)_data[dataIndex];
                if (!item.firstInRow)
                {
                    return 1;
                }
                return gridContainerPrefab.GetComponent<RectTransform>().rect.size.y;
            }
        }

        /// <summary>
        /// Fills a recycled view from the prefab matching the data type; the type tests mirror
        /// GetCellViewSize, so a new row type needs a branch in both.
        /// </summary>
        public EnhancedUI.EnhancedScroller.EnhancedScrollerCellView GetCellView(EnhancedUI.EnhancedScroller.EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            BaseObjectCoverflowScroll cellView;
            if (_data[dataIndex] is HeaderShopData)
            {
                cellView = scroller.GetCellView(headerShopPrefab) as HeaderShop;
            }
            else if (_data[dataIndex] is AdsRemovedShopData)
            {
                cellView = scroller.GetCellView(adsRemovedShop) as AdsRemovedShop;
            }
            else if (_data[dataIndex] is SeperatorRowShopData)
            {
                cellView = scroller.GetCellView(seperatorRowShopPrefab) as SeparatorRowShop;
            }
            else if (_data[dataIndex] is ExpirationDateData)
            {
                cellView = scroller.GetCellView(expirationDatePrefab) as ExpirationDateShop;
            }
            else
            {
                ShopManager.ShopItem item = (ShopManager.ShopItem)_data[dataIndex];
                if (!item.firstInRow)
                {
                    // Items that are not first in their line use the separator prefab, given the
                    // item itself as data.
                    cellView = scroller.GetCellView(seperatorRowShopPrefab) as SeparatorRowShop;
                    cellView.SetData(_data[dataIndex]);
                    return cellView;
                }
                else
                {
                    cellView = scroller.GetCellView(gridContainerPrefab) as GridContainerShop;
                    // The first item of a line gets a grid container, given the whole list by
                    // reference and its own index instead of a single data object.
                    cellView.SetData(ref _data, dataIndex);
                    return cellView;
                }
            }
            cellView.SetData(_data[dataIndex]);
            return cellView;
        }
        #endregion
    }
}
