/*
 * A module-type DancerCardProfil view with its own ID, whose show and hide animations leave input
 * unlocked.
 */
namespace WelsaRix
{
    public class HeaderMiniDancerCardView : DancerCardProfil
    {
        protected override void _OnInitialize()
        {
            _id = ControllerViewID.HeaderMiniDancerCardView;
            _type = ViewType.Module;
        }

        protected override bool _IsAnimateInLockInput()
        {
            return false;
        }

        protected override bool _IsAnimateOutLockInput()
        {
            return false;
        }
    }
}
