using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;

/// <summary>
/// Base of the scroller cells: a cell shows one row of data, or, for a grid row, the items that
/// start at an index of the whole list.
/// </summary>
public class BaseObjectCoverflowScroll : EnhancedScrollerCellView
{
    public virtual void SetData(BaseScrollerObject data)
    {
    }

    public virtual void SetData(ref List<BaseScrollerObject> data, int startingIndex)
    {
    }
}
