/*
 * Shop row view that shows the expiration date text carried by its ExpirationDateData after the
 * base setup.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExpirationDateShop : BaseObjectCoverflowScroll
{
    private ExpirationDateData _expirationDateData;

    public Text expirationDate;

    public override void SetData(BaseScrollerObject data)
    {
        base.SetData(data);
        _expirationDateData = (ExpirationDateData)data;
        expirationDate.text = _expirationDateData.expirationDate;
    }
}
