/// <summary>Row data of the shop's scroller cells (HeaderShop, ExpirationDateShop, ...): one class a row kind.</summary>
public class HeaderShopData : BaseScrollerObject
{
    public string name;
    public string subHeaderText;
}

public class ExpirationDateData : BaseScrollerObject
{
    public string expirationDate;
}

public class SeperatorRowShopData : BaseScrollerObject
{
}

public class AdsRemovedShopData : BaseScrollerObject
{
}

public class AppleCompliancePayementData : BaseScrollerObject
{
}

public class AllAvatarBroughtShopData : BaseScrollerObject
{
}
