/*
 * Module view registered as the common popup layer; before each show it forces itself full screen.
 * DynamicPopUp checks whether it is shown.
 */
using UnityEngine;
using WelsaRix;

namespace WelsaRix
{
    [RequireComponent(typeof(RectTransform))]
    public class PopUpsCommonView : ControllerView
    {
        protected override void _OnInitialize()
        {
            _id = ControllerViewID.PopUpsCommonView;
            _type = ViewType.Module;
        }
        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            ForceFullScreen();
        }

    }
}
