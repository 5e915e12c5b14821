/*
 * Shop row view that stores its data as AdsRemovedShopData after the base setup.
 */
using UnityEngine;

public class AdsRemovedShop : BaseObjectCoverflowScroll
{
    private AdsRemovedShopData _adsRemovedShopData;

    public override void SetData(BaseScrollerObject data)
    {
        base.SetData(data);
        _adsRemovedShopData = (AdsRemovedShopData)data;
    }
}
