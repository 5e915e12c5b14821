/*
 * Separator row in the shop scroll; SetData only forwards to the base class, and Start caches the
 * LayoutElement.
 */
using UnityEngine.UI;


namespace WelsaRix
{

	public class SeparatorRowShop : BaseObjectCoverflowScroll
	{
		private SeperatorRowShopData _separatorRowShopData;
		private LayoutElement _layoutElement;
		void Start()
		{
			_layoutElement = GetComponent<LayoutElement>();
		}

		public override void SetData(BaseScrollerObject data)
		{
			base.SetData(data);
		}
	}

}
