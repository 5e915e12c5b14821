/*
 * Marker data with no members; RewardedVideoShop.SetData casts its incoming scroller data to this
 * type.
 */
using UnityEngine;

public class RewardedVideoData : BaseScrollerObject
{

}
