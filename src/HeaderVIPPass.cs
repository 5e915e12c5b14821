/*
 * Coverflow header cell with an empty SetData that never calls base.SetData.
 */
using Localization;
using UnityEngine;
using UnityEngine.UI;

public class HeaderVIPPass : BaseObjectCoverflowScroll
{
    public override void SetData(BaseScrollerObject data)
    {
    }
}
