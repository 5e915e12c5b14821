/*
 * Shows a shop header row; SetData casts the row data to HeaderShopData and copies its name and
 * sub-header text into the two labels.
 */
using UnityEngine.UI;

/// <summary>
/// Header shop.
/// </summary>
public class HeaderShop : BaseObjectCoverflowScroll {

    private HeaderShopData _headerShopData;
    public Text categoryName;
    public Text subHeaderName;

    public override void SetData(BaseScrollerObject data) {
        base.SetData(data);
        _headerShopData = (HeaderShopData)data;
        categoryName.text = _headerShopData.name;
        subHeaderName.text = _headerShopData.subHeaderText;
    }
}
