/*
 * Scroller row data for a grid of shop items: the item prefab, the items, a promo flag and an item
 * size.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelsaRix
{
    public class GridContainerDataShop : BaseScrollerObject
    {
        public ShopItem prefabToSpawn;
        public List<ShopManager.ShopItem> shopCoinItem = new List<ShopManager.ShopItem>();
        public bool isPromo;
        public float sizeItem;
    }
}
