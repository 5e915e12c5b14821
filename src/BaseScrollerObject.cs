/// <summary>Base of the data of one scroller row (shop rows, shop items).</summary>
public class BaseScrollerObject
{
}
