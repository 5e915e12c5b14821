/*
 * Profile screen view; before it shows, it also shows the monetization and header views, passing
 * along the view being hidden. Hiding does nothing extra.
 */
using UnityEngine;


namespace WelsaRix
{
    public class ProfileView : ControllerView
    {
        protected override void _OnInitialize()
        {
            _id = ControllerViewID.ProfileView;
            _type = ViewType.Screen;
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            var uim = UIManager.Instance;
            uim.ShowView(ControllerViewID.MonetizationView, contrViewToHide);
            uim.ShowView(ControllerViewID.HeaderView, contrViewToHide);
        }

        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
        }
    }
}
