/*
 * Coverflow cell whose SetData runs the base setup, then keeps the data cast to
 * AllAvatarBroughtShopData.
 */
using WelsaRix;
using Localization;
using UnityEngine;
using UnityEngine.UI;

public class AllAvatarBroughtShop : BaseObjectCoverflowScroll
{
    private AllAvatarBroughtShopData _allAvatarBroughtShopData;

    public override void SetData(BaseScrollerObject data)
    {
        base.SetData(data);
        // The cast throws InvalidCastException for any other BaseScrollerObject type.
        _allAvatarBroughtShopData = (AllAvatarBroughtShopData)data;
    }
}
